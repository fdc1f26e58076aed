/*
 * Pages through recently changed rows of the user table and masks a user's stored QQ number in
 * place.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ClsDatabase
{
    public class CUpdateUser
    {
        /// <summary>
        /// Skip-and-take paging: the subquery takes the first (page-1)*page_size ids with a later
        /// update_time, and NOT IN excludes them. For page 3 and page_size 20, index is 40, so rows
        /// 41 to 60 by id come back; page 1 gives top 0, which excludes nothing.
        /// </summary>
        public DataTable getLastUser(int page, int page_size, DateTime update_time) {
            int index = (page - 1) * page_size;
            string sql = "select top " + page_size + " * from [user] where id not in (select top " + index + " id from [user] where update_time>@update_time order by id) and update_time>@update_time   order by id ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@update_time", update_time);
            DataTable dt = db.getDataTable(sql);
            return dt;
        }


        /// <summary>
        /// 根据用户的QQ,只保留前6位并隐藏其余部分,并更新.
        /// </summary>
        public void update_qq(string user_id)
        {
            string sql = "select user_qq from [user] where user_id=@user_id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            DataTable dt = db.getDataTable(sql);
            if (dt.Rows.Count > 0) {
                string qq = dt.Rows[0]["user_qq"].ToString();
                string user_qq = "";
                // Longer values keep six characters plus four asterisks, others get five appended:
                // "123456789" becomes "123456****", while "12345" or "123456" get "*****" added.
                if (qq.Length > 6) {
                    user_qq=qq.Substring(0, 6)+"****";
                }
                else {
                    user_qq = qq + "*****";
                }
                // @user_id from the select is still in the collection and is reused by the update,
                // so the parameters must not be cleared here.
                db.comm.Parameters.AddWithValue("@user_qq", user_qq);
                string updateSql = "update [user] set update_qq=1,user_qq=@user_qq where user_id=@user_id";
                db.excuteSQL(updateSql);
            }
        }

        public taltanor.system.manageDB db = new taltanor.system.manageDB();

        public CUpdateUser() { }

    }
}
