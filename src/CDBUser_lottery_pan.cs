/*
 * Gives read-only access to the user_lottery_pan table through the shared db instance. GetAll
 * returns every row, and GetBylottery_pan returns at most one row whose lottery_pan equals the
 * given text, both as DataViews.
 */
using System.Data;
using System.Data.SqlClient;
using taltanor.system;
namespace ClsDatabase
{
    /// <summary>
    /// 用户前一次盘
    /// </summary>
    public class CDBUser_lottery_pan
    {
        public manageDB db = new manageDB();

        /// <summary>
        /// 获取前一次盘
        /// </summary>
        /// <returns></returns>
        public DataView GetAll()
        {
            string sql = "select * from [user_lottery_pan]";
            return db.getDataView(sql);
        }

        /// <summary>
        /// 按盘面获取记录
        /// </summary>
        /// <param name="lotteryPan">盘面</param>
        /// <returns></returns>
        public DataView GetBylottery_pan(string lotteryPan)
        {
            // TOP 1 has no ORDER BY, so with several matching rows which one comes back isn't
            // fixed.
            string sql = "select top 1 * from [user_lottery_pan] where lottery_pan=@lottery_pan";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_pan", SqlDbType.NVarChar).Value = lotteryPan;
            return db.getDataView(sql);
        }


    }
}
