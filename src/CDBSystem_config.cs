/*
 * Reads and writes name/value settings in the system_config table, with a cache shared by the
 * whole process in front of reads. The parameterless GetInfo reloads every row into the static
 * Hashtable. The named GetInfo overloads call it when the cache is empty or more than ten minutes
 * old, then read from the table or fall back to a direct query. Each instance owns its own
 * database helper, and every method clears the command parameters before it queries.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;
using taltanor;
using System.Data.SqlClient;
using System.Security.Cryptography;
using log4net;
using System.Reflection;
namespace ClsDatabase
{
    public class CDBSystem_config
    {
        public static readonly ILog log = LogManager.GetLogger(MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// The helper's single command object is reused by every method, which is why each one
        /// clears Parameters before adding its own.
        /// </summary>
        public taltanor.system.manageDB db = new taltanor.system.manageDB();

        /// <summary>
        /// Shared by all instances: keys are config_name values as stored, values are config_value
        /// strings. Synchronized covers single calls, while the multi-step refill also locks
        /// SyncRoot.
        /// </summary>
        public static Hashtable ht = Hashtable.Synchronized(new Hashtable());
        private static DateTime last_update_time = DateTime.Now;
        public CDBSystem_config()
        {
        }
        public CDBSystem_config(string Connectionstring)
        {
            db = new taltanor.system.manageDB();
            db.connString = Connectionstring;
        }
        /// <summary>
        /// 重装系统配置
        /// </summary>
        public void Reset()
        {
            ht.Clear();
        }
        /// <summary>
        /// 得到所有
        /// </summary>
        /// <returns></returns>
        public DataView GetInfo()
        {
            db.comm.Parameters.Clear();

            string sql = "SELECT [config_name],[config_value] FROM [system_config]";
            DataView dv = db.getDataView(sql);
            // Refills run one at a time; readers can briefly see a partial cache, and a duplicate
            // config_name makes Add throw midway.
            lock (ht.SyncRoot)
            {
                ht.Clear();

                foreach (DataRow dr in dv.Table.Rows)
                {
                    ht.Add(dr["config_name"].ToString(), dr["config_value"].ToString());
                }
            }
            return dv;
        }

        /// <summary>
        /// 添加或修改系统配置
        /// </summary>
        /// <param name="config_type"></param>
        /// <param name="config_name"></param>
        /// <param name="config_value"></param>
        public void UpdateSystem_Value(string config_type, string config_name, string config_value)
        {
            string sql;
            sql = "SELECT * FROM [system_config] WHERE [config_type]=@config_type AND [config_name]=@config_name";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@config_type", config_type);
            // The name is upper-cased for both the existence check and the write, so saving "abc"
            // and "ABC" under one type reaches the same row. @config_value is bound here so that
            // whichever statement follows finds it.
            db.comm.Parameters.AddWithValue("@config_name", config_name.ToUpper());
            db.comm.Parameters.AddWithValue("@config_value", config_value);
            // Existence is keyed by type plus name, so the same name under another type gets its
            // own inserted row. The cache is not touched, so cached reads keep the old value until
            // the next ten-minute refresh or Reset.
            if (db.getDataTable(sql).Rows.Count > 0)
            {//存在
                sql = "UPDATE [system_config] SET [config_name]=@config_name,[config_value]=@config_value where [config_type]=@config_type AND [config_name]=@config_name";
                db.excuteSQL(sql);
            }
            else
            {
                sql = "INSERT INTO [system_config] ([config_type],[config_name],[config_value]) VALUES (@config_type,@config_name,@config_value)";
                db.excuteSQL(sql);
            }
        }




        public int GetDefault_down_user_level()
        {
            int result = 8;
            string sDefault_user_level = GetInfo("default_down_user_level");
            //上下线层数
            if (string.IsNullOrEmpty(sDefault_user_level))
            {
                return 8;
            }
            // A non-numeric setting gives the default 8 too.
            if (!int.TryParse(sDefault_user_level, out result))
            {
                return 8;
            }
            return result;
        }
        public string GetDefault_user_up_id()
        {
            // Used whenever the setting is missing or empty; any non-empty value is returned as
            // is.
            string defaultUid = "100001";
            string sDefault_user_name = GetInfo("DEFAULT_XUXIAN_USER_UP");
            if (!string.IsNullOrEmpty(sDefault_user_name))
            {
                defaultUid = sDefault_user_name;
            }
            return defaultUid;
        }
        /// <summary>
        /// 包含缓存以及数据库
        /// 得到匹配配置
        /// </summary>
        /// <param name="configName">配置名</param>
        /// <returns></returns>
        public string GetInfo(string configName, bool memcached)
        {
            configName = configName.ToUpper();
            if (memcached)
            {
                // Refills when the last refresh is over ten minutes old or the cache is empty. For
                // example, after a refresh at 10:00, a call at 10:11 gives 11 minutes and reloads,
                // while one at 10:09 reads the cache.
                if ((DateTime.Now - last_update_time).TotalMinutes > 10 || ht.Count <= 0)
                {
                    GetInfo();
                    last_update_time = DateTime.Now;
                }
                if (ht.ContainsKey(configName))
                {
                    return ht[configName].ToString();
                }
            }
            // Reached when caching is off or the name is not in the cache, so a name absent from
            // the table costs one query per call. A missing row then yields an empty string.
            db.comm.Parameters.Clear();
            string sql = "SELECT TOP 1 config_value FROM [system_config] WHERE [config_name]=@config_name";
            db.comm.Parameters.Add("@config_name", SqlDbType.NVarChar).Value = configName;
            object scalar = db.GetScalar(sql);
            if (scalar == null)
            {
                return "";
            }
            return scalar.ToString();
        }
        public string GetInfo(string configName)
        {
            return GetInfo(configName, true);
        }
        public Dictionary<string, string> GetInfo(bool memcached, params string[] names)
        {
            Dictionary<string, string> result = new Dictionary<string, string>();
            if (memcached)
            {
                TimeSpan diff = (DateTime.Now - last_update_time);
                if (diff.TotalMinutes > 10 || ht.Count <= 0)
                {
                    GetInfo();
                    last_update_time = DateTime.Now;
                }
                // Names are matched as given, without upper-casing, and names not in the cache are
                // left out of the result. A name listed twice makes Add throw.
                foreach (string name in names)
                {

                    if (ht.ContainsKey(name))
                    {
                        result.Add(name, ht[name].ToString());

                    }
                }
                return result;
            }
            db.comm.Parameters.Clear();
            // Builds <root><config_name>A</config_name>...</root> so one query fetches every
            // requested name. The exist() test keeps a row when some element's text equals that
            // row's config_name; NULL values come back as empty strings.
            StringBuilder builder = new StringBuilder("<root>");
            foreach (string item in names)
            {

                builder.AppendFormat("<config_name>{0}</config_name>", item);
            }
            builder.Append("</root>");
            string sql = "SELECT [config_name],[config_value] FROM [system_config] WHERE @xml.exist('/root/config_name[text()=sql:column(\"config_name\")]')=1";
            db.comm.Parameters.Add("@xml", SqlDbType.Xml).Value = builder.ToString();
            foreach (DataRow row in db.getDataTable(sql).Rows)
            {
                if (row["config_value"] is System.DBNull)
                {
                    result.Add(row["config_name"].ToString(), string.Empty);
                }
                else
                {
                    result.Add(row["config_name"].ToString(), row["config_value"].ToString());
                }
            }
            return result;
        }
        public string GetSYS_time()
        {
            db.comm.Parameters.Clear();
            // Reads the database server's clock, not the local one. The FROM clause returns a row
            // only when system_config has one.
            string sql = "select top 1 GETDATE() as sys_time from [system_config]";
            return db.GetScalar(sql).ToString();
        }
    }
}
