/*
 * Manages the pt_setting table of games: hot lists, lookups by id, code or play code, click
 * counting, insert, update and delete, plus paged listings for a back-office grid and a public
 * page. Both paged listings take their page rows from loadPTSetting and their total from
 * loadPTSettingCount. Those two build the same optional filters, so the total describes the same
 * set of rows being paged. As in the menu class, each method clears the instance's shared db.comm
 * parameters before binding its own; update and delete run the id lookup first and then clear the
 * list again. The back-office listing also fills in menu names from CDBPT_menu and language names
 * from loadLanguageMap.
 */
using taltanor.system;
using System;
using System.Collections.Generic;
using System.Data;

namespace ClsDatabase
{
    public class CDBPT_setting
    {
        /// <summary>
        /// Holds the command whose parameter list every method here reuses, so two calls running at
        /// once on one instance would mix their parameters.
        /// </summary>
        public manageDB db = new manageDB();

        /// <summary>
        /// Uses the same filter and order as loadPTHot but has no row limit: hot (is_hot=1) and
        /// enabled (status=1) games, most-clicked first. Whatever getDataTable returns is passed
        /// straight back, with no null-for-empty conversion.
        /// </summary>
        public DataTable LoadAll()
        {
            string sql = "select " +
                        " *" +
                        " from pt_setting" +
                        " where" +
                        " is_hot=1" +
                        " and status=1" +
                        " order by click_count desc";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }


        public DataTable loadPTHot(int top)
        {
            // top is an int, so the concatenation can only put a number into the SQL; for example,
            // top=8 gives "select top 8 * ...".
            string sql = "select top " + top + " * from pt_setting where is_hot=1 and status=1 order by click_count desc";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }

        public string loadPTCode4PlayCode(string playCode)
        {
            // An empty string, not null, is the not-found result, both here and when no row
            // matches.
            if( string.IsNullOrEmpty(playCode) )
            {
                return "";
            }

            string sql = "select pt_code from pt_setting where play_code=@playCode";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@playCode", playCode);
            DataTable dt = db.getDataTable(sql);
            if( dt != null && dt.Rows.Count > 0 )
            {
                return dt.Rows[0]["pt_code"].ToString();
            }
            return "";
        }

        public DataRow loadPTSetting4Id(string ptId)
        {
            // A null or empty id returns null without a query, and upatePTSetting and
            // deletePTSetting map that null to "error".
            if( string.IsNullOrEmpty(ptId) )
            {
                return null;
            }

            string sql = "select * from pt_setting where pt_id=@ptId";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptId", ptId);
            DataTable dt = db.getDataTable(sql);
            if( dt != null && dt.Rows.Count > 0 )
            {
                return dt.Rows[0];
            }
            return null;
        }

        public DataRow loadPTSetting4Code(string ptCode)
        {
            if (string.IsNullOrEmpty(ptCode))
            {
                return null;
            }

            string sql = "select * from pt_setting where pt_code=@ptCode";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptCode", ptCode);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        public void addClickCount4PlayCode(string playCode)
        {
            // isnull turns a NULL click_count into 0 before the addition, so a game that was never
            // clicked goes from NULL to 1. Every row with this play_code is incremented, and a
            // play code that matches no row changes nothing.
            string sql = "update pt_setting set click_count = isnull(click_count, 0) + 1 where play_code=@playCode  ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@playCode", playCode);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// Back-office page: a game row whose pt_language is not in loadLanguageMap, or whose
        /// pt_menu_code is not an active menu, shows that name blank.
        /// </summary>
        public PTSettingAllPage loadBackPTSetting(string ptMenuCode, string ptCode, string playName, string isNew, string isHot, string status, int pageSize, int pageIndex)
        {
            //加载PT菜单和菜单名称的对应map
            Dictionary<string, string> ptMenuMap = CDBPT_menu.loadMenuCodeAndNameMap();
            //加载PT语言类型对应map
            Dictionary<string, string> languageMap = loadLanguageMap();

            // The page rows are fetched before the count. Both reuse db.comm, and each clears it
            // first, so neither query sees the other's parameters.
            DataTable dt = loadPTSetting(ptMenuCode, ptCode, playName, isNew, isHot, status, pageSize, pageIndex);
            PTSettingAllPage ptSettingPage = new PTSettingAllPage();
            List<PTSettingAllView> ptSettingList = new List<PTSettingAllView>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    PTSettingAllView ptSettingView = new PTSettingAllView();
                    ptSettingView.ptId = dr["pt_id"].ToString();
                    ptSettingView.ptName = dr["pt_name"].ToString();
                    ptSettingView.ptCode = dr["pt_code"].ToString();
                    ptSettingView.ptUrl = dr["pt_url"].ToString();
                    ptSettingView.ptLanguage = languageMap.TryGetValue(dr["pt_language"].ToString(), out string language) ? language : "";
                    ptSettingView.ptMenuCode = dr["pt_menu_code"].ToString();
                    ptSettingView.ptMenuName = ptMenuMap.TryGetValue(dr["pt_menu_code"].ToString(), out string menuName) ? menuName : "";
                    ptSettingView.playCode = dr["play_code"].ToString();
                    ptSettingView.playName = dr["play_name"].ToString();
                    // A flag shows "是" only for the exact string "1". A 0, a NULL (which
                    // DBNull.ToString turns into "") or any other value shows "否".
                    ptSettingView.isNew = dr["is_new"].ToString().Equals("1") ? "是" : "否";
                    ptSettingView.isHot = dr["is_hot"].ToString().Equals("1") ? "是" : "否";
                    ptSettingView.status = dr["status"].ToString().Equals("1") ? "是" : "否";
                    ptSettingView.ptSort = dr["pt_sort"].ToString();
                    ptSettingView.clickCount = dr["click_count"].ToString();
                    ptSettingList.Add(ptSettingView);
                }
            }
            ptSettingPage.rows = ptSettingList;
            // total counts every row that matches the filters, not just this page, so the grid can
            // page through all of them. No totalPage is computed here, unlike in
            // loadFrontPTSetting.
            ptSettingPage.total = loadPTSettingCount(ptMenuCode, ptCode, playName, isNew, isHot, status);
            return ptSettingPage;
        }

        public PTSettingPage loadFrontPTSetting(string ptMenuCode, string isNew, string isHot, int pageSize, int pageIndex)
        {
            // The public listing always filters on status "1" and never filters by pt_code or play
            // name. The same fixed values are passed to the count below, so total matches the
            // listed rows.
            DataTable dt = loadPTSetting(ptMenuCode, "", "", isNew, isHot, "1",  pageSize, pageIndex);
            PTSettingPage ptSettingPage = new PTSettingPage();
            List<PTSettingView> ptSettingList = new List<PTSettingView>();
            if (dt != null && dt.Rows.Count > 0)
            {
                foreach (DataRow dr in dt.Rows)
                {
                    PTSettingView ptSettingView = new PTSettingView();
                    ptSettingView.ptId = dr["pt_id"].ToString();
                    ptSettingView.ptCode = dr["pt_code"].ToString();
                    ptSettingView.ptName = dr["pt_name"].ToString();
                    ptSettingView.playCode = dr["play_code"].ToString();
                    ptSettingView.playName = dr["play_name"].ToString();
                    ptSettingList.Add(ptSettingView);
                }
            }
            ptSettingPage.rows = ptSettingList;
            ptSettingPage.total = loadPTSettingCount(ptMenuCode, "", "", isNew, isHot, "1");
            ptSettingPage.pageIndex = pageIndex;
            // For example, total 25 with pageSize 10 gives 2.5, which rounds up to 3 pages; a
            // total of 0 gives 0 pages.
            ptSettingPage.totalPage = (int)Math.Ceiling( (double)ptSettingPage.total / pageSize);
            return ptSettingPage;
        }

        private DataTable loadPTSetting(string ptMenuCode, string ptCode, string playName, string isNew, string isHot, string status, int pageSize, int pageIndex)
        {
            // Turns a 1-based page number into an inclusive rowId range. With pageSize 10, page 1
            // gives start 0 and end 10, and because row_number starts at 1 that covers rows 1 to
            // 10. Page 2 gives start 10 and end 20, and the increment below makes it 11 to 20, so
            // row 10 is not shown twice.
            int startIndex = (pageIndex - 1) * pageSize;
            int endIndex = startIndex + pageSize;
            if (pageIndex != 1)
            {
                startIndex++;
            }
            //status(已删除的也可以查询出来)
            string sql = "select * from ( select row_number() over (order by pt_sort) as rowId , * from pt_setting where 1=1 ";
            db.comm.Parameters.Clear();
            // Each filter is added only when its argument is non-empty, so null or "" means no
            // restriction on that column. The same checks in loadPTSettingCount have to match
            // these for the total to match the pages.
            if ( !string.IsNullOrEmpty(ptMenuCode) )
            {
                sql += " and pt_menu_code=@ptMenuCode";
                db.comm.Parameters.AddWithValue( "@ptMenuCode", ptMenuCode );
            }
            if (!string.IsNullOrEmpty(ptCode))
            {
                sql += " and pt_code=@ptCode";
                db.comm.Parameters.AddWithValue("@ptCode", ptCode);
            }
            if (!string.IsNullOrEmpty(playName))
            {
                sql += " and play_name like @playName";
                // The name is wrapped in % on both sides, so it matches anywhere in play_name. Any
                // % or _ in the input also acts as a LIKE wildcard.
                db.comm.Parameters.AddWithValue("@playName", "%" + playName + "%");
            }
            if (!string.IsNullOrEmpty(isNew))
            {
                sql += " and is_new=@isNew";
                db.comm.Parameters.AddWithValue("@isNew", isNew);
            }
            if (!string.IsNullOrEmpty(isHot))
            {
                sql += " and is_hot=@isHot";
                db.comm.Parameters.AddWithValue("@isHot", isHot);
            }
            if( !string.IsNullOrEmpty(status) )
            {
                sql += " and status=@status";
                db.comm.Parameters.AddWithValue("@status", status);
            }

            // between includes both ends, and the startIndex adjustment above depends on that.
            sql += ") as c where rowId between @start and @end ";
            // The bounds are added with an explicit SqlDbType.Int so they compare as integers
            // against rowId.
            db.comm.Parameters.Add("@start", SqlDbType.Int);
            db.comm.Parameters["@start"].Value = startIndex;

            db.comm.Parameters.Add("@end", SqlDbType.Int);
            db.comm.Parameters["@end"].Value = endIndex;
            return db.getDataTable(sql);
        }

        private int loadPTSettingCount(string ptMenuCode, string ptCode, string playName, string isNew, string isHot, string status)
        {
            // count(1) is aliased as total so that the row can be read by that name below.
            string sql = "select count(1) total from pt_setting where 1=1 ";
            db.comm.Parameters.Clear();
            if (!string.IsNullOrEmpty(ptMenuCode))
            {
                sql += " and pt_menu_code=@ptMenuCode";
                db.comm.Parameters.AddWithValue("@ptMenuCode", ptMenuCode);
            }
            if (!string.IsNullOrEmpty(ptCode))
            {
                sql += " and pt_code=@ptCode";
                db.comm.Parameters.AddWithValue("@ptCode", ptCode);
            }
            if (!string.IsNullOrEmpty(playName))
            {
                sql += " and play_name like @playName";
                db.comm.Parameters.AddWithValue("@playName", "%" + playName + "%");
            }
            if (!string.IsNullOrEmpty(isNew))
            {
                sql += " and is_new=@isNew ";
                db.comm.Parameters.AddWithValue("@isNew", isNew);
            }
            if (!string.IsNullOrEmpty(isHot))
            {
                sql += " and is_hot=@isHot";
                db.comm.Parameters.AddWithValue("@isHot", isHot);
            }
            if( !string.IsNullOrEmpty(status) )
            {
                sql += " and status=@status";
                db.comm.Parameters.AddWithValue("@status", status);
            }

            DataTable dt = db.getDataTable(sql);
            // Starts at "0" so that a null or empty result gives a total of 0 instead of an
            // int.Parse failure.
            string total = "0";
            if (dt != null && dt.Rows.Count > 0)
            {
                total = dt.Rows[0]["total"].ToString();
            }
            return int.Parse(total);
        }

        public string upatePTSetting(string ptId, string ptCode, string ptName, string ptUrl, string ptLanguage, string ptMenuCode, string playName, string isNew, string isHot, string status,  string ptSort)
        {
            // Checks that the id exists first. A missing or empty id returns "error", and no
            // update runs.
            DataRow dr = loadPTSetting4Id(ptId);
            if( dr == null )
            {
                return "error";
            }

            // play_code and click_count are not among the updated columns, so they keep their
            // stored values.
            string sql = "update pt_setting set " +
                        "pt_code=@ptCode, " +
                        "pt_name=@ptName, " +
                        "pt_url=@ptUrl, " +
                        "pt_language=@ptLanguage, " +
                        "pt_menu_code=@ptMenuCode, " +
                        "play_name=@playName, " +
                        "is_new=@isNew, " +
                        "is_hot=@isHot, " +
                        "status=@status, " +
                        "pt_sort=@ptSort " +
                        "where pt_id=@ptId";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptId", ptId);
            db.comm.Parameters.AddWithValue("@ptCode", ptCode);
            db.comm.Parameters.AddWithValue("@ptName", ptName);
            db.comm.Parameters.AddWithValue("@ptUrl", ptUrl);
            db.comm.Parameters.AddWithValue("@ptLanguage", ptLanguage);
            db.comm.Parameters.AddWithValue("@ptMenuCode", ptMenuCode);
            db.comm.Parameters.AddWithValue("@playName", playName);
            db.comm.Parameters.AddWithValue("@isNew", isNew);
            db.comm.Parameters.AddWithValue("@isHot", isHot);
            db.comm.Parameters.AddWithValue("@status", status);
            db.comm.Parameters.AddWithValue("@ptSort", ptSort);
            db.excuteSQL(sql);
            return "ok";
        }

        public string deletePTSetting(string ptId)
        {
            DataRow dr = loadPTSetting4Id(ptId);
            if( dr == null )
            {
                return "error";
            }

            string sql = "delete from pt_setting where pt_id=@ptId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptId", ptId);
            db.excuteSQL(sql);
            return "ok";
        }

        public void addPTSetting(string ptCode, string ptName, string ptUrl,string ptLanguage, string ptMenuCode, string playName, string isNew, string isHot, string status, string ptSort)
        {
            // pt_id is generated below as a new GUID string. play_code and click_count are left
            // out of the column list.
            string sql = "insert into pt_setting(pt_id, pt_code, pt_name, pt_url, pt_language, pt_menu_code, play_name, is_new, is_hot, status, pt_sort) " +
                        "values(@ptId, @ptCode, @ptName, @ptUrl, @ptLanguage, @ptMenuCode, @playName, @isNew, @isHot, @status, @ptSort)";
            string ptId = Guid.NewGuid().ToString();
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@ptId", ptId);
            db.comm.Parameters.AddWithValue("@ptCode", ptCode);
            db.comm.Parameters.AddWithValue("@ptName", ptName);
            db.comm.Parameters.AddWithValue("@ptUrl", ptUrl);
            db.comm.Parameters.AddWithValue("@ptLanguage", ptLanguage);
            db.comm.Parameters.AddWithValue("@ptMenuCode", ptMenuCode);
            db.comm.Parameters.AddWithValue("@playName", playName);
            db.comm.Parameters.AddWithValue("@isNew", isNew);
            db.comm.Parameters.AddWithValue("@isHot", isHot);
            db.comm.Parameters.AddWithValue("@status", status);
            db.comm.Parameters.AddWithValue("@ptSort", ptSort);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// A new map is built on every call. Its keys are the pt_language values stored on games;
        /// loadBackPTSetting shows an unknown one blank.
        /// </summary>
        public Dictionary<string, string> loadLanguageMap()
        {
            return new Dictionary<string, string>()
            {
                {"ZH-CN","简体中文"},
                {"EN","英文"},
                {"CH","繁体中文"},
                {"ES","西班牙"},
                {"RU","俄国"},
                {"KO","朝鲜"},
                {"TH","泰国"},
                {"JA","日本"},
                {"PT-BR","葡萄牙"}
            };
        }


    }

    /// <summary>
    /// 后台所有游戏显示时候用
    /// </summary>
    public class PTSettingAllView
    {
        public string ptId { get; set; }
        public string ptName { get; set; }
        public string ptCode { get; set; }
        public string ptUrl { get; set; }
        public string ptLanguage { get; set; }
        public string ptMenuCode { get; set; }
        public string ptMenuName { get; set; }
        public string playCode { get; set; }
        public string playName { get; set; }
        public string isNew { get; set; }
        public string isHot { get; set; }
        public string status { get; set; }
        public string ptSort { get; set; }
        public string clickCount { get; set; }
    }

    /// <summary>
    /// total is the count of all rows that match the filters, while rows holds only the requested
    /// page.
    /// </summary>
    public class PTSettingAllPage
    {
        public int total { get; set; }
        public List<PTSettingAllView> rows { get; set; }
    }


    public class PTSettingView
    {
        public string ptId { get; set; }
        public string ptCode { get; set; }
        public string ptName { get; set; }
        public string playCode { get; set; }
        public string playName  { get; set; }
    }

    /// <summary>
    /// loadFrontPTSetting derives totalPage from total and the page size, and pageIndex repeats the
    /// requested 1-based page.
    /// </summary>
    public class PTSettingPage
    {
        public int totalPage { get; set; }
        public int pageIndex { get; set; }
        public int total { get; set; }
        public List<PTSettingView> rows { get; set; }
    }



}
