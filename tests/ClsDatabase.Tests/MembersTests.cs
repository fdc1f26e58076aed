/*
 * Exercises the member table through CDBUser and a few neighbouring classes. It covers
 * registration and lookups, credential checks, profile and login state, the up-line tree, money
 * and report totals, VIP rewards, and members changed after a given time. Sql and Column are
 * internal so that MemberTablesTests can share them. Reg registers members with fixed values, Cols
 * rereads a member's columns, and SetDate writes dates straight into the table so newest-first
 * results are predictable. Most tests key rows with Unique and read back only those rows.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ClsDatabase;
using ClsDatabase.Model.DataBase;
using taltanor.system;
using Xunit;
using static ClsDatabase.Tests.TestData;

namespace ClsDatabase.Tests
{
    /// <summary>
    /// Members registered, looked up and changed, their tree, money, daily report
    /// rows and VIP tiers, and the members changed since a time.
    /// </summary>
    [Collection("db")]
    public class MembersTests
    {
        /// <summary>
        /// Arguments come as name/value pairs: nameValues[0] names the first parameter,
        /// nameValues[1] is its value, and so on. Each call uses a new manageDB, so no parameters
        /// carry over between calls.
        /// </summary>
        internal static DataTable Sql(string sql, params object[] nameValues)
        {
            manageDB db = new manageDB();
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                db.comm.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
            }
            return db.getDataTable(sql);
        }

        /// <summary>
        /// The column defaults to user_id because most asserts compare member ids.
        /// </summary>
        internal static object[] Column(DataTable table, string column = "user_id") => table.Rows.Cast<DataRow>().Select(r => r[column]).ToArray();

        private static void Reg(string up, params string[] ids)
        {
            // Every member gets the password "pw", which the credential and lock checks rely on.
            foreach (string id in ids) new CDBUser().AddUser(id, "H", up, "pw", "1", 0.5, "1");
        }

        /// <summary>
        /// Each column is read with its own query of the member row.
        /// </summary>
        private static object[] Cols(string id, params string[] columns) => columns.Select(c => new CDBUser().getUserTable(id).Rows[0][c]).ToArray();

        /// <summary>
        /// The column name goes straight into the SQL text, so only column names written in the
        /// tests belong there.
        /// </summary>
        private static void SetDate(string column, DateTime date, string id) => Sql("update [user] set " + column + "=@d where user_id=@u", "@d", date, "@u", id);

        [Fact]
        public void RegisteredMembersAreFoundByIdNumberAndInviteCode()
        {
            string up = Unique("r"), a = up + "a", b = up + "b", e = "";
            CDBUser users = new CDBUser();
            // Fields the test does not check are empty strings; only user_weixin is read back.
            Assert.True(users.AddUser(new User { user_id = a, user_type = "H", user_up = up, user_password = e, user_password_money = e, user_level = "1", bank_user = e, user_tel = e, user_qq = e, user_weixin = "wx", user_email = e, recommend_user_id = e, user_number = e, is_xuxian = "否", lottery_pan = e, bank_ceng = e, remark = e }));
            users.AddUserEx(b, "D", up, "pb", "mb", "2", "qq", "tel", 1.5, "2", b + "n");

            Assert.Equal("wx", users.GetDataViewByUser_Id(a)[0]["user_weixin"]);
            Assert.Equal(b, users.GetDataViewByuser_number(b + "n")[0]["user_id"]);
            // The second argument is the column list to select.
            Assert.Equal("D", users.GetUserByInviteCode(b + "n", "user_id,[user_type]").Rows[0]["user_type"]);
            Assert.True(users.CheckUserExistById(a));
            // An empty id is reported as not existing.
            Assert.False(users.CheckUserExistById(""));
        }

        [Fact]
        public void CredentialChecksMatchOnlyTheStoredValues()
        {
            string id = Unique("c");
            CDBUser users = new CDBUser();
            Reg("up", id);
            // The short AddUser stores the login password as the money password too.
            Assert.True(users.CheckByUser_password(id, "pw") && users.CheckByUser_password_money(id, "pw"));
            Assert.False(users.CheckByUser_password(id, "px"));
            // No e-mail stored yet: any address passes; once stored, only that one.
            Assert.True(users.CheckUser_emailCorrect(id, "x@y"));
            users.UpdateUser_email(id, "e@y", "1");
            Assert.True(users.CheckUser_emailCorrect(id, "e@y"));
            Assert.False(users.CheckUser_emailCorrect(id, "x@y"));
            // An unknown member fails the e-mail check.
            Assert.False(users.CheckUser_emailCorrect(Unique("none"), "e@y"));
            // Registering an id that already exists throws.
            Assert.Throws<Exception>(() => Reg("up", id));
        }

        [Fact]
        public void GuestsAndFieldLookUps()
        {
            string id = Unique("g"), poker = Unique("p");
            CDBUser users = new CDBUser();
            users.AddGuestUser(id, id, "TEST", "up", "guest", "pw", "pm", "1", "1");
            // A guest comes back with "是", "A" and 2000, in the order of the requested columns.
            Assert.Equal(new object[] { "是", "A", 2000m }, users.GetUserInfos(id, "is_xuxian,lottery_pan,user_money").Values.ToArray());
            users.UpdateIs_xuxian(id, "否");
            Assert.Equal("否", users.getUserInfo(id, "is_xuxian"));
            // An unknown member gives null, not an empty dictionary.
            Assert.Null(users.GetUserInfos(Unique("none"), "user_id"));
            Assert.Equal("guest", users.getUserInfo(id, "user_name"));
            // Looked up by member number, an unknown member gives an empty string.
            Assert.Equal("", users.getUserInfoByUser_number(Unique("none"), "user_type"));
            // A field name carrying SQL text is rejected with an exception.
            Assert.Throws<Exception>(() => users.getUserInfo(id, "user_id from [user] --"));
            // CheckPokerUserId tells whether the poker id is still free.
            Assert.True(users.CheckPokerUserId(poker));
            users.CreatePokerUserId(id, poker);
            Assert.False(users.CheckPokerUserId(poker));
        }

        [Fact]
        public void ProfileBankPasswordLockAndTokenChangesAreStored()
        {
            string a = Unique("p"), b = Unique("p"), token = Unique("t"), bank = Unique("b");
            CDBUser users = new CDBUser();
            Reg("up", a, b);
            users.UpdateUserInfo(a, "Ann", "", "77", "");
            users.UpdateBank(a, "ICBC", "Ann", bank);
            users.UpdateUser_password(b, "new");
            users.UpdateUserToken(a, "web", token);
            // lockModify is given the current state and turns it over.
            users.lockModify(a, "否");
            users.lockModify(b, "是");

            // Passing "" for the e-mail leaves user_email NULL, while the QQ "77" is stored.
            Assert.Equal(new object[] { "Ann", DBNull.Value, "77" }, Cols(a, "user_name", "user_email", "user_qq"));
            Assert.True(users.CheckBank_numberExist(bank));
            Assert.True(users.CheckByUser_password(b, "new"));
            // Traced: a was given "否" and reads "是", while b was given "是" and reads "否". Each
            // lookup passes that member's current password.
            Assert.Equal(new object[] { "是", "否" }, new[] { a, b }.Select(id => users.GetLockByUser_id(id, id == a ? "pw" : "new")[0]["lock"]));
            Assert.Equal(a, users.GetUserByToken(token).Rows[0]["user_id"]);
            // Storing a token also marks the member online.
            Assert.Equal("是", users.GetOnlineInfo(a)[0]["online"]);
            users.logout(a);
            // logout removes the token, so lookup by token finds nothing, and it marks the member
            // offline.
            Assert.Empty(users.GetDataViewBytoken(token));
            Assert.Equal("否", users.GetOnlineInfo(a)[0]["online"]);
        }

        [Fact]
        public void TreeWalksUpAndPagesTheDownline()
        {
            string top = Unique("t"), mid = top + "m", leaf1 = top + "x1", leaf2 = top + "x2", leaf3 = top + "y3";
            CDBUser users = new CDBUser();
            Reg("root" + top, top);
            Reg(top, mid);
            Reg(mid, leaf1, leaf2, leaf3);
            // The loop dates leaf1, leaf2 and leaf3 on 1, 2 and 3 January 2030, so leaf3 is
            // newest.
            for (int i = 1; i <= 3; i++) SetDate("date_time", new DateTime(2030, 1, i), top + (i < 3 ? "x" : "y") + i);

            // The chain runs from the top down to the member itself; "root" + top is not a member
            // and is not listed.
            Assert.Equal(new[] { top, mid, leaf1 }, Column(users.GetAllUserUpByUserId(leaf1)));
            Assert.True(users.IsUserUpChildren(leaf1, top));
            Assert.False(users.IsUserUpChildren(top, leaf1));
            // Walking up from leaf1 collects leaf1 and mid and stops before top.
            Assert.Equal(new[] { leaf1, mid }, users.GetUpUserByUserID(new List<string>(), top, leaf1));

            // Newest first, a page at a time; no filter lists the whole downline.
            Func<int, string, object[]> page = (p, like) => Column(users.GetDataViewByUser_up(p, 2, mid, like));
            Assert.Equal(new object[] { leaf3, leaf2 }, page(1, null));
            // An empty filter acts like null.
            Assert.Equal(new object[] { leaf1 }, page(2, ""));
            Assert.Equal(new object[] { leaf1 }, page(2, top + "%"));
            Assert.Equal(3, users.GetUserCount(mid, null));
            // The pattern top + "x%" matches only leaf1 and leaf2.
            Assert.Equal(2, users.GetUserCount(mid, top + "x%"));
            // The count comes back as a string, one more than the three members directly under
            // mid.
            Assert.Equal("4", users.GetUserCntByID(mid));
        }

        [Fact]
        public void MoneyCreditAndBetTotalsMoveByTheAmountGiven()
        {
            string a = Unique("m"), b = Unique("m");
            CDBUser users = new CDBUser();
            Reg("up" + a, a, b);
            users.addMoney(a, 12.5);
            // Money for an unknown member is ignored without an exception.
            users.addMoney(Unique("none"), 1);
            users.addCredit(a, 100);
            users.cutCredit(a, 30);
            users.AddBet_money(a, 7);
            users.AddBet_money(a, 3);
            users.updateBet_money(b, 4);
            users.UpdateTopUpMoney(b, 50);
            users.onChongzhi_Times(b);
            users.onChongzhi_Times(b);

            // Traced: credit is 100 minus 30 = 70 while the initial credit stays 100, and bet
            // money is 7 + 3 = 10 because AddBet_money adds.
            Assert.Equal(new object[] { 12.5m, 70m, 100m, 10m }, Cols(a, "user_money", "user_credit", "user_credit_init", "bet_money"));
            // updateBet_money sets 4 instead of adding, and two onChongzhi_Times calls count 2.
            Assert.Equal(new object[] { 4m, 50m, 2 }, Cols(b, "bet_money", "topup_money", "chongzhi_times"));
            Assert.NotEqual(DBNull.Value, Cols(b, "topup_time")[0]);
            // The order is not checked, so the money values are sorted before comparing.
            Assert.Equal(new object[] { 0m, 12.5m }, Column(users.moneyTuanduiLeft("up" + a).ToTable(), "user_money").OrderBy(m => m));
        }

        [Fact]
        public void FrozenWithdrawalsAndOrdersComeFromTheMoneyDatabase()
        {
            string id = Unique("w"), order = Unique("o");
            CDBMoney_withdraw withdraw = new CDBMoney_withdraw();
            withdraw.withdraw("否", Unique("o"), "1", id, 20, 0, "", "", "", "否", "", "", "", "");
            withdraw.withdraw("否", Unique("o"), "1", id, 30, 0, "", "", "", "是", "", "", "", "");
            withdraw.withdraw("否", Unique("o"), "2", id, 40, 0, "", "", "", "否", "", "", "", "");
            // Of the three withdrawals, only the 20 order, the one with "1" and "否", is listed as
            // frozen.
            Assert.Equal(new object[] { 20m }, Column(new CDBUser().dongjie_tixian(id).ToTable(), "order_money"));

            // The order goes into the money database through its own connection string and the
            // table named by CTableName.money_order().
            manageDB money = new manageDB { connString = CConnString.connString_money };
            money.comm.Parameters.AddWithValue("@o", order);
            money.comm.Parameters.AddWithValue("@u", id);
            money.excuteSQL("insert into " + CTableName.money_order() + "(order_id,order_type,user_id,order_money) values(@o,'3',@u,15.5)");
            // The first two values of the report row are the order type and the amount.
            Assert.Equal(new object[] { "3", 15.5m }, new CDBUser().reportMoneyOrder(id, order)[0].Row.ItemArray.Take(2));
            Assert.Empty(new CDBUser().reportMoneyOrder(Unique("none"), order));
            // The month table is left as it was found.
            new CDBMoney_order().DeleteByOrderId(order);
        }

        [Fact]
        public void DailyReportRowsAddUpPersonalAndTeamItems()
        {
            string a = Unique("d"), b = Unique("d"), day = "2031-05-02", from = "2031-05-01", to = "2031-05-03";
            CDBUser users = new CDBUser();
            Reg("up", a);
            Assert.False(users.CheckReportExist(a, "bet", 0, day));
            users.AddReport(a, "bet", 0, day);
            users.AddReport(b, "bet", 0, day);
            // A second row for a on another day is used by the withdrawal count.
            users.AddReport(a, "bet", 0, "2031-05-09");
            Assert.True(users.CheckReportExist(a, "bet", 0, day));
            users.UpdateReportPersonItem(a, "bet", 10, day);
            users.UpdateReportPersonItem(a, "chongzhi", 5, day);
            users.UpdateReportTuanduiItem(a, "bet_tuandui", 2.5, day);
            users.UpdateReportTuanduiItem(a, "tixian", 3, "2031-05-09");
            users.updataReportBetCount(a, day, 4);

            // Traced: the personal bet is 10 and the team figure is 10 + 2.5 = 12.5, so the team
            // column includes the member's own bet.
            Assert.Equal(new object[] { 10m, 12.5m }, users.betTotal(a, from, to, false)[0].Row.ItemArray);
            Assert.Equal(new object[] { 5m, 5m }, users.chongzhiAcount(a, from, to, false)[0].Row.ItemArray);
            // A range running to the end of May takes in both of a's rows.
            Assert.Equal(2, users.tixianAcount(a, from, "2031-05-31", false).Count);
            // a has one row between 1 and 3 May and b has one on the day, so the sum is 1 + 1 = 2.
            Assert.Equal(2, users.betAcount(a, from, to, false).Count + users.huishuiAcount(b, day, day, false).Count);
            Assert.Equal(4, Sql("select bet_count from report where user_id=@u and date_time=@d", "@u", a, "@d", DateTime.Parse(day)).Rows[0][0]);
            Assert.Equal("1", users.GetUserCountByID(a, DateTime.Parse(from), DateTime.Parse(to)));
            // An item name carrying SQL text is rejected with an exception.
            Assert.Throws<Exception>(() => users.UpdateReportTuanduiItem(a, "bet]=0;--", 1, day));
        }

        [Fact]
        public void VipRewardIsPaidOncePerUpdateTimeAndPaged()
        {
            string a = Unique("v"), b = Unique("v"), tier = Unique("t");
            CDBUser users = new CDBUser();
            Reg("up", a, b);
            users.setUserVipInfo(a, tier, 10, 5.5, "2024-01-01");
            // The same update time twice pays the reward only once, so money is 5.5 and integral
            // is 10.
            users.setUserVipInfo(a, tier, 10, 5.5, "2024-01-01");
            users.setUserVipInfo(b, tier, 20, 1, "2024-02-01");
            Assert.Equal(new object[] { 5.5m, 10 }, Cols(a, "user_money", "user_intergral"));

            Assert.Equal(2, users.loadVipUserCount("", tier));
            Assert.Equal(1, users.loadVipUserCount(a, tier));
            // Newest update first: b, updated in February, is page 1 of size 1, and a is page 2.
            // null and "" both mean no member filter.
            Assert.Equal(new object[] { b }, Column(users.loadVipUsers(null, tier, 1, 1)));
            Assert.Equal(new object[] { a }, Column(users.loadVipUsers("", tier, 2, 1)));
        }

        [Fact]
        public void PlatformMembersListSkipsVirtualOnes()
        {
            string a = Unique("a"), b = Unique("a"), guest = Unique("a");
            CDBUser users = new CDBUser();
            int before = users.loadAllUsersCount();
            Reg("up", a, b);
            users.AddGuestUser(guest, "", "TEST", "up", "", "pw", "pm", "1", "1");
            users.createPTUser(a, Unique("pt"), "x");
            users.createPTUser(guest, Unique("pt"), "x");
            Sql("update [user] set bbin_user_id=@u where user_id=@u", "@u", b);
            SetDate("date_time", new DateTime(2900, 1, 2), a);
            SetDate("date_time", new DateTime(2900, 1, 1), b);
            SetDate("date_time", new DateTime(2900, 1, 3), guest);

            // Two more members are counted: a with a PT account and b with a BBIN id. The virtual
            // guest is not counted, despite its PT account.
            Assert.Equal(before + 2, users.loadAllUsersCount());
            // Dates in the year 2900 put a, then b, ahead of older members.
            Assert.Equal(new object[] { a, b }, Column(users.loadAllUsers(1, 2)));
        }

        [Fact]
        public void VipTiersAreCachedByNameAndReloadedOnAMiss()
        {
            string n1 = Unique("v"), n2 = Unique("v");
            CDBVip_Info vip = new CDBVip_Info();
            vip.addVipConfig("c1", n1, "1", "0.1", "10", "1", "2", "3", "k", "4");
            string id = vip.getVipConfigCache(n1).vipId;
            vip.updateVipConfig(id, "c1b", n1, "1", "0.1", "20", "1", "2", "3", "k", "4");
            // A new instance still returns the old code after the update, so the cache is shared
            // and a hit does not refresh it.
            Assert.Equal("c1", new CDBVip_Info().getVipConfigCache(n1).vipCode);
            // getVipInfoByName reads the table and shows the new 20.00.
            Assert.Equal("20.00", vip.getVipInfoByName(n1).vipSendMoney);

            vip.addVipConfig("c2", n2, "2", "0.2", "30", "1", "2", "3", "k", "4");
            // The miss on n2 reloads the cache, which also picks up n1's new code.
            Assert.Equal("c2", vip.getVipConfigCache(n2).vipCode);
            Assert.Equal("c1b", vip.getVipConfigCache(n1).vipCode);
            Assert.Throws<KeyNotFoundException>(() => vip.getVipConfigCache(Unique("none")));
            // A tier just added is found while misses on other threads reload the cache.
            Race(400, i =>
            {
                string n = Unique("v");
                if (i % 2 == 0) new CDBVip_Info().addVipConfig("c", n, "1", "0.1", "10", "1", "2", "3", "k", "4");
                // An even i adds its tier first and must find it; an odd i must miss.
                Assert.Equal(i % 2 == 0, Record.Exception(() => new CDBVip_Info().getVipConfigCache(n)) == null);
            });
            vip.deleteVipConfig(id);
            Assert.Null(vip.getVipInfoById(id));
            // After the delete, both lookups by id and by name give null.
            Assert.Null(vip.loadVipConfigs(n1));
        }

        [Fact]
        public void ChangedMembersArePagedAndTheirQqMasked()
        {
            string a = Unique("q"), b = Unique("q");
            // A random minute in the year 2800 gives each run its own window ahead of real data.
            DateTime since = new DateTime(2800, 1, 1).AddMinutes(new Random().Next(100000));
            Reg("up", a, b);
            new CDBUser().UpdateUser_email(a, "", "1234567890");
            new CDBUser().UpdateUser_email(b, "", "12345");
            SetDate("update_time", since.AddSeconds(2), a);
            SetDate("update_time", since.AddSeconds(1), b);

            CUpdateUser changed = new CUpdateUser();
            // Newest change first: a, two seconds after since, is on page 1; b is on page 2; page
            // 3 is empty.
            Assert.Equal(new object[] { a }, Column(changed.getLastUser(1, 1, since)));
            Assert.Equal(new object[] { b }, Column(changed.getLastUser(2, 1, since)));
            Assert.Empty(Column(changed.getLastUser(3, 1, since)));
            changed.update_qq(a);
            changed.update_qq(b);
            changed.update_qq(Unique("none"));
            // Traced: "1234567890" keeps six digits plus four stars, and "12345" keeps five plus
            // five stars, both ten characters. update_qq becomes "1".
            Assert.Equal(new object[] { "123456****", "1" }, Cols(a, "user_qq", "update_qq"));
            Assert.Equal("12345*****", Cols(b, "user_qq")[0]);
        }
    }
}
