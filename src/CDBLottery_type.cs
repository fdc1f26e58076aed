/*
 * Reads rows from lottery_type, with each method choosing its own filter on the is_open and
 * IS_StopBet flags and its own ordering. Every method clears the parameters of the command on db
 * before binding its own, because the same command object serves all calls on an instance. Some
 * methods return a DataView and others a DataTable. The two GetByLotteryId overloads differ in
 * that one returns rows and the other a count.
 */
using ClsDatabase;
using System.Data;
using config;

namespace ClsDatabase
{
    public class CDBLottery_type
    {
        #region 方法

        #region 获取所有彩种GetByAll()
        /// <summary>
        /// 根据条件获取彩种
        /// </summary>
        /// <returns></returns>
        public DataView GetByAll()
        {
            db.comm.Parameters.Clear();
            string sql = "SELECT * FROM [lottery_type] order by order_id asc";
            return db.getDataView(sql);
        }
        #endregion 获取所有彩种GetByAll()

        #region 获取所有开奖状态是"启用"的彩种GetAllByIsOpen()
        /// <summary>
        /// 根据条件获取彩种
        /// </summary>
        /// <returns></returns>
        public DataView GetAllByIsOpen()
        {
            db.comm.Parameters.Clear();
            // Only rows whose is_open equals '是' are returned. They are ordered by order_id, not
            // by SortId as in GetAllOpenLottery.
            string sql = "SELECT lottery_id,lottery_code,lottery_name,is_open FROM [lottery_type] where is_open='是' order by order_id asc";
            return db.getDataView(sql);
        }
        #endregion

        #region 获取所有开奖状态是"启用"且投注状态是"启用"的彩种GetAllOpenLottery()
        /// <summary>
        /// 根据条件获取彩种
        /// </summary>
        /// <returns></returns>
        public DataTable GetAllOpenLottery()
        {
            db.comm.Parameters.Clear();
            // Both flags must equal '是' for a row to appear, and the result is ordered by SortId.
            string sql = "SELECT lottery_id,lottery_code,lottery_name,template,Hint,SortId FROM [lottery_type] WHERE IS_StopBet='是' AND is_open='是' ORDER BY SortId ASC";
            return db.getDataTable(sql);
        }
        #endregion

        #region 方法GetLotteryTypeById（彩种ID获取彩种资料）


        /// <summary>
        /// 方法GetLotteryTypeById（彩种ID获取彩种资料）
        /// </summary>
        public DataTable GetLotteryTypeById(int lotteryId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_id", SqlDbType.Int).Value = lotteryId;
            // The result is empty when no row has this lottery_id. Unlike GetByLotteryId, is_open
            // is not checked here.
            string sql = "SELECT * FROM [lottery_type] WHERE lottery_id=@lottery_id";

            return db.getDataTable(sql);

        }
        #endregion


        #region 根据条件获取彩种GetByLotteryId(string lotteryId)
        /// <summary>
        /// 根据条件获取彩种
        /// </summary>
        /// <param name="lotteryId">彩种ID</param>
        /// <returns></returns>
        public DataView GetByLotteryId(string lotteryId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_id", SqlDbType.Int).Value = lotteryId;
            string sql = "SELECT * FROM [lottery_type] where lottery_id=@lottery_id and is_open='是' order by lottery_id";
            return db.getDataView(sql);
        }

        /// <summary>
        /// 根据条件获取彩种
        /// </summary>
        /// <param name="lotteryId">彩种ID</param>
        /// <returns></returns>
        public int GetByLotteryId(int lotteryId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_id", SqlDbType.Int).Value = lotteryId;
            string sql = "SELECT COUNT(*) FROM [lottery_type] where lottery_id=@lottery_id and is_open='是' ";
            // The count query yields 0 for an unknown lottery id or for one whose is_open is not
            // '是'.
            return db.getRecordQuantity(sql);
        }
        #endregion

        /// <summary>
        /// 根据条件开奖状态获取彩种
        /// </summary>
        /// <param name="status">开奖状态  按照排序ID排序</param>
        /// <returns>DataTable</returns>
        public DataTable GetByStatusOrderBySortId(string status)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@is_open", SqlDbType.VarChar).Value = status;
            // Unlike the other queries, the is_open value comes from the caller, so any status
            // string can be matched. Rows are grouped by template and then ordered by SortId
            // within each template.
            string sql = "SELECT lottery_id,lottery_code,lottery_name,template FROM lottery_type where is_open=@is_open order by template,SortId";
            return db.getDataTable(sql);
        }
        #endregion
        public taltanor.system.manageDB db = new taltanor.system.manageDB();
    }
}
