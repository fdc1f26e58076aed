/*
 * Plain data shapes for game-setting listings. MGSettingAllView and MGSettingView each describe
 * one row, and MGSettingAllPage and MGSettingPage wrap a list of those rows with a total count.
 * MGSettingPage also carries a page index and a page count.
 */
using System.Collections.Generic;

namespace ClsDatabase
{
    public class MGSettingAllView
    {
        public string ptId { get; set; }
        public string ptName { get; set; }
        public string Item_ID { get; set; }
        public string ptUrl { get; set; }
        public string ptLanguage { get; set; }
        public string mgTopLevel { get; set; }
        public string ptMenuName { get; set; }
        /// <summary>
        /// ItemID and Item_ID are separate properties. A name-matching mapper such as DataTable
        /// ToList fills each one only from a column with exactly that name.
        /// </summary>
        public string ItemID { get; set; }
        public string Game_Name { get; set; }
        public string isNew { get; set; }
        public string isHot { get; set; }
        public string status { get; set; }
        public string ptSort { get; set; }
        public string clickCount { get; set; }
    }

    public class MGSettingAllPage
    {
        public int total { get; set; }
        public List<MGSettingAllView> rows { get; set; }
    }

    public class MGSettingView
    {
        public string mg_id { get; set; }
        public string App_ID { get; set; }
        public string Item_ID { get; set; }
        public string Game_Name { get; set; }
        public string Chinese_Game_Name { get; set; }
        public string Button_Image_Name { get; set; }
    }

    /// <summary>
    /// total and rows are independent: nothing here keeps total equal to rows.Count, so total can
    /// hold the full match count while rows holds one page.
    /// </summary>
    public class MGSettingPage
    {
        public int totalPage { get; set; }
        public int pageIndex { get; set; }
        public int total { get; set; }
        public List<MGSettingView> rows { get; set; }
    }
}
