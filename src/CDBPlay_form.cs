/*
 * Reads and writes play_form rows, mainly to find the sql_connString stored for a platform by id,
 * by domain, by code, or by code plus pwd. The lookups share the public db field, clear its
 * parameters first, and return the first column of the first row, or null when nothing matches.
 * update works through a separate manageDB of its own, while add inserts through db.
 */
using System;
using System.Data;
using System.Data.SqlClient;

namespace ClsDatabase
{

	/// <summary>
	/// 查询了play_form库
	/// </summary>
	public class CDBPlay_form
	{
		public string GetSql_connString(int id)
		{
			db.comm.Parameters.Clear();

			db.comm.Parameters.AddWithValue("@id",id);
	
			String sql = "select sql_connString from play_form where id=@id";
			
			DataView dv = db.getDataView(sql);

			// dv[0][0] is the first column of the first row. If several rows match, the first row
			// the database returns wins.
			if(dv.Count > 0)
				return dv[0][0].ToString();
			else
				return null;
		}

		public string Getpassword(int id)
		{
			db.comm.Parameters.Clear();

			db.comm.Parameters.AddWithValue("@id",id);
	
			String sql = "select password from play_form where id=@id";
			
			DataView dv = db.getDataView(sql);

			if(dv.Count > 0)
				return dv[0][0].ToString();
			else
				return null;
		}
        
        //根据域名找出play_form_code
        public string GetByDomain(string domain)
        {
            db.comm.Parameters.Clear();

			db.comm.Parameters.AddWithValue("@domain",domain);
	
			// The domain is resolved through play_domain to a play_form_code. If it maps to
			// several codes or forms, only the first row's connection string is returned.
			String sql = @"select sql_connString from play_form
where play_form_code in (select play_form_code from play_domain
where domain=@domain
)";
			
			DataView dv = db.getDataView(sql);

			if(dv.Count > 0)
				return dv[0][0].ToString();
			else
				return null;
        }

        //根据play_form_code找出sql_connString
        public DataView GetByCode(string play_form_code)
        {
            db.comm.Parameters.Clear();

			db.comm.Parameters.AddWithValue("@play_form_code",play_form_code);
	
			String sql = @"select sql_connString from play_form where play_form_code=@play_form_code";
			
			// Returns the whole view rather than a string, so an unknown code gives an empty view
			// instead of null.
			return db.getDataView(sql);
        }
        
        public string GetSql_connString(string pwd,string play_form_code)
		{
			db.comm.Parameters.Clear();

			db.comm.Parameters.AddWithValue("@pwd",pwd);

            db.comm.Parameters.AddWithValue("@play_form_code", play_form_code);
	
			// Both pwd and code must match, so a wrong pwd gives null exactly as an unknown code
			// does.
			String sql = "select sql_connString from play_form where pwd=@pwd and play_form_code=@play_form_code";
			
			DataView dv = db.getDataView(sql);

			if(dv.Count > 0)
				return dv[0][0].ToString();
			else
				return null;
		}

		public string update(string id,string sql_connString,string new_pass)
		{
			string sql = "UPDATE [play_form]\r\n   SET [sql_connString] = @sql_connString\r\n      ,[password] = @password\r\n" + 
				" WHERE id=@id\r\n";


			// A fresh manageDB needs no Clear and leaves db's parameters untouched. The method
			// returns "ok" whatever the update affects, even zero rows.
			taltanor.system.manageDB mdb = new taltanor.system.manageDB();

			mdb.comm.Parameters.AddWithValue("@sql_connString",sql_connString);
            mdb.comm.Parameters.AddWithValue("@password", new_pass);
            mdb.comm.Parameters.AddWithValue("@id", id);

			mdb.excuteSQL(sql);

			return "ok";
		}
        public void add(string play_form_code, string play_form_name, string sql_connString, string password, string pwd)
        {
            string sql = "\r\n            INSERT INTO [play_form]\r\n           ([play_form_code]\r\n           ,[play_form_name]\r\n           ,[sql_connString]\r\n           ,[password]\r\n           ,[pwd])\r\n     VALUES\r\n           (@play_form_code\r\n           ,@play_form_name\r\n           ,@sql_connString\r\n           ,@password\r\n           ,@pwd)";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@play_form_code", play_form_code);
            db.comm.Parameters.AddWithValue("@play_form_name", play_form_name);

            db.comm.Parameters.AddWithValue("@sql_connString", sql_connString);
            db.comm.Parameters.AddWithValue("@password", password);
            db.comm.Parameters.AddWithValue("@pwd", pwd);

            db.excuteSQL(sql);
        }

		/// <summary>
		/// The command object shared by every method except update. Because it is public, outside
		/// code can also change its parameters between calls.
		/// </summary>
		public taltanor.system.manageDB db = new taltanor.system.manageDB();
	}




}
