/*
 * Reads published rows from the news table and turns them into News objects numbered by position.
 */
using System;
using System.Data;
using taltanor.system;
using System.Collections.Generic;
using BraveNo.Entity;

namespace ClsDatabase
{
    public class CDBNews
    {
        public manageDB db = new manageDB();

        public CDBNews()
        {
        }

        /// <summary>
        /// 取得已发布的公告信息
        /// </summary>
        public DataView GetAllForStatusTrue()
        {
            db.comm.Parameters.Clear();
            // Only rows with status '是' are returned, latest date_time first.
            string sql = "SELECT [id],[news_title],[news_content],[date_time],[news_type],[status] FROM [news] WHERE status='是' ORDER BY date_time DESC";
            return db.getDataView(sql);
        }

        /// <summary>
        /// 获取所有的公告
        /// </summary>
        public List<News> GetAllNews()
        {
            // An empty result gives an empty list, never null.
            DataView dv = GetAllForStatusTrue();
            List<News> listNews = new List<News>();
            if (dv.Table.Rows.Count > 0)
            {
                // sort starts at 1 and rises by one per row, in the order dv.Table.Rows yields
                // them.
                var sort = 1;
                foreach (DataRow dr in dv.Table.Rows)
                {
                    // A DBNull in id, news_type or date_time makes Convert throw
                    // InvalidCastException, while DBNull text columns become empty strings.
                    var news = new News
                    {
                        id = Convert.ToInt32(dr["id"]),
                        sort = sort,
                        news_title = Convert.ToString(dr["news_title"]),
                        news_content = Convert.ToString(dr["news_content"]),
                        news_type = Convert.ToInt32(dr["news_type"]),
                        date_time = Convert.ToDateTime(dr["date_time"]),
                        status = Convert.ToString(dr["status"])
                    };
                    sort++;
                    listNews.Add(news);
                }
            }

            return listNews;
        }
    }
}
