/*
 * Writes and reads rows of the system_log table on the connection string
 * CConnString.connString_money. Instance queries share the db field and clear its parameters
 * before each query, while addlog and updatelogAddress each create their own manageDB and call
 * closeDB when done. The cross-user lookups find other users' entries from the last two days that
 * share this user's IP addresses, either reading those addresses from the log or taking them as a
 * comma-separated list. GetAllip and updatelogAddress let a caller fill in the address column a
 * batch at a time.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ClsDatabase
{
    /// <summary>
    /// Summary description for CDBSystemLog.
    /// </summary>
    public class CDBSystemLog
    {
        public taltanor.system.manageDB db;
        public CDBSystemLog()
        {
            db = new taltanor.system.manageDB();
            db.connString = CConnString.connString_money;
        }

        /////////////////////////////////////////////////////////
        //新增system_log
        /////////////////////////////////////////////////////////
        public static void addlog(string user_id,  string log_type, string detail,string ip)
        {

            // A manageDB of its own lets addlog be called without an instance of this class.
            taltanor.system.manageDB db = new taltanor.system.manageDB();
            db.connString = CConnString.connString_money;
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar);
            db.comm.Parameters["@user_id"].Value = user_id;
            db.comm.Parameters.AddWithValue("@log_type", log_type);
            db.comm.Parameters.AddWithValue("@detail", detail);
            db.comm.Parameters.AddWithValue("@ip", ip);
            db.excuteSQL("insert into [system_log]([user_id],[log_type],[detail],[ip]) values(@user_id,@log_type,@detail,@ip)");
            db.closeDB();
        }
        /////////////////////////////////////////////////////
        //根据用户id返回最新100条系统日志
        /////////////////////////////////////////////////////
        public DataTable GetTopByUser_id(string user_id)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar);
            db.comm.Parameters["@user_id"].Value = user_id;

            // Newest first by id, capped at 100 rows.
            string sql = "select top 100 [id],[user_id],[log_type],[detail],[ip],[add_time] from system_log where [user_id]=@user_id order by id desc";
            return db.getDataTable(sql);
        }

        /// <summary>
        /// 根据userId查询一段时间内与ip地址相同的日志
        /// </summary>
        public DataTable GetTopSameLogByUser_id(string user_id) {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar);
            db.comm.Parameters["@user_id"].Value = user_id;

            // DateTime.Now.Date is today's midnight, so the cutoff is midnight two days back and
            // the window covers the two previous days plus today; it is sent as text in yyyy-MM-dd
            // 00:00:00 form.
            DateTime adddate = DateTime.Now.Date.AddDays(-2);
            db.comm.Parameters.Add("@add_time", SqlDbType.NVarChar);
            db.comm.Parameters["@add_time"].Value = adddate.ToString("yyyy-MM-dd 00:00:00");

            // Returns other users' entries made from any IP this user has logged from; there is no
            // ORDER BY, so the database decides which 100 matching rows come back.
            string sql = "select top 100 [id],[user_id],[log_type],[detail],[ip],[add_time] from system_log where [user_id]<>@user_id and add_time>@add_time and ip in (select ip from system_log where [user_id]=@user_id group by ip)";
            return db.getDataTable(sql);
        }

        /// <summary>
        /// 根据userId查询一段时间内与ip地址相同的日志，先根据user_id查询ip在入参ips查询日志(相当于缓存，减轻服务器压力)
        /// </summary>
        public DataTable GetTopSameLogByUser_id(string user_id, string ips)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar);
            db.comm.Parameters["@user_id"].Value = user_id;

            DateTime adddate = DateTime.Now.Date.AddDays(-2);
            db.comm.Parameters.Add("@add_time", SqlDbType.NVarChar);
            db.comm.Parameters["@add_time"].Value = adddate.ToString("yyyy-MM-dd 00:00:00");

            string sql = "select top 100 [id],[user_id],[log_type],[detail],[ip],[add_time] from system_log where [user_id]<>@user_id and add_time>@add_time";
			// With no ips, GetTopSameLogByUser_id(user_id) reads the user's own addresses from the log.
			if (!string.IsNullOrWhiteSpace(ips))
            {
                // Each comma-separated IP becomes its own parameter: @ip0,@ip1,...
                string[] ipList = ips.Split(',');
                string param = string.Empty;
                for (int i = 0; i < ipList.Length; i++)
                {
                    // Entries are not trimmed, so "x, y" sends " y" with its leading space; for
                    // "x,y" the clause becomes ip in (@ip0,@ip1).
                    db.comm.Parameters.AddWithValue("@ip" + i, ipList[i]);
                    param += (i > 0 ? "," : "") + "@ip" + i;
                }
                sql += " and ip in (" + param + ")";
            }
            else
            {
                // The one-argument overload clears and re-adds @user_id and @add_time itself.
                return GetTopSameLogByUser_id(user_id);
            }
            return db.getDataTable(sql);
        }

        /// <summary>
        /// 按用户ID，查询该用户的登录ip
        /// </summary>
        public DataTable GetUserIp(string user_id)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar);
            db.comm.Parameters["@user_id"].Value = user_id;

            // group by ip returns each distinct address once.
            string sql = "select ip from system_log where [user_id]=@user_id group by ip";
            return db.getDataTable(sql);
        }
        /////////////////////////////////////////////////////
        //根据日志类型返回最新100条系统日志
        /////////////////////////////////////////////////////
        public DataTable GetTopBylog_type(string log_type)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@log_type", log_type);

            // like uses the value as given: the caller supplies any % wildcards, and without them
            // only an exact match is found.
            string sql = "select top 100 [id],[user_id],[log_type],[detail],[ip],[add_time] from system_log where log_type like @log_type order by id desc";
            return db.getDataTable(sql);
        }
        /////////////////////////////////////////////////////
        //根据日志内容返回最新50条系统日志
        /////////////////////////////////////////////////////
        public DataTable GetTopByContent(string Content)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@detail", Content);

            // Matches detail with like on the caller's pattern and returns at most 50 rows, newest
            // first.
            string sql = "select top 50 [id],[user_id],[log_type],[detail],[ip],[add_time] from system_log where detail like @detail order by id desc";
            return db.getDataTable(sql);
        }
        /////////////////////////////////////////////////////
        //返回最新top条系统日志
        /////////////////////////////////////////////////////
        public DataTable GetTop(int top)
        {
            db.comm.Parameters.Clear();

            // top is written into the SQL text, e.g. GetTop(20) reads the 20 highest ids.
            string sql = "select top "+top+" [id],[user_id],[log_type],[detail],[ip],[add_time] from system_log order by id desc";
            return db.getDataTable(sql);
        }

        /// <summary>
        /// 获取1000个ip
        /// </summary>
        public DataTable GetAllip()
        {
            db.comm.Parameters.Clear();

            // Picks up to 1000 rows whose address is still NULL; once updatelogAddress fills them
            // they drop out, so repeated calls move on to the remaining rows.
            string sql = "select top 1000 id,ip from system_log where address is null ";
            return db.getDataTable(sql);
        }

        /// <summary>
        /// 根据日志id，更新ip的地址
        /// </summary>
        public void updatelogAddress(string id, string address)
        {
            // The local manageDB hides the db field, so this update leaves the parameters on that
            // field untouched.
            taltanor.system.manageDB db = new taltanor.system.manageDB();
            db.connString = CConnString.connString_money;
            db.comm.Parameters.AddWithValue("@address", address);
            db.comm.Parameters.AddWithValue("@id", id);
            db.excuteSQL("UPDATE [system_log] SET [address] = @address WHERE id=@id");
            db.closeDB();
        }
    }
}
