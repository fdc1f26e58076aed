/*
 * Reads the report table. getLastUser pages through rows updated after a given time using a TOP /
 * NOT IN skip. The three user-statistics methods share one filter: report rows whose date_time
 * lies between beginTime and endTime, belonging to the given user_up or to any user whose user_up
 * column names it. getUserReportCount counts the users with such rows, getUserReport returns one
 * page of per-user sums, and getUserReportSum returns grand totals over the same rows, so a paged
 * list, its page count and its totals line up.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using taltanor.system;

namespace ClsDatabase
{
    /// <summary>
    /// 报表
    /// </summary>
    public class CReport
    {
        public manageDB db = new manageDB();

        /// <summary>
        /// 读取分页的报表数据
        /// </summary>
        /// <param name="page">从第几页开始</param>
        /// <param name="page_size">每页几条记录</param>
        /// <param name="update_time">更新时间，此次更新只更新该时间段之后的记录</param>
        /// <returns></returns>
        public DataTable getLastUser(int page, int page_size, DateTime update_time)
        {
            // Page 3 with page_size 20 skips 40 rows and then takes the next 20 by id, while page
            // 1 skips none.
            int page_sum = (page - 1) * page_size;//总共跳过的记录数
            // The inner skip and the outer select both apply the same update_time filter and id
            // order; otherwise the skipped set and the returned set would be drawn from different
            // rows.
            string sql = "SELECT TOP " + page_size + " * FROM [report] WHERE id NOT IN (SELECT TOP " + page_sum + " id FROM [report] WHERE update_time>@update_time ORDER BY id) AND update_time>@update_time ORDER BY id " ;
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@update_time", SqlDbType.DateTime).Value = update_time;
            return db.getDataTable(sql);
        }

        /// <summary>
        /// 用户统计总记录数
        /// </summary>
        /// <param name="user_up"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public int getUserReportCount(string user_up, string beginTime, string endTime)
        {
            // Grouping by user_id before counting makes this a count of users, not of report rows,
            // which is the row count getUserReport pages over.
            string sql = @"SELECT COUNT(*) AS cnt FROM (SELECT a.user_id FROM [report] AS a
            WHERE a.date_time BETWEEN @beginTime AND @endTime AND
            [user_id] IN (SELECT [user_id] FROM [user] WHERE user_up=@user_up OR user_id=@user_up) GROUP BY a.user_id) AS c";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_up", SqlDbType.NVarChar).Value = user_up;
            // The times travel as strings and are converted by the server when compared with
            // date_time, and BETWEEN includes both ends.
            db.comm.Parameters.AddWithValue("@beginTime", beginTime);
            db.comm.Parameters.AddWithValue("@endTime", endTime);
            return db.getRecordQuantity(sql);
        }


        /// <summary>
        /// 用户统计
        /// </summary>
        /// <param name="user_up"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataTable getUserReport(int page, int pageSize, string user_up, string beginTime, string endTime)
        {
            // Page 2 with pageSize 10 gives start 10 and end 20, so rows 11 to 20 in user_id order
            // are returned.
            int start = (page - 1) * pageSize;
            int end = start + pageSize;
            // Sums are taken per user inside the numbered subquery, and the outer left join to
            // user adds user_type afterwards so the join can't change the grouping or the
            // numbering.
            string sql = @"SELECT *,b.user_type FROM (SELECT ROW_NUMBER() OVER (ORDER BY [user_id]) AS rowId,a.user_id,   
            SUM(bet) AS bet,
            SUM([bet_tuandui]) AS bet_tuandui,
            SUM(return_point) AS return_point,
            SUM(return_point_tuandui) AS return_point_tuandui,
            SUM(acount) AS acount,
            SUM(acount_tuandui) AS acount_tuandui,
            SUM(return_point_other) AS return_point_other,
            SUM(return_point_other_tuandui) AS return_point_other_tuandui,
            SUM(chongzhi) AS chongzhi,
            SUM(chongzhi_tuandui) AS chongzhi_tuandui,
            SUM(a.tixian) AS tixian,
            SUM(a.tixian_tuandui) AS tixian_tuandui FROM [report] AS a 
            WHERE a.date_time BETWEEN @beginTime AND @endTime
            AND [user_id] IN (SELECT [user_id] FROM [user] WHERE user_up=@user_up OR user_id=@user_up) GROUP BY a.user_id
            ) AS c LEFT JOIN [user] AS b ON c.user_id=b.user_id WHERE c.rowId BETWEEN " + (start + 1) + " AND " + end + "";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_up", user_up);
            db.comm.Parameters.AddWithValue("@beginTime", beginTime);
            db.comm.Parameters.AddWithValue("@endTime", endTime);
            return db.getDataTable(sql);
        }


        /// <summary>
        /// 用户统计
        /// </summary>
        /// <param name="user_up"></param>
        /// <param name="beginTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataTable getUserReportSum(string user_up, string beginTime, string endTime)
        {
            // With no GROUP BY this yields a single row of totals; if no report rows match, SQL
            // Server still returns one row whose sums are all NULL.
            string sql = @"SELECT SUM(bet) AS bet,
            SUM([bet_tuandui]) AS bet_tuandui,
            SUM(return_point) AS return_point,
            SUM(return_point_tuandui) AS return_point_tuandui,
            SUM(acount) AS acount,
            SUM(acount_tuandui) AS acount_tuandui,
            SUM(return_point_other) AS return_point_other,
            SUM(return_point_other_tuandui) AS return_point_other_tuandui,
            SUM(chongzhi) AS chongzhi,
            SUM(chongzhi_tuandui) AS chongzhi_tuandui,
            SUM(a.tixian) AS tixian,
            SUM(a.tixian_tuandui) AS tixian_tuandui FROM [report] AS a 
            WHERE a.date_time BETWEEN @beginTime AND @endTime
            AND [user_id] IN (SELECT [user_id] FROM [user] WHERE user_up=@user_up OR user_id=@user_up)";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_up", user_up);
            db.comm.Parameters.AddWithValue("@beginTime", beginTime);
            db.comm.Parameters.AddWithValue("@endTime", endTime);
            return db.getDataTable(sql);
        }
    }
}
