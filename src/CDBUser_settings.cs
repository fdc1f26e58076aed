/*
 * Keeps per-user settings keyed by the triple user_id, category and attribute_name. GetByUser_id
 * reads the rows for a triple, Update rewrites the value of an existing row and Add inserts a new
 * one. Neither writer checks whether the other is needed, so the caller chooses, typically after a
 * read. Both writers stamp the row with the current local time and an Enabled value of "1".
 */
using System;
using System.Data;
using System.Data.SqlClient;
using taltanor.system;
namespace ClsDatabase
{
    /// <summary>
    /// 用户配置表
    /// </summary>
    public class CDBUser_settings
    {
        public manageDB db = new manageDB();
        public DataView GetByUser_id(string userId, string category, string attributeName)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@category", SqlDbType.VarChar).Value = category;
            db.comm.Parameters.Add("@attribute_name", SqlDbType.VarChar).Value = attributeName;
            // "@category=category" is the same test as category=@category, and all three keys must
            // match.
            string sql = "select * from user_settings where user_id=@user_id and @category=category and attribute_name=@attribute_name";
            return db.getDataView(sql);
        }

        public void Update(string userId, string category, string attributeName, string attributeValue)
        {
            // Affects no row when the triple doesn't exist yet, so Add must be used in that case.
            string sql = "update [user_settings] set attribute_value=@attribute_value,Enabled=@Enabled,DateInserted=@DateInserted where user_id=@user_id and category=@category and attribute_name=@attribute_name";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@category", SqlDbType.VarChar).Value = category;
            db.comm.Parameters.Add("@attribute_name", SqlDbType.VarChar).Value = attributeName;
            db.comm.Parameters.Add("@attribute_value", SqlDbType.VarChar).Value = attributeValue;
            // DateInserted is overwritten on every update, so it records the last write rather
            // than the first insert.
            db.comm.Parameters.Add("@DateInserted", SqlDbType.DateTime).Value = DateTime.Now;
            db.comm.Parameters.Add("@Enabled", SqlDbType.NVarChar).Value = "1";
            db.excuteSQL(sql);
        }

        public void Add(string userId, string category, string attributeName, string attributeValue)
        {
            // Nothing here checks for an existing triple, so calling Add for one that already
            // exists inserts a second row unless the table itself rejects it.
            string sql = "insert [user_settings] ([user_id],[category],[attribute_name],[attribute_value],[Enabled],[DateInserted])" +
                "VALUES(@user_id,@category,@attribute_name,@attribute_value,@Enabled,@DateInserted)";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@category", SqlDbType.VarChar).Value = category;
            db.comm.Parameters.Add("@attribute_name", SqlDbType.VarChar).Value = attributeName;
            db.comm.Parameters.Add("@attribute_value", SqlDbType.VarChar).Value = attributeValue;
            db.comm.Parameters.Add("@DateInserted", SqlDbType.DateTime).Value = DateTime.Now;
            db.comm.Parameters.Add("@Enabled", SqlDbType.NVarChar).Value = "1";
            db.excuteSQL(sql);
        }
    }
}
