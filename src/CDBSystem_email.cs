/*
 * Manages the mail accounts kept in the system_email table: adding, editing, deleting, listing
 * with optional filters, and picking one active account at random. Each method clears the shared
 * command's parameters, binds its own values and runs one statement through the instance's
 * database helper. The write methods return without touching the database when a required argument
 * is null or empty.
 */
using System;
using System.Linq;
using System.Data;
using taltanor;
using System.Data.SqlClient;
using System.Security.Cryptography;

namespace ClsDatabase
{
    public class CDBSystem_email
    {
        public taltanor.system.manageDB db = new taltanor.system.manageDB();
        public CDBSystem_email()
        {
        }

        /// <summary>
        /// insert
        /// </summary> 
        /// <returns></returns>
        public void insert(string emailType, string emailHost, string emailAccount, string emailPwd, string isUse)
        {
            // Any one of these four values missing makes the call a silent no-op. An empty isUse
            // defaults to "1", the value the random pickers select on.
            if (string.IsNullOrEmpty(emailType) || string.IsNullOrEmpty(emailHost) 
                || string.IsNullOrEmpty(emailAccount) || string.IsNullOrEmpty(emailPwd))
            {
                return;
            }

            string sql = "insert into system_email(email_id, email_type, email_host, email_account, email_pwd, is_use) values(@emailId, @emailType, @emailHost, @emailAccount, @emailPwd, @isUse)";

            if (string.IsNullOrEmpty(isUse))
            {
                isUse = "1";
            }

            db.comm.Parameters.Clear(); 
            // A fresh GUID string becomes the row id, so every insert creates a new row, even for
            // an account already stored.
            string emailId = Guid.NewGuid().ToString();  
            db.comm.Parameters.AddWithValue("@emailId", emailId);
            db.comm.Parameters.AddWithValue("@emailType", emailType); 
            db.comm.Parameters.AddWithValue("@emailHost", emailHost);
            db.comm.Parameters.AddWithValue("@emailAccount", emailAccount);
            db.comm.Parameters.AddWithValue("@emailPwd", emailPwd);
            db.comm.Parameters.AddWithValue("@isUse", isUse);
            db.excuteSQL(sql);
        }
        
        //update
        public void update(string emailId, string emailType, string emailHost, string emailAccount, string emailPwd, string isUse)
        {
            // Unlike insert, isUse is written exactly as passed, with no default.
            if (string.IsNullOrEmpty(emailId)
                || string.IsNullOrEmpty(emailType) || string.IsNullOrEmpty(emailHost)
                || string.IsNullOrEmpty(emailAccount) || string.IsNullOrEmpty(emailPwd))
            {
                return;
            }

            string sql = "update system_email set email_type=@emailType, email_host=@emailHost, email_account=@emailAccount, email_pwd=@emailPwd, is_use=@isUse where email_id=@emailId "; 
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@emailId", emailId);
            db.comm.Parameters.AddWithValue("@emailType", emailType);
            db.comm.Parameters.AddWithValue("@emailHost", emailHost);
            db.comm.Parameters.AddWithValue("@emailAccount", emailAccount);
            db.comm.Parameters.AddWithValue("@emailPwd", emailPwd);
            db.comm.Parameters.AddWithValue("@isUse", isUse);
            db.excuteSQL(sql);
        }

        //delete
        public void delete(string emailId)
        {
            if (string.IsNullOrEmpty(emailId))
            {
                return;
            }

            string sql = "delete from system_email where email_id=@emailId"; 
            db.comm.Parameters.Clear(); 
            db.comm.Parameters.AddWithValue("@emailId", emailId); 
            db.excuteSQL(sql);
        }

        public DataRow loadSystemEmail(string email_id)
        {
            if (string.IsNullOrEmpty(email_id))
            { 
                return null; 
            }

            string sql = "select * from system_email where email_id=@email_id";

            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@email_id", email_id);
            DataTable dt = db.getDataTable(sql);
            // Returns the first matching row, or null when nothing matches.
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            } 
            else
            {
                return null;
            }
        }

        public DataRow loadRandomSystemEmail()
        { 
            // ORDER BY NEWID() sorts the active rows randomly, so each call picks one at random;
            // the result is null when no row has is_use=1.
            string sql = "select top 1 * from system_email where is_use=1 order by NEWID() ";

            db.comm.Parameters.Clear(); 
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            else
            {
                return null;
            }
        }


        public DataTable loadSystemEmails(string emailType, string isUse)
        {
             
            // The always-true 1=1 lets each optional filter be appended as " and ..." no matter
            // which filters come before it. With both arguments empty, every row is returned.
            string sql = "select * from system_email where 1=1 ";


            db.comm.Parameters.Clear();
            if (!string.IsNullOrEmpty(emailType))
            { 
                sql = sql + " and email_type=@email_type";
                db.comm.Parameters.AddWithValue("@email_type", emailType);
            }
            if (!string.IsNullOrEmpty(isUse))
            {
                sql = sql + " and is_use=@is_use";
                db.comm.Parameters.AddWithValue("@is_use", isUse);
            }

            return db.getDataTable(sql);
        }

        //获取一个随机的邮箱地址
        public DataTable GetRandom()
        {
            // Makes the same random choice as loadRandomSystemEmail, but returns a table holding
            // only the host, account and password columns, empty when no row is active.
            string sql = "SELECT TOP 1 [email_host],[email_account],[email_pwd] FROM [system_email] WHERE [is_use]=1 ORDER BY NEWID()";
           return db.getDataTable(sql);
        }
    }
}
