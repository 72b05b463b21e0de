/*
 * Runs one inventory-setting pass for the date typed on the form. The click validates the date and
 * gathers aggregated count rows into gdtbMain. In one transaction it then clears the counted
 * stores' previous stock and history, writes the new stock and sets history. After that commit,
 * the backup and the management tables are rebuilt in separate transactions. Any step that returns
 * false stops the pass with a message that is also logged.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using Microsoft.VisualBasic;
using Microsoft.VisualBasic.CompilerServices;
using Npgsql;

namespace H0711KC {
    // 棚卸管理設定
    public partial class mFrmH0711KC : Form {
        // 集計明細の明細項目番号
        private const int C_レポート = 4;
        private const int C_レジ = 5;

        /// <summary>
        /// Shared by every step. Each step that begins a transaction overwrites it, so it always
        /// holds the latest one.
        /// </summary>
        private NpgsqlTransaction mtrnOracle;
        /// <summary>
        /// Reused for all SQL on this form. Each use resets its text and connection, and settings
        /// it does not reset carry over to the next use.
        /// </summary>
        private NpgsqlCommand mcmdMate = new NpgsqlCommand();
        private NpgsqlDataReader mdrdMate;
        /// <summary>
        /// Reset on each click and shown in the success message.
        /// </summary>
        private decimal mdecRec_Cnt;

        internal Label lblDate;
        internal TextBox txtDate;
        internal Button cmdExec;
        internal Button cmdEnd;
        internal Label lblMsg;

        public mFrmH0711KC() {
            lblDate = new Label { Text = "棚卸日", Location = new System.Drawing.Point(20, 23), AutoSize = true };
            // The default is today's date, formatted with the pattern the click handler parses.
            txtDate = new TextBox { Location = new System.Drawing.Point(90, 20), Width = 110, Text = DateAndTime.Today.ToString("yyyy/MM/dd") };
            cmdExec = new Button { Text = "実行", Location = new System.Drawing.Point(90, 60), Height = 30 };
            cmdEnd = new Button { Text = "終了", Location = new System.Drawing.Point(190, 60), Height = 30 };
            lblMsg = new Label { Location = new System.Drawing.Point(20, 100), Size = new System.Drawing.Size(330, 40) };
            cmdExec.Click += cmdExec_Click;
            cmdEnd.Click += cmdEnd_Click;
            Controls.AddRange(new Control[] { lblDate, txtDate, cmdExec, cmdEnd, lblMsg });
            Text = "棚卸管理設定";
            ClientSize = new System.Drawing.Size(370, 150);
        }

        private void cmdExec_Click(object sender, EventArgs e) {
            DateTime dtmTanaDate;
            mdecRec_Cnt = 0;
            // Only an exact match is accepted, so 2026/1/5 and 2026/13/45 fail. Every later step
            // strips the slashes and converts the text to an integer date, relying on this check.
            if (!DateTime.TryParseExact(txtDate.Text, "yyyy/MM/dd", CultureInfo.InvariantCulture, DateTimeStyles.None, out dtmTanaDate)) {
                sub結果表示("棚卸日を yyyy/MM/dd で入力してください。");
                return;
            }
            ModH0711KC_Main.gobjCommDB.psbログ出力(ModH0711KC_Main.gstrPGMID + " 棚卸管理設定 開始 棚卸日:" + txtDate.Text);

            // 棚卸在庫取得
            subgdtbMain_New_Set();
            if (!Fnc棚卸在庫取得_Main()) {
                sub結果表示("集計が中止されました。");
                return;
            }

            // 前回棚卸削除・在庫書込・棚卸履歴セット（例外のときは Dispose でロールバック）
            using (mtrnOracle = ModH0711KC_Main.mcnnMate.BeginTransaction()) {
                // The stock may be written only after the old rows are cleared. Any false skips
                // the rest, and the return leaves the uncommitted work to Dispose.
                if (!(Fnc前回棚卸削除() && Fnc棚卸在庫書込() && Fnc棚卸履歴セット())) {
                    sub結果表示("データベースエラーのため中止しました。");
                    return;
                }
                mtrnOracle.Commit();
            }

            // This runs after the commit, so a failure here leaves the new stock and history
            // committed.
            if (!CopyTNATZToTNATZ_SV()) {
                sub結果表示("データベースエラーのため中止しました。");
                return;
            }

            try {
                // Fnc棚卸管理設定 replaces mtrnOracle with its own transaction, and that is the
                // transaction the finally disposes.
                if (!Fnc棚卸管理設定()) {
                    sub結果表示("データベースエラーのため中止しました。");
                    return;
                }
            }
            finally {
                // 例外のとき、棚卸管理設定のトランザクションをロールバック（完了済みなら何もしない）
                mtrnOracle.Dispose();
            }
            sub結果表示(mdecRec_Cnt.ToString() + " 件の棚卸在庫を設定しました。");
        }

        private void cmdEnd_Click(object sender, EventArgs e) {
            Close();
        }

        private void sub結果表示(string strMsg) {
            lblMsg.Text = strMsg;
            ModH0711KC_Main.gobjCommDB.psbログ出力(ModH0711KC_Main.gstrPGMID + " " + strMsg);
        }

        // 集計明細の現在行を gdtbMain に追加（3:棚卸）
        private void subMain_Insert(int intType) {
            // Values come from the module fields that sub棚卸Data_To_dtbMain sets. The caller checks
            // the key with Rows.Find first, because a duplicate TENPO/BUMON/JAN/MKUBN would
            // violate the primary key.
            System.Data.DataRow drNew = ModH0711KC_Main.gdtbMain.NewRow();
            drNew["TENPO"] = ModH0711KC_Main.gintTenpo;
            drNew["BUMON"] = ModH0711KC_Main.gintBumon;
            drNew["JAN"] = ModH0711KC_Main.glngJan;
            drNew["MKUBN"] = ModH0711KC_Main.gintMkubn;
            if (intType == 3) {
                drNew["TAKOSU"] = ModH0711KC_Main.gdecKosu;
                drNew["TADKEI"] = ModH0711KC_Main.gdecDKEI;
                drNew["TADKEIS"] = ModH0711KC_Main.gdecDKEIS;
                drNew["TAUKEI"] = ModH0711KC_Main.gdecUKEI;
                drNew["TAUKEIS"] = ModH0711KC_Main.gdecUKEIS;
            }
            ModH0711KC_Main.gdtbMain.Rows.Add(drNew);
        }

        // gdtbMain を在庫（ZAITZ）に書く：前回棚卸削除と同じ店舗（TANA_FLAG 1）・部門（TA_FLAG 4以外）
        private bool Fnc棚卸在庫書込() {
            System.Data.DataRow drFind;
            int lngTan_date = Conversions.ToInteger(Strings.Replace(txtDate.Text, "/", "", 1));
            var withBlock = ModH0711KC_Main.gobjZaitz;
            // The inserts join the click's first transaction, so a later failure rolls them back
            // together with the clears.
            withBlock.mtrnOracle = mtrnOracle;
            foreach (System.Data.DataRow drEnum in ModH0711KC_Main.gdtbMain.Rows) {
                // Stores not flagged for counting, such as 103, are skipped even though their rows
                // were aggregated.
                if (ModH0711KC_Main.gdtbTenpo.Select("TENPOCD = " + Conversions.ToString(Conversions.ToInteger(drEnum["TENPO"])) + " AND TANA_FLAG = 1").Length == 0)
                    continue;
                drFind = ModH0711KC_Main.gdtbBumon.Rows.Find(drEnum["BUMON"]);
                // TA_FLAG 4 departments are skipped here just as in the clear step, so their
                // previous stock stays. Departments missing from gdtbBumon are skipped too.
                if (drFind is null || Conversions.ToInteger(drFind["TA_FLAG"]) == 4)
                    continue;
                withBlock.mintZKAISYA = ModH0711KC_Main.gintIni会社;
                withBlock.mintZTENPO = Conversions.ToInteger(drEnum["TENPO"]);
                withBlock.mintZSDATE = lngTan_date;
                withBlock.mintZBUMON = Conversions.ToInteger(drEnum["BUMON"]);
                withBlock.mlngZJAN = Conversions.ToLong(drEnum["JAN"]);
                withBlock.mintZMKUBN = Conversions.ToInteger(drEnum["MKUBN"]);
                withBlock.mdecZTAKOSU = Conversions.ToDecimal(drEnum["TAKOSU"]);
                withBlock.mdecZTADKEI = Conversions.ToDecimal(drEnum["TADKEI"]);
                withBlock.mdecZTADKEIS = Conversions.ToDecimal(drEnum["TADKEIS"]);
                withBlock.mdecZTAUKEI = Conversions.ToDecimal(drEnum["TAUKEI"]);
                withBlock.mdecZTAUKEIS = Conversions.ToDecimal(drEnum["TAUKEIS"]);
                // The first failed insert returns false and leaves the rollback to the caller.
                if (!withBlock.Fnc在庫ＴＲ_Data_Insert())
                    return false;
            }
            return true;
        }
    }
}
