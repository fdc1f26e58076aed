/*
 * Builds withdrawal order numbers and reads, inserts, updates and deletes rows of money_withdraw
 * through one manageDB bound to CConnString.connString_money. make_order_id checks each candidate
 * against the existing order_id values and tries again on a clash, so its result can then be
 * passed to withdraw as order_id. Every method clears the shared db.comm parameters first, so
 * calls on one instance must run one at a time.
 */
using System;
using System.Data;
using taltanor.system;
using System.Data.SqlClient;

namespace ClsDatabase
{
    public class CDBMoney_withdraw
    {
        public manageDB db;
        public CDBMoney_withdraw()
        {
            db = new manageDB();
            db.connString = CConnString.connString_money;
        }
        /// <summary>
        /// 生成订单号
        /// </summary>
        public string make_order_id()
        {
	        // Clearing is repeated on each recursive attempt, so only one @order_id is ever on the
	        // command.
	        db.comm.Parameters.Clear();

            // The timestamp has 14 digits; dropping the first three keeps the last digit of the
            // year onward, 11 digits. The random suffix from 100 to 998 (Next excludes 999) brings
            // the total to 14 digits.
            string orderId=DateTime.Now.ToString("yyyyMMddHHmmss");
	        orderId=orderId.Substring(3);
            // Seeding from a fresh Guid hash keeps two Random objects made in the same instant
            // from giving the same suffix.
            Random random = new Random(Guid.NewGuid().GetHashCode());
	        orderId = orderId + random.Next(100,999).ToString();
            db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId;
	        string sql="select top 1 id from money_withdraw where order_id=@order_id";
	        DataTable dt = db.getDataTable(sql);
            // An existing row with this order_id means a clash, so a new time-plus-random
            // candidate is built and checked the same way.
            if (dt.Rows.Count > 0)
            {
                return make_order_id();
            }
            else
            {
                return orderId;
            }
        }


        /// <summary>
        /// Returns all rows with this id, not just the top one, despite the method name.
        /// </summary>
        public DataView GetTopByid(string id)
        {
            db.comm.Parameters.Clear();
            string sql = "select * from money_withdraw where id=@id";
            db.comm.Parameters.Add("@id", SqlDbType.Int).Value = id;
            return db.getDataView(sql);
        }

        public DataView GetTopByOrder_id(string orderId)
        {
            db.comm.Parameters.Clear();
            string sql = "select * from money_withdraw where order_id=@order_id";
            db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId;
            return db.getDataView(sql);
        }

        /// <summary>
        /// Deletes every row with this order_id.
        /// </summary>
        public void DeleteByOrder_id(string orderId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId;
            string sql = "delete from money_withdraw where order_id=@order_id";
            db.excuteSQL(sql);
        }

        /// <summary>
        /// Sets status to '是' on all rows with this order_id and changes nothing else.
        /// </summary>
        public void UpdateStatusTrueByOrder_id(string orderId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = orderId;
            string sql = "update money_withdraw set status='是' where order_id=@order_id";
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 提款
        /// </summary>
        public void withdraw(string is_xuxian, string order_id,string order_type,
                                string user_id,double order_money,double user_money,
                                string money_from,string order_bz,string bet_order_id,
                                string status,string bank_name,string bank_user,string bank_number,string bank_ceng)
        {
            // Inserts one money_withdraw row. The fourteen columns in the INSERT list take the
            // parameters in the same order as the VALUES list. Columns not listed get whatever the
            // table gives them.
            db.comm.Parameters.Clear();


            db.comm.Parameters.Add("@order_id", SqlDbType.VarChar).Value = order_id;
            db.comm.Parameters.Add("@order_type", SqlDbType.VarChar).Value = order_type;
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = user_id;
            // The amounts arrive as double and are sent typed as SqlDbType.Money.
            db.comm.Parameters.Add("@order_money", SqlDbType.Money).Value = order_money;
            db.comm.Parameters.Add("@user_money", SqlDbType.Money).Value = user_money;
            db.comm.Parameters.Add("@money_from",  SqlDbType.VarChar).Value = money_from;
            db.comm.Parameters.Add("@order_bz",  SqlDbType.Text).Value = order_bz;
            db.comm.Parameters.Add("@bet_order_id",  SqlDbType.VarChar).Value = bet_order_id;
            db.comm.Parameters.Add("@status",  SqlDbType.NVarChar).Value = status;
            db.comm.Parameters.Add("@bank_name",  SqlDbType.NVarChar).Value = bank_name;
            db.comm.Parameters.Add("@bank_user",  SqlDbType.NVarChar).Value = bank_user;
            db.comm.Parameters.Add("@bank_number",  SqlDbType.NVarChar).Value = bank_number;
            db.comm.Parameters.Add("@report_status",  SqlDbType.VarChar).Value = "";
            db.comm.Parameters.Add("@operator",  SqlDbType.VarChar).Value = "";
            db.comm.Parameters.Add("@is_xuxian",  SqlDbType.NVarChar).Value = is_xuxian;
            db.comm.Parameters.Add("@auditor",  SqlDbType.VarChar).Value = "";
            db.comm.Parameters.Add("@bank_ceng",  SqlDbType.VarChar).Value = bank_ceng;
            
            string sql = "insert into money_withdraw(order_id,order_type,user_id,order_money,user_money,money_from,order_bz,bet_order_id,status,bank_name,bank_user,bank_number,is_xuxian,bank_ceng)\r\n" +
                "            values(@order_id,@order_type,@user_id,@order_money,@user_money,@money_from,@order_bz,@bet_order_id,@status,@bank_name,@bank_user,@bank_number,@is_xuxian,@bank_ceng)";
            db.excuteSQL(sql);

        }

    }

}
