/*
 * Stores and reads system_about entries, each with a code, a title and content, through one
 * private manageDB. Every method clears and refills that manageDB's command parameters before
 * running its SQL. Entries can be fetched by id or by code, or listed by a title substring, with a
 * matching count for paging.
 */
using taltanor.system;
using System.Data;
using System.Data.SqlTypes;

namespace ClsDatabase
{
    public class CDBSystem_about
    {
        private manageDB db = new manageDB();

        public void addSystemAbout(string code, string title, string content)
        {
            string strSql = "insert into system_about(code, title, content) values(@code, @title, @content)";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@code", code);
            db.comm.Parameters.AddWithValue("@title", title);
            db.comm.Parameters.AddWithValue("@content", content);
            db.excuteSQL(strSql);
        }

        /// <summary>
        /// All three columns are overwritten, so a caller passes the current values of fields it
        /// means to keep.
        /// </summary>
        public void updateSystemAbout(string id, string code, string title, string content)
        {
            string strSql = "update system_about set code=@code, title=@title, content=@content where id=@id ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@code", code);
            db.comm.Parameters.AddWithValue("@title", title);
            db.comm.Parameters.AddWithValue("@content", content);
            db.comm.Parameters.AddWithValue("@id", id);
            db.excuteSQL(strSql);
        }

        public void deleteSystemAbout(string id)
        {
            string strSql = "delete from system_about where id=@id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);
            db.excuteSQL(strSql);
        }

        /// <summary>
        /// Returns the first row with that id, or null when none exists.
        /// </summary>
        public DataRow getSystemAbout(string id)
        {
            string strSql = "select * from system_about where id=@id ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);
            DataTable dt = db.getDataTable(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// If several entries share a code, only the first row returned comes back, and with no
        /// ORDER BY which one that is is not fixed.
        /// </summary>
        public DataRow getSystemAbout4Code(string code)
        {
            string strSql = "select * from system_about where code=@code ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@code", code);
            DataTable dt = db.getDataTable(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// Numbers matching entries newest id first; a null title becomes empty, so LIKE '%%'
        /// matches every entry whose title is not NULL.
        /// </summary>
        public DataTable loadSystemAbout(string title, int pageIndex, int pageSize)
        {
            // Page 1 with pageSize 10 gives rowId 1 to 10, page 2 rowId 11 to 20.
            int start = (pageIndex - 1) * pageSize;
            int end = start + pageSize;
            string strSql = "select * from (select row_number() over (order by id desc) as rowId, * from system_about where title like '%' + @title + '%' ) " +
                            " as c where rowId between @start and @end ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@title", title ?? "");
            // start counts the rows on earlier pages, so the page's first rowId is start + 1,
            // while end is already its last.
            db.comm.Parameters.AddWithValue("@start", start + 1);
            db.comm.Parameters.AddWithValue("@end", end);
            return db.getDataTable(strSql);
        }

        /// <summary>
        /// Uses the same LIKE filter as loadSystemAbout, so the count matches the rows it pages
        /// over. COUNT yields a row even with no matches, so 0 comes back from the fallback only
        /// when no table or row returns.
        /// </summary>
        public int loadSystemAboutCount(string title)
        {
            string strSql = " select count(1) total from system_about where title like '%' + @title + '%'";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@title", title ?? "");
            DataTable dt = db.getDataTable(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return int.Parse(dt.Rows[0]["total"].ToString());
            }
            return 0;
        }
    }
}
