/*
 * Loads every poker_kind row through a manageDB pointed at CConnString.connString_money.
 */
using System.Data;

namespace ClsDatabase
{
    public class CDBPoker_kind
    {
        public taltanor.system.manageDB db;

        public CDBPoker_kind()
        {
            db = new taltanor.system.manageDB();
            db.connString = CConnString.connString_money;
        }

        public DataTable GetAll()
        {
            db.comm.Parameters.Clear();
            string sql = "SELECT *  FROM  poker_kind ";
            return db.getDataTable(sql);
        }
    }
}
