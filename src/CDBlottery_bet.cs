/*
 * Reads and updates bet rows in the table named by CTableName.GetlotteryBetTableName(), usually
 * for one player or one order. Each method clears the shared command's parameters, binds its own,
 * builds the SQL and runs it through manageDB, returning a DataView, DataTable, scalar or nothing.
 * The status column drives most filters. Rows still at '否' count as open: mone_dongjie sums them
 * and delete may remove them, while updateStatus and CheDan set them to '是'. Paged queries number
 * rows with row_number() over date_time descending and have count methods that count a player's
 * rows over a date range.
 */
using System;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using taltanor.system;

namespace ClsDatabase
{
    /// <summary>
    /// 处理投注数据事务操作
    /// </summary>
    public class CDBlottery_bet
    {
        /// <summary>
        /// Built in the constructor with the given connection string; every method reuses its
        /// single command object.
        /// </summary>
        public manageDB db;
        /// <summary>
        /// 初始化数据库链接
        /// </summary>
        /// <param name="connectionString">数据库链接</param>
        public CDBlottery_bet(string connectionString)
        {
            this.db = new manageDB();
            // Set before any query runs, so every method of this instance talks to the database
            // named by this connection string.
            this.db.connString = connectionString;
        }

        /// <summary>
        /// 得到玩家冻结金额
        /// </summary>
        /// <param name="userId"></param>
        /// <returns>玩家冻结总额</returns>
        public double mone_dongjie(string userId)
        {
            // ISNULL turns the sum over no rows into 0, so a player with no open ('否') bets gets 0
            // rather than NULL.
            string sql = string.Format("SELECT ISNULL(SUM([bet_money]),0) AS bet_money FROM {0} WHERE [user_id]=@user_id AND [status]=N'否'",
                CTableName.GetlotteryBetTableName());
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            object result = this.db.GetScalar(sql);
            // Guards against a null scalar; any other result is converted to double.
            if (result == null) return 0;
            return Convert.ToDouble(result);
        }

        /// <summary>
        /// 检查玩家订单返回信息
        /// </summary>
        /// <param name="userId">玩家ID</param>
        /// <param name="orderId">订单ID</param>
        /// <returns>订单查询对像</returns>
        public DataView reportBetOrder(string userId, string orderId)
        {
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            this.db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId;    
            // A row matches only when both the order id and the user id agree; rows come newest id
            // first.
            string sql = string.Format("SELECT * FROM {0} WHERE [order_id]=@order_id AND [user_id]=@user_id ORDER BY [id] DESC", CTableName.GetlotteryBetTableName());
            DataView dv = this.db.getDataView(sql);
            return dv;
        }

        /// <summary>
        /// 取得下注记录列表
        /// </summary>
        /// <param name="beginTime">起始时间</param>
        /// <param name="endTime">结束时间</param>
        /// <param name="userId">玩家ID</param>
        /// <returns>当天记录</returns>
        public DataView betList(string beginTime, string endTime, string userId, string lottery_type, string orderId, string action)
        {
            // Builds one query from the arguments, and later checks may replace it whole, with its
            // parameters.
            this.db.comm.Parameters.Clear();
            string sql = "";
            // Without a begin time the bets are not limited by time.
            string timeWhere = "";
            if (beginTime != null)
            {
                // endTime is bound only together with beginTime, so an endTime passed without a
                // begin time has no effect.
                this.db.comm.Parameters.AddWithValue("@beginTime", beginTime);
                this.db.comm.Parameters.AddWithValue("@endTime", endTime);
                timeWhere = "date_time between @beginTime and @endTime and ";
            }
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            // Bound as DBNull when lottery_type is null; only the type-filtered query text refers
            // to it.
            this.db.comm.Parameters.Add("@lottery_type",SqlDbType.VarChar).Value = (object)lottery_type ?? DBNull.Value;
            // "0" or no type lists every type.
            if (lottery_type == null || lottery_type == "0")
            {
                sql = "select * from " + CTableName.GetlotteryBetTableName() + " where " + timeWhere + "user_id=@user_id order by id desc";
            }
            else
            {
                sql = "select * from " + CTableName.GetlotteryBetTableName() + " where " + timeWhere + "user_id=@user_id and lottery_type=@lottery_type order by id desc";
            }
            // A non-empty order id replaces the whole query: parameters are cleared and rows are
            // matched by order_id alone, with no user, time or type filter.
            if (orderId != null && orderId != "")
            {
                this.db.comm.Parameters.Clear();
                this.db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId;
                sql = "select * from " + CTableName.GetlotteryBetTableName() + " where order_id=@order_id";
            }
            // Checked last, so "chedanList" overrides both earlier choices: it lists every row of
            // the user still at status '否', ignoring time, type and order id.
            if (action == "chedanList")
            {
                this.db.comm.Parameters.Clear();
                this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
                sql = "select * from " + CTableName.GetlotteryBetTableName() + " where [user_id]=@user_id and [status]='否'";
            }

            DataView dv = this.db.getDataView(sql);
            return dv;
        }

        public DataView GetOrderByorderid(string orderId)
        {
            // Matches order_id for any user, and the id is not trimmed.
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId;
            string sql = "select * from " + CTableName.GetlotteryBetTableName() + " where order_id=@order_id";
            DataView dv = this.db.getDataView(sql);
            return dv;
        }

        public DataView GetById(string id)
        {
            this.db.comm.Parameters.Clear();
            // id arrives as text but is bound as Int, so it must hold a whole number for the
            // command to run.
            this.db.comm.Parameters.Add("@id", SqlDbType.Int).Value = id;
            string sql = "select  * from " + CTableName.GetlotteryBetTableName() + " where id=@id";
            DataView dv = this.db.getDataView(sql);
            return dv;
        }


        public void delete(string id)
        {
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@id", SqlDbType.Int).Value = id;
            // Only open rows ('否') are deleted; a row already at '是' is left as it is, without an
            // error.
            string sql = "delete from " + CTableName.GetlotteryBetTableName() + " where id=@id and status='否' ";
            this.db.excuteSQL(sql);
        }

        /// <summary>
        /// 根据订单号，修改订单状态
        /// </summary>
        /// <param name="bet_record_bz">状态备注</param>
        /// <param name="orderId">订单号</param>
        public void updateStatus(string bet_record_bz, string orderId) {

            // Matches by order_id, so every row of that order is set to '是' and given the same
            // remark.
            string sql = "update " + CTableName.GetlotteryBetTableName() + " set status='是',bet_record_bz=@bet_record_bz where order_id=@order_id";
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@bet_record_bz", SqlDbType.Text).Value = bet_record_bz;
            this.db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId;
            this.db.excuteSQL(sql);
        }

        /// <summary>
        /// 预计中奖金额和投资金额
        /// </summary>
        /// <param name="userId">玩家</param>
        /// <param name="lottery_type">彩种</param>
        /// <param name="expect_number">投注期数</param>
        /// <returns>计算中奖金额</returns>
        public DataView countExpectResward(string userId, int lottery_type, string expect_number)
        {
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@lottery_type", SqlDbType.VarChar).Value = lottery_type;
            this.db.comm.Parameters.Add("@expect_number", SqlDbType.VarChar).Value = expect_number;
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            // Returns only bet_record for the player's open ('否') bets in one lottery type and
            // expect number; any amount is worked out from them by the caller.
            string sql = "select bet_record from " + CTableName.GetlotteryBetTableName() + " where [user_id]=@user_id AND [status]='否' and lottery_type=@lottery_type and expect_number=@expect_number";

            DataView table = this.db.getDataView(sql);
            return table;
        }

        public DataView GetLastRecord(string userId)
        {
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            // Yields at most one row holding the date_time of the player's newest open bet, or an
            // empty view when none is open.
            string sql = "select top 1 date_time from " + CTableName.GetlotteryBetTableName() + " where [user_id]=@user_id and status='否' order by date_time desc ";
            DataView table = this.db.getDataView(sql);
            return table;


        }

        public DataView GetCount2(string userId, int lottery_type, string expect_number)
        {
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@lottery_type", SqlDbType.VarChar).Value = lottery_type;
            this.db.comm.Parameters.Add("@expect_number", SqlDbType.VarChar).Value = expect_number;
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;            
            // Lists the account value of each settled ('是') bet of the player in one draw;
            // GetCount aggregates the same rows.
            string sql = "select account from " + CTableName.GetlotteryBetTableName() + " where user_id=@user_id and lottery_type=@lottery_type and expect_number=@expect_number and status='是'";
            DataView table = this.db.getDataView(sql);
            return table;
        }

        public DataView GetCount(string userId, int lottery_type, string expect_number)
        {
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@lottery_type", SqlDbType.VarChar).Value = lottery_type;
            this.db.comm.Parameters.Add("@expect_number", SqlDbType.VarChar).Value = expect_number;
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;            
            // The aggregates always return one row: with no matching bets cnt is 0 and account is
            // DBNull, since SUM over no rows is NULL.
            string sql = "select " +
                         " count(*) as cnt," +
                         " sum( account) as account" +
                         " from " + CTableName.GetlotteryBetTableName() + " where user_id=@user_id and lottery_type=@lottery_type and  expect_number=@expect_number and status='是'";
            DataView table = this.db.getDataView(sql);
            return table;
        }




        /// <summary>
        /// 按玩家ID查询最新成交的20局单
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="lotteryPan"></param>
        /// <returns></returns>
        public DataView GetBettingRecord(string userId, string lotteryPan)
        {
            this.db.comm.Parameters.Clear();
            // LIKE lets % or _ in userId match more than one user; without them it matches one
            // user exactly. Returns the newest 20 rows by id.
            string sql = @"SELECT top 20 order_id,a.[lottery_type],[expect_number],[bet_money],[reward],[account],[bet_record],bet_content
                           FROM " + CTableName.GetlotteryBetTableName() + " as a where user_id like @user_id  order by a.id desc";
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            this.db.comm.Parameters.Add("@lottery_pan", SqlDbType.NChar).Value = lotteryPan;
            DataView table = this.db.getDataView(sql);
            return table;
        }

        public DataView GetBettingRecord4Where(string userId, string lotteryPan,string where)
        {
            this.db.comm.Parameters.Clear();
            // where is inserted as written, so it must be empty or a full WHERE clause that uses
            // the table alias a; it may refer to @user_id and @lottery_pan, which are bound below.
            string sql = @"SELECT top 20 order_id,a.[lottery_type],[expect_number],[bet_money],[reward],[account],[bet_record],bet_content
                           FROM " + CTableName.GetlotteryBetTableName() + " as a " + where + " order by a.id desc";
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            this.db.comm.Parameters.Add("@lottery_pan", SqlDbType.NChar).Value = lotteryPan;
            DataView table = this.db.getDataView(sql);
            return table;
        }


        /// <summary>
        /// 检查订单是否存在，存在则返回详细的订单结果
        /// </summary>
        /// <param name="userId">玩家ID</param>
        /// <param name="orderId">订单编码</param>
        /// <returns></returns>
        public DataView GetBettingRecordDetail(string userId, string orderId)
        {
            this.db.comm.Parameters.Clear();
            // user_id is matched with LIKE while order_id must be equal; at most 10 rows, newest
            // id first.
            string sql = @"SELECT TOP 10 [order_id],[lottery_type],[expect_number],[user_id],[bet_record],[bet_record_bz]
      ,[bet_money],[reward],[return_point],[account],[open_number],[status],[date_time],[bet_content],[bet_id]
  FROM " + CTableName.GetlotteryBetTableName() + " WHERE user_id LIKE @user_id and order_id=@order_id ORDER BY [id] DESC";
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            // Trim drops the spaces around the order id; a null orderId throws here, before any
            // query runs.
            this.db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId.Trim();
            DataView table = this.db.getDataView(sql);
            return table;
        }

        public DataView GetBettingRecord(string userId, string lotteryPan, string where) {
            this.db.comm.Parameters.Clear();
            // Works like GetBettingRecord4Where, with the same where rules, but returns at most 10
            // rows and more columns, including id and status.
            string sql = @"SELECT top 10 a.id,[order_id],a.[lottery_type],[expect_number],[user_id],[bet_record],[bet_money],[reward],[return_point],
 [account],[open_number],[status],[date_time],bet_content FROM " + CTableName.GetlotteryBetTableName() + " as a " + where + " order by a.id desc";
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            this.db.comm.Parameters.Add("@lottery_pan", SqlDbType.NChar).Value = lotteryPan;
            DataView table = this.db.getDataView(sql);
            return table;
        }

        

        /// <summary>
        /// 检查订单是否存在，存在则返回详细的订单结果
        /// </summary>
        /// <param name="orderId">订单编码</param>
        /// <returns></returns>
        public DataView GetOrder(string orderId)
        {
            this.db.comm.Parameters.Clear();
            // Matches the trimmed order id across all users.
            this.db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId.Trim();
            string sql = "select * from " + CTableName.GetlotteryBetTableName() + " where order_id=@order_id";
            DataView table = this.db.getDataView(sql);
            return table;
        }

        /// <summary>
        /// 玩家撤单记录
        /// </summary>
        /// <param name="bet_record_bz">撤单记录的备注</param>
        /// <param name="orderId">订单ID</param>
        public void CheDan(string bet_record_bz, string orderId)
        {
            // The remark is prefixed with a bracketed note holding DateTime.Now, formatted by the
            // current culture; updateStatus runs the same update but stores the remark unchanged.
            string bet_record_bz_add = "(于" +DateTime.Now +"撤单成功)"+ bet_record_bz;
            string sql = "update " + CTableName.GetlotteryBetTableName() + " set status='是',bet_record_bz=@bet_record_bz where order_id=@order_id";
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@bet_record_bz", SqlDbType.Text).Value = bet_record_bz_add;
            this.db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId;
            this.db.excuteSQL(sql);
        }

        /// <summary>
        /// 玩家查询下单记录
        /// </summary>
        /// <param name="userId">玩家单号</param>
        /// <param name="lotteryPan">盘口编码</param>
        /// <param name="startDate">查询起始日期</param>
        /// <param name="endDate">查询截止日期</param>
        /// <param name="pageSize">每页行数</param>
        /// <param name="pageIndex">页索引 1开始</param>
        /// <returns></returns>
        public DataTable loadUserLetteryBet(string userId, string lotteryPan, DateTime startDate, DateTime endDate, int pageSize, int pageIndex) {
            // Forwards with empty lottery type and status, which drop those filters; only the pan
            // is passed on.
            return this.loadUserLetteryBet(userId, startDate, endDate, pageSize, pageIndex, "", lotteryPan, "");
        }

        public DataTable loadUserLetteryBet(string userId, DateTime startDate, DateTime endDate, int pageSize, int pageIndex,
            string lotteryType = "", string lotteryPan = "", string status = "") {

            this.db.comm.Parameters.Clear();
            string sql = "select * from (select row_number() over (order by date_time desc) as rowId, * from " +
                CTableName.GetlotteryBetTableName() + " where 1=1 ";

            // Each optional filter is added only for a non-empty value; null or empty text leaves
            // it out.
            if (!string.IsNullOrEmpty(lotteryType))
            {
                sql += " and lottery_type=@lotteryType ";
                this.db.comm.Parameters.Add("@lotteryType", SqlDbType.VarChar).Value = lotteryType;
            }
            if (!string.IsNullOrEmpty(lotteryPan))
            {
                sql += " and lottery_pan=@lotteryPan ";
                this.db.comm.Parameters.Add("@lotteryPan", SqlDbType.NVarChar).Value = lotteryPan;
            }
            if (!string.IsNullOrEmpty(status))
            {
                sql += " and status=@status ";
                this.db.comm.Parameters.Add("@status", SqlDbType.NVarChar).Value = status;
            }

            // Row numbers are given after filtering, newest date_time first, and the outer query
            // keeps the rows of one page.
            sql += " and user_id=@userId and date_time between @startDate and @endDate) as c where rowId between @start and @end ";
            // Pages start at 1: pageIndex 3 with pageSize 20 gives start 41 and end 60, both
            // inclusive; pageIndex 1 gives rows 1 to pageSize.
            int start = (pageIndex - 1) * pageSize + 1;
            int end = (start + pageSize - 1);


            // All parameters, including the optional ones above, are bound before the single
            // getDataTable call.
            this.db.comm.Parameters.Add("@startDate", SqlDbType.DateTime).Value = startDate;
            this.db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;
            this.db.comm.Parameters.Add("@start", SqlDbType.Int).Value = start;
            this.db.comm.Parameters.Add("@end", SqlDbType.Int).Value = end;
            this.db.comm.Parameters.Add("@userId", SqlDbType.VarChar).Value = userId;
            return this.db.getDataTable(sql);
        }

        /// <summary>
        /// 玩家查询下单记录数量
        /// </summary>
        /// <param name="userId">玩家单号</param>
        /// <param name="lotteryPan">盘口编码</param>
        /// <param name="startDate">查询起始日期</param>
        /// <param name="endDate">查询截止日期</param>
        /// <returns></returns>
        public int loadUserLetteryBetCount(string userId, string lotteryPan, DateTime startDate, DateTime endDate) {
            // Forwards with empty type and status, which skip those filters.
            return this.loadUserLetteryBetCount(userId, "", lotteryPan, "", startDate, endDate);
        }

        public int loadUserLetteryBetCount(string userId, string lotteryType, string lotteryPan, string status, 
            DateTime startDate, DateTime endDate) {
            this.db.comm.Parameters.Clear();
            string sql = "select count(1) total from " + CTableName.GetlotteryBetTableName() + " where 1=1 ";
            if (!string.IsNullOrEmpty(status))
            {
                sql = sql + " and status=@status";
                this.db.comm.Parameters.Add("@status", SqlDbType.NVarChar).Value = status;
            }
            if(!string.IsNullOrEmpty(lotteryType))
            {
                sql += " and lottery_type=@lotteryType ";
                this.db.comm.Parameters.Add("@lotteryType", SqlDbType.VarChar).Value = lotteryType;
            }

            // lottery_pan is always part of this filter, so an empty pan matches only rows whose
            // pan is empty.
            sql = sql + " and user_id=@userId and lottery_pan=@lotteryPan and date_time between @startDate and @endDate ";
            this.db.comm.Parameters.Add("@startDate", SqlDbType.DateTime).Value = startDate;
            this.db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;
            this.db.comm.Parameters.Add("@userId", SqlDbType.VarChar).Value = userId;
            this.db.comm.Parameters.Add("@lotteryPan", SqlDbType.NChar).Value = lotteryPan;

            // COUNT always returns one row, so the scalar is a number even when nothing matches.
            return Convert.ToInt32(this.db.GetScalar(sql));
        }

        /// <summary>
        /// 查询玩家投注金额和返还金额统计
        /// </summary>
        /// <param name="userId">玩家账号</param>
        /// <param name="lotteryPan">盘口代码</param>
        /// <param name="status">是否已开</param>
        /// <param name="startDate">查询起始日期</param>
        /// <param name="endDate">查询截止日期</param>
        /// <returns></returns>
        public DataRow loadUserLotteryBetTotal(string userId, string lotteryPan, string status, DateTime startDate, DateTime endDate) {
            this.db.comm.Parameters.Clear();
            // Status is optional; user, pan and date range always apply.
            string sql = "select sum(bet_money) bet_money, sum(account) account from "
                + CTableName.GetlotteryBetTableName() + " where 1=1 ";
            if (!string.IsNullOrEmpty(status))
            {
                sql = sql + " and status=@status";
                this.db.comm.Parameters.AddWithValue("@status", status);
            }

            sql = sql + " and user_id=@userId and lottery_pan=@lotteryPan and date_time between @startDate and @endDate ";
            this.db.comm.Parameters.AddWithValue("@startDate", startDate);
            this.db.comm.Parameters.AddWithValue("@endDate", endDate);
            this.db.comm.Parameters.Add("@userId", SqlDbType.VarChar);
            this.db.comm.Parameters["@userId"].Value = userId;
            this.db.comm.Parameters.Add("@lotteryPan", SqlDbType.NChar);
            this.db.comm.Parameters["@lotteryPan"].Value = lotteryPan;

            DataTable tab = this.db.getDataTable(sql);
            // SUM over no rows still yields one row with DBNull in both columns, so callers must
            // check for DBNull; null comes back only when the table is null or empty.
            if( tab != null && tab.Rows.Count > 0 ) {
                return tab.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// 历史游戏记录统计
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public DataTable loadUserHistoryRecord(string userId, string lotteryType, string lotteryPan,
            DateTime startDate, DateTime endDate, int pageSize, int pageIndex) {

            // Every filter here is required; rows are paged newest first like loadUserLetteryBet,
            // but only the draw columns are returned.
            string sql = "select lottery_type,expect_number,open_number,date_time from (select row_number() over (order by date_time desc) as rowId, * from " +
                CTableName.GetlotteryBetTableName() + " where 1=1  and user_id=@userId and lottery_type=@lotteryType and lottery_pan=@lotteryPan and date_time between @startDate and @endDate) as c where rowId between @start and @end ";
            // The same 1-based paging: pageIndex 2 with pageSize 10 gives rows 11 to 20.
            int start = (pageIndex - 1) * pageSize + 1;
            int end = (start + pageSize - 1);

            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.AddWithValue("@startDate", startDate);
            this.db.comm.Parameters.AddWithValue("@endDate", endDate);
            this.db.comm.Parameters.Add("@start", SqlDbType.Int).Value = start;
            this.db.comm.Parameters.Add("@end", SqlDbType.Int).Value = end;
            this.db.comm.Parameters.Add("@userId", SqlDbType.VarChar).Value = userId;
            this.db.comm.Parameters.Add("@lotteryType", SqlDbType.VarChar).Value = lotteryType;
            this.db.comm.Parameters.Add("@lotteryPan", SqlDbType.NChar).Value = lotteryPan;

            return this.db.getDataTable(sql);
        }

        public int loadUserHistoryRecordCount(string userId, string lotteryType, string lotteryPan,
            DateTime startDate, DateTime endDate) {
            // Counts with the same filters as loadUserHistoryRecord, so the total matches the rows
            // it pages through.
            string sql = "select count(1) total from " + CTableName.GetlotteryBetTableName() +
                " where user_id=@userId and lottery_type=@lotteryType and lottery_pan=@lotteryPan and date_time between @startDate and @endDate ";
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@startDate", SqlDbType.DateTime).Value = startDate;
            this.db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;
            this.db.comm.Parameters.Add("@userId", SqlDbType.VarChar).Value = userId;
            this.db.comm.Parameters.Add("@lotteryType", SqlDbType.VarChar).Value = lotteryType;
            this.db.comm.Parameters.Add("@lotteryPan", SqlDbType.NChar).Value = lotteryPan;
            return Convert.ToInt32(this.db.GetScalar(sql));
        }

        /// <summary>
        /// 查询玩家的下注记录
        /// </summary>
        /// <param name="userId">玩家ID</param>
        /// <param name="lotteryType">彩种</param>
        /// <param name="lotteryPan">盘口</param>
        /// <returns></returns>
        public DataTable loadUserLotteryBet(string userId, string lotteryType, string lotteryPan) {
            // The player's newest five settled ('是') bets for one lottery type and pan.
            string sql = "select top 5 user_id,lottery_type,expect_number,open_number,date_time from " + CTableName.GetlotteryBetTableName() +
                " where user_id=@userId and lottery_type=@lotteryType and lottery_pan=@lotteryPan and status='是' order by date_time desc";
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@userId", SqlDbType.VarChar).Value = userId;
            this.db.comm.Parameters.Add("@lotteryType", SqlDbType.VarChar).Value = lotteryType;
            this.db.comm.Parameters.Add("@lotteryPan", SqlDbType.NChar).Value = lotteryPan;
            return this.db.getDataTable(sql);
        }

        /// <summary>
        /// 查询玩家的下注记录
        /// </summary>
        /// <param name="userId">玩家ID</param>
        /// <param name="lotteryType">彩种</param>
        /// <param name="lotteryPan">盘口</param>
        /// <param name="count">记录数</param>
        /// <returns></returns>
        public DataTable loadUserLotteryBet(string userId, string lotteryType, string lotteryPan, int count) {
            // count is written into the TOP clause as text; the filters and columns are those of
            // the five-row overload.
            string sql = "select top " + count + " user_id,lottery_type,expect_number,open_number,date_time from " + CTableName.GetlotteryBetTableName() +
                " where user_id=@userId and lottery_type=@lotteryType and lottery_pan=@lotteryPan and status='是' order by date_time desc";
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@userId", SqlDbType.VarChar);
            this.db.comm.Parameters["@userId"].Value = userId;
            this.db.comm.Parameters.Add("@lotteryType", SqlDbType.VarChar);
            this.db.comm.Parameters["@lotteryType"].Value = lotteryType;
            this.db.comm.Parameters.Add("@lotteryPan", SqlDbType.NChar);
            this.db.comm.Parameters["@lotteryPan"].Value = lotteryPan;
            return this.db.getDataTable(sql);
        }

        /// <summary>
        /// 随机查询10条中奖纪录
        /// </summary>
        /// <param name="lotteryType">彩种</param>
        /// <returns></returns>
        public DataTable loadLotterBet4LotteryType(int lotteryType) {
            // A lottery type of 0 is replaced by 18 before the query.
            if (lotteryType == 0)
            {
                lotteryType = 18;
            }
            // ORDER BY NEWID() gives a different random set of up to 10 rows with account above 0
            // on each call.
            string sql = "select top 10 user_id, reward from " + CTableName.GetlotteryBetTableName() +
                " where lottery_type=@lotteryType and account>0 order by NEWID()";
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@lotteryType", SqlDbType.VarChar);
            this.db.comm.Parameters["@lotteryType"].Value = lotteryType.ToString() ;

            return this.db.getDataTable(sql);
        }

        /// <summary>
        /// 查询最新中奖记录
        /// </summary>
        /// <param name="money">中奖最小金额</param>
        /// <returns></returns>
        public DataTable GetTopBetWinner(int topCount =1,int money =100)
        {
            
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@reward", SqlDbType.Money).Value = Convert.ToDecimal(money);
           
            // topCount goes into the TOP clause; with the defaults the result is the single newest
            // settled bet whose reward is at least 100.
            string sql = " select top " + topCount + " lottery_type,expect_number,user_id,bet_content,reward from " + CTableName.GetlotteryBetTableName() +
                " where status='是' and reward>=@reward order by id desc ";
 
            return this.db.getDataTable(sql);
        }

        /// <summary>
        /// 获取下注记录
        /// </summary>
        /// <param name="userId">玩家ID</param>
        /// <param name="start">分页索引开始</param>
        /// <param name="end">分页索引结束</param>
        /// <returns></returns>
        public DataTable GetBetRecord(string userId, int start, int end) {
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@start", SqlDbType.Int).Value = start;
            this.db.comm.Parameters.Add("@end", SqlDbType.Int).Value = end;
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            // start and end are inclusive row numbers, newest date_time first; 1 and 10 return the
            // player's ten latest bets.
            string sql = @"SELECT * FROM (SELECT row_number() over (order by date_time desc) as rowId, * FROM " + CTableName.GetlotteryBetTableName() + 
                "  WHERE [user_id]=@user_id) as NewTable where rowId between @start and @end ";
            return this.db.getDataTable(sql);
        }

        public int GetTotalRecordCount(string userId) {
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            // Counts all of the player's rows with no other filter, the same rows GetBetRecord
            // pages through.
            string sql = "SELECT COUNT(1) total FROM " + CTableName.GetlotteryBetTableName() +
                " WHERE [user_id]=@user_id ";
            return Convert.ToInt32(this.db.GetScalar(sql));
        }

        public DataTable GetBetRecordByID(string user_id, string orderId)
        {
            this.db.comm.Parameters.Clear();
            // Both ids are trimmed; a null argument throws before the query runs.
            this.db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = user_id.Trim();
            this.db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId.Trim();
            string sql = "select * from " + CTableName.GetlotteryBetTableName() + " where user_id=@user_id and order_id=@order_id";
            return this.db.getDataTable(sql);
        }
    }
}
