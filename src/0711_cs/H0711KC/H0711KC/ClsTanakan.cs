/*
 * Holds one TANAKAN row's key and values in public fields and deletes or inserts that row. It
 * builds SQL text from the integers and runs it through the shared FncSQL実行 inside mtrnOracle.
 * Callers set mtrnOracle and the needed fields before calling. A false return means the
 * transaction has already been rolled back and the error logged.
 */
using Microsoft.VisualBasic.CompilerServices;
using Npgsql;

namespace H0711KC {
    // 棚卸管理（TANAKAN）
    public class ClsTanakan {
        /// <summary>
        /// Every statement here runs in this transaction, which FncSQL実行 attaches together with the
        /// shared connection mcnnMate, so it has to be a transaction on that connection.
        /// </summary>
        public NpgsqlTransaction mtrnOracle;
        public int mintKAISYA;
        public int mintTENPO;
        public int mintTNMTNO;
        public int mintTTENPO;
        public int mintTBUMON;
        public int mintTYOU;
        public int mintTANA;

        // 会社・店舗・端末の棚卸管理を削除
        public bool FncTANAKAN_Delete() {
            var strSQL = "";
            // Removes every row for this company, store and terminal (KAISYA, TENPO, TNMTNO).
            // TTENPO, TBUMON, TYOU and TANA play no part here.
            strSQL = " DELETE FROM TANAKAN ";
            strSQL = strSQL + " WHERE ";
            strSQL = strSQL + "     KAISYA = " + Conversions.ToString(mintKAISYA);
            strSQL = strSQL + " AND TENPO  = " + Conversions.ToString(mintTENPO);
            strSQL = strSQL + " AND TNMTNO = " + Conversions.ToString(mintTNMTNO);
            return ModH0711KC_Main.gobjCommDB.FncSQL実行(mtrnOracle, strSQL, " TANAKANデータ削除処理");
        }

        public bool fncTANAKAN_Insert() {
            var strSQL = "";
            // The seven columns are matched one to one, in order, by the fields appended below.
            strSQL = " INSERT INTO TANAKAN ( KAISYA, TENPO, TNMTNO, TTENPO, TBUMON, TYOU, TANA ) VALUES ( ";
            strSQL = strSQL + "   " + Conversions.ToString(mintKAISYA);
            strSQL = strSQL + " , " + Conversions.ToString(mintTENPO);
            strSQL = strSQL + " , " + Conversions.ToString(mintTNMTNO);
            strSQL = strSQL + " , " + Conversions.ToString(mintTTENPO);
            strSQL = strSQL + " , " + Conversions.ToString(mintTBUMON);
            strSQL = strSQL + " , " + Conversions.ToString(mintTYOU);
            strSQL = strSQL + " , " + Conversions.ToString(mintTANA);
            strSQL = strSQL + " ) ";
            return ModH0711KC_Main.gobjCommDB.FncSQL実行(mtrnOracle, strSQL, " TANAKANデータ登録処理");
        }
    }
}
