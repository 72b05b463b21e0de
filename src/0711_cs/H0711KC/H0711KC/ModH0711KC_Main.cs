/*
 * Starts the program by reading H0711KC.ini from the executable's folder and opening one
 * PostgreSQL connection. It then loads the company's store and department tables and creates the
 * shared helper objects before the main form runs. The connection and objects live in static
 * fields that ClsCommDB and the table classes read, so Fnc初期処理 has to succeed before their methods
 * are used. When setup fails, the error goes to the log and the form never opens.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Windows.Forms;
using Microsoft.VisualBasic.CompilerServices;
using Npgsql;

namespace H0711KC {
    internal static class ModH0711KC_Main {
        public const string gstrPGMID = "H0711KC";

        // H0711KC.ini
        public static int gintIni会社;
        public static int gintIni店舗;
        public static int gintIni端末;
        public static int gintIni棚卸Type;
        public static int gintIni棚卸補正;
        public static string gstrIni接続;

        /// <summary>
        /// Opened once in Fnc初期処理 and left open; FncSQL実行 attaches every update to this connection.
        /// </summary>
        public static NpgsqlConnection mcnnMate;
        public static DataTable gdtbTenpo;
        public static DataTable gdtbBumon;
        public static DataTable gdtbMain = new DataTable();

        public static ClsCommDB gobjCommDB = new ClsCommDB();
        public static ClsTanakan gobjTanakan;
        public static ClsZaitz gobjZaitz;
        public static Frm集計明細.mFrm集計明細 gFrm集計明細;

        // 集計明細の現在行
        public static int gintTenpo;
        public static int gintBumon;
        public static long glngJan;
        public static int gintMkubn;
        public static decimal gdecKosu;
        public static decimal gdecDKEI;
        public static decimal gdecDKEIS;
        public static decimal gdecUKEI;
        public static decimal gdecUKEIS;

        [STAThread]
        public static void Main() {
            if (!Fnc初期処理()) {
                MessageBox.Show("初期処理でエラーが発生しました。" + gstrPGMID + ".log を確認してください。", gstrPGMID);
                return;
            }
            Application.Run(new mFrmH0711KC());
        }

        public static bool Fnc初期処理() {
            var strSQL = "";
            try {
                sub設定読込();
                mcnnMate = new NpgsqlConnection(gstrIni接続);
                mcnnMate.Open();

                // The company code comes from the ini file. strSQL is kept for the catch, so the
                // log shows the query that failed, or an empty SQL when reading the settings or
                // opening the connection failed first.
                strSQL = " SELECT TENPOCD, TANA_FLAG FROM TENPO WHERE KAISYA = " + Conversions.ToString(gintIni会社) + " ORDER BY TENPOCD ";
                gdtbTenpo = FncTable取得(strSQL);
                strSQL = " SELECT BUMONCD, TY_FLAG, TA_FLAG FROM BUMON WHERE KAISYA = " + Conversions.ToString(gintIni会社) + " ORDER BY BUMONCD ";
                gdtbBumon = FncTable取得(strSQL);
                // Keying on BUMONCD lets later code find a department row by its code through
                // Rows.Find.
                gdtbBumon.PrimaryKey = new[] { gdtbBumon.Columns["BUMONCD"] };
            }
            catch (Exception ex) {
                gobjCommDB.psbログ出力ERR(gstrPGMID, " 初期処理にてエラー発生　" + ex.Message + " SQL:" + strSQL);
                return false;
            }

            // These are created only after the queries succeed, so a failed setup leaves them
            // null.
            gobjTanakan = new ClsTanakan();
            gobjZaitz = new ClsZaitz();
            gFrm集計明細 = new Frm集計明細.mFrm集計明細(mcnnMate);
            return true;
        }

        private static DataTable FncTable取得(string strSQL) {
            var dtbWork = new DataTable();
            // The connection is already open, so Fill leaves it open; only the adapter is
            // disposed.
            using (var adpMate = new NpgsqlDataAdapter(strSQL, mcnnMate)) {
                adpMate.Fill(dtbWork);
            }
            return dtbWork;
        }

        // H0711KC.ini（exeと同じフォルダ）の key=value を読む
        public static void sub設定読込() {
            var dicIni = new Dictionary<string, string>();
            foreach (var strLine in File.ReadAllLines(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, gstrPGMID + ".ini"))) {
                // Splits at the first '=' only, so a value such as a connection string may itself
                // contain '='. Lines with no '=' or with '=' first are skipped, and a repeated key
                // keeps its last value. For example, "会社 = 12" gives key "会社" and value "12".
                var intPos = strLine.IndexOf('=');
                if (intPos > 0)
                    dicIni[strLine.Substring(0, intPos).Trim()] = strLine.Substring(intPos + 1).Trim();
            }
            // A missing key throws KeyNotFoundException and a non-numeric value throws in the
            // conversion. Either exception is caught in Fnc初期処理, which logs it and returns false.
            gintIni会社 = Conversions.ToInteger(dicIni["会社"]);
            gintIni店舗 = Conversions.ToInteger(dicIni["店舗"]);
            gintIni端末 = Conversions.ToInteger(dicIni["端末"]);
            gintIni棚卸Type = Conversions.ToInteger(dicIni["棚卸Type"]);
            gintIni棚卸補正 = Conversions.ToInteger(dicIni["棚卸補正"]);
            gstrIni接続 = dicIni["接続"];
        }
    }
}
