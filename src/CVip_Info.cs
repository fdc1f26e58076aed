/*
 * Manages the vip_config table, whose rows describe VIP tiers keyed by vip_id and looked up by
 * vip_name, and maps each row to a VIPInfoEntry with every column kept as a string.
 * getVipConfigCache serves lookups by name from a process-wide dictionary that is reloaded whole
 * from the table when it is older than five minutes or misses. The other methods read or write the
 * table directly and don't touch that dictionary. Their changes therefore reach getVipConfigCache
 * only when its window lapses or a lookup misses. All database calls go through the instance's db,
 * clearing its command parameters first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using taltanor.system;

namespace ClsDatabase
{
    public class CDBVip_Info
    {
        /// <summary>
        /// Shared by every instance; keys are trimmed vip_name values, and it is filled only inside
        /// getVipConfigCache while symObj is held.
        /// </summary>
        public static Dictionary<string, VIPInfoEntry> ht = new Dictionary<string, VIPInfoEntry>();
        /// <summary>
        /// Lock object that serialises reloads and reads of ht and last_update_time across threads.
        /// </summary>
        private static object symObj = new object();
        /// <summary>
        /// Set at type initialisation, but the first lookup still reloads because ht is empty then.
        /// </summary>
        private static DateTime last_update_time = DateTime.Now;

        private manageDB db = new manageDB();

        /// <summary>
        /// Returns the entry for vipName, reloading the whole table when the cache is five minutes
        /// old or more, empty, or lacks the name.
        /// </summary>
        public VIPInfoEntry getVipConfigCache(string vipName)
        {
            // A null or empty name falls back to a fixed default tier name, the same one
            // getVipInfoByName uses.
            if (String.IsNullOrEmpty(vipName))
            {
                vipName = "青铜";
            }
            //判断是否需要更新到
            TimeSpan span = DateTime.Now - last_update_time;
            lock (symObj)
            {
                // A miss reloads even inside the five-minute window, so repeated lookups of a name
                // absent from the table query the database on every call.
                if (span.TotalMinutes < 5 && ht.Count > 0 && ht.ContainsKey(vipName))
                {
                    //还没更新 
                    return ht[vipName];
                }
                //清空
                ht.Clear();
                // The timestamp is reset before the query runs, so the next window counts from the
                // start of this reload.
                last_update_time = DateTime.Now;

                string sql = "select * from [vip_config] ";
                db.comm.Parameters.Clear();

                DataTable dt = db.getDataTable(sql);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow row in dt.Rows)
                    {
                        VIPInfoEntry v = new VIPInfoEntry();
                        // The key is trimmed but the stored vipName isn't, so an entry's vipName
                        // may keep spaces that its key lacks.
                        string key = row["vip_name"].ToString().Trim();
                        v.vipId = row["vip_id"].ToString();
                        v.vipCode = row["vip_code"].ToString();
                        v.vipName = row["vip_name"].ToString();
                        v.vipNumber = row["vip_number"].ToString();
                        v.vipSendMoney = row["vip_send_money"].ToString();
                        v.vipWinSingleMoney = row["vip_win_single_money"].ToString();
                        v.vipWinMoney = row["vip_win_money"].ToString();
                        v.vipWithdrawCount = row["vip_withdraw_count"].ToString();
                        v.vipWithdrawMoney = row["vip_withdraw_money"].ToString();
                        v.vipKefu = row["vip_kefu"].ToString();
                        v.vipDownRate = row["vip_down_rate"].ToString();
                        // When several rows share a trimmed name, the first row read wins and the
                        // later ones are dropped.
                        if (!ht.ContainsKey(key))
                        {
                            ht.Add(key, v);
                        }
                    }
                }
                // If the name is still absent after a reload, the indexer throws
                // KeyNotFoundException.
                return ht[vipName];
            }
        }

        /// <summary>
        /// 加载VIP会员配置信息
        /// </summary>
        /// <returns></returns>
        public DataTable loadVipConfigs(string vipName)
        {
            // "where 1=1" lets the optional name filter be appended as a plain " and ..." clause.
            string sql = "select * from vip_config where 1=1 ";
            db.comm.Parameters.Clear();
            // A null or empty vipName leaves the filter off and returns every tier.
            if (!String.IsNullOrEmpty(vipName))
            {
                sql += " and vip_name=@vipName";
                db.comm.Parameters.AddWithValue("@vipName", vipName);
            }

            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt;
            }
            else
            {
                // An empty result gives null rather than an empty table, so callers must test for
                // null.
                return null;
            }
        }

        /// <summary>
        /// 添加VIP配置信息
        /// </summary>
        /// <param name="vipCode"></param>
        /// <param name="vipName"></param>
        /// <param name="vipNumber"></param>
        /// <param name="vipDownRate"></param>
        /// <param name="vipSendMoney"></param>
        /// <param name="vipWinSingleMoney"></param>
        /// <param name="vipWinMoney"></param>
        /// <param name="vipWithdrawMoney"></param>
        /// <param name="vipKefu"></param>
        public void addVipConfig(String vipCode, String vipName, String vipNumber, String vipDownRate
            , String vipSendMoney, String vipWinSingleMoney, String vipWinMoney, String vipWithdrawMoney
            , String vipKefu, String vipWithdrawCount)
        {
            string sql = @"insert into vip_config(vip_id,vip_code,vip_name,vip_number,vip_down_rate,vip_send_money,vip_win_single_money,vip_win_money,vip_withdraw_money,vip_kefu,vip_withdraw_count) 
                         values(@vipId,@vipCode,@vipName,@vipNumber,@vipDownRate,@vipSendMoney,@vipWinSingleMoney,@vipWinMoney,@vipWithdrawMoney,@vipKefu,@vipWithdrawCount)";

            // The new row's vip_id is a freshly generated GUID in string form, never a value taken
            // from the caller.
            string guid = Guid.NewGuid().ToString();

            db.comm.Parameters.Clear();
            // Every value is added through AddWithValue as a string, so numeric columns rely on
            // the server converting the text.
            db.comm.Parameters.AddWithValue("@vipId", guid);
            db.comm.Parameters.AddWithValue("@vipCode", vipCode);
            db.comm.Parameters.AddWithValue("@vipName", vipName);
            db.comm.Parameters.AddWithValue("@vipNumber", vipNumber);
            db.comm.Parameters.AddWithValue("@vipDownRate", vipDownRate);
            db.comm.Parameters.AddWithValue("@vipSendMoney", vipSendMoney);
            db.comm.Parameters.AddWithValue("@vipWinSingleMoney", vipWinSingleMoney);
            db.comm.Parameters.AddWithValue("@vipWinMoney", vipWinMoney);
            db.comm.Parameters.AddWithValue("@vipWithdrawMoney", vipWithdrawMoney);
            db.comm.Parameters.AddWithValue("@vipKefu", vipKefu);
            db.comm.Parameters.AddWithValue("@vipWithdrawCount", vipWithdrawCount);
            db.excuteSQL(sql);

        }

        /// <summary>
        /// 更改会员配置信息
        /// </summary>
        /// <param name="vipId"></param>
        /// <param name="vipCode"></param>
        /// <param name="vipName"></param>
        /// <param name="vipNumber"></param>
        /// <param name="vipDownRate"></param>
        /// <param name="vipSendMoney"></param>
        /// <param name="vipWinSingleMoney"></param>
        /// <param name="vipWinMoney"></param>
        /// <param name="vipWithdrawMoney"></param>
        /// <param name="vipKefu"></param>
        /// <param name="vipWithdrawCount"></param>
        public void updateVipConfig(String vipId, String vipCode, String vipName, String vipNumber, String vipDownRate
            , String vipSendMoney, String vipWinSingleMoney, String vipWinMoney, String vipWithdrawMoney
            , String vipKefu, String vipWithdrawCount)
        {
            // The SET list leaves vip_name as it is; the row is picked by vipId, and an id with no
            // row updates nothing.
            string sql = @"update vip_config set vip_code=@vipCode, 
                                                 vip_number=@vipNumber,
                                                 vip_down_rate=@vipDownRate,
                                                 vip_send_money=@vipSendMoney,
                                                 vip_win_single_money=@vipWinSingleMoney,
                                                 vip_win_money=@vipWinMoney,
                                                 vip_withdraw_money=@vipWithdrawMoney,
                                                 vip_kefu=@vipKefu,
                                                 vip_withdraw_count=@vipWithdrawCount where vip_id=@vipId";

            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@vipId", vipId);
            db.comm.Parameters.AddWithValue("@vipCode", vipCode);
            db.comm.Parameters.AddWithValue("@vipName", vipName);
            db.comm.Parameters.AddWithValue("@vipNumber", vipNumber);
            db.comm.Parameters.AddWithValue("@vipDownRate", vipDownRate);
            db.comm.Parameters.AddWithValue("@vipSendMoney", vipSendMoney);
            db.comm.Parameters.AddWithValue("@vipWinSingleMoney", vipWinSingleMoney);
            db.comm.Parameters.AddWithValue("@vipWinMoney", vipWinMoney);
            db.comm.Parameters.AddWithValue("@vipWithdrawMoney", vipWithdrawMoney);
            db.comm.Parameters.AddWithValue("@vipKefu", vipKefu);
            db.comm.Parameters.AddWithValue("@vipWithdrawCount", vipWithdrawCount);
            db.excuteSQL(sql);

        }


        public VIPInfoEntry getVipInfoByName(String vipName)
        {
            // Uses the same default name as getVipConfigCache, but reads the table directly on
            // every call instead of using the cache.
            if (String.IsNullOrEmpty(vipName))
            {
                vipName = "青铜";
            }
            DataTable dtResult = null;
            string sql = "select * from vip_config where vip_name=@vipName";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@vipName", vipName);
            dtResult = db.getDataTable(sql);

            if (dtResult != null && dtResult.Rows.Count > 0)
            {
                // If several rows share the name, only the first one returned is used.
                DataRow row = dtResult.Rows[0];
                return new VIPInfoEntry()
                {
                    vipCode = row["vip_code"].ToString(),
                    vipId = row["vip_id"].ToString(),
                    vipName = row["vip_name"].ToString(),
                    vipNumber = row["vip_number"].ToString(),
                    vipDownRate = row["vip_down_rate"].ToString(),
                    vipKefu = row["vip_kefu"].ToString(),
                    vipSendMoney = row["vip_send_money"].ToString(),
                    vipWinSingleMoney = row["vip_win_single_money"].ToString(),
                    vipWinMoney = row["vip_win_money"].ToString(),
                    vipWithdrawMoney = row["vip_withdraw_money"].ToString(),
                    vipWithdrawCount = row["vip_withdraw_count"].ToString()

                };
            }
            else
            {
                return null;
            }
        }

        public VIPInfoEntry getVipInfoById(String vipId)
        {
            // An empty id returns null without querying the database.
            if (String.IsNullOrEmpty(vipId))
            {
                return null;
            }
            DataTable dtResult = null;
            string sql = "select * from vip_config where vip_id=@vipId";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@vipId", vipId);
            dtResult = db.getDataTable(sql);

            if (dtResult != null && dtResult.Rows.Count > 0)
            {
                DataRow row = dtResult.Rows[0];
                return new VIPInfoEntry()
                {
                    vipCode = row["vip_code"].ToString(),
                    vipId = row["vip_id"].ToString(),
                    vipName = row["vip_name"].ToString(),
                    vipNumber = row["vip_number"].ToString(),
                    vipDownRate = row["vip_down_rate"].ToString(),
                    vipKefu = row["vip_kefu"].ToString(),
                    vipSendMoney = row["vip_send_money"].ToString(),
                    vipWinSingleMoney = row["vip_win_single_money"].ToString(),
                    vipWinMoney = row["vip_win_money"].ToString(),
                    vipWithdrawMoney = row["vip_withdraw_money"].ToString(),
                    vipWithdrawCount = row["vip_withdraw_count"].ToString()

                };
            }
            else
            {
                return null;
            }
        }



        /// <summary>
        /// 加载VIP会员配置信息
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, VIPInfoEntry> loadVipConfigs()
        {
            // Unlike getVipConfigCache, this builds a fresh dictionary on each call and leaves the
            // shared cache untouched.
            string sql = "select * from vip_config";
            db.comm.Parameters.Clear();

            DataTable dt = db.getDataTable(sql);
            Dictionary<string, VIPInfoEntry> vipConfigs = new Dictionary<string, VIPInfoEntry>();

            foreach (DataRow row in dt.Rows)
            {
                VIPInfoEntry v = new VIPInfoEntry();
                v.vipId = row["vip_id"].ToString();
                v.vipCode = row["vip_code"].ToString();
                v.vipName = row["vip_name"].ToString();
                v.vipNumber = row["vip_number"].ToString();
                v.vipSendMoney = row["vip_send_money"].ToString();
                v.vipWinSingleMoney = row["vip_win_single_money"].ToString();
                v.vipWinMoney = row["vip_win_money"].ToString();
                v.vipWithdrawCount = row["vip_withdraw_count"].ToString();
                v.vipWithdrawMoney = row["vip_withdraw_money"].ToString();
                v.vipKefu = row["vip_kefu"].ToString();
                v.vipDownRate = row["vip_down_rate"].ToString();
                // Dictionary.Add throws ArgumentException when two rows share a trimmed name,
                // whereas the cache keeps the first of them and skips the rest.
                vipConfigs.Add(row["vip_name"].ToString().Trim(), v);
            }
            return vipConfigs;
        }

        /// <summary>
        /// 删除会员配置信息
        /// </summary>
        /// <param name="vipId"></param>
        public void deleteVipConfig(String vipId)
        {
            // Deletes by id only; a cached entry for the same tier stays in ht until its next
            // reload.
            string sql = "delete from vip_config where vip_id=@vipId ";

            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@vipId", vipId);
            db.excuteSQL(sql);
        }

    }

    /// <summary>
    /// Plain holder for one vip_config row; each field is the column value's ToString, so a
    /// database NULL becomes an empty string.
    /// </summary>
    public class VIPInfoEntry
    {
        public string vipId;
        public string vipCode;
        public string vipName;
        public string vipNumber;
        public string vipDownRate;
        public string vipSendMoney;
        public string vipWinSingleMoney;
        public string vipWinMoney;
        public string vipWithdrawMoney;
        public string vipKefu;
        public string vipWithdrawCount;
    }
}
