/*
 * Looks up and inserts rows of the money_receive table through a manageDB whose connString this
 * class never sets. Both Add overloads stamp order_time with the local DateTime.Now and state with
 * '否'. They differ only in whether trade_no is written, and GetTopByTrade_no finds rows by that
 * same trade_no.
 */
using System;
using System.Data;
using taltanor.system;
using System.Data.SqlClient;

namespace ClsDatabase
{
    public class CDBMoney_receive
    {
        /// <summary>
        /// Shared by all methods; each one clears db.comm.Parameters before adding its own, so
        /// overlapping calls on one instance would mix parameters.
        /// </summary>
        public manageDB db=new manageDB();

        /// <summary>
        /// Returns every row with this trade_no; the table name is written directly here rather
        /// than taken from CTableName.
        /// </summary>
        public DataView GetTopByTrade_no(string trade_no)
        {
            db.comm.Parameters.Clear();
            string sql = "select * from money_receive where trade_no=@trade_no";
            db.comm.Parameters.AddWithValue("@trade_no", trade_no);
            return db.getDataView(sql);
        }

        //充值
        public void Add(string user_id, string bank_name, string bank_user, string bank_number, decimal order_money, string trade_no,string trade_from)
        {
            // The insert sets no id, so the row's key comes from the table itself; state always
            // starts as '否'.
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            db.comm.Parameters.AddWithValue("@order_time", DateTime.Now);
            db.comm.Parameters.AddWithValue("@state", "否");
            db.comm.Parameters.AddWithValue("@bank_name", bank_name);
            db.comm.Parameters.AddWithValue("@bank_user", bank_user);
            db.comm.Parameters.AddWithValue("@bank_number", bank_number);
            db.comm.Parameters.AddWithValue("@order_money", order_money);
            db.comm.Parameters.AddWithValue("@trade_no", trade_no);
            db.comm.Parameters.AddWithValue("@trade_from", trade_from);
            string sql = "INSERT INTO [money_receive] ( [user_id], [order_time], [state], [bank_name], [bank_user], [bank_number], [order_money], [trade_no], trade_from )\n" +
                "            VALUES(@user_id,@order_time,@state,@bank_name,@bank_user,@bank_number,@order_money,@trade_no,@trade_from)";
            db.excuteSQL(sql);
        }

        //充值
        public void Add(string user_id, string bank_name, string bank_user, string bank_number, decimal order_money, string trade_from)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            db.comm.Parameters.AddWithValue("@order_time", DateTime.Now);
            db.comm.Parameters.AddWithValue("@state", "否");
            db.comm.Parameters.AddWithValue("@bank_name", bank_name);
            db.comm.Parameters.AddWithValue("@bank_user", bank_user);
            db.comm.Parameters.AddWithValue("@bank_number", bank_number);
            db.comm.Parameters.AddWithValue("@order_money", order_money);
            db.comm.Parameters.AddWithValue("@trade_from", trade_from);

            string sql = "INSERT INTO [money_receive]([user_id],[order_time],[state],[bank_name],[bank_user],[bank_number],[order_money],trade_from)\r\n" +
                "            VALUES (@user_id,@order_time,@state,@bank_name,@bank_user,@bank_number,@order_money,@trade_from)";
            db.excuteSQL(sql);
        }


    }

}
