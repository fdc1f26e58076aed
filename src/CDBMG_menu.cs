/*
 * Reads and writes rows of the mg_menu table through one shared manageDB instance, and every
 * instance method clears that command's parameter collection before binding its own values.
 * Lookups by id or by code return the first matching row or null. Update and delete first look the
 * row up by id and return "error" without running SQL when it is absent; otherwise they return
 * "ok". The static map method runs its own query on a separate manageDB and works alongside two
 * static fields, a timestamp and a dictionary that it clears once the elapsed time's minute
 * component exceeds five.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using taltanor.system;

namespace ClsDatabase
{
    public class CDBMG_menu
    {
        /// <summary>
        /// Parameters are bound on this instance's command, so each method must clear them first or
        /// values from the previous call would still be attached.
        /// </summary>
        public manageDB db = new manageDB();
        /// <summary>
        /// 通过菜单ID读取信息
        /// </summary>
        /// <returns></returns>
        public DataRow loadMGMenu4Id(string mgMenuId)
        {
            // A null or empty id returns null without a query, which is what makes updateMGMenu
            // and deleteMGMenu report "error" for such ids.
            if (string.IsNullOrEmpty(mgMenuId)) return null;
            string sql = "select * from mg_menu where mg_menu_id=@mgMenuId";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@mgMenuId", mgMenuId);
            DataTable dt = db.getDataTable(sql);
            // Only the first row is used, so if several rows share an id the rest are ignored.
            if (dt != null && dt.Rows.Count > 0) return dt.Rows[0];
            return null;
        }

        /// <summary>
        /// 通过菜单CODE读取信息
        /// </summary>
        /// <returns></returns>
        public DataRow loadMGMenu4Code(string ptMenuCode)
        {
            // Same pattern as loadMGMenu4Id, matching on mg_menu_code instead of the id.
            if (string.IsNullOrEmpty(ptMenuCode)) return null;
            string sql = "select * from mg_menu where mg_menu_code=@ptMenuCode";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptMenuCode", ptMenuCode);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0) return dt.Rows[0];
            return null;
        }

        /// <summary>
        /// 读取全部启用的菜单数据集
        /// </summary>
        /// <returns></returns>
        public DataTable loadAllMGMenu()
        {
            // Only rows whose status is the string '1' are read, in mg_menu_sort order. An empty
            // result comes back as null rather than an empty table, so callers must check for
            // null.
            string sql = "select * from mg_menu where mg_menu_status='1' order by mg_menu_sort";
            db.comm.Parameters.Clear();
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0) return dt;
            return null;
        }

        /// <summary>
        /// 更新菜单
        /// </summary>
        /// <returns></returns>
        public string updateMGMenu(string mgMenuId, string ptMenuCode, string ptMenuName, string ptMenuStatus, string ptMenuSort)
        {
            // The existence check doubles as validation: an empty or unknown id yields "error" and
            // no UPDATE runs. "ok" only means the statement was issued, not that a row changed.
            DataRow dr = loadMGMenu4Id(mgMenuId);
            if (dr == null) return "error";
            // All four columns are overwritten, so a caller changing only the name must still pass
            // the current code, status and sort values.
            string sql = "update mg_menu set mg_menu_code=@ptMenuCode, mg_menu_name=@ptMenuName, mg_menu_status=@ptMenuStatus, mg_menu_sort=@ptMenuSort where mg_menu_id=@mgMenuId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@mgMenuId", mgMenuId);
            db.comm.Parameters.AddWithValue("@ptMenuCode", ptMenuCode);
            db.comm.Parameters.AddWithValue("@ptMenuName", ptMenuName);
            db.comm.Parameters.AddWithValue("@ptMenuStatus", ptMenuStatus);
            db.comm.Parameters.AddWithValue("@ptMenuSort", ptMenuSort);
            db.excuteSQL(sql);
            return "ok";
        }

        /// <summary>
        /// 删除菜单
        /// </summary>
        /// <returns></returns>
        public string deleteMGMenu(string mgMenuId)
        {
            // Like updateMGMenu, the lookup gates the DELETE: a missing id returns "error" before
            // any delete is attempted.
            DataRow dr = loadMGMenu4Id(mgMenuId);
            if (dr == null) return "error";
            string sql = "delete from mg_menu where mg_menu_id=@mgMenuId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@mgMenuId", mgMenuId);
            db.excuteSQL(sql);
            return "ok";
        }

        /// <summary>
        /// 新增菜单
        /// </summary>
        /// <returns></returns>
        public void addMGMenu(string ptMenuCode, string ptMenuName, string ptMenuStatus, string ptMenuSort)
        {
            // The key is generated here as a new GUID string, so callers never supply it. Nothing
            // here checks mg_menu_code for duplicates.
            string mgMenuId = Guid.NewGuid().ToString();
            string sql = "insert into mg_menu(mg_menu_id, mg_menu_code, mg_menu_name, mg_menu_status, mg_menu_sort) values(@mgMenuId,@ptMenuCode,@ptMenuName,@ptMenuStatus,@ptMenuSort)";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@mgMenuId", mgMenuId);
            db.comm.Parameters.AddWithValue("@ptMenuCode", ptMenuCode);
            db.comm.Parameters.AddWithValue("@ptMenuName", ptMenuName);
            db.comm.Parameters.AddWithValue("@ptMenuStatus", ptMenuStatus);
            db.comm.Parameters.AddWithValue("@ptMenuSort", ptMenuSort);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// Start of the current window for the static map; it is shared by every instance and
        /// thread.
        /// </summary>
        public static DateTime dt_start = DateTime.Now;
        public static Dictionary<string, string> ptMenus = new Dictionary<string, string>();

        /// <summary>
        /// 读取菜单代码和名称
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, string> loadMenuCodeAndNameMap()
        {
            // TimeSpan.Minutes is the minute component (0–59), not the total. For example, 6 min
            // 10 s gives 6 and resets the window, while 1 h 2 min gives 2 and does not.
            TimeSpan ts = DateTime.Now - dt_start;
            if (ts.Minutes > 05)
            {
                ptMenus.Clear();
                dt_start = DateTime.Now;
            }
            // When the static dictionary has entries, that shared instance itself is returned.
            if (ptMenus.Count > 0) return ptMenus;

            manageDB db = new manageDB();
            string sql = "select mg_menu_code, mg_menu_name from mg_menu where mg_menu_status='1' order by mg_menu_sort";
            db.comm.Parameters.Clear();
            DataTable dt = db.getDataTable(sql);
            // When the query runs, a fresh dictionary is built and returned. An empty or null
            // result gives an empty map, not null.
            Dictionary<string, string> dic = new Dictionary<string, string>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    // If codes repeat, the name from the first row in sort order is kept, because
                    // later duplicates are skipped.
                    if (!dic.ContainsKey(dr["mg_menu_code"].ToString()))
                        dic.Add(dr["mg_menu_code"].ToString(), dr["mg_menu_name"].ToString());
                }
            }
            return dic;
        }
    }
}
