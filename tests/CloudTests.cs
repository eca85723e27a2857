/*
 * Runs the transfer program's main form against a database and a cloud endpoint and checks what it
 * uploads. Most tests seed rows through Sql and Bill and open the form. They then drive a pass,
 * either by calling a form method by name through Call or by pumping until the FirstMain thread
 * ends. Last, they compare the calls returned by Calls, filtered by method and table, with the
 * rows expected. Files written into CloudDir before a pass, fail_next and dates.txt, make an
 * upload fail or ask for days. A call count taken before a pass isolates that pass's calls.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading;
using com.lannezo.thrift;
using SynAndDBTransfer.Common;
using SynAndDBTransfer.UI;
using Xunit;

namespace Tests
{
    public class CloudTests : Hosts
    {
        CommonMethods common = new CommonMethods();
        /// <summary>
        /// Gives the first day of the current month as yyyy-MM-dd: AddDays(1 - Day) steps back to
        /// day 1, so on the 17th it adds -16. It is computed once, when the class is first used.
        /// </summary>
        static readonly string FirstOfMonth = DateTime.Now.AddDays(1 - DateTime.Now.Day).ToString("yyyy-MM-dd");

        string History(string file)
        {
            // A missing file gives an empty string, so a test can compare the contents before and
            // after a pass without the read throwing.
            string path = Path.Combine(Bin, "TransferInformation", "TransferHistorytxt", file);
            return File.Exists(path) ? File.ReadAllText(path) : "";
        }

        [Fact]
        public void FirstUploadSendsTheMonthTheClubCardsTheVersionAndTheBaseTable()
        {
            Verify();
            Bill(1, "A1", FirstOfMonth + " 12:00:00");
            Bill(2, "A2", Day(0) + " 12:00:00");
            Sql("INSERT INTO dbo.ClubCard VALUES (1, 'C1', 'Li', 100, '2020-01-01 09:00:00')");
            Sql("INSERT INTO dbo.Dish VALUES (5, 'D5', 'Noodles', 12.0)");
            FrmTransferMain main = OpenMain();
            try
            {
                // Waits until the FirstMain thread has ended and the progress form is hidden
                // before any recorded call is read.
                Assert.True(Pump(() => !Get<Thread>(main, "FirstMain").IsAlive && !Get<FrmProgressBar>(main, "progressForm").Visible));
                Assert.Equal("B1", Calls("heartBeat")[0]["branchid"]);
                var bills = Calls("synBigData", "meal_bill");
                // Bill A1 is dated FirstOfMonth, so on the 1st it falls on today too. Run on the
                // 1st, the expected list is A1, A2; on any other day it is A2 alone.
                Assert.Equal(Sent(bills.Single(c => (string)Header(c)["date"] == Day(0))), new[] { "A2" }.Concat(FirstOfMonth == Day(0) ? new[] { "A1" } : new string[0]).OrderBy(s => s));
                // When today is the 1st, this Single finds the same call as the line above.
                Assert.Contains("A1", Sent(bills.Single(c => (string)Header(c)["date"] == FirstOfMonth)));
                var cards = Calls("synBigData", "crm_clubcards").Single();
                // Club cards go up as one call with no date in its header, while bills are picked
                // out by their header date.
                Assert.Null(Header(cards)["date"]);
                Assert.Equal(new[] { "C1" }, Sent(cards));
                Assert.Empty(Calls(null, "meal_diningtable_status"));
                var version = Calls("synCuData", "cp_branch").Single();
                Assert.Equal(new[] { "syn_version" }, Strings(version["keys"]));
                // The version row is a single value, CommonMethods.edition, under the single key
                // syn_version.
                Assert.Equal(CommonMethods.edition, Rows(version)[0][0]);
                Assert.Equal(new[] { "D5" }, Sent(Calls("synBigData", "cp_dish").Single()));
                Assert.Equal(Day(0), CommonMethods.TransportDate);
                // After a successful first upload, each of the three tables has a recorded
                // transfer date.
                Assert.All(new[] { "meal_bill", "crm_clubcards", "cp_dish" }, t => Assert.NotNull(common.businessTransferDate(t)));
                Assert.NotEmpty(History("meal_billTod.txt"));
                Assert.NotEmpty(History("cp_dishBase.txt"));
            }
            finally
            {
                // Closing in finally keeps a failed assertion from leaving the form open for the
                // next test.
                CloseMain(main);
            }
        }

        [Fact]
        public void PollingSendsANewAChangedAndADeletedRowOnce()
        {
            Verify(Day(0));
            Bill(1, "A1", Day(0) + " 12:00:00");
            Bill(2, "A2", Day(0) + " 13:00:00");
            FrmTransferMain main = OpenMain();
            try
            {
                Call(main, "RealTimeTransferDate");
                Assert.Equal(new[] { "A1", "A2" }, Sent(Calls("synCuData", "meal_bill").Single()));
                // Counting the calls before the next pass lets Skip(before) pick out only that
                // pass's calls.
                int before = Calls().Count;
                Sql("UPDATE dbo.Bill SET Amount = 99 WHERE BillId = 1");
                Sql("DELETE FROM dbo.Bill WHERE BillId = 2");
                Bill(3, "A3", Day(0) + " 14:00:00");

                Call(main, "RealTimeTransferDate");
                var pass = Calls().Skip(before).ToList();
                // The deleted bill 2 goes out by id through synDData. Only the changed A1 and the
                // new A3 are resent through synCuData.
                Assert.Equal(new[] { "2" }, Strings(pass.Single(c => (string)c["method"] == "synDData")["ids"]));
                Assert.Equal(new[] { "A1", "A3" }, Sent(pass.Single(c => (string)c["method"] == "synCuData")));
                Assert.Equal(Day(0), common.businessTransferDate("meal_bill"));

                before = Calls().Count;
                // A third pass with nothing changed must send no rows and no deletes, so each
                // change is sent exactly once.
                Call(main, "RealTimeTransferDate");
                Assert.DoesNotContain(Calls().Skip(before), c => (string)c["method"] == "synCuData" || (string)c["method"] == "synDData");
            }
            finally
            {
                CloseMain(main);
            }
        }

        [Fact]
        public void PollingTakesATableWithNoRecordedDateFromToday()
        {
            Verify();
            // TransportDate is set to today while meal_bill has no recorded date. The pass must
            // send today's bill and then record today for the table.
            CommonMethods.TransportDate = Day(0);
            Bill(1, "A1", Day(0) + " 12:00:00");
            FrmTransferMain main = OpenMain();
            try
            {
                Call(main, "RealTimeTransferDate");
                Assert.Equal(new[] { "A1" }, Sent(Calls("synCuData", "meal_bill").Single()));
                Assert.Equal(Day(0), common.businessTransferDate("meal_bill"));
            }
            finally
            {
                CloseMain(main);
            }
        }

        [Fact]
        public void AFirstUploadThatCannotReachTheCloudMarksNothingAndRunsAgainAtTheNextStart()
        {
            Verify();
            Bill(1, "A1", Day(0) + " 12:00:00");
            // Points the configured port at FreePort() so the first upload cannot reach the cloud;
            // afterwards neither TransportDate nor the table's date may be set.
            common.WriteIni(Bin + "\\IpAddressOrPort.ini", "Port", "Value", FreePort().ToString());
            FrmTransferMain main = OpenMain();
            try
            {
                Assert.True(Pump(() => !Get<Thread>(main, "FirstMain").IsAlive && !Get<FrmProgressBar>(main, "progressForm").Visible));
                Assert.Null(CommonMethods.TransportDate);
                Assert.Null(common.businessTransferDate("meal_bill"));
                // Restoring the port must let the still-open form reach the cloud, shown by its
                // first heartBeat.
                common.WriteIni(Bin + "\\IpAddressOrPort.ini", "Port", "Value", CloudPort.ToString());
                Assert.True(Pump(() => Calls("heartBeat").Count == 1, 15));
            }
            finally
            {
                CloseMain(main);
            }
            // A fresh start repeats the first upload, since nothing was marked, and this time A1
            // goes up through synBigData.
            main = OpenMain();
            try
            {
                Assert.True(Pump(() => !Get<Thread>(main, "FirstMain").IsAlive && !Get<FrmProgressBar>(main, "progressForm").Visible));
                Assert.Equal(new[] { "A1" }, Sent(Calls("synBigData", "meal_bill").Single()));
                Assert.Equal(Day(0), CommonMethods.TransportDate);
            }
            finally
            {
                CloseMain(main);
            }
        }

        [Fact]
        public void ADayRolloverResendsTheSkippedDaysThenAdvancesTheDate()
        {
            Verify(Day(0));
            // meal_bill's recorded date is two days back and crm_clubcards' date one day back, so
            // the pass has skipped days to cover for both tables.
            common.WriteIni(Bin + "\\TransferBusiness.ini", "meal_billTransportDate", "Value", Day(-2));
            Bill(1, "A1", Day(-2) + " 12:00:00");
            Bill(2, "A2", Day(-1) + " 12:00:00");
            Bill(3, "A3", Day(0) + " 12:00:00");
            common.WriteIni(Bin + "\\TransferBusiness.ini", "crm_clubcardsTransportDate", "Value", Day(-1));
            Sql("INSERT INTO dbo.ClubCard VALUES (1, 'C1', 'Li', 100, @p0)", Day(-1) + " 09:00:00");
            FrmTransferMain main = OpenMain();
            try
            {
                Call(main, "RealTimeTransferDate");
                Assert.Equal(new[] { "C1" }, Sent(Calls("synBigData", "crm_clubcards").Single()));
                // The skipped days' bills, A1 and A2, may be spread over several synBigData calls,
                // so their rows are pooled; today's A3 goes through synCuData instead.
                var resent = Calls("synBigData", "meal_bill").SelectMany(Sent).ToList();
                Assert.Contains("A1", resent);
                Assert.Contains("A2", resent);
                Assert.Equal(new[] { "A3" }, Sent(Calls("synCuData", "meal_bill").Single()));
                Assert.Equal(Day(0), common.businessTransferDate("meal_bill"));

                int before = Calls().Count;
                Call(main, "RealTimeTransferDate");
                // Once the date has reached today, a second pass resends no days.
                Assert.DoesNotContain(Calls().Skip(before), c => (string)c["method"] == "synBigData");

                // A day that fails does not cost the last skipped day.
                common.WriteIni(Bin + "\\TransferBusiness.ini", "meal_billTransportDate", "Value", Day(-2));
                // The date is put back two days and fail_next reads "error synBigData", so the
                // first skipped day's upload fails; A2, from the later day, must still be sent.
                File.WriteAllText(Path.Combine(CloudDir, "fail_next"), "error synBigData");
                int sent = Calls("synBigData", "meal_bill").Count;
                Call(main, "RealTimeTransferDate");
                Assert.Contains("A2", Calls("synBigData", "meal_bill").Skip(sent).SelectMany(Sent));
            }
            finally
            {
                CloseMain(main);
            }
        }

        [Fact]
        public void HistoryAndDateStayWhenAnUploadFailsAndTheRowIsSentLater()
        {
            Verify(Day(0));
            Bill(1, "A1", Day(0) + " 12:00:00");
            Bill(2, "A2", Day(0) + " 13:00:00");
            FrmTransferMain main = OpenMain();
            try
            {
                Call(main, "RealTimeTransferDate");
                string history = History("meal_billTod.txt");
                Sql("UPDATE dbo.Bill SET Amount = 99 WHERE BillId = 1");
                // Setting the date to just past midnight makes any change to it visible. After the
                // failed synCuData, both the date and the history file must be exactly as before.
                common.WriteIni(Bin + "\\TransferBusiness.ini", "meal_billTransportDate", "Value", Day(0) + " 00:00:01");
                File.WriteAllText(Path.Combine(CloudDir, "fail_next"), "error synCuData");

                Call(main, "RealTimeTransferDate");
                // The failed call is recorded with a failed key, and no synCuData for
                // meal_diningtable_status is recorded at all.
                Assert.Contains(Calls("synCuData"), c => c.ContainsKey("failed"));
                Assert.Empty(Calls("synCuData", "meal_diningtable_status"));
                Assert.Equal(history, History("meal_billTod.txt"));
                Assert.Equal(Day(0) + " 00:00:01", common.businessTransferDate("meal_bill"));

                // The next pass resends the changed A1 and only then updates both the history file
                // and the date.
                Call(main, "RealTimeTransferDate");
                Assert.Contains("A1", Sent(Calls("synCuData", "meal_bill").Last()));
                Assert.NotEqual(history, History("meal_billTod.txt"));
                Assert.Equal(Day(0), common.businessTransferDate("meal_bill"));

                // The cloud out of reach ends the pass quietly.
                Sql("UPDATE dbo.Bill SET Amount = 98 WHERE BillId = 1");
                Sql("DELETE FROM dbo.Bill WHERE BillId = 2");
                common.WriteIni(Bin + "\\IpAddressOrPort.ini", "Port", "Value", FreePort().ToString());
                // With the port pointing at FreePort(), the pass must return from Call without
                // throwing, and the change and the delete stay pending.
                Call(main, "RealTimeTransferDate");
                common.WriteIni(Bin + "\\IpAddressOrPort.ini", "Port", "Value", CloudPort.ToString());

                // A delete that goes through does not make up for a refused change.
                File.WriteAllText(Path.Combine(CloudDir, "fail_next"), "reject synCuData");
                Call(main, "RealTimeTransferDate");
                // With synCuData rejected, the delete of bill 2 still goes through; Single also
                // shows that the unreachable pass sent no delete.
                Assert.Equal(new[] { "2" }, Strings(Calls("synDData", "meal_bill").Single()["ids"]));
                int before = Calls().Count;
                Call(main, "RealTimeTransferDate");
                // The rejected change is resent on the following pass, although the delete sent
                // before it succeeded.
                Assert.Equal(new[] { "A1" }, Sent(Calls().Skip(before).Single(c => (string)c["method"] == "synCuData")));
            }
            finally
            {
                CloseMain(main);
            }
        }

        [Fact]
        public void DaysTheCloudAsksForAreSentAgain()
        {
            Verify(Day(0));
            Bill(1, "A5", Day(-5) + " 12:00:00");
            // dates.txt holds one line per requested day, the branch id and then the date, here
            // "B1 " followed by the date five days back.
            File.WriteAllText(Path.Combine(CloudDir, "dates.txt"), "B1 " + Day(-5) + "\n");
            FrmTransferMain main = OpenMain();
            try
            {
                Call(main, "RealTimeTransferDate");
                var day = Calls("synBigData", "meal_bill").First(c => (string)Header(c)["date"] == Day(-5));
                Assert.Equal(new[] { "A5" }, Sent(day));
                Assert.Equal("B1", Header(day)["branchid"]);
                // The requested day is sent exactly once for meal_bill. Club cards, which have no
                // rows yet, are not sent at all.
                Assert.Single(Calls("synBigData", "meal_bill"), c => (string)Header(c)["date"] == Day(-5));
                Assert.Empty(Calls("synBigData", "crm_clubcards"));

                // A table whose query fails does not stop the day's other tables.
                Sql("ALTER TABLE dbo.Bill RENAME TO BillGone");
                Sql("INSERT INTO dbo.ClubCard VALUES (1, 'C1', 'Li', 100, @p0)", Day(-4) + " 09:00:00");
                File.AppendAllText(Path.Combine(CloudDir, "dates.txt"), "B1 " + Day(-4) + "\n");
                Call(main, "RealTimeTransferDate");
                Assert.Equal(new[] { "C1" }, Sent(Calls("synBigData", "crm_clubcards").Single()));
            }
            finally
            {
                CloseMain(main);
            }
        }

        [Fact]
        public void ALaterStartReconcilesTheBaseTableAndUploadsTheLog()
        {
            Verify(Day(-1));
            Sql("INSERT INTO dbo.Dish VALUES (5, 'D5', 'Noodles', 12.0)");
            Sql("INSERT INTO dbo.Dish VALUES (6, 'D6', 'Rice', 2.0)");
            common.LogMessageToFile("an earlier entry");
            FrmTransferMain main = OpenMain();
            try
            {
                // On this start, cp_dish is reconciled by one synCuData carrying both rows, and
                // the version is sent again. The log goes up under today's date followed by
                // "&B1log.txt", and the local log.txt is left empty.
                Assert.Equal(new[] { "D5", "D6" }, Sent(Calls("synCuData", "cp_dish").Single()));
                Assert.Equal(new[] { "syn_version" }, Strings(Calls("synCuData", "cp_branch").Single()["keys"]));
                string name = Day(0) + "&B1log.txt";
                Assert.Equal(name, Calls("submitFile").Single()["fileName"]);
                Assert.Contains("an earlier entry", File.ReadAllText(Path.Combine(CloudDir, "files", name)));
                Assert.Equal(0, new FileInfo(Path.Combine(Bin, "log.txt")).Length);

                Sql("UPDATE dbo.Dish SET Price = 13.5 WHERE DishId = 5");
                Sql("DELETE FROM dbo.Dish WHERE DishId = 6");
                // This pass sends only the repriced D5, plus the id of the deleted D6.
                Call(main, "TimingTimeTransferData");
                Assert.Equal(new[] { "D5" }, Sent(Calls("synCuData", "cp_dish").Last()));
                Assert.Equal(new[] { "6" }, Strings(Calls("synDData", "cp_dish").Single()["ids"]));

                // A query that fails sends no deletes.
                Sql("ALTER TABLE dbo.Dish RENAME TO DishGone");
                // With Dish renamed the query fails; the pass must not treat the missing rows as
                // deletions, which the Single below confirms.
                Call(main, "TimingTimeTransferData");
                Sql("ALTER TABLE dbo.DishGone RENAME TO Dish");
                Assert.Single(Calls("synDData", "cp_dish"));

                // A refused delete is sent again, whatever the call before it returned.
                Sql("DELETE FROM dbo.Dish WHERE DishId = 5");
                // fail_next rejects the next synDData, so id 5 must appear again in the call made
                // by the following pass.
                File.WriteAllText(Path.Combine(CloudDir, "fail_next"), "reject synDData");
                Call(main, "TimingTimeTransferData");
                Call(main, "TimingTimeTransferData");
                Assert.Equal(new[] { "5" }, Strings(Calls("synDData", "cp_dish").Last()["ids"]));
            }
            finally
            {
                CloseMain(main);
            }
        }

        [Fact]
        public void HeartbeatsAtStartAndAfterFiveMinutes()
        {
            Verify(Day(0));
            FrmTransferMain main = OpenMain();
            try
            {
                Assert.Single(Calls("heartBeat"));
                // Backdating heartTime by five minutes, in the yyyy-MM-dd HH:mm:ss form, makes a
                // second heartBeat due without waiting five real minutes.
                Set(main, "heartTime", DateTime.Now.AddMinutes(-5).ToString("yyyy-MM-dd HH:mm:ss"));
                Assert.True(Pump(() => Calls("heartBeat").Count == 2, 15));
                Assert.Equal("B1", Calls("heartBeat")[1]["branchid"]);
            }
            finally
            {
                CloseMain(main);
            }
        }

        [Fact]
        public void FirstTransferHandleDataNumbersTheKeysAndConvertsTheValues()
        {
            DataSet ds = new DataSet();
            DataTable table = ds.Tables.Add("Bill");
            table.Columns.Add("PrimayId", typeof(int));
            table.Columns.Add("bill_no", typeof(string));
            table.Columns.Add("open_time", typeof(DateTime));
            table.Columns.Add("partition_date", typeof(DateTime));
            DateTime open = new DateTime(2026, 3, 2, 12, 0, 0);
            table.Rows.Add(7, "A7", open, open.Date);

            // A four-column Business table yields keys "1" to "6" and a row of six values. These
            // are bill_no, open_time through TransforDateforInt, partition_date as
            // DateTime.ToString, two positions left unchecked, and "No" last.
            SynData business = common.FirstTransferHandleData(ds, "Business", "meal_bill");
            Assert.Equal(new[] { "1", "2", "3", "4", "5", "6" }, business.Keys);
            List<string> row = business.Values.Single();
            Assert.Equal(6, row.Count);
            Assert.Equal("A7", row[0]);
            Assert.Equal(common.TransforDateforInt(open.ToString()), row[1]);
            Assert.Equal(open.Date.ToString(), row[2]);
            Assert.Equal("No", row[5]);

            // The same row as Base for cp_dish gives five keys and five values, with no "No".
            SynData baseData = common.FirstTransferHandleData(ds, "Base", "cp_dish");
            Assert.Equal(5, baseData.Keys.Count);
            Assert.Equal(5, baseData.Values.Single().Count);
            Assert.DoesNotContain("No", baseData.Values.Single());
        }

        [Fact]
        public void ComparedataQueuesNewAndChangedRowsAndDeletedIds()
        {
            // Built with new rather than OpenMain, and disposed in finally.
            FrmTransferMain main = new FrmTransferMain();
            try
            {
                DataSet ds = new DataSet();
                DataTable table = ds.Tables.Add("Dish");
                table.Columns.Add("PrimayId", typeof(string));
                table.Columns.Add("Name", typeof(string));
                table.Rows.Add("1", "same");
                table.Rows.Add("2", "changed");
                table.Rows.Add("4", "new");
                List<string> list = new List<string>(), ids = new List<string>();
                Dictionary<string, string> map = new Dictionary<string, string>();
                // Old rows are held as GetMD5_16 of the id joined to the row text. "1same" matches
                // row 1 unchanged, "2before" differs from row 2's "changed", and "3gone" has no
                // current row.
                string oldChanged = common.GetMD5_16("2before");
                List<string> oldList = new List<string> { common.GetMD5_16("1same"), oldChanged, common.GetMD5_16("3gone") };
                List<string> oldIds = new List<string> { "1", "2", "3" };
                Call(main, "Encryptionds", ds, "Dish", list, ids, map);

                // Row 2 counts as new because its hash changed, row 4 because its id is new, and
                // id 3 as deleted. The uploaded keys are the lowercased column name without
                // PrimayId, and the returned history holds the ids of all current rows.
                var history = (Dictionary<string, string>)Call(main, "ComparedataAndGetData", ds, list, ids, oldList, oldIds, map, new Dictionary<string, string>());
                Assert.Equal(new[] { "2", "4" }, Get<List<string>>(main, "listIdNew"));
                Assert.Equal(new[] { "3" }, Get<List<string>>(main, "listIdDelete"));
                SynData synData = Get<SynData>(main, "synData");
                Assert.Equal(new[] { "name" }, synData.Keys);
                Assert.Equal(new[] { "changed", "new" }, synData.Values.Select(v => v.Single()));
                Assert.Equal(new[] { "1", "2", "4" }, history.Values.OrderBy(v => v));
            }
            finally
            {
                main.Dispose();
            }
        }
    }
}
