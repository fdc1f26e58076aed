/*
 * Reads the user_level table, which pairs each level_id with a numeric level_value, and converts
 * in both directions between the two. Every method goes through the single manageDB instance in
 * db. The parameterised lookups clear that instance's shared command parameters first, so values
 * from an earlier call on the same instance don't carry over. Each lookup substitutes a fixed
 * default when no row matches.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using taltanor.system;

namespace ClsDatabase
{
    public class CDBUser_level
    {
        public manageDB db = new manageDB();

        public DataTable GetList()
        {
            // Returns only the two key columns, while the DataView methods below return every
            // column.
            return db.getDataTable("SELECT level_id,level_value FROM user_level");
        }

        /// <summary>
        ///获取会员等级
        /// </summary>
        /// <returns></returns>
        public DataView getAllByLevelIdDesc()
        {
            string sql = "select * from user_level order by level_id desc";
            return db.getDataView(sql);
        }


        public DataView getAllByLevelIdAesc()
        {
            string sql = "select * from user_level order by level_id ";
            return db.getDataView(sql);
        }
        /// <summary>
        /// 根据等级ID获取等级信息
        /// </summary>
        /// <param name="levelId"></param>
        /// <returns></returns>
        public double getLevelValue(int levelId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@level_id", SqlDbType.Int).Value = levelId;
            string sql = "select level_value from user_level where level_id=@level_id";
            object o = db.GetScalar(sql);
            // No matching row gives 0, which callers can't tell apart from a stored value of 0.
            if (o == null) return 0;
            return Convert.ToDouble(o);
        }
        /// <summary>
        /// 根据返点获取对应的会员等级
        /// </summary>
        /// <param name="fan_shui">返点</param>
        /// <returns></returns>
        public int getUser_levelByLevelValue(double fan_shui)
        {
            db.comm.Parameters.Clear();
            // Matches on exact float equality, so the argument must equal the stored value
            // exactly; with no match the method answers level 1.
            db.comm.Parameters.Add("@level_value", SqlDbType.Float).Value = fan_shui;
            string sql = "select level_id from user_level where level_value=@level_value";
            object o = db.GetScalar(sql);
            if (o == null) return 1;
            return Convert.ToInt32(o);
        }

        /// <summary>
        /// 根据等级Id获取返点值。
        /// </summary>
        /// <param name="levelId"></param>
        /// <returns></returns>
        public double getLevelValueBylevel_id(int levelId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@level_id", SqlDbType.Int).Value = levelId;
            string sql = "SELECT TOP 1 level_value FROM user_level WHERE level_id=@level_id";
            object o = db.GetScalar(sql);
            if (o == null) return 0;
            // Unlike getLevelValue, this scales the stored value by 100, so a stored 0.05 comes
            // back as 5.
            return Convert.ToDouble(o) * 100;
        }
        /// <summary>
        /// 根据返点值获取LevelId
        /// </summary>
        /// <param name="returnPoint"></param>
        /// <returns></returns>
        public int getLevelByReturnPoint(decimal returnPoint)
        {
            db.comm.Parameters.Clear();
            // The decimal is sent as a Float parameter and compared for exact equality; with no
            // match the result is level 7, not the 1 that getUser_levelByLevelValue falls back to.
            db.comm.Parameters.Add("@level_value", SqlDbType.Float).Value = returnPoint;
            string sql = "select level_id from [user_level] where level_value=@level_value";
            object o = db.GetScalar(sql);
            if (o == null) return 7;
            return Convert.ToInt32(o);
        }
    }
}
