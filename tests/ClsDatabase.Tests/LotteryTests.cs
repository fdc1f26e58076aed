/*
 * Tests the lottery data classes against the default database. Fixture rows are written with Lot,
 * and the tests then check filters, paging and row order. Random ids from Uid, tags from Tag and a
 * far-future Day keep each test's rows apart from other tests and earlier runs. Lot.Is compares a
 * column's values in exact order, so every expectation also fixes the sort order.
 */
using System;
using System.Data;
using System.Linq;
using taltanor.system;
using Xunit;

namespace ClsDatabase.Tests
{
    /// <summary>
    /// Test data written through manageDB where the library has no insert of its own.
    /// </summary>
    static class Lot
    {
        /// <summary>
        /// Abs is taken after the modulo, so the result always lies from 100000000 to 899999999 and
        /// cannot overflow. A hash of -5 gives 100000005.
        /// </summary>
        public static int Uid() => 100000000 + Math.Abs(Guid.NewGuid().GetHashCode() % 800000000);

        /// <summary>
        /// Returns t plus the first nine hex digits of a new Guid, a ten-character tag.
        /// </summary>
        public static string Tag() => "t" + Guid.NewGuid().ToString("N").Substring(0, 9);

        public static void Sql(string sql, params object[] args) => TestData.Exec(CConnString.connString, sql, args);

        /// <summary>
        /// Accepts a DataTable or a DataView, copying a view to a table first, and returns the
        /// column's raw values in row order.
        /// </summary>
        public static object[] Col(object rows, string name) =>
            (rows as DataTable ?? ((DataView)rows).ToTable()).Rows.Cast<DataRow>().Select(r => r[name]).ToArray();

        public static void Is(object rows, string name, params object[] expected) => Assert.Equal(expected, Col(rows, name));

        /// <summary>
        /// The type is stored as its decimal string, and table can direct the draw to
        /// lottery_info_prev.
        /// </summary>
        public static void Draw(int type, string expect, DateTime time, string table = "lottery_info") =>
            Sql("insert into " + table + "(lottery_type,expect_number,open_time) values(@p0,@p1,@p2)", type.ToString(), expect, time);
    }

    /// <summary>
    /// Draws, lottery types, issue plan, templates, odds and game rules.
    /// </summary>
    [Collection("db")]
    public class LotteryTests
    {
        /// <summary>
        /// A day from 2100 up to 19999 days later, fixed once and shared by every test in the
        /// class.
        /// </summary>
        private static readonly DateTime Day = new DateTime(2100, 1, 1).AddDays(Lot.Uid() % 20000);

        [Fact]
        public void DrawsListNewestFirstAndUpdateWritesTheResult()
        {
            int t = Lot.Uid();
            for (int i = 1; i <= 3; i++)
            {
                Lot.Draw(t, "0" + i, Day.AddHours(i));
            }
            var info = new CDBLottery_info();
            // Draws 01 to 03 are an hour apart, so the two newest are 03 then 02.
            Lot.Is(info.GetTopBylottery_type(2, t), "expect_number", "03", "02");
            info.Update(t, "02", "detail", "result", "other");
            // Updating an issue that has no draw creates none, so issue 99 is still absent
            // afterwards.
            info.Update(t, "99", "x", "x", "x");
            Lot.Is(info.GetBylottery_typeAndexpectNumber(t, "02"), "result", "result");
            Assert.Empty(info.GetBylottery_typeAndexpectNumber(t, "99"));
        }

        [Fact]
        public void HistoryPagesAsItCountsWithOrWithoutAType()
        {
            int t = Lot.Uid();
            DateTime day = Day.AddDays(5);
            Lot.Draw(t, "1", day.AddHours(1));
            Lot.Draw(t, "2", day.AddHours(2));
            Lot.Draw(t + 1, "3", day.AddHours(3));
            Lot.Draw(t, "4", DateTime.Today.AddSeconds(1));
            string s = day.ToString("yyyy-MM-dd 00:00:00"), e = day.ToString("yyyy-MM-dd 23:59:59"), type = t.ToString();
            var info = new CDBLottery_info();
            // No other test here uses Day plus five, so the range holds exactly draws 1 and 2 of
            // type t and draw 3 of type t+1. With page size 2, page 1 is 3 then 2 and page 2 is 1,
            // and a null type acts like an empty one.
            Assert.Equal(3, info.loadOpenHistoryTotal("", s, e));
            Lot.Is(info.loadOpenHistory("", s, e, 2, 1), "expect_number", "3", "2");
            Lot.Is(info.loadOpenHistory(null, s, e, 2, 2), "expect_number", "1");
            Assert.Equal(2, info.loadOpenHistoryTotal(type, s, e));
            // Without a range, today's draws.
            Assert.Equal(1, info.loadOpenHistoryTotal(type, "", null));
            // Draw 4, at one second past midnight today, is the only draw of type t for today.
            Lot.Is(info.loadOpenHistory(type, null, "", 10, 1), "expect_number", "4");
        }

        [Fact]
        public void DrawListsFilterByIssueTimeAndDay()
        {
            int t = Lot.Uid();
            string lhc = Lot.Tag(), latest = Lot.Tag();
            Lot.Draw(t, "1", Day);
            Lot.Draw(t, "2", Day.AddHours(5));
            Lot.Draw(t, "3", Day.AddDays(1));
            Lot.Draw(12, lhc, Day);
            var info = new CDBLottery_info();
            // Page 2 of size 2 over draws 3, 2, 1 holds only 1.
            Lot.Is(info.loadOpenRecord(t.ToString(), null, 2, 2), "expect_number", "1");
            // Only type 12 is counted: the lhc tag gives 1, while issue 2 exists only under type t
            // and gives 0.
            Assert.Equal(new[] { 1, 0 }, new[] { info.loadLHCOpenRecordTotal(lhc), info.loadLHCOpenRecordTotal("2") });
            // The start is in the range and the end is not.
            Lot.Is(info.GetDataBylottery_opentime(t, Day, Day.AddDays(1)), "expect_number", "2", "1");
            // A null start gives no rows rather than an open range.
            Assert.Empty(info.GetDataBylottery_opentime(t, null, Day.AddDays(1)).Rows);
            // Open times come back as yyyy-MM-dd text, newest first.
            Lot.Is(info.GetBylottery_type(t), "open_time", Day.AddDays(1).ToString("yyyy-MM-dd"), Day.ToString("yyyy-MM-dd"));
            // Unlike GetTopBylottery_type, this returns the two newest draws oldest first: 2 then
            // 3.
            Lot.Is(info.GetTopBylottery_type2(2, t), "expect_number", "2", "3");

            // Dates from the year 9000 on lie after every other draw in these tests. For type 20
            // only the newest draw, latest, is expected in the popular list, and type 21 is not
            // expected at all.
            DateTime far = new DateTime(9000, 1, 1).AddMinutes(Lot.Uid() % 100000);
            Lot.Draw(20, lhc, far);
            Lot.Draw(20, latest, far.AddYears(900));
            Lot.Draw(21, lhc, far.AddYears(950));
            DataTable popular = info.GetPopularLottery();
            Lot.Is(popular.Select("lottery_type='20'").CopyToDataTable(), "expect_number", latest);
            Assert.Empty(popular.Select("lottery_type='21'"));
        }

        [Fact]
        public void PreviousDrawIsReadByTypeAndIssue()
        {
            int t = Lot.Uid();
            // These draws go to lottery_info_prev instead of lottery_info.
            Lot.Draw(t, "1", Day, "lottery_info_prev");
            Lot.Draw(t, "2", Day.AddHours(1), "lottery_info_prev");
            var prev = new CDBLottery_info_prev();
            Lot.Is(prev.GetTopBylottery_typeAndexpect_number(t, "2"), "open_time", Day.AddHours(1));
            // An empty issue number matches nothing.
            Assert.Empty(prev.GetTopBylottery_typeAndexpect_number(t, ""));
        }

        /// <summary>
        /// order_id is the negated sort value, so a higher SortId means a lower order_id. open and
        /// bet are written to is_open and IS_StopBet as given.
        /// </summary>
        private static int LotteryType(string open, string bet, int sort)
        {
            int id = Lot.Uid();
            Lot.Sql("insert into lottery_type(lottery_id,is_open,order_id,SortId,IS_StopBet) values(@p0,@p1,@p2,@p3,@p4)", id, open, -sort, sort, bet);
            return id;
        }

        [Fact]
        public void LotteryTypesListOpenOnesAndFindAnyById()
        {
            int a = LotteryType("是", "是", 2000), b = LotteryType("是", "否", 2001), c = LotteryType("否", "是", 2003);
            var types = new CDBLottery_type();
            // b, with the higher SortId, is expected before a, and closed c is absent.
            // GetAllOpenLottery keeps a but not b, whose IS_StopBet value differs.
            object[] open = Lot.Col(types.GetAllByIsOpen(), "lottery_id");
            Assert.True(Array.IndexOf(open, b) < Array.IndexOf(open, a) && !open.Contains(c));
            Assert.Equal(new object[] { a }, Lot.Col(types.GetAllOpenLottery(), "lottery_id").Where(x => x.Equals(a) || x.Equals(b)));
            // The int overload of GetByLotteryId returns 1 for open a and 0 for closed c, and the
            // string overload a collection of 1 or 0 items. GetLotteryTypeById finds closed c and
            // returns nothing for id 0.
            Assert.Equal(new[] { 1, 0, 1, 0, 1, 0 }, new[] { types.GetByLotteryId(a), types.GetByLotteryId(c), types.GetByLotteryId(a.ToString()).Count,
                types.GetByLotteryId(c.ToString()).Count, types.GetLotteryTypeById(c).Rows.Count, types.GetLotteryTypeById(0).Rows.Count });
        }

        [Fact]
        public void CurrentIssueIsTheHighestWhoseWindowHoldsNow()
        {
            // Issues 5 and 7 span today from midnight to 23:59:59 under day 2. Issue 9 has an
            // empty window twelve hours ahead, and 11 shares 5's window but has day 1. Issue 7 is
            // expected, with its end given as a time of day.
            string t = Lot.Uid().ToString();
            Lot.Sql("insert into lottery_plan(lottery_type,day,StartTime,AnnounceTime,IssueOrder) values(@p0,2,@p1,@p2,5),(@p0,2,@p1,@p2,7),(@p0,2,@p3,@p3,9),(@p0,1,@p1,@p2,11)",
                t, DateTime.Today, DateTime.Today.AddSeconds(86399), DateTime.Now.AddHours(12));
            var plan = new CDBLottery_plan();
            DataRow current = plan.getCurrentIssueNumber(t);
            Assert.Equal(new object[] { 7, "23:59:59" }, new[] { current["IssueOrder"], current["EndTimeHour"] });
            // An empty type gives null rather than a row.
            Assert.Null(plan.getCurrentIssueNumber(""));
        }

        [Fact]
        public void PlayTemplatesReadByPlateAndGames()
        {
            string tpl = Lot.Tag();
            // Bet 101 appears on plate A at 1.98 and on plate B at 1.9. Plate A holds 102, 101 and
            // 103, and of those only 102 has is_lm 1.
            Lot.Sql("insert into lottery_games(bet_id,bet_peilv,lottery_pan,games,template_code,is_lm) values(102,1.5,'A','g1',@p0,'1'),(101,1.98,'A','g2',@p0,'0'),(103,2,'A','g3',@p0,'0'),(101,1.9,'B','g2',@p0,'1')", tpl);
            var games = new CDBLottery_games();
            // Games g1 and g2 give bets 102 and 101, keyed in ascending order. nope matches
            // nothing and g3 is not requested. Bet 101 maps to plate A's 1.98, formatted with four
            // decimals.
            var odds = games.getLHCTemplate(tpl, "g1,g2,nope");
            Assert.Equal(new[] { "101", "102" }, odds.Keys.ToArray());
            Assert.Equal("1.9800", odds["101"]);
            Lot.Is(games.GetByTemplate_code(tpl, "A"), "bet_id", 101, 102, 103);
            Lot.Is(games.GetByTemplate_codeLM(tpl, "A"), "bet_id", 102);
            // An empty plate matches no rows.
            Assert.Empty(games.GetByTemplate_code(tpl, ""));
        }

        [Fact]
        public void ResultValuesAreAddedAndReadInGameOrder()
        {
            int t = Lot.Uid();
            var values = new CDBLottery_games_value();
            // Within issue 1, values come back in game order: aa's big, then zz's 3 as text. mm,
            // which has a null value, and issue 2's row are left out.
            values.Add(t, "1", "1,2", "zz", 3);
            values.Add(t, "1", "1,2", "aa", "big");
            values.Add(t, "1", "1,2", "mm", null);
            values.Add(t, "2", "1,2", "aa", "other issue");
            Lot.Is(values.GetByLottery(t, "1"), "games_value", "big", "3");
            Assert.Empty(values.GetByLottery(t, ""));
        }

        private static void Setting(string type, int betId, string name, decimal rate, string pan, int distance = 0, string bz = null) =>
            Lot.Sql("insert into lottery_setting(lottery_type,bet_id,bet_name,bet_peilv,bet_peilv_distance,bet_peilv_free,begin_bonus,lottery_pan,bet_bz) values(@p0,@p1,@p2,@p3,@p4,@p3+1,@p3+2,@p5,@p6)",
                type, betId, name, rate, distance, pan, bz);

        [Fact]
        public void OddsAndBonusesAreReadByTypePlateAndBet()
        {
            string pan = Lot.Tag();
            int t = Lot.Uid();
            Setting(t.ToString(), 2, "b", 1.5m, pan);
            Setting(t.ToString(), 1, "a", 1.9m, pan);
            Setting(t.ToString(), 1, "a", 9m, "A");
            var setting = new CDBlottery_setting();
            // Rows come in bet_id order, 1 then 2, and the plate A row at 9 is filtered out. The
            // bonuses are 1.9+2 = 3.9 and 1.5+2 = 3.5.
            Lot.Is(setting.GetByLottery_class(t, pan), "bet_peilv", 1.9m, 1.5m);
            Lot.Is(setting.GetBonusByLottery_class(t, pan), "begin_bonus", 3.9m, 3.5m);
            // Bet 2's free rate is 1.5+1 = 2.5.
            Lot.Is(setting.GetByBet_id(2, t, pan), "bet_peilv_free", 2.5m);
            Assert.Empty(setting.GetByBet_id(3, t, pan));
        }

        [Fact]
        public void PK10AndMarkSixRatesReadTheirBetIdRanges()
        {
            string pan = Lot.Tag();
            foreach (int id in new[] { 2999, 3000, 3099, 3100 })
            {
                Setting("10", id, "pk", 1m, pan);
            }
            foreach (int id in new[] { 2000, 2001, 5001, 6000, 7999, 8000 })
            {
                Setting("4", id, "n", 2m, pan, 0, "z" + id);
            }
            Setting("4", 2002, "n", 2m, pan, 1);
            var setting = new CDBlottery_setting();
            // Of bets 2999 to 3100, only 3000 and 3099 come back for 3000.
            Lot.Is(setting.getPK10Rates(3000, pan), "bet_id", 3000, 3099);
            // Of the six tagged numbers, only z2001, z5001 and z7999 are expected. Sorting makes
            // the check independent of row order.
            Assert.Equal(new object[] { "z2001", "z5001", "z7999" }, Lot.Col(setting.getLHCNos(pan), "bet_bz").OrderBy(x => x));
            // Bet 2001, written at rate 2, comes back as the text 3.0000. Bet 2003 has no row and
            // gives null.
            Assert.Equal(new[] { "3.0000", null }, new[] { setting.getLHCRates(2001, pan), setting.getLHCRates(2003, pan) });
            // With false, the list for 2000 is expected to hold 2001 and 2002 but not 2000 itself.
            Lot.Is(setting.getLHCRates(2000, pan, false), "betId", 2001, 2002);

            // With more, seven ranges join by name and the eighth is appended.
            pan = Lot.Tag();
            // Rat rows at 5001, 5101 and so on up to 5601 carry rates 1 to 7, and tiger sits at
            // 5701 with rate 8. The ox rows and the type 10 rat at 5101 are not expected in the
            // result.
            for (int k = 0; k < 7; k++)
            {
                Setting("4", 5001 + 100 * k, "rat", 1m + k, pan);
            }
            Setting("4", 5002, "ox", 1m, pan);
            Setting("4", 5102, "ox", 1m, pan);
            Setting("4", 5701, "tiger", 8m, pan);
            Setting("10", 5101, "rat", 9m, pan);
            DataTable rates = setting.getLHCRates(5000, pan, true);
            Lot.Is(rates, "betName", "rat", "tiger");
            // The rat row's seventh id, betId6, is 5601 at rate 7. Tiger's row has only its own
            // id, with betId1 0.
            Assert.Equal(new object[] { 5601, 7m, 2m, 5701, 0 }, new[] { rates.Rows[0]["betId6"], rates.Rows[0]["betRate6"], rates.Rows[0]["betRateMore"], rates.Rows[1]["betId"], rates.Rows[1]["betId1"] });
        }

        [Fact]
        public void BonusSubSettingsReadOnlyOpenRows()
        {
            int t = Lot.Uid();
            // c shares bet 2 with b but is closed and sits under parent q.
            Lot.Sql("insert into lottery_setting_sub(lottery_type,bet_id,bet_name,bet_name_parent,begin_bonus,is_open) values(@p0,1,'a','p',2,1),(@p0,2,'b','p',5,1),(@p0,2,'c','q',6,0)", t);
            var sub = new CDBlottery_setting_sub();
            Lot.Is(sub.GetAllByLottery_type(t), "bet_name", "a", "b");
            // For bet 2 only open b's bonus of 5 is returned.
            Lot.Is(sub.GetAllByLottery_type(t, 2), "begin_bonus", 5m);
            Assert.Empty(sub.GetAllByLottery_type(t, 9).Rows);
            // Looking up bet 2 under parent q through CDBlottery_setting returns c, so this lookup
            // does not drop the closed row.
            Lot.Is(new CDBlottery_setting().GetBonusByBetId(2, t, "q"), "bet_name", "c");
        }

        [Fact]
        public void ReturnPointsAreReadByModeAndType()
        {
            int mode = Lot.Uid(), type = Lot.Uid();
            Lot.Sql("insert into lottery_return_point(point_type,point_mode) values(2,@p0),(@p1,@p0)", mode, type);
            var points = new CDBLottery_return_point();
            // Both rows share the mode, yet only the point_type 2 row is expected, and the negated
            // mode matches nothing.
            Lot.Is(points.GetByPoint_mode(mode), "point_type", 2);
            Assert.Empty(points.GetByPoint_mode(-mode));
            Lot.Is(points.GetByPoint_type(type), "point_type", type);
        }

        [Fact]
        public void GameRulesAreAddedChangedFoundAndDeleted()
        {
            string name = Lot.Tag();
            var rules = new CDBGame_rule();
            // After rule 1 is deleted, only rule 2 still carries the tag, so the count by name is
            // 1, and an empty code finds nothing.
            rules.addGameRule(name + "1", name + "one", "rule 1");
            rules.addGameRule(name + "2", name + "two", "rule 2");
            string id = rules.getGameRule4Code(name + "1")["id"].ToString();
            rules.updateGameRule(id, name + "1", name + "one", "rule 1b");
            Assert.Equal("rule 1b", rules.getGameRule(id)["content"]);
            rules.deleteGameRule(id);
            Assert.Null(rules.getGameRule(id));
            Assert.Null(rules.getGameRule4Code(""));
            Assert.Equal(1, rules.loadGameRuleCount(name));
        }

        [Fact]
        public void GameRulePagesFollowOneAnotherWithoutRepeats()
        {
            string name = Lot.Tag();
            var rules = new CDBGame_rule();
            // Names name11 to name22 all have two-digit suffixes, so their text order matches
            // their number order.
            for (int i = 11; i <= 22; i++)
            {
                rules.addGameRule("c", name + i, "");
            }
            Assert.Equal(12, rules.loadGameRuleCount(name));
            // The arguments are name, page and page size. Page 1 holds 10 of the 12 rules, and
            // page 2 holds the last two, 21 and 22.
            Assert.Equal(10, rules.loadGameRule(name, 1, 10).Rows.Count);
            Lot.Is(rules.loadGameRule(name, 2, 10), "lottery_name", name + "21", name + "22");
        }
    }
}
