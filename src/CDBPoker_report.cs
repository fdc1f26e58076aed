/*
 * Keeps one poker_report row per user and date, holding running totals. getByuserId reads that
 * row, add inserts a new one, and updateToReport adds amounts to an existing one. Because the
 * update changes nothing when no row matches, the first entry for a user and date has to come
 * through add. Every method uses the single db instance and clears its parameters first.
 */
using System; 

namespace ClsDatabase
{
    public class CDBPoker_report
    {

        public taltanor.system.manageDB db = new taltanor.system.manageDB();

            /// <summary>
            /// 通过玩家id和日期获取报表数据
            /// </summary>
            /// <param name="userId">玩家id</param>
            /// <param name="date_time">日期</param>
            /// <returns></returns>
            public System.Data.DataTable getByuserId(string userId, DateTime date_time)

            {
                //TOP 1 只返回1条记录
                string sql = "SELECT TOP 1 [id],[company_id],[userId],[cellScore],[allBet],[profit],[revenue],[date_time] FROM [poker_report] where userId=@userId and date_time=@date_time";
                db.comm.Parameters.Clear();
                // date_time is matched exactly, including its time part, so it must equal the
                // value stored when the row was added.
                db.comm.Parameters.Add("@userId", System.Data.SqlDbType.NVarChar).Value = userId;
                db.comm.Parameters.Add("@date_time", System.Data.SqlDbType.DateTime).Value = date_time;
                return db.getDataTable(sql);
            }
        /// <summary>
            /// 添加棋牌统计报表
            /// </summary>
            /// <param name="userId"></param>
            /// <param name="cellScore"></param>
            /// <param name="allBet"></param>
            /// <param name="profit"></param>
            /// <param name="revenue"></param>
            /// <param name="date_time"></param>
        public void add(string userId, float cellScore, float allBet, float profit, float revenue, DateTime date_time)
            {
                // id and company_id are not set here, so they take whatever the table supplies.
                string sql = "INSERT INTO [poker_report] ([userId],[cellScore],[allBet],[profit],[revenue],[date_time]) VALUES (@userId,@cellScore,@allBet,@profit,@revenue,@date_time)";
                db.comm.Parameters.Clear();
                db.comm.Parameters.AddWithValue("@userId", userId);
                // The float arguments are bound as single-precision values, so fractional amounts
                // can be rounded.
                db.comm.Parameters.AddWithValue("@cellScore", cellScore);
                db.comm.Parameters.AddWithValue("@allBet", allBet);
                db.comm.Parameters.AddWithValue("@profit", profit);
                db.comm.Parameters.AddWithValue("@revenue", revenue);
                db.comm.Parameters.AddWithValue("@date_time", date_time);
                db.excuteSQL(sql);
            }

            /// <summary>
            /// 更新玩家棋牌统计报表
            /// </summary>
            /// <param name="userId">玩家id</param>
            /// <param name="cellScore">押码量</param>
            /// <param name="allBet">下注量</param>
            /// <param name="profit">会员盈利</param>
            /// <param name="revenue">会员退水</param>
            /// <param name="date_time">日期</param>
            public void updateToReport(string userId, float cellScore, float allBet, float profit, float revenue, DateTime date_time)
            {
                // Each column is incremented rather than overwritten: an existing profit of 10
                // with profit -3 passed leaves 7. Every row matching the userId and the exact
                // date_time receives the increment.
                string sql = "UPDATE [poker_report] SET [cellScore]=cellScore+@cellScore,[allBet]=allBet+@allBet,[profit]=profit+@profit,[revenue]=revenue+@revenue where userId=@userId and [date_time]=@date_time";
                db.comm.Parameters.Clear();
                db.comm.Parameters.AddWithValue("@userId", userId);
                db.comm.Parameters.AddWithValue("@cellScore", cellScore);
                db.comm.Parameters.AddWithValue("@allBet", allBet);
                db.comm.Parameters.AddWithValue("@profit", profit);
                db.comm.Parameters.AddWithValue("@revenue", revenue);
                db.comm.Parameters.AddWithValue("@date_time", date_time);
                db.excuteSQL(sql);
            }


	}

	
}
