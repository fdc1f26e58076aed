/*
 * Bundles one page of report rows with separate footer rows and paging counters; nothing here
 * keeps those counts consistent with the lists.
 */
using System.Collections.Generic;

namespace Utity.Models
{
    /// <summary>
    /// 报表分页
    /// </summary>
    public class ReportPage
    {
        public List<ReportView> rows { get; set; }
        /// <summary>
        /// 小计、总计
        /// </summary>
        public List<ReportView> footer { get; set; }
        public int total { get; set; }
        public int pageindex { get; set; }
        public int totalpage { get; set; }
    }
}
