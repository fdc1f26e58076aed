/*
 * Queries the poker_bet_record table over CConnString.connString_Poker rather than the default
 * connection. Each method builds its own manageDB and points it at that connection before running
 * anything. GetBetRecordByCondition returns one page of records, newest first.
 * GetBetRecordCountByCondition applies the same filters to count all matches, so the two together
 * give a page and the total needed to work out the page count, and their filter branches must be
 * kept in step.
 */
using System.Data;
using taltanor.system;

namespace ClsDatabase
{
    public class CPoker
    {

        /// <summary>
        /// Returns the whole table, unfiltered and unpaged.
        /// </summary>
        public DataTable GetBetRecord()
        {
            manageDB data = new manageDB();
            data.connString = CConnString.connString_Poker;
            string sql = "select * from poker_bet_record";
            data.comm.Parameters.Clear();
            return data.getDataTable(sql);
        }

        /// <summary>
        /// 按条件获取竞咪游戏投注记录
        /// </summary>
        /// <param name="account">投注帐号</param>
        /// <param name="kindId">游戏编号</param>
        /// <param name="pageIndex">页索引</param>
        /// <param name="pageSize">每页记录数</param>
        /// <returns></returns>
        public DataSet GetBetRecordByCondition(string account, int kindId = 0, int pageIndex = 1, int pageSize = 15)
        {
            manageDB data = new manageDB();
            data.connString = CConnString.connString_Poker;
            data.comm.Parameters.Clear();
            string sql = string.Empty;
            // Row numbers start at 1, so pageIndex 3 with pageSize 15 gives startIndex 31 and
            // endIndex 45.
            int startIndex = (pageIndex - 1) * pageSize + 1;
            int endIndex = pageIndex * pageSize;
            // A kindId of 0 and a null or empty account each mean "no filter", which gives four
            // query shapes.
            if (!string.IsNullOrEmpty(account) && kindId != 0)
            {
                data.comm.Parameters.AddWithValue("@account", account);
                data.comm.Parameters.AddWithValue("@kindId", kindId);
                // The pattern '%'+@account matches every account ending with the given text, not
                // only an exact match.
                sql = "SELECT ROW_NUMBER() over (order by startTime desc) as rowId,* from [poker_bet_record] where account like '%'+@account and [kindId]=@kindId ";
            }
            else if (!string.IsNullOrEmpty(account))
            {
                data.comm.Parameters.AddWithValue("@account", account);
                sql = "SELECT  ROW_NUMBER() over (order by startTime desc) as rowId,* from [poker_bet_record] where account like '%'+@account ";
            }
            else if (kindId != 0)
            {
                data.comm.Parameters.AddWithValue("@kindId", kindId);
                sql = "SELECT  ROW_NUMBER() over (order by startTime desc) as rowId,* from [poker_bet_record] where [kindId]=@kindId ";
            }
            else
            {
                sql = "Select ROW_NUMBER() over (order by startTime desc) as rowId,* from [poker_bet_record] ";
            }
            // ROW_NUMBER can't be tested in the WHERE clause of the query that defines it, so the
            // numbered query is wrapped and filtered outside; BETWEEN includes both ends.
            string selectSql = string.Format("Select * from ({0}) as betRecord where betRecord.rowId between @start and @end ", sql);
            data.comm.Parameters.Add("@start", SqlDbType.Int);
            data.comm.Parameters["@start"].Value = startIndex;
            data.comm.Parameters.Add("@end", SqlDbType.Int);
            data.comm.Parameters["@end"].Value = endIndex;
            return data.getDataSet(selectSql);
        }

        /// <summary>
        /// 按条件获取竞咪游戏投注记录
        /// </summary>
        /// <param name="account"></param>
        /// <param name="kindId"></param>
        /// <returns></returns>
        public int GetBetRecordCountByCondition(string account, int kindId = 0)
        {
            manageDB data = new manageDB();
            data.connString = CConnString.connString_Poker;
            data.comm.Parameters.Clear();
            string sql = string.Empty;
            if (!string.IsNullOrEmpty(account) && kindId != 0)
            {
                data.comm.Parameters.AddWithValue("@account", account);
                data.comm.Parameters.AddWithValue("@kindId", kindId);
                sql = "Select count(*) from [poker_bet_record] where account like '%'+@account and [kindId]=@kindId";
            }
            else if (!string.IsNullOrEmpty(account))
            {
                data.comm.Parameters.AddWithValue("@account", account);
                sql = "Select count(*) from [poker_bet_record] where account like '%'+@account";
            }
            else if (kindId != 0)
            {
                data.comm.Parameters.AddWithValue("@kindId", kindId);
                sql = "Select count(*) from [poker_bet_record] where [kindId]=@kindId";
            }
            else
            {
                sql = "Select count(*) from [poker_bet_record]";
            }
            // Uses the same four filter cases and suffix match as GetBetRecordByCondition, so the
            // count equals the number of rows that paging walks through.
            return data.getRecordQuantity(sql);
        }
    }
}
