/*
 * Reads return-point settings from lottery_return_point. It returns one row for a point mode
 * within point_type 2, the first row of a given point type, or all rows sorted by type and then
 * mode.
 */
using taltanor.system;
using System.Data;
namespace ClsDatabase
{
    /// <summary>
    /// 彩票盈利点
    /// </summary>
    public class CDBLottery_return_point
    {
        public manageDB db = new manageDB();

        /// <summary>
        /// 根据点数模式值取得流水点返点设置
        /// </summary>
        /// <param name="point_mode">点数模式值</param>
        /// <returns></returns>
        public DataView GetByPoint_mode(int point_mode)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@point_mode", point_mode);
            // point_type is fixed at 2 here and only point_mode varies; top 1 yields at most one
            // row.
            string query = "select top 1 * from lottery_return_point where point_type=2 and point_mode=@point_mode";
            return db.getDataView(query);
        }

        public DataView GetByPoint_type(int point_type)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@point_type", point_type);
            string query = "select top 1 * from lottery_return_point where point_type=@point_type";
            return db.getDataView(query);
        }

        public DataView GetAllByPointTypeASC()
        {
            db.comm.Parameters.Clear();
            // Sorted by point_type, then by point_mode within each type, both ascending.
            string query = "select * from lottery_return_point order by point_type,point_mode asc";
            return db.getDataView(query);
        }
    }
}
