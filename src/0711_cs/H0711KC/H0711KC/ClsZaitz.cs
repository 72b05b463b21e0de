/*
 * Builds and runs SQL from public fields for two tables: ZAITZ stock rows, keyed by company,
 * store, date and department, and TNA_HIS history rows, keyed by KAISYA, CD and TAN_DATE. Callers
 * fill mtrnOracle and the Z-prefixed or T-prefixed fields, then call a delete or an insert. Each
 * statement goes through FncSQL実行, so a failure rolls back the caller's whole transaction and
 * returns false.
 */
using System.Globalization;
using Microsoft.VisualBasic.CompilerServices;
using Npgsql;

namespace H0711KC {
    // 在庫（ZAITZ）と棚卸履歴（TNA_HIS）
    public class ClsZaitz {
        /// <summary>
        /// Both tables' statements share this transaction, so stock and history changes made in one
        /// run can be committed or rolled back together.
        /// </summary>
        public NpgsqlTransaction mtrnOracle;

        // 在庫
        public int mintZKAISYA;
        public int mintZTENPO;
        public int mintZSDATE;
        public int mintZBUMON;
        public long mlngZJAN;
        public int mintZMKUBN;
        public decimal mdecZTAKOSU;
        public decimal mdecZTADKEI;
        public decimal mdecZTADKEIS;
        public decimal mdecZTAUKEI;
        public decimal mdecZTAUKEIS;

        // 棚卸履歴
        public int mintTKAISYA;
        public int mintTCD;
        public int mintTTAN_DATE;
        public int mintTTNMTNO;
        public string mstrTPGMID = "";

        // 会社・店舗・日付・部門の在庫を削除
        public bool Fnc在庫ＴＲ_Data_ClearB() {
            var strSQL = "";
            // Deletes all rows for the four-part key, whatever JAN or MKUBN they hold.
            strSQL = " DELETE FROM ZAITZ ";
            strSQL = strSQL + " WHERE ";
            strSQL = strSQL + "     KAISYA = " + Conversions.ToString(mintZKAISYA);
            strSQL = strSQL + " AND TENPO  = " + Conversions.ToString(mintZTENPO);
            strSQL = strSQL + " AND SDATE  = " + Conversions.ToString(mintZSDATE);
            strSQL = strSQL + " AND BUMON  = " + Conversions.ToString(mintZBUMON);
            return ModH0711KC_Main.gobjCommDB.FncSQL実行(mtrnOracle, strSQL, " ZAITZデータ削除処理");
        }

        public bool Fnc在庫ＴＲ_Data_Insert() {
            var strSQL = "";
            // The eleven columns are matched one to one, in order, by the values appended below.
            strSQL = " INSERT INTO ZAITZ ( KAISYA, TENPO, SDATE, BUMON, JAN, MKUBN, TAKOSU, TADKEI, TADKEIS, TAUKEI, TAUKEIS ) VALUES ( ";
            strSQL = strSQL + "   " + Conversions.ToString(mintZKAISYA);
            strSQL = strSQL + " , " + Conversions.ToString(mintZTENPO);
            strSQL = strSQL + " , " + Conversions.ToString(mintZSDATE);
            strSQL = strSQL + " , " + Conversions.ToString(mintZBUMON);
            strSQL = strSQL + " , " + mlngZJAN.ToString(CultureInfo.InvariantCulture);
            strSQL = strSQL + " , " + Conversions.ToString(mintZMKUBN);
            // Decimals are written with the invariant culture, so the SQL always uses '.' as the
            // separator. For example, 12.5 becomes "12.5" even where the system culture would
            // write "12,5".
            strSQL = strSQL + " , " + mdecZTAKOSU.ToString(CultureInfo.InvariantCulture);
            strSQL = strSQL + " , " + mdecZTADKEI.ToString(CultureInfo.InvariantCulture);
            strSQL = strSQL + " , " + mdecZTADKEIS.ToString(CultureInfo.InvariantCulture);
            strSQL = strSQL + " , " + mdecZTAUKEI.ToString(CultureInfo.InvariantCulture);
            strSQL = strSQL + " , " + mdecZTAUKEIS.ToString(CultureInfo.InvariantCulture);
            strSQL = strSQL + " ) ";
            return ModH0711KC_Main.gobjCommDB.FncSQL実行(mtrnOracle, strSQL, " ZAITZデータ登録処理");
        }

        /// <summary>
        /// Resets only the history fields; the stock fields and mtrnOracle keep their values.
        /// </summary>
        public void sub棚卸履歴_clear() {
            mintTKAISYA = 0;
            mintTCD = 0;
            mintTTAN_DATE = 0;
            mintTTNMTNO = 0;
            mstrTPGMID = "";
        }

        // 会社・店舗・日付の棚卸履歴を削除
        public bool Fnc棚卸履歴_Data_Clear() {
            var strSQL = "";
            // Filters on CD, not on a TENPO column. TNMTNO and PGMID play no part in which rows
            // are removed.
            strSQL = " DELETE FROM TNA_HIS ";
            strSQL = strSQL + " WHERE ";
            strSQL = strSQL + "     KAISYA   = " + Conversions.ToString(mintTKAISYA);
            strSQL = strSQL + " AND CD       = " + Conversions.ToString(mintTCD);
            strSQL = strSQL + " AND TAN_DATE = " + Conversions.ToString(mintTTAN_DATE);
            return ModH0711KC_Main.gobjCommDB.FncSQL実行(mtrnOracle, strSQL, " TNA_HISデータ削除処理");
        }

        // 棚卸履歴まだなければセットする
        public bool Fnc棚卸履歴_Data_Set() {
            var strSQL = "";
            // An INSERT with a SELECT that has no FROM yields one row of the given values. The NOT
            // EXISTS filter drops that row when any row already has the same KAISYA, CD and
            // TAN_DATE. A second call with another TNMTNO or PGMID therefore inserts nothing,
            // leaves the existing row unchanged and still returns true.
            strSQL = " INSERT INTO TNA_HIS ( KAISYA, CD, TAN_DATE, TNMTNO, PGMID ) ";
            strSQL = strSQL + " SELECT " + Conversions.ToString(mintTKAISYA);
            strSQL = strSQL + "      , " + Conversions.ToString(mintTCD);
            strSQL = strSQL + "      , " + Conversions.ToString(mintTTAN_DATE);
            strSQL = strSQL + "      , " + Conversions.ToString(mintTTNMTNO);
            strSQL = strSQL + "      , '" + mstrTPGMID + "' ";
            strSQL = strSQL + " WHERE NOT EXISTS ( SELECT * FROM TNA_HIS ";
            strSQL = strSQL + "     WHERE KAISYA   = " + Conversions.ToString(mintTKAISYA);
            strSQL = strSQL + "       AND CD       = " + Conversions.ToString(mintTCD);
            strSQL = strSQL + "       AND TAN_DATE = " + Conversions.ToString(mintTTAN_DATE) + " ) ";
            return ModH0711KC_Main.gobjCommDB.FncSQL実行(mtrnOracle, strSQL, " TNA_HISデータ設定処理");
        }
    }
}
