/*
 * Reads and maintains rows of the mg_setting table through one shared manageDB instance, whose
 * command parameter collection each query clears and refills before it runs. The front and back
 * list pages both go through the private paged query and the count query with the same filter
 * arguments, so a page of rows and its total come from matching filter code. The back page then
 * turns codes and 1/0 flags into display text, while the front page forces status 1 and normalizes
 * image file names. Update and delete look the row up by mg_id first and return "error" when it is
 * absent, otherwise "ok". Inserts get a new GUID as mg_id.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using taltanor;
using taltanor.system;

namespace ClsDatabase
{

    /// <summary>
    /// MG电子游戏
    /// Summary description for CDBMG_setting.
    /// </summary>
    public class CDBMG_setting
    {
        public CDBMG_setting()
        {
        }

        /// <summary>
        /// Shared by every method in this class; because each method clears db.comm.Parameters
        /// first, values left from an earlier query are not sent with the next one.
        /// </summary>
        public manageDB db = new manageDB();


        /// <summary>
        /// Returns every hot (is_hot=1) and active (status=1) row, most-clicked first, with no
        /// paging; loadMGHot is the same query capped at top rows.
        /// </summary>
        public DataTable LoadAll()
        {
            string sql = "select  * from mg_setting where is_hot=1 and status=1 order by click_count desc";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }


        public DataTable loadMGHot(int top) {
            // The count is written into the SQL text rather than passed as a parameter; for top 5
            // the query becomes select top 5 * with the same filters, ordered by click_count
            // descending.
            string sql = "select top " + top + " * from mg_setting where is_hot=1 and status=1 order by click_count desc";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }

        /// <summary>
        /// Selects Item_ID by that same Item_ID, so a hit returns the value that was passed in; the
        /// call works as an existence check that gives "" for a null, empty or unknown ItemID.
        /// </summary>
        public string loadMGCode4ItemID(string ItemID) {
            if (string.IsNullOrEmpty(ItemID)) {
                return "";
            }
            string sql = "select Item_ID from mg_setting where Item_ID=@ItemID";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ItemID", ItemID);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0) {
                return dt.Rows[0]["Item_ID"].ToString();
            }
            return "";
        }

        /// <summary>
        /// Looks a row up by its mg_id key and returns the first match, or null for an empty id or
        /// no match; upateMGSetting and deleteMGSetting use it to choose between "error" and going
        /// ahead.
        /// </summary>
        public System.Data.DataRow loadMGSetting4Id(string ptId) {
            if (string.IsNullOrEmpty(ptId)) {
                return null;
            }
            string sql = "select * from mg_setting where mg_id=@ptId";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptId", ptId);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0) {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// Same lookup as loadMGSetting4Id but keyed on Item_ID; if several rows share an Item_ID,
        /// only the first row the database returns is used.
        /// </summary>
        public System.Data.DataRow loadMGSetting4Code(string Item_ID)
        {
            if (string.IsNullOrEmpty(Item_ID))
            {
                return null;
            }
            string sql = "select * from mg_setting where Item_ID=@Item_ID";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@Item_ID", Item_ID);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        public void addClickCount4ItemID(string ItemID) {
            // isnull turns a NULL click_count into 0 before adding 1, so such a row counts from 1.
            // Every row with this Item_ID is incremented, and an unknown ItemID changes nothing.
            string sql = "update mg_setting set click_count = isnull(click_count, 0) + 1 where Item_ID=@ItemID  ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ItemID", ItemID);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 查询后台的MG游戏Setting
        /// </summary>
        public MGSettingAllPage loadBackMGSetting(string Item_type, string mgTopLevel, string Item_ID, string Game_Name, string isNew, string isHot, string status,  int pageSize, int pageIndex) {
            // Both lookups are fetched once per call and used to turn stored codes into display
            // names; a code missing from either map shows as an empty string.
            Dictionary<string, string> menuMap = CDBMG_menu.loadMenuCodeAndNameMap();
            Dictionary<string, string> languageMap = loadLanguageMap();
            // Fetches the requested page first; the total comes from a separate count query
            // further down with the same filters.
            DataTable dt = loadMGSetting(Item_type, mgTopLevel, Item_ID, Game_Name, isNew, isHot, status, pageSize, pageIndex);
            MGSettingAllPage rep = new MGSettingAllPage();
            List<MGSettingAllView> list = new List<MGSettingAllView>();
            if(dt != null && dt.Rows.Count > 0){
                foreach (DataRow dr in dt.Rows) {
                    MGSettingAllView view = new MGSettingAllView();
                    view.ptId = dr["mg_id"].ToString();
                    view.ptName = dr["pt_name"].ToString();
                    view.Item_ID = dr["Item_ID"].ToString();
                    view.ptUrl = dr["pt_url"].ToString();
                    // pt_language codes are matched case-sensitively against loadLanguageMap, so
                    // "EN" becomes its label while "en" becomes "".
                    view.ptLanguage = languageMap.TryGetValue(dr["pt_language"].ToString(), out string language) ? language : "";
                    view.mgTopLevel = dr["Top_Level"].ToString();
                    view.ptMenuName = menuMap.TryGetValue(dr["Top_Level"].ToString(), out string menuName) ? menuName : "";
                    // ItemID repeats Item_ID, so both view fields carry the same value.
                    view.ItemID = dr["Item_ID"].ToString();
                    view.Game_Name = dr["Game_Name"].ToString();
                    // Only the exact text "1" maps to "是"; NULL (which ToString turns into "") or
                    // any other value gives "否". The same rule applies to is_hot and status.
                    view.isNew = "1".Equals(dr["is_new"].ToString()) ? "是" : "否";
                    view.isHot = "1".Equals(dr["is_hot"].ToString()) ? "是" : "否";
                    view.status = "1".Equals(dr["status"].ToString()) ? "是" : "否";
                    view.ptSort = dr["pt_sort"].ToString();
                    view.clickCount = dr["click_count"].ToString();
                    list.Add(view);
                }
            }
            rep.rows = list;

            // total counts every row that matches the filters, not only the rows on this page.
            rep.total = loadMGSettingCount(Item_type, mgTopLevel, Item_ID, Game_Name, isNew, isHot, status);
            return rep;
        }


        /// <summary>
        /// 查询前台，前台的查询要传第一个menuTopLevel
        /// </summary>
        public MGSettingPage loadFrontMGSetting(string Item_type, string mgTopLevel, string isNew, string isHot, int pageSize, int pageIndex) {
            // The front list never filters by Item_ID or game name and always passes status "1",
            // so only active rows appear, and the count below uses the same fixed filters.
            DataTable dt = loadMGSetting(Item_type, mgTopLevel, "", "", isNew, isHot, "1", pageSize, pageIndex);
            MGSettingPage rep = new MGSettingPage();
            List<MGSettingView> list = new List<MGSettingView>();
            if (dt != null && dt.Rows.Count > 0){
                foreach (DataRow dr in dt.Rows) {
                    MGSettingView view = new MGSettingView();
                    view.mg_id = dr["mg_id"].ToString();
                    view.App_ID = dr["App_ID"].ToString();
                    view.Item_ID = dr["Item_ID"].ToString();
                    view.Game_Name = dr["Game_Name"].ToString();
                    view.Chinese_Game_Name = dr["Chinese_Game_Name"].ToString();
                    string imageName = dr["Button_Image_Name"].ToString();
                    // Drops everything up to the first slash when that slash is not the first
                    // character, e.g. "icons/Slots01" becomes "Slots01"; a name with more slashes
                    // keeps the rest, so "a/b/c" becomes "b/c".
                    if (imageName.IndexOf("/") > 0){
                        imageName = imageName.Substring(imageName.IndexOf("/") + 1);
                    }
                    // A name with no dot, or with a dot only in first place, gets ".png" appended
                    // after trimming, e.g. "Slots01" becomes "Slots01.png", while "Slots01.jpg" is
                    // left as is.
                    if (imageName.IndexOf(".") <= 0){
                        imageName = imageName.Trim() + ".png";
                    }
                    view.Button_Image_Name = imageName.Trim();
                    list.Add(view);
                }
            }
            rep.rows = list;
            rep.total = loadMGSettingCount(Item_type, mgTopLevel, "", "", isNew, isHot, "1");
            rep.pageIndex = pageIndex;
            // Worked: total 23 and pageSize 10 give 2.3, rounded up to 3 pages; total 0 gives 0
            // pages.
            rep.totalPage = (int)Math.Ceiling(rep.total / (double)pageSize);
            return rep;
        }

        private DataTable loadMGSetting(string Item_type, string mgTopLevel, string Item_ID, string Game_Name, string isNew, string isHot, string status, int pageSize, int pageIndex) {
            int start = (pageIndex - 1) * pageSize;
            int end = start + pageSize;
            // where 1=1 lets each optional filter below be appended with a leading and; item_type
            // is the one filter that is always applied.
            string sql = "select * from ( select row_number() over (order by pt_sort) as rowId , * from mg_setting where 1=1 and item_type=@Item_type ";
            // Parameters are cleared before the optional filters add theirs; a null or empty
            // filter argument leaves its column unfiltered instead of matching empty values.
            db.comm.Parameters.Clear();
            //拼装SQL
            if (!string.IsNullOrEmpty(mgTopLevel)){
                sql += " and Top_Level=@mgTopLevel";
                db.comm.Parameters.AddWithValue("@mgTopLevel", mgTopLevel);
            }
            if (!string.IsNullOrEmpty(Item_ID)){
                sql += " and Item_ID=@Item_ID";
                db.comm.Parameters.AddWithValue("@Item_ID", Item_ID);
            }
            if (!string.IsNullOrEmpty(Game_Name)){
                sql += " and Game_Name like @Game_Name";
                // The value is wrapped in % on both sides, so Game_Name matches any name that
                // contains the text.
                db.comm.Parameters.AddWithValue("@Game_Name", "%" + Game_Name + "%");
            }
            if (!string.IsNullOrEmpty(isNew)){
                sql += " and is_new=@isNew";
                db.comm.Parameters.AddWithValue("@isNew", isNew);
            }
            if (!string.IsNullOrEmpty(isHot)){
                sql += " and is_hot=@isHot";
                db.comm.Parameters.AddWithValue("@isHot", isHot);
            }
            if (!string.IsNullOrEmpty(status)){
                sql += " and status=@status";
                db.comm.Parameters.AddWithValue("@status", status);
            }
            // between is inclusive at both ends, which is why @start is start + 1: rows start+1
            // through end make exactly pageSize rows.
            sql += ") as c where rowId between @start and @end ";
            db.comm.Parameters.Add("@start", SqlDbType.Int);
            db.comm.Parameters["@start"].Value = start + 1;
            db.comm.Parameters.Add("@end", SqlDbType.Int);
            db.comm.Parameters["@end"].Value = end;
            db.comm.Parameters.Add("@Item_type", SqlDbType.NVarChar);
            db.comm.Parameters["@Item_type"].Value = Item_type;
            DataTable dt = db.getDataTable(sql);
            return dt;
        }

        /// <summary>
        /// 查询所有MG游戏记录数
        /// </summary>
        private int loadMGSettingCount(string Item_type, string mgTopLevel, string Item_ID, string Game_Name, string isNew, string isHot, string status) {
            // Repeats loadMGSetting's filters without the paging, so the count matches the rows
            // the list methods page through; a change to one filter list needs the same change
            // here.
            string sql = "select count(1) total from mg_setting where 1=1 and Item_type=@Item_type ";
            db.comm.Parameters.Clear();
            //拼装SQL
            if (!string.IsNullOrEmpty(mgTopLevel)){
                sql += " and Top_Level=@mgTopLevel";
                db.comm.Parameters.AddWithValue("@mgTopLevel", mgTopLevel);
            }
            if (!string.IsNullOrEmpty(Item_ID)){
                sql += " and Item_ID=@Item_ID";
                db.comm.Parameters.AddWithValue("@Item_ID", Item_ID);
            }
            if (!string.IsNullOrEmpty(Game_Name)){
                sql += " and Game_Name like @Game_Name";
                db.comm.Parameters.AddWithValue("@Game_Name", "%" + Game_Name + "%");
            }
            if (!string.IsNullOrEmpty(isNew)){
                sql += " and is_new=@isNew ";
                db.comm.Parameters.AddWithValue("@isNew", isNew);
            }
            if (!string.IsNullOrEmpty(isHot)){
                sql += " and is_hot=@isHot";
                db.comm.Parameters.AddWithValue("@isHot", isHot);
            }
            if (!string.IsNullOrEmpty(status)){
                sql += " and status=@status";
                db.comm.Parameters.AddWithValue("@status", status);
            }
            db.comm.Parameters.Add("@Item_type", SqlDbType.NVarChar);
            db.comm.Parameters["@Item_type"].Value = Item_type;
            DataTable dt = db.getDataTable(sql);
            string total = "0";
            if (dt != null && dt.Rows.Count > 0){
                total = dt.Rows[0]["total"].ToString();
            }
            // With no result row the count stays at "0", so an empty result gives 0.
            return int.Parse(total);
        }

        /// <summary>
        /// 修改某个MG游戏
        /// </summary>
        public string upateMGSetting(string ptId, string Item_ID, string ptName, string ptUrl, string ptLanguage, string mgTopLevel, 
            string Game_Name, string isNew, string isHot, string status, string ptSort) {
            // The existence check runs first and clears the parameters itself; the update below
            // then rebuilds them from scratch.
            System.Data.DataRow info = this.loadMGSetting4Id(ptId);
            if (info == null) {
                return "error";
            }
            // Overwrites every listed column, so callers must pass the current values of fields
            // they do not mean to change; click_count and the other unlisted columns keep their
            // stored values.
            string sql = "update mg_setting set Item_ID=@Item_ID, pt_name=@ptName, pt_url=@ptUrl, pt_language=@ptLanguage, Top_Level=@mgTopLevel, Game_Name=@Game_Name, is_new=@isNew, is_hot=@isHot, status=@status, pt_sort=@ptSort where mg_id=@ptId";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptId", ptId);
            db.comm.Parameters.AddWithValue("@Item_ID", Item_ID);
            db.comm.Parameters.AddWithValue("@ptName", ptName);
            db.comm.Parameters.AddWithValue("@ptUrl", ptUrl);
            db.comm.Parameters.AddWithValue("@ptLanguage", ptLanguage);
            db.comm.Parameters.AddWithValue("@mgTopLevel", mgTopLevel);
            db.comm.Parameters.AddWithValue("@Game_Name", Game_Name);
            db.comm.Parameters.AddWithValue("@isNew", isNew);
            db.comm.Parameters.AddWithValue("@isHot", isHot);
            db.comm.Parameters.AddWithValue("@status", status);
            db.comm.Parameters.AddWithValue("@ptSort", ptSort);
            db.excuteSQL(sql);
            return "ok";
        }

        /// <summary>
        /// 删除某个MG游戏
        /// </summary>
        public string deleteMGSetting(string ptId) {
            // Returns "error" without touching the table when no row has this mg_id.
            System.Data.DataRow info = this.loadMGSetting4Id(ptId);
            if (info == null) {
                return "error";
            }
            string sql = "delete from mg_setting where mg_id=@ptId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptId", ptId);
            db.excuteSQL(sql);
            return "ok";
        }

        /// <summary>
        /// 添加某个MG游戏
        /// </summary>
        public void addMGSetting(string Item_ID, string ptName, string ptUrl, string ptLanguage, string mgTopLevel, string Game_Name, 
            string isNew, string isHot, string status, string ptSort) {
            string sql = "insert into mg_setting(mg_id, Item_ID, pt_name, pt_url, pt_language, Top_Level, Game_Name, " +
                "is_new, is_hot, status, pt_sort) values(@ptId, @Item_ID, @ptName, @ptUrl, @ptLanguage, @mgTopLevel, @Game_Name, " +
                "@isNew, @isHot, @status, @ptSort)";
            // A fresh GUID string becomes mg_id, so callers supply no key; the new id is not
            // returned to them.
            string ptId = System.Guid.NewGuid().ToString();
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptId", ptId);
            db.comm.Parameters.AddWithValue("@Item_ID", Item_ID);
            db.comm.Parameters.AddWithValue("@ptName", ptName);
            db.comm.Parameters.AddWithValue("@ptUrl", ptUrl);
            db.comm.Parameters.AddWithValue("@ptLanguage", ptLanguage);
            db.comm.Parameters.AddWithValue("@mgTopLevel", mgTopLevel);
            db.comm.Parameters.AddWithValue("@Game_Name", Game_Name);
            db.comm.Parameters.AddWithValue("@isNew", isNew);
            db.comm.Parameters.AddWithValue("@isHot", isHot);
            db.comm.Parameters.AddWithValue("@status", status);
            db.comm.Parameters.AddWithValue("@ptSort", ptSort);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// Builds a new dictionary on each call; keys are stored language codes, and lookups use
        /// the default case-sensitive string comparison.
        /// </summary>
        public Dictionary<string, string> loadLanguageMap() {
            return new Dictionary<string, string>() { 
                { "ZH-CN", "简体中文" }, 
                { "EN", "英文" }, 
                { "CH", "繁体中文" }, 
                { "ES", "西班牙" }, 
                { "RU", "俄国" }, 
                { "KO", "朝鲜" }, 
                { "TH", "泰国" }, 
                { "JA", "日本" }, 
                { "MG-BR", "葡萄牙" } 
            };
        }
    }
}
