/*
 * Holds one report line: identifiers, a display type name and a date, all as strings, plus decimal
 * amounts; it has no logic of its own, and ReportPage's footer subtotal rows use this same shape.
 */
namespace Utity.Models
{
    /// <summary>
    /// 报表行
    /// </summary>
    public class ReportView
    {
        public string id { get; set; }
        public string userId { get; set; }
        public string userTypeName { get; set; }
        public string dateTime { get; set; }
        public decimal chongzhi { get; set; }
        public decimal tixian { get; set; }
        public decimal returnPoint { get; set; }
        public decimal returnPointTuanDui { get; set; }
        public decimal returnPointOther { get; set; }
        public decimal betMoney { get; set; }
        public decimal betAcount { get; set; }
        public decimal caijin_tuandui { get; set; }
        public decimal fenhong_tuandui { get; set; }
    }
}
