/*
 * Looks up one draw by lottery type and issue in lottery_info_prev, through this class's own
 * manageDB instance, and returns only the issue, open number and open time.
 */
using log4net;
using taltanor.system;
using System.Data;
using System.Linq;
using System.Reflection;

namespace ClsDatabase
{
    /// <summary>
    /// 对lottery_info_prev进行操作的类。
    /// </summary>
    public class CDBLottery_info_prev
    {
        public manageDB db = new manageDB();
        /// <summary>
        /// One static logger shared by all instances, named after the declaring type that
        /// reflection finds.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// 根据彩种的ID、彩期返回一行数据
        /// </summary>
        /// <param name="lottery_type">彩种的ID</param>
        /// <param name="expect_number">彩期</param>
        /// <returns></returns>
        public DataView GetTopBylottery_typeAndexpect_number(int lottery_type, string expect_number)
        {
            //参数清空
            db.comm.Parameters.Clear();
            //赋值
            db.comm.Parameters.Add("@lottery_type", SqlDbType.NVarChar).Value = lottery_type;

            // Both values are bound as NVarChar, so the integer type is sent as its text.
            db.comm.Parameters.Add("@expect_number", SqlDbType.NVarChar).Value = expect_number;

            string query = "select top 1 expect_number,open_number,open_time from [lottery_info_prev] where lottery_type=@lottery_type and expect_number=@expect_number";

            return db.getDataView(query);
        }
    }
}
