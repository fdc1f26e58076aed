/*
 * Reads rows of the promotion table, limited to those whose status is 是 except when looking one up
 * by id. Every method clears the shared command's parameters before running its query.
 */
using System.Linq;
using System.Data;
using System.Data.SqlClient;

namespace ClsDatabase
{
    /// <summary>
    /// 优惠活动信息表
    /// </summary>
    public class CDBPromotion
    {
        private taltanor.system.manageDB db = new taltanor.system.manageDB();

        /// <summary>
        /// 加载优惠活动信息表所有数据
        /// </summary>
        /// <returns></returns>
        public DataTable LoadAllPromotion()
        {
            // Only the ten highest-id active rows are returned.
            string sql = "select top 10 * from promotion where status='是' order by id desc ";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }

        /// <summary>
        /// 加载优惠活动信息表指定个数
        /// </summary>
        /// <param name="count">个数</param>
        /// <returns></returns>
        public DataTable LoadPromotion(int count)
        {
            // count is an int, so only its digits are placed in the TOP clause; a count of 0
            // returns no rows.
            string sql = "select top " + count + " * from promotion where status='是' order by id desc ";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }

        public DataTable GetByID(int? id)
        {
            db.comm.Parameters.Clear();
            // @id is added only when a value exists, because the null branch below runs a query
            // with no parameter.
            if (id.HasValue) db.comm.Parameters.Add("@id", SqlDbType.Int).Value = id;
            string sql = "SELECT * FROM promotion WHERE id=@id";
            // A null id returns one arbitrary active offer rather than looking up by id.
            if(!id.HasValue)
            {
                sql = "SELECT TOP 1 * FROM promotion WHERE [status]=N'是'";
            }
            else
            {
                sql = "SELECT * FROM promotion WHERE id=@id";
            }
            return db.getDataTable(sql);
        }
    }
}
