/*
 * Reads, counts, pages, inserts and deletes rows of the message table for a user through one
 * shared manageDB instance, and each method clears the command's parameters before binding its own
 * typed values. getUserNewMessage can also delete the newest message it returns by calling
 * DeleteById, which reuses the same command and replaces the parameters the read used. Paging
 * turns a 1-based page index and a page size into an inclusive ROW_NUMBER range ordered by
 * date_time descending. Deletion comes in three forms: by id alone, by id limited to one user, and
 * by a comma-separated id list limited to one user.
 */
using System;
using System.Data;
using System.Linq;
using taltanor.system;
using ClsDatabase.Model.DataBase;

namespace ClsDatabase
{
    public class CDBMessage
    {
        /// <summary>
        /// Every method binds its parameters on this command, so each one starts by clearing them.
        /// </summary>
        public manageDB db = new manageDB();

        public DataView GetByUser_id(string userId)
        {
            db.comm.Parameters.Clear();
            // TOP 1 with no ORDER BY, so which of the user's messages comes back is up to the
            // database.
            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = userId;
            string sql = "SELECT TOP 1 * FROM [message] WHERE [user_id]=@user_id";
            return db.getDataView(sql);
        }

        /// <summary>
        /// 获取用户有效短信提示
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="isAfterDelete"></param>
        /// <returns></returns>
        public DataRow getUserNewMessage(string userId, bool isAfterDelete)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = userId;
            // Ordering by date_time descending makes row 0 the user's latest message.
            string sql = "SELECT TOP 1 * FROM [message] WHERE [user_id]=@user_id ORDER BY date_time DESC ";
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                if (isAfterDelete)
                {
                    // The delete runs after dt has been filled, so the returned DataRow stays
                    // readable. The id is parsed from its text, and a value that is not an integer
                    // throws FormatException.
                    DeleteById(int.Parse(dt.Rows[0]["id"].ToString()));
                }
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// 根据id删除消息
        /// </summary>
        /// <param name="id"></param>
        public void DeleteById(int id)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            // This deletes by id regardless of owner; the two-argument overload adds the user
            // condition.
            db.excuteSQL("DELETE FROM [message] WHERE id=@id");
        }

        /// <summary>
        /// 根据id删除消息
        /// </summary>
        /// <param name="id"></param>
        /// <param name="userId"></param>
        public void DeleteById(int id, string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = userId;
            // Both conditions must hold, so an id belonging to another user deletes nothing.
            db.excuteSQL("DELETE FROM [message] WHERE id=@id AND [user_id]=@user_id");
        }

        /// <summary>
        /// 根据一列id删除消息，参数格式：23,24,25
        /// </summary>
        /// <param name="ids"></param>
        /// <param name="userId"></param>
        public void DeleteByIds(string ids, string userId)
        {
            db.comm.Parameters.Clear();
            // Each id gets its own parameter. For example, "23,24,25" binds @id0="23", @id1="24"
            // and @id2="25", and the clause becomes id in (@id0,@id1,@id2). The values are bound
            // as strings.
            string[] strIds = ids.Split(",".ToCharArray());
            int i = 0;
            string param = string.Empty;
            foreach (string item in strIds)
            {
                db.comm.Parameters.AddWithValue("@id" + i, item);
                param += "@id" + i + ",";
                ++i;
            }
            // Drops the trailing comma the loop leaves after the last placeholder.
            param = param.Remove(param.Length - 1, 1);
            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = userId;
            // The user_id condition restricts deletion to that user's messages even when ids of
            // other messages are listed.
            db.excuteSQL("DELETE FROM [message] WHERE [user_id]=@user_id and id in (" + param + ") ");
        }

        /// <summary>
        /// 获取用户消息数
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int getUserMessagesCount(string userId)
        {
            string sql = "select count(*) from message where [user_id]=@user_id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = userId;
            // The COUNT(*) scalar is converted to int.
            return Convert.ToInt32(db.GetScalar(sql));
        }

        /// <summary>
        /// 获取用户消息集合
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="pageSize"></param>
        /// <param name="pageIndex"></param>
        /// <returns></returns>
        public DataTable getUserMessages(string userId, int pageSize, int pageIndex)
        {
            string sql = @"SELECT * FROM (SELECT row_number() OVER (ORDER BY date_time DESC) AS rowId, * FROM [message] 
                           WHERE [user_id]=@user_id) AS c WHERE rowId BETWEEN @start AND @end ";
            // Example: pageIndex 3 and pageSize 10 give start 21 and end 30. rowId restarts at 1
            // within the user's filtered rows, so pages are per user.
            int start = (pageIndex - 1) * pageSize + 1;
            int end = start + pageSize - 1;
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@start", System.Data.SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", System.Data.SqlDbType.Int).Value = end;
            return db.getDataTable(sql);
        }

        /// <summary>
        /// 获取消息信息
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataRow getMessageById(string id)
        {
            // The string id is bound to an Int parameter below, and only the first matching row is
            // returned.
            string sql = "SELECT * FROM message where id=@id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@id", System.Data.SqlDbType.Int).Value = id;
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// 获取消息数
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int GetMessageCount(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = userId;
            // This gives the same count as getUserMessagesCount but reads it from a column aliased
            // count. A null or empty table yields 0.
            string sql = "select count(*) as count from [message] where [user_id]=@user_id";
            DataTable dt = db.getDataTable(sql);
            int count = 0;
            if (dt != null && dt.Rows.Count > 0)
            {
                count = Convert.ToInt32(dt.Rows[0]["count"]);
            }
            return count;
        }

        /// <summary>
        /// 添加消息
        /// </summary>
        /// <param name="message"></param>
        public bool AddMessage(Message message)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", System.Data.SqlDbType.VarChar).Value = message.user_id;
            db.comm.Parameters.Add("@message_type", System.Data.SqlDbType.Int).Value = message.message_type;
            db.comm.Parameters.Add("@message_title", System.Data.SqlDbType.VarChar).Value = message.message_title;
            db.comm.Parameters.Add("@message_content", System.Data.SqlDbType.VarChar).Value = message.message_content;

            // Only four columns are supplied, so id and date_time are not set by this insert.
            string sql = "INSERT INTO [message]([user_id],message_type,message_title,message_content) " +
                "VALUES (@user_id,@message_type,@message_title,@message_content)";
            // Returns true when at least one row was affected.
            return (db.ExecuteNonQuery(sql) > 0);
        }
    }
}
