/*
 * Reads the database server's current time through GETDATE and falls back to the local machine's
 * time when no row comes back.
 */
using System;
using taltanor.system;
using System.Data;
using System.Data.SqlTypes;

namespace ClsDatabase
{
    public class CDBServer
    {
        /// <summary>
        /// 获得服务器当前时间
        /// </summary>
        /// <returns></returns>
        public static DateTime GetServerCurrentTime()
        {
            // A fresh manageDB per call, since the method is static and the class keeps no field.
            manageDB db = new manageDB();
            DateTime currentTime = DateTime.Now;
            string strSql = "SELECT GETDATE() AS currentTime";
            DataTable dt = db.getDataTable(strSql);
            if (dt.Rows.Count > 0)
            {
                currentTime = Convert.ToDateTime(dt.Rows[0]["currentTime"]);
            }
            return currentTime;
        }
    }
}
