/*
 * Lets the user enter the local SQL Server's server, database, login and password, plus the cloud
 * server's IP and port. When isopenbymain is 1 the boxes are pre-filled from the values in use
 * now. Saving needs every box to be non-blank. It then writes the connection string into the
 * executable's config and the IP and port into an INI file in the startup folder. Last, it starts
 * a new copy of the program and ends this process, so the new values are read at startup. Cancel
 * or the window's close box leaves isSet false.
 */
using System;
using System.Configuration;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows.Forms;
using SynAndDBTransfer.Common;

namespace SynAndDBTransfer.UI
{
    /// <summary>
    /// 设置本地数据库连接和云服务器的IP、端口
    /// </summary>
    public partial class FrmSetting : Form
    {
        /// <summary>
        /// 是否已保存设置，取消或直接关闭时为false
        /// </summary>
        public bool isSet = false;
        /// <summary>
        /// 1表示从主界面打开，显示当前设置
        /// </summary>
        public int isopenbymain = 0;
        /// <summary>
        /// Used here only for WriteIni; ConnectionStr, IPAddress and Port are read statically from
        /// CommonMethods.
        /// </summary>
        CommonMethods commonMethod = new CommonMethods();

        public FrmSetting()
        {
            InitializeComponent();
        }

        private void FrmSetting_Load(object sender, EventArgs e)
        {
            // The boxes are filled only when the form is opened from the main window; otherwise
            // they keep the designer's initial text.
            if (isopenbymain == 1)
            {
                // Parses the stored connection string so each part can be edited in its own box.
                SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(CommonMethods.ConnectionStr);
                txtServer.Text = builder.DataSource;
                txtDatabase.Text = builder.InitialCatalog;
                txtUser.Text = builder.UserID;
                txtPassword.Text = builder.Password;
                txtIp.Text = CommonMethods.IPAddress;
                txtPort.Text = CommonMethods.Port.ToString();
            }
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            // Boxes are checked in this order, and the check stops at the first one that is empty
            // or whitespace only, putting focus there; nothing is saved until all six pass.
            foreach (TextBox box in new TextBox[] { txtServer, txtDatabase, txtUser, txtPassword, txtIp, txtPort })
            {
                if (box.Text.Trim() == "")
                {
                    MessageBox.Show("请填写完整的设置", "提示");
                    box.Focus();
                    return;
                }
            }
            SaveSettings();
            isSet = true;
            // FrmSetting_FormClosing clears isSet only when DialogResult is not OK, so this is set
            // before anything can close the form.
            DialogResult = DialogResult.OK;
            // 新设置在程序重新启动后生效
            Process.Start(Application.ExecutablePath);
            // Ends this process at once with exit code 0; the new instance started just above
            // reads the saved settings.
            Environment.Exit(0);
        }

        /// <summary>
        /// 连接串写入程序的config，IP和端口写入IpAddressOrPort.ini
        /// </summary>
        private void SaveSettings()
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder();
            builder.DataSource = txtServer.Text.Trim();
            builder.InitialCatalog = txtDatabase.Text.Trim();
            builder.UserID = txtUser.Text.Trim();
            // The password is kept untrimmed, so spaces at its ends are preserved, while the other
            // parts are trimmed.
            builder.Password = txtPassword.Text;
            string name = "SynAndDBTransfer.Properties.Settings.SunriseConnectionString";
            Configuration config = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing the entry first and then adding it under the same name replaces any
            // existing connection string.
            config.ConnectionStrings.ConnectionStrings.Remove(name);
            config.ConnectionStrings.ConnectionStrings.Add(new ConnectionStringSettings(name, builder.ConnectionString, "System.Data.SqlClient"));
            // Modified mode writes only changed sections back to the executable's .config file;
            // RefreshSection makes later ConfigurationManager reads in this process see the new
            // value.
            config.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("connectionStrings");
            // Each value goes under its own section with the key Value, in an INI file in the
            // startup directory.
            commonMethod.WriteIni(Application.StartupPath + "\\IpAddressOrPort.ini", "IPAddress", "Value", txtIp.Text.Trim());
            commonMethod.WriteIni(Application.StartupPath + "\\IpAddressOrPort.ini", "Port", "Value", txtPort.Text.Trim());
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Runs for Cancel and for the close box alike; any close without an OK result sets isSet
        /// back to false.
        /// </summary>
        private void FrmSetting_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (DialogResult != DialogResult.OK)
            {
                isSet = false;
            }
        }
    }
}
