/*
 * Reads and updates per-tier settings in the user_cen table, keyed by cen_name. getUserCengCache
 * keeps every tier's bet limits in a static dictionary shared by all instances. It reloads the
 * whole table under a static lock when the cache is five minutes old or lacks the requested tier,
 * and stamps the reload time. The other methods query the table on each call: rakeback rates come
 * back as a map keyed by tier name, a list of rows, or one entry by id, and updateUserCen writes
 * those rates back by id. An empty tier name stands for "A00001".
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ClsDatabase
{
    /// <summary>
    /// Summary description for CUser_Ceng.
    /// </summary>
    public class CUser_Ceng
    {
        /// <summary>
        /// 从缓存(五分钟过期), 获取用户层设置
        /// </summary>
        public UserCenEntry getUserCengCache(string cenName) {
            // Null or empty names fall back to "A00001", the same default loadUserCenEntryByName
            // uses.
            if (string.IsNullOrEmpty(cenName)) {
                cenName = "A00001";
            }
            // The age is measured before the lock is taken, from the static time of the last
            // reload.
            TimeSpan timespan = DateTime.Now - last_update_time;
            lock (symObj) {
                // A hit needs a reload under five minutes old and the tier present: at 3 minutes a
                // known name returns the cached entry, while at 6 minutes, or for an unknown name
                // at any age, the whole table is reloaded.
                if (timespan.TotalMinutes < 5.0 && ht.Count > 0 && ht.ContainsKey(cenName)) {
                    return ht[cenName];
                }
                // The shared dictionary is emptied and refilled under the lock, but it is public and
                // static, so code outside this class can read it while it is being refilled.
                ht.Clear();
                last_update_time = DateTime.Now;
                string sql = "select * from [user_cen] ";

                db.comm.Parameters.Clear();
                DataTable dt = db.getDataTable(sql);
                if (dt != null && dt.Rows.Count > 0)
                {
                    foreach (DataRow dr in dt.Rows) {
                        UserCenEntry entry = new UserCenEntry();
                        string _cenName = dr["cen_name"].ToString();
                        entry.cenName = _cenName;
                        // Every value is copied as text via ToString, so NULL columns become empty
                        // strings.
                        entry.betMoneyMin = dr["bet_money_min"].ToString();
                        entry.betMoneyMax = dr["bet_money_max"].ToString();
                        entry.betMoneyQiMax = dr["bet_money_qi_max"].ToString();
                        entry.betMoneyRewardMax = dr["bet_money_reward_max"].ToString();
                        entry.betZhuihaoQishu = dr["bet_zhuihao_qishu"].ToString();
                        entry.betZhuihaoTime = dr["bet_zhuihao_times"].ToString();
                        entry.lucky28MinBet = dr["lucky28_min_bet"].ToString();
                        entry.lucky28MaxBet = dr["lucky28_max_bet"].ToString();
                        // A repeated cen_name keeps the first row read.
                        if (!ht.ContainsKey(_cenName)) {
                            ht.Add(_cenName, entry);
                        }
                    }
                }
                // Throws KeyNotFoundException when the tier is not in user_cen, including the
                // "A00001" fallback.
                return ht[cenName];
            }
        }


        /// <summary>
        /// 获取用户曾名称 根据曾名称
        /// </summary>
        public DataTable getUserCeng(string cen_name)
        {
            // Returns the raw matching rows straight from the table, without the cache.
            string sql = "SELECT * FROM [user_cen] where cen_name=@cen_name";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@cen_name", SqlDbType.NVarChar).Value = cen_name;

            return db.getDataTable(sql);
        }

        public void updateUserCen(string id, string agZrsxRate, string agDzyxRate, string ngZrsxRate,
            string ngDzyxRate, string ngSportRate, string ngCpRate, string ptDzyxRate, string betRakeback) {
            // Writes only the rate columns and bet_rakeback of the row with this id; the bet
            // limits that getUserCengCache holds are not touched here.
            string sql = @"update user_cen set ag_zrsx_rate=@agZrsxRate,ag_dzyx_rate=@agDzyxRate,ng_zrsx_rate=@ngZrsxRate,
                            ng_dzyx_rate=@ngDzyxRate,ng_sport_rate=@ngSportRate,ng_cp_rate=@ngCpRate,pt_dzyx_rate=@ptDzyxRate,
                            bet_rakeback=@betRakeback where id=@id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);
            db.comm.Parameters.AddWithValue("@agZrsxRate", agZrsxRate);
            db.comm.Parameters.AddWithValue("@agDzyxRate", agDzyxRate);
            db.comm.Parameters.AddWithValue("@ngZrsxRate", ngZrsxRate);
            db.comm.Parameters.AddWithValue("@ngDzyxRate", ngDzyxRate);
            db.comm.Parameters.AddWithValue("@ngSportRate", ngSportRate);
            db.comm.Parameters.AddWithValue("@ngCpRate", ngCpRate);
            db.comm.Parameters.AddWithValue("@ptDzyxRate", ptDzyxRate);
            db.comm.Parameters.AddWithValue("@betRakeback", betRakeback);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// Keyed by cen_name, keeping the first row for a repeated name; each value also carries
        /// the row id that updateUserCen expects.
        /// </summary>
        public System.Collections.Generic.Dictionary<string, RakebackEntry> loadRakebackMap() {

            string sql = "select * from [user_cen] ";

            db.comm.Parameters.Clear();
            DataTable dt = db.getDataTable(sql);
            System.Collections.Generic.Dictionary<string, RakebackEntry> retMap = new System.Collections.Generic.Dictionary<string, RakebackEntry>();
            foreach (DataRow dr in dt.Rows) {
                RakebackEntry re = new RakebackEntry();
                string _cenName = dr["cen_name"].ToString();
                re.id = dr["id"].ToString();
                re.cenName = _cenName;
                re.agZrsxRate = dr["ag_zrsx_rate"].ToString();
                re.agDzyxRate = dr["ag_dzyx_rate"].ToString();
                re.ngZrsxRate = dr["ng_zrsx_rate"].ToString();
                re.ngDzyxRate = dr["ng_dzyx_rate"].ToString();
                re.ngSportRate = dr["ng_sport_rate"].ToString();
                re.ngCpRate = dr["ng_cp_rate"].ToString();
                re.ptDzyxRate = dr["pt_dzyx_rate"].ToString();
                re.betRakeback = dr["bet_rakeback"].ToString();
                if (!retMap.ContainsKey(_cenName)) {
                    retMap.Add(_cenName, re);
                }
            }
            return retMap;
        }

        /// <summary>
        /// Unlike loadRakebackMap, keeps every row, duplicate names included, in the order the
        /// query returns them.
        /// </summary>
        public System.Collections.Generic.List<RakebackEntry> loadRakebackEntrys() {

            string sql = "select * from [user_cen] ";

            db.comm.Parameters.Clear();
            DataTable dt = db.getDataTable(sql);
            System.Collections.Generic.List<RakebackEntry> entryList = new System.Collections.Generic.List<RakebackEntry>();
            foreach (DataRow dr in dt.Rows) {
                RakebackEntry re = new RakebackEntry();
                re.id = dr["id"].ToString();
                re.cenName = dr["cen_name"].ToString();
                re.agZrsxRate = dr["ag_zrsx_rate"].ToString();
                re.agDzyxRate = dr["ag_dzyx_rate"].ToString();
                re.ngZrsxRate = dr["ng_zrsx_rate"].ToString();
                re.ngDzyxRate = dr["ng_dzyx_rate"].ToString();
                re.ngSportRate = dr["ng_sport_rate"].ToString();
                re.ngCpRate = dr["ng_cp_rate"].ToString();
                re.ptDzyxRate = dr["pt_dzyx_rate"].ToString();
                re.betRakeback = dr["bet_rakeback"].ToString();
                entryList.Add(re);
            }
            return entryList;
        }

        /// <summary>
        /// Never returns null: with no matching id, every field of the entry is null, so a caller
        /// can tell a miss by re.id being null.
        /// </summary>
        public RakebackEntry loadRakebackEntryById(string id) {
            string sql = "select * from [user_cen] where id=@id";
            RakebackEntry re = new RakebackEntry();
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0) {
                DataRow dr = dt.Rows[0];
                re.id = dr["id"].ToString();
                re.cenName = dr["cen_name"].ToString();
                re.agZrsxRate = dr["ag_zrsx_rate"].ToString();
                re.agDzyxRate = dr["ag_dzyx_rate"].ToString();
                re.ngZrsxRate = dr["ng_zrsx_rate"].ToString();
                re.ngDzyxRate = dr["ng_dzyx_rate"].ToString();
                re.ngSportRate = dr["ng_sport_rate"].ToString();
                re.ngCpRate = dr["ng_cp_rate"].ToString();
                re.ptDzyxRate = dr["pt_dzyx_rate"].ToString();
                re.betRakeback = dr["bet_rakeback"].ToString();
            }
            return re;
        }

        /// <summary>
        /// Reads the database on every call and, unlike getUserCengCache, returns an entry with all
        /// fields null instead of throwing when the tier is missing.
        /// </summary>
        public UserCenEntry loadUserCenEntryByName(string cenName) {
            if (string.IsNullOrEmpty(cenName)) {
                cenName = "A00001";
            }
            string sql = "select * from [user_cen] where cen_name=@cenName";
            UserCenEntry entry = new UserCenEntry();
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@cenName", cenName);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0) {
                DataRow dr = dt.Rows[0];
                entry.cenName = dr["cen_name"].ToString();
                entry.betMoneyMin = dr["bet_money_min"].ToString();
                entry.betMoneyMax = dr["bet_money_max"].ToString();
                entry.betMoneyQiMax = dr["bet_money_qi_max"].ToString();
                entry.betMoneyRewardMax = dr["bet_money_reward_max"].ToString();
                entry.betZhuihaoQishu = dr["bet_zhuihao_qishu"].ToString();
                entry.betZhuihaoTime = dr["bet_zhuihao_times"].ToString();
                entry.lucky28MinBet = dr["lucky28_min_bet"].ToString();
                entry.lucky28MaxBet = dr["lucky28_max_bet"].ToString();
            }
            return entry;
        }
        taltanor.system.manageDB db = new taltanor.system.manageDB();
        /// <summary>
        /// Within this class only getUserCengCache fills it, and it is shared by every instance of
        /// CUser_Ceng.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, UserCenEntry> ht = new System.Collections.Generic.Dictionary<string,UserCenEntry>();
        /// <summary>
        /// Static, so the lock serializes reloads across all instances, even though each instance
        /// queries through its own db.
        /// </summary>
        private static object symObj = new object();
        /// <summary>
        /// Set at type initialization while ht is still empty, so the first call reloads despite
        /// the fresh timestamp.
        /// </summary>
        private static DateTime last_update_time = DateTime.Now;
    }

    /// <summary>
    /// Holds one user_cen row's rakeback columns, each kept as the text ToString produced.
    /// </summary>
    public class RakebackEntry {
        public RakebackEntry() {
        }

        public string id;
        public string cenName;
        public string agZrsxRate;
        public string agDzyxRate;
        public string ngZrsxRate;
        public string ngDzyxRate;
        public string ngSportRate;
        public string ngCpRate;
        public string ptDzyxRate;
        public string betRakeback;
    }

    /// <summary>
    /// Holds one tier's betting limits as text; the fields stay null when no row was found.
    /// </summary>
    public class UserCenEntry {
        public UserCenEntry() {
        }
        public string cenName;
        public string betMoneyMin;
        public string betMoneyMax;
        public string betMoneyQiMax;
        public string betMoneyRewardMax;
        public string betZhuihaoQishu;
        public string betZhuihaoTime;
        public string lucky28MinBet;
        public string lucky28MaxBet;
    }
}
