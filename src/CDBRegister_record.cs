/*
 * Reads, inserts and updates register_record rows keyed by user_id. It uses one manageDB per
 * instance and clears the command's parameters before each statement is bound.
 */
using System.Linq;
using System.Data;
using taltanor.system;

namespace ClsDatabase
{
    public class CDBRegister_record
    {
        public manageDB db = new manageDB();

        /// <summary>
        /// There is no order by with top 1, so if several rows share the user id, the database
        /// decides which one comes back. When no row matches, the result is null.
        /// </summary>
        public DataRow loadRegisterRecord4UserId(string userId)
        {
            string sql = "select top 1 * from register_record where user_id=@userId";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@userId", userId);
            DataTable dt = db.getDataTable(sql);
            if( dt != null && dt.Rows.Count > 0 )
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// There is no existence check and no generated key. Each call inserts a new row, so
        /// calling it twice for one user leaves two rows with that user_id.
        /// </summary>
        public void addRegisterRecord(string name, string phone, string address ,string qqNum, string email, string userId, string source)
        {
            string sql = "insert into register_record(name, phone, address, qq_num, email, user_id, source) values( @name, @phone, @address, @qqNum, @email, @userId, @source)";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@name", name);
            db.comm.Parameters.AddWithValue("@phone", phone);
            db.comm.Parameters.AddWithValue("@address", address);
            db.comm.Parameters.AddWithValue("@qqNum", qqNum);
            db.comm.Parameters.AddWithValue("@email", email);
            db.comm.Parameters.AddWithValue("@userId", userId);
            db.comm.Parameters.AddWithValue("@source", source);
            db.excuteSQL(sql);
        }

        /// <summary>
        /// Matches on user_id only and does not report how many rows changed. Every row for that
        /// user is overwritten, and an unknown user id changes nothing without any signal to the
        /// caller.
        /// </summary>
        public void updateRegisterRecord(string name, string phone, string address, string qqNum, string email, string userId, string source)
        {
            string sql = "update register_record set name=@name,phone=@phone,address=@address,qq_num=@qqNum,email=@email,source=@source where user_id=@userId";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@name", name);
            db.comm.Parameters.AddWithValue("@phone", phone);
            db.comm.Parameters.AddWithValue("@address", address);
            db.comm.Parameters.AddWithValue("@qqNum", qqNum);
            db.comm.Parameters.AddWithValue("@email", email);
            db.comm.Parameters.AddWithValue("@userId", userId);
            db.comm.Parameters.AddWithValue("@source", source);
            db.excuteSQL(sql);
        }

    }
}
