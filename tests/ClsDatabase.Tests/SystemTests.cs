/*
 * Checks the manageDB paging helpers and the small data classes for settings, mail, logs,
 * messages, talk, notebook and tenants. Each test makes its own rows with keys from Unique. Some
 * tests write rows or shift dates directly through Db and then assert on what the library returns.
 * Db builds a manageDB whose command already carries the given parameters, so raw SQL can bind
 * values. Talks gives a new user three known talk rows for the paging tests.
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
    /// Paging, system settings, mail accounts, the system log, service
    /// addresses, messages, talk, notebook and tenants.
    /// </summary>
    [Collection("db")]
    public class SystemTests
    {
        /// <summary>
        /// nameValues alternates parameter name and value and must have even length; a null
        /// connString falls back to CConnString.connString.
        /// </summary>
        private static manageDB Db(string connString, params string[] nameValues)
        {
            manageDB db = new manageDB { connString = connString ?? CConnString.connString };
            for (int i = 0; i < nameValues.Length; i += 2)
            {
                db.comm.Parameters.AddWithValue(nameValues[i], nameValues[i + 1]);
            }
            return db;
        }

        private static string Talks(params string[] messages)
        {
            string user = Unique("p");
            foreach (string m in messages)
            {
                new CDBTalk().Add(user, "from", m);
            }
            return user;
        }

        [Fact]
        public void InlinePagingPagesSortsAndKeepsTheCallersParameters()
        {
            string user = Talks("a", "b", "c");
            string where = "user_id='" + user + "'";
            manageDB db = new manageDB();
            // Arguments after the fields are page size 2 and page 1; sorted descending, a, b, c
            // gives c then b.
            Assert.Equal(new[] { "c", "b" }, Col(db.GetListByPageByWhere3("talk", "message", 2, 1, where, "message", "desc"), "message"));
            // The same object pages again; with no sort the rows come by ID.
            Assert.Equal(new[] { "c" }, Col(db.GetListByPageByWhere3("talk", "message", 2, 2, where, "", ""), "message"));
            // An empty where pages the whole table.
            Assert.Single(db.GetListByPageByWhere3("talk", "id", 1, 1, "", "", "").Rows);

            // GetListByPageByWhere4 keeps parameters the caller added for its where, and pages again.
            manageDB withUser = Db(null, "@u", user);
            // Page size 1 over a, b, c ascending: page 2 is b, and page 3 on the same object is c,
            // so @u stays bound between calls.
            Assert.Equal(new[] { "b" }, Col(withUser.GetListByPageByWhere4("talk", "message", 1, 2, "user_id=@u", "message", "asc"), "message"));
            Assert.Equal(new[] { "c" }, Col(withUser.GetListByPageByWhere4("talk", "message", 1, 3, "user_id=@u", "message", "asc"), "message"));
            // A page size below 1 builds no statement.
            Assert.ThrowsAny<Exception>(() => new manageDB().GetListByPageByWhere3("talk", "id", 0, 1, where, "", ""));
        }

        [Fact]
        public void ProcedurePagingReturnsThePageAndTheTotal()
        {
            string user = Talks("a", "b", "c");
            string where = "user_id='" + user + "'";
            manageDB db = new manageDB();
            // Page 2 of size 2 over c, b, a leaves a. Tables[1] carries TotalRecord, the full
            // match count of 3.
            DataSet page = db.GetListByPageByWhere("talk", "message", 2, 2, where, "message", "desc");
            Assert.Equal(new[] { "a" }, Col(page.Tables[0], "message"));
            Assert.Equal(3, Convert.ToInt32(page.Tables[1].Rows[0]["TotalRecord"]));
            Assert.Equal(new[] { "c", "b" }, Col(db.GetListByPageByWhere("talk", "message", 2, 1, where, "message", "desc").Tables[0], "message"));

            db = new manageDB();
            // Sorting by id ascending gives insertion order a, b, c.
            Assert.Equal(new[] { "a", "b", "c" }, Col(db.GetListByPageByWhere2("talk", "message", 3, 1, where, "id", "asc").Tables[0], "message"));
            Assert.Equal(new[] { "c" }, Col(db.GetListByPageByWhere2("talk", "message", 2, 2, where, "id", "asc").Tables[0], "message"));
            // Unlike the inline paging, the procedure needs a where.
            Assert.ThrowsAny<Exception>(() => new manageDB().GetListByPageByWhere("talk", "id", 1, 1, "", "id", "asc"));
        }

        [Fact]
        public void SystemConfigUpsertsCachesAndLooksUpManyNames()
        {
            // Upper-cased so the stored form is known; lower-case variants test how lookups treat
            // case.
            string name = Unique("CFG").ToUpper();
            CDBSystem_config config = new CDBSystem_config();
            config.UpdateSystem_Value("t", name.ToLower(), "1");
            // Updates the row the lower-case call wrote, as the count of 1 below shows.
            config.UpdateSystem_Value("t", name, "2");
            config.UpdateSystem_Value("t", name + "B", "3");
            // Inserted with only type and name, so its value is left unset.
            Db(null, "@n", name + "N").excuteSQL("insert into [system_config](config_type,config_name) values('t',@n)");
            // Same type and name (stored upper-case) is updated, not added.
            Assert.Equal(1, Db(null, "@n", name).getRecordQuantity("select count(*) from [system_config] where config_name=@n"));
            // false reads from the database; the lower-case name still finds the upper-case row.
            Assert.Equal("2", config.GetInfo(name.ToLower(), false));

            // Reset empties the cache, so the next cached read loads 2 afresh.
            config.Reset();
            Assert.Equal("2", config.GetInfo(name.ToLower()));
            config.UpdateSystem_Value("t", name.ToLower(), "4");
            // The cache keeps the old value until the next load; the database has the new one.
            Assert.Equal("2", new CDBSystem_config().GetInfo(name));
            Assert.Equal("4", config.GetInfo(name, false));
            // An unknown name gives an empty string, not null.
            Assert.Equal("", config.GetInfo(Unique("none")));

            // Many names in one query through the xml parameter: only found names, NULL as "".
            Dictionary<string, string> found = config.GetInfo(false, name, name + "B", name + "N", "NO_SUCH_NAME");
            // These are 4 and 3 from the database, not the cached 2, because the first argument
            // false bypasses the cache.
            Assert.Equal(new[] { name + ":4", name + "B:3", name + "N:" }, found.Select(p => p.Key + ":" + p.Value).OrderBy(s => s).ToArray());
            // From the cache names are taken as given, so a lower-case name misses.
            Assert.Equal(new[] { name }, config.GetInfo(true, name, name.ToLower()).Keys.ToArray());
            // The cache still holds 2 after the update to 4.
            Assert.Equal("2", config.GetInfo(true, name)[name]);

            // Loads on several threads at once refill the cache one at a time.
            for (int i = 0; i < 300; i++)
            {
                // 300 extra names enlarge the table that each concurrent load reads.
                config.UpdateSystem_Value("t", Unique("CFG"), "1");
            }
            // 400 instances read through the cache on up to eight threads; the test passes if none
            // throws.
            Race(400, i => new CDBSystem_config().GetInfo());
        }

        [Fact]
        public void MailAccountsAreAddedFilteredChangedAndPickedWhenEnabled()
        {
            string type = Unique("e");
            CDBSystem_email mail = new CDBSystem_email();
            mail.insert(type, "smtp.a", "a@x", "p", "");
            mail.insert(type, "smtp.b", "b@x", "p", "0");
            mail.insert(type, "", "c@x", "p", "1");
            // c, with an empty host, is listed under neither filter; a, inserted with an empty
            // is_use, lists as enabled.
            Assert.Equal(new[] { "a@x", "b@x" }, Col(mail.loadSystemEmails(type, ""), "email_account").OrderBy(s => s).ToArray());
            Assert.Equal(new[] { "a@x" }, Col(mail.loadSystemEmails(type, "1"), "email_account"));

            // b is the only account with is_use "0".
            string id = Col(mail.loadSystemEmails(type, "0"), "email_id").Single();
            // Only enabled accounts are picked.
            Assert.All(Enumerable.Range(0, 20), i => Assert.Equal("1", mail.loadRandomSystemEmail()["is_use"]));
            // Enabling b raises the enabled count to 2.
            mail.update(id, type, "smtp.b2", "b@x", "p", "1");
            Assert.Equal("smtp.b2", mail.loadSystemEmail(id)["email_host"]);
            Assert.Equal(2, mail.loadSystemEmails(type, "1").Rows.Count);
            // GetRandom returns only host, account and password, in that order.
            Assert.Equal(new[] { "email_host", "email_account", "email_pwd" }, mail.GetRandom().Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToArray());

            mail.delete(id);
            // Deleted or empty ids give null rather than an empty row.
            Assert.Null(mail.loadSystemEmail(id));
            Assert.Null(mail.loadSystemEmail(""));
        }

        [Fact]
        public void SystemLogFindsOtherUsersOnTheSameAddressesWithinTwoDays()
        {
            // near and far share ip1 and ip2 with user; old shares ip1 but is moved back three
            // days.
            string user = Unique("u"), near = Unique("o"), far = Unique("o"), old = Unique("o");
            string ip1 = Unique("i"), ip2 = Unique("i"), type = Unique("t");
            CDBSystemLog.addlog(user, type, "login " + user, ip1);
            CDBSystemLog.addlog(user, type, "login", ip2);
            CDBSystemLog.addlog(Unique("o"), Unique("t"), "x", Unique("i"));
            CDBSystemLog.addlog(near, type, "x", ip1);
            CDBSystemLog.addlog(far, type, "x", ip2);
            CDBSystemLog.addlog(old, type, "x", ip1);
            // Log rows are in the connString_money database; three days back puts old outside the
            // two-day window.
            Db(CConnString.connString_money, "@u", old).excuteSQL("update [system_log] set add_time=dateadd(day,-3,getdate()) where user_id=@u");

            CDBSystemLog log = new CDBSystemLog();
            // ip2 was logged last and comes first.
            Assert.Equal(new[] { ip2, ip1 }, Col(log.GetTopByUser_id(user), "ip"));
            Assert.Equal(new[] { ip1, ip2 }.OrderBy(s => s), Col(log.GetUserIp(user), "ip").OrderBy(s => s));
            // With no list, user's own ip1 and ip2 apply. old is too old, and the unrelated row
            // shares no address.
            Assert.Equal(new[] { far, near }.OrderBy(s => s), Col(log.GetTopSameLogByUser_id(user), "user_id").OrderBy(s => s));
            // The given list: each address counts, and only those.
            Assert.Equal(new[] { far, near }.OrderBy(s => s), Col(log.GetTopSameLogByUser_id(user, ip1 + "," + ip2), "user_id").OrderBy(s => s));
            Assert.Equal(new[] { far }, Col(log.GetTopSameLogByUser_id(user, ip2), "user_id"));
            // No list: the addresses the user logged from.
            Assert.Equal(new[] { far, near }.OrderBy(s => s), Col(log.GetTopSameLogByUser_id(user, " "), "user_id").OrderBy(s => s));

            // Five rows of this type: user's two, plus near, far and old.
            Assert.Equal(5, log.GetTopBylog_type(type).Rows.Count);
            // The pattern ends with user, so it matches "login "+user and not the plain "login".
            Assert.Equal(new[] { ip1 }, Col(log.GetTopByContent("%" + user), "ip"));
            // old comes first although its add_time is three days back, so this order does not
            // follow add_time.
            Assert.Equal(new[] { old, far }, Col(log.GetTop(2), "user_id"));
            // A count of 0 returns no rows.
            Assert.Empty(log.GetTop(0).Rows);

            string id = Col(log.GetTopByUser_id(near), "id").Single();
            Assert.Contains(id, Col(log.GetAllip(), "id"));
            log.updatelogAddress(id, "city");
            // A row leaves GetAllip once updatelogAddress gives it an address.
            Assert.DoesNotContain(id, Col(log.GetAllip(), "id"));
        }

        [Fact]
        public void ServiceAddressesComeInTheOrderAdded()
        {
            string ip1 = Unique("s"), ip2 = Unique("s");
            foreach (string ip in new[] { ip1, ip2 })
            {
                Db(null, "@ip", ip).excuteSQL("insert into [servicesip](ip) values(@ip)");
            }
            // Filtering to this test's two addresses ignores other rows; the remaining order must
            // be insertion order.
            Assert.Equal(new[] { ip1, ip2 }, Col(new CDBServicesIP().GetAll(), "ip").Where(ip => ip == ip1 || ip == ip2).ToArray());
        }

        [Fact]
        public void MessagesAreListedNewestFirstReadAndDeletedOnlyByTheirOwner()
        {
            string user = Unique("m");
            CDBMessage messages = new CDBMessage();
            for (int i = 1; i <= 3; i++)
            {
                // message_type 1 to 3 is reused below to set each message's date.
                Assert.True(messages.AddMessage(new Message { user_id = user, message_type = i, message_title = "t" + i, message_content = "c" }));
            }
            // Dates become 2030-01-02, 2030-01-03 and 2030-01-04 by type, so t3 is newest.
            Db(null, "@u", user).excuteSQL("update [message] set date_time=dateadd(day,message_type,'2030-01-01') where user_id=@u");
            Assert.Equal(3, messages.getUserMessagesCount(user));
            Assert.Equal(3, messages.GetMessageCount(user));
            // Page size 2, page 1, newest first gives t3 and t2; page 2 gives t1.
            Assert.Equal(new[] { "t3", "t2" }, Col(messages.getUserMessages(user, 2, 1), "message_title"));
            Assert.Equal(new[] { "t1" }, Col(messages.getUserMessages(user, 2, 2), "message_title"));
            // Returns one row here, not all three.
            Assert.Single(messages.GetByUser_id(user));

            // Reading the newest with delete removes it, and the row is still readable.
            Assert.Equal("t3", messages.getUserNewMessage(user, true)["message_title"]);
            // Without delete, the newest is now t2, and it stays.
            DataRow newest = messages.getUserNewMessage(user, false);
            Assert.Equal("t2", newest["message_title"]);
            Assert.Equal(2, messages.GetMessageCount(user));
            Assert.Equal("t2", messages.getMessageById(newest["id"].ToString())["message_title"]);

            // Deleting by id with another owner leaves the message in place.
            messages.DeleteById((int)newest["id"], Unique("other"));
            // An empty id list deletes nothing.
            messages.DeleteByIds("", user);
            Assert.Equal(2, messages.getUserMessagesCount(user));
            string ids = string.Join(",", Col(messages.getUserMessages(user, 5, 1), "id"));
            // Ids of this user's messages with another owner delete nothing; with the owner, both
            // go.
            messages.DeleteByIds(ids, Unique("other"));
            Assert.Equal(2, messages.getUserMessagesCount(user));
            messages.DeleteByIds(ids, user);
            Assert.Equal(0, messages.getUserMessagesCount(user));
            // With no messages left, reading the newest gives null.
            Assert.Null(messages.getUserNewMessage(user, true));
            Assert.Null(messages.getMessageById("0"));
        }

        [Fact]
        public void TalkListsDownlinesAndKeepsMessagesUntilDeleted()
        {
            string up = Unique("up"), d1 = Unique("d"), d2 = Unique("d");
            // The third argument makes up the upline of d1 and d2, which forms up's talk list.
            new CDBUser().AddUser(d1, "1", up, "pw", "1", 0, "z");
            new CDBUser().AddUser(d2, "1", up, "pw", "1", 0, "z");
            CDBTalk talk = new CDBTalk();
            // Sorted because the list's order is not asserted.
            Assert.Equal(new[] { d1, d2 }.OrderBy(s => s), talk.GetTalkUserList(up).ToTable().Rows.Cast<DataRow>().Select(r => r[0].ToString()).OrderBy(s => s));
            Assert.Empty(talk.GetTalkFlag(d1));

            talk.Add(d1, up, "hi");
            talk.Add(d1, up, "again");
            DateTime when = Convert.ToDateTime(Db(null, "@u", d1).GetScalar("select top 1 date_time from [talk] where user_id=@u"));
            // date_time is set at insert, within a minute of the current clock.
            Assert.InRange(when, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
            talk.DeleteById((int)talk.GetTalkFlag(d1)[0]["id"]);
            // Each call deletes the first flagged row, so after two nothing is left.
            talk.DeleteById((int)talk.GetTalkFlag(d1)[0]["id"]);
            Assert.Empty(talk.GetTalkFlag(d1));
        }

        [Fact]
        public void NotebookFlagsOnlyAnsweredUnreadQuestions()
        {
            string user = Unique("n");
            CDBNotebook notebook = new CDBNotebook();
            notebook.Add(user, "q1");
            notebook.Add(user, "q2");
            // Unanswered questions raise no flag.
            Assert.Empty(notebook.GetNotebookFlag(user));

            Db(null, "@u", user).excuteSQL("update [notebook] set answer='a' where user_id=@u and question='q2'");
            // Only the answered, unread q2 is listed.
            DataView unread = notebook.GetByUser_id(user);
            Assert.Equal("q2", unread[0]["question"]);
            Assert.Single(notebook.GetNotebookFlag(user));
            // Once q2 is marked, both the flag and the list are empty.
            notebook.UpdateStatusById((int)unread[0]["id"]);
            Assert.Empty(notebook.GetNotebookFlag(user));
            Assert.Empty(notebook.GetByUser_id(user));
        }

        [Fact]
        public void TenantsAreFoundByIdDomainAndPasswordAndUpdated()
        {
            string code = Unique("pf"), domain = Unique("d") + ".example";
            CDBPlay_form tenants = new CDBPlay_form();
            tenants.add(code, "one", "conn1", "pass1", "pwd1");
            // A second tenant shares pwd1 but not the code, so a password lookup must also match
            // the code.
            tenants.add(Unique("pf"), "two", "conn2", "pass2", "pwd1");
            // Maps domain to the first tenant's code.
            Db(null, "@d", domain, "@c", code).excuteSQL("insert into [play_domain](domain,play_form_code) values(@d,@c)");
            // id is assigned by the database and read back by code.
            int id = Convert.ToInt32(Db(null, "@c", code).GetScalar("select id from [play_form] where play_form_code=@c"));

            Assert.Equal("conn1", tenants.GetSql_connString(id));
            Assert.Equal("pass1", tenants.Getpassword(id));
            Assert.Equal("conn1", tenants.GetByDomain(domain));
            Assert.Equal("conn1", tenants.GetSql_connString("pwd1", code));
            // A wrong password for the right code gives null.
            Assert.Null(tenants.GetSql_connString("pwd2", code));
            Assert.Null(tenants.GetByDomain(Unique("none")));
            // An id of 0 gives null.
            Assert.Null(tenants.Getpassword(0));

            // update returns "ok" and changes both the connection string and the password.
            Assert.Equal("ok", tenants.update(id.ToString(), "conn3", "pass3"));
            Assert.Equal("conn3", tenants.GetSql_connString(id));
            Assert.Equal("pass3", tenants.Getpassword(id));
        }
    }
}
