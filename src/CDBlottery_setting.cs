/*
 * Reads odds and bonus settings from lottery_setting and lottery_setting_sub, keyed by lottery
 * type, bet id and the lottery_pan value. Several queries pick rows by bet_id ranges, where a base
 * id plus an offset selects a band of related bets. The lottery_type '4' methods and getPK10Rates
 * hard-code their lottery type. Every method clears the command parameters on db before binding,
 * since one command object serves all calls on an instance. Results come back as a DataView, a
 * DataTable or, for a single odds value, a string.
 */
using System;
using System.Linq;
using ClsDatabase;
using System.Data;
using config;

namespace ClsDatabase
{
    public class CDBlottery_setting
    {
        /// <summary>
        /// 通过彩种类型查询赔率
        /// </summary>
        /// <param name="lotteryType"></param>
        /// <returns></returns>
        public DataView GetByLottery_class(int lotteryType, string lotteryPan)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_type", SqlDbType.VarChar).Value = lotteryType.ToString();
            db.comm.Parameters.Add("@lottery_pan", SqlDbType.NChar).Value = lotteryPan;
            // Lists the odds columns for every bet of one type and pan in bet_id order.
            // GetBonusByLottery_class runs the same filter but selects the bonus columns instead.
            string sql = "select id,lottery_type,bet_id,bet_name,bet_peilv,bet_peilv_distance,bet_peilv_free from lottery_setting \r\n            where lottery_type=@lottery_type and lottery_pan=@lottery_pan order by bet_id asc";
            return db.getDataView(sql);
        }

        public DataView GetBonusByLottery_class(int lotteryType, string lotteryPan)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_type", SqlDbType.VarChar).Value = lotteryType.ToString();
            db.comm.Parameters.Add("@lottery_pan", SqlDbType.NChar).Value = lotteryPan;
            string sql = "select id,lottery_type,bet_id,bet_name,orgin_bonus,begin_bonus,bonus_distance,bet_peilv_free from lottery_setting \r\n            where lottery_type=@lottery_type and lottery_pan=@lottery_pan order by bet_id asc";
            return db.getDataView(sql);
        }

        public DataView GetByBet_id(int betId, int lotteryType, string lotteryPan)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_type", SqlDbType.VarChar).Value = lotteryType.ToString();
            db.comm.Parameters.Add("@bet_id", SqlDbType.Int).Value = betId;
            db.comm.Parameters.Add("@lottery_pan", SqlDbType.NChar).Value = lotteryPan;
            // top 1 returns at most one row even if several rows share the same type, bet id and
            // pan. The view is empty when none match.
            string sql = "select top 1 * from lottery_setting where lottery_type=@lottery_type and bet_id=@bet_id and lottery_pan=@lottery_pan";

            return db.getDataView(sql);
        }

        public DataTable GetBonusByBetId(int betId, int lotteryType, string bet_name)
        {
            db.comm.Parameters.Clear();
            // Here the values are bound with AddWithValue, so their SQL types follow the .NET
            // types, an int for lottery_type rather than the VarChar used above. bet_name is
            // matched against bet_name_parent, which gives the sub rows of one parent bet.
            db.comm.Parameters.AddWithValue("@lottery_type", lotteryType);
            db.comm.Parameters.AddWithValue("@bet_id", betId);
            db.comm.Parameters.AddWithValue("@bet_name_parent", bet_name);
            string sql = "select [bet_name],[orgin_bonus],[begin_bonus],[bonus_distance] from [lottery_setting_sub] where lottery_type=@lottery_type and bet_id=@bet_id and bet_name_parent=@bet_name_parent";
            return db.getDataTable(sql);
        }

        public DataTable getPK10Rates(int baseBetType, string lotteryPan)
        {
            // The range is half-open: for baseBetType 300 the query returns bet_id 300 through 399
            // of lottery type '10', so each base covers a block of 100 ids.
            int endVal = baseBetType + 100;
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_pan", SqlDbType.NChar).Value = lotteryPan;
            db.comm.Parameters.Add("@start", SqlDbType.Int).Value = baseBetType;
            db.comm.Parameters.Add("@end", SqlDbType.Int).Value = endVal;
            string sql = "select * from lottery_setting where lottery_type='10' and lottery_pan=@lottery_pan and bet_id>=@start and bet_id<@end";
            return db.getDataTable(sql);
        }

        public DataTable getLHCNos(string lotteryPan)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_pan", SqlDbType.NChar).Value = lotteryPan;
            // Selects bet_id 2001 to 2999 or 5001 to 7999, leaving out 6000 and 7000, and only
            // rows whose bet_peilv_distance is 0. It returns just the bet_name and bet_bz columns.
            string sql = "select  bet_name,bet_bz from lottery_setting where lottery_type='4' and lottery_pan=@lottery_pan and ((bet_id > 2000 and bet_id <3000) or (bet_id > 5000 and bet_id<8000)) and bet_peilv_distance=0 and bet_id not in('6000','7000')";
            return db.getDataTable(sql);
        }

        public String getLHCRates(int betId, string lotteryPan)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_pan", SqlDbType.NChar).Value = lotteryPan;
            db.comm.Parameters.Add("@betId", SqlDbType.Int).Value = betId;
            string sql = "select top 1 bet_peilv_free from lottery_setting where lottery_type='4' and lottery_pan=@lottery_pan and bet_id=@betId";
            // The ?. operator turns a null scalar into a null string instead of throwing. Only
            // bet_peilv_free is read here, while getLHCRate returns bet_peilv as a one-row table.
            return db.GetScalar(sql)?.ToString();
        }

        public DataTable getLHCRate(int betId, string lotteryPan)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_pan", SqlDbType.NChar).Value = lotteryPan;
            db.comm.Parameters.Add("@betId", SqlDbType.Int).Value = betId;
            string sql = "select  top 1 bet_peilv from lottery_setting where lottery_type='4' and lottery_pan=@lottery_pan and bet_id=@betId";
            return db.getDataTable(sql);
        }

        public DataTable getLHCRates(int paraBetId, string lotteryPan, bool hasMore)
        {
            db.comm.Parameters.Clear();
            // By default a single band of 999 ids follows the base: paraBetId 2000 gives bet_id
            // 2001 through 2999.
            int start = paraBetId + 1;
            int end = paraBetId + 999;

            String sql = "";
            if (hasMore)
            {
                // With hasMore the range splits into eight bands of 99 ids each, one per hundred.
                // For paraBetId 5000 these are 5001-5099, 5101-5199 and so on up to 5701-5799. Ids
                // ending in 00 fall into no band.
                start = paraBetId + 1;
                end = paraBetId + 99;
                int start1 = paraBetId + 101;
                int end1 = paraBetId + 199;
                int start2 = paraBetId + 201;
                int end2 = paraBetId + 299;
                int start3 = paraBetId + 301;
                int end3 = paraBetId + 399;
                int start4 = paraBetId + 401;
                int end4 = paraBetId + 499;
                int start5 = paraBetId + 501;
                int end5 = paraBetId + 599;
                int start6 = paraBetId + 601;
                int end6 = paraBetId + 699;
                int start7 = paraBetId + 701;
                int end7 = paraBetId + 799;

                db.comm.Parameters.Add("@lottery_pan", SqlDbType.NChar).Value = lotteryPan;
                db.comm.Parameters.Add("@start", SqlDbType.Int).Value = start;
                db.comm.Parameters.Add("@end", SqlDbType.Int).Value = end;
                db.comm.Parameters.Add("@start1", SqlDbType.Int).Value = start1;
                db.comm.Parameters.Add("@end1", SqlDbType.Int).Value = end1;
                db.comm.Parameters.Add("@start2", SqlDbType.Int).Value = start2;
                db.comm.Parameters.Add("@end2", SqlDbType.Int).Value = end2;
                db.comm.Parameters.Add("@start3", SqlDbType.Int).Value = start3;
                db.comm.Parameters.Add("@end3", SqlDbType.Int).Value = end3;
                db.comm.Parameters.Add("@start4", SqlDbType.Int).Value = start4;
                db.comm.Parameters.Add("@end4", SqlDbType.Int).Value = end4;
                db.comm.Parameters.Add("@start5", SqlDbType.Int).Value = start5;
                db.comm.Parameters.Add("@end5", SqlDbType.Int).Value = end5;
                db.comm.Parameters.Add("@start6", SqlDbType.Int).Value = start6;
                db.comm.Parameters.Add("@end6", SqlDbType.Int).Value = end6;
                db.comm.Parameters.Add("@start7", SqlDbType.Int).Value = start7;
                db.comm.Parameters.Add("@end7", SqlDbType.Int).Value = end7;

                // Rows in bands 0 to 6 are joined on bet_name, so one output row carries a name's
                // odds from all seven bands, and the inner joins drop any name missing from one of
                // them. Band 7 rows are appended with union all, with zeros in the betId1 to
                // betRate6 columns so that both halves have the same shape.
                sql = "select ls0.bet_name betName,ls0.bet_id betId,ls0.bet_peilv betRate,ls0.bet_bz betNo,ls0.bet_peilv_free betRateMore,ls1.bet_id betId1,ls1.bet_peilv betRate1,ls2.bet_id betId2,ls2.bet_peilv betRate2,ls3.bet_id betId3,ls3.bet_peilv betRate3,  ls4.bet_id betId4,ls4.bet_peilv betRate4,ls5.bet_id betId5,ls5.bet_peilv betRate5,ls6.bet_id betId6,ls6.bet_peilv betRate6  from lottery_setting ls0  inner join lottery_setting ls1 on ls0.bet_name=ls1.bet_name and ls1.bet_id between @start1 and @end1 and ls1.lottery_pan=@lottery_pan and ls1.lottery_type='4'  inner join lottery_setting ls2 on ls0.bet_name=ls2.bet_name and ls2.bet_id between @start2 and @end2 and ls2.lottery_pan=@lottery_pan and ls2.lottery_type='4'  inner join lottery_setting ls3 on ls0.bet_name=ls3.bet_name and ls3.bet_id between @start3 and @end3 and ls3.lottery_pan=@lottery_pan and ls3.lottery_type='4'  inner join lottery_setting ls4 on ls0.bet_name=ls4.bet_name and ls4.bet_id between @start4 and @end4 and ls4.lottery_pan=@lottery_pan and ls4.lottery_type='4'  inner join lottery_setting ls5 on ls0.bet_name=ls5.bet_name and ls5.bet_id between @start5 and @end5 and ls5.lottery_pan=@lottery_pan and ls5.lottery_type='4'  inner join lottery_setting ls6 on ls0.bet_name=ls6.bet_name and ls6.bet_id between @start6 and @end6 and ls6.lottery_pan=@lottery_pan and ls6.lottery_type='4'  and ls0.lottery_type='4' and ls0.bet_id between @start and @end and ls0.lottery_pan=@lottery_pan  union all  select bet_name betName,bet_id betId,bet_peilv betRate,bet_bz betNo,bet_peilv_free betRateMore,0 betId1,0 betRate1,0 betId2,0 betRate2,0 betId3,0 betRate3, 0 betId4,0 betRate4,0 betId5,0 betRate5,0 betId6,0 betRate6  from lottery_setting where lottery_type=4 and bet_id between @start7 and @end7 and lottery_pan=@lottery_pan  ";
            }
            else
            {
                db.comm.Parameters.Add("@lottery_pan", SqlDbType.NChar).Value = lotteryPan;
                db.comm.Parameters.Add("@start", SqlDbType.Int).Value = start;
                db.comm.Parameters.Add("@end", SqlDbType.Int).Value = end;
                // Returns one row per bet in the single band, using the same aliases as the first
                // five columns of the hasMore query, so callers can read both shapes by name.
                sql = "select bet_id betId,bet_name betName,bet_peilv betRate,bet_bz betNo,bet_peilv_free betRateMore from lottery_setting where lottery_type='4' and lottery_pan=@lottery_pan and bet_id between @start and @end  ";
            }

            // sql is assigned in one of the two branches before this call.
            return db.getDataTable(sql);
        }
        /// <summary>
        /// One command object per instance, which every method above uses after resetting its
        /// parameters.
        /// </summary>
        public taltanor.system.manageDB db = new taltanor.system.manageDB();
    }
}
