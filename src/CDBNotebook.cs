/*
 * Stores user questions in the notebook table and finds answered ones the user has not yet read. A
 * row counts as answered and unread when its status is '否' and its answer is not null.
 * UpdateStatusById sets the status to '是', which drops that row out of both lookups.
 */
using System.Data;
using System.Linq;
using System.Data.SqlClient;

namespace ClsDatabase
{
    public class CDBNotebook
    {
        public taltanor.system.manageDB db = new taltanor.system.manageDB();
        public CDBNotebook()
        {
               
        }

        /// <summary>
        /// 根据用户ID取得记事本
        /// </summary>
        /// <param name="user_id"></param>
        /// <returns></returns>
        public DataView GetByUser_id(string user_id)
        {
            // Returns at most one such row with all columns; with no ORDER BY, which row that is
            // isn't fixed.
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            //要读取未读的公告
            string sql = "select top 1 * from [notebook] where user_id=@user_id and status='否' and answer is not null";
            return db.getDataView(sql);
        }

        ///<summary>
        /// 判断用户是否有未读的客服回复
        /// </summary>
        public DataView GetNotebookFlag(string user_id)
        {
            // Uses the same filter as GetByUser_id but selects only id, so a caller just tests
            // whether the view holds a row.
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            //要读取未读的公告
            string sql = "select top 1 id from [notebook] where user_id=@user_id and status='否' and answer is not null";
            return db.getDataView(sql);
        }


        //根据ID将记事本设为已读
        public void UpdateStatusById(int id)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);
            string sql = "update [notebook] set status='是' where id=@id";
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 添加客服记事本
        /// </summary>
        /// <param name="user_id"></param>
        /// <param name="question"></param>
        public void Add(string user_id, string question)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            db.comm.Parameters.AddWithValue("@question", question);
            // Only user_id and question are written, so status and answer come from the table. The
            // row shows up in the lookups above only once answer is filled and status is '否'.
            string sql = "insert into [notebook](user_id,question) values(@user_id,@question)";
            db.excuteSQL(sql);
        }
    }
}
