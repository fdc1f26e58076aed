/*
 * Pages through poker_bet_record rows within a start-time range, either for one account or for
 * everyone, and counts all of one account's rows. Each instance points its manageDB at
 * CConnString.connString_money in the constructor. Every query clears the previous parameters and
 * binds typed ones.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ClsDatabase
{
    public class CDBPoker_bet_record
    {
        public taltanor.system.manageDB db;

        public CDBPoker_bet_record()
        {
            db = new taltanor.system.manageDB();
            // Replaces the connection string the new manageDB starts with, and every query in this
            // class runs against it.
            db.connString = CConnString.connString_money;
        }
            /// <summary>
            /// 获取下注记录集合
            /// </summary>
            /// <param name="account">玩家账号</param>
            /// <param name="beginDate">开始时间</param>
            /// <param name="endDate">结束时间</param>
            /// <param name="pageSize">每页数量</param>
            /// <param name="pageIndex">页码</param>
            /// <returns></returns>
            public DataTable loadUserPoker_bet_record(string account, DateTime beginDate, DateTime endDate, int pageSize, int pageIndex)
        {
            // Rows are numbered newest startTime first. The left join adds kindname, which is null
            // for a kindId missing from poker_kind. BETWEEN includes both ends, so endDate must
            // carry the last moment wanted.
            string sql = @"SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY startTime desc) AS rowId,a.*,b.kindname FROM poker_bet_record as a left join poker_kind as b on a.kindId=b.KindID WHERE [account]=@account AND startTime BETWEEN @beginDate AND @endDate) AS c WHERE rowId BETWEEN @start AND @end";
            // pageIndex is 1-based: pageIndex 2 with pageSize 50 gives rows 51 to 100.
            int start = (pageIndex - 1) * pageSize + 1;
            int end = start + pageSize - 1;

            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@account", System.Data.SqlDbType.VarChar).Value = account;
            db.comm.Parameters.Add("@beginDate", System.Data.SqlDbType.DateTime).Value = beginDate;
            db.comm.Parameters.Add("@endDate", System.Data.SqlDbType.DateTime).Value = endDate;
            db.comm.Parameters.Add("@start", System.Data.SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", System.Data.SqlDbType.Int).Value = end;
            return db.getDataTable(sql);
        }

        public DataTable loadPoker_bet_record( DateTime beginDate, DateTime endDate, int pageSize, int pageIndex)
        {
            // Uses the same paging and join as loadUserPoker_bet_record, but over all accounts.
            string sql = @"SELECT * FROM (SELECT ROW_NUMBER() OVER (ORDER BY startTime desc) AS rowId,a.*,b.kindname FROM poker_bet_record as a left join poker_kind as b on a.kindId=b.KindID WHERE startTime BETWEEN @beginDate AND @endDate) AS c WHERE rowId BETWEEN @start AND @end";
            int start = (pageIndex - 1) * pageSize + 1;
            int end = start + pageSize - 1;

            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@beginDate", System.Data.SqlDbType.DateTime).Value = beginDate;
            db.comm.Parameters.Add("@endDate", System.Data.SqlDbType.DateTime).Value = endDate;
            db.comm.Parameters.Add("@start", System.Data.SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", System.Data.SqlDbType.Int).Value = end;
            return db.getDataTable(sql);
        }

        /// <summary>
        /// 获取下注记录总计数
        /// </summary>
        /// <param name="account"></param>
        /// <returns></returns>
        public int GetCountByAccount(string account)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@account", System.Data.SqlDbType.VarChar).Value = account;
            // Counts every record for the account with no date filter, so it can exceed the rows
            // reachable through a date-limited page set.
            string sql = @"SELECT COUNT(*) AS total FROM  poker_bet_record WHERE account=@account ";
            return Convert.ToInt32(db.GetScalar(sql));
        }
	}
}
