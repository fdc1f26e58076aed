/*
 * Looks up game names by game_type through a process-wide cache, and fetches rows of
 * bbin_game_type by game_id. The cache is a static synchronized Hashtable filled by GetAll, which
 * clears it and reloads the whole table. GetByGame_type reloads the cache when it is empty or
 * older than ten minutes, and runs a direct query when a type is still missing.
 */
using System;
using System.Linq;
using System.Data;
using System.Data.SqlClient;
using System.Collections;
using taltanor.system;

namespace ClsDatabase
{
    /// <summary>
    /// bbin游戏类型db
    /// </summary>
    public class CDBbbin_game_type
    {
        public manageDB db = new manageDB();
        /// <summary>
        /// log4net对象
        /// </summary>
        public static readonly log4net.ILog log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        // 静态变量保存上一次刷新的时间
        static DateTime last_update_time = DateTime.Now;
        /// <summary>
        /// 定义一个缓存的得对象
        /// </summary>
        public static Hashtable ht = Hashtable.Synchronized(new Hashtable());
        /// <summary>
        /// 加入线程锁
        /// </summary>
        static object symObj = new Object();

        /// <summary>
        /// 获得所有的游戏类型
        /// </summary>
        /// <returns></returns>
        public DataView GetAll()
        {
            db.comm.Parameters.Clear();
            string sql = "select  * from [bbin_game_type]";

            DataView dv = db.getDataView(sql);
            ht.Clear();

            foreach (DataRow row in dv.Table.Rows)
            {
                // Hashtable.Add throws on a repeated key, so game_type values must be unique in
                // the table for the reload to finish.
                ht.Add(row["game_type"].ToString(), row["game_name"].ToString());
            }

            return dv;
        }

        /// <summary>
        /// 根据游戏编号获得名称
        /// </summary>
        /// <param name="game_type"></param>
        /// <returns></returns>
        public string GetByGame_type(string game_type)
        {
            // For example, a last refresh 11 minutes ago gives TotalMinutes of 11, which is over
            // 10, so the whole table is reloaded.
            TimeSpan secondSpan = DateTime.Now - last_update_time;

            // Holding the lock lets only one caller at a time clear and refill the cache, and
            // check it.
            lock (symObj)
            {
                // 如果超过10分钟刷新一次数据或者为0 
                if (secondSpan.TotalMinutes > 10 || ht.Count <= 0)
                {
                    GetAll();
                    last_update_time = DateTime.Now;
                }

                if (ht.ContainsKey(game_type))
                {
                    return ht[game_type].ToString();
                }
            }

            // A type missing from the cache is read straight from the table, and the result is not
            // added to the cache.
            db.comm.Parameters.Clear();
            string sql = "select top 1 game_name from [bbin_game_type] where game_type=@game_type";
            db.comm.Parameters.AddWithValue("@game_type", game_type);

            SqlDataReader dr = db.getDataReader(sql);
            try
            {
                if (dr.Read())
                {
                    return dr[0].ToString();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
            }
            finally
            {
                // The reader and the connection are both closed whether the read found a row,
                // found nothing or threw. A logged exception ends in the empty-string return.
                dr.Close();
                db.closeDB();
            }

            return "";
        }

        /// <summary>
        /// 获得对应的游戏ID
        /// </summary>
        /// <param name="game_id"></param>
        /// <returns></returns>
        public DataTable getByGame_id(string game_id)
        {
            string sql = "select * from [bbin_game_type] where game_id=@game_id";

            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@game_id", game_id);

            return db.getDataTable(sql);
        }

    }
}
