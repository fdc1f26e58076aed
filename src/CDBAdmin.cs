/*
 * Reads and writes rows of the [admin] table through the manageDB instance owned by each CDBAdmin
 * object. Because the command and its parameters persist across calls on the same instance, every
 * method that binds values clears db.comm.Parameters first. It then hands the statement to
 * getDataTable, getDataView or excuteSQL, which open and close the connection themselves. Errors
 * arrive as exceptions thrown by manageDB.
 */
using System.Data;
using taltanor.system;
using System.Data.SqlClient;

namespace ClsDatabase
{
    public class CDBAdmin
    {
        /// <summary>
        ///  对数据库进行各种操作的类实例。
        /// </summary>
        public manageDB db = new manageDB();
        /// <summary>
        /// Returns the default view of the first result table. Unlike the other methods here, it
        /// does not clear db.comm.Parameters first.
        /// </summary>
        public DataView GetAll()
        {
            string sql = "select * from [admin]";
            return db.getDataView(sql);
        }
        public DataTable GetById(string id)
        {
            string sql = "select * from [admin] where id=@id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);

            return db.getDataTable(sql);
        }
        public DataTable GetByUser_id(string user_id)
        {
            string sql = "select * from [admin] where user_id=@user_id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);

            return db.getDataTable(sql);
        }
        /// <summary>
        /// Selects only the limit column, so the table has one column and one row per matching
        /// admin row.
        /// </summary>
        public DataTable GetlimitByUser_id(string user_id)
        {
            string sql = "select limit from [admin] where user_id=@user_id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);

            return db.getDataTable(sql);
        }
        public void Delete(string id)
        {
            // The user_id<>'admin' condition keeps the row whose user_id is 'admin' from being
            // deleted. Passing its id removes nothing and raises no error, since no affected rows
            // is not an error to excuteSQL.
            string sql = "delete from [admin] where id=@id and user_id<>'admin'";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);

            db.excuteSQL(sql);
        }
        public void Add(string user_id, string user_password, string limit, string locked,string googletoken,string bank_ceng)
        {
            string sql = "insert into [admin](user_id,user_password,limit,lock,googletoken,bank_ceng)values(@user_id,@user_password,@limit,@lock,@googletoken,@bank_ceng)";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            db.comm.Parameters.AddWithValue("@user_password", user_password);
            db.comm.Parameters.AddWithValue("@limit", limit);
            db.comm.Parameters.AddWithValue("@lock", locked);
            db.comm.Parameters.AddWithValue("@googletoken", googletoken);
            db.comm.Parameters.AddWithValue("@bank_ceng", bank_ceng);

            db.excuteSQL(sql);
        }
        public void Update(string id, string user_id, string user_password, string limit, string locked,string bank_ceng)
        {
            string sql = "";
            // An empty password selects the statement without user_password, so the stored
            // password is kept. Any other value, including one made only of spaces, is written.
            // @user_password is still bound below, but the shorter statement does not reference
            // it.
            if (user_password != "")
            {
                sql = "update [admin] set user_id=@user_id , user_password=@user_password,limit=@limit, lock=@lock,bank_ceng=@bank_ceng where id=@id";
            }
            else
            {
                sql = "update [admin] set user_id=@user_id , limit=@limit, lock=@lock,bank_ceng=@bank_ceng where id=@id";
            }
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            db.comm.Parameters.AddWithValue("@user_password", user_password);
            db.comm.Parameters.AddWithValue("@limit", limit);
            db.comm.Parameters.AddWithValue("@lock", locked);
            db.comm.Parameters.AddWithValue("@bank_ceng", bank_ceng);
            db.excuteSQL(sql);
        }

        public void Updategoogletoken(string id, string googletoken)
        {
            // Changes only googletoken. Update never writes that column, so in this class
            // googletoken is set only here and by Add.
            string sql = "update [admin] set googletoken=@googletoken where id=@id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);
            db.comm.Parameters.AddWithValue("@googletoken", googletoken);
            db.excuteSQL(sql);
        }
    }
}
