/*
 * Reads, counts, sums and deletes rows of the money order table through one manageDB instance
 * bound to CConnString.connString_money. Every method follows the same steps: it clears
 * db.comm.Parameters, adds its own typed parameters, builds SQL around a table name, and hands the
 * text to getDataView, getDataTable, GetScalar, getDecimalQuantity or excuteSQL. The table name
 * comes either from CTableName.money_order() or from the caller, and a caller's name must pass
 * SafeTableName first. Because the one db.comm is reused by every call, calls on one instance must
 * run one at a time. Each paged query has a count method with the same filter.
 */
using taltanor.system;
using System;
using System.Data;
using System.Data.SqlClient;
using System.Text.RegularExpressions;

namespace ClsDatabase
{
    public class CDBMoney_order
    {
        /// <summary>
        /// Public, so callers can reach the same command; parameters set by one method stay on
        /// db.comm until the next method clears them.
        /// </summary>
        public manageDB db;

        public CDBMoney_order()
        {
            db = new manageDB();
            // Points this instance at the money database; CDBMoney_receive, CDBNews and
            // CDBNotebook don't assign connString at all.
            db.connString = CConnString.connString_money;
        }

        /// <summary>
        /// Allows a caller-chosen table name to be concatenated into SQL only if it is made of word
        /// characters, dots and square brackets. For example, dbo.[money_order] passes, while a
        /// name holding a space or a semicolon throws ArgumentException. A null or empty name is
        /// returned as is, without the check.
        /// </summary>
        private static string SafeTableName(string tableName)
        {
            if (!string.IsNullOrEmpty(tableName) && !Regex.IsMatch(tableName, @"^[\w\.\[\]]+$"))
            {
                throw new ArgumentException("Invalid table name", "tableName");
            }
            return tableName;
        }

        //get top by id
        public DataView GetTopById(string id)
        {
            // Clearing first drops parameters left on the shared command by an earlier call, which
            // would otherwise be sent again alongside @id.
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@id", SqlDbType.Int).Value = id;
            string sql = "SELECT * FROM " + CTableName.money_order() + " where id=@id";
            return db.getDataView(sql);
        }

        /// <summary>
        /// Returns only user_id, from one row with this id in the given table; if GetScalar hands
        /// back null, Convert.ToString turns it into an empty string.
        /// </summary>
        public string GetTopById(string id, string table)
        {
            db.comm.Parameters.Clear();
            // The table name is checked before it is spliced in; only id travels as a parameter.
            string sql = "SELECT TOP 1 user_id FROM " + SafeTableName(table) + " WHERE id=@id";
            db.comm.Parameters.Add("@id", SqlDbType.Int).Value = id;
            return Convert.ToString(db.GetScalar(sql));
        }

        public DataView GetTopByOrderId(string orderId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId;
            string sql = "SELECT * FROM " + CTableName.money_order() + " WHERE order_id=@order_id";
            return db.getDataView(sql);
        }

        /// <summary>
        /// Removes every row carrying this order_id, not just one.
        /// </summary>
        public void DeleteByOrderId(string orderId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId;
            string sql = "DELETE FROM " + CTableName.money_order() + " WHERE order_id=@order_id";
            db.excuteSQL(sql);
        }

        /// <summary>
        /// Returns just order_id and order_money, for rows matching both the type and the status.
        /// </summary>
        public DataView GetTopByOrder_typeAndStatus(int orderType, string status)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@order_type", SqlDbType.VarChar).Value = orderType;
            db.comm.Parameters.Add("@status", SqlDbType.NVarChar).Value = status;
            string sql = "SELECT order_id,order_money FROM " + CTableName.money_order() + " WHERE order_type=@order_type AND status=@status";
            return db.getDataView(sql);
        }

        /// <summary>
        /// BETWEEN includes both bounds, and rows come highest id first.
        /// </summary>
        public DataView GetTopByUserIdAndDate_time(string userId, string beginDate, string endDate)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@beginDate", SqlDbType.DateTime).Value = beginDate;
            db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;
            string sql = "SELECT * FROM " + CTableName.money_order() + " where [user_id]=@user_id AND date_time BETWEEN @beginDate AND @endDate ORDER BY id DESC";
            return db.getDataView(sql);
        }

        /// <summary>
        /// Adds an order_type filter to the query of GetTopByUserIdAndDate_time; the bounds and
        /// ordering are the same.
        /// </summary>
        public DataView GetTopByUserIdAndDate_timeAndOrder_type(string userId, string beginDate, string endDate, string orderType)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@beginDate", SqlDbType.DateTime).Value = beginDate;
            db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;
            db.comm.Parameters.Add("@order_type", SqlDbType.VarChar).Value = orderType;
            string sql = "SELECT * FROM " + CTableName.money_order() + " WHERE [user_id]=@user_id AND order_type=@order_type AND date_time between @beginDate AND @endDate ORDER BY id DESC";
            return db.getDataView(sql);
        }

        public double LoadUserRecharge4Lottery(string userId, string luckyDate)
        {
            string sql = "SELECT ISNULL(SUM(order_money),0) recharge FROM " + CTableName.money_order() + " WHERE [user_id]=@user_id AND date_time>@luckyDate AND order_type='6'";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyDate", luckyDate);
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            return Convert.ToDouble(db.GetScalar(sql));
        }

        /// <summary>
        /// Returns one page of the user's rows in the date range, newest date_time first.
        /// ROW_NUMBER numbers the filtered rows from 1, and the outer query keeps rowId from start
        /// to end inclusive. Use loadUserMoneyOrderCount, which has the same filter, to work out
        /// the number of pages.
        /// </summary>
        public DataTable loadUserMoneyOrder(string userId, DateTime beginDate, DateTime endDate, int pageSize, int pageIndex)
        {
            string sql = "SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY date_time desc) AS rowId,* FROM " + CTableName.money_order() + " WHERE [user_id]=@user_id AND date_time BETWEEN @beginDate AND @endDate) AS c WHERE rowId BETWEEN @start AND @end";
            // Pages are 1-based: pageIndex 3 and pageSize 15 give start 31 and end 45. pageIndex 0
            // gives start -14 and end 0, which matches no row.
            int start = (pageIndex - 1) * pageSize + 1;
            int end = start + pageSize - 1;
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;  //用户ID
            db.comm.Parameters.Add("@beginDate", SqlDbType.DateTime).Value = beginDate;   //开始时间
            db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;   //结束时间
            db.comm.Parameters.Add("@start", SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", SqlDbType.Int).Value = end;
            return db.getDataTable(sql);
        }

        /// <summary>
        /// Counts exactly the rows that loadUserMoneyOrder pages over, using the same user and date
        /// filter.
        /// </summary>
        public int loadUserMoneyOrderCount(string userId, DateTime beginDate, DateTime endDate)
        {
            string sql = "SELECT COUNT(1) total FROM " + CTableName.money_order() + " WHERE [user_id]=@user_id AND date_time BETWEEN @beginDate AND @endDate";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;  //用户ID
            db.comm.Parameters.Add("@beginDate", SqlDbType.DateTime).Value = beginDate;   //开始时间
            db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;   //结束时间
            return Convert.ToInt32(db.GetScalar(sql));
        }

        public int GetCountByUserId(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;  //用户ID
            string sql = "SELECT COUNT(*) AS total FROM  " + CTableName.money_order() + " WHERE user_id=@user_id ";
            return Convert.ToInt32(db.GetScalar(sql));

        }

        /// <summary>
        /// Returns all of the user's orders with a fixed column list, unpaged and with no ORDER BY.
        /// </summary>
        public DataTable GetOrderByUserId(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;  //用户ID
            string sql = "select order_id,order_type,user_id,order_money,user_money,money_from,date_time from " + CTableName.money_order() + " where user_id=@user_id";
            return db.getDataTable(sql);
        }

        /// <summary>
        /// Narrows GetOrderByUserId to rows whose money_from equals the given value.
        /// </summary>
        public DataTable GetOrderByUserIdAndMoneyType(string userId, string moneyFrom)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;  //用户ID
            db.comm.Parameters.Add("@money_from", SqlDbType.VarChar).Value = moneyFrom;  //订单类别
            string sql = "select order_id,order_type,user_id,order_money,user_money,money_from,date_time from " + CTableName.money_order() + " where user_id=@user_id and money_from=@money_from ";
            return db.getDataTable(sql);
        }

        /// <summary>
        /// Uses the same paging as loadUserMoneyOrder, but against a caller-named table checked by
        /// SafeTableName; the default arguments give rows 1 to 15.
        /// </summary>
        public DataTable GetOrderByUserIDAndPeriod(string userId, string tableName, DateTime beginDate, DateTime endDate, int pageIndex = 1, int pageSize = 15)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;  //用户ID
            db.comm.Parameters.Add("@beginDate", SqlDbType.DateTime).Value = beginDate;   //开始时间
            db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;   //结束时间
            int start = (pageIndex - 1) * pageSize + 1;
            // Equals start + pageSize - 1: pageIndex 2 with pageSize 15 gives rows 16 to 30.
            int end = (pageIndex - 1) * pageSize + pageSize;
            db.comm.Parameters.Add("@start", SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", SqlDbType.Int).Value = end;
            string sql = "SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY date_time DESC) AS rowId,* FROM " + SafeTableName(tableName) + " WHERE [user_id]=@user_id and date_time between @beginDate and @endDate) as NewTable where rowId between @start and @end ";
            return db.getDataTable(sql);
        }

        /// <summary>
        /// Counts with the same filter as GetOrderByUserIDAndPeriod on the same table, so the two
        /// together give the page count.
        /// </summary>
        public int GetOrderCountByUserIDandPeriod(string userId, string tableName, DateTime beginDate, DateTime endDate)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;  //用户ID
            db.comm.Parameters.Add("@beginDate", SqlDbType.DateTime).Value = beginDate;   //开始时间
            db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;   //结束时间
            string sql = "SELECT COUNT(*) AS total FROM " + SafeTableName(tableName) + " WHERE [user_id]=@user_id AND date_time BETWEEN @beginDate AND @endDate";
            return Convert.ToInt32(db.GetScalar(sql));
        }

        /// <summary>
        /// Filters by user id rather than row id. It sums order_money over rows whose money_from is
        /// '下注' and whose order_money is above zero, inside the inclusive date range. SUM has no
        /// ISNULL here, so the result when no row matches rests on how getDecimalQuantity treats
        /// NULL.
        /// </summary>
        public decimal GetTotalOrderMoneyById(string userId, string beginDate, string endDate)
        {
            string sql = "select SUM(order_money) from " + CTableName.money_order() + " where [user_id]=@user_id and money_from='下注' and order_money>0 and date_time between @beginDate AND @endDate;";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@beginDate", beginDate);
            db.comm.Parameters.AddWithValue("@endDate", endDate);
            return db.getDecimalQuantity(sql);
        }
    }
}
