/*
 * Stores and reads messages in the talk table, and also looks up pending answered entries in
 * notebook and direct subordinates in user. Every method clears the shared command's parameters
 * before binding its own, then returns a DataView or runs a single statement.
 */
using System;
using System.Linq;
using System.Data;
using taltanor;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace ClsDatabase
{
    public class CDBTalk
    {
        public taltanor.system.manageDB db = new taltanor.system.manageDB();
        public CDBTalk()
        {
        }

        /// <summary>
        /// 根据user_id得到所有在等待消息
        /// </summary>
        /// <param name="user_id"></param>
        /// <returns></returns>
        public DataView GetByUser_id(string user_id)
        {//此条处理之后必须把status置为"是"

            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            // Returns at most one entry whose status is still '否' and that has an answer, so
            // repeated calls keep returning the same row until its status changes.
            string sql = "select top 1 * from [notebook] where user_id=@user_id and status='否' and answer is not null";

            return db.getDataView(sql);
        }

        public void DeleteById(int id)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@id", id);
            string sql = "delete from [talk] where id=@id";
            db.excuteSQL(sql);
        }

        /// <summary>
        /// 是否存在交谈记录
        /// </summary>
        /// <param name="user_id"></param>

        /// <returns></returns>
        public DataView GetTalkFlag(string user_id)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            // Existence is read from the view's row count: one row when any talk record exists for
            // the user, none otherwise.
            string sql = "select top 1 id from [talk] where user_id=@user_id";
            return db.getDataView(sql);
        }

/// <summary>
        /// 根据user_id
        /// </summary>
        /// <param name="user_id">上级id</param>
/// <returns></returns>
        public DataView GetTalkUserList(string user_id)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            // Lists users whose user_up equals the given id, which covers only the direct level
            // below it.
            string sql = "select user_id from [user] where user_up=@user_id";
            return db.getDataView(sql);
        }

        /// <summary>
        /// 增加
        /// </summary>
        /// <param name="user_id">留言目的StringUserID</param>
        /// <param name="message">留言内容</param>
        public void Add(string user_id, string from_user, string message)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id",user_id.ToString());
            db.comm.Parameters.AddWithValue("@message", message.ToString());
            db.comm.Parameters.AddWithValue("@from_user", from_user);
            // The timestamp is local time stored as text in the current culture's format. A null
            // user_id or message throws at ToString before anything is written.
            db.comm.Parameters.AddWithValue("@date_time", System.DateTime.Now.ToString());
            db.excuteSQL("insert into [talk](user_id,from_user,message,date_time) values(@user_id,@from_user,@message,@date_time)");
        }

    }
}
