/*
 * Writes timestamped lines to a log file beside the executable and runs update SQL on the shared
 * connection inside a transaction the caller passes in. When execution fails, it rolls that
 * transaction back, logs the SQL and returns false.
 */
using System;
using System.IO;
using Npgsql;

namespace H0711KC {
    public class ClsCommDB {
        /// <summary>
        /// A single command object is reused by every FncSQL実行 call. Each call overwrites its text,
        /// connection and transaction before running it.
        /// </summary>
        private readonly NpgsqlCommand mcmdMate = new NpgsqlCommand();

        public void psbログ出力(string strMsg) {
            // Appends to H0711KC.log in the executable's folder and creates the file when it is
            // absent. Each line starts with the local time and a space.
            File.AppendAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, ModH0711KC_Main.gstrPGMID + ".log"),
                               DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss ") + strMsg + Environment.NewLine);
        }

        public void psbログ出力ERR(string strPGMID, string strMsg) {
            psbログ出力(strPGMID + " [ERR]" + strMsg);
        }

        // 更新SQLを trnOracle の中で実行する。エラー時はロールバックしてログを出し、False を返す
        public bool FncSQL実行(NpgsqlTransaction trnOracle, string strSQL, string strErrMsg) {
            try {
                var withBlock = mcmdMate;
                withBlock.CommandType = System.Data.CommandType.Text;
                withBlock.CommandText = strSQL;
                withBlock.Connection = ModH0711KC_Main.mcnnMate;
                withBlock.Transaction = trnOracle;

                withBlock.ExecuteNonQuery();
                return true;
            }
            catch (Exception) {
                // After this rollback the statements already run in the transaction are undone, so
                // a false return means the caller's whole unit of work is gone, not just this
                // statement.
                trnOracle.Rollback();
                psbログ出力ERR(ModH0711KC_Main.gstrPGMID, strErrMsg + "にてエラー発生　SQL:" + strSQL);
                return false;
            }
        }
    }
}
