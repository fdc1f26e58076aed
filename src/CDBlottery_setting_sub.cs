/*
 * Reads sub bonus rows from lottery_setting_sub for a lottery type, optionally narrowed to one bet
 * id, keeping only rows whose is_open matches true. Both overloads clear the command parameters on
 * db before binding their own.
 */
using System.Linq;
using ClsDatabase;
using System.Data;

namespace ClsDatabase
{
    public class CDBlottery_setting_sub
    {
        public DataTable GetAllByLottery_type(int lotteryType)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_type", SqlDbType.Int).Value = lotteryType;
            // is_open is bound from a bool, so AddWithValue gives it a bit type and only rows with
            // is_open true are returned.
            db.comm.Parameters.AddWithValue("@is_open", true);
            string sql = "select lottery_type,bet_id,bet_name,begin_bonus,bonus_distance from lottery_setting_sub where lottery_type=@lottery_type and is_open=@is_open ";
            return db.getDataTable(sql);
        }

        public DataTable GetAllByLottery_type(int lotteryType, int bet_id)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_type", SqlDbType.Int).Value = lotteryType;
            db.comm.Parameters.Add("@bet_id", SqlDbType.Int).Value = bet_id;
            db.comm.Parameters.AddWithValue("@is_open", true);
            string sql = "select lottery_type,bet_id,bet_name,begin_bonus,bonus_distance from lottery_setting_sub where lottery_type=@lottery_type and is_open=@is_open and  bet_id=@bet_id";
            return db.getDataTable(sql);
        }

        public taltanor.system.manageDB db = new taltanor.system.manageDB();
    }
}
