/*
 * Exercises manageDB against a live database: plain statements, every read shape, error handling,
 * the month table names, the server clock and the published news list. Each test writes rows
 * tagged with a Unique value and filters on that tag, so rows from other tests or runs do not
 * change the counts. Parameters added to a manageDB's comm stay bound across its later calls, and
 * the first test relies on that.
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
    /// <summary>
    /// manageDB, the month tables, the database clock and news.
    /// </summary>
    [Collection("db")]
    public class CoreDbTests
    {
        /// <summary>
        /// Inserts one news row of type 2 with fixed content. It uses a fresh manageDB so its three
        /// parameters do not mix with another command's.
        /// </summary>
        private static void AddNews(string title, string status, DateTime date)
        {
            manageDB db = new manageDB();
            db.comm.Parameters.AddWithValue("@title", title);
            db.comm.Parameters.AddWithValue("@status", status);
            db.comm.Parameters.AddWithValue("@date", date);
            db.excuteSQL("insert into [news](news_title,news_content,news_type,status,date_time) values(@title,'内容',2,@status,@date)");
        }

        [Fact]
        public void ManageDbRunsStatementsAndReadsEveryResultShape()
        {
            string title = Unique("m");
            AddNews(title + "1", "否", DateTime.Now);
            AddNews(title + "2", "否", DateTime.Now);

            manageDB db = new manageDB();
            db.comm.Parameters.AddWithValue("@title", title + "%");
            Assert.Equal(2, db.ExecuteNonQuery("update [news] set news_type=news_type+1 where news_title like @title"));
            Assert.Equal(2, db.getRecordQuantity("select count(*) from [news] where news_title like @title"));
            Assert.Equal(6m, db.getDecimalQuantity("select sum(news_type) from [news] where news_title like @title"));
            Assert.Equal(title + "1", db.GetScalar("select top 1 news_title from [news] where news_title like @title order by news_title"));
            Assert.Equal(2, db.getDataTable("select * from [news] where news_title like @title").Rows.Count);
            Assert.Equal(2, db.getDataSet("select id from [news] where news_title like @title").Tables[0].Rows.Count);
            DataView view = db.getDataView("select news_title, news_type from [news] where news_title like @title order by news_title desc");
            Assert.Equal(title + "2", view[0]["news_title"]);
            Assert.Equal(3, view[0]["news_type"]);
            using (var reader = db.getDataReader("select news_content from [news] where news_title like @title"))
            {
                Assert.True(reader.Read());
                Assert.Equal("内容", reader.GetString(0));
            }

            // Both statements run on one open connection. The second deletes only rows the first
            // has just set to type 1, which is all of them, so the count after closeDB is 0.
            db.ExecuteSqlNoCloseDB("update [news] set news_type=1 where news_title like @title");
            db.ExecuteSqlNoCloseDB("delete from [news] where news_title like @title and news_type=1");
            db.closeDB();
            Assert.Equal(0, db.getRecordQuantity("select count(*) from [news] where news_title like @title"));
        }

        [Fact]
        public void ManageDbTurnsServerErrorsIntoExceptions()
        {
            manageDB db = new manageDB();
            Exception missing = Assert.ThrowsAny<Exception>(() => db.getDataTable("select * from [no_such_table]"));
            Assert.Contains("no_such_table", missing.Message);
            Exception undeclared = Assert.ThrowsAny<Exception>(() => db.excuteSQL("update [news] set status=@status"));
            Assert.Contains("@status", undeclared.Message);
            // The connection is closed after a failure, so the same object goes on working.
            Assert.Equal(1, db.getRecordQuantity("select 1"));
        }

        [Fact]
        public void MonthTableNamesNameTablesThatExist()
        {
            // count(*) comes back boxed as int. The month's money_order table is read through the
            // money connection string, and the lottery bet table through the default one.
            Assert.IsType<int>(new manageDB { connString = CConnString.connString_money }.GetScalar("select count(*) from " + CTableName.money_order()));
            Assert.IsType<int>(new manageDB().GetScalar("select count(*) from " + CTableName.GetlotteryBetTableName()));
        }

        [Fact]
        public void DatabaseClockIsTheServersTime()
        {
            // The one-minute window only holds if the database server and the test machine keep
            // clocks within a minute of each other.
            DateTime now = CDBServer.GetServerCurrentTime();
            Assert.InRange(now, DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));

            CDBSystem_config config = new CDBSystem_config();
            config.UpdateSystem_Value("system", Unique("clock"), "1");
            // GetSYS_time returns the time as text, so it is parsed before the range check.
            Assert.InRange(DateTime.Parse(config.GetSYS_time()), DateTime.Now.AddMinutes(-1), DateTime.Now.AddMinutes(1));
        }

        [Fact]
        public void NewsListsOnlyPublishedRowsNewestFirstNumberedFromOne()
        {
            string title = Unique("n");
            // Dates five to seven years ahead put these rows ahead of others in the newest-first
            // list, which the expected sort numbers 1 and 2 depend on. The row with status 否 is
            // expected to be left out even though it is the newest.
            AddNews(title + "old", "是", DateTime.Now.AddYears(5));
            AddNews(title + "hidden", "否", DateTime.Now.AddYears(7));
            AddNews(title + "new", "是", DateTime.Now.AddYears(6));

            var mine = new CDBNews().GetAllNews().Where(n => n.news_title.StartsWith(title)).ToList();
            Assert.Equal(new[] { title + "new", title + "old" }, mine.Select(n => n.news_title).ToArray());
            Assert.Equal(new[] { 1, 2 }, mine.Select(n => n.sort).ToArray());
            Assert.Equal("是", mine[0].status);
            Assert.Equal(2, mine[0].news_type);
        }
    }
}
