/*
 * Reads the bank_payment table, whole or filtered by payment_system, through this object's
 * manageDB. db.comm.Parameters is cleared before each query, so no value bound by an earlier call
 * is sent along.
 */
using System.Data;
using taltanor.system;

namespace ClsDatabase
{
    public class CDBbank_payment
    {
        /// <summary>
        /// 对数据库进行各种操作的类实例。
        /// </summary>
        public manageDB db = new manageDB();

        public DataTable getAll()
        {
            string sql = "SELECT * FROM [bank_payment]";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }

        public DataTable getBypayment_system(string payment_system)
        {
            string sql = "SELECT * FROM [bank_payment] WHERE [payment_system]=@payment_system";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@payment_system", payment_system);
            return db.getDataTable(sql);

        }

    }
}
