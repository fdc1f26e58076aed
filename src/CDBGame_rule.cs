/*
 * Stores and reads lottery game rules in the game_rule table, with one SQL statement per method.
 * All of them go through a single manageDB instance owned by each object. Every method first
 * clears the parameter collection on db.comm, binds its own named values and then runs the
 * statement, so calls on one instance must not overlap. Single lookups return the first matching
 * row or null. The paged list and its count share the same name filter, so a caller can pair them
 * to build page links.
 */
using System.Linq;
using System.Data;

namespace ClsDatabase
{
    public class CDBGame_rule
    {
        /// <summary>
        /// One helper per instance; every method below reuses its command object and parameter
        /// collection.
        /// </summary>
        private taltanor.system.manageDB db = new taltanor.system.manageDB();
        /// <summary>
        /// 新增游戏规则
        /// </summary>
        /// <param name="lottery_code"></param>
        /// <param name="lottery_name"></param>
        /// <param name="content"></param>
        public void addGameRule(string lottery_code, string lottery_name, string content)
        {
            string sql = "insert into game_rule(lottery_code, lottery_name, content) values(@lottery_code, @lottery_name, @content)";

            // Clearing first removes any parameters the previous call left on the shared command,
            // so only the three named here are attached.
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@lottery_code", lottery_code);
            db.comm.Parameters.AddWithValue("@lottery_name", lottery_name);
            db.comm.Parameters.AddWithValue("@content", content);

            db.excuteSQL(sql);
        }

        /// <summary>
        /// 更新游戏规则
        /// </summary>
        /// <param name="id"></param>
        /// <param name="lottery_code"></param>
        /// <param name="lottery_name"></param>
        /// <param name="content"></param>
        public void updateGameRule(string id, string lottery_code, string lottery_name, string content)
        {
            // An id with no matching row makes the update change nothing, and the method returns
            // void either way.
            string sql = "update game_rule set lottery_code=@lottery_code, lottery_name=@lottery_name, content=@content where id=@id ";

            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@lottery_code", lottery_code);
            db.comm.Parameters.AddWithValue("@lottery_name", lottery_name);
            db.comm.Parameters.AddWithValue("@content", content);
            db.comm.Parameters.AddWithValue("@id", id);

            db.excuteSQL(sql);
        }

        /// <summary>
        /// 删除游戏规则
        /// </summary>
        /// <param name="id"></param>
        public void deleteGameRule(string id)
        {
            string sql = "delete from game_rule where id=@id";
            db.comm.Parameters.Clear();
            // The parameter is typed Int, so the id string has to hold a whole number for the
            // statement to run.
            db.comm.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;

            db.excuteSQL(sql);
        }

        /// <summary>
        /// 根据ID获取游戏规则
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataRow getGameRule(string id)
        {
            string sql = "select * from game_rule where id=@id ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;

            DataTable dt = db.getDataTable(sql);
            // A null table and an empty one both come back as null, so callers only need to test
            // for null.
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }

            return null;
        }

        /// <summary>
        /// 根据彩种编码获得游戏规则
        /// </summary>
        /// <param name="lottery_code">彩种编码</param>
        /// <returns></returns>
        public DataRow getGameRule4Code(string lottery_code)
        {
            // The query does not require lottery_code to be unique; when several rows share a
            // code, whichever row the database returns first is used.
            string sql = "select * from game_rule where lottery_code=@lottery_code ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@lottery_code", lottery_code);

            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }

            return null;
        }

        /// <summary>
        /// 加载游戏规则
        /// </summary>
        /// <param name="lottery_name"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataTable loadGameRule(string lottery_name, int pageIndex, int pageSize)
        {
            // pageIndex is 1-based. For pageIndex 2 and pageSize 10, rowId 11 through 20 come back.
            int start = (pageIndex - 1) * pageSize;
            int end = start + pageSize;

            string sql = @"select * from (select row_number() over (order by id) as rowId,* from game_rule where lottery_name like '%' + @lottery_name + '%') as c where rowId between @start and @end ";
            db.comm.Parameters.Clear();
            // A null name becomes the empty string, which gives the pattern '%%' and matches every
            // row with a non-null lottery_name.
            db.comm.Parameters.AddWithValue("@lottery_name", lottery_name ?? "");
            db.comm.Parameters.Add("@start", System.Data.SqlDbType.Int).Value = start + 1;
            db.comm.Parameters.Add("@end", System.Data.SqlDbType.Int).Value = end;

            return db.getDataTable(sql);
        }

        /// <summary>
        /// 加载游戏规则count
        /// </summary>
        /// <param name="lottery_name"></param>
        /// <returns></returns>
        public int loadGameRuleCount(string lottery_name)
        {
            // Uses the same like filter as loadGameRule, so the total matches the rows that paging
            // walks through.
            string sql = " select count(1) total from game_rule where lottery_name like '%' + @lottery_name + '%'";

            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@lottery_name", lottery_name ?? "");
            return db.getRecordQuantity(sql);
        }
    }
}
