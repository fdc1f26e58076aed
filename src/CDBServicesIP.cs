/*
 * Reads every row of the servicesip table, ordered by id, through a manageDB created with each
 * instance and exposed as a public field.
 */
using System.Data;
using taltanor.system;
using System.Data.Common;

namespace ClsDatabase
{
    public class CDBServicesIP
    {
        public manageDB db = new manageDB();

        /// <summary>
        /// 获得所有的访问IP
        /// </summary>
        /// <returns></returns>
        public System.Data.DataTable GetAll()
        {
            string strSql = "select * from servicesip order by id";
            return db.getDataTable(strSql);
        }
    }
}
