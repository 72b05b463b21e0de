-- H0711KC 棚卸管理設定: the tables it reads and writes (PostgreSQL, standing in for the suite's Oracle server)
CREATE TABLE IF NOT EXISTS TENPO (KAISYA integer, TENPOCD integer, TANA_FLAG integer);
CREATE TABLE IF NOT EXISTS BUMON (KAISYA integer, BUMONCD integer, TY_FLAG integer, TA_FLAG integer);
CREATE TABLE IF NOT EXISTS TNATZ (TENPO integer, TAN_DATE integer, BUMON integer, JAN bigint,
    KOSU numeric, DKEI numeric, DKEI_S numeric, UKEI numeric, UKEI_S numeric);
CREATE TABLE IF NOT EXISTS TNATZ_SV (LIKE TNATZ);
CREATE TABLE IF NOT EXISTS IDOTZ (TENPO integer, S_DATE integer, KUBN integer, BUMON integer, JAN bigint,
    KOSU numeric, DKEI numeric, DKEI_S numeric, UKEI numeric, UKEI_S numeric);
CREATE TABLE IF NOT EXISTS ZAITZ (KAISYA integer, TENPO integer, SDATE integer, BUMON integer, JAN bigint, MKUBN integer,
    TAKOSU numeric, TADKEI numeric, TADKEIS numeric, TAUKEI numeric, TAUKEIS numeric);
CREATE TABLE IF NOT EXISTS TNA_HIS (KAISYA integer, CD integer, TAN_DATE integer, TNMTNO integer, PGMID varchar(10));
CREATE TABLE IF NOT EXISTS TANAKAN (KAISYA integer, TENPO integer, TNMTNO integer, TTENPO integer, TBUMON integer,
    TYOU integer, TANA integer);
CREATE TABLE IF NOT EXISTS TNA_UPHIS (KAISYA integer, TENPO integer, S_DATE integer, BUMON integer, TAISYO integer,
    KOSDATE integer, KOSTIME integer, BACHDATE integer, BACHTIME integer);
