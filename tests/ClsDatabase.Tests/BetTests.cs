/*
 * Tests the bet, chase, chase-task, trace-time and daily-report data classes against one database
 * shared by the xUnit collection "db". Most tests first seed rows with raw SQL through Lot.Sql,
 * keyed on a value from Lot.Tag(). They then call the class under test and check counts, order ids
 * or sums that only those seeded rows can produce. Several reads go through the local Twice
 * helper, which repeats a call on the same instance and expects the same row count both times.
 */
using System;
using System.Data;
using System.Linq;
using Xunit;

namespace ClsDatabase.Tests
{
    /// <summary>
    /// Bets of the month, chase orders and tasks, trace times and daily totals.
    /// </summary>
    [Collection("db")]
    public class BetTests
    {
        /// <summary>
        /// Both bounds are computed once, when the class is first used, one hour either side of
        /// that moment. Seeded bets are stamped one to three minutes after From, and chases one or
        /// more seconds after it, so they fall inside the [From, To] window passed to the read
        /// methods.
        /// </summary>
        private static readonly DateTime From = DateTime.Now.AddHours(-1), To = DateTime.Now.AddHours(1);

        private static string Bets()
        {
            string u = Lot.Tag();
            // Seeds three bets for user u with order ids u+"1", u+"2" and u+"3", built with T-SQL
            // string +. They have types '1', '1', '2', pan A, issue e1 and money 10, 5.5 and 7.
            // Only the third has status '是' and account 3.
            Lot.Sql("insert into " + CTableName.GetlotteryBetTableName() + "(order_id,user_id,lottery_type,lottery_pan,expect_number,status,bet_money,account,date_time) values" +
                "(@p0+'1',@p0,'1','A','e1','否',10,0,@p1),(@p0+'2',@p0,'1','A','e1','否',5.5,0,@p2),(@p0+'3',@p0,'2','A','e1','是',7,3,@p3)", u, From.AddMinutes(1), From.AddMinutes(2), From.AddMinutes(3));
            return u;
        }

        [Fact]
        public void BetsOfTheMonthAreReadOnTheGivenConnection()
        {
            string u = Bets();
            var bets = new CDBlottery_bet(CConnString.connString);
            // 15.5 is 10 + 5.5, the two bets with status '否'. The 7 of the '是' bet is not
            // included.
            Assert.Equal(15.5, bets.mone_dongjie(u));
            Assert.Equal(0, bets.mone_dongjie(""));
            Lot.Is(bets.reportBetOrder(u, u + "3"), "order_id", u + "3");
            // Assert.Throws passes only for exactly System.Exception, not for a subclass, so the
            // read on connString_money must throw that exact type.
            Assert.Throws<Exception>(() => new CDBlottery_bet(CConnString.connString_money).mone_dongjie(u));
        }

        [Fact]
        public void BetReadsRunTwiceOnOneInstanceAndSendTheirParameters()
        {
            string u = Bets();
            string from = From.ToString("yyyy-MM-dd HH:mm:ss"), to = To.ToString("yyyy-MM-dd HH:mm:ss");
            var bets = new CDBlottery_bet(CConnString.connString);
            // Each read must give the same count on its first and second call on the same
            // instance.
            void Twice(int rows, Func<DataView> read)
            {
                Assert.Equal(rows, read().Count);
                Assert.Equal(rows, read().Count);
            }
            Lot.Is(bets.betList(from, to, u, "1", null, null), "order_id", u + "2", u + "1");
            Twice(3, () => bets.betList(from, to, u, "0", "", null));
            Twice(1, () => bets.betList(from, to, u, "0", u + "3", null));
            Twice(2, () => bets.betList(from, to, u, "0", null, "chedanList"));
            Twice(2, () => bets.betList(from, to, u, "0", u + "3", "chedanList"));
            Twice(2, () => bets.betList(null, null, u, null, null, "chedanList"));
            // No begin time: every bet of the type; no type: every type.
            Lot.Is(bets.betList(null, null, u, "1", null, null), "order_id", u + "2", u + "1");
            Twice(3, () => bets.betList(from, to, u, null, null, null));
            Twice(1, () => bets.GetOrderByorderid(u + "1"));
            Twice(1, () => bets.GetOrder(" " + u + "1 "));
            Twice(1, () => bets.GetBettingRecordDetail(u, u + "1"));
            Twice(3, () => bets.GetBettingRecord(u, "A"));
            Twice(2, () => bets.GetBettingRecord4Where(u, "A", "where user_id=@user_id and lottery_type='1'"));
            Twice(1, () => bets.GetBettingRecord(u, "A", "where user_id=@user_id and lottery_pan=@lottery_pan and status='是'"));
            // Only settled bets of the type and issue count.
            Lot.Is(bets.GetCount2(u, 2, "e1"), "account", 3m);
            Assert.Empty(bets.GetCount2(u, 1, "e1"));
            // One matching bet of type 2 and issue e1, with account 3.
            Assert.Equal(new object[] { 1, 3m }, bets.GetCount(u, 2, "e1").ToTable().Rows[0].ItemArray);
        }

        [Fact]
        public void OnlyOpenBetsAreCancelledOrDeleted()
        {
            string u = Bets();
            var bets = new CDBlottery_bet(CConnString.connString);
            // Deletes u+"3" and u+"2", then cancels u+"1". The later listing still contains u+"3",
            // so only the open bet u+"2" is actually removed.
            bets.delete(bets.GetOrder(u + "3")[0]["id"].ToString());
            bets.delete(bets.GetOrder(u + "2")[0]["id"].ToString());
            bets.CheDan("note", u + "1");
            Lot.Is(bets.GetBetRecord(u, 1, 10), "order_id", u + "3", u + "1");
            Assert.EndsWith("撤单成功)note", bets.GetOrder(u + "1")[0]["bet_record_bz"].ToString());
            // With u+"2" deleted and u+"1" cancelled, no '否' bet is left to count.
            Assert.Equal(0, bets.mone_dongjie(u));
        }

        [Fact]
        public void UserBetPagesCountsAndTotalsKeepToTheirFilters()
        {
            string u = Bets();
            var bets = new CDBlottery_bet(CConnString.connString);
            // Page 2 with page size 2 holds only the third of the three pan A bets, u+"1".
            Lot.Is(bets.loadUserLetteryBet(u, "A", From, To, 2, 2), "order_id", u + "1");
            Assert.Equal(2, bets.loadUserLetteryBetCount(u, "1", "A", "否", From, To));
            // 22.5 is 10 + 5.5 + 7, every pan A bet of the user.
            Assert.Equal(22.5m, bets.loadUserLotteryBetTotal(u, "A", "", From, To)["bet_money"]);
            Assert.Single(bets.loadUserHistoryRecord(u, "1", "A", From, To, 1, 2).Rows);
        }

        private static string Chases(int count)
        {
            string task = Lot.Tag();
            for (int i = 1; i <= count; i++)
            {
                // Chase i gets order id task+i, user and task id both set to task, money i, and a
                // time i seconds after From.
                Lot.Sql("insert into lottery_chase(order_id,user_id,task_id,bet_money,date_time) values(@p0,@p1,@p1,@p2,@p3)", task + i, task, i, From.AddSeconds(i));
            }
            return task;
        }

        [Fact]
        public void ChaseOrdersCloseReopenAndFreezeTheirMoney()
        {
            string task = Chases(2);
            var chase = new CDBLotteryChase();
            chase.closeChase(task + "1");
            Assert.Equal("关", chase.getLotteryChase(task + "1")["status"]);
            // After closing chase 1 (money 1), only chase 2 (money 2) is counted. Reopening chase
            // 1 brings the total back to 1 + 2 = 3.
            Assert.Equal(2, chase.mone_dongjie(task));
            chase.openChase(task + "1");
            Assert.Equal(3, chase.mone_dongjie(task));
            Assert.Null(chase.getLotteryChase(""));
        }

        [Fact]
        public void ChasePagesFollowOneAnotherWithoutRepeats()
        {
            string task = Chases(11);
            var chase = new CDBLotteryChase();
            Assert.Equal(11, chase.loadLotteryChaseCount(task));
            Assert.Equal(10, chase.loadLotteryChase(task, 10, 1).Rows.Count);
            // With 11 chases and a page size of 10, page 2 holds the remaining one, task+"1",
            // which has the earliest date_time.
            Lot.Is(chase.loadLotteryChase(task, 10, 2), "order_id", task + "1");
            var tasks = new CDBLotteryChaseTask();
            tasks.setLotteryChaseClose(task);
            Assert.Equal(0, tasks.getLotteryChaseNowCount(task));
        }

        [Fact]
        public void ChaseTasksEndOnTheirLastIssue()
        {
            string u = Lot.Tag();
            var tasks = new CDBLotteryChaseTask();
            tasks.addLotteryChaseTask(u + "a", u, 3, 30m, 1, "e1", "e3", 1, "c", "1", "否");
            tasks.addLotteryChaseTask(u + "b", u, 3, 30m, 2, "e1", "e3", 1, "c", "1", "是");
            // Task a ends at issue e2, before its last issue e3, and the next assertion expects
            // its task_status to still be '否'.
            tasks.setLotteryChaseTaskOver(u + "a", "e2");
            tasks.setLotteryChaseTaskOver(u + "b", "e3");
            Assert.Equal("否", tasks.getLotteryChaseTask(u + "a")["task_status"]);
            Assert.Equal(1, tasks.loadLotteryChaseTaskCount(u, "", "是"));
            Assert.Equal(1, tasks.loadLotteryChaseTaskCount4Admin(u, "2", "", "是"));
            Assert.Null(tasks.getLotteryChaseTask(""));
        }

        [Fact]
        public void ChaseTaskPagesFollowOneAnotherWithoutRepeats()
        {
            string u = Lot.Tag();
            var tasks = new CDBLotteryChaseTask();
            for (int i = 0; i < 11; i++)
            {
                tasks.addLotteryChaseTask(u + i, u, 1, 1m, 1, "e1", "e1", 1, "c", "1", "否");
            }
            Assert.Equal(10, tasks.loadLotteryChaseTask(u, "1", "否", 10, 1).Rows.Count);
            // Eleven tasks with a page size of 10 leave one row on page 2.
            Assert.Single(tasks.loadLotteryChaseTask(u, null, "", 10, 2).Rows);
            Assert.Single(tasks.loadLotteryChaseTask4Admin(u, "", "", "否", 10, 2).Rows);
            Assert.Empty(tasks.loadLotteryChaseTask(u, "2", "", 10, 1).Rows);
        }

        [Fact]
        public void TraceTimesAreAddedTwiceOnOneInstance()
        {
            string order = Lot.Tag();
            var trace = new CDBLottery_trace_times();
            trace.Add("u", order, "e1", 1);
            trace.Add("u", order, "e2", 2);
            // The times are sorted before comparing because the read's row order is not part of
            // the check.
            Assert.Equal(new object[] { 1, 2 }, Lot.Col(trace.GetByOrder_id(order), "times").OrderBy(x => x));
            Assert.Empty(trace.GetByOrder_id(""));
        }

        [Fact]
        public void DailyLotteryReportIsAddedThenOverwritten()
        {
            string lottery = Lot.Tag();
            var report = new CDBLottery_report();
            // The seeded row is stamped one second before today, and loadLotteryReport is expected
            // to return null while only that row exists.
            Lot.Sql("insert into lottery_report(id,lottery_id,total_bet,date_time) values(@p0,@p1,1,@p2)", Guid.NewGuid().ToString(), lottery, DateTime.Today.AddSeconds(-1));
            Assert.Null(report.loadLotteryReport(lottery));
            report.addLotteryReport(lottery, 10, 5, 5);
            report.updateLotteryReport(lottery, 20.5, 8, 12.5);
            DataRow row = report.loadLotteryReport(lottery);
            // The update's values replace the added ones. The doubles passed in are read back as
            // decimals.
            Assert.Equal(new object[] { 20.5m, 12.5m }, new[] { row["total_bet"], row["total_account"] });
        }
    }
}
