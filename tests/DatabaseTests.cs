/*
 * Checks the program's data layer against the SQL Server on SqlPort: GetDataSetData for business
 * and base tables, the DatabaseVersion switch in the dining table status query, the transfer dates
 * kept in TransferBusiness.ini, GetNowBusinessHour, and startup while the database is down. Each
 * test inherits Hosts, whose constructor starts fresh servers and clears the program's files, so
 * the rows a test inserts through Sql are its own. Verify and OpenMain set up what the main window
 * needs before it opens.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using System.Linq;
using System.Text.RegularExpressions;
using SynAndDBTransfer.Common;
using SynAndDBTransfer.UI;
using Xunit;

namespace Tests
{
    public class DatabaseTests : Hosts
    {
        /// <summary>
        /// xUnit builds a new test class object for each test, so this instance carries nothing
        /// from one test to the next.
        /// </summary>
        CommonMethods common = new CommonMethods();

        [Fact]
        public void GetDataSetDataFillsBusinessAndBaseTablesFromTheDatabase()
        {
            // The bill opens at 12:30 on business day 2026-03-02. That lies inside the first
            // queried range, 2026-03-02 to 2026-03-03, and outside the second, which starts on
            // 2026-03-03.
            Sql("INSERT INTO dbo.Bill VALUES (1, 'A001', 'T1', 2, 88.5, '2026-03-02 12:30:00', '2026-03-02')");
            Sql("INSERT INTO dbo.Dish VALUES (5, 'D5', 'Noodles', 12.0)");

            // The arguments are connection, business key, DataSet table names, query text, org id,
            // branch id, start date, end date and kind. The org id passed here comes back as the
            // org_id column of each row.
            DataSet bills = common.GetDataSetData(CommonMethods.ConnectionStr, "meal_bill", new[] { "Bill" }, CloudMap.QueryStr["meal_bill"], "O1", "B1", "2026-03-02", "2026-03-03", "Business");
            DataTable bill = bills.Tables["Bill"];
            Assert.Equal("1", bill.Rows[0]["PrimayId"].ToString());
            Assert.Equal("O1", bill.Rows[0]["org_id"]);
            // open_time must arrive typed as DateTime, not as the text the row was inserted with.
            Assert.Equal(typeof(DateTime), bill.Columns["open_time"].DataType);
            Assert.Equal(new DateTime(2026, 3, 2, 12, 30, 0), bill.Rows[0]["open_time"]);
            // A range that starts the day after the bill gives no rows, so the start date bounds
            // the query.
            Assert.Empty(common.GetDataSetData(CommonMethods.ConnectionStr, "meal_bill", new[] { "Bill" }, CloudMap.QueryStr["meal_bill"], "O1", "B1", "2026-03-03", "2026-03-04", "Business").Tables[0].Rows);

            // Base queries take no date range, so both date arguments are empty.
            DataTable dish = common.GetDataSetData(CommonMethods.ConnectionStr, "cp_dish", new[] { "Dish" }, CloudMap.BaseQueryStr["cp_dish"], "O1", "B1", "", "", "Base").Tables["Dish"];
            Assert.Equal("Noodles", dish.Rows[0]["dish_name"]);
        }

        [Fact]
        public void DiningTableStatusReadsTheOpenBusinessHourAndTheDatabaseVersionColumn()
        {
            Sql("INSERT INTO dbo.DiningTableStatus VALUES (3, 'T3', 'busy', '2026-03-02', 2, 0.9, '2026-03-02 18:00:00')");
            string query = CloudMap.QueryStr["meal_diningtable_status"];

            // For this query the two date slots carry the current time and a business hour id. The
            // row holds 2 in its fifth column, so passing "2" finds it and passing "1" gives no
            // rows.
            DataTable table = common.GetDataSetData(CommonMethods.ConnectionStr, "meal_diningtable_status", new[] { "DiningTableStatus" }, query, "O1", "B1", "2026-03-02 18:05:00", "2", "Business").Tables[0];
            Assert.Equal("0.9", table.Rows[0]["price_promotion_dis"].ToString());
            Assert.Empty(common.GetDataSetData(CommonMethods.ConnectionStr, "meal_diningtable_status", new[] { "DiningTableStatus" }, query, "O1", "B1", "2026-03-02 18:05:00", "1", "Business").Tables[0].Rows);

            // Once DatabaseVersion reads kc1.0, the test expects the same row to give 0 for
            // price_promotion_dis instead of 0.9, so the query depends on that setting.
            Sql("UPDATE dbo.HotelEnvironmentSettings SET ParamValue = 'kc1.0' WHERE ParamCode = 'DatabaseVersion'");
            table = common.GetDataSetData(CommonMethods.ConnectionStr, "meal_diningtable_status", new[] { "DiningTableStatus" }, query, "O1", "B1", "2026-03-02 18:05:00", "2", "Business").Tables[0];
            Assert.Equal("0", table.Rows[0]["price_promotion_dis"].ToString());
        }

        [Fact]
        public void IniGivesNullForAMissingFileSectionOrKey()
        {
            // TransportDate is a static that WriteIni leaves alone. businessTransferDate reads the
            // file on each call, so the later write of 2026-03-04 wins over the 2026-03-03 set in
            // between. A missing key returns the given default, here null.
            Assert.Null(CommonMethods.TransportDate);
            common.WriteIni(Bin + "\\TransferBusiness.ini", "meal_billTransportDate", "Value", "2026-03-02");
            Assert.Null(CommonMethods.TransportDate);
            Assert.Null(IniFiles.INIGetStringValue(Bin + "\\TransferBusiness.ini", "meal_billTransportDate", "Other", null));
            Assert.Equal("2026-03-02", common.businessTransferDate("meal_bill"));
            CommonMethods.TransportDate = "2026-03-03";
            common.WriteIni(Bin + "\\TransferBusiness.ini", "meal_billTransportDate", "Value", "2026-03-04");
            Assert.Equal("2026-03-03", CommonMethods.TransportDate);
            Assert.Equal("2026-03-04", common.businessTransferDate("meal_bill"));
        }

        [Fact]
        public void GetNowBusinessHourPicksTheOpenBusinessHour()
        {
            DateTime now = DateTime.Now;
            // closed is an hour that cannot contain now: two hours ahead before 20:00, three hours
            // back from 20:00 on, so it never wraps onto the current hour. At 14:25 it runs 16:00
            // to 16:59; at 22:10 it runs 19:00 to 19:59.
            DateTime closed = now.Hour < 20 ? now.AddHours(2) : now.AddHours(-3);
            Sql("DELETE FROM dbo.BusinessHours");
            Sql("INSERT INTO dbo.BusinessHours VALUES (7, '07', 'All day', '', '00:00:00', '23:59:59', 0)");
            Sql("INSERT INTO dbo.BusinessHours VALUES (8, '08', 'Later', '', @p0, @p1, 0)", closed.ToString("HH:00:00"), closed.ToString("HH:59:00"));
            // Row 9 has 1 in its last column where the others have 0. Row 7 spans the whole day,
            // so it is the only row that covers now with a 0 there.
            Sql("INSERT INTO dbo.BusinessHours VALUES (9, '09', 'Inactive', '', '00:00:00', '00:00:00', 1)");
            Assert.Equal("7", common.GetNowBusinessHour(CommonMethods.ConnectionStr));

            // A period across midnight, open now in its part after midnight.
            Sql("DELETE FROM dbo.BusinessHours");
            // Starting 20 seconds after now and ending 10 seconds after now makes a period that
            // ends before it starts. For example, at 14:00:00 it runs from 14:00:20 through
            // midnight to 14:00:10.
            Sql("INSERT INTO dbo.BusinessHours VALUES (3, '03', 'Night', '', @p0, @p1, 0)", DateTime.Now.AddSeconds(20).ToString("HH:mm:ss"), DateTime.Now.AddSeconds(10).ToString("HH:mm:ss"));
            Assert.Equal("3", common.GetNowBusinessHour(CommonMethods.ConnectionStr));
        }

        [Fact]
        public void StartWaitsForTheDatabaseLogsTheFirstFailureAndGoesOn()
        {
            // Today's date in every TransportDate section tells the main window that the first
            // upload has finished.
            Verify(Day(0));
            StopSql();
            // The database stays down until log.txt appears in Bin, then comes back one second
            // later. OpenMain must therefore keep retrying, and the check on later.IsAlive shows
            // that it returned only after the restart.
            Thread later = new Thread(() =>
            {
                while (!File.Exists(Path.Combine(Bin, "log.txt")))
                    Thread.Sleep(100);
                Thread.Sleep(1000);
                StartSql();
            });
            later.Start();
            FrmTransferMain main = OpenMain();
            try
            {
                Assert.False(later.IsAlive);
                string log = File.ReadAllText(Path.Combine(CloudDir, "files", "log.txt"));
                // Exactly one line starts with a quote and a digit, so repeated connection
                // attempts leave a single logged failure, and the log is uploaded once through
                // submitFile.
                Assert.Single(Regex.Matches(log, "^\"\\d", RegexOptions.Multiline).Cast<Match>());
                Assert.Single(Calls("submitFile"));
            }
            finally
            {
                CloseMain(main);
            }
        }
    }
}
