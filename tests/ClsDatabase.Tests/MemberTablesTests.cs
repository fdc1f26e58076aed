/*
 * Checks the member-side lookup classes against the shared database, reusing the Sql and Column
 * helpers from MembersTests. Several tables are filled with raw SQL under unique names and then
 * read back through the library. Each assertion shows how one lookup formats, filters or falls
 * back on the stored rows. The two cache tests rely on the tier cache outliving the instance that
 * filled it.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ClsDatabase;
using Xunit;
using static ClsDatabase.Tests.TestData;
using static ClsDatabase.Tests.MembersTests;

namespace ClsDatabase.Tests
{
    /// <summary>
    /// Member tiers and rakeback, levels, settings, odds plates, registration
    /// records, back-office accounts and rights.
    /// </summary>
    [Collection("db")]
    public class MemberTablesTests
    {
        /// <summary>
        /// Every tier gets bet_zhuihao_qishu 3, which the first test reads back.
        /// </summary>
        private static void AddTier(string name, int min) =>
            Sql("insert into user_cen(cen_name,bet_money_min,bet_zhuihao_qishu) values(@n,@m,3)", "@n", name, "@m", min);

        /// <summary>
        /// A random id from 1000 upward keeps repeated runs from clashing on level_id; the decimal
        /// is passed as a double.
        /// </summary>
        private static int AddLevel(decimal value, double fenhong)
        {
            int id = new Random().Next(1000, int.MaxValue);
            Sql("insert into user_level(level_id,level_value,fenhong) values(@i,@v,@f)", "@i", id, "@v", (double)value, "@f", fenhong);
            return id;
        }

        [Fact]
        public void TiersAreReadByNameAndRakebackRatesUpdated()
        {
            string a = Unique("c"), b = Unique("c");
            AddTier(a, 10);
            AddTier(b, 20);
            CUser_Ceng cen = new CUser_Ceng();
            // A bet_money_min of 10 comes back as the string "10.00".
            Assert.Equal("10.00", cen.getUserCengCache(a).betMoneyMin);
            Assert.Equal("3", cen.loadUserCenEntryByName(b).betZhuihaoQishu);
            // An unknown name yields an entry whose fields are null, not a null entry.
            Assert.Null(cen.loadUserCenEntryByName(Unique("none")).cenName);
            Assert.Equal(new object[] { b }, Column(cen.getUserCeng(b), "cen_name"));

            string id = cen.loadRakebackMap()[a].id;
            cen.updateUserCen(id, "0.01", "0.02", "0.03", "0.04", "0.05", "0.06", "0.07", "0.0825");
            RakebackEntry entry = cen.loadRakebackEntryById(id);
            // Rates come back as four-decimal strings: 0.01 becomes "0.0100", 0.07 becomes
            // "0.0700" and 0.0825 is unchanged. These are the first, seventh and eighth arguments.
            Assert.Equal(new[] { "0.0100", "0.0700", "0.0825" }, new[] { entry.agZrsxRate, entry.ptDzyxRate, entry.betRakeback });
            // a, inserted first, is listed before b.
            Assert.Equal(new[] { a, b }, cen.loadRakebackEntrys().Select(e => e.cenName).Where(n => n == a || n == b));
        }

        [Fact]
        public void TierCacheIsReloadedOnlyOnAMiss()
        {
            string a = Unique("c"), b = Unique("c");
            AddTier(a, 10);
            CUser_Ceng cen = new CUser_Ceng();
            Assert.Equal("10.00", cen.getUserCengCache(a).betMoneyMin);
            Sql("update user_cen set bet_money_min=11 where cen_name=@n", "@n", a);
            // A new instance still sees 10.00 after the table changed, so the cache is shared
            // between instances and a hit does not refresh it.
            Assert.Equal("10.00", new CUser_Ceng().getUserCengCache(a).betMoneyMin);
            AddTier(b, 20);
            // b is a miss, which reloads the cache: b is found, and a now shows its new value of
            // 11.00.
            Assert.Equal("20.00", cen.getUserCengCache(b).betMoneyMin);
            Assert.Equal("11.00", cen.getUserCengCache(a).betMoneyMin);
            // A name still missing after the reload throws KeyNotFoundException.
            Assert.Throws<KeyNotFoundException>(() => cen.getUserCengCache(Unique("none")));
            // A tier just added is found while misses on other threads reload the cache.
            Race(400, i =>
            {
                string n = Unique("c");
                // An even i adds its tier before reading and must find it; an odd i reads a name
                // never added and must get an exception.
                if (i % 2 == 0) AddTier(n, 1);
                Assert.Equal(i % 2 == 0, Record.Exception(() => new CUser_Ceng().getUserCengCache(n)) == null);
            });
        }

        [Fact]
        public void LevelValuesAndFenhongAreFoundByLevelId()
        {
            // v falls between 0.0000001 and 0.0099999.
            decimal v = new Random().Next(1, 99999) / 10000000m;
            int l1 = AddLevel(v, 0.25), l2 = AddLevel(v + 0.5m, 0.5);
            CDBUser_level levels = new CDBUser_level();
            // One instance answers more than once.
            Assert.Equal((double)v, levels.getLevelValue(l1));
            Assert.Equal((double)v + 0.5, levels.getLevelValue(l2));
            // An unknown level id gives 0.
            Assert.Equal(0, levels.getLevelValue(-1));
            Assert.Equal(l2, levels.getUser_levelByLevelValue((double)(v + 0.5m)));
            Assert.Equal(0.5, new CDBUser().fenhongPercen(l2));
            Assert.Equal((double)v, new CDBUser().GetLevelByLevelId(l1));
        }

        [Fact]
        public void LevelLookUpsFallBackWhenNothingMatches()
        {
            decimal v = 0.75m + new Random().Next(1, 99999) / 10000000m;
            int l = AddLevel(v, 0);
            CDBUser_level levels = new CDBUser_level();
            // The value is scaled by 100, so 0.75 becomes 75.
            Assert.Equal((double)v * 100, levels.getLevelValueBylevel_id(l));
            Assert.Equal(l, levels.getLevelByReturnPoint(v));
            // When no level has that return point, the result is 7; the lookup by value falls back
            // to 1.
            Assert.Equal(7, levels.getLevelByReturnPoint(-1m));
            Assert.Equal(1, levels.getUser_levelByLevelValue(-1));
            Assert.Equal(0, levels.getLevelValueBylevel_id(-1) + new CDBUser().fenhongPercen(-1) + new CDBUser().GetLevelByLevelId(-1));
        }

        [Fact]
        public void SettingsAreKeyedByUserCategoryAndName()
        {
            string user = Unique("s");
            CDBUser_settings settings = new CDBUser_settings();
            settings.Add(user, "ui", "theme", "dark");
            settings.Add(user, "ui", "lang", "zh");
            settings.Update(user, "ui", "theme", "light");
            // An update for an attribute that does not exist adds no row, as the count below
            // shows.
            settings.Update(user, "ui", "none", "x");
            Assert.Equal("light", settings.GetByUser_id(user, "ui", "theme")[0]["attribute_value"]);
            Assert.Equal("zh", settings.GetByUser_id(user, "ui", "lang")[0]["attribute_value"]);
            Assert.Equal(0, settings.GetByUser_id(user, "ui", "none").Count + settings.GetByUser_id(user, "other", "theme").Count);
        }

        [Fact]
        public void OddsPlatesAreListedAndFound()
        {
            string a = Unique("").Substring(0, 10), b = Unique("").Substring(0, 10);
            Sql("insert into user_lottery_pan(lottery_pan) values(@a),(@b)", "@a", a, "@b", b);
            CDBUser_lottery_pan pans = new CDBUser_lottery_pan();
            // Assert.Subset checks that both new plates are among all the listed plates.
            Assert.Subset(new HashSet<object>(Column(pans.GetAll().ToTable(), "lottery_pan")), new HashSet<object> { a, b });
            Assert.Equal(b, pans.GetBylottery_pan(b)[0]["lottery_pan"]);
            Assert.Empty(pans.GetBylottery_pan(""));
        }

        [Fact]
        public void RegistrationRecordsAreStoredPerMember()
        {
            string a = Unique("g"), b = Unique("g");
            CDBRegister_record records = new CDBRegister_record();
            records.addRegisterRecord("Ann", "1", "addr", "qq", "a@y", a, "web");
            records.addRegisterRecord("Bob", "2", "addr", "qq", "b@y", b, "app");
            // The update is keyed by user id and overwrites name, phone and source.
            records.updateRegisterRecord("Bea", "3", "", "", "", b, "wap");
            Assert.Equal("Ann", records.loadRegisterRecord4UserId(a)["name"]);
            DataRow row = records.loadRegisterRecord4UserId(b);
            Assert.Equal(new object[] { "Bea", "3", "wap" }, new[] { "name", "phone", "source" }.Select(c => row[c]));
            // An empty user id gives null.
            Assert.Null(records.loadRegisterRecord4UserId(""));
        }

        [Fact]
        public void AdminAccountsAreAddedUpdatedAndDeleted()
        {
            string a = Unique("a"), b = Unique("a");
            CDBAdmin admins = new CDBAdmin();
            admins.Add(a, "pa", "1,2", "否", "", "c1");
            admins.Add(b, "pb", "3", "否", "", "c2");
            string id = admins.GetByUser_id(a).Rows[0]["id"].ToString();
            // After the first two columns, the row holds the five values in the order Add took
            // them after the user id.
            Func<object[]> row = () => admins.GetById(id).Rows[0].ItemArray.Skip(2).ToArray();
            // An empty password leaves the stored one as it is.
            admins.Update(id, a, "", "1,2,3", "是", "c3");
            Assert.Equal(new object[] { "pa", "1,2,3", "是", "", "c3" }, row());
            admins.Update(id, a, "new", "1", "否", "c3");
            // Updategoogletoken writes the fourth of those values, which was empty until now.
            admins.Updategoogletoken(id, "g");
            Assert.Equal(new object[] { "new", "1", "否", "g", "c3" }, row());
            Assert.Equal(new object[] { "3" }, Column(admins.GetlimitByUser_id(b), "limit"));
            admins.Delete(id);
            // Both the deleted id and an empty user id give no rows.
            Assert.Equal(0, admins.GetById(id).Rows.Count + admins.GetByUser_id("").Rows.Count);
        }

        [Fact]
        public void TheAdminAccountIsNeverDeleted()
        {
            Sql("insert into [admin](user_id) values('admin')");
            CDBAdmin admins = new CDBAdmin();
            string id = admins.GetByUser_id("admin").Rows[0]["id"].ToString();
            // Deleting the "admin" row leaves it in place.
            admins.Delete(id);
            Assert.Equal(new object[] { "admin" }, Column(admins.GetById(id)));
        }

        [Fact]
        public void RightNamesAreFoundByCode()
        {
            string a = Unique("r"), b = Unique("r");
            Sql("insert into system_right(right_code,right_name) values(@a,'甲'),(@b,'乙')", "@a", a, "@b", b);
            CDBSystem_right rights = new CDBSystem_right();
            Assert.Equal(new object[] { "甲", "乙" }, rights.GetAll().Rows.Cast<DataRow>().Where(r => r["right_code"].Equals(a) || r["right_code"].Equals(b)).Select(r => r["right_name"]));
            // The right name is the first column of the result.
            Assert.Equal("乙", rights.GetRight_nameByRight_code(b).Rows[0][0]);
            Assert.Equal(0, rights.GetRight_nameByRight_code(Unique("none")).Rows.Count);
        }
    }
}
