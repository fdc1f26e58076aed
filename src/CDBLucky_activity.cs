/*
 * Manages rows of lucky_activity: it inserts, updates and deletes by id, fetches one row, pages
 * through rows filtered by a name substring, counts the same filtered rows, and lists rows whose
 * is_show is '1'. All methods share the command on the private db field and clear its parameters
 * before binding new ones, so calls on one instance depend on running one at a time.
 * loadActivities and loadActivitiesCount apply the same name filter, so a caller can divide the
 * count by the page size to get the number of pages.
 */
using System.Linq;
using ClsDatabase;
using System.Data;
using config;

namespace ClsDatabase
{
    /// <summary>
    /// 彩金活动
    /// </summary>
    public class CDBLucky_activity
    {
        taltanor.system.manageDB db = new taltanor.system.manageDB();

        /// <summary>
        /// 添加
        /// </summary>
        /// <param name="name"></param>
        /// <param name="titleImageUrl"></param>
        /// <param name="contentImageUrl"></param>
        /// <param name="forwardUrl"></param>
        public void addActivity(string name, string titleImageUrl, string contentImageUrl, string forwardUrl,string isShow)
        {

            string sql = "insert into lucky_activity(name, title_image_url, content_image_url, forward_url, is_show) values(@name, @titleImageUrl, @contentImageUrl, @forwardUrl, @isShow)";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@name", name);
            db.comm.Parameters.AddWithValue("@titleImageUrl", titleImageUrl);
            db.comm.Parameters.AddWithValue("@contentImageUrl", contentImageUrl);
            db.comm.Parameters.AddWithValue("@forwardUrl", forwardUrl);
            db.comm.Parameters.AddWithValue("@isShow", isShow);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="id"></param>
        /// <param name="name"></param>
        /// <param name="titleImageUrl"></param>
        /// <param name="contentImageUrl"></param>
        /// <param name="forwardUrl"></param>
        public void updateActivity(string id, string name, string titleImageUrl, string contentImageUrl, string forwardUrl,string isShow)
        {

            // The id is bound as a string with AddWithValue. A row changes only when its id
            // matches, and nothing is touched when none does.
            string sql = "update lucky_activity set name=@name, title_image_url=@titleImageUrl, content_image_url=@contentImageUrl, forward_url=@forwardUrl, is_show=@isShow where id=@id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);
            db.comm.Parameters.AddWithValue("@name", name);
            db.comm.Parameters.AddWithValue("@titleImageUrl", titleImageUrl);
            db.comm.Parameters.AddWithValue("@contentImageUrl", contentImageUrl);
            db.comm.Parameters.AddWithValue("@forwardUrl", forwardUrl);
            db.comm.Parameters.AddWithValue("@isShow", isShow);
            db.excuteSQL(sql);
        }


        /// <summary>
        /// 删除
        /// </summary>
        /// <param name="id"></param>
        public void deleteActivity(string id)
        {
            string sql = "delete from lucky_activity where id=@id ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 根据Id获取单个
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataRow getActivity4Id(string id)
        {
            string sql = "select * from lucky_activity where id=@id ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);

            DataTable dt = db.getDataTable(sql);
            // Returns the first row of the result, or null when the table is null or empty, so
            // callers must check for null.
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }

            return null;
        }


        /// <summary>
        /// 加载所有彩金活动
        /// </summary>
        /// <returns></returns>
        public DataTable loadActivities(string name, int pageIndex, int pageSize)
        {
            // Pages are 1-based and numbered against row_number over id descending, so the newest
            // activities come first. For example, pageIndex 2 and pageSize 10 give rowId 11 to 20.
            int start = (pageIndex - 1) * pageSize;
            int end = start + pageSize;
            // row_number is computed after the name filter, so numbering runs without gaps over
            // matching rows only. A null name becomes an empty string, and '%' + '' + '%' then
            // matches every name.
            string sql = "select * from (select row_number() over (order by id desc) as rowId, * from lucky_activity where name like '%' + @name + '%' ) as c where rowId between @start and @end ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@name", name ?? "");
            // The lower bound is shifted by one because rowId starts at 1: with pageIndex 1 and
            // pageSize 10, start is 0 and the range is 1 to 10. A pageIndex of 0 gives a range
            // that ends at 0, so it returns no rows.
            db.comm.Parameters.AddWithValue("@start", start + 1);
            db.comm.Parameters.AddWithValue("@end", end);
            return db.getDataTable(sql);
        }

        /// <summary>
        /// 加载活动数量
        /// </summary>
        /// <returns></returns>
        public int loadActivitiesCount(string name)
        {
            string sql = " select count(1) total from lucky_activity where name like '%' + @name + '%'";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@name", name ?? "");
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                // The total column is read as text and then parsed. An empty result table yields
                // 0.
                return int.Parse(dt.Rows[0]["total"].ToString());
            }
            return 0;
        }


        /// <summary>
        /// 加载启用的活动
        /// </summary>
        /// <returns></returns>
        public DataTable loadAllActivity()
        {
            // Only rows with is_show equal to '1' are returned, with no ordering, so rows come in
            // whatever order the server produces.
            string sql = "select * from lucky_activity where is_show='1' ";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }
    }
}
