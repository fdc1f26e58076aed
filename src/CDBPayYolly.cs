/*
 * Data access for the pay_yolly order table, plus a cached lookup of merchant keys read from the
 * bank table. Every method runs its SQL through the one manageDB held in db, and clears that
 * command's parameters first so values from an earlier call never reach the next query. Orders are
 * written by saveYolly and read one at a time or as a list. updateYolly moves RSPSTATUS from 1 to
 * 2, removeYollyOutOfTime from 1 to -1, and reOpenYolly from -1 back to 1. The three loadPayYolly*
 * methods apply the same filter on member, status and day range to return paged rows, a row count
 * and an amount total.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace ClsDatabase
{
    public class CDBPayYolly
    {
        /// <summary>
        /// Each instance owns one manageDB, and every method below reuses its comm object. Calls
        /// made on one instance from two threads would share that command's parameter list.
        /// </summary>
        private taltanor.system.manageDB db = new taltanor.system.manageDB();

        /// <summary>
        /// Shared by every instance; read and reloaded under symObj.
        /// </summary>
        public static Dictionary<string, string> ht = new Dictionary<string, string>();

        /// <summary>
        /// Lock that guards ht and last_update_time. getYollyKey holds it for the whole
        /// check-and-reload, including the database query.
        /// </summary>
        static object symObj = new object();

        /// <summary>
        /// Time of the last reload. It starts when the type is initialized, but an empty ht forces
        /// a reload anyway, so the first lookup always queries.
        /// </summary>
        static DateTime last_update_time = DateTime.Now;

        /// <summary>
        /// Returns the Mer_key for a merchant code, or null. Lookups are served from ht while it is
        /// under five minutes old. A stale cache, or any code not found in it, clears ht and
        /// reloads every matching bank row, so repeated lookups of an unknown code each reach the
        /// database.
        /// </summary>
        public string getYollyKey(string yollyId)
        {
            // Null or empty input returns null without touching the cache. Other input is trimmed
            // so it can match the trimmed keys stored in ht.
            if (string.IsNullOrEmpty(yollyId))
            {
                return null;
            }
            yollyId = yollyId.Trim();
            
            // Age is measured before the lock is taken. Example: after a reload 3 minutes ago a
            // cached code returns at once, while at 6 minutes the same code triggers a reload.
            TimeSpan ts = DateTime.Now - last_update_time;
            lock (symObj)
            {
                if (ts.TotalMinutes < 5 && ht.Count > 0 && ht.ContainsKey(yollyId))
                {
                    return ht[yollyId];
                }
                // The cache is cleared and the clock reset before the query runs. If the query
                // then returns no rows, ht stays empty and the next call reloads again.
                ht.Clear();
                last_update_time = DateTime.Now;

                string sql = @"select Mer_code, Mer_key from bank where payment_system='zhipay' ";
                db.comm.Parameters.Clear();
                DataTable dt = db.getDataTable(sql);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows)
                    {
                        // Keys and values are trimmed. When two rows share a Mer_code, the first
                        // row returned keeps its key and later ones are skipped, since Add would
                        // throw on a duplicate.
                        string key = dr["Mer_code"].ToString().Trim();
                        string val = dr["Mer_key"].ToString().Trim();
                        if (!ht.ContainsKey(key))
                        {
                            ht.Add(key, val);
                        }
                    }
                    string found;
                    // After a reload the requested code may still be absent, which gives null.
                    if (ht.TryGetValue(yollyId, out found))
                    {
                        return found;
                    }
                    return null;
                }

                return null;
            }
        }


        /// <summary>
        /// 保存支行订单
        /// </summary>
        public void saveYolly(string ID, string YOLLYID, string YOLLYCODE, string YOLLYFLOW, string YOLLYTIME, string RSPCODE,
            string RSPDESC, string RSPFLOWNUMBER, string PRETRADECODE, string PAYMENTNAME,string PAYMENTAMOUNT,
            string PAYPRODUCTTYPECODE, string RSPSTATUS, string REMARK, string PEYMENTDATETIME, string REFUNDAMOUNT, string REFUNDDATETIME)
        {
            // DATE_TIME is stamped here from the local clock as yyyy-MM-dd HH:mm:ss rather than
            // taken from the caller. removeYollyOutOfTime and the date filters all compare against
            // this column.
            string DATE_TIME = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            string sql = @"insert into pay_yolly(ID, YOLLYID, YOLLYCODE, YOLLYFLOW, YOLLYTIME, RSPCODE, RSPDESC,
                            RSPFLOWNUMBER, PRETRADECODE, PAYMENTNAME, PAYMENTAMOUNT, PAYPRODUCTTYPECODE,
                            RSPSTATUS, REMARK, PEYMENTDATETIME, REFUNDAMOUNT, REFUNDDATETIME,DATE_TIME) 
                        values(@ID, @YOLLYID, @YOLLYCODE, @YOLLYFLOW, @YOLLYTIME, @RSPCODE, @RSPDESC,
                             @RSPFLOWNUMBER, @PRETRADECODE, @PAYMENTNAME, @PAYMENTAMOUNT, @PAYPRODUCTTYPECODE,
                             @RSPSTATUS, @REMARK, @PEYMENTDATETIME, @REFUNDAMOUNT, @REFUNDDATETIME, @DATE_TIME)";
            // All 18 values, including RSPSTATUS, are bound as strings exactly as passed. The
            // method sets no status of its own, so the caller decides the starting state that the
            // status updates look for.
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ID", ID);
            db.comm.Parameters.AddWithValue("@YOLLYID", YOLLYID);
            db.comm.Parameters.AddWithValue("@YOLLYCODE", YOLLYCODE);
            db.comm.Parameters.AddWithValue("@YOLLYFLOW", YOLLYFLOW);
            db.comm.Parameters.AddWithValue("@YOLLYTIME", YOLLYTIME);
            db.comm.Parameters.AddWithValue("@RSPCODE", RSPCODE);
            db.comm.Parameters.AddWithValue("@RSPDESC", RSPDESC);
            db.comm.Parameters.AddWithValue("@RSPFLOWNUMBER", RSPFLOWNUMBER);
            db.comm.Parameters.AddWithValue("@PRETRADECODE", PRETRADECODE);
            db.comm.Parameters.AddWithValue("@PAYMENTNAME", PAYMENTNAME);
            db.comm.Parameters.AddWithValue("@PAYMENTAMOUNT", PAYMENTAMOUNT);
            db.comm.Parameters.AddWithValue("@PAYPRODUCTTYPECODE", PAYPRODUCTTYPECODE);
            db.comm.Parameters.AddWithValue("@RSPSTATUS", RSPSTATUS);
            db.comm.Parameters.AddWithValue("@REMARK", REMARK);
            db.comm.Parameters.AddWithValue("@PEYMENTDATETIME", PEYMENTDATETIME);
            db.comm.Parameters.AddWithValue("@REFUNDAMOUNT", REFUNDAMOUNT);
            db.comm.Parameters.AddWithValue("@REFUNDDATETIME", REFUNDDATETIME);
            db.comm.Parameters.AddWithValue("@DATE_TIME", DATE_TIME);
            db.excuteSQL(sql);
        }


        /// <summary>
        /// Returns the first row whose RSPFLOWNUMBER matches, or null when none does. With several
        /// matches, the row returned is whichever the database yields first.
        /// </summary>
        public DataRow getYolly(string RSPFLOWNUMBER)//取某一笔
        {
            string sql = @"select * from pay_yolly where RSPFLOWNUMBER=@RSPFLOWNUMBER ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@RSPFLOWNUMBER", RSPFLOWNUMBER);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// 加载支行的值
        /// </summary>
        /// <returns></returns>
        public DataTable loadYollys()
        {
            // Returns every row at RSPSTATUS 1, the state that updateYolly and
            // removeYollyOutOfTime act on. An empty result comes back as null, not as an empty
            // table.
            string sql = @"select * from pay_yolly where RSPSTATUS=1";
            db.comm.Parameters.Clear();
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt;
            }
            return null;
        }

        /// <summary>
        /// 订单成功
        /// </summary>
        /// <param name="RSPFLOWNUMBER"></param>
        public void updateYolly(string RSPFLOWNUMBER)
        {
            // The RSPSTATUS='1' guard makes this a one-way step. A row already at 2, or moved to
            // -1 by removeYollyOutOfTime, is left alone, and repeating the call changes nothing.
            string sql = @"update pay_yolly set RSPSTATUS='2' where RSPSTATUS='1' and RSPFLOWNUMBER=@RSPFLOWNUMBER ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@RSPFLOWNUMBER", RSPFLOWNUMBER);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 除非异常可以重开订单
        /// </summary>
        /// <param name="RSPFLOWNUMBER"></param>
        public void reOpenYolly(string RSPFLOWNUMBER)
        {
            // Only rows at -1 return to 1. Their DATE_TIME is not refreshed, so the next
            // removeYollyOutOfTime run can expire them again unless updateYolly moves them to 2
            // first.
            string sql = @"update pay_yolly set RSPSTATUS='1' where RSPSTATUS='-1' and RSPFLOWNUMBER=@RSPFLOWNUMBER ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@RSPFLOWNUMBER", RSPFLOWNUMBER);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 去除超时的支付
        /// </summary>
        /// <param name="minute">超时时长</param>
        public void removeYollyOutOfTime(int minute)
        {
            // Timeouts of 5 minutes or less are raised to 5, so minute=2 still uses 5 while
            // minute=30 uses 30.
            if(minute<=5)
            {
                minute = 5;
            }
            // The cutoff uses the same format saveYolly writes to DATE_TIME. With minute=30, rows
            // at status 1 created more than 30 minutes ago become -1.
            string outOfTime = DateTime.Now.AddMinutes(-minute).ToString("yyyy-MM-dd HH:mm:ss");
            string sql = @"update pay_yolly set RSPSTATUS='-1' where RSPSTATUS='1' and DATE_TIME < @outOfTime ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@outOfTime", outOfTime);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 加载会员上分的记录统计
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="yollyStatus">支行订单状态，0已创建（定单未完成）、1 成功、-1 失败 、9 已退款</param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public List<PayYollyEntry> loadPayYollysTotal(string userId, string yollyStatus, string startDate, string endDate)
        {
            // Each PAYMENTAMOUNT is cast to DECIMAL(20,2) before summing, and a value the database
            // cannot convert fails the whole query.
            string sql = @"select sum(CAST(PAYMENTAMOUNT AS DECIMAL(20,2))) total from pay_yolly where 1=1 ";
            // Missing dates default to today, and each date then gets a start-of-day or end-of-day
            // time so that BETWEEN covers whole days. Example: both dates empty gives today
            // 00:00:00 to today 23:59:59. A date passed with its own time part would end up
            // carrying two.
            if (string.IsNullOrEmpty(startDate))
            {
                startDate = DateTime.Today.ToString("yyyy-MM-dd");
            }
            if (string.IsNullOrEmpty(endDate))
            {
                endDate = DateTime.Today.ToString("yyyy-MM-dd");
            }
            startDate = startDate + " 00:00:00";
            endDate = endDate + " 23:59:59";
            // Parameters are cleared before the optional filters add theirs. Only filters whose
            // arguments are non-empty add both their SQL text and their parameter, which keeps the
            // two in step.
            db.comm.Parameters.Clear();
            if (!string.IsNullOrEmpty(userId))
            {
                sql += " and PAYMENTNAME=@userId ";
                db.comm.Parameters.AddWithValue("@userId", userId);
            }
            if (!string.IsNullOrEmpty(yollyStatus))
            {
                sql += " and RSPSTATUS=@yollyStatus ";
                db.comm.Parameters.AddWithValue("@yollyStatus", yollyStatus);
            }
            sql += " and DATE_TIME between @startDate and @endDate";
            db.comm.Parameters.AddWithValue("@startDate", startDate);
            db.comm.Parameters.AddWithValue("@endDate", endDate);

            DataTable dt = db.getDataTable(sql);

            // With no matching rows SUM yields NULL, whose ToString is empty, so total stays "0".
            string total = "0";
            if (dt != null && dt.Rows.Count > 0)
            {
                string v = dt.Rows[0]["total"].ToString();
                if (!string.IsNullOrEmpty(v))
                {
                    total = v;
                }
            } 
            // The result is a one-element list using the same type loadPayYollys returns. Its
            // entry carries only the total and the label 总计; every other field stays null.
            List<PayYollyEntry> model = new List<PayYollyEntry>();
            PayYollyEntry entry = new PayYollyEntry();
            entry.PAYMENTAMOUNT = total;
            entry.PAYMENTNAME = "总计";
            model.Add(entry);
            return model;
        }

        /// <summary>
        /// 加载会员上分的记录
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="yollyStatus">支行订单状态，0已创建（定单未完成）、1 成功、-1 失败 、9 已退款</param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public List<PayYollyEntry> loadPayYollys(string userId, string yollyStatus, string startDate, string endDate, int pageIndex, int pageSize)
        {
            // Numbers the matching rows newest DATE_TIME first and keeps the requested page. The
            // inner select opened here is closed by the outer select appended after the filters.
            string sql = @"select * from ( select row_number() over (order by DATE_TIME desc) as rowId , * from pay_yolly where 1=1 ";
            if (string.IsNullOrEmpty(startDate))
            {
                startDate = DateTime.Today.ToString("yyyy-MM-dd");
            }
            if (string.IsNullOrEmpty(endDate))
            {
                endDate = DateTime.Today.ToString("yyyy-MM-dd");
            }
            startDate = startDate + " 00:00:00";
            endDate = endDate + " 23:59:59";
            db.comm.Parameters.Clear();
            if (!string.IsNullOrEmpty(userId))
            {
                sql += " and PAYMENTNAME=@userId ";
                db.comm.Parameters.AddWithValue("@userId", userId);
            }
            if (!string.IsNullOrEmpty(yollyStatus))
            {
                sql += " and RSPSTATUS=@yollyStatus ";
                db.comm.Parameters.AddWithValue("@yollyStatus", yollyStatus);
            }
            sql += " and DATE_TIME between @startDate and @endDate";
            db.comm.Parameters.AddWithValue("@startDate", startDate);
            db.comm.Parameters.AddWithValue("@endDate", endDate);
            // pageIndex is 1-based: pageIndex 3 with pageSize 20 gives rows 41 to 60. pageIndex 0
            // gives -19 to 0, which matches nothing because row numbers start at 1.
            int start = (pageIndex - 1) * pageSize + 1;
            int end = (pageIndex - 1) * pageSize + pageSize;
            sql += " ) as c where rowId between @start and @end ";
            db.comm.Parameters.AddWithValue("@start", start);
            db.comm.Parameters.AddWithValue("@end", end);

            DataTable dt = db.getDataTable(sql);
            List<PayYollyEntry> model = new List<PayYollyEntry>();
            // Every column is copied as its string form, so DBNull fields become empty strings. No
            // matching rows gives an empty list, not null.
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow row in dt.Rows)
                {
                    PayYollyEntry entry = new PayYollyEntry();
                    entry.ID = row["ID"].ToString();
                    entry.YOLLYID = row["YOLLYID"].ToString();
                    entry.YOLLYCODE = row["YOLLYCODE"].ToString();
                    entry.YOLLYFLOW = row["YOLLYFLOW"].ToString();
                    entry.YOLLYTIME = row["YOLLYTIME"].ToString();
                    entry.RSPCODE = row["RSPCODE"].ToString();
                    entry.RSPDESC = row["RSPDESC"].ToString();
                    entry.RSPFLOWNUMBER = row["RSPFLOWNUMBER"].ToString();
                    entry.PRETRADECODE = row["PRETRADECODE"].ToString();
                    entry.PAYMENTNAME = row["PAYMENTNAME"].ToString();
                    entry.PAYMENTAMOUNT = row["PAYMENTAMOUNT"].ToString();
                    entry.PAYPRODUCTTYPECODE = row["PAYPRODUCTTYPECODE"].ToString();
                    entry.RSPSTATUS = row["RSPSTATUS"].ToString();
                    entry.REMARK = row["REMARK"].ToString();
                    entry.PEYMENTDATETIME = row["PEYMENTDATETIME"].ToString();
                    entry.REFUNDAMOUNT = row["REFUNDAMOUNT"].ToString();
                    entry.REFUNDDATETIME = row["REFUNDDATETIME"].ToString();
                    entry.DATETIME = row["DATE_TIME"].ToString();
                    model.Add(entry);
                }
            }
            return model;
        }

        /// <summary>
        /// 会员上分的记录的个数
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="yollyStatus">支行订单状态，0已创建（定单未完成）、1 成功、-1 失败 、9 已退款</param>
        /// <param name="startDate"></param>
        /// <param name="endDate"></param>
        /// <returns></returns>
        public int loadPayYollyCount(string userId, string yollyStatus, string startDate, string endDate)
        {
            // Applies the same date defaulting and filters as loadPayYollys but without paging, so
            // the count equals the number of rows across all pages.
            int retVal = 0;
            if (string.IsNullOrEmpty(startDate))
            {
                startDate = DateTime.Today.ToString("yyyy-MM-dd");
            }
            if (string.IsNullOrEmpty(endDate))
            {
                endDate = DateTime.Today.ToString("yyyy-MM-dd");
            }
            startDate = startDate + " 00:00:00";
            endDate = endDate + " 23:59:59";
            string sql = @"select count(1) as total from pay_yolly where 1=1 ";
            db.comm.Parameters.Clear();
            if (!string.IsNullOrEmpty(userId))
            {
                sql += " and PAYMENTNAME=@userId ";
                db.comm.Parameters.AddWithValue("@userId", userId);
            }
            if (!string.IsNullOrEmpty(yollyStatus))
            {
                sql += " and RSPSTATUS=@yollyStatus ";
                db.comm.Parameters.AddWithValue("@yollyStatus", yollyStatus);
            }
            sql += " and DATE_TIME between @startDate and @endDate";
            db.comm.Parameters.AddWithValue("@startDate", startDate);
            db.comm.Parameters.AddWithValue("@endDate", endDate);
            DataTable dt = db.getDataTable(sql);
            // COUNT returns one row even when nothing matches, so retVal stays 0 only if the query
            // itself returns no table or no row.
            if (dt != null && dt.Rows.Count > 0)
            {
                string t = dt.Rows[0]["total"].ToString();
                if (!string.IsNullOrEmpty(t))
                {
                    retVal = Convert.ToInt32(t);
                }
            }
            return retVal;
        }
    }

    /// <summary>
    /// Holds every pay_yolly column as a string and is filled by loadPayYollys. The DATETIME field
    /// receives the DATE_TIME column.
    /// </summary>
    public class PayYollyEntry
    {
        public string ID;
        public string YOLLYID;
        public string YOLLYCODE;
        public string YOLLYFLOW;
        public string YOLLYTIME;
        public string RSPCODE;
        public string RSPDESC;
        public string RSPFLOWNUMBER;
        public string PRETRADECODE;
        public string PAYMENTNAME;
        public string PAYMENTAMOUNT;
        public string PAYPRODUCTTYPECODE;
        public string RSPSTATUS;
        public string REMARK;
        public string PEYMENTDATETIME;
        public string REFUNDAMOUNT;
        public string REFUNDDATETIME;
        /// <summary>
        /// 订单创建的时间
        /// </summary>
        public string DATETIME;
    }
}
