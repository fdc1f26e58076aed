/*
 * Carries one news record as plain get/set properties with no validation or logic; the type is a
 * number and the status is free text, and nothing here limits either.
 */
using System;

namespace BraveNo.Entity
{
    /// <summary>
    /// 新闻
    /// </summary>
    public class News
    {
        public int id { get; set; }
        /// <summary>
        /// 序号
        /// </summary>
        public int sort { get; set; }
        public int news_type { get; set; }
        public string news_title { get; set; }
        public string news_content { get; set; }
        public string status { get; set; }
        public DateTime date_time { get; set; }
    }
}
