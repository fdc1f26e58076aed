/*
 * Fills and serves lucky_random, a pool of pre-generated draw slots across which the active
 * lucky_setting prizes are spread. addRandomData expands each active setting into lucky_num prize
 * entries, inserts luckyRandomNum blank slots (setting no 0) in batches, then writes each entry
 * onto a randomly chosen blank, unused slot. loadLuckyRandom picks a random unused, unexpired
 * slot, and updateLuckyRandom4Status sets a slot's status once the slot is found. The methods
 * share one manageDB command and normally clear its parameters first. loadLuckySettings binds
 * nothing and leaves clearing to its caller.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data;

namespace ClsDatabase
{
    public class CDBLucky_random
    {
        /// <summary>
        /// Every method of this instance reuses db.comm, so parameters left over from one call stay
        /// until the next Clear.
        /// </summary>
        public taltanor.system.manageDB db = new taltanor.system.manageDB();

        //批量添加
        public string addRandomData(int luckyRandomNum,string validDate) {
            // loadLuckySettings neither clears nor binds parameters, so the clear has to happen
            // here, before it runs.
            db.comm.Parameters.Clear();
            DataTable dt = loadLuckySettings();
            List<LuckyData> lsLuckyData = new List<LuckyData>();
            foreach (DataRow drow in dt.Rows)
            {
                int luckyNum = Convert.ToInt32(drow["lucky_num"].ToString());
                int luckyNo = Convert.ToInt32(drow["lucky_no"].ToString());
                string luckyType = drow["lucky_type"].ToString();
                string luckyMoney = drow["lucky_money"].ToString();
                // Each setting adds lucky_num copies of itself, so settings with lucky_num 3 and 2
                // give 5 entries.
                for (int i = 0; i < luckyNum; i++)
                {
                    LuckyData lData = new LuckyData();
                    lData.luckyNo = luckyNo;
                    lData.luckyType = luckyType;
                    lData.luckyMoney = luckyMoney;
                    lsLuckyData.Add(lData);
                }
            }
            //判断数目是否匹配
            if (lsLuckyData.Count > luckyRandomNum) {
                return "fail";
            }

            string sql = "insert into lucky_random(lucky_random_id, lucky_setting_type, lucky_setting_no, lucky_setting_money, lucky_random_status, lucky_random_valid_date) values";
            
            string valueSql = "";
            // Rows pile up in one VALUES list, which is flushed every 1000 rows and at the last
            // row, since SQL Server accepts at most 1000 rows per VALUES list. For example, 2500
            // slots are sent as 1000, 1000 and 500.
            for (int i = 1; i <= luckyRandomNum; i++) {
                string luckyRandomId = Guid.NewGuid().ToString();
                valueSql += "('" + luckyRandomId + "', 0, 0, 0, '0', @validDate),";
                if (i % 1000 == 0 || i == luckyRandomNum)
                {
                    if (!string.IsNullOrEmpty(valueSql)) {
                        // Removes the trailing comma left by the last appended row.
                        valueSql = valueSql.Substring(0, valueSql.Length-1);
                        db.comm.Parameters.Clear();
                        // A null validDate is sent as DBNull. The parameter is re-bound for each
                        // batch because the clear wipes it.
                        db.comm.Parameters.AddWithValue("@validDate", (object)validDate ?? DBNull.Value);
                        db.excuteSQL(sql + valueSql);
                        valueSql = "";
                    }
                    
                }
            }

            // Each prize entry costs one random lookup of a blank slot plus one update, so
            // assigning work grows with the number of entries.
            foreach (LuckyData item in lsLuckyData)
            {
                string luckyRandomId = loadLuckyRandomUpdate()["lucky_random_id"].ToString();
                updateLuckyRandom4No(luckyRandomId, item.luckyNo, item.luckyType, item.luckyMoney);
            }

            return "success";
        }

        public int loadLuckyRandomCount(string luckySettingNo, string luckyType, string luckyRandomStatus, string luckyValidDate) {
            int total = 0;
            // The extra filters are appended to the ON clause, which for an inner join filters the
            // same way as a WHERE would. Slots whose setting no matches no lucky_setting row are
            // not counted; blank slots with setting no 0 count only if a setting with lucky_no 0
            // exists.
            string sql = "select count(1) as total from lucky_random lr inner join lucky_setting ls on lr.lucky_setting_no=ls.lucky_no and 1=1 ";
            db.comm.Parameters.Clear();
            if (!string.IsNullOrEmpty(luckySettingNo))
            {
                sql += " and lr.lucky_setting_no=@luckySettingNo ";
                db.comm.Parameters.AddWithValue("@luckySettingNo", luckySettingNo);
            }
            if (!string.IsNullOrEmpty(luckyType))
            {
                sql += " and lr.lucky_setting_type=@luckyType ";
                db.comm.Parameters.AddWithValue("@luckyType", luckyType);
            }
            if (!string.IsNullOrEmpty(luckyRandomStatus)) {
                sql += " and lr.lucky_random_status=@luckyRandomStatus ";
                db.comm.Parameters.AddWithValue("@luckyRandomStatus", luckyRandomStatus);
            }
            if (!string.IsNullOrEmpty(luckyValidDate)) {
                // Keeps slots whose valid date is on or before the given value, compared as
                // NVarChar.
                sql += " and lr.lucky_random_valid_date <= @luckyValidDate ";
                db.comm.Parameters.Add("@luckyValidDate", SqlDbType.NVarChar);
                db.comm.Parameters["@luckyValidDate"].Value = luckyValidDate;
            }

            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                total = int.Parse(dt.Rows[0]["total"].ToString());
            }
            return total;
        }

        /// <summary>
        /// Uses the same join and filters as loadLuckyRandomCount. Rows are numbered by
        /// lucky_random_num, and the page bounds work as in the log paging: start + 1 to start +
        /// pageSize inclusive.
        /// </summary>
        public DataTable loadLuckyRandoms(string luckySettingNo, string luckyType, string luckyRandomStatus, string luckyValidDate, int pageSize, int pageIndex) {
            int start = (pageIndex - 1) * pageSize;
            int end = start + pageSize;
            string sql = " select * from "
                 + " ( select row_number() over (order by lucky_random_num) as rowId , * from lucky_random lr inner join lucky_setting ls on lr.lucky_setting_no=ls.lucky_no and 1=1 ";
            db.comm.Parameters.Clear();
            if (!string.IsNullOrEmpty(luckySettingNo))
            {
                sql += " and lr.lucky_setting_no=@luckySettingNo ";
                db.comm.Parameters.AddWithValue("@luckySettingNo", luckySettingNo);
            }
            if (!string.IsNullOrEmpty(luckyType))
            {
                sql += " and lr.lucky_setting_type=@luckyType ";
                db.comm.Parameters.AddWithValue("@luckyType", luckyType);
            }
            if (!string.IsNullOrEmpty(luckyRandomStatus))
            {
                sql += " and lr.lucky_random_status=@luckyRandomStatus ";
                db.comm.Parameters.AddWithValue("@luckyRandomStatus", luckyRandomStatus);
            }
            if (!string.IsNullOrEmpty(luckyValidDate))
            {
                sql += " and lr.lucky_random_valid_date <= @luckyValidDate ";
                db.comm.Parameters.Add("@luckyValidDate", SqlDbType.NVarChar);
                db.comm.Parameters["@luckyValidDate"].Value = luckyValidDate;
            }

            sql += " ) as c where rowId between @start and @end ";
            db.comm.Parameters.Add("@start", SqlDbType.Int);
            db.comm.Parameters["@start"].Value = start + 1;

            db.comm.Parameters.Add("@end", SqlDbType.Int);
            db.comm.Parameters["@end"].Value = end;
            return db.getDataTable(sql);

        }

        public void updateLuckyRandom4No(string luckyRandomId, int luckySettingNo, string luckySettingType, string luckySettingMoney) {
            // Overwrites the three setting columns of one slot. This is how a blank slot becomes a
            // prize slot.
            string sql = "update lucky_random set lucky_setting_type=@luckySettingType, lucky_setting_no=@luckySettingNo, lucky_setting_money=@luckySettingMoney where lucky_random_id=@luckyRandomId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyRandomId", luckyRandomId);
            db.comm.Parameters.AddWithValue("@luckySettingType", luckySettingType);
            db.comm.Parameters.AddWithValue("@luckySettingNo", luckySettingNo);
            db.comm.Parameters.AddWithValue("@luckySettingMoney", luckySettingMoney);
            db.excuteSQL(sql);
        }

        public DataTable loadLuckySettings() {
            // Returns every active setting in no fixed order.
            string sql = "select * from lucky_setting where lucky_status='1' ";
            return db.getDataTable(sql);
        }


        //查询更新数据
        public DataRow loadLuckyRandomUpdate() {
            // Picks a random slot that is still blank (setting no 0) and unused, or null when none
            // is left.
            string sql = "select top 1 * from lucky_random where lucky_setting_no=0 and lucky_random_status='0' order by NEWID() ";
            db.comm.Parameters.Clear();
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }


        //随机抽取一条数据
        public DataRow loadLuckyRandom() {
            string today = DateTime.Today.ToString("yyyy-MM-dd");
            // Only unused slots whose valid date is today or later can be drawn, and NEWID makes
            // the choice random.
            string sql = "select top 1 * from lucky_random where lucky_random_status='0' and lucky_random_valid_date >= @today order by NEWID() ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@today", today);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        public DataRow loadLuckyRandom4Id(string luckyRandomId) {
            string sql = "select * from lucky_random where lucky_random_id=@luckyRandomId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyRandomId", luckyRandomId);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        public void deleteAllLuckyRandom() {
            // Empties the whole pool, with no filter.
            string sql = "delete from lucky_random ";
            db.comm.Parameters.Clear();
            db.excuteSQL(sql);
        }

        public string updateLuckyRandom4Status(string luckyRandomId, string luckyRandomStatus) {
            // A missing id returns "fail" before any update is run.
            DataRow dr = loadLuckyRandom4Id(luckyRandomId);
            if (dr == null) {
                return "fail";
            }
            db.comm.Parameters.Clear();
            string sql = "update lucky_random set lucky_random_status=@luckyRandomStatus where lucky_random_id=@luckyRandomId";
            db.comm.Parameters.AddWithValue("@luckyRandomId", luckyRandomId);
            db.comm.Parameters.AddWithValue("@luckyRandomStatus", luckyRandomStatus);
            db.excuteSQL(sql);
            return "success";
        }
    }


    /// <summary>
    /// 抽奖实体
    /// </summary>
    public class LuckyData
    {
        /// <summary>
        /// 序列号
        /// </summary>
        public int luckyNo { get; set; }
        /// <summary>
        /// 抽奖类型
        /// </summary>
        public string luckyType { get; set; }
        /// <summary>
        /// 抽奖金钱
        /// </summary>
        public string luckyMoney { get; set; }
    }
}
