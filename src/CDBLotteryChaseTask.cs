/*
 * Manages chase tasks in lottery_chase_task; each task owns a series of per-issue rows in
 * lottery_chase keyed by the same task_id. A task is created with task_status '否' and zero bet and
 * cancel money. Later calls flip task_status between '否' and '是', flip is_continue between '0' and
 * '1', overwrite the cancel money or close the task's pending lottery_chase rows. The user list
 * and the admin list each have a count method that builds the same optional filters, so the total
 * and the page agree. Every method clears and refills the parameters of the instance's shared
 * command, so one instance serves one call at a time.
 */
using System;
using System.Linq;
using System.Data;

namespace ClsDatabase
{
    public class CDBLotteryChaseTask
    {
        /// <summary>
        /// The field is public, so outside code can reach the command and its parameters; anything
        /// set there is wiped by the next method's Clear.
        /// </summary>
        public taltanor.system.manageDB db = new taltanor.system.manageDB();

        /// <summary>
        /// 新增追号任务
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="userId"></param>
        /// <param name="lotteryNum"></param>
        /// <param name="lotteryTotal"></param>
        /// <param name="lotteryType"></param>
        /// <param name="startNumber"></param>
        /// <param name="endNumber"></param>
        /// <param name="lotteryPlay"></param>
        /// <param name="lotteryContent"></param>
        /// <param name="isContinue"></param>
        /// <param name="isXuxian"></param>
        public void addLotteryChaseTask(string taskId, string userId, int lotteryNum, decimal lotteryTotal, int lotteryType,
            string startNumber, string endNumber, int lotteryPlay, string lotteryContent, string isContinue, string isXuxian)
        {
            // task_status starts at '否' and both lottery_bet_money and lottery_cancel_money start
            // at 0; every other column comes straight from the arguments.
            string sql = @"insert into lottery_chase_task(task_id, task_status, task_time, lottery_num, lottery_type, lottery_start_number, 
                            lottery_end_number, lottery_play, lottery_content, lottery_total, lottery_bet_money, lottery_cancel_money, is_continue, user_id, is_xuxian) values
                            (@taskId, '否', @taskTime, @lotteryNum, @lotteryType, @startNumber, @endNumber, @lotteryPlay, @lotteryContent, @lotteryTotal, 
                             0, 0, @isContinue, @userId, @isXuxian)";

            // The creation time is sent as text in the current culture's default date pattern, not
            // as a DateTime value.
            string taskTime = DateTime.Now.ToString();
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@taskId", taskId);
            db.comm.Parameters.AddWithValue("@taskTime", taskTime);
            db.comm.Parameters.AddWithValue("@lotteryNum", lotteryNum);
            db.comm.Parameters.AddWithValue("@lotteryType", lotteryType);
            db.comm.Parameters.AddWithValue("@startNumber", startNumber);
            db.comm.Parameters.AddWithValue("@endNumber", endNumber);
            db.comm.Parameters.AddWithValue("@lotteryPlay", lotteryPlay);
            db.comm.Parameters.AddWithValue("@lotteryContent", lotteryContent);
            db.comm.Parameters.AddWithValue("@lotteryTotal", lotteryTotal);
            db.comm.Parameters.AddWithValue("@isContinue", isContinue);
            db.comm.Parameters.AddWithValue("@userId", userId);
            db.comm.Parameters.AddWithValue("@isXuxian", isXuxian);

            db.excuteSQL(sql);
        }

        /// <summary>
        /// 关闭任务继续
        /// </summary>
        /// <param name="taskId"></param>
        public void closeTaskContinue(string taskId)
        {
            // The is_continue guard means only a task set to '1' is changed; calling again, or
            // passing an unknown taskId, updates no rows.
            string sql = "update lottery_chase_task set is_continue='0' where task_id=@taskId and is_continue = '1' ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@taskId", taskId);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 开启任务继续
        /// </summary>
        /// <param name="taskId"></param>
        public void openTaskContinue(string taskId)
        {
            // This is the reverse of closeTaskContinue, moving only a task in '0' to '1'.
            string sql = "update lottery_chase_task set is_continue='1' where task_id=@taskId and is_continue = '0' ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@taskId", taskId);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 添加终止奖金
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="cancelMoney"></param>
        public void updateCancelMoney(string taskId, double cancelMoney)
        {
            // The stored amount is replaced rather than added to, so after two calls only the
            // second cancelMoney remains.
            string sql = "update lottery_chase_task set lottery_cancel_money=@cancelMoney where task_id=@taskId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@taskId", taskId);
            db.comm.Parameters.AddWithValue("@cancelMoney", cancelMoney);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 加载彩票追号任务
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="lotteryType"></param>
        /// <param name="status"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public DataTable loadLotteryChaseTask(string userId, string lotteryType, string status, int pageSize, int pageIndex)
        {
            // The inner query numbers the filtered rows with the newest task_time first. The
            // filters appended below go inside it, before the closing parenthesis, so rowId counts
            // only matching tasks.
            string sql = @"select * from (select row_number() over (order by task_time desc) as rowId , * from lottery_chase_task where user_id=@userId ";
            db.comm.Parameters.Clear();

            // An empty or null filter drops both the condition and its parameter, so the SQL never
            // names a parameter that is not bound.
            if (!string.IsNullOrEmpty(lotteryType))
            {
                sql += " and lottery_type=@lotteryType ";
                db.comm.Parameters.AddWithValue("@lotteryType", lotteryType);
            }

            if (!string.IsNullOrEmpty(status))
            {
                sql += " and task_status=@taskStatus ";
                db.comm.Parameters.AddWithValue("@taskStatus", status);
            }

            // This closes the inner select, so every optional filter must be appended before this
            // line.
            sql += ") as c where rowId between @start and @end";

            // 1-based page. pageIndex 3 and pageSize 10 give rowId 21 to 30, newest task_time
            // first.
            int start = (pageIndex - 1) * pageSize;
            int end = start + pageSize;
            db.comm.Parameters.Add("@start", SqlDbType.Int);
            db.comm.Parameters["@start"].Value = start + 1;
            db.comm.Parameters.Add("@end", SqlDbType.Int);
            db.comm.Parameters["@end"].Value = end;
            // The user_id condition is always in the SQL here, unlike the admin variant, so userId
            // is always bound. Binding it last is fine because parameters are matched by name.
            db.comm.Parameters.AddWithValue("@userId", userId);

            return db.getDataTable(sql);
        }

        /// <summary>
        /// 查询彩票追号任务Count
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="lotteryType"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public int loadLotteryChaseTaskCount(string userId, string lotteryType, string status)
        {
            // Applies the same user, type and status filters as loadLotteryChaseTask, so the total
            // lines up with its pages.
            string sql = @"select count(1) total from lottery_chase_task where user_id=@userId ";

            db.comm.Parameters.Clear();
            if (!string.IsNullOrEmpty(lotteryType))
            {
                sql += " and lottery_type=@lotteryType ";
                db.comm.Parameters.AddWithValue("@lotteryType", lotteryType);
            }

            if (!string.IsNullOrEmpty(status))
            {
                sql += " and task_status=@taskStatus ";
                db.comm.Parameters.AddWithValue("@taskStatus", status);
            }

            db.comm.Parameters.AddWithValue("@userId", userId);

            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                // count(1) returns one row even when nothing matches, so an unmatched filter
                // parses to 0.
                return int.Parse(dt.Rows[0]["total"].ToString());
            }

            return 0;
        }

        /// <summary>
        /// 加载追号任务
        /// </summary>
        /// <param name="lotteryType"></param>
        /// <param name="status"></param>
        /// <param name="isXuxian"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public DataTable loadLotteryChaseTask4Admin(string userId, string lotteryType, string status, string isXuxian, int pageSize, int pageIndex)
        {
            // where 1=1 lets every optional filter be appended with a leading and; with no filters
            // set, tasks of all users are listed.
            string sql = @"select * from (select row_number() over (order by task_time desc) as rowId , * from lottery_chase_task where 1=1 ";
            db.comm.Parameters.Clear();

            if (!string.IsNullOrEmpty(userId))
            {
                sql += " and user_id=@userId ";
                db.comm.Parameters.AddWithValue("@userId", userId);
            }

            if (!string.IsNullOrEmpty(isXuxian))
            {
                // is_xuxian holds whatever text addLotteryChaseTask stored from its isXuxian
                // argument, so the filter has to match that text exactly.
                sql += " and is_xuxian=@isXuxian ";
                db.comm.Parameters.AddWithValue("@isXuxian", isXuxian);
            }

            if (!string.IsNullOrEmpty(lotteryType))
            {
                sql += " and lottery_type=@lotteryType ";
                db.comm.Parameters.AddWithValue("@lotteryType", lotteryType);
            }

            if (!string.IsNullOrEmpty(status))
            {
                sql += " and task_status=@taskStatus ";
                db.comm.Parameters.AddWithValue("@taskStatus", status);
            }

            sql += ") as c where rowId between @start and @end";

            // This uses the same 1-based window: pageIndex 1 and pageSize 15 bind @start 1 and
            // @end 15.
            int start = (pageIndex - 1) * pageSize;
            int end = start + pageSize;
            db.comm.Parameters.Add("@start", SqlDbType.Int);
            db.comm.Parameters["@start"].Value = start + 1;
            db.comm.Parameters.Add("@end", SqlDbType.Int);
            db.comm.Parameters["@end"].Value = end;

            return db.getDataTable(sql);

        }

        /// <summary>
        /// 加载追号任务Count
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="lotteryType"></param>
        /// <param name="status"></param>
        /// <returns></returns>
        public int loadLotteryChaseTaskCount4Admin(string userId, string lotteryType, string status, string isXuxian)
        {
            // Builds the same four optional filters as loadLotteryChaseTask4Admin, in the same
            // way, so the count matches what its pages cover; with all filters empty it counts
            // every task.
            string sql = @"select count(1) total from lottery_chase_task where 1=1 ";

            db.comm.Parameters.Clear();

            if (!string.IsNullOrEmpty(userId))
            {
                sql += " and user_id=@userId ";
                db.comm.Parameters.AddWithValue("@userId", userId);
            }

            if (!string.IsNullOrEmpty(isXuxian))
            {
                sql += " and is_xuxian=@isXuxian ";
                db.comm.Parameters.AddWithValue("@isXuxian", isXuxian);
            }

            if (!string.IsNullOrEmpty(lotteryType))
            {
                sql += " and lottery_type=@lotteryType ";
                db.comm.Parameters.AddWithValue("@lotteryType", lotteryType);
            }

            if (!string.IsNullOrEmpty(status))
            {
                sql += " and task_status=@taskStatus ";
                db.comm.Parameters.AddWithValue("@taskStatus", status);
            }

            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return int.Parse(dt.Rows[0]["total"].ToString());
            }

            return 0;

        }

        /// <summary>
        /// 获取单条追号任务
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public DataRow getLotteryChaseTask(string taskId)
        {
            string sql = "select * from lottery_chase_task where task_id=@taskId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@taskId", taskId);

            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }

            return null;
        }

        /// <summary>
        /// 终止追号任务
        /// </summary>
        /// <param name="taskId"></param>
        public void setLotteryChaseTaskOver(string taskId)
        {
            // Only an open task in '否' is marked '是'. The task's lottery_chase rows are not
            // touched here; setLotteryChaseClose switches those.
            string sql = "update lottery_chase_task set task_status='是' where task_id=@taskId and task_status='否' ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@taskId", taskId);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 开启追号任务
        /// </summary>
        /// <param name="taskId"></param>
        public void setLotteryChaseTaskOpen(string taskId)
        {
            // Reverses setLotteryChaseTaskOver by moving a task in '是' back to '否'.
            string sql = "update lottery_chase_task set task_status='否' where task_id=@taskId and task_status='是' ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@taskId", taskId);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 检查单个追号任务完成
        /// </summary>
        /// <param name="taskId"></param>
        /// <param name="expectNumber"></param>
        public void setLotteryChaseTaskOver(string taskId, string expectNumber)
        {
            // Marks the task finished only when expectNumber equals its stored lottery_end_number.
            // For any other issue the update matches nothing, so it can be called after every
            // issue and takes effect only for that one.
            string sql = "update lottery_chase_task set task_status='是' where task_id=@taskId and task_status='否' and lottery_end_number=@expectNumber ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@taskId", taskId);
            db.comm.Parameters.AddWithValue("@expectNumber", expectNumber);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 抗单标识
        /// </summary>
        /// <param name="taskId"></param>
        public void setLotteryChaseClose(string taskId)
        {
            // This works on lottery_chase, not the task table: every row of the task still in '否'
            // switches to '关', the same change closeChase makes for a single order_id.
            string sql = "update lottery_chase set status='关' where task_id=@taskId and status='否' ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@taskId", taskId);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 获取当前追号任务进度
        /// </summary>
        /// <param name="taskId"></param>
        /// <returns></returns>
        public int getLotteryChaseNowCount(string taskId)
        {
            // Counts the task's lottery_chase rows still in '否', the status that mone_dongjie sums
            // and that closeChase and setLotteryChaseClose turn off.
            string sql = "select count(1) total from lottery_chase where task_id=@taskId and status='否' ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@taskId", taskId);

            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                string total = dt.Rows[0]["total"].ToString();
                // The empty-string check guards the parse, even though count(1) itself always
                // yields a number.
                if (!string.IsNullOrEmpty(total))
                {
                    return int.Parse(total);
                }
            }

            return 0;
        }
    }
}
