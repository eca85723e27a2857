/*
 * Shows the local branch name and asks for the cloud organization and branch numbers. It stores
 * both as rows in the local HotelEnvironmentSettings table, under the codes CloudOrgId and
 * CloudBranchId. isVerify becomes true only after both writes succeed; an empty field, a database
 * error or Cancel leaves it false. Errors are logged with the full exception text and shown to the
 * user, and the form stays open so the input can be retried.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;
using SynAndDBTransfer.Common;
using SynAndDBTransfer.DAL;

namespace SynAndDBTransfer.UI
{
    /// <summary>
    /// 首次启用时验证分店：记录云端的机构编号和分店编号
    /// </summary>
    public partial class FrmVerification : Form
    {
        /// <summary>
        /// 是否已验证
        /// </summary>
        public bool isVerify = false;
        CommonMethods commonMethod = new CommonMethods();

        public FrmVerification()
        {
            InitializeComponent();
        }

        private void FrmVerification_Load(object sender, EventArgs e)
        {
            // The branch name is read through CommonMethods when the form loads; nothing else is
            // filled in.
            lbBranchName.Text = commonMethod.GetBranchName();
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (txtOrgId.Text.Trim() == "" || txtBranchId.Text.Trim() == "")
            {
                MessageBox.Show("请填写机构编号和分店编号", "提示");
                return;
            }
            try
            {
                // Each call runs its own commands against ConnectionStr; the catch below covers a
                // failure in either write.
                SaveParam("CloudOrgId", txtOrgId.Text.Trim());
                SaveParam("CloudBranchId", txtBranchId.Text.Trim());
            }
            catch (Exception ex)
            {
                commonMethod.LogMessageToFile("FrmVerification:" + ex.ToString());
                MessageBox.Show(ex.Message, "提示");
                return;
            }
            isVerify = true;
            Close();
        }

        /// <summary>
        /// 写入HotelEnvironmentSettings的一行
        /// </summary>
        private void SaveParam(string code, string value)
        {
            // Deleting before inserting means a repeated verification replaces the earlier value
            // rather than adding a second row with the same ParamCode. Both values are passed as
            // SQL parameters, not joined into the text.
            SqlHelper.ExecuteNonQuery(CommonMethods.ConnectionStr, CommandType.Text, "DELETE FROM dbo.HotelEnvironmentSettings WHERE ParamCode=@ParamCode", new SqlParameter("@ParamCode", code));
            SqlHelper.ExecuteNonQuery(CommonMethods.ConnectionStr, CommandType.Text, "INSERT INTO dbo.HotelEnvironmentSettings (ParamCode, ParamValue) VALUES (@ParamCode, @ParamValue)", new SqlParameter("@ParamCode", code), new SqlParameter("@ParamValue", value));
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
