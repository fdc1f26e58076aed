/*
 * Reads and writes lucky_log rows, which hold each user's draw results. Every method clears the
 * shared command's parameter list, binds its own values and runs one SQL statement, so two calls
 * running at once on one instance would mix their parameters. Per-user checks count or fetch one
 * day's records, inserts add a record whose status starts at '0', and updates change that status.
 * The admin search is split into a count method and a page method that append the same optional
 * filters in the same way, so the total and the page rows agree. A user-only count and page pair
 * works the same way.
 */
using System;
using System.Data.SqlClient;
using System.Data;

namespace ClsDatabase
{
    public class CDBLucky_log
    {
        /// <summary>
        /// Each instance holds its own manageDB, and every method here reuses db.comm, which is why
        /// each one clears Parameters before adding its own.
        /// </summary>
        public taltanor.system.manageDB db = new taltanor.system.manageDB();

        //根据userId、质检时间；查询是否有抽奖记录
        public int loadLockyCount(string luckyUserId, string luckyDate) {
            // Style 23 renders lucky_date as yyyy-mm-dd text, so luckyDate must be in exactly that
            // form, like the output of DateTime.Today.ToString("yyyy-MM-dd"). Type 4 records are
            // left out of this count; loadTodayAgainLucky looks for those.
            string sql = "select count(1) as luckyCount from lucky_log where lucky_user_id=@luckyUserId and convert(varchar(100), lucky_date, 23)=@luckyDate and lucky_setting_type != 4 ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyUserId", luckyUserId);
            db.comm.Parameters.AddWithValue("@luckyDate", luckyDate);

            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                // count(1) always yields one row, so the null and empty checks only matter when no
                // table comes back, and that case gives 0.
                return int.Parse(dt.Rows[0]["luckyCount"].ToString());
            }
            return 0;
        }

        //查询今天，可二次购买的抽奖记录
        public DataRow loadTodayAgainLucky(string luckyUserId) {
            // Today is formatted the same way convert style 23 formats lucky_date, so the text
            // comparison can match.
            string luckyDate = DateTime.Today.ToString("yyyy-MM-dd");
            // A row must be drawn today, still have status '0', be type 4 and have a valid date no
            // earlier than today. There is no order by, so when several rows match, which one
            // comes first is not fixed.
            string sql = "select  * from lucky_log where lucky_user_id=@luckyUserId and convert(varchar(100), lucky_date, 23)=@luckyDate and lucky_log_status='0' and lucky_setting_type=4 and lucky_log_valid_date >= @luckyDate ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyUserId", luckyUserId);
            // @luckyDate appears twice in the SQL but is bound once, with an explicit NVarChar
            // type.
            db.comm.Parameters.Add("@luckyDate", SqlDbType.NVarChar);
            db.comm.Parameters["@luckyDate"].Value = luckyDate;

            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }



        /// <summary>
        /// Every value arrives as a string, so converting to the column types is left to SQL
        /// Server.
        /// </summary>
        public void addLuckyLog(string luckyLogId, string luckyUserId, string luckySettingNo, string luckySettingType, string luckySettingMoney, string luckyLogContent, string luckyLogValidDate) {
       
            // The status is hard-coded to '0' and lucky_date is not in the column list, so its
            // value depends on the table definition.
            string sql = "insert into lucky_log(lucky_log_id, lucky_user_id, lucky_setting_no, lucky_setting_type, lucky_setting_money, lucky_log_content, lucky_log_valid_date, lucky_log_status) " +
                    "values (@luckyLogId, @luckyUserId, @luckySettingNo, @luckySettingType, @luckySettingMoney, @luckyLogContent, @luckyLogValidDate, '0')";

            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyLogId", luckyLogId);
            db.comm.Parameters.AddWithValue("@luckyUserId", luckyUserId);
            db.comm.Parameters.AddWithValue("@luckySettingNo", luckySettingNo);
            db.comm.Parameters.AddWithValue("@luckySettingType", luckySettingType);
            db.comm.Parameters.AddWithValue("@luckySettingMoney", luckySettingMoney);
            db.comm.Parameters.AddWithValue("@luckyLogContent", luckyLogContent);
            db.comm.Parameters.AddWithValue("@luckyLogValidDate", luckyLogValidDate);
            
            db.excuteSQL(sql);
        }

        /// <summary>
        /// Only the status column changes. An unknown id matches no row, so nothing is updated.
        /// </summary>
        public void updateLuckyLog4Status(string luckyLogId, string luckyLogStatus) {
            string sql = "update lucky_log set lucky_log_status=@luckyLogStatus where lucky_log_id=@luckyLogId";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyLogId", luckyLogId);
            db.comm.Parameters.AddWithValue("@luckyLogStatus", luckyLogStatus);
            db.excuteSQL(sql);
        }

        public DataRow loadLuckyLog4Id(string luckyLogId) {
            // Sorting by lucky_date desc means that if several rows share the id, the newest one
            // is returned.
            string sql = "select * from lucky_log where lucky_log_id=@luckyLogId order by lucky_date desc";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyLogId", luckyLogId);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// This builds the same optional filters as loadLuckyLogs and in the same order. Any filter
        /// change must be made in both, or the page count will not fit the rows shown.
        /// </summary>
        public int loadLuckyLogsCount(string luckyLogUser, string luckyLogType, string luckyLogStatus, string luckyLogDate, string searchAll) {
            int total = 0;
            string sql = "select count(1) as total from lucky_log " + 
                            "where 1=1 ";
            db.comm.Parameters.Clear();
            if (!string.IsNullOrEmpty(luckyLogUser)) {
                // The % on both sides makes this a substring match, so "12" matches a user id such
                // as "a123".
                sql += " and lucky_user_id like @luckyLogUser ";
                db.comm.Parameters.AddWithValue("@luckyLogUser", "%" + luckyLogUser + "%");
            }

            // Type 0 records are dropped unless searchAll is exactly "1". Null, empty and any
            // other value all drop them.
            if (string.IsNullOrEmpty(searchAll) || !"1".Equals(searchAll)) {
                sql += " and lucky_setting_type!=0 ";
            }

            if (!string.IsNullOrEmpty(luckyLogType))
            {
                sql += " and lucky_setting_type=@luckyLogType ";
                db.comm.Parameters.AddWithValue("@luckyLogType", luckyLogType);
            }
            if (!string.IsNullOrEmpty(luckyLogStatus))
            {
                // Status "4" is never compared with the column. It selects records whose valid
                // date is before today, whatever status they have stored.
                if ("4".Equals(luckyLogStatus)) {
                    string today = DateTime.Today.ToString("yyyy-MM-dd");
                    sql += " and lucky_log_valid_date < @today ";
                    db.comm.Parameters.Add("@today", SqlDbType.NVarChar);
                    db.comm.Parameters["@today"].Value = today;
                } else {
                    sql += " and lucky_log_status=@luckyLogStatus ";
                    db.comm.Parameters.AddWithValue("@luckyLogStatus", luckyLogStatus);
                }
                
            }
            if (!string.IsNullOrEmpty(luckyLogDate)) {
                // The date filter matches a whole day through the same yyyy-mm-dd conversion as
                // the other queries.
                sql += " and convert(varchar(100), lucky_date, 23) = @luckyLogDate ";
                db.comm.Parameters.AddWithValue("@luckyLogDate", luckyLogDate);
            }

            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                total = int.Parse(dt.Rows[0]["total"].ToString());
            }
            return total;
        }

        /// <summary>
        /// Filters are applied inside the subquery, so rowId numbers only the matching rows, newest
        /// lucky_date first.
        /// </summary>
        public DataTable loadLuckyLogs(string luckyLogUser, string luckyLogType, string luckyLogStatus, string luckyLogDate, string searchAll, int pageSize, int pageIndex) {
            // rowId starts at 1. For example, pageSize 10, pageIndex 2 gives rowId 11 to 20.
            int start = (pageIndex - 1) * pageSize;
            int end = start + pageSize;
            string sql = " select * from "
                + " ( select row_number() over (order by lucky_date desc) as rowId , * from lucky_log "
                 + "where 1=1 ";
            db.comm.Parameters.Clear();
            if (!string.IsNullOrEmpty(luckyLogUser))
            {
                sql += " and lucky_user_id like @luckyLogUser ";
                db.comm.Parameters.AddWithValue("@luckyLogUser", "%" + luckyLogUser + "%");
            }
            if (string.IsNullOrEmpty(searchAll) || !"1".Equals(searchAll))
            {
                sql += " and lucky_setting_type!=0 ";
            }
            if (!string.IsNullOrEmpty(luckyLogType))
            {
                sql += " and lucky_setting_type=@luckyLogType ";
                db.comm.Parameters.AddWithValue("@luckyLogType", luckyLogType);
            }
            if (!string.IsNullOrEmpty(luckyLogStatus))
            {
                if ("4".Equals(luckyLogStatus)) {
                    string today = DateTime.Today.ToString("yyyy-MM-dd");
                    sql += " and lucky_log_valid_date < @today ";
                    db.comm.Parameters.Add("@today", SqlDbType.NVarChar);
                    db.comm.Parameters["@today"].Value = today;
                } else {
                    sql += " and lucky_log_status=@luckyLogStatus ";
                    db.comm.Parameters.AddWithValue("@luckyLogStatus", luckyLogStatus);
                }
                
            }
            if (!string.IsNullOrEmpty(luckyLogDate))
            {
                sql += " and convert(varchar(100), lucky_date, 23) = @luckyLogDate ";
                db.comm.Parameters.AddWithValue("@luckyLogDate", luckyLogDate);
            }
            // BETWEEN is inclusive at both ends, which is why @start is set to start + 1 while
            // @end stays at start + pageSize.
            sql += " ) as c where rowId between @start and @end ";
            db.comm.Parameters.Add("@start", SqlDbType.Int);
            db.comm.Parameters["@start"].Value = start + 1;

            db.comm.Parameters.Add("@end", SqlDbType.Int);
            db.comm.Parameters["@end"].Value = end;

            // Past the last page the range matches nothing and an empty table is returned.
            return db.getDataTable(sql);

        }

        public int loadLuckyLog4UserCount(string userId) {
            // This is an exact match on the user id, unlike the LIKE filter in the admin search.
            string sql = " select count(1) total from lucky_log where lucky_user_id=@userId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@userId", userId);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return int.Parse(dt.Rows[0]["total"].ToString());
            }
            return 0;
        }

        public DataTable loadLuckyLog4UserId(string userId,int pageSize,int pageIndex) {
            // pageSize 20 and pageIndex 3 give start 40 and end 60, so rows 41 to 60 are returned.
            int start = (pageIndex - 1) * pageSize;
            int end = start + pageSize;
            string sql = " select * from " 
                + " ( select row_number() over (order by lucky_date desc) as rowId , * from lucky_log where lucky_user_id=@userId ) as c where rowId between @start and @end";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@userId", userId);
            db.comm.Parameters.Add("@start", SqlDbType.Int);
            db.comm.Parameters["@start"].Value = start + 1;

            db.comm.Parameters.Add("@end", SqlDbType.Int);
            db.comm.Parameters["@end"].Value = end;
            return db.getDataTable(sql);
        }

        public DataTable loadAllLuckyUsers() {

            //查询20个抽奖用户
            string sql = "select top 20 SUBSTRING(lucky_user_id, 1, LEN(lucky_user_id) - 1) + '***' as lucky_user_id, lucky_date, lucky_log_content from lucky_log where lucky_setting_type!=0 order by NEWID()";
            db.comm.Parameters.Clear();
            DataView dv = db.getDataView(sql);
            // The random pick has no useful order, so the view re-sorts the 20 rows by newest
            // date. ToTable copies them in that sorted order.
            dv.Sort = "lucky_date Desc";
            return dv.ToTable();
        }

        //获取已使用的优惠卷总金额
        public double loadAlreadyUseYhj(string luckyUserId, string luckyDate) {
            // Only type '3' records with status '1' and a lucky_date strictly before luckyDate are
            // summed.
            string sql = "select lucky_log_content from lucky_log where lucky_user_id=@luckyUserId and lucky_setting_type='3' and lucky_log_status='1' and lucky_date < @luckyDate ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyUserId", luckyUserId);
            db.comm.Parameters.AddWithValue("@luckyDate", luckyDate);
            DataTable dt = db.getDataTable(sql);
            double usedYhjMoney = 0;
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow item in dt.Rows) {
                    string luckyLogContent = item["lucky_log_content"].ToString();
                    // The amount text starts one character after the first '存' and has a length of
                    // IndexOf("元") - 1. double.Parse throws if that text is not a number.
                    string luckyMoney = luckyLogContent.Substring(luckyLogContent.IndexOf("存") + 1, luckyLogContent.IndexOf("元") - 1);
                    usedYhjMoney += double.Parse(luckyMoney);
                }
                
            }
            // When no rows match, the sum stays 0.
            return usedYhjMoney;

        }

    }
}
