/*
 * Keeps a daily report row per lottery in lottery_report, holding total bet, reward and account
 * figures. loadLotteryReport finds today's row, addLotteryReport inserts a row stamped with
 * today's midnight, and updateLotteryReport overwrites the totals of today's row. Each method
 * clears and rebinds the shared command before it runs.
 */
using taltanor.system;
using System;
using System.Data;

namespace ClsDatabase
{
    public class CDBLottery_report
    {
        private manageDB db = new manageDB();
        public DataRow loadLotteryReport(string lotteryId)
        {
            // Midnight of the local current day. The date_time>=@today test then matches rows
            // stamped today or at any later time.
            string today = System.DateTime.Today.ToString("yyyy-MM-dd 00:00:00");

            string query = @"SELECT * FROM lottery_report WHERE lottery_id=@lotteryId AND date_time>=@today";

            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lotteryId", System.Data.SqlDbType.NVarChar).Value = lotteryId;
            db.comm.Parameters.AddWithValue("@today", today);

            // Only the first matching row is returned, or null if there is none.
            DataTable mytable = db.getDataTable(query);
            if (mytable != null && mytable.Rows.Count > 0)
            {
                return mytable.Rows[0];
            }
            return null;
        }

        public void addLotteryReport(string lotteryId, double totalBet, double totalReward, double totalAccount)
        {
            string today = System.DateTime.Today.ToString("yyyy-MM-dd 00:00:00");


            // A fresh GUID text for each insert, so each call adds a new row even for a lottery
            // that already has one today.
            string id = System.Guid.NewGuid().ToString();

            string query = "insert into lottery_report(id,lottery_id,total_bet,total_reward,total_account,date_time)values(@id,@lotteryId,@totalBet,@totalReward,@totalAccount,@today)";

            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);
            db.comm.Parameters.AddWithValue("@lotteryId", lotteryId);
            db.comm.Parameters.AddWithValue("@totalBet", totalBet);
            db.comm.Parameters.AddWithValue("@totalReward", totalReward);
            db.comm.Parameters.AddWithValue("@totalAccount", totalAccount);
            // date_time is stamped with today's midnight, which the >= test in loadLotteryReport
            // and updateLotteryReport matches for the rest of the day.
            db.comm.Parameters.AddWithValue("@today", today);

            db.excuteSQL(query);
        }
        /// <summary>
        /// 更新彩票报表(已经存在)
        /// </summary>
        /// <param name="lotteryId"></param>
        /// <param name="totalBet"></param>
        /// <param name="totalReward"></param>
        /// <param name="totalAccount"></param>
        public void updateLotteryReport(string lotteryId, double totalBet, double totalReward, double totalAccount)
        {
            string today = System.DateTime.Today.ToString("yyyy-MM-dd 00:00:00");

            // The totals replace the stored values instead of adding to them. If no row for the
            // lottery is dated today or later, nothing changes.
            string query = @"UPDATE lottery_report SET total_bet=@totalBet,total_reward=@totalReward,total_account=@totalAccount WHERE lottery_id=@lotteryId AND date_time>=@today";

            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@lotteryId", lotteryId);
            db.comm.Parameters.AddWithValue("@totalBet", totalBet);
            db.comm.Parameters.AddWithValue("@totalReward", totalReward);
            db.comm.Parameters.AddWithValue("@totalAccount", totalAccount);
            db.comm.Parameters.AddWithValue("@today", today);

            db.excuteSQL(query);
        }

    }
}
