/*
 * Runs the inventory-setting form end to end against one shared PostgreSQL database. The
 * constructor reloads settings and reseeds every table before each test. Run performs Main's
 * start-up, types a date and clicks 実行. Scalar reads the results back as single aggregated strings
 * or counts, so every expected value below is traced from the seed rows.
 */
using System;
using Npgsql;
using Xunit;

// テストはデータベース h0711kc を共有する
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace H0711KC.Tests {
    // Main と同じ初期処理のあと、画面に棚卸日を入れて実行ボタンを押す
    public class H0711KCTests {
        /// <summary>
        /// ZAITZ after a run on 20261130. Store 101, department 10, JAN 4901 sums the two count
        /// rows: 3 + 2 = 5 pieces and 550 + 330 = 880. The old 101/10/9999 row is gone because
        /// department 10 has TA_FLAG 1. 101/40/9999 stays because department 40 has TA_FLAG 4.
        /// Neither 101/40/4903 nor the store 103 row is written.
        /// </summary>
        private const string C_ZAITZ_NEW = "101/10/4901/5/880,101/40/9999/44/0,102/30/4902/5/88";
        private const string C_ZAITZ = "SELECT string_agg(TENPO || '/' || BUMON || '/' || JAN || '/' || TAKOSU || '/' || TAUKEIS, ',' ORDER BY TENPO, BUMON, JAN) FROM ZAITZ WHERE SDATE = 20261130";

        public H0711KCTests() {
            // Settings must be read first, because Scalar takes its connection string from them.
            ModH0711KC_Main.sub設定読込();
            // 棚卸店舗 101・102、対象外 103；部門 TY_FLAG 0/1・TA_FLAG 1..4；棚卸伝票 2026/11/30 と 2026/10/31；前回の在庫
            Scalar("DELETE FROM TENPO; DELETE FROM BUMON; DELETE FROM TNATZ; DELETE FROM TNATZ_SV; DELETE FROM IDOTZ;"
                 + " DELETE FROM ZAITZ; DELETE FROM TNA_HIS; DELETE FROM TANAKAN; DELETE FROM TNA_UPHIS;"
                 + " INSERT INTO TENPO VALUES (1, 101, 1), (1, 102, 1), (1, 103, 0), (2, 201, 1);"
                 + " INSERT INTO BUMON VALUES (1, 10, 1, 1), (1, 20, 0, 2), (1, 30, 1, 3), (1, 40, 0, 4);"
                 + " INSERT INTO TNATZ VALUES (101, 20261130, 10, 4901, 3, 300, 330, 500, 550), (101, 20261130, 10, 4901, 2, 200, 220, 300, 330),"
                 + " (101, 20261130, 40, 4903, 7, 70, 77, 90, 99), (102, 20261130, 30, 4902, 5, 50, 55, 80, 88),"
                 + " (103, 20261130, 10, 4901, 9, 90, 99, 100, 110), (101, 20261031, 10, 4901, 1, 10, 11, 15, 16);"
                 + " INSERT INTO ZAITZ VALUES (1, 101, 20261130, 10, 9999, 0, 99, 0, 0, 0, 0), (1, 101, 20261130, 40, 9999, 0, 44, 0, 0, 0, 0);");
        }

        /// <summary>
        /// Each call uses its own connection, apart from the form's, so it sees only committed data
        /// and never joins the form's transaction.
        /// </summary>
        private static object Scalar(string strSQL) {
            using (var cnnTest = new NpgsqlConnection(ModH0711KC_Main.gstrIni接続))
            using (var cmdTest = new NpgsqlCommand(strSQL, cnnTest)) {
                cnnTest.Open();
                return cmdTest.ExecuteScalar();
            }
        }

        // subNext があれば、その結果を渡したあと同じ画面でもう一度押す
        private static string Run(string strDate, int intHosei = 0, Action<string> subNext = null) {
            // Start-up runs again on every call, so rows changed by the constructor or by the test
            // are reloaded. The correction mode is set after start-up, so start-up cannot
            // overwrite it.
            Assert.True(ModH0711KC_Main.Fnc初期処理());
            ModH0711KC_Main.gintIni棚卸補正 = intHosei;
            using (var frm = new mFrmH0711KC()) {
                // Show is needed because Button.PerformClick raises Click only on a control that
                // can be selected, which requires it to be visible.
                frm.Show();
                frm.txtDate.Text = strDate;
                frm.cmdExec.PerformClick();
                if (subNext != null) {
                    subNext(frm.lblMsg.Text);
                    frm.cmdExec.PerformClick();
                }
                return frm.lblMsg.Text;
            }
        }

        [Fact]
        public void 実行で在庫と棚卸履歴と棚卸管理を設定する() {
            // The count covers every aggregated row, including rows the write step skips, so it
            // exceeds the two new ZAITZ rows.
            Assert.StartsWith("4 件", Run("2026/11/30"));

            // 棚卸店舗の TA_FLAG 4 以外の部門を置き換え、TA_FLAG 4 の前回在庫は残す
            Assert.Equal(C_ZAITZ_NEW, Scalar(C_ZAITZ));
            Assert.Equal("101/1/H0711KC,102/1/H0711KC", Scalar("SELECT string_agg(CD || '/' || TNMTNO || '/' || PGMID, ',' ORDER BY CD) FROM TNA_HIS WHERE KAISYA = 1 AND TAN_DATE = 20261130"));
            // The backup copy is unfiltered, so it holds all six TNATZ rows, including store 103
            // and the 20261031 row.
            Assert.Equal(6L, Scalar("SELECT count(*) FROM TNATZ_SV"));
            Assert.Equal("1/1/101/10/1/1,1/1/102/10/1/1,1/1/101/30/1/3,1/1/102/30/1/3",
                         Scalar("SELECT string_agg(TENPO || '/' || TNMTNO || '/' || TTENPO || '/' || TBUMON || '/' || TYOU || '/' || TANA, ',' ORDER BY TBUMON, TTENPO) FROM TANAKAN WHERE KAISYA = 1"));
            // TAISYO is TA_FLAG minus one; for example, department 40 with TA_FLAG 4 gives 3. The
            // store 0 / department 0 row is always 3.
            Assert.Equal("0/0/3,101/10/0,101/20/1,101/30/2,101/40/3,102/10/0,102/20/1,102/30/2,102/40/3",
                         Scalar("SELECT string_agg(TENPO || '/' || BUMON || '/' || TAISYO, ',' ORDER BY TENPO, BUMON) FROM TNA_UPHIS WHERE KAISYA = 1 AND S_DATE = 20261130"));
        }

        [Fact]
        public void 同じ日の再実行は置き換えて倍にしない() {
            // Zeroing KOSDATE between the clicks lets the last assertion prove that the second
            // click rewrote every TNA_UPHIS row.
            Assert.StartsWith("4 件", Run("2026/11/30", 0, strMsg => Scalar("UPDATE TNA_UPHIS SET KOSDATE = 0")));

            Assert.Equal(C_ZAITZ_NEW, Scalar(C_ZAITZ));
            Assert.Equal(2L, Scalar("SELECT count(*) FROM TNA_HIS"));
            Assert.Equal(6L, Scalar("SELECT count(*) FROM TNATZ_SV"));
            Assert.Equal(4L, Scalar("SELECT count(*) FROM TANAKAN"));
            // 店舗 0・部門 0 の行は更新される
            Assert.Equal(9L, Scalar("SELECT count(*) FROM TNA_UPHIS"));
            // Store rows are deleted and inserted again. The 0/0 row is not touched by any store's
            // delete, so it takes the update path and gets a fresh KOSDATE.
            Assert.Equal(0L, Scalar("SELECT count(*) FROM TNA_UPHIS WHERE KOSDATE = 0"));
        }

        [Theory]
        [InlineData(1, "101/10/4901/-12/710")] // 5 + 1 + 2 + 4 - 8 - 16
        [InlineData(2, "101/10/4901/-19/640")] // 5 - 8 - 16
        public void 棚卸補正は移動項目を符号付きで加える(int intHosei, string strExpected) {
            // The third column holds 33 to 37, with quantities 1, 2, 4, 8, 16 and amounts 10 to
            // 160. Mode 1 gives 880 + 10 + 20 + 40 - 80 - 160 = 710, and mode 2 gives 880 - 80 -
            // 160 = 640. The 20261031 row must not count.
            Scalar("INSERT INTO IDOTZ VALUES (101, 20261130, 33, 10, 4901, 1, 0, 0, 0, 10), (101, 20261130, 34, 10, 4901, 2, 0, 0, 0, 20),"
                 + " (101, 20261130, 35, 10, 4901, 4, 0, 0, 0, 40), (101, 20261130, 36, 10, 4901, 8, 0, 0, 0, 80),"
                 + " (101, 20261130, 37, 10, 4901, 16, 0, 0, 0, 160), (101, 20261031, 33, 10, 4901, 100, 0, 0, 0, 0)");
            Run("2026/11/30", intHosei);
            Assert.Equal(strExpected, Scalar(C_ZAITZ + " AND BUMON = 10"));
        }

        [Fact]
        public void 日付でない棚卸日は何も書かない() {
            // The strict parse rejects month 13, so the click returns before any database access.
            Assert.StartsWith("棚卸日を", Run("2026/13/45"));
            Assert.Equal("101/10/9999/99/0,101/40/9999/44/0", Scalar(C_ZAITZ));
            Assert.Equal(0L, Scalar("SELECT count(*) FROM TNATZ_SV"));
            Assert.Equal(0L, Scalar("SELECT count(*) FROM TNA_UPHIS"));
        }

        // 在庫書込の中（削除した前回在庫はロールバックで戻る）・バックアップ・棚卸管理設定のチェック
        [Theory]
        [InlineData("TNA_HIS RENAME TO TNA_HIS_OFF", "TNA_HIS_OFF RENAME TO TNA_HIS", "101/10/9999/99/0,101/40/9999/44/0")]
        [InlineData("TNATZ_SV RENAME TO TNATZ_SV_OFF", "TNATZ_SV_OFF RENAME TO TNATZ_SV", C_ZAITZ_NEW)]
        [InlineData("TNA_UPHIS RENAME TAISYO TO TAISYO_OFF", "TNA_UPHIS RENAME TAISYO_OFF TO TAISYO", C_ZAITZ_NEW)]
        public void データベースエラーは中止して同じ画面の次の実行を妨げない(string strBreak, string strRestore, string strZaitz) {
            // Each case breaks one step. The restore runs in the callback, before the second
            // click, and runs again in finally only if the callback never ran.
            Scalar("ALTER TABLE " + strBreak);
            try {
                Assert.StartsWith("4 件", Run("2026/11/30", 0, strMsg => {
                    Scalar("ALTER TABLE " + strRestore);
                    strRestore = null;
                    Assert.StartsWith("データベースエラー", strMsg);
                    // A TNA_HIS failure falls inside the first transaction, so ZAITZ rolls back to
                    // the seed. The other two failures come after that commit and leave the new
                    // stock.
                    Assert.Equal(strZaitz, Scalar(C_ZAITZ));
                }));
            }
            finally {
                if (strRestore != null)
                    Scalar("ALTER TABLE " + strRestore);
            }
        }

        // 前回棚卸削除の中・棚卸管理設定の中で例外が出ても、トランザクション（と行ロック）を残さない
        [Theory]
        [InlineData("UPDATE TENPO SET TANA_FLAG = NULL WHERE TENPOCD = 103")]
        [InlineData("UPDATE BUMON SET TY_FLAG = NULL WHERE BUMONCD = 30")]
        public void 例外はトランザクションを残さない(string strSQL) {
            // A NULL flag makes Conversions.ToInteger throw. TENPO 103 throws inside the first
            // transaction; department 30's TY_FLAG throws inside the management step.
            Scalar(strSQL);
            Assert.Throws<InvalidCastException>(() => Run("2026/11/30"));
            // A session still 'idle in transaction' would mean a transaction, with its row locks,
            // escaped the using block or the finally.
            Assert.Equal(0L, Scalar("SELECT count(*) FROM pg_stat_activity WHERE datname = current_database() AND state LIKE 'idle in transaction%'"));
        }
    }
}
