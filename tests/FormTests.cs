/*
 * Drives the program's Windows Forms through reflection on their private controls and handlers:
 * settings, verification, the tray icon, manual transfer, the pause of polling, and the startup
 * shortcut. Dialogs with their own modal loop are answered by OnOpen timers set before the call
 * that opens them. Message boxes are answered by AnswerMessageBox, which records their text so a
 * test can count them. Servers, ini files and database rows come from Hosts.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using SynAndDBTransfer.Common;
using SynAndDBTransfer.UI;
using Xunit;

namespace Tests
{
    public class FormTests : Hosts
    {
        CommonMethods common = new CommonMethods();

        /// <summary>
        /// Takes pairs of control field name and text; an odd count throws on the missing value.
        /// </summary>
        static void Fill(Form form, params string[] boxesAndValues)
        {
            for (int i = 0; i < boxesAndValues.Length; i += 2)
                Get<TextBox>(form, boxesAndValues[i]).Text = boxesAndValues[i + 1];
        }

        [Fact]
        public void SettingsRefuseAnEmptyFieldSaveTheRestAndShowThemAgain()
        {
            FrmSetting setting = new FrmSetting();
            // isSet is the flag the test expects Close to clear.
            setting.isSet = true;
            setting.Show();
            // Every field is filled except txtPort, so saving must refuse with exactly one message
            // and keep the old address.
            Fill(setting, "txtServer", "127.0.0.1,14331", "txtDatabase", "Sunrise", "txtUser", "sa", "txtPassword", "x", "txtIp", "127.0.0.2", "txtPort", "");
            List<string> messages = new List<string>();
            AnswerMessageBox(messages);
            Get<Button>(setting, "btnSave").PerformClick();
            Assert.Single(messages);
            Assert.Equal("127.0.0.1", CommonMethods.IPAddress);
            Assert.True(setting.Visible);

            Get<TextBox>(setting, "txtPort").Text = "9091";
            // SaveSettings runs directly, without a button click.
            Call(setting, "SaveSettings");
            Assert.Equal("127.0.0.2", CommonMethods.IPAddress);
            Assert.Equal(9091, CommonMethods.Port);
            // The connection string is read back from the executable's config file, where saving
            // stored it under the settings name, built from the server, database, user and
            // password boxes.
            string saved = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).ConnectionStrings.ConnectionStrings["SynAndDBTransfer.Properties.Settings.SunriseConnectionString"].ConnectionString;
            Assert.Equal("Data Source=127.0.0.1,14331;Initial Catalog=Sunrise;User ID=sa;Password=x", saved);
            setting.Close();
            Assert.False(setting.isSet);

            FrmSetting again = new FrmSetting();
            // With isopenbymain set to 1, the test expects the values just saved to be loaded into
            // the boxes.
            again.isopenbymain = 1;
            again.Show();
            Assert.Equal("9091", Get<TextBox>(again, "txtPort").Text);
            Assert.Equal("Sunrise", Get<TextBox>(again, "txtDatabase").Text);
            again.Dispose();
        }

        [Fact]
        public void VerificationShowsTheBranchRefusesAnEmptyFieldAndRecordsTheIds()
        {
            string branchName = null;
            List<string> messages = new List<string>();
            // The timer fires inside the verification dialog's modal loop, which OpenMain's Show
            // enters. OK with txtBranchId still empty must raise one message. OK with both ids
            // filled then closes the dialog.
            OnOpen("FrmVerification", form =>
            {
                branchName = Get<Label>(form, "lbBranchName").Text;
                Fill(form, "txtOrgId", "O9");
                AnswerMessageBox(messages);
                Get<Button>(form, "btnOK").PerformClick();
                Fill(form, "txtBranchId", "B9");
                Get<Button>(form, "btnOK").PerformClick();
            });
            FrmTransferMain main = OpenMain();
            try
            {
                Assert.Equal("Sample Restaurant", branchName);
                Assert.Single(messages);
                // The ids end up as the CloudOrgId and CloudBranchId settings in the database, and
                // the main window keeps the branch id in its branchid field.
                Assert.Equal("O9", common.GetVerifitionCode("CloudOrgId", CommonMethods.ConnectionStr).Tables[0].Rows[0][0]);
                Assert.Equal("B9", common.GetVerifitionCode("CloudBranchId", CommonMethods.ConnectionStr).Tables[0].Rows[0][0]);
                Assert.Equal("B9", Get<string>(main, "branchid"));
            }
            finally
            {
                CloseMain(main);
            }
        }

        [Fact]
        public void CancellingVerificationClosesTheProgram()
        {
            // Cancel ends the program, so Show leaves a disposed main window and no branch id
            // recorded.
            OnOpen("FrmVerification", form => Get<Button>(form, "btnCancel").PerformClick());
            FrmTransferMain main = new FrmTransferMain();
            try
            {
                main.Show();
            }
            catch (ObjectDisposedException)
            {
                // Mono's Show goes on with a form that its Load handler closed.
            }
            Assert.True(main.IsDisposed);
            Assert.Empty(common.GetVerifitionCode("CloudBranchId", CommonMethods.ConnectionStr).Tables[0].Rows);
        }

        [Fact]
        public void TrayHidesOnCloseShowsOnDoubleClickAndExitAsksFirst()
        {
            // Closing a normal window only hides it to the tray. Double-clicking the icon shows it
            // again and sends exactly one heartBeat. Exit asks through a message box, answered OK,
            // and then disposes the window.
            Verify(Day(0));
            FrmTransferMain main = OpenMain();
            try
            {
                main.WindowState = FormWindowState.Normal;
                main.Close();
                Assert.False(main.Visible);
                Assert.False(main.IsDisposed);
                Call(main, "notifyIcon1_MouseDoubleClick", null, null);
                Assert.True(main.Visible);
                Assert.Single(Calls("heartBeat"));
                List<string> messages = new List<string>();
                AnswerMessageBox(messages);
                Get<Button>(main, "btnExit").PerformClick();
                Assert.Single(messages);
                Assert.True(main.IsDisposed);
            }
            finally
            {
                CloseMain(main);
            }
        }

        [Fact]
        public void ManualTransferSendsTheChosenDay()
        {
            Verify(Day(0));
            // The bill lies three days back. The picker selects that same day, so the call must
            // carry it as its header date and send only bill A3.
            Bill(1, "A3", Day(-3) + " 12:00:00");
            FrmManualTrans manual = new FrmManualTrans();
            manual.Show();
            Get<DateTimePicker>(manual, "dtpDate").Value = DateTime.Now.AddDays(-3);
            Get<Button>(manual, "btnSend").PerformClick();
            Assert.Equal(DialogResult.OK, manual.DialogResult);
            var day = Calls("synBigData", "meal_bill").First();
            Assert.Equal(Day(-3), Header(day)["date"]);
            Assert.Equal(new[] { "A3" }, Sent(day));
        }

        [Fact]
        public void ManualTransferButtonPausesPollingOnlyWhileItsDialogIsOpen()
        {
            // The first click runs while pollingThread is null and must not throw. The second runs
            // with a live thread, and after the dialog is cancelled that thread must be neither
            // suspended nor waiting to be suspended.
            FrmTransferMain main = new FrmTransferMain();
            bool stop = false;
            // A background thread that only sleeps until stop is set; it is placed in
            // pollingThread by reflection.
            Thread polling = new Thread(() => { while (!stop) Thread.Sleep(50); }) { IsBackground = true };
            try
            {
                OnOpen("FrmManualTrans", form => Get<Button>(form, "btnCancel").PerformClick());
                Call(main, "btnVerification_Click", null, EventArgs.Empty);

                polling.Start();
                Set(main, "pollingThread", polling);
                OnOpen("FrmManualTrans", form => Get<Button>(form, "btnCancel").PerformClick());
                Call(main, "btnVerification_Click", null, EventArgs.Empty);
                Assert.Equal((ThreadState)0, polling.ThreadState & (ThreadState.Suspended | ThreadState.SuspendRequested));
            }
            finally
            {
                // Setting stop ends the loop. Join waits at most one second, so cleanup cannot
                // hang.
                stop = true;
                polling.Join(1000);
                main.Dispose();
            }
        }

        [Fact]
        public void StartupShortcutPointsAtTheUpdater()
        {
            string link = Environment.GetFolderPath(Environment.SpecialFolder.Startup) + "\\SynAndDBTransferTest.lnk";
            // The link is deleted first, so a file left from an earlier run cannot satisfy the
            // check. The test then expects the whole text of the .lnk to be the target path.
            File.Delete(link);
            common.SetSetupWindowOpenRun(Bin + "\\AuToUpdate.exe", "SynAndDBTransferTest", "");
            Assert.Equal(Bin + "\\AuToUpdate.exe", File.ReadAllText(link));
            File.Delete(link);
        }
    }
}
