/*
 * Stores and reads per-issue rows of lottery_trace_times for an order. Add inserts one row holding
 * an order, a user, an issue number and times, and GetByOrder_id returns every row for an order.
 * Both methods use the single command object on db, so each one clears its parameters before
 * binding its own.
 */
using System.Linq;
using ClsDatabase;
using System.Data;
using config;

namespace ClsDatabase
{
    public class CDBLottery_trace_times
    {
        /// <summary>
        /// 根据order_id查找该单已追号期数
        /// </summary>
        /// <param name="order_id"></param>
        /// <returns></returns>
        public DataView GetByOrder_id(string order_id)
        {
            // Clearing first keeps parameters from an earlier call on this instance out of this
            // query.
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@order_id", order_id);
            string sql = "select * from [lottery_trace_times] where order_id=@order_id";
            return db.getDataView(sql);
        }

        /// <summary>
        /// 追号表添加一条记录
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="order_id"></param>
        /// <param name="issueNumber"></param>
        /// <param name="times"></param>
        public void Add(string user_id,string order_id,string issueNumber,int times)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id.ToString());
            db.comm.Parameters.AddWithValue("@order_id", order_id.ToString());
            db.comm.Parameters.AddWithValue("@issueNumber", issueNumber);
            db.comm.Parameters.AddWithValue("@times", times);
            // date_time is filled by the server's getdate(), not by the caller.
            db.excuteSQL(@"insert into [lottery_trace_times]([order_id] ,[user_id],[date_time],[issueNumber] ,[times]) 
                values(@order_id,@user_id,getdate(),@issueNumber,@times)");
        }

        public taltanor.system.manageDB db = new taltanor.system.manageDB();
    }
}
