/*
 * Builds reports from the report table, whose rows carry a user_id, a date_time and money columns
 * that come both plain and with a _tuandui suffix. Every method uses the one db field: it clears
 * the shared command's parameters, adds its own, then runs its SQL through getDataTable or
 * GetScalar. The two ReportPage builders first call a count method for the total, then fetch one
 * page with ROW_NUMBER and BETWEEN. They sum that page into a subtotal footer row and add a total
 * row from a second query. Any exception in those builders is logged, and the ReportPage filled so
 * far is returned.
 */
using System;
using System.Data.SqlClient;
using System.Data.SqlTypes;
using System.Data;
using System.Collections.Generic;
using taltanor.system;
using System.Reflection;
using log4net;
using Utity.Models;
using Utity.Common;

namespace ClsDatabase
{
    public class CDBReport
    {
        /// <summary>
        /// One logger for the class, named after CDBReport; only the two ReportPage builders write
        /// to it, from their catch blocks.
        /// </summary>
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Shared by every method, so one query's parameters stay on db.comm until the next method
        /// clears them. Calls on one instance must not interleave. A helper called while parameters
        /// are being added wipes them, which is why the page builders call their count method
        /// first.
        /// </summary>
        public manageDB db = new manageDB();

        /// <summary>
        /// 月查询 按照月份，自然月，时间段等查询条件进行查询
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public DataTable loadMonthReportByUserId(string userId, string startDate, string endDate)
        {
            // An aggregate without GROUP BY, so the query yields one row even when nothing
            // matches, and betMoney is then NULL. BETWEEN includes both bounds.
            string strSql = "SELECT SUM(bet) betMoney FROM [report] WHERE [user_id]=@userId AND date_time BETWEEN @startDate AND @endDate";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@userId", userId);
            db.comm.Parameters.AddWithValue("@startDate", startDate);
            db.comm.Parameters.AddWithValue("@endDate", endDate);
            return db.getDataTable(strSql);
        }

        /// <summary>
        /// 返点查询 按照月份，自然月，时间段等查询条件进行查询
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public DataTable loadUserReportByUserId(string userId, string startDate, string endDate)
        {
            // The same one-row aggregate as the month query over more columns; each sum is NULL
            // when the user has no row in the range.
            string strSql = "SELECT SUM(chongzhi) AS chongzhi,SUM(tixian) AS tixian,SUM(bet) AS bet,SUM(caijin) AS caijin,SUM(acount) AS acount,SUM(return_point) AS return_point"
                + ",SUM(return_point_tuandui) AS return_point_tuandui"
                + " FROM [report] WHERE [user_id]=@user_id AND date_time BETWEEN @startDate AND @endDate";

            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@startDate", startDate);
            db.comm.Parameters.AddWithValue("@endDate", endDate);
            return db.getDataTable(strSql);
        }

        /// <summary>
        /// Pages the bet sums of all users in the range, one row per user_id, numbered by user_id;
        /// loadMonthReportCount gives the matching number of rows.
        /// </summary>
        public DataTable loadMonthReport(string startDate, string endDate, int page, int pageSize)
        {
            // Page 3 with pageSize 20 gives start 41 and end 60, and BETWEEN keeps both ends, so
            // the page has 20 rows.
            int start = (page - 1) * pageSize + 1;
            int end = (page - 1) * pageSize + pageSize;
            // isnull(user_id,'')<>'' drops rows whose user_id is NULL or empty before grouping, so
            // they never get a rowId.
            string strSql = @"select * from (select row_number() over(order by user_id) as rowId, 
                                user_id, sum(bet) betMoney from report where isnull(user_id,'')<>'' and 
                                date_time between @startDate and @endDate group by user_id) as c where rowId between @start and @end ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@startDate", startDate);
            db.comm.Parameters.AddWithValue("@endDate", endDate);
            db.comm.Parameters.AddWithValue("@start", start);
            db.comm.Parameters.AddWithValue("@end", end);
            DataTable dt = db.getDataTable(strSql);
            // A page past the end comes back as null rather than as an empty table.
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt;
            }
            return null;
        }

        public int loadMonthReportCount(string startDate, string endDate)
        {
            // Counts the same non-empty user_id groups that loadMonthReport numbers, so 45 users
            // with pageSize 20 make pages of rowIds 1 to 20, 21 to 40 and 41 to 45.
            string strSql = "SELECT COUNT(1) FROM (SELECT user_id from report where isnull(user_id,'')<>'' and date_time between @startDate and @endDate group by user_id) as c ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@startDate", startDate);
            db.comm.Parameters.AddWithValue("@endDate", endDate);
            return Convert.ToInt32(db.GetScalar(strSql));
        }

        /// <summary>
        /// Returns the user's report row for today, or null when there is none.
        /// </summary>
        public DataRow loadTodayReport(string userId)
        {
            // Builds today's local date as text with a 00:00:00.000 time, so the equality below
            // matches only a row stamped exactly at today's midnight; a row with any other time of
            // day is not found.
            string reportDate = DateTime.Today.ToString("yyyy-MM-dd");
            reportDate += " 00:00:00.000";
            string strSql = "select * from report where user_id=@userId and date_time=@reportDate ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@userId", userId);
            db.comm.Parameters.AddWithValue("@reportDate", reportDate);
            DataTable dt = db.getDataTable(strSql);
            if (dt != null && dt.Rows.Count > 0)
            {
                // Only the first matching row is returned if several share that date_time.
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// 网站管理员盈亏统计
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public int loadReportCount(string userId, DateTime startDate, DateTime endDate, string searchUserId = null)
        {
            // Counts the members loadUserReoports lists: userId and its direct members, without
            // is_xuxian ones, and only searchUserId when one is given.
            string strSql = @"SELECT COUNT(1) FROM (SELECT a.user_id FROM [report] AS a INNER JOIN [user] AS b ON a.user_id=b.user_id WHERE (user_up=@userId OR a.user_id=@userId) AND b.is_xuxian='否' AND isnull(a.user_id,'')<>'' AND a.date_time BETWEEN @start AND @end ";
            db.comm.Parameters.Clear();
            // The optional filter is appended before GROUP BY so it lands in the WHERE;
            // loadUserReoports appends in the same order, so its pages and this count cover the
            // same groups.
            if (!string.IsNullOrEmpty(searchUserId))
            {
                strSql += " AND a.user_id=@searchUserId ";
                db.comm.Parameters.AddWithValue("@searchUserId", searchUserId);
            }
            strSql += "GROUP BY a.user_id ) AS c";
            db.comm.Parameters.AddWithValue("@start", startDate);
            db.comm.Parameters.AddWithValue("@end", endDate);
            db.comm.Parameters.AddWithValue("@userId", userId);
            // COUNT over the grouped subquery gives 0, not NULL, when no group matches, so
            // Convert.ToInt32 gets a number.
            return Convert.ToInt32(db.GetScalar(strSql));
        }

        /// <summary>
        /// Feeds the total footer row of loadUserReoports: the sums over rows of users whose
        /// user_up is userId, with no is_xuxian filter and without userId's own rows. The query
        /// yields one row, with NULL sums when nothing matches.
        /// </summary>
        public DataTable loadReportTotal(string userId, DateTime startDate, DateTime endDate)
        {
            string strSql = @"SELECT SUM(chongzhi_tuandui) chongzhi,SUM(a.tixian_tuandui) tixian, 
                        SUM(return_point) return_point, SUM(return_point_tuandui) return_point_tuandui, SUM(return_point_other) return_point_other, SUM(bet_tuandui) betMoney,SUM(acount_tuandui) AS betAcount
                        FROM report AS a LEFT JOIN [user] AS b ON a.user_id=b.user_id WHERE user_up=@userId AND a.date_time BETWEEN @startDate AND @endDate ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@startDate", startDate);
            db.comm.Parameters.AddWithValue("@endDate", endDate);
            db.comm.Parameters.AddWithValue("@userId", userId);
            return db.getDataTable(strSql);
        }

        /// <summary>
        /// Builds one page of per-user sums for userId and its direct members, and a footer with a
        /// page subtotal row and a total row.
        /// </summary>
        public ReportPage loadUserReoports(string userId, string searchUserId, DateTime startDate, DateTime endDate, int pageSize, int pageIndex)
        {
            ReportPage rp = new ReportPage();
            try
            {
                // Runs before any page parameter is added, because loadReportCount clears and
                // refills the shared parameter collection.
                int total = loadReportCount(userId, startDate, endDate, searchUserId);
                // Inner query groups report rows per user_id and numbers the groups by user_id;
                // the middle keeps the rowIds of this page; the outer joins [user] again only to
                // add user_type.
                string strSql = @"select m.*,n.user_type from (select * from (select row_number() over(order by a.user_id) as rowId, a.user_id, 
                        sum(chongzhi_tuandui) chongzhi, sum(a.tixian_tuandui) tixian, 
                        sum(a.return_point) return_point, 
                        sum(a.return_point_tuandui) return_point_tuandui, sum(a.return_point_other) return_point_other, 
                        SUM(a.bet_tuandui) betMoney, SUM(a.acount_tuandui) as betAcount 
                        from report as a inner join [user] as b on a.user_id=b.user_id where (user_up=@userId or a.user_id=@userId) 
                        and b.is_xuxian='否' and isnull(a.user_id,'')<>'' ";
                db.comm.Parameters.Clear();
                if (!string.IsNullOrEmpty(searchUserId))
                {
                    strSql += " and a.user_id=@searchUserId ";
                    db.comm.Parameters.AddWithValue("@searchUserId", searchUserId);
                }
                // The date range follows the optional user filter so both stay in the WHERE ahead
                // of GROUP BY.
                strSql += " and a.date_time between @startDate and @endDate group by a.user_id) as c where rowId between @start and @end) as m inner join [user] as n on m.user_id=n.user_id and n.is_xuxian='否' ";
                // Same page bounds as loadMonthReport: page 2 with pageSize 15 gives rowIds 16 to
                // 30.
                int start = (pageIndex - 1) * pageSize + 1;
                int end = (pageIndex - 1) * pageSize + pageSize;
                db.comm.Parameters.AddWithValue("@userId", userId);
                db.comm.Parameters.AddWithValue("@startDate", startDate);
                db.comm.Parameters.AddWithValue("@endDate", endDate);
                db.comm.Parameters.Add("@start", SqlDbType.Int).Value = start;
                db.comm.Parameters.Add("@end", SqlDbType.Int).Value = end;
                DataTable dt = db.getDataTable(strSql);
                List<ReportView> rows = new List<ReportView>();
                List<ReportView> footer = new List<ReportView>();

                // With no rows on the page, rows and footer stay empty and no total query runs,
                // but total, pageindex and totalpage are still set below.
                if (dt != null && dt.Rows.Count > 0)
                {
                    #region page total
                    decimal chongzhi = 0;
                    decimal tixian = 0;
                    decimal returnPoint = 0, returnPointTuanDui = 0, returnPointOther = 0, betmoney = 0, betAcount = 0;
                    // Each row's sums go both into its ReportView and into the running page
                    // totals.
                    foreach (DataRow dr in dt.Rows)
                    {
                        ReportView rv = new ReportView();
                        rv.id = dr["user_id"].ToString();
                        rv.userId = dr["user_id"].ToString();
                        rv.userTypeName = Function.getUserTypeName(dr["user_type"].ToString());
                        rv.chongzhi = Convert.ToDecimal(dr["chongzhi"]);
                        rv.tixian = Convert.ToDecimal(dr["tixian"]);
                        rv.returnPoint = Convert.ToDecimal(dr["return_point"]);
                        rv.returnPointTuanDui = Convert.ToDecimal(dr["return_point_tuandui"]);
                        rv.returnPointOther = Convert.ToDecimal(dr["return_point_other"]);
                        rv.betMoney = Convert.ToDecimal(dr["betMoney"]);
                        rv.betAcount = Convert.ToDecimal(dr["betAcount"]);
                        rows.Add(rv);

                        chongzhi += rv.chongzhi;
                        tixian += rv.tixian;
                        returnPoint += rv.returnPoint;
                        returnPointTuanDui += rv.returnPointTuanDui;
                        returnPointOther += rv.returnPointOther;
                        betmoney += rv.betMoney;
                        betAcount += rv.betAcount;
                    }
                    // The subtotal row has no id or userId, only its label and the sums of this
                    // page's rows.
                    ReportView subtotal = new ReportView();
                    subtotal.userTypeName = "小计";
                    subtotal.chongzhi = chongzhi;
                    subtotal.tixian = tixian;
                    subtotal.returnPoint = returnPoint;
                    subtotal.returnPointTuanDui = returnPointTuanDui;
                    subtotal.returnPointOther = returnPointOther;
                    subtotal.betMoney = betmoney;
                    subtotal.betAcount = betAcount;
                    footer.Add(subtotal);
                    #endregion
                    // Runs after the page query has been read, so its Clear of the shared
                    // parameters no longer matters.
                    DataTable totalTable = loadReportTotal(userId, startDate, endDate);

                    if (totalTable != null && totalTable.Rows.Count > 0)
                    {
                        DataRow dr = totalTable.Rows[0];
                        #region whole
                        ReportView reportView = new ReportView();
                        reportView.userTypeName = "总计";
                        // The total query yields one row with NULL sums when nothing matched, so
                        // each NULL becomes 0 here.
                        reportView.chongzhi = DBNull.Value == dr["chongzhi"] ? 0 : Convert.ToDecimal(dr["chongzhi"]);
                        reportView.tixian = DBNull.Value == dr["tixian"] ? 0 : Convert.ToDecimal(dr["tixian"]);
                        reportView.returnPoint = DBNull.Value == dr["return_point"] ? 0 : Convert.ToDecimal(dr["return_point"]);
                        reportView.returnPointTuanDui = DBNull.Value == dr["return_point_tuandui"] ? 0 : Convert.ToDecimal(dr["return_point_tuandui"]);
                        reportView.returnPointOther = DBNull.Value == dr["return_point_other"] ? 0 : Convert.ToDecimal(dr["return_point_other"]);
                        reportView.betMoney = DBNull.Value == dr["betMoney"] ? 0 : Convert.ToDecimal(dr["betMoney"]);
                        reportView.betAcount = DBNull.Value == dr["betAcount"] ? 0 : Convert.ToDecimal(dr["betAcount"]);
                        footer.Add(reportView);
                        #endregion
                    }
                    
                }

                rp.rows = rows;
                rp.footer = footer;
                rp.total = total;
                rp.pageindex = pageIndex;
                // Rounds up: total 45 with pageSize 20 gives 45 % 20 = 5, so 45 / 20 + 1 = 3
                // pages, while total 40 gives exactly 2. A pageSize of 0 throws here, so the catch
                // returns rp with every field but totalpage set.
                rp.totalpage = total % pageSize != 0 ? (total / pageSize + 1) : (total / pageSize);
                return rp;
            }
            catch (Exception e)
            {
                // The exception is only logged; the caller cannot tell a failed query from an
                // empty result except by what rp holds.
                log.Error(e);
            }
            return rp;
        }

        #region 用户主页报表统计

        /// <summary>
        /// 按照时间范围以及用户名统计数据
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="beginDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public DataTable GetUserAnalysisById(string userId, string beginDate, string endDate)
        {
            // Like loadUserReportByUserId but without return_point_tuandui; one row, with NULL
            // sums when nothing matches.
            string sql = "select sum(chongzhi) as chongzhi,sum(tixian) as tixian,sum(bet) as bet,sum(caijin) as caijin,sum(acount) as acount,sum(return_point) as return_point from report where [user_id]=@user_id and date_time between @beginDate AND @endDate;";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@beginDate", beginDate);
            db.comm.Parameters.AddWithValue("@endDate", endDate);
            return db.getDataTable(sql);
        }

        #endregion

        /// <summary>
        /// 加载代理团队报表统计
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public DataRow loadEveryDayReportTotal(string userId, DateTime startDate, DateTime endDate)
        {
            // Sums the _tuandui columns over userId's own rows in the range, not over its members'
            // rows, under the column names loadUserEveryDayReport reads for its total row.
            string strSql = @"select sum(chongzhi_tuandui) chongzhi,sum(tixian_tuandui) tixian, 
                        sum(return_point_tuandui) return_point,SUM(bet_tuandui) betMoney,SUM(acount_tuandui) as betAcount,sum([caijin_tuandui]) as caijin_tuandui,
                        sum([fenhong_tuandui]) as fenhong_tuandui from [report] where user_id=@userId and date_time between @startDate and @endDate";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@startDate", SqlDbType.DateTime).Value = startDate;
            db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;
            db.comm.Parameters.Add("@userId", SqlDbType.NVarChar).Value = userId;
            DataTable dt = db.getDataTable(strSql);
            // The aggregate yields a row even with no matches, so null comes back only when no
            // table or row does.
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }


        /// <summary>
        /// 加载用户会员每日报表
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public int loadUserEveryDayReportCount(string userId, DateTime startDate, DateTime endDate)
        {
            // Counts the user's report rows one by one, not grouped, so loadUserEveryDayReport
            // pages over individual rows.
            string strSql = @"SELECT COUNT(1) total FROM [report] WHERE [user_id]=@userId AND date_time BETWEEN @startDate AND @endDate";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@startDate", SqlDbType.DateTime).Value = startDate;
            db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;
            db.comm.Parameters.Add("@userId", SqlDbType.NVarChar).Value = userId;
            return Convert.ToInt32(db.GetScalar(strSql));
        }

        /// <summary>
        /// 加载用户会员每日报表
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public ReportPage loadUserEveryDayReport(string userId, DateTime startDate, DateTime endDate, int pageSize, int pageIndex)
        {
            // When the count is 0 or an exception is caught, rows, footer and total are left
            // unset.
            ReportPage rp = new ReportPage();
            try
            {
                // Counted before the page parameters are added, since the count clears the shared
                // collection.
                int total = loadUserEveryDayReportCount(userId, startDate, endDate);
                // With no rows counted, the page query and both totals are skipped.
                if (total > 0)
                {
                    int start = (pageIndex - 1) * pageSize + 1;
                    int end = (pageIndex - 1) * pageSize + pageSize;
                    db.comm.Parameters.Clear();
                    // Rows are numbered newest date_time first, so page 1 holds the latest rows,
                    // and the final ORDER BY lists that page oldest first. With 45 rows and
                    // pageSize 20, page 1 shows rowIds 1 to 20, the 20 newest rows, in ascending
                    // date.
                    string strSql = @"select * from (select row_number() over(order by r.date_time desc) as rowId, r.*,b.user_type from report r inner join [user] as b
                            on r.user_id=b.user_id and r.user_id=@userId and b.is_xuxian='否' and r.date_time between @startDate and @endDate) as c where c.rowId between @start and @end order by date_time ";
                    db.comm.Parameters.AddWithValue("@userId", userId);
                    db.comm.Parameters.AddWithValue("@startDate", startDate);
                    db.comm.Parameters.AddWithValue("@endDate", endDate);
                    db.comm.Parameters.Add("@start", SqlDbType.Int).Value = start;
                    db.comm.Parameters.Add("@end", SqlDbType.Int).Value = end;
                    DataTable dt = db.getDataTable(strSql);
                    List<ReportView> rows = new List<ReportView>();
                    List<ReportView> footer = new List<ReportView>();

                    if (dt != null && dt.Rows.Count > 0)
                    {
                        #region page total
                        decimal chongzhi = 0;
                        decimal tixian = 0;
                        decimal returnPoint = 0, betmoney = 0, betAcount = 0, caijin = 0, fenhong = 0;
                        foreach (DataRow dr in dt.Rows)
                        {
                            ReportView rv = new ReportView();
                            rv.id = dr["user_id"].ToString();
                            rv.userId = dr["user_id"].ToString();
                            rv.userTypeName = Function.getUserTypeName(dr["user_type"].ToString());
                            // Each row shows the team columns that the footer sums below.
                            rv.chongzhi = Convert.ToDecimal(dr["chongzhi_tuandui"]);
                            rv.tixian = Convert.ToDecimal(dr["tixian_tuandui"]);
                            rv.returnPoint = Convert.ToDecimal(dr["return_point_tuandui"]);
                            rv.betMoney = Convert.ToDecimal(dr["bet_tuandui"]);
                            rv.betAcount = Convert.ToDecimal(dr["acount_tuandui"]);
                            rv.caijin_tuandui = Convert.ToDecimal(dr["caijin_tuandui"]);
                            rv.fenhong_tuandui = Convert.ToDecimal(dr["fenhong_tuandui"]);
                            // Keeps only the date part as yyyy-MM-dd text, after parsing the
                            // column's string form back into a DateTime.
                            rv.dateTime = DateTime.Parse(dr["date_time"].ToString()).ToString("yyyy-MM-dd");

                            rows.Add(rv);

                            chongzhi += Convert.ToDecimal(dr["chongzhi_tuandui"]);
                            tixian += Convert.ToDecimal(dr["tixian_tuandui"]);
                            returnPoint += Convert.ToDecimal(dr["return_point_tuandui"]);
                            betmoney += Convert.ToDecimal(dr["bet_tuandui"]);
                            betAcount += Convert.ToDecimal(dr["acount_tuandui"]);
                            caijin += Convert.ToDecimal(dr["caijin_tuandui"]);
                            fenhong += Convert.ToDecimal(dr["fenhong_tuandui"]);
                        }
                        // The subtotal covers only this page's rows; the second footer row covers
                        // the whole range through loadEveryDayReportTotal.
                        ReportView subtotal = new ReportView();
                        subtotal.userTypeName = "本页小计";
                        subtotal.chongzhi = chongzhi;
                        subtotal.tixian = tixian;
                        subtotal.returnPoint = returnPoint;
                        subtotal.betMoney = betmoney;
                        subtotal.betAcount = betAcount;
                        subtotal.caijin_tuandui = caijin;
                        subtotal.fenhong_tuandui = fenhong;
                        footer.Add(subtotal);
                        #endregion
                        // Reached only when the page has rows, so the range holds at least one of
                        // the user's report rows.
                        DataRow totalRow = loadEveryDayReportTotal(userId, startDate, endDate);

                        if (totalRow != null)
                        {
                            #region whole
                            ReportView reportView = new ReportView();
                            reportView.userTypeName = "总合计";
                            reportView.chongzhi = Convert.ToDecimal(totalRow["chongzhi"]);
                            reportView.tixian = Convert.ToDecimal(totalRow["tixian"]);
                            reportView.returnPoint = Convert.ToDecimal(totalRow["return_point"]);
                            reportView.betMoney = Convert.ToDecimal(totalRow["betMoney"]);
                            reportView.betAcount = Convert.ToDecimal(totalRow["betAcount"]);
                            reportView.caijin_tuandui = Convert.ToDecimal(totalRow["caijin_tuandui"]);
                            reportView.fenhong_tuandui = Convert.ToDecimal(totalRow["fenhong_tuandui"]);
                            footer.Add(reportView);
                            #endregion
                        }
                    }
                    // Only rows, footer and total are set; pageindex and totalpage stay unset
                    // here.
                    rp.rows = rows;
                    rp.footer = footer;
                    rp.total = total;
                }
                return rp;
            }
            catch (Exception e)
            {
                log.Error(e);
            }
            return rp;
        }

        /// <summary>
        /// 根据用户名统计用户的总存款金额
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public double GetUserTotalDepositMoneyByID(string userId)
        {
            string strSql = "SELECT ISNULL(SUM(chongzhi), 0) FROM [report] WHERE [user_id]=@userId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@userId", SqlDbType.NVarChar).Value = userId;
            return Convert.ToDouble(db.GetScalar(strSql));
        }

        /// <summary>
        /// 统计用户报表
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public DataTable GetUserReportByID(string userId, DateTime startDate, DateTime endDate)
        {
            db.comm.Parameters.Clear();
            // cnt is the number of matching rows, so a caller can tell an empty range, with cnt 0
            // and every sum NULL, from sums that are really zero.
            string strSql = @"SELECT COUNT(*) AS cnt,SUM([bet]) AS bet
                           ,SUM([bet_tuandui]) AS [bet_tuandui]
                           ,SUM([return_point]) AS [return_point]
                           ,SUM([return_point_tuandui]) AS [return_point_tuandui]
                           ,SUM([acount]) AS [acount]
                           ,SUM([acount_tuandui]) AS [acount_tuandui]
                           ,SUM([return_point_other]) AS [return_point_other]
                           ,SUM([return_point_other_tuandui]) AS [return_point_other_tuandui]
                           ,SUM([chongzhi]) AS [chongzhi]
                           ,SUM([chongzhi_tuandui]) AS [chongzhi_tuandui]
                           ,SUM([tixian]) AS [tixian]
                           ,SUM([tixian_tuandui]) AS [tixian_tuandui]
                           ,SUM([caijin]) AS [caijin]
                           ,SUM([caijin_tuandui]) AS [caijin_tuandui]
                           ,SUM([fenhong_tuandui]) AS [fenhong_tuandui] FROM [report] 
                           WHERE [user_id]=@user_id AND date_time BETWEEN @startDate AND @endDate";
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@startDate", SqlDbType.DateTime).Value = startDate;
            db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;

            return db.getDataTable(strSql);
        }


        #region 会员充值分析统计

        /// <summary>
        /// 会员充值分析统计，好友统计
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataTable AnalysisUserDepositSum(string user_id, int pageSize)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            // Lists up to pageSize users whose recommend_user_id is user_id, each given a rowId
            // counted from the newest user date_time. Bet, chongzhi and acount are summed over all
            // of that user's report rows with no date limit. LEFT JOIN keeps users with no report
            // rows, whose sums are NULL; pageSize goes into the TOP text, not into a parameter.
            string sql = "SELECT top " + pageSize + " * FROM (SELECT ROW_NUMBER() OVER (ORDER BY date_time DESC) AS rowId,* FROM (SELECT a.user_id,a.date_time ,a.chongzhi_times,chongzhi,bet,acount FROM [user] AS a "
                    + " LEFT JOIN (SELECT user_id,SUM(bet) AS bet,SUM(chongzhi) AS chongzhi,SUM(acount) AS acount FROM [report] GROUP BY user_id) AS b ON a.user_id=b.user_id WHERE recommend_user_id=@user_id) AS d) AS c ";
            return db.getDataTable(sql);
        }


        #endregion
    }
}
