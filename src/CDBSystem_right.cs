/*
 * Reads permission entries from the system_right table: either the full list of id, code and name,
 * or the name for one right code.
 */
using System.Linq;
using System.Data;
using taltanor;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace ClsDatabase
{
    public class CDBSystem_right
    {
        public taltanor.system.manageDB db = new taltanor.system.manageDB();
        public CDBSystem_right()
        {
        }

        public DataTable GetAll()
        {
            db.comm.Parameters.Clear();

            string sql = "select id,right_code,right_name from system_right";
            return db.getDataTable(sql);
        }

        public DataTable GetRight_nameByRight_code(string right_code)
        {
            // Returns a table rather than a string; it is empty when the code is unknown.
            string sql = "select right_name from [system_right] where right_code=@right_code";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@right_code", right_code);
            return db.getDataTable(sql);
        }
    }
}
