/*
 * Builds the names of month-partitioned tables by appending the local date's year and month as six
 * digits in yyyyMM form, for both the current month and the month before.
 */
using System;
using System.Data.SqlClient;
namespace ClsDatabase
{
    public class CTableName
    {
        /// <summary>
        /// 当前月账变表名
        /// </summary>
        public static string money_order()
        {
            return string.Format("money_order_{0}", DateTime.Today.ToString("yyyyMM"));
        }

        /// <summary>
        /// 上月账变表名
        /// </summary>
        public static string money_order_prev_month()
        {
            // AddMonths(-1) crosses the year boundary, so in January the suffix carries the
            // previous year and month 12.
            return string.Format("money_order_{0}", DateTime.Today.AddMonths(-1).ToString("yyyyMM"));
        }

        /// <summary>
        /// 当前月投注表名
        /// </summary>
        public static string GetlotteryBetTableName()
        {
            return string.Format("lottery_bet_{0}", DateTime.Today.ToString("yyyyMM"));
        }


        /// <summary>
        /// 上月投注表名
        /// </summary>
        public static string GetlotteryBet_Prev_Month_TableName()
        {
            return string.Format("lottery_bet_{0}", DateTime.Today.AddMonths(-1).ToString("yyyyMM"));
        }
    }
}
