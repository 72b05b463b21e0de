// Stand-in for the suite's shared aggregation dialog 集計明細 (mFrm集計明細), which is far larger than
// H0711KC and not part of it: only the members H0711KC uses. When shown, it sums the stocktake slips
// (TNATZ, items 31/32) and the correction items (IDOTZ by KUBN, items 33-37), each signed by its
// intTotal41, by store, department and JAN into gudtOutTable_1, then closes itself.
// Hints are Oracle-only; the other parameters are kept, not used.
using System;
using System.Data;
using System.Windows.Forms;
using Npgsql;

namespace Frm集計明細 {
    public struct typParaヒント { public string strHinto; }
    public struct typPara基本 { public bool blnWhereFlag; public int intGroup; }
    public struct typPara取得 { public bool blnGetFlag; public int intTotal41; }
    public struct typPara明細 { public bool blnGetFlag; }

    public class mFrm集計明細 : Form {
        private readonly NpgsqlConnection mcnnMate;
        public int gintDataTableNo;
        public int gintBaraType;
        public int gintTanaDate;
        public bool gblnTanaFlag;
        public bool gblnCancel;
        public typParaヒント[] gParaヒント;
        public typPara基本[] gPara基本;
        public typPara取得[] gPara取得;
        public typPara明細[] gPara明細;
        public DataTable gudtOutTable_1 = new DataTable();

        public mFrm集計明細(NpgsqlConnection cnnMate) {
            mcnnMate = cnnMate;
            Text = "集計明細";
            ShowInTaskbar = false;
            subPara_new();
        }

        public void subPara_new() {
            gintDataTableNo = 0;
            gintBaraType = 0;
            gintTanaDate = 0;
            gblnTanaFlag = false;
            gParaヒント = new typParaヒント[11];
            gPara基本 = new typPara基本[21];
            gPara取得 = new typPara取得[51];
            gPara明細 = new typPara明細[21];
        }

        // Shown は最初の表示だけなので、ShowDialog のたびに来る VisibleChanged で集計する
        protected override void OnVisibleChanged(EventArgs e) {
            base.OnVisibleChanged(e);
            if (!Visible)
                return;
            sub集計();
            Close();
        }

        private void sub集計() {
            var strSQL = "";
            string strSign;
            for (int i = 31; i <= 37; i++) {
                if (!gPara取得[i].blnGetFlag || gPara取得[i].intTotal41 == 0)
                    continue;
                strSign = gPara取得[i].intTotal41.ToString();
                if (strSQL != "")
                    strSQL = strSQL + " UNION ALL ";
                strSQL = strSQL + " SELECT TENPO, BUMON, JAN, KOSU * " + strSign + " AS KOSU, DKEI * " + strSign + " AS DKEI";
                strSQL = strSQL + " , DKEI_S * " + strSign + " AS DKEI_S, UKEI * " + strSign + " AS UKEI, UKEI_S * " + strSign + " AS UKEI_S";
                if (i <= 32) {
                    // 棚卸伝票
                    strSQL = strSQL + " FROM TNATZ";
                    if (gblnTanaFlag)
                        strSQL = strSQL + " WHERE TAN_DATE = " + gintTanaDate.ToString();
                }
                else {
                    // 補正項目（移動区分＝項目番号）
                    strSQL = strSQL + " FROM IDOTZ WHERE S_DATE = " + gintTanaDate.ToString() + " AND KUBN = " + i.ToString();
                }
            }

            strSQL = " SELECT TENPO AS GTENPO, BUMON AS GBUMON, JAN AS GSYOHN, SUM(KOSU) AS TOT1_KOSU, SUM(DKEI) AS TOT1_DKEI"
                   + " , SUM(DKEI_S) AS TOT1_DKEI_S, SUM(UKEI) AS TOT1_UKEI, SUM(UKEI_S) AS TOT1_UKEI_S"
                   + " FROM (" + strSQL + ") W GROUP BY TENPO, BUMON, JAN";
            gblnCancel = false;
            gudtOutTable_1 = new DataTable();
            try {
                using (var adpMate = new NpgsqlDataAdapter(strSQL, mcnnMate)) {
                    adpMate.Fill(gudtOutTable_1);
                }
            }
            catch (Exception) {
                gblnCancel = true;
            }
        }
    }
}
