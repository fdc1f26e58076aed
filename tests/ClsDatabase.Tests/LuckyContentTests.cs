/*
 * Checks the lucky-draw prize, ticket-pool and log classes, plus activities, promotions and about
 * pages, against a real database. The tests sit in the xUnit collection "db", so they do not run
 * in parallel with the other tests in that collection. Most tests key their rows with Unique, so
 * leftovers from other runs do not change the asserts. The ticket-pool test instead empties
 * lucky_random before it starts and again in a finally block. Prize supplies prize rows with
 * rising lucky numbers, and AddLog back-dates lucky_date with raw SQL so the day-based log rules
 * have earlier days to work on.
 */
using System;
using System.Data;
using System.Linq;
using ClsDatabase;
using taltanor.system;
using Xunit;
using static ClsDatabase.Tests.TestData;

namespace ClsDatabase.Tests
{
    // Lucky prizes, ticket pool and log, activities, promotions, about pages.
    [Collection("db")]
    public class LuckyContentTests
    {
        // lucky_no is unique and read back with Convert.ToInt16.
        static int lastNo = new Random(Guid.NewGuid().GetHashCode()).Next(1000, 30000);

        /// <summary>
        /// lastNo starts at a random value from 1000 to 29999, so numbers from earlier runs are
        /// unlikely to repeat, and the few increments per run stay below Int16's limit of 32767.
        /// num becomes luckyNum, the number of pool tickets the prize receives (2 + 3 = 5 in the
        /// pool test). Status "0" keeps a prize out of the active list.
        /// </summary>
        static LuckySetting Prize(string type, int num, string status = "1") => new LuckySetting
        {
            luckyId = Unique("l"), luckyNo = (++lastNo).ToString(), luckyType = type, luckyMoney = "5", luckyName = "奖",
            luckyContent = "c", luckyDesc = "d", luckyNum = num.ToString(), luckyStatus = status
        };

        /// <summary>
        /// Prize b starts inactive and twin later takes a's number, so add, list, update and delete
        /// each meet an accepted and a rejected case.
        /// </summary>
        [Fact]
        public void LuckyPrizesAreAddedEditedAndDeleted()
        {
            var settings = new CDBLucky_setting();
            LuckySetting a = Prize("1", 2), b = Prize("3", 1, "0"), twin = Prize("2", 1);
            Assert.Equal("success", settings.addLockySetting(a));
            Assert.Equal("success", settings.addLockySetting(b));
            // Reusing a's lucky_no makes twin a duplicate, and the add reports "fail" instead of
            // throwing.
            twin.luckyNo = a.luckyNo;
            Assert.Equal("fail", settings.addLockySetting(twin));
            // Filtering to the two ids keeps other prizes in the shared table out of the
            // comparison; the expected arrays also fix the order in which the rows come back.
            Func<string[]> active = () => Col(settings.loadLockySettings(), "lucky_id").Where(i => i == a.luckyId || i == b.luckyId).ToArray();
            Assert.Equal(new[] { a.luckyId }, active());
            b.luckyStatus = "1";
            b.luckyName = "二等奖";
            Assert.Equal("success", settings.updateLuckySetting(b));
            Assert.Equal("二等奖", settings.loadLuckySetting4No(b.luckyNo)["lucky_name"]);
            Assert.Equal(new[] { a.luckyId, b.luckyId }, active());
            // twin's id was never stored and its number repeats a's, so the update reports "fail".
            Assert.Equal("fail", settings.updateLuckySetting(twin));
            Assert.Equal("success", settings.deleteLuckySetting(a.luckyId));
            Assert.Equal("success", settings.deleteLuckySetting(b.luckyId));
            // A second delete of the same id reports "fail", so the result tells whether a row was
            // removed.
            Assert.Equal("fail", settings.deleteLuckySetting(a.luckyId));
        }

        /// <summary>
        /// The pool is one shared table, so the test clears it first and relies on exact row
        /// counts.
        /// </summary>
        [Fact]
        public void LuckyPoolGivesEachPrizeItsOwnTicketAndDrawsUnusedValidOnes()
        {
            var settings = new CDBLucky_setting();
            var pool = new CDBLucky_random();
            LuckySetting a = Prize("1", 2), b = Prize("2", 3);
            settings.addLockySetting(a);
            settings.addLockySetting(b);
            string today = DateTime.Today.ToString("yyyy-MM-dd"), tomorrow = DateTime.Today.AddDays(1).ToString("yyyy-MM-dd");
            try
            {
                pool.deleteAllLuckyRandom();
                // Five prizes do not fit four tickets: nothing is written.
                Assert.Equal("fail", pool.addRandomData(4, tomorrow));
                Assert.Null(pool.loadLuckyRandom());
                // Six tickets means the five prize tickets plus one blank ticket, which is drawn
                // further down.
                Assert.Equal("success", pool.addRandomData(6, tomorrow));
                // Traced: a's number matches its 2 tickets; type 2, status 0, valid tomorrow
                // matches b's 3; valid today matches none, since every ticket was written for
                // tomorrow.
                Assert.Equal(new[] { 2, 3, 0 }, new[] { pool.loadLuckyRandomCount(a.luckyNo, "", "", ""), pool.loadLuckyRandomCount("", "2", "0", tomorrow), pool.loadLuckyRandomCount("", "", "", today) });
                // Pages of 2 hold the five prize tickets once each.
                string[] paged = Enumerable.Range(1, 3).SelectMany(p => Col(pool.loadLuckyRandoms("", "", "", "", 2, p), "lucky_random_id")).ToArray();
                // Three pages of 2 with empty filters yield 2, 2 and 1 ids, and the blank ticket
                // is not listed. Reading each id back gives types 1, 1, 2, 2, 2, so no ticket
                // appears on two pages.
                Assert.Equal(new[] { 1, 1, 2, 2, 2 }, paged.Select(id => Convert.ToInt32(pool.loadLuckyRandom4Id(id)["lucky_setting_type"])).OrderBy(t => t).ToArray());

                // Used tickets are not drawn again.
                foreach (string id in paged)
                {
                    Assert.Equal("success", pool.updateLuckyRandom4Status(id, "1"));
                }
                // With every prize ticket marked used, the only drawable ticket left is the sixth,
                // blank one.
                string blank = pool.loadLuckyRandom()["lucky_random_id"].ToString();
                pool.updateLuckyRandom4Status(blank, "1");
                Assert.Null(pool.loadLuckyRandom());
                Assert.Equal("fail", pool.updateLuckyRandom4Status(Unique("none"), "1"));

                // Tickets go in by batches of at most 1000 rows; past their valid date they are not drawn.
                pool.deleteAllLuckyRandom();
                // 1001 rows means one full batch of 1000 and a batch of 1, so the count checks
                // that the last partial batch is written too.
                Assert.Equal("success", pool.addRandomData(1001, DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd")));
                Assert.Equal(1001, new manageDB().getRecordQuantity("select count(*) from lucky_random"));
                // Every ticket was valid only until yesterday, so none can be drawn.
                Assert.Null(pool.loadLuckyRandom());
            }
            finally
            {
                pool.deleteAllLuckyRandom();
                settings.deleteLuckySetting(a.luckyId);
                settings.deleteLuckySetting(b.luckyId);
            }
        }

        /// <summary>
        /// Each log takes three steps: addLuckyLog with fixed values for unchecked fields,
        /// updateLuckyLog4Status for the status, and a raw update for lucky_date. valid is written
        /// as the yyyy-MM-dd valid date.
        /// </summary>
        static string AddLog(string user, int type, string status, string content, DateTime date, DateTime valid)
        {
            var log = new CDBLucky_log();
            string id = Unique("g");
            log.addLuckyLog(id, user, "1", type.ToString(), "5", content, valid.ToString("yyyy-MM-dd"));
            log.updateLuckyLog4Status(id, status);
            // Nothing in the library sets lucky_date.
            var db = new manageDB();
            db.comm.Parameters.AddWithValue("@id", id);
            db.comm.Parameters.AddWithValue("@date", date);
            db.excuteSQL("update lucky_log set lucky_date=@date where lucky_log_id=@id");
            return id;
        }

        /// <summary>
        /// One user gets six logs: a type 1 draw today, three type 3 coupons on earlier days, and
        /// two type 4 second chances. One of those is valid today and the other only until
        /// yesterday.
        /// </summary>
        [Fact]
        public void LuckyLogDayRulesCountDrawsSecondChancesAndUsedCoupons()
        {
            string user = Unique("u");
            DateTime now = DateTime.Now;
            AddLog(user, 1, "0", "存5元", now, now);
            AddLog(user, 3, "1", "存5元", now.AddDays(-2), now);
            AddLog(user, 3, "1", "存20元", now.AddDays(-1), now);
            AddLog(user, 3, "0", "存7元", now.AddDays(-1), now);
            string again = AddLog(user, 4, "0", "存5元", now, now);
            AddLog(user, 4, "0", "存5元", now, now.AddDays(-1));
            var log = new CDBLucky_log();
            // Traced: the day's draw count is 1, the type 1 row only. The coupon sum is 5 + 20 =
            // 25 from the two used type 3 rows; the unused "存7元" is left out.
            string today = now.ToString("yyyy-MM-dd");
            // A type 4 draw is not the day's draw; it is the second chance while still valid.
            Assert.Equal(1, log.loadLockyCount(user, today));
            // Of the two type 4 rows, only the one still valid today comes back.
            Assert.Equal(again, log.loadTodayAgainLucky(user)["lucky_log_id"]);
            log.updateLuckyLog4Status(again, "1");
            Assert.Null(log.loadTodayAgainLucky(user));
            // Used type 3 coupons dated before the day, read from "存N元".
            Assert.Equal(25d, log.loadAlreadyUseYhj(user, today));
        }

        /// <summary>
        /// The logs are spaced by minutes so that newest-first order is fixed. blank is at now,
        /// ids[0..2] are one to three minutes back, and expired is nine minutes back with a valid
        /// date of yesterday.
        /// </summary>
        [Fact]
        public void LuckyLogPagesMatchTheirCountsForBackOfficeAndUser()
        {
            string user = Unique("u");
            DateTime now = DateTime.Now;
            string blank = AddLog(user, 0, "0", "谢谢", now, now);
            string[] ids = Enumerable.Range(1, 3).Select(i => AddLog(user, 1, "0", "存5元", now.AddMinutes(-i), now)).ToArray();
            string expired = AddLog(user, 2, "1", "存5元", now.AddMinutes(-9), now.AddDays(-1));
            string day = now.ToString("yyyy-MM-dd");
            var log = new CDBLucky_log();
            // Traced: with the last filter empty, the type 0 blank is left out, giving the three
            // type 1 rows plus expired = 4. With "1", the blank counts too, giving 5. Status "4"
            // matches only expired, "1","0" matches the three unused type 1 rows, and a day in
            // 2000 matches nothing.
            Assert.Equal(new[] { 4, 5, 1, 3, 0 }, new[] { log.loadLuckyLogsCount(user, "", "", day, ""), log.loadLuckyLogsCount(user, "", "", day, "1"),
                log.loadLuckyLogsCount(user, "", "4", "", ""), log.loadLuckyLogsCount(user, "1", "0", "", ""), log.loadLuckyLogsCount(user, "", "", "2000-01-01", "") });
            // Newest first without the blank, page 1 holds ids[0] and ids[1], and page 2 holds
            // ids[2] and expired.
            Assert.Equal(new[] { ids[0], ids[1] }, Col(log.loadLuckyLogs(user, "", "", day, "", 2, 1), "lucky_log_id"));
            Assert.Equal(new[] { ids[2], expired }, Col(log.loadLuckyLogs(user, "", "", day, "", 2, 2), "lucky_log_id"));
            // With the last filter "1", the blank row, being newest, leads page 1.
            Assert.Equal(new[] { blank, ids[0] }, Col(log.loadLuckyLogs(user, "", "", day, "1", 2, 1), "lucky_log_id"));
            // Status 4 stands for an expired draw, whatever its stored status.
            Assert.Equal(new[] { expired }, Col(log.loadLuckyLogs(user, "", "4", "", "", 10, 1), "lucky_log_id"));
            // The stored status is still "1", so status 4 is worked out from the valid date when
            // querying.
            Assert.Equal("1", log.loadLuckyLog4Id(expired)["lucky_log_status"]);

            // A user's own list shows every type.
            Assert.Equal(5, log.loadLuckyLog4UserCount(user));
            // The user's list, newest first, runs blank, ids[0], ids[1], ids[2], expired, so page
            // 2 of size 2 is ids[1] and ids[2].
            Assert.Equal(new[] { ids[1], ids[2] }, Col(log.loadLuckyLog4UserId(user, 2, 2), "lucky_log_id"));
            Assert.Equal(0, log.loadLuckyLog4UserCount(Unique("nobody")));
            // The winners' list hides the last character of each user id.
            string[] winners = Col(log.loadAllLuckyUsers(), "lucky_user_id");
            Assert.All(winners, w => Assert.EndsWith("***", w));
            Assert.DoesNotContain(user + "***", winners);
        }

        [Fact]
        public void ActivitiesArePagedNewestFirstAndShownOnlyWhenSwitchedOn()
        {
            var activities = new CDBLucky_activity();
            string name = Unique("a");
            foreach (string n in new[] { "1", "2", "3" })
            {
                // Three activities share a unique name prefix, and the middle one is created
                // switched off ("0").
                activities.addActivity(name + n, "t", "c", "u", n == "2" ? "0" : "1");
            }
            // The prefix filter and name sort keep other rows and the method's own order out of
            // the comparison.
            Func<string[]> shown = () => Col(activities.loadAllActivity(), "name").Where(n => n.StartsWith(name)).OrderBy(n => n).ToArray();
            // The back-office count includes the switched-off activity.
            Assert.Equal(3, activities.loadActivitiesCount(name));
            // The list is newest first: page 1 of size 2 holds 3 and 2, and page 2 holds 1.
            Assert.Equal(new[] { name + "3", name + "2" }, Col(activities.loadActivities(name, 1, 2), "name"));
            DataTable second = activities.loadActivities(name, 2, 2);
            Assert.Equal(new[] { name + "1" }, Col(second, "name"));
            Assert.Equal(new[] { name + "1", name + "3" }, shown());
            string id = second.Rows[0]["id"].ToString();
            // One call renames activity 1, changes its URL and switches it off, so afterwards only
            // 3 is shown.
            activities.updateActivity(id, name + "1b", "t", "c", "http://y", "0");
            Assert.Equal("http://y", activities.getActivity4Id(id)["forward_url"]);
            Assert.Equal(new[] { name + "3" }, shown());
            activities.deleteActivity(id);
            Assert.Null(activities.getActivity4Id(id));
            Assert.Equal(0, activities.loadActivitiesCount(Unique("none")));
        }

        [Fact]
        public void PromotionsShowOnlyActiveOffersNewestFirst()
        {
            var db = new manageDB();
            // Promotions are inserted with raw SQL, and scope_identity returns each new id.
            int[] ids = new[] { "是", "否" }.Select(s =>
            {
                // Both inserts reuse one command, so its parameters are cleared first; otherwise
                // @status would be added twice.
                db.comm.Parameters.Clear();
                db.comm.Parameters.AddWithValue("@status", s);
                return Convert.ToInt32(db.GetScalar("insert into promotion(status) values(@status); select scope_identity()"));
            }).ToArray();
            var promotions = new CDBPromotion();
            // Lookup by id returns the "否" row too, so it ignores status.
            Assert.Equal("否", promotions.GetByID(ids[1]).Rows[0]["status"]);
            // Without an id, any one active offer.
            Assert.Equal("是", promotions.GetByID(null).Rows[0]["status"]);
            Assert.Equal(0, promotions.GetByID(-1).Rows.Count);
            // Only ids[0] comes back, because the "否" row inserted after it is skipped.
            Assert.Equal(new[] { ids[0].ToString() }, Col(promotions.LoadPromotion(1), "id"));
            Assert.Contains(ids[0].ToString(), Col(promotions.LoadAllPromotion(), "id"));
            Assert.DoesNotContain("否", Col(promotions.LoadAllPromotion(), "status"));
        }

        [Fact]
        public void AboutPagesArePagedAndFoundByCode()
        {
            var about = new CDBSystem_about();
            string title = Unique("t");
            foreach (string n in new[] { "1", "2", "3" })
            {
                // Each about page uses the same string as its code and its title.
                about.addSystemAbout(title + n, title + n, "内容");
            }
            Assert.Equal(3, about.loadSystemAboutCount(title));
            // The pages come newest first: 3 and 2 on page 1, and 1 on page 2.
            Assert.Equal(new[] { title + "3", title + "2" }, Col(about.loadSystemAbout(title, 1, 2), "title"));
            Assert.Equal(new[] { title + "1" }, Col(about.loadSystemAbout(title, 2, 2), "title"));
            string id = about.getSystemAbout4Code(title + "2")["id"].ToString();
            // The code stays the same while the title and content change.
            about.updateSystemAbout(id, title + "2", title + "2b", "新内容");
            Assert.Equal("新内容", about.getSystemAbout(id)["content"]);
            about.deleteSystemAbout(id);
            Assert.Null(about.getSystemAbout(id));
            Assert.Null(about.getSystemAbout4Code(Unique("none")));
        }
    }
}
