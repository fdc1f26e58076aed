/*
 * Reads the lottery_plan schedule table. It can return the issue whose time window holds the
 * current time of day, or a type's full plan ordered either by id or by start time. All three
 * methods rebind the one command in db, so calls on an instance run one at a time.
 */
using taltanor.system;
using System.Data;
using System.Linq;

namespace ClsDatabase
{
    public class CDBLottery_plan
    {
        manageDB db = new manageDB();
        public System.Data.DataRow getCurrentIssueNumber(string lotteryType)
        {
            // CONVERT style 8 reduces each time to hh:mi:ss text, so only the time of day is
            // compared and the date part is ignored. Zero-padded text sorts like time, so 09:05:00
            // falls between 09:00:00 and 09:10:00. The highest IssueOrder among the matches comes
            // first, and EndTimeHour holds the announce time as text.
            string query = @"select *,CONVERT(varchar(100), AnnounceTime, 8) as EndTimeHour from lottery_plan where lottery_type=@lotteryType and day=2 and CONVERT(varchar(100), GETDATE(), 8) between CONVERT(varchar(100), StartTime, 8) and CONVERT(varchar(100), AnnounceTime, 8) order by IssueOrder desc";

            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lotteryType", System.Data.SqlDbType.NVarChar).Value = lotteryType;

            System.Data.DataTable mytable = db.getDataTable(query);
            // Returns the first matching row, or null when the current time falls in no window or
            // no table comes back.
            if (mytable != null && mytable.Rows.Count > 0)
            {
                return mytable.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// 依彩种类型取得其期号表
        /// </summary>
        /// <param name="lotteryType"></param>
        /// <returns></returns>
        public DataTable getPlanByLotteryType(string lotteryType)
        {
            string query = "SELECT * FROM lottery_plan WHERE lottery_type=@lotteryType ORDER BY id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lotteryType", SqlDbType.NVarChar).Value = lotteryType;

            return db.getDataTable(query);
        }

        /// <summary>
        /// 查询期号表中的信息
        /// </summary>
        /// <param name="lottery_type">彩种类型</param>
        /// <returns></returns>
        public DataTable QueryLotteryPlan(int lottery_type)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_type", System.Data.SqlDbType.NVarChar).Value = lottery_type;
            // The int type is sent as NVarChar text. Rows come in start-time order, unlike
            // getPlanByLotteryType, which orders by id.
            string query = "Select * from lottery_plan where lottery_type=@lottery_type order by starttime ";
            return db.getDataTable(query);
        }

    }
}
