/*
 * Looks up rows of the bank table, mostly through bank_ceng, which ties bank_no values to a
 * ceng_name and a bank_name, plus one join with jftpay by order id. Each method clears
 * db.comm.Parameters, binds its own values, and runs the query through getDataTable on this
 * object's manageDB. That call opens and closes the connection for each query. Every method
 * returns a DataTable, and an empty table means nothing matched.
 */
using System.Data;
using taltanor.system;
namespace ClsDatabase
{
    public class CDBBank
    {
        /// <summary>
        /// 对数据库进行各种操作的类实例。
        /// </summary>
        public manageDB db = new manageDB();

        public DataTable getAll()
        {
            string sql = "select * from bank";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }
        public DataTable getAllBank(string ceng_name)
        {
            // The IN subquery returns each bank row at most once, however many bank_ceng rows
            // point at it. bank_ceng entries named '在线充值' are left out here; getAllOnlineBank
            // picks those, regardless of ceng_name.
            string sql = "select * from bank where bank_no in (select bank_no from bank_ceng where ceng_name=@ceng_name and bank_name<>'在线充值')";
            db.comm.Parameters.Clear();
            // Bound explicitly as VarChar, whereas the AddWithValue calls send .NET strings as
            // NVarChar.
            db.comm.Parameters.Add("@ceng_name", SqlDbType.VarChar).Value = ceng_name;
            return db.getDataTable(sql);
        }
        public DataTable getAllOnlineBank()
        {
            string sql = "select * from bank where bank_no in (select bank_no from bank_ceng where bank_name='在线充值')";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }

        public DataTable getBank(string ceng_name, string bank_name)
        {
            string sql = "select * from bank where bank_no in (select bank_no from bank_ceng where ceng_name=@ceng_name and bank_name=@bank_name)";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@ceng_name", SqlDbType.VarChar).Value = ceng_name;

            db.comm.Parameters.AddWithValue("@bank_name", bank_name);
            return db.getDataTable(sql);
        }
        public DataTable getsupport_weipay_mobileBank(string ceng_name)
        {
            string sql = "select * from bank where bank_no in (select bank_no from bank_ceng where ceng_name=@ceng_name) and support_weipay_mobile='是'";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@ceng_name", SqlDbType.VarChar).Value = ceng_name;
            return db.getDataTable(sql);
        }
        public DataTable getByBank_no(string bank_no)
        {
            string sql = "select * from bank where bank_no=@bank_no";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@bank_no", bank_no);

            return db.getDataTable(sql);
        }
        public DataTable getById(string id)
        {
            string sql = "select * from bank where id=@id";
            db.comm.Parameters.Clear();
            // The string id is bound as Int and converted by SqlClient when the query runs. A
            // value such as "12" works, while a non-numeric one makes getDataTable throw.
            db.comm.Parameters.Add("@id", SqlDbType.Int).Value = id;

            return db.getDataTable(sql);
        }
        public DataTable getBank(string ceng_name)
        {
            // Unlike the IN form of getBank, the join returns a bank row once per matching
            // bank_ceng row, newest bank_ceng id first. A bank therefore appears more than once
            // when several of its bank_ceng rows share the ceng_name.
            string sql = "SELECT b.* FROM bank AS b INNER JOIN bank_ceng AS c ON b.bank_no=c.bank_no WHERE c.ceng_name=@ceng_name ORDER BY c.id DESC";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@ceng_name", SqlDbType.VarChar).Value = ceng_name;

            return db.getDataTable(sql);
        }
        public DataTable getTransferBank()
        {
            // Returns a single column of distinct bank_name values for rows whose payment_system
            // is 'transfer'.
            string sql = "select distinct bank_name from bank where payment_system='transfer'";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }
        public DataTable getbank_no(string bank_no)
        {
            // Same query as getByBank_no.
            string sql = "select * from bank where bank_no=@bank_no";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@bank_no", bank_no);

            return db.getDataTable(sql);
        }
        public DataTable getbank_name(string bank_name)
        {
            string sql = "select * from bank where bank_name=@bank_name";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@bank_name", bank_name);

            return db.getDataTable(sql);
        }
        public DataTable getbank_code(string bank_code)
        {
            string sql = "select * from bank where bank_code=@bank_code";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@bank_code", bank_code);

            return db.getDataTable(sql);
        }
        public DataTable getbank_nameForStatusTrue(string bank_name)
        {
            // With no ORDER BY, which matching row TOP 1 returns is left to the server.
            string sql = "select top 1 * from bank where status='是' and bank_name=@bank_name";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@bank_name",bank_name);

            return db.getDataTable(sql);
        }
        /// <summary>
        /// 快捷充值固定银行账户：支付宝、财付通、微信红包、在线充值除外
        /// </summary>
        /// <returns></returns>
        public DataTable getbank_nameForKuaiHangChongZhi()
        {
            string sql = "select top 1 * from bank where status='是' and bank_name not in ('支付宝','财付通','微信红包','在线充值')";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }
        /// <summary>
        /// 获得对应域名的入款账号
        /// </summary>
        /// <returns></returns>
        public DataTable gethost(string host)
        {
            string sql = "SELECT * FROM bank WHERE pay_url LIKE @host";
            db.comm.Parameters.Clear();
            // The host is wrapped in % on both sides, so "a.com" becomes "%a.com%" and matches any
            // pay_url containing it. A % or _ inside host also acts as a LIKE wildcard.
            db.comm.Parameters.AddWithValue("@host", "%" + host + "%");
            return db.getDataTable(sql);
        }

        public DataTable GetByOrderId(string orderId)
        {
            // Returns the columns of both bank and jftpay for rows whose orderid matches, joined
            // on jftpay.bank_id = bank.id.
            string sql = "SELECT * FROM [bank] AS B INNER JOIN [jftpay] AS J ON J.bank_id=B.id WHERE J.orderid=@order_id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@order_id", SqlDbType.NVarChar).Value = orderId;
            return db.getDataTable(sql);
        }
    }
}
