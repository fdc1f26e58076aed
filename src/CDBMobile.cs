/*
 * Query helpers for bank accounts, lottery draw results, bet records, money orders, reports and
 * users, each returning a DataTable or DataView. Methods that use the default connection share the
 * db field, while the bet and money-order queries create their own manageDB and set its
 * connString, either to a string the caller passes or to CConnString.connString_money. Every paged
 * query maps a 1-based page index and a page size to an inclusive ROW_NUMBER range ordered newest
 * first. Table names for bets and money orders come from CTableName at call time and are
 * concatenated into the SQL.
 */
using System.Data;
using System.Linq;
using taltanor.system;

namespace ClsDatabase
{
    public class CDBMobile
    {
        public manageDB db = new manageDB();

        /// <summary>
        /// Two-step lookup: first an account matching both ceng_name and bank_name, then, if that
        /// finds nothing, any account with the bank name alone. The result may still be null or
        /// empty.
        /// </summary>
        public DataTable GetBank(string bankCeng, string bankName)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@bankCeng", System.Data.SqlDbType.VarChar).Value = bankCeng;
            db.comm.Parameters.Add("@bankName", System.Data.SqlDbType.VarChar).Value = bankName;
            // Rows must have status equal to the N-prefixed Unicode literal, and TOP 1 without
            // ORDER BY leaves the choice among matches to the database.
            string sql = "select top 1 bank_name,bank_number,bank_user from bank where ceng_name=@bankCeng and bank_name=@bankName and status=N'是' ";
            DataTable dt = db.getDataTable(sql);
            if (dt == null || dt.Rows.Count == 0)
            {
                // Clearing before the retry removes @bankCeng, which the second statement does not
                // reference.
                db.comm.Parameters.Clear();
                db.comm.Parameters.Add("@bankName", System.Data.SqlDbType.VarChar).Value = bankName;
                sql = "select top 1 bank_name,bank_number,bank_user from bank where bank_name=@bankName and status=N'是' ";
                dt = db.getDataTable(sql);
            }
            return dt;
        }

        /// <summary>
        /// 获取彩种开奖记录数据集
        /// </summary>
        /// <param name="lotteryType"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataView GetLottery(int lotteryType, int pageIndex, int pageSize)
        {
            db.comm.Parameters.Clear();

            // Example: pageIndex 2 and pageSize 20 give rows 21 to 40.
            int start = (pageIndex - 1) * pageSize + 1;
            int end = start + pageSize - 1;

            // The numeric type is bound as its decimal text, so 5 is compared as "5" against
            // lottery_type.
            db.comm.Parameters.Add("@lottery_type", System.Data.SqlDbType.VarChar).Value = lotteryType.ToString();
            db.comm.Parameters.Add("@start", System.Data.SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", System.Data.SqlDbType.Int).Value = end;

            string sql = "select * from (select row_number() over (order by open_time desc) as rowId, * from lottery_info where lottery_type=@lottery_type) as c where rowId between @start and @end";
            return db.getDataView(sql);
        }

        /// <summary>
        /// 获取前n条全部彩种数据
        /// </summary>
        /// <param name="top"></param>
        /// <returns></returns>
        public DataView GetTopAllLottery(int top)
        {
            db.comm.Parameters.Clear();
            // top is an int, so only its numeric text enters the SQL. Rows are the newest by
            // open_time, excluding the fixed list of type codes.
            string sql = "select top " + top + " lottery_type,expect_number,open_number,open_time from [lottery_info] where lottery_type not in('12','14','15','16','17','18','20') order by open_time desc";
            return db.getDataView(sql);
        }

        /// <summary>
        /// 获取前n条全部彩种数据
        /// </summary>
        /// <param name="top"></param>
        /// <returns></returns>
        public DataView GetTopAllLottery2(int top)
        {
            db.comm.Parameters.Clear();
            // Same query as GetTopAllLottery, but only type '20' is excluded.
            string sql = "select top " + top + " lottery_type,expect_number,open_number,open_time from [lottery_info] where lottery_type not in('20') order by open_time desc";
            return db.getDataView(sql);
        }

        /// <summary>
        /// 获取投注订单信息
        /// </summary>
        /// <param name="connectionString"></param>
        /// <param name="orderId"></param>
        /// <returns></returns>
        public DataTable GetLotteryBet(string connectionString, string orderId)
        {
            // This local manageDB shadows the db field, so the caller's connection string applies
            // only to this query and the shared command's parameters are left alone.
            manageDB db = new manageDB();
            db.connString = connectionString;
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@orderId", System.Data.SqlDbType.VarChar).Value = orderId;

            // The bet table name is fetched from CTableName on every call and placed directly into
            // the statement.
            string sql = "select top 1 * from " + CTableName.GetlotteryBetTableName() + " where order_id=@orderId";
            return db.getDataTable(sql);
        }

        /// <summary>
        /// 获取用户投注记录数据集
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataView GetLotteryBet(string connectionString, string userId, int pageIndex, int pageSize)
        {
            manageDB db = new manageDB();
            db.connString = connectionString;
            db.comm.Parameters.Clear();

            // Example: pageIndex 1 and pageSize 15 give rows 1 to 15 of this user's bets, newest
            // date_time first.
            int start = (pageIndex - 1) * pageSize + 1;
            int end = start + pageSize - 1;

            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@start", System.Data.SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", System.Data.SqlDbType.Int).Value = end;

            string sql = "select * from (select row_number() over (order by date_time desc) as rowId, * from " + CTableName.GetlotteryBetTableName() + " where user_id=@user_id) as c where rowId between @start and @end";
            return db.getDataView(sql);
        }

        /// <summary>
        /// 获取用户投注记录数据集-按状态
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataView GetLotteryBet(string connectionString, string userId, int pageIndex, int pageSize, string status)
        {
            // Each overload builds its own manageDB for the supplied connection string, as in the
            // single-order lookup.
            manageDB db = new manageDB();
            db.connString = connectionString;
            db.comm.Parameters.Clear();

            int start = (pageIndex - 1) * pageSize + 1;
            int end = start + pageSize - 1;

            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@start", System.Data.SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", System.Data.SqlDbType.Int).Value = end;
            db.comm.Parameters.Add("@status", System.Data.SqlDbType.VarChar).Value = status;

            // Rows are numbered only after both the user and the status filter apply, so page
            // boundaries count matching rows only.
            string sql = "select * from (select row_number() over (order by date_time desc) as rowId, * from " + CTableName.GetlotteryBetTableName() + " where user_id=@user_id and status=@status) as c where rowId between @start and @end";
            return db.getDataView(sql);
        }

        /// <summary>
        /// 获取用户投注记录数据集
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="lotteryType"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataView GetLotteryBet(string connectionString, string userId, int lotteryType, int pageIndex, int pageSize)
        {
            manageDB db = new manageDB();
            db.connString = connectionString;
            db.comm.Parameters.Clear();

            int start = (pageIndex - 1) * pageSize + 1;
            int end = start + pageSize - 1;

            // The lottery type is bound as text, as in GetLottery, and ROW_NUMBER runs over the
            // user's bets of that type only.
            db.comm.Parameters.Add("@lottery_type", System.Data.SqlDbType.VarChar).Value = lotteryType.ToString();
            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@start", System.Data.SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", System.Data.SqlDbType.Int).Value = end;

            string sql = "select * from (select row_number() over (order by date_time desc) as rowId, * from " + CTableName.GetlotteryBetTableName() + " where user_id=@user_id and lottery_type=@lottery_type) as c where rowId between @start and @end";
            return db.getDataView(sql);
        }

        /// <summary>
        /// 获取用户财务记录数据集
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataView GetMoneyOrder(string userId, int pageIndex, int pageSize)
        {
            manageDB db = new manageDB();
            // Money orders are read over the fixed connString_money connection rather than one
            // passed in by the caller.
            db.connString = CConnString.connString_money;
            db.comm.Parameters.Clear();

            int start = (pageIndex - 1) * pageSize + 1;
            int end = start + pageSize - 1;

            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@start", System.Data.SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", System.Data.SqlDbType.Int).Value = end;

            // The money_order table name comes from CTableName at call time. Paging follows the
            // same start/end arithmetic as the other queries.
            string sql = "SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY date_time DESC) AS rowId, * FROM " + CTableName.money_order() + " WHERE user_id=@user_id) AS c WHERE rowId BETWEEN @start AND @end";
            return db.getDataView(sql);
        }



        /// <summary>
        /// 获取用户报表
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="reportDate"></param>
        /// <returns></returns>
        public DataTable GetReport(string userId, string reportDate)
        {
            db.comm.Parameters.Clear();

            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@date_time", System.Data.SqlDbType.VarChar).Value = reportDate;
            // reportDate is bound as VarChar and compared for equality with date_time, so whether
            // a row matches depends on the column's type and the string's format.
            string sql = "select top 1 * from report where user_id=@user_id and date_time=@date_time";
            return db.getDataTable(sql);
        }

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable getUser(string userId)
        {
            db.comm.Parameters.Clear();

            // user_id is bound as NVarChar here, unlike the VarChar used for it elsewhere in this
            // class.
            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.NVarChar).Value = userId;
            // The table name is bracketed because user is a reserved word in T-SQL.
            string sql = "SELECT TOP 1 * FROM [user] WHERE user_id=@user_id";
            return db.getDataTable(sql);
        }
    }
}
