/*
 * Gives every test a fresh setting. The constructor clears ini, log and history files in the
 * program's folder, starts the Python servers under stubs, and writes the cloud address. Dispose
 * kills those processes and removes the per-test folder. The other members are shared helpers: Sql
 * runs statements, Verify and Bill seed data, Calls and its parsers read the JSON lines the cloud
 * server records, reflection helpers reach private members, and OnOpen, AnswerMessageBox and Pump
 * act from inside message loops. Parallel runs are off because tests share Bin, SqlPort and static
 * settings.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Web.Script.Serialization;
using System.Windows.Forms;
using SynAndDBTransfer.Common;
using SynAndDBTransfer.DAL;
using SynAndDBTransfer.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Starts the SQL Server and cloud stand-ins on free ports, points the program at them through
    /// its settings dialog, and clears what an earlier test left in the program's folder.
    /// </summary>
    public class Hosts : IDisposable
    {
        public static readonly string Root = FindRoot();
        public static readonly string Bin = Application.StartupPath;
        /// <summary>
        /// The folder is unique per instance, so each test's database file and recorded cloud calls
        /// start empty.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "syn-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>The port of the connection string in the tests' App.config: Mono reads the .config once.</summary>
        public const int SqlPort = 14331;
        /// <summary>
        /// The cloud port is picked per instance, unlike SqlPort, which must match the config.
        /// </summary>
        public readonly int CloudPort = FreePort();
        readonly List<Process> processes = new List<Process>();
        /// <summary>
        /// The database process is kept apart so StopSql and StartSql can replace it. Every process
        /// Start launches is also added to processes, so Dispose ends it.
        /// </summary>
        Process sql;

        /// <summary>
        /// Passing false for startSql leaves the database down for a test that starts it later.
        /// </summary>
        public Hosts(bool startSql = true)
        {
            Directory.CreateDirectory(Dir);
            foreach (string file in new[] { "TransferBusiness.ini", "IpAddressOrPort.ini", "log.txt" })
                File.Delete(Path.Combine(Bin, file));
            // Directory.GetFiles throws if the history folder does not exist.
            foreach (string file in Directory.GetFiles(Path.Combine(Bin, "TransferInformation", "TransferHistorytxt")))
                File.Delete(file);
            Start("/usr/bin/python3", Path.Combine(Root, "stubs", "cloud", "server.py"), CloudPort, Path.Combine(Dir, "cloud"));
            if (startSql)
                StartSql();
            // These two entries point the program at the cloud server on CloudPort.
            new CommonMethods().WriteIni(Bin + "\\IpAddressOrPort.ini", "IPAddress", "Value", "127.0.0.1");
            new CommonMethods().WriteIni(Bin + "\\IpAddressOrPort.ini", "Port", "Value", CloudPort.ToString());
        }

        public void StopSql()
        {
            // Waiting for the exit means the port is closed before the test goes on. Clearing the
            // pools drops pooled connections to the stopped server.
            sql.Kill();
            sql.WaitForExit();
            SqlConnection.ClearAllPools();
        }

        public void StartSql()
        {
            sql = Start("python3", Path.Combine(Root, "stubs", "sqlserver", "server.py"), SqlPort, Path.Combine(Dir, "data.db"));
        }

        Process Start(string exe, string script, int port, string arg)
        {
            // The quotes keep the script and data paths as single arguments. With UseShellExecute
            // false, the executable starts directly.
            Process p = Process.Start(new ProcessStartInfo(exe, "\"" + script + "\" " + port + " \"" + arg + "\"") { UseShellExecute = false });
            processes.Add(p);
            // Start returns only once the server accepts connections, so callers can use it at
            // once.
            WaitPort(port);
            return p;
        }

        public static void WaitPort(int port)
        {
            // 200 tries 50 ms apart give about ten seconds, plus connect time, before the
            // TimeoutException.
            for (int i = 0; i < 200; i++)
            {
                try
                {
                    using (new TcpClient("127.0.0.1", port))
                        return;
                }
                catch (SocketException)
                {
                    Thread.Sleep(50);
                }
            }
            throw new TimeoutException("nothing listens on port " + port);
        }

        public void Sql(string text, params object[] values)
        {
            // Values bind by position: Sql("... @p0, @p1", a, b) binds a to @p0 and b to @p1.
            SqlHelper.ExecuteNonQuery(CommonMethods.ConnectionStr, CommandType.Text, text,
                values.Select((v, i) => new SqlParameter("@p" + i, v)).ToArray());
        }

        /// <summary>Records the branch as verified, as the verification dialog does, and the dates a
        /// finished first upload leaves when lastUpload is given.</summary>
        public void Verify(string lastUpload = null)
        {
            if (lastUpload != null)
            {
                // The empty name writes the plain TransportDate section next to the per-business
                // ones. With Day(0), for example, meal_billTransportDate is set to today.
                foreach (string table in new[] { "", "meal_bill", "meal_diningtable_status", "crm_clubcards", "cp_dish" })
                    new CommonMethods().WriteIni(Bin + "\\TransferBusiness.ini", table + "TransportDate", "Value", lastUpload);
            }
            // These settings store org O1 and branch B1, the ids the database tests pass to
            // GetDataSetData.
            Sql("INSERT INTO dbo.HotelEnvironmentSettings (ParamCode, ParamValue) VALUES ('CloudOrgId', 'O1')");
            Sql("INSERT INTO dbo.HotelEnvironmentSettings (ParamCode, ParamValue) VALUES ('CloudBranchId', 'B1')");
        }

        public string CloudDir { get { return Path.Combine(Dir, "cloud"); } }

        public static string Day(int offset)
        {
            // Gives the local date shifted by offset days as yyyy-MM-dd: Day(0) is today and
            // Day(-3) three days back.
            return DateTime.Now.Date.AddDays(offset).ToString("yyyy-MM-dd");
        }

        public void Bill(int id, string no, string openTime, double amount = 10)
        {
            // The first ten characters of openTime, its yyyy-MM-dd part, fill the business-day
            // column, so openTime must begin with a full date.
            Sql("INSERT INTO dbo.Bill VALUES (@p0, @p1, 'T1', 2, @p2, @p3, @p4)", id, no, amount, openTime, openTime.Substring(0, 10));
        }

        /// <summary>The third value (bill, card or dish number) of each row a call sent.</summary>
        public static List<string> Sent(Dictionary<string, object> call)
        {
            // A row with fewer than three values throws.
            return Rows(call).Select(r => r[2]).ToList();
        }

        /// <summary>The calls the cloud stand-in recorded, oldest first.</summary>
        public List<Dictionary<string, object>> Calls(string method = null, string business = null)
        {
            string path = Path.Combine(CloudDir, "calls.jsonl");
            JavaScriptSerializer json = new JavaScriptSerializer();
            // A missing file means no calls yet and gives an empty list. The business filter
            // passes over calls without a header.
            return (File.Exists(path) ? File.ReadAllLines(path) : new string[0])
                .Select(l => json.Deserialize<Dictionary<string, object>>(l))
                .Where(c => method == null || (string)c["method"] == method)
                .Where(c => business == null || (c.ContainsKey("header") && (string)Header(c)["business"] == business))
                .ToList();
        }

        public static Dictionary<string, object> Header(Dictionary<string, object> call)
        {
            return (Dictionary<string, object>)call["header"];
        }

        /// <summary>The rows of a synBigData or synCuData call, each as its values.</summary>
        public static List<List<string>> Rows(Dictionary<string, object> call)
        {
            // values is a list of lists. Each inner item is cast to string, so a JSON number in a
            // row throws InvalidCastException.
            return ((IEnumerable)call["values"]).Cast<object>().Select(Strings).ToList();
        }

        public static List<string> Strings(object list)
        {
            return ((IEnumerable)list).Cast<string>().ToList();
        }

        public static T Get<T>(object target, string field)
        {
            // The field is looked up on the runtime type. A private field declared on a base class
            // is not found, GetField returns null, and GetValue throws.
            return (T)target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(target);
        }

        public static void Set(object target, string field, object value)
        {
            target.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).SetValue(target, value);
        }

        public static object Call(object target, string method, params object[] args)
        {
            try
            {
                return target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);
            }
            catch (TargetInvocationException e)
            {
                // This rethrows the handler's own exception, so asserts and test output show it
                // rather than the reflection wrapper; throw starts a new stack trace.
                throw e.InnerException;
            }
        }

        /// <summary>Runs the message loop until the condition holds.</summary>
        public static bool Pump(Func<bool> done, int seconds = 30)
        {
            // done() is checked once more at the end, so a condition that became true during the
            // last sleep still counts. False means the time ran out.
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end)
            {
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return done();
        }

        /// <summary>Runs the action on the next form of that type that opens (inside its modal loop).</summary>
        public static void OnOpen(string typeName, Action<Form> action)
        {
            // A WinForms timer ticks on the UI thread, also inside another form's modal loop, so
            // the action runs while ShowDialog or Show blocks the test. The timer stops at the
            // first match, so each call handles one form; if none opens, it keeps ticking.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // Requiring Visible passes over forms that are closed or not yet shown.
                Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType().Name == typeName && f.Visible);
                if (form == null)
                    return;
                timer.Stop();
                action(form);
            };
            timer.Start();
        }

        /// <summary>Clicks the leftmost button (OK) of the next message box and keeps its text.</summary>
        public static void AnswerMessageBox(List<string> texts)
        {
            OnOpen("MessageBoxForm", box =>
            {
                // The text of every control, labels and buttons alike, is joined into one entry.
                texts.Add(string.Join(" ", box.Controls.Cast<Control>().Select(c => c.Text)));
                box.Controls.OfType<Button>().OrderBy(b => b.Left).First().PerformClick();
            });
        }

        /// <summary>Opens the main window as the program does; polling stays off unless asked for.</summary>
        public static FrmTransferMain OpenMain(bool polling = false)
        {
            FrmTransferMain main = new FrmTransferMain();
            // The field is written before Show, since Show runs the form's Load handler.
            Set(main, "isStop", polling);
            main.Show();
            return main;
        }

        /// <summary>Lets a first upload finish, then ends the main window's worker threads and the window.</summary>
        public static void CloseMain(FrmTransferMain main)
        {
            // Waits up to Pump's 30 seconds for the first upload thread to end and the progress
            // form to hide, then aborts any worker still alive, so no thread outlives the test.
            Thread first = Get<Thread>(main, "FirstMain");
            if (first != null)
                Pump(() => !first.IsAlive && !Get<FrmProgressBar>(main, "progressForm").Visible);
            foreach (string name in new[] { "FirstMain", "pollingThread", "heartThread" })
            {
                Thread thread = Get<Thread>(main, name);
                if (thread != null && thread.IsAlive)
                    thread.Abort();
            }
            main.Dispose();
        }

        public static int FreePort()
        {
            // Port 0 lets the system choose a free port, which is read from LocalEndpoint before
            // the listener closes.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up one folder at a time until one holds stubs; TrimEnd('/') keeps a trailing
            // slash from counting as a level. With no such ancestor, GetDirectoryName reaches null
            // and Path.Combine throws.
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(dir.TrimEnd('/'));
            return dir;
        }

        public virtual void Dispose()
        {
            // The pools are cleared before the servers are killed.
            SqlConnection.ClearAllPools();
            foreach (Process p in processes)
            {
                if (!p.HasExited)
                    p.Kill();
                // Waits up to five seconds for each process.
                p.WaitForExit(5000);
            }
            try
            {
                // An IOException, such as from a file still held open, is ignored, so a locked
                // file does not fail the test.
                Directory.Delete(Dir, true);
            }
            catch (IOException)
            {
            }
        }
    }
}
