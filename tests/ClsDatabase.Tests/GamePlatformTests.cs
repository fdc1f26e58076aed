/*
 * Drives the MG and PT menu and game settings, the BBIN game type lookup, poker bet records in two
 * databases and the poker daily report. Each test creates its own rows under Unique codes and uses
 * Run to set columns the tested methods do not take. It then checks paging, ordering, filters and
 * the "ok" or "error" strings that the edit and delete methods return. Col returns a named result
 * column as strings for comparison.
 */
using System;
using System.Data;
using System.Linq;
using ClsDatabase;
using taltanor.system;
using Xunit;
using static ClsDatabase.Tests.TestData;
using static ClsDatabase.Tests.LuckyContentTests;

namespace ClsDatabase.Tests
{
    // MG and PT menus and games, BBIN game types, poker bets and daily report.
    [Collection("db")]
    public class GamePlatformTests
    {
        static void Run(string connString, string sql, params object[] values)
        {
            var db = new manageDB { connString = connString };
            for (int i = 0; i < values.Length; i++)
            {
                db.comm.Parameters.AddWithValue("@p" + i, values[i]);
            }
            db.excuteSQL(sql);
        }

        /// <summary>
        /// The menu added second, whose last argument is 1, is expected before the one with 2.
        /// After the update sets a's third argument to 0, a drops out of the code-to-name map, so
        /// the map holds only menus flagged 1 there. An edit or delete of an unknown id reports
        /// "error", and so does a second delete of the same id.
        /// </summary>
        [Fact]
        public void MgMenusAreAddedEditedAndDeleted()
        {
            var menus = new CDBMG_menu();
            string code = Unique("m");
            menus.addMGMenu(code + "a", "甲", "1", "2");
            menus.addMGMenu(code + "b", "乙", "1", "1");
            string id = menus.loadMGMenu4Code(code + "a")["mg_menu_id"].ToString();
            Assert.Equal(new[] { code + "b", code + "a" }, Col(menus.loadAllMGMenu(), "mg_menu_code").Where(c => c.StartsWith(code)));
            Assert.Equal("ok", menus.updateMGMenu(id, code + "a", "丙", "0", "2"));
            Assert.Equal("丙", menus.loadMGMenu4Id(id)["mg_menu_name"]);
            Assert.Equal("乙", CDBMG_menu.loadMenuCodeAndNameMap()[code + "b"]);
            Assert.False(CDBMG_menu.loadMenuCodeAndNameMap().ContainsKey(code + "a"));
            Assert.Equal("error", menus.updateMGMenu(Unique("x"), code, "x", "1", "1"));
            Assert.Equal("ok", menus.deleteMGMenu(id));
            Assert.Equal("error", menus.deleteMGMenu(id));
        }

        /// <summary>
        /// Three games share one new menu. item1 is in EN and the others are in ZH-CN; item2's
        /// ninth argument is 0 and the rest have 1.
        /// </summary>
        [Fact]
        public void MgGamesArePagedUnderTheirMenuEditedClickedAndDeleted()
        {
            string menu = Unique("m"), item = Unique("i"), type = Unique("t");
            new CDBMG_menu().addMGMenu(menu, "老虎机", "1", "1");
            var games = new CDBMG_setting();
            for (int i = 1; i <= 3; i++)
            {
                games.addMGSetting(item + i, "n", "u", i == 1 ? "EN" : "ZH-CN", menu, "Game" + i, "1", "1", i == 2 ? "0" : "1", i.ToString());
            }
            // The game feed, not the back office, writes the item type and the images.
            Run(CConnString.connString, "update mg_setting set Item_type=@p0, Button_Image_Name=case Item_ID when @p1 then 'img/a.png' else 'b' end where Top_Level=@p2", type, item + "1", menu);
            // The back-office listing uses page size 2. Page 1 holds item1 and item2 out of a
            // total of 3, page 2 holds only item3, and each name is prefixed by the label for its
            // language.
            MGSettingAllPage back = games.loadBackMGSetting(type, menu, "", "", "", "", "", 2, 1);
            Assert.Equal(3, back.total);
            Assert.Equal(new[] { item + "1", item + "2" }, back.rows.Select(r => r.Item_ID));
            Assert.Equal(new[] { "英文老虎机", "简体中文老虎机" }, back.rows.Select(r => r.ptLanguage + r.ptMenuName));
            Assert.Equal(new[] { item + "3" }, games.loadBackMGSetting(type, menu, "", "", "", "", "", 2, 2).rows.Select(r => r.Item_ID));
            // With a language code the label lookup lacks, only the menu name is expected.
            Run(CConnString.connString, "update mg_setting set pt_language='XX' where Item_ID=@p0", item + "3");
            Assert.Equal(new[] { "老虎机" }, games.loadBackMGSetting(type, menu, "", "", "", "", "", 2, 2).rows.Select(r => r.ptLanguage + r.ptMenuName));
            // The front list with filter "1" leaves out item2, whose flag is 0, so 2 rows at one
            // per page make 2 pages. Its image names come back changed: img/a.png as a.png and b
            // as b.png.
            MGSettingPage front = games.loadFrontMGSetting(type, menu, "", "1", 1, 1);
            Assert.Equal(new[] { 2, 2 }, new[] { front.total, front.totalPage });
            Assert.Equal("a.png", front.rows.Single().Button_Image_Name);
            Assert.Equal("b.png", games.loadFrontMGSetting(type, menu, "", "1", 1, 2).rows.Single().Button_Image_Name);

            string id = games.loadMGSetting4Code(item + "2")["mg_id"].ToString();
            // After item2 is saved with flag 1, the front list with no filter counts all 3.
            Assert.Equal("ok", games.upateMGSetting(id, item + "2", "n", "u", "EN", menu, "Game2", "1", "1", "1", "2"));
            Assert.Equal(3, games.loadFrontMGSetting(type, menu, "", "", 10, 1).total);
            // One click on item2 is expected to move it ahead of the other two items in LoadAll.
            games.addClickCount4ItemID(item + "2");
            Assert.Equal(item + "2", Col(games.LoadAll(), "Item_ID").First(c => c.StartsWith(item)));
            // An unknown item id maps to an empty code, not null.
            Assert.Equal("", games.loadMGCode4ItemID(Unique("none")));
            Assert.Equal("error", games.upateMGSetting(Unique("x"), item, "n", "u", "EN", menu, "Game", "0", "1", "1", "1"));
            Assert.Equal("ok", games.deleteMGSetting(id));
            Assert.Equal("error", games.deleteMGSetting(id));
        }

        /// <summary>
        /// Mirrors the MG menu test on the PT tables. The order follows the last argument, and the
        /// map leaves out the menu whose third argument became 0.
        /// </summary>
        [Fact]
        public void PtMenusAreAddedEditedAndDeleted()
        {
            var menus = new CDBPT_menu();
            string code = Unique("p");
            menus.addPTMenu(code + "a", "甲", "1", "2");
            menus.addPTMenu(code + "b", "乙", "1", "1");
            string id = menus.loadPTMenu4Code(code + "a")["pt_menu_id"].ToString();
            Assert.Equal(new[] { code + "b", code + "a" }, Col(menus.loadAllPTMenu(), "pt_menu_code").Where(c => c.StartsWith(code)));
            Assert.Equal("ok", menus.updatePTMenu(id, code + "a", "丙", "0", "2"));
            Assert.Equal("丙", menus.loadPTMenu4Id(id)["pt_menu_name"]);
            Assert.Equal("乙", CDBPT_menu.loadMenuCodeAndNameMap()[code + "b"]);
            Assert.False(CDBPT_menu.loadMenuCodeAndNameMap().ContainsKey(code + "a"));
            Assert.Equal("error", menus.updatePTMenu(Unique("x"), code, "x", "1", "1"));
            Assert.Equal("ok", menus.deletePTMenu(id));
            Assert.Equal("error", menus.deletePTMenu(id));
        }

        /// <summary>
        /// Has the same shape as the MG game test, but paging is by menu alone. Each game gets a
        /// play code of its pt_code plus x.
        /// </summary>
        [Fact]
        public void PtGamesArePagedUnderTheirMenuEditedClickedAndDeleted()
        {
            string menu = Unique("p"), code = Unique("c");
            new CDBPT_menu().addPTMenu(menu, "真人", "1", "1");
            var games = new CDBPT_setting();
            for (int i = 1; i <= 3; i++)
            {
                games.addPTSetting(code + i, "n", "u", i == 1 ? "PT-BR" : "EN", menu, "Play" + i, "1", "1", i == 2 ? "0" : "1", i.ToString());
            }
            Run(CConnString.connString, "update pt_setting set play_code=pt_code+'x' where pt_menu_code=@p0", menu);
            // back takes a game name filter and a page, always with page size 2. The name Play2
            // narrows the list to code2.
            Func<string, int, PTSettingAllPage> back = (name, page) => games.loadBackPTSetting(menu, "", name, "", "", "", 2, page);
            Assert.Equal(3, back("", 1).total);
            Assert.Equal(new[] { code + "1", code + "2" }, back("", 1).rows.Select(r => r.ptCode));
            // code1 in PT-BR is expected first with its language label, then code2 in EN.
            Assert.Equal(new[] { "葡萄牙真人", "英文真人" }, back("", 1).rows.Select(r => r.ptLanguage + r.ptMenuName));
            Assert.Equal(new[] { code + "3" }, back("", 2).rows.Select(r => r.ptCode));
            Assert.Equal(new[] { code + "2" }, back("Play2", 1).rows.Select(r => r.ptCode));
            // A language the map lacks shows blank, and the page still lists the row.
            Run(CConnString.connString, "update pt_setting set pt_language='' where pt_code=@p0", code + "3");
            Assert.Equal(new[] { "真人" }, back("", 2).rows.Select(r => r.ptLanguage + r.ptMenuName));
            // Page 2 of the front list with filter "1" and one row per page holds code3, since
            // code2's flag is 0.
            PTSettingPage front = games.loadFrontPTSetting(menu, "", "1", 1, 2);
            Assert.Equal(new[] { 2, 2 }, new[] { front.total, front.totalPage });
            Assert.Equal(code + "3x", front.rows.Single().playCode);

            string id = games.loadPTSetting4Code(code + "2")["pt_id"].ToString();
            Assert.Equal("ok", games.upatePTSetting(id, code + "2", "n", "u", "EN", menu, "Play2", "1", "1", "1", "2"));
            Assert.Equal(3, games.loadFrontPTSetting(menu, "", "", 10, 1).total);
            // loadPTCode4PlayCode reverses the play code written above: code2x gives code2, and an
            // unknown code gives an empty string.
            Assert.Equal(code + "2", games.loadPTCode4PlayCode(code + "2x"));
            games.addClickCount4PlayCode(code + "2x");
            Assert.Equal(code + "2", Col(games.LoadAll(), "pt_code").First(c => c.StartsWith(code)));
            Assert.Equal("", games.loadPTCode4PlayCode(Unique("none")));
            Assert.Equal("error", games.upatePTSetting(Unique("x"), code, "n", "u", "EN", menu, "p", "1", "1", "1", "1"));
            Assert.Equal("ok", games.deletePTSetting(id));
            Assert.Equal("error", games.deletePTSetting(id));
        }

        [Fact]
        public void BbinGameTypesAreNamedFromTheCacheOrTheTable()
        {
            string type = Unique("b");
            // One insert adds two types that share game_id type, with @p2 serving as the third
            // value of both rows.
            Run(CConnString.connString, "insert into bbin_game_type(game_type, game_name, game_id) values(@p0, @p1, @p2), (@p3, @p4, @p2)", type + "1", "百家乐", type, type + "2", "轮盘");
            var types = new CDBbbin_game_type();
            // Sorting by whether the name equals 轮盘 puts the other name first, so the check does
            // not depend on row order.
            Assert.Equal(new[] { "百家乐", "轮盘" }, Col(types.getByGame_id(type), "game_name").OrderBy(n => n == "轮盘"));
            Assert.True(types.GetAll().Count >= 2);
            Assert.Equal("百家乐", types.GetByGame_type(type + "1"));
            Assert.Equal("", types.GetByGame_type(Unique("none")));
            // Cached names hold for ten minutes; a type added since is read from the table.
            Run(CConnString.connString, "update bbin_game_type set game_name=@p1 where game_type=@p0", type + "1", "新");
            Run(CConnString.connString, "insert into bbin_game_type(game_type, game_name) values(@p0, @p1)", type + "3", "骰宝");
            // type1 was already looked up above, so its new name is not expected yet. type3 was
            // never read before, so its name comes straight from the table.
            Assert.Equal("百家乐", types.GetByGame_type(type + "1"));
            Assert.Equal("骰宝", types.GetByGame_type(type + "3"));
            // A repeat lookup of type3 must still give the name just read.
            Assert.Equal("骰宝", types.GetByGame_type(type + "3"));
        }

        [Fact]
        public void PokerBetRecordsAreListedByAccountAndGameNewestFirst()
        {
            // Three rows go into both databases: account at now-2m with kind, account at now-1m
            // with kind+1, and x+account at now with kind.
            string account = Unique("a");
            int kind = new Random().Next(100000, int.MaxValue);
            DateTime now = DateTime.Now.AddYears(3);
            foreach (string conn in new[] { CConnString.connString_Poker, CConnString.connString_money })
            {
                Run(conn, "insert into poker_bet_record(account, startTime, kindId) values(@p0, @p1, @p2), (@p0, @p3, @p4), (@p5, @p6, @p2)",
                    account, now.AddMinutes(-2), kind, now.AddMinutes(-1), kind + 1, "x" + account, now);
            }
            Run(CConnString.connString_money, "insert into poker_kind(KindID, kindname) values(@p0, @p1)", kind, "斗地主");

            // The poker database matches the account as a suffix.
            var poker = new CPoker();
            // account matches 3 rows in all, 2 of which have kind. kind alone also gives 2, and an
            // unknown account gives 0.
            Assert.Equal(new[] { 3, 2, 2, 0 }, new[] { poker.GetBetRecordCountByCondition(account), poker.GetBetRecordCountByCondition(account, kind),
                poker.GetBetRecordCountByCondition(null, kind), poker.GetBetRecordCountByCondition(Unique("none")) });
            Func<DataSet, string[]> accounts = ds => Col(ds.Tables[0], "account");
            // The arguments after the account and kind are page and page size, and kind 0 adds no
            // kind filter. Page 1 of size 2 gives x+account at now, then account at now-1m.
            Assert.Equal(new[] { "x" + account, account }, accounts(poker.GetBetRecordByCondition(account, 0, 1, 2)));
            Assert.Equal(new[] { "x" + account }, accounts(poker.GetBetRecordByCondition("", kind, 1, 1)));
            // Page 2 of size 1 among the two kind rows is account's row at now-2m.
            Assert.Equal(new[] { kind.ToString() }, Col(poker.GetBetRecordByCondition(account, kind, 2, 1).Tables[0], "kindId"));
            Assert.True(poker.GetBetRecord().Rows.Count >= 3);

            // The money database matches it exactly, within the dates, with the game's name.
            var money = new CDBPoker_bet_record();
            // Exact matching leaves out x+account, which leaves 2 rows.
            Assert.Equal(2, money.GetCountByAccount(account));
            Func<DateTime, int, string[]> names = (end, page) => Col(money.loadUserPoker_bet_record(account, now.AddHours(-1), end, 1, page), "kindname");
            // With page size 1, newest first, page 1 is the now-1m row. Its kind+1 has no
            // poker_kind row, so its name is empty. Page 2 is the now-2m row, named by the
            // inserted kind. An end before both rows gives nothing.
            Assert.Equal(new[] { "" }, names(now, 1));
            Assert.Equal(new[] { "斗地主" }, names(now, 2));
            Assert.Empty(names(now.AddMinutes(-3), 1));
            // The window from now-90s to now+1s holds only the rows at now and now-1m, listed
            // newest first.
            Assert.Equal(new[] { "x" + account, account }, Col(money.loadPoker_bet_record(now.AddSeconds(-90), now.AddSeconds(1), 10, 1), "account"));
            Assert.Contains("斗地主", Col(new CDBPoker_kind().GetAll(), "kindname"));
        }

        [Fact]
        public void PokerDailyReportAddsToTheDaysRow()
        {
            string user = Unique("u");
            DateTime day = DateTime.Today;
            var report = new CDBPoker_report();
            Assert.Equal(0, report.getByuserId(user, day).Rows.Count);
            // Every value here is an exact binary fraction, so the float sums convert to the
            // expected decimals: 1.5+2 = 3.5, 10+5.5 = 15.5, -2.25+1 = -1.25 and 0.5+0.25 = 0.75.
            report.add(user, 1.5f, 10f, -2.25f, 0.5f, day);
            report.updateToReport(user, 2f, 5.5f, 1f, 0.25f, day);
            // An update for a day with no row is expected to add nothing, as the last check shows.
            report.updateToReport(user, 1f, 1f, 1f, 1f, day.AddDays(1));
            DataRow row = report.getByuserId(user, day).Rows.Cast<DataRow>().Single();
            Assert.Equal(new[] { 3.5m, 15.5m, -1.25m, 0.75m }, new[] { "cellScore", "allBet", "profit", "revenue" }.Select(c => Convert.ToDecimal(row[c])));
            Assert.Equal(0, report.getByuserId(user, day.AddDays(1)).Rows.Count);
        }
    }
}
