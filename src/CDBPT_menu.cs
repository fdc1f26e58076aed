/*
 * Reads and writes rows of the pt_menu table through one manageDB per instance, and builds a
 * static lookup from active menu codes to menu names. Every instance method clears the shared
 * db.comm parameter list before it binds its own parameters, because the same command object keeps
 * its parameters from one call to the next. updatePTMenu and deletePTMenu first call
 * loadPTMenu4Id, so they must clear the list again after that lookup. Lookups return null when no
 * row matches, and update or delete return "error". Otherwise "ok" comes back once the statement
 * has been sent.
 */
using log4net;
using taltanor.system;
using System;
using System.Collections.Generic;
using System.Data;

namespace ClsDatabase
{
    public class CDBPT_menu
    {
        /// <summary>
        /// Holds the command whose parameter list every method below reuses, so two calls running
        /// at once on one instance would mix their parameters.
        /// </summary>
        public manageDB db = new manageDB();
        public static DateTime dt_start = DateTime.Now;
        public static Dictionary<string, string> ptMenus = new Dictionary<string, string>();

        public DataRow loadPTMenu4Id(string ptMenuId)
        {
            // A null or empty id returns null without a query, and updatePTMenu and deletePTMenu
            // turn that null into "error".
            if( string.IsNullOrEmpty(ptMenuId) )
            {
                return null;
            }

            string sql = "select * from pt_menu where pt_menu_id=@ptMenuId";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptMenuId", ptMenuId);
            DataTable dt = db.getDataTable(sql);
            // If several rows share the id, only the first row the query returns is used.
            if( dt != null && dt.Rows.Count > 0 )
            {
                return dt.Rows[0];
            }
            return null;
        }

        public DataRow loadPTMenu4Code(string ptMenuCode)
        {
            if( string.IsNullOrEmpty(ptMenuCode) )
            {
                return null;
            }

            string sql = "select * from pt_menu where pt_menu_code=@ptMenuCode";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptMenuCode", ptMenuCode);
            DataTable dt = db.getDataTable(sql);
            if( dt != null && dt.Rows.Count > 0 )
            {
                return dt.Rows[0];
            }
            return null;
        }

        public DataTable loadAllPTMenu()
        {
            // Only menus with status '1' are returned, ordered by pt_menu_sort. An empty result
            // becomes null instead of an empty table, so callers must check for null before they
            // read Rows.
            string sql = "select * from pt_menu where pt_menu_status='1' order by pt_menu_sort";
            db.comm.Parameters.Clear();
            DataTable dt = db.getDataTable(sql);
            if( dt != null && dt.Rows.Count > 0 )
            {
                return dt;
            }
            return null;
        }

        public string updatePTMenu(string ptMenuId, string ptMenuCode, string ptMenuName, string ptMenuStatus, string ptMenuSort)
        {
            // This existence check also binds db.comm, which is why the parameters are cleared
            // again before the update is bound.
            DataRow dr = loadPTMenu4Id(ptMenuId);
            if( dr == null )
            {
                return "error";
            }

            string sql = "update pt_menu set pt_menu_code=@ptMenuCode, pt_menu_name=@ptMenuName, pt_menu_status=@ptMenuStatus, pt_menu_sort=@ptMenuSort where pt_menu_id=@ptMenuId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptMenuId", ptMenuId);
            db.comm.Parameters.AddWithValue("@ptMenuCode", ptMenuCode);
            db.comm.Parameters.AddWithValue("@ptMenuName", ptMenuName);
            db.comm.Parameters.AddWithValue("@ptMenuStatus", ptMenuStatus);
            db.comm.Parameters.AddWithValue("@ptMenuSort", ptMenuSort);
            // The result is "ok" whatever the affected row count is, since only the row's
            // existence was checked beforehand.
            db.excuteSQL(sql);
            return "ok";
        }

        public string deletePTMenu(string ptMenuId)
        {
            DataRow dr = loadPTMenu4Id(ptMenuId);
            if( dr == null )
            {
                return "error";
            }

            string sql = "delete from pt_menu where pt_menu_id=@ptMenuId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptMenuId", ptMenuId);
            db.excuteSQL(sql);
            return "ok";
        }

        public void addPTMenu(string ptMenuCode, string ptMenuName, string ptMenuStatus, string ptMenuSort)
        {
            // The id is a new GUID in its default 36-character string form. Callers don't supply
            // it, and this method does not hand it back.
            string ptMenuId = Guid.NewGuid().ToString();
            string sql = "insert into pt_menu(pt_menu_id, pt_menu_code, pt_menu_name, pt_menu_status, pt_menu_sort) values(@ptMenuId,@ptMenuCode,@ptMenuName,@ptMenuStatus,@ptMenuSort)";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptMenuId", ptMenuId);
            db.comm.Parameters.AddWithValue("@ptMenuCode", ptMenuCode);
            db.comm.Parameters.AddWithValue("@ptMenuName", ptMenuName);
            db.comm.Parameters.AddWithValue("@ptMenuStatus", ptMenuStatus);
            db.comm.Parameters.AddWithValue("@ptMenuSort", ptMenuSort);
            db.excuteSQL(sql);
        }

        public static Dictionary<string, string> loadMenuCodeAndNameMap()
        {
            TimeSpan ts = DateTime.Now - dt_start;
            if( ts.Minutes > 5)
            {
                ptMenus.Clear();
                dt_start = DateTime.Now;
            }
               
            if (ptMenus.Count > 0)
            {
                return ptMenus;
            }
            
            // A separate manageDB is created here because the method is static and can't reach the
            // instance db field.
            manageDB db = new taltanor.system.manageDB();
            string sql = "select pt_menu_code, pt_menu_name from pt_menu where pt_menu_status='1' order by pt_menu_sort";
            db.comm.Parameters.Clear();
            DataTable dt = db.getDataTable(sql);
            Dictionary<string, string> map = new Dictionary<string, string>();
            if( dt != null && dt.Rows.Count > 0 )
            {
                foreach( DataRow dr in dt.Rows )
                {
                    // Rows arrive in pt_menu_sort order, so when two active menus share a code,
                    // the one sorted first keeps its name. Later duplicates are skipped, which
                    // stops Add from throwing on a repeated key.
                    if( !map.ContainsKey(dr["pt_menu_code"].ToString()) )
                    {
                        map.Add(dr["pt_menu_code"].ToString(), dr["pt_menu_name"].ToString());
                    }
                }
            }
            return map;
        }
    }
}
