/*
 * Checks the report queries of CDBReport and CReport against the shared database. Each test builds
 * a new agent team with Team, writes daily report rows through Report on dates from Day, and then
 * checks paging, footers, counts and sums. Team's unique prefix keeps queries on one user apart
 * from other tests. Day's spaced dates keep queries over all members apart. Col orders rows by
 * rowId, so the assertions do not depend on the order a query returns rows in.
 */
using System;
using System.Data;
using System.Linq;
using ClsDatabase;
using Utity.Models;
using Xunit;

namespace ClsDatabase.Tests
{
    /// <summary>
    /// Member and agent reports, and the team report.
    /// </summary>
    [Collection("db")]
    public class ReportTests
    {
        /// <summary>
        /// Day locks on this because a Random instance is not safe for concurrent use.
        /// </summary>
        private static readonly Random Rng = new Random();
        private static readonly CDBUser Users = new CDBUser();

        // An agent p+"a" with members b and c and a virtual member ab; p is unique.
        private static string Team()
        {
            // A 12-hex-digit slice of a new GUID, after "r", gives a prefix no other test is
            // expected to reuse, so every user id built from it is new.
            string p = "r" + Guid.NewGuid().ToString("N").Substring(0, 12);
            Users.AddUser(p + "a", "D", "", "pwd", "1", 0, "1");
            foreach (string m in new[] { "ab", "b", "c" })
            {
                // Members pass p+"a" as the third argument, which ties them to this agent in the
                // team queries below.
                Users.AddUser(p + m, "H", p + "a", "pwd", "1", 0, "1");
            }
            // The agent report below lists and counts a, b and c but not ab, although ab has the
            // largest bet.
            Users.UpdateIs_xuxian(p + "ab", "是");
            return p;
        }

        // A past day of the test's own, three days from any other, so reports over all members see only its rows.
        private static DateTime Day()
        {
            lock (Rng)
            {
                // Rng.Next(4000) gives 0 to 3999, so days run from 1960-01-01 in steps of three,
                // up to 11997 days later. A test can also use day+1 and day+2 without landing on
                // another test's day.
                return new DateTime(1960, 1, 1).AddDays(Rng.Next(4000) * 3);
            }
        }

        private static void Report(string user, DateTime day, string item, double money)
        {
            string date = day.ToString("yyyy-MM-dd");
            // The row is added only when CheckReportExist finds none, and UpdateReportPersonItem
            // runs either way. Two calls for one user and day, as for b's bet and chongzhi, both
            // go through this pair.
            if (!Users.CheckReportExist(user, item, money, date))
            {
                Users.AddReport(user, item, money, date);
            }
            Users.UpdateReportPersonItem(user, item, money, date);
        }

        private static object[] Col(DataTable table, string name)
        {
            // Values stay as database objects, so decimals and DBNull compare directly with the
            // expected arrays.
            return table.Rows.Cast<DataRow>().OrderBy(r => Convert.ToInt64(r["rowId"])).Select(r => r[name]).ToArray();
        }

        [Fact]
        public void AgentReportPagesItsTeamWithSubtotalAndTotal()
        {
            string p = Team();
            // c's only row is on end, so c is listed only if the range includes its last day; page
            // 2 shows that it does.
            DateTime day = Day(), end = day.AddDays(1);
            Report(p + "a", day, "bet", 100);
            Report(p + "b", day, "bet", 30);
            Report(p + "b", day, "chongzhi", 50);
            Report(p + "c", end, "bet", 20);
            Report(p + "ab", day, "bet", 900);
            CDBReport report = new CDBReport();

            // The arguments after the range are page size 2 and page number 1.
            ReportPage page = report.loadUserReoports(p + "a", "", day, end, 2, 1);
            // Sorted because the row order within a page is not asserted; userTypeName tells the
            // agent from the member.
            Assert.Equal(new[] { p + "a 代理", p + "b 会员" }, page.rows.Select(r => r.userId + " " + r.userTypeName).OrderBy(u => u));
            Assert.Equal(new[] { "小计", "总计" }, page.footer.Select(r => r.userTypeName));
            // The first footer is the page subtotal, 100 for a plus 30 for b; the second is the
            // total over the range.
            Assert.Equal(new[] { 130m, 950m }, page.footer.Select(r => r.betMoney));
            Assert.Equal(50m, page.footer[0].chongzhi);
            // The count takes the rows the pages list: the agent and its members, not the virtual one.
            Assert.Equal(new[] { 3, 2 }, new[] { page.total, page.totalpage });
            // Page 2 holds the third counted row, c, whose bet is on the end date.
            Assert.Equal(new[] { p + "c" }, report.loadUserReoports(p + "a", "", day, end, 2, 2).rows.Select(r => r.userId));
            // A non-empty second user argument narrows the list to that user, and the count
            // follows it.
            ReportPage found = report.loadUserReoports(p + "a", p + "b", day, end, 2, 1);
            Assert.Equal(new[] { p + "b" }, found.rows.Select(r => r.userId));
            Assert.Equal(1, found.total);

            ReportPage none = report.loadUserReoports(p + "a", p + "x", day, end, 2, 1);
            // An unknown user gives no footer either, not a footer of zeros.
            Assert.Equal(0, none.rows.Count + none.footer.Count);
        }

        [Fact]
        public void DailyReportPagesOneMembersDaysNewestFirst()
        {
            string user = Team() + "a";
            DateTime day = Day();
            // yyyy-MM-dd is the form in which dateTime comes back on each row.
            Func<int, string> date = i => day.AddDays(i).ToString("yyyy-MM-dd");
            for (int i = 0; i < 3; i++)
            {
                Report(user, day.AddDays(i), "bet", 10 * (i + 1));
                // Team amounts are written apart from the personal bet; the chongzhi on rows and
                // footers comes from them.
                Users.UpdateReportTuanduiItem(user, "chongzhi_tuandui", 5, date(i));
            }
            CDBReport report = new CDBReport();

            ReportPage page = report.loadUserEveryDayReport(user, day, day.AddDays(2), 2, 1);
            Assert.Equal(3, page.total);
            // Page 1 takes the two newest days but lists them oldest first; page 2 then holds only
            // day+0.
            Assert.Equal(new[] { date(1), date(2) }, page.rows.Select(r => r.dateTime));
            Assert.Equal(new[] { "本页小计", "总合计" }, page.footer.Select(r => r.userTypeName));
            // Subtotal 20+30=50 for the page's two days; total 10+20+30=60 over all three. For
            // chongzhi it is 5+5=10 and 15.
            Assert.Equal(new[] { 50m, 60m }, page.footer.Select(r => r.betMoney));
            Assert.Equal(new[] { 10m, 15m }, page.footer.Select(r => r.chongzhi));
            // Rows show the team columns that the footer sums.
            Assert.Equal(new[] { 5m, 5m }, page.rows.Select(r => r.chongzhi));
            Assert.Equal(new[] { date(0) }, report.loadUserEveryDayReport(user, day, day.AddDays(2), 2, 2).rows.Select(r => r.dateTime));

            ReportPage none = report.loadUserEveryDayReport(user + "x", day, day.AddDays(2), 2, 1);
            // Unlike loadUserReoports, an unknown user gives a null rows list rather than an empty
            // one.
            Assert.True(none.total == 0 && none.rows == null);
        }

        [Fact]
        public void PeriodSumsTakeBothEndsAndTodayIsFoundByItsDate()
        {
            string p = Team(), user = p + "b";
            DateTime day = Day();
            Report(p + "a", day, "bet", 1);
            Report(p + "c", day, "bet", 1);
            Report(user, day, "bet", 10);
            Report(user, day.AddDays(1), "bet", 20);
            Report(user, day.AddDays(1), "chongzhi", 7.5);
            Report(user, day.AddDays(2), "bet", 40);
            // Today's row lies far outside from..to, so only loadTodayReport sees it.
            Report(user, DateTime.Today, "bet", 4);
            CDBReport report = new CDBReport();
            // from and to are day and day+1, and both ends are meant to count.
            string from = day.ToString("yyyy-MM-dd"), to = day.AddDays(1).ToString("yyyy-MM-dd");

            // 10 on day plus 20 on day+1 gives 30; the 40 on day+2 is left out.
            Assert.Equal(30m, report.loadMonthReportByUserId(user, from, to).Rows[0]["betMoney"]);
            DataRow sums = report.GetUserReportByID(user, day, day.AddDays(1)).Rows[0];
            // Over the two days, cnt is 2 and bet_tuandui is 30 for b.
            Assert.Equal(new object[] { 2, 30m }, new[] { Convert.ToInt32(sums["cnt"]), sums["bet_tuandui"] });
            // Only the 7.5 chongzhi counts here, returned as a double.
            Assert.Equal(7.5, report.GetUserTotalDepositMoneyByID(user));
            // The count over all members sees a, c and b, since Day keeps other tests' rows off
            // these dates.
            Assert.Equal(3, report.loadMonthReportCount(from, to));
            // The second page of two holds the third row, c with 1; Skip(1) drops the first
            // column, which is not asserted.
            Assert.Equal(new object[] { p + "c", 1m }, report.loadMonthReport(from, to, 2, 2).Rows[0].ItemArray.Skip(1));
            // A page beyond the three rows gives null, not an empty table.
            Assert.Null(report.loadMonthReport(from, to, 3, 2));
            Assert.Equal(4m, report.loadTodayReport(user)["bet"]);
            // c has no row dated today, so the lookup by today's date finds nothing.
            Assert.Null(report.loadTodayReport(p + "c"));

            // An unknown user still gets one row, with DBNull as its sum; its deposit total is 0.
            Assert.Equal(DBNull.Value, report.loadMonthReportByUserId(p + "x", from, to).Rows[0]["betMoney"]);
            Assert.Equal(0, report.GetUserTotalDepositMoneyByID(p + "x"));
        }

        [Fact]
        public void ReferredFriendsAreListedNewestFirstWithTheirSums()
        {
            string p = Team();
            Users.UpdateRecommend_user_id(p + "b", p + "a");
            Users.UpdateRecommend_user_id(p + "c", p + "a");
            taltanor.system.manageDB db = new taltanor.system.manageDB();
            db.comm.Parameters.AddWithValue("@user", p + "c");
            // Moving c's registration a day later makes it the newest referral, which the list
            // gives first.
            db.excuteSQL("update [user] set date_time=DATEADD(day,1,date_time) where user_id=@user");
            // Only b gets a deposit, so c's chongzhi comes back as DBNull, not 0.
            Report(p + "b", Day(), "chongzhi", 8);

            DataTable friends = new CDBReport().AnalysisUserDepositSum(p + "a", 10);
            Assert.Equal(new object[] { p + "c", p + "b" }, Col(friends, "user_id"));
            Assert.Equal(new object[] { DBNull.Value, 8m }, Col(friends, "chongzhi"));
            // The second argument caps the rows returned: 1 gives a single friend.
            Assert.Single(new CDBReport().AnalysisUserDepositSum(p + "a", 1).Rows);
        }

        [Fact]
        public void TeamReportPagesCountsAndSumsTheAgentAndItsMembers()
        {
            string p = Team();
            DateTime day = Day();
            foreach (string m in new[] { "a", "ab", "b", "c" })
            {
                Report(p + m, day, "bet", 10);
            }
            Report(p + "c", day.AddDays(1), "bet", 5);
            CReport report = new CReport();
            // to ends at 23:59:59 on day+1, so rows dated day+1 fall inside the text range.
            string from = day.ToString("yyyy-MM-dd"), to = day.AddDays(1).ToString("yyyy-MM-dd") + " 23:59:59";

            // All four rows count here, the virtual ab included, unlike in loadUserReoports.
            Assert.Equal(4, report.getUserReportCount(p + "a", from, to));
            DataTable second = report.getUserReport(2, 2, p + "a", from, to);
            Assert.Equal(new object[] { p + "b", p + "c" }, Col(second, "user_id"));
            // c's bet sums its two days, 10 + 5 = 15.
            Assert.Equal(new object[] { 10m, 15m }, Col(second, "bet"));
            // Four rows of 10 plus c's 5 gives 45.
            Assert.Equal(45m, report.getUserReportSum(p + "a", from, to).Rows[0]["bet_tuandui"]);

            Assert.Equal(0, report.getUserReportCount(p + "x", from, to));
            Assert.Empty(report.getUserReport(1, 10, p + "x", from, to).Rows);
        }

        [Fact]
        public void TeamReportRowsChangedSinceATimeArePagedById()
        {
            // The sleeps put since strictly between earlier writes and this test's own, so only
            // rows written afterwards qualify.
            System.Threading.Thread.Sleep(20);
            DateTime since = DateTime.Now;
            System.Threading.Thread.Sleep(20);
            string user = Team() + "a";
            for (int i = 0; i < 5; i++)
            {
                // 1959 dates lie before every Day date, and the bets 0 to 4 identify each row's
                // position.
                Report(user, new DateTime(1959, 1, 1).AddDays(i), "bet", i);
            }
            CReport report = new CReport();

            Assert.Equal(5, report.getLastUser(1, 10, since).Rows.Count);
            // Second page of two, ordered by id, holds the third and fourth rows written, with
            // bets 2 and 3.
            Assert.Equal(new object[] { 2m, 3m }, report.getLastUser(2, 2, since).Rows.Cast<DataRow>().Select(r => r["bet"]));
            // A time a day ahead matches nothing.
            Assert.Empty(report.getLastUser(1, 10, DateTime.Now.AddDays(1)).Rows);
        }
    }
}
