/*
 * Reads and updates the per-issue rows of chase orders in the lottery_chase table, and sums the
 * money still held by a user's pending rows. Each method clears and refills the parameters on the
 * instance's shared command before running its statement. The paged list and its count group rows
 * by task_id. Single rows are addressed by order_id, which is also the key the open and close
 * switches use.
 */
using System;
using System.Linq;
using System.Data;


namespace ClsDatabase
{
    public class CDBLotteryChase
    {
        public taltanor.system.manageDB db = new taltanor.system.manageDB();

        /// <summary>
        /// 获取需要冻结的资金
        /// </summary>
        /// <param name="user_id"></param>
        /// <returns></returns>
        public double mone_dongjie(string user_id)
        {
            // ISNULL turns the NULL that SUM gives over no rows into 0, so a user with no rows in
            // status '否' gets 0 rather than a database null.
            string sql = @"SELECT ISNULL(SUM([bet_money]),0) AS betMoney FROM [lottery_chase] WHERE [status]=N'否' AND [user_id]=@user_id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar);
            db.comm.Parameters["@user_id"].Value = user_id;

            object ret = db.GetScalar(sql);
            if (ret != null)
            {
                return Convert.ToDouble(ret);
            }

            return 0;
        }

        /// <summary>
        /// 加载追号信息
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public DataTable loadLotteryChase(string taskId, int pageSize, int pageIndex)
        {
            // Only the listed columns plus rowId come back, not every column of lottery_chase.
            string sql = @"SELECT * FROM (select row_number() over (order by date_time desc) as rowId , order_id, expect_number, lottery_type, status, bet_money, bet_record, bet_content, 
                           task_id from lottery_chase where task_id=@taskId ) as c where rowId between @start AND @end";


            db.comm.Parameters.Clear();

            // Same 1-based paging as elsewhere. pageIndex 1 and pageSize 20 give rowId 1 to 20,
            // newest date_time first.
            int start = (pageIndex - 1) * pageSize;
            int end = start + pageSize;

            db.comm.Parameters.Add("@start", SqlDbType.Int);
            db.comm.Parameters["@start"].Value = start + 1;
            db.comm.Parameters.Add("@end", SqlDbType.Int);
            db.comm.Parameters["@end"].Value = end;
            // Parameters are bound by name, so adding @taskId after @start and @end does not
            // change the result.
            db.comm.Parameters.AddWithValue("@taskId", taskId);

            return db.getDataTable(sql);
        }

        /// <summary>
        /// 追号信息count
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public int loadLotteryChaseCount(string taskId)
        {
            string sql = "select count(1) total from lottery_chase where task_id=@taskId";

            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@taskId", taskId);

            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                // count(1) always yields exactly one row, so the fallback 0 is reached only when
                // the table itself is null.
                return int.Parse(dt.Rows[0]["total"].ToString());
            }

            return 0;
        }

        /// <summary>
        /// 终止追号
        /// </summary>
        /// <param name="orderId"></param>
        public void closeChase(string orderId)
        {
            // The status guard makes this a one-way switch from '否' to '关'. A row already in '关'
            // or in any other status is left alone, so a repeated call changes nothing.
            string sql = "update lottery_chase set status='关' where order_id=@orderId and status='否' ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@orderId", SqlDbType.NVarChar);
            db.comm.Parameters["@orderId"].Value = orderId;

            db.excuteSQL(sql);
        }

        /// <summary>
        /// 开启追号
        /// </summary>
        /// <param name="orderId"></param>
        public void openChase(string orderId)
        {
            // This mirrors closeChase: only a row in '关' goes back to '否', and rows in any other
            // status stay as they are.
            string sql = "update lottery_chase set status='否' where order_id=@orderId and status='关' ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@orderId", SqlDbType.NVarChar);
            db.comm.Parameters["@orderId"].Value = orderId;

            db.excuteSQL(sql);
        }

        /// <summary>
        /// 获取单条追号信息
        /// </summary>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public DataRow getLotteryChase(string orderId)
        {
            string sql = "SELECT * FROM lottery_chase where order_id=@orderId ";

            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@orderId", SqlDbType.NVarChar);
            db.comm.Parameters["@orderId"].Value = orderId;

            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }

            return null;
        }
    }
}
