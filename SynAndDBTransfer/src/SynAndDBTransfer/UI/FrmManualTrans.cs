/*
 * Dialog that sends the data of one chosen business day to the cloud through
 * CommonMethods.transferDatebydate.
 */
using System;
using System.Windows.Forms;
using com.lannezo.thrift;
using SynAndDBTransfer.Common;

namespace SynAndDBTransfer.UI
{
    /// <summary>
    /// 手动按业务日传输
    /// </summary>
    public partial class FrmManualTrans : Form
    {
        CommonMethods commonMethod = new CommonMethods();

        public FrmManualTrans()
        {
            InitializeComponent();
        }

        private void btnSend_Click(object sender, EventArgs e)
        {
            try
            {
                // The org and branch ids are the first cell of the first table that
                // GetVerifitionCode returns for the keys CloudOrgId and CloudBranchId, queried
                // with CommonMethods.ConnectionStr.
                string orgid = commonMethod.GetVerifitionCode("CloudOrgId", CommonMethods.ConnectionStr).Tables[0].Rows[0][0].ToString();
                string branchid = commonMethod.GetVerifitionCode("CloudBranchId", CommonMethods.ConnectionStr).Tables[0].Rows[0][0].ToString();
                Header header = new Header();
                header.Branchid = branchid;
                // The date is passed as zero-padded year-month-day text.
                commonMethod.transferDatebydate(header, orgid, branchid, dtpDate.Value.ToString("yyyy-MM-dd"));
            }
            catch (Exception ex)
            {
                commonMethod.LogMessageToFile("FrmManualTrans:" + ex.ToString());
                MessageBox.Show(ex.Message, "提示");
                // On failure the error is logged and shown, and the dialog stays open without a
                // result, so the send can be tried again.
                return;
            }
            DialogResult = DialogResult.OK;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
