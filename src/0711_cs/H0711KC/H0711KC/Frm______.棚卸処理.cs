/*
 * Holds the steps behind the 実行 click. Fnc棚卸在庫取得_Main sets up and shows the aggregation form, then
 * merges its output into gdtbMain by TENPO, BUMON, JAN and MKUBN. Fnc前回棚卸削除 and Fnc棚卸履歴セット clear
 * and set ZAITZ and history through gobjZaitz inside the caller's transaction. CopyTNATZToTNATZ_SV
 * replaces the backup in two transactions of its own, and Fnc棚卸管理設定 rebuilds TANAKAN and TNA_UPHIS
 * in one more. All helpers share mtrnOracle and mcmdMate and build SQL by concatenating integers
 * and the validated date text.
 */
using System;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;

namespace H0711KC {
    public partial class mFrmH0711KC {

        /// <summary>
        /// Begins a transaction and deletes the TANAKAN rows for the configured company, store and
        /// terminal. It then deletes every gdtbTenpo store's TNA_UPHIS rows for the date and
        /// refills both tables through Fnc棚卸管理_内容設定. It commits only when every step succeeds. On
        /// false, a failing TNA_UPHIS helper has already rolled back, and any transaction still
        /// open is ended by the click handler's Dispose.
        /// </summary>
        private bool Fnc棚卸管理設定() {
            var blnResult = true;

            // This overwrites mtrnOracle, so the click's finally disposes this transaction and not
            // the already committed first one.
            mtrnOracle = ModH0711KC_Main.mcnnMate.BeginTransaction();
            {
                var withBlock = ModH0711KC_Main.gobjTanakan;
                withBlock.mtrnOracle = mtrnOracle;
                withBlock.mintKAISYA = ModH0711KC_Main.gintIni会社;
                withBlock.mintTENPO = ModH0711KC_Main.gintIni店舗;
                withBlock.mintTNMTNO = ModH0711KC_Main.gintIni端末;
                blnResult = withBlock.FncTANAKAN_Delete();
            }

            if (blnResult) {
                // Deletes run for every store in gdtbTenpo, counted or not. The store 0 row
                // written at the end survives this loop unless gdtbTenpo contains store 0, so a
                // re-run updates that row instead.
                foreach (System.Data.DataRow drEnum in ModH0711KC_Main.gdtbTenpo.Rows) {
                    blnResult = DelTNA_UPHIS(Conversions.ToInteger(drEnum["TENPOCD"]));
                    if (!blnResult) {
                        break;
                    }
                }

                if (blnResult) {
                    // blnResult is already true here, so the & passes on only the content result.
                    blnResult = blnResult & Fnc棚卸管理_内容設定();
                    if (blnResult) {
                        mtrnOracle.Commit();
                    }
                }
            }

            return blnResult;
        }  // Fnc棚卸管理設定

        /// <summary>
        /// Writes one TNA_UPHIS row per counted store and department, with TAISYO = TA_FLAG - 1,
        /// plus a TANAKAN row where TY_FLAG is 1. It finishes with the store 0 / department 0 row.
        /// It returns false at the first failure. Example: store 101, department 30 with TY_FLAG 1
        /// and TA_FLAG 3 gives TAISYO 2 and a TANAKAN row with TYOU 1 and TANA 3.
        /// </summary>
        private bool Fnc棚卸管理_内容設定() {
            var intResCd = 0;
            var dtbNow = DateAndTime.Today;
            // The stamp is taken once, before the loops, so every row of a run carries the same
            // KOSDATE and KOSTIME. For example, 09:30:05 becomes the integer 93005.
            var intNowDate = Conversions.ToInteger(dtbNow.ToString("yyyyMMdd"));
            dtbNow = DateAndTime.Now;
            var intNowTime = Conversions.ToInteger(dtbNow.ToString("HHmmss"));
            {
                var withBlock = ModH0711KC_Main.gobjTanakan;
                // Company, store and terminal stay fixed for all TANAKAN rows; only the target
                // store and department change per row.
                withBlock.mintKAISYA = ModH0711KC_Main.gintIni会社;
                withBlock.mintTENPO = ModH0711KC_Main.gintIni店舗;
                withBlock.mintTNMTNO = ModH0711KC_Main.gintIni端末;
            }

            foreach (System.Data.DataRow drEnum in ModH0711KC_Main.gdtbTenpo.Rows) {
                {
                    var withBlock = ModH0711KC_Main.gobjTanakan;
                    // A NULL flag makes Conversions.ToInteger throw, and the exception leaves this
                    // method unhandled.
                    if ((Conversions.ToInteger(drEnum["TANA_FLAG"]) == 1)) {
                        withBlock.mintTTENPO = Conversions.ToInteger(drEnum["TENPOCD"]);
                        foreach (System.Data.DataRow drEnum2 in ModH0711KC_Main.gdtbBumon.Rows) {
                            {
                                var withBlock1 = ModH0711KC_Main.gobjTanakan;
                                withBlock1.mintTBUMON = Conversions.ToInteger(drEnum2["BUMONCD"]);
                                withBlock1.mintTYOU = Conversions.ToInteger(drEnum2["TY_FLAG"]);
                                withBlock1.mintTANA = Conversions.ToInteger(drEnum2["TA_FLAG"]);
                                intResCd = 0;
                                // TA_FLAG 1 to 4 becomes TAISYO 0 to 3.
                                intResCd = SetTNA_UPHIS(withBlock1.mintTTENPO, withBlock1.mintTBUMON, withBlock1.mintTANA - 1, intNowDate, intNowTime);
                                // A negative result means the helper has already rolled back
                                // mtrnOracle, so nothing more may run in it.
                                if (intResCd < 0) {
                                    return false;
                                }

                                // Departments with TY_FLAG 0 still get a TNA_UPHIS row but no
                                // TANAKAN row.
                                if ((Conversions.ToInteger(drEnum2["TY_FLAG"]) == 1)) {
                                    if (!withBlock1.fncTANAKAN_Insert()) {
                                        return false;
                                    }
                                }
                            }
                        }
                    }
                }
            }

            intResCd = 0;
            // This summary row is keyed by store 0 and department 0 and always gets TAISYO 3.
            intResCd = SetTNA_UPHIS(0, 0, 3, intNowDate, intNowTime);
            if (intResCd < 0) {
                return false;
            }

            return true;
        }  // Fnc棚卸管理_内容設定

        /// <summary>
        /// Deletes one store's rows for the company and date inside mtrnOracle. On error it rolls
        /// back the whole transaction and logs the SQL, so the caller must stop instead of issuing
        /// more statements.
        /// </summary>
        private bool DelTNA_UPHIS(int intTenpo) {
            int lngRecCnt;
            var strSQL = "";

            strSQL = " DELETE FROM TNA_UPHIS   ";
            strSQL = strSQL + " WHERE ";
            strSQL = strSQL + "     KAISYA   = " + Conversions.ToString(ModH0711KC_Main.gintIni会社);
            strSQL = strSQL + " AND TENPO    = " + Conversions.ToString(intTenpo);
            // The slash-stripped text converts to an integer such as 20261130.
            strSQL = strSQL + " AND S_DATE   = " + Conversions.ToString(Conversions.ToInteger(txtDate.Text.Replace("/", "")));
            try {
                {
                    var withBlock = mcmdMate;
                    withBlock.CommandType = System.Data.CommandType.Text;
                    withBlock.CommandText = strSQL;
                    withBlock.Connection = ModH0711KC_Main.mcnnMate;
                    withBlock.Transaction = mtrnOracle;

                    lngRecCnt = withBlock.ExecuteNonQuery();
                }

                ModH0711KC_Main.gobjCommDB.psbログ出力(ModH0711KC_Main.gstrPGMID + " TNA_UPHISのデータを削除しました。");
                return true;
            }
            catch (Exception) {
                mtrnOracle.Rollback();
                ModH0711KC_Main.gobjCommDB.psbログ出力ERR(ModH0711KC_Main.gstrPGMID, " TNA_UPHISデータ削除処理にてエラー発生　SQL:" + strSQL);
                return false;
            }
        }  // DelTNA_UPHIS

        /// <summary>
        /// Inserts the row for one store and department when CheckTNA_UPHIS finds none, and updates
        /// it when one exists. It returns 0 on success, -1 when the check failed and -2 when the
        /// write failed. Both errors have already rolled back mtrnOracle.
        /// </summary>
        private int SetTNA_UPHIS(int intTenpo, int intBumon, int intTaisyo, int nowDate, int nowTime) {
            int lngRecCnt = 0;
            int lngResCd;
            var strSQL = "";
            lngRecCnt = CheckTNA_UPHIS(intTenpo, intBumon);
            if (lngRecCnt == 0) {
                strSQL = MakeSqlSetTNA_UPHIS(1, intTenpo, intBumon, intTaisyo, nowDate, nowTime);
            }
            else if (lngRecCnt == 1) {
                strSQL = MakeSqlSetTNA_UPHIS(2, intTenpo, intBumon, intTaisyo, nowDate, nowTime);
            }
            else {
                return -1;
            }

            try {
                {
                    var withBlock = mcmdMate;
                    withBlock.CommandType = System.Data.CommandType.Text;
                    withBlock.CommandText = strSQL;
                    withBlock.Connection = ModH0711KC_Main.mcnnMate;
                    withBlock.Transaction = mtrnOracle;

                    lngRecCnt = withBlock.ExecuteNonQuery();
                }

                ModH0711KC_Main.gobjCommDB.psbログ出力(ModH0711KC_Main.gstrPGMID + ",店舗ｺｰﾄﾞ:" + Conversions.ToString(intTenpo) + " 部門ｺｰﾄﾞ:" + Conversions.ToString(intBumon) + " をTNA_UPHISに登録しました。");
                lngResCd = 0;
            }
            catch (Exception) {
                mtrnOracle.Rollback();
                ModH0711KC_Main.gobjCommDB.psbログ出力ERR(ModH0711KC_Main.gstrPGMID, " TNA_UPHIS設定処理にてエラー発生　SQL:" + strSQL);
                lngResCd = -2;
            }

            return lngResCd;
        }  // SetTNA_UPHIS

        /// <summary>
        /// Builds the statement text only. intFlg 1 gives an INSERT with BACHDATE and BACHTIME 0.
        /// intFlg 2 gives an UPDATE matched on company, store, date and department that also sets
        /// BACHDATE to 0. Any other flag returns an empty string.
        /// </summary>
        private string MakeSqlSetTNA_UPHIS(int intFlg, int intTenpo, int intBumon, int intTaisyo, int nowDate, int nowTime) {
            var strSQL = "";
            if ((intFlg == 1)) {
                // ＩＮＳＥＲＴ
                strSQL = " INSERT INTO TNA_UPHIS (";
                strSQL = strSQL + "  KAISYA   ";
                strSQL = strSQL + " ,TENPO    ";
                strSQL = strSQL + " ,S_DATE   ";
                strSQL = strSQL + " ,BUMON    ";
                strSQL = strSQL + " ,TAISYO   ";
                strSQL = strSQL + " ,KOSDATE  ";
                strSQL = strSQL + " ,KOSTIME  ";
                strSQL = strSQL + " ,BACHDATE ";
                strSQL = strSQL + " ,BACHTIME ";
                strSQL = strSQL + " ) VALUES ( ";
                strSQL = strSQL + "   " + Conversions.ToString(ModH0711KC_Main.gintIni会社);
                strSQL = strSQL + " , " + Conversions.ToString(intTenpo);
                // S_DATE is the form text with the slashes removed.
                strSQL = strSQL + " , " + Conversions.ToString(Conversions.ToInteger(txtDate.Text.Replace("/", "")));
                strSQL = strSQL + " , " + Conversions.ToString(intBumon);
                strSQL = strSQL + " , " + Conversions.ToString(intTaisyo);
                strSQL = strSQL + " , " + Conversions.ToString(nowDate);
                strSQL = strSQL + " , " + Conversions.ToString(nowTime);
                strSQL = strSQL + " , 0 ";
                strSQL = strSQL + " , 0 ";
                strSQL = strSQL + ")";
            }
            else if ((intFlg == 2)) {
                // ＵＰＤＡＴＥ
                strSQL = " UPDATE TNA_UPHIS ";
                strSQL = strSQL + "  SET   ";
                // The key columns are set to the same values they are matched on, so only TAISYO,
                // KOSDATE, KOSTIME and BACHDATE actually change.
                strSQL = strSQL + "  KAISYA   = " + Conversions.ToString(ModH0711KC_Main.gintIni会社);
                strSQL = strSQL + " ,TENPO    = " + Conversions.ToString(intTenpo);
                strSQL = strSQL + " ,S_DATE   = " + Conversions.ToString(Conversions.ToInteger(txtDate.Text.Replace("/", "")));
                strSQL = strSQL + " ,BUMON    = " + Conversions.ToString(intBumon);
                strSQL = strSQL + " ,TAISYO   = " + Conversions.ToString(intTaisyo);
                strSQL = strSQL + " ,KOSDATE  = " + Conversions.ToString(nowDate);
                strSQL = strSQL + " ,KOSTIME  = " + Conversions.ToString(nowTime);
                strSQL = strSQL + " ,BACHDATE = 0";
                strSQL = strSQL + " WHERE ";
                strSQL = strSQL + "     KAISYA   = " + Conversions.ToString(ModH0711KC_Main.gintIni会社);
                strSQL = strSQL + " AND TENPO    = " + Conversions.ToString(intTenpo);
                strSQL = strSQL + " AND S_DATE   = " + Conversions.ToString(Conversions.ToInteger(txtDate.Text.Replace("/", "")));
                strSQL = strSQL + " AND BUMON    = " + Conversions.ToString(intBumon);
            }

            return strSQL;
        }  // MakeSqlSetTNA_UPHIS

        /// <summary>
        /// Returns 1 when a row exists for the key, 0 when none does, and -1 after rolling back
        /// mtrnOracle on error. Only the text and connection are set here, so CommandType and
        /// Transaction stay as DelTNA_UPHIS or the previous SetTNA_UPHIS left them on mcmdMate.
        /// </summary>
        private int CheckTNA_UPHIS(int intTenpo, int intBumon) {
            int resCd;
            var strSQL = "";

            strSQL = " SELECT ";
            strSQL = strSQL + "    TAISYO ";
            strSQL = strSQL + " FROM  TNA_UPHIS ";
            strSQL = strSQL + " WHERE ";
            strSQL = strSQL + " KAISYA =  " + Conversions.ToString(ModH0711KC_Main.gintIni会社);
            strSQL = strSQL + " AND TENPO = " + Conversions.ToString(intTenpo);
            strSQL = strSQL + " AND S_DATE =   " + Conversions.ToString(Conversions.ToInteger(txtDate.Text.Replace("/", "")));
            strSQL = strSQL + " AND BUMON = " + Conversions.ToString(intBumon);

            try {
                {
                    var withBlock = mcmdMate;
                    withBlock.CommandText = strSQL;
                    withBlock.Connection = ModH0711KC_Main.mcnnMate;
                }

                // The reader must be closed before mcmdMate runs again, because one connection
                // cannot run a command while a reader is open.
                mdrdMate = mcmdMate.ExecuteReader();
                // HasRows is true for any match, so several rows for the same key also give 1.
                if (mdrdMate.HasRows) {
                    resCd = 1;
                }
                else {
                    resCd = 0;
                }

                mdrdMate.Close();
            }
            catch (Exception) {
                mtrnOracle.Rollback();
                ModH0711KC_Main.gobjCommDB.psbログ出力ERR(ModH0711KC_Main.gstrPGMID, " TNA_UPHISチェック処理にてエラー発生　SQL:" + strSQL);
                resCd = -1;
            }

            return resCd;
        }  // CheckTNA_UPHIS

        /// <summary>
        /// Empties TNATZ_SV and then copies all of TNATZ, unfiltered by date or store, each in its
        /// own committed transaction. If the copy fails after the delete committed, the backup
        /// stays empty. The seed data gives six rows.
        /// </summary>
        private bool CopyTNATZToTNATZ_SV() {
            // バックアップテーブル（TNATZ_SV）から棚卸伝票データを削除
            if (DelTNATZ_SV() < 0)
                return false;

            // バックアップテーブル（TNATZ_SV）に棚卸伝票データをコピーする
            if (SetTNATZ_SV() < 0)
                return false;

            return true;
        }  // CopyTNATZToTNATZ_SV

        /// <summary>
    /// 棚卸伝票をバックアップテーブル（TNATZ_SV）から削除 
    /// </summary>
    /// <returns>
    /// >=0:         ：正常処理
    /// -1:          ：エラー
    /// </returns>
        private int DelTNATZ_SV() {
            int lngRecCnt;
            var strSQL = "";

            // 削除用のＳＱＬ文を作成
            strSQL = " DELETE FROM TNATZ_SV   ";

            // トランザクションを開始する
            mtrnOracle = ModH0711KC_Main.mcnnMate.BeginTransaction();
            // 削除するSQLを実行する
            try {
                var withBlock = mcmdMate;
                withBlock.CommandType = System.Data.CommandType.Text;
                withBlock.CommandText = strSQL;
                withBlock.Connection = ModH0711KC_Main.mcnnMate;
                withBlock.Transaction = mtrnOracle;

                lngRecCnt = mcmdMate.ExecuteNonQuery();

                mtrnOracle.Commit();

                ModH0711KC_Main.gobjCommDB.psbログ出力(ModH0711KC_Main.gstrPGMID + " TNATZ_SVのデータを削除しました。");
                return 0;
            }
            catch (Exception) {
                // If the delete failed, the transaction is still open. Rollback ends it so the
                // connection can begin the next transaction.
                mtrnOracle.Rollback();
                ModH0711KC_Main.gobjCommDB.psbログ出力ERR(ModH0711KC_Main.gstrPGMID, " TNATZ_SVデータ削除処理にてエラー発生　SQL:" + strSQL);
                return -1;
            }
        }  // DelTNATZ_SV

        /// <summary>
    /// 棚卸伝票をバックアップテーブル（TNATZ_SV）に登録
    /// </summary>
    /// <returns>
    /// 0:       ：正常処理
    /// -1:       ：エラー
    /// </returns>
        private int SetTNATZ_SV() {
            int lngRecCnt = 0;
            int lngResCd;
            var strSQL = "";

            // 登録用のＳＱＬ文を作成
            strSQL = " INSERT INTO TNATZ_SV   ";
            strSQL = strSQL + " SELECT *     ";
            strSQL = strSQL + " FROM   TNATZ    ";

            // トランザクションを開始する
            mtrnOracle = ModH0711KC_Main.mcnnMate.BeginTransaction();
            try {
                var withBlock = mcmdMate;
                withBlock.CommandType = System.Data.CommandType.Text;
                withBlock.CommandText = strSQL;
                withBlock.Connection = ModH0711KC_Main.mcnnMate;
                withBlock.Transaction = mtrnOracle;

                lngRecCnt = mcmdMate.ExecuteNonQuery();

                mtrnOracle.Commit();
                ModH0711KC_Main.gobjCommDB.psbログ出力(ModH0711KC_Main.gstrPGMID + " TNATZ_SVにTNATZをバックアップしました。");

                lngResCd = 0;
            }
            catch (Exception) {
                mtrnOracle.Rollback();
                ModH0711KC_Main.gobjCommDB.psbログ出力ERR(ModH0711KC_Main.gstrPGMID, " TNATZ_SV設定処理にてエラー発生　SQL:" + strSQL);
                lngResCd = -1;
            }

            return lngResCd;
        }  // SetTNATZ_SV

        /// <summary>
        /// For each store with TANA_FLAG 1, clears that store's ZAITZ rows for the date one
        /// department at a time, skipping TA_FLAG 4 departments, then clears its history for the
        /// date. Everything joins the click's first transaction through gobjZaitz. Example on
        /// 20261130: store 101 loses 101/10/9999 but keeps 101/40/9999.
        /// </summary>
        private bool Fnc前回棚卸削除() {
            var aryKeys = new object[1];

            // 在庫データ と 棚卸履歴の前回データを削除
            int lngTan_date = Conversions.ToInteger(Strings.Replace(txtDate.Text, "/", "", 1));

            System.Data.DataRow drFind;
            // Set once before the loops; gobjZaitz uses it for every clear call.
            ModH0711KC_Main.gobjZaitz.mtrnOracle = mtrnOracle;
            foreach (System.Data.DataRow drEnumTenpo in ModH0711KC_Main.gdtbTenpo.Rows) {
                // TANA_FLAG is read for every store row, so a NULL here throws before the commit,
                // and the click's using block rolls back.
                if (Conversions.ToInteger(drEnumTenpo["TANA_FLAG"]) == 1) {
                    {
                        var withBlock = ModH0711KC_Main.gobjZaitz;
                        withBlock.mintZKAISYA = ModH0711KC_Main.gintIni会社;
                        withBlock.mintZTENPO = Conversions.ToInteger(drEnumTenpo["TENPOCD"]);
                        withBlock.mintZSDATE = lngTan_date;
                        // 在庫データクリア
                        withBlock.mintTKAISYA = ModH0711KC_Main.gintIni会社;
                        // 棚卸履歴データクリア
                        withBlock.mintTCD = Conversions.ToInteger(drEnumTenpo["TENPOCD"]);
                        withBlock.mintTTAN_DATE = lngTan_date;
                        foreach (System.Data.DataRow drEnum in ModH0711KC_Main.gdtbBumon.Rows) {
                            // Only the department changes inside this loop. The company, store and
                            // date fields stay as the store loop set them.
                            ModH0711KC_Main.gobjZaitz.mintZBUMON = Conversions.ToInteger(drEnum["BUMONCD"]);
                            aryKeys[0] = ModH0711KC_Main.gobjZaitz.mintZBUMON;
                            // Rows.Find requires gdtbBumon to have its primary key on the
                            // department code.
                            drFind = ModH0711KC_Main.gdtbBumon.Rows.Find(aryKeys);
                            if (drFind is null)
                                continue;
                            // 在庫を全て引いた場合はON_LINE_Hで引いており、
                            // 在庫から引いている表示部門ＣＤが無く在庫の
                            // データが無残留してしまうので全部門引落はそのＣＤで引く
                            if ((Conversions.ToInteger(drFind["TA_FLAG"]) != 4)) {
                                // 在庫データ削除
                                if (!ModH0711KC_Main.gobjZaitz.Fnc在庫ＴＲ_Data_ClearB())
                                    return false;
                            }
                        }

                        // 棚卸履歴データ削除
                        if (!ModH0711KC_Main.gobjZaitz.Fnc棚卸履歴_Data_Clear())
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// For each store with TANA_FLAG 1, sets that store's history row for the date with the
        /// configured terminal and this program's id, for example 101/1/H0711KC, in the click's
        /// first transaction. The first failure returns false.
        /// </summary>
        private bool Fnc棚卸履歴セット() {
            int lngTan_date = Conversions.ToInteger(Strings.Replace(txtDate.Text, "/", "", 1));

            ModH0711KC_Main.gobjZaitz.mtrnOracle = mtrnOracle;
            foreach (System.Data.DataRow drEnumTenpo in ModH0711KC_Main.gdtbTenpo.Rows) {
                if (Conversions.ToInteger(drEnumTenpo["TANA_FLAG"]) == 1) {
                    {
                        var withBlock = ModH0711KC_Main.gobjZaitz;
                        // Clearing first keeps the previous store's values out of this store's
                        // row.
                        withBlock.sub棚卸履歴_clear();

                        withBlock.mintTKAISYA = ModH0711KC_Main.gintIni会社;
                        withBlock.mintTCD = Conversions.ToInteger(drEnumTenpo["TENPOCD"]);
                        withBlock.mintTTAN_DATE = lngTan_date;
                        // 計上端末
                        withBlock.mintTTNMTNO = ModH0711KC_Main.gintIni端末;
                        // 計上プログラムＩＤ
                        withBlock.mstrTPGMID = ModH0711KC_Main.gstrPGMID;
                        // 棚卸履歴まだなければセットする
                        if (!withBlock.Fnc棚卸履歴_Data_Set())
                            return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Sets up the shared aggregation form for count details on the date and shows it modally.
        /// It adds the output's row count to mdecRec_Cnt and merges the rows into gdtbMain. It
        /// returns false only when the dialog was cancelled.
        /// </summary>
        private bool Fnc棚卸在庫取得_Main() {
            System.Data.DataTable dtbWork;
            int lngHizuke = Conversions.ToInteger(Strings.Replace(txtDate.Text, "/", "", 1));
            string strSort_Code = " TENPO , BUMON , JAN , MKUBN ";
            System.Data.DataView dtvTemp;

            // 棚卸and出荷and入庫Ｔｙｏｕｓａ引落領収Ｔｙｏｕｓａ 集計取得
            Frm集計明細.mFrm集計明細 objFrm集計明細 = ModH0711KC_Main.gFrm集計明細;
            {
                var withBlock = objFrm集計明細;
                {
                    withBlock.subPara_new();
                    // 棚卸明細データ
                    withBlock.gintDataTableNo = 1;

                    // バラ種別(0:SMILE対象外)
                    withBlock.gintBaraType = 1;

                    // 棚卸明細絞込用
                    withBlock.gintTanaDate = lngHizuke;
                    withBlock.gblnTanaFlag = true;

                    // 使用取得テーブル込み ヒント設定
                    withBlock.gParaヒント[4].strHinto = " /*+ INDEX(urtzm urtzm_idx_3) */ ";
                    withBlock.gParaヒント[6].strHinto = " /*+ INDEX(sitzm sitzm_idx_3) */ ";
                    withBlock.gParaヒント[8].strHinto = " /*+ INDEX(idotz idotz_idx_3) */ ";

                    // 基本情報絞込み
                    //  取引日開始
                    withBlock.gPara基本[1].blnWhereFlag = false;
                    withBlock.gPara基本[3].intGroup = 0;
                    withBlock.gPara基本[6].intGroup = 1;
                    withBlock.gPara基本[10].intGroup = 2;

                    // 取得項目
                    withBlock.gPara取得[41].blnGetFlag = true;
                    // Type 1 takes item 32 and any other value takes item 31, each added with
                    // weight 1.
                    if ((ModH0711KC_Main.gintIni棚卸Type == 1)) {
                        withBlock.gPara取得[32].blnGetFlag = true;
                        withBlock.gPara取得[32].intTotal41 = 1;
                    }
                    else {
                        withBlock.gPara取得[31].blnGetFlag = true;
                        withBlock.gPara取得[31].intTotal41 = 1;
                    }

                    // Mode 1 adds items 33 to 35 and subtracts 36 and 37. With movements of 1, 2,
                    // 4, 8 and 16 pieces on a count of 5, that gives 5 + 1 + 2 + 4 - 8 - 16 = -12.
                    // Mode 2 applies only the subtractions, giving 5 - 8 - 16 = -19. Any other
                    // mode adds nothing.
                    if ((ModH0711KC_Main.gintIni棚卸補正 == 1)) {
                        // 入庫加算位置設定（入最中歴出移領)
                        withBlock.gPara取得[33].blnGetFlag = true;
                        withBlock.gPara取得[33].intTotal41 = 1;
                        withBlock.gPara取得[34].blnGetFlag = true;
                        withBlock.gPara取得[34].intTotal41 = 1;
                        withBlock.gPara取得[35].blnGetFlag = true;
                        withBlock.gPara取得[35].intTotal41 = 1;
                        withBlock.gPara取得[36].blnGetFlag = true;
                        withBlock.gPara取得[36].intTotal41 = -1;
                        withBlock.gPara取得[37].blnGetFlag = true;
                        withBlock.gPara取得[37].intTotal41 = -1;
                    }
                    else if ((ModH0711KC_Main.gintIni棚卸補正 == 2)) {
                        // 在庫売上位置設定（入最中歴出移領)
                        withBlock.gPara取得[36].blnGetFlag = true;
                        withBlock.gPara取得[36].intTotal41 = -1;
                        withBlock.gPara取得[37].blnGetFlag = true;
                        withBlock.gPara取得[37].intTotal41 = -1;
                    }


                    // 明細情報
                    // 項目情報（存在有無は別のモジュールで取得）
                    withBlock.gPara明細[1].blnGetFlag = true; // 部門
                    withBlock.gPara明細[2].blnGetFlag = true; // ＪＡＮコード
                    withBlock.gPara明細[3].blnGetFlag = true; // 取引区分
                    withBlock.gPara明細[C_レポート].blnGetFlag = true; // レポート
                    withBlock.gPara明細[C_レジ].blnGetFlag = true;

                    // 上部分条件チェック処理呼出
                    withBlock.ShowDialog();

                    if ((withBlock.gblnCancel)) {
                        return false;
                    }
                    else {
                        // The count is taken before any store or department filtering, so skipped
                        // rows are included.
                        mdecRec_Cnt = mdecRec_Cnt + withBlock.gudtOutTable_1.Rows.Count;
                    }
                }
            }

            sub棚卸Data_To_dtbMain();
            // dtbMainに読み込んだ棚卸ソートキー順でデータを入れなおし
            dtvTemp = ModH0711KC_Main.gdtbMain.DefaultView;
            dtbWork = ModH0711KC_Main.gdtbMain.Clone();
            dtvTemp.Sort = strSort_Code;
            foreach (System.Data.DataRowView drv in dtvTemp) {
                dtbWork.ImportRow(drv.Row);
            }

            ModH0711KC_Main.gdtbMain.Clear();
            ModH0711KC_Main.gdtbMain = dtbWork;

            return true;
        }

        /// <summary>
        /// Copies each aggregated row into the module fields, then either adds it to gdtbMain or,
        /// when the key already exists, adds its amounts to that row. Repeated keys in the output
        /// are therefore summed. MKUBN is always 0 here, so in effect the key is store, department
        /// and JAN.
        /// </summary>
        private void sub棚卸Data_To_dtbMain() {
            int lngEnd_row, i;
            System.Data.DataRow drRW;
            System.Data.DataRow drFind;
            object[] aryKeys = new object[4];

            Frm集計明細.mFrm集計明細 objFrm集計明細 = ModH0711KC_Main.gFrm集計明細;
            // 集計結果をdtbMain_newに取り込む
            lngEnd_row = objFrm集計明細.gudtOutTable_1.Rows.Count;
            for (i = 0; i <= lngEnd_row - 1; i++) {
                drRW = objFrm集計明細.gudtOutTable_1.Rows[i];
                // 集計結果を読み込み
                // 棚卸
                ModH0711KC_Main.gintTenpo = Conversions.ToInteger(drRW["GTENPO"]);
                ModH0711KC_Main.gintBumon = Conversions.ToInteger(drRW["GBUMON"]);
                ModH0711KC_Main.glngJan = Conversions.ToLong(drRW["GSYOHN"]);
                ModH0711KC_Main.gintMkubn = 0;
                ModH0711KC_Main.gdecKosu = Conversions.ToDecimal(drRW["TOT1_KOSU"]);
                ModH0711KC_Main.gdecDKEI = Conversions.ToDecimal(drRW["TOT1_DKEI"]);
                ModH0711KC_Main.gdecDKEIS = Conversions.ToDecimal(drRW["TOT1_DKEI_S"]);
                ModH0711KC_Main.gdecUKEI = Conversions.ToDecimal(drRW["TOT1_UKEI"]);
                ModH0711KC_Main.gdecUKEIS = Conversions.ToDecimal(drRW["TOT1_UKEI_S"]);

                // データ登録・更新
                aryKeys[0] = ModH0711KC_Main.gintTenpo;
                aryKeys[1] = ModH0711KC_Main.gintBumon;
                aryKeys[2] = ModH0711KC_Main.glngJan;
                aryKeys[3] = ModH0711KC_Main.gintMkubn;
                // Find takes the key values in primary key column order: TENPO, BUMON, JAN, MKUBN.
                drFind = ModH0711KC_Main.gdtbMain.Rows.Find(aryKeys);
                if (drFind is null) {
                    // 条件にあてはまるデータが見つからなかったので新規登録
                    subMain_Insert(3);
                }
                else {
                    // 条件にあてはまるデータが見つかったので更新
                    sub棚卸Main_UpDate(drFind);
                }
            }
        }

        /// <summary>
        /// Adds the current module values to the five TA columns of the existing row; for example,
        /// 3 pieces plus 2 gives 5.
        /// </summary>
        private void sub棚卸Main_UpDate(System.Data.DataRow rowFind) {
            rowFind["TAKOSU"] = Conversions.ToDecimal(rowFind["TAKOSU"]) + ModH0711KC_Main.gdecKosu;
            rowFind["TADKEI"] = Conversions.ToDecimal(rowFind["TADKEI"]) + ModH0711KC_Main.gdecDKEI;
            rowFind["TADKEIS"] = Conversions.ToDecimal(rowFind["TADKEIS"]) + ModH0711KC_Main.gdecDKEIS;
            rowFind["TAUKEI"] = Conversions.ToDecimal(rowFind["TAUKEI"]) + ModH0711KC_Main.gdecUKEI;
            rowFind["TAUKEIS"] = Conversions.ToDecimal(rowFind["TAUKEIS"]) + ModH0711KC_Main.gdecUKEIS;
        }

        /// <summary>
        /// Disposes the previous gdtbMain and creates an empty one keyed by TENPO, BUMON, JAN and
        /// MKUBN. Every column defaults to 0 or an empty string, so columns no step fills, such as
        /// the TY columns, STIME and HINBAN, read as zero or empty.
        /// </summary>
        private void subgdtbMain_New_Set() {
            System.Data.DataColumn[] ClmCd = new System.Data.DataColumn[4];
            System.Data.DataTable dtbWork;
            ModH0711KC_Main.gdtbMain.Dispose();
            ModH0711KC_Main.gdtbMain = new System.Data.DataTable();
            dtbWork = ModH0711KC_Main.gdtbMain;
            {
                var withBlock = dtbWork;
                // 主キーを作成するためにクリアしておく
                withBlock.Clear();

                // 列を追加
                ClmCd[0] = withBlock.Columns.Add("TENPO", typeof(int));
                withBlock.Columns["TENPO"].DefaultValue = 0;

                ClmCd[1] = withBlock.Columns.Add("BUMON", typeof(int));
                withBlock.Columns["BUMON"].DefaultValue = 0;

                ClmCd[2] = withBlock.Columns.Add("JAN", typeof(long));
                withBlock.Columns["JAN"].DefaultValue = 0;

                ClmCd[3] = withBlock.Columns.Add("MKUBN", typeof(int));
                withBlock.Columns["MKUBN"].DefaultValue = 0;

                // The key lets sub棚卸Data_To_dtbMain find existing rows, and Rows.Add throws on a
                // duplicate key.
                withBlock.PrimaryKey = ClmCd;

                withBlock.Columns.Add("TAKOSU", typeof(decimal));
                withBlock.Columns["TAKOSU"].DefaultValue = 0;

                withBlock.Columns.Add("TADKEI", typeof(decimal));
                withBlock.Columns["TADKEI"].DefaultValue = 0;

                withBlock.Columns.Add("TADKEIS", typeof(decimal));
                withBlock.Columns["TADKEIS"].DefaultValue = 0;

                withBlock.Columns.Add("TAUKEI", typeof(decimal));
                withBlock.Columns["TAUKEI"].DefaultValue = 0;

                withBlock.Columns.Add("TAUKEIS", typeof(decimal));
                withBlock.Columns["TAUKEIS"].DefaultValue = 0;

                withBlock.Columns.Add("TYKOSU", typeof(decimal));
                withBlock.Columns["TYKOSU"].DefaultValue = 0;

                withBlock.Columns.Add("TYDKEI", typeof(decimal));
                withBlock.Columns["TYDKEI"].DefaultValue = 0;

                withBlock.Columns.Add("TYDKEIS", typeof(decimal));
                withBlock.Columns["TYDKEIS"].DefaultValue = 0;

                withBlock.Columns.Add("TYUKEI", typeof(decimal));
                withBlock.Columns["TYUKEI"].DefaultValue = 0;

                withBlock.Columns.Add("TYUKEIS", typeof(decimal));
                withBlock.Columns["TYUKEIS"].DefaultValue = 0;

                withBlock.Columns.Add("STIME", typeof(int));
                withBlock.Columns["STIME"].DefaultValue = 0;

                withBlock.Columns.Add("HINBAN", typeof(string));
                withBlock.Columns["HINBAN"].DefaultValue = "";

                withBlock.Columns.Add("COLONO", typeof(int));
                withBlock.Columns["COLONO"].DefaultValue = 0;

                withBlock.Columns.Add("SIZENO", typeof(int));
                withBlock.Columns["SIZENO"].DefaultValue = 0;

                withBlock.Columns.Add("KISETU", typeof(int));
                withBlock.Columns["KISETU"].DefaultValue = 0;

                withBlock.Columns.Add("COLOR", typeof(string));
                withBlock.Columns["COLOR"].DefaultValue = "";

                withBlock.Columns.Add("SSIZE", typeof(string));
                withBlock.Columns["SSIZE"].DefaultValue = "";
            }
        }
    }
}
