/*
 * Reads and writes member accounts in the SQL Server [user] table, plus the [report], user_level,
 * [message] and withdrawal tables tied to them. The methods share one manageDB instance, db. Each
 * call resets db.comm.Parameters, binds its own values, builds the SQL text and hands it to one of
 * db's helpers (getDataView, getDataTable, getDataReader, GetScalar, getRecordQuantity, excuteSQL,
 * ExecuteNonQuery). Because every call rewrites that single command's parameter list, calls on one
 * instance have to run one after another. Column names supplied by callers go through QuoteColumn
 * or QuoteColumns, and values go in as parameters. The member hierarchy is the user_up column,
 * which links each account to its superior's user_id, and several methods walk that chain upward
 * or count direct subordinates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using taltanor.system;
using System.Data;
using log4net;
using System.Data.SqlClient;
using Utity;
using ClsDatabase.Model.DataBase;

namespace ClsDatabase
{
    /// <summary>
    /// Holds one manageDB for its whole life, so an instance carries that connection and command
    /// state from call to call. Reader-based methods call db.closeDB themselves once they finish;
    /// the other helpers are left to manage the connection.
    /// </summary>
    public class CDBUser
    {
        /// <summary>
        /// Public, so callers can reach the command or connection settings directly. Every method
        /// here except GetMaxId starts by clearing db.comm.Parameters, so leftover parameters from
        /// the previous call are never sent.
        /// </summary>
        public manageDB db = new manageDB();
        /// <summary>
        /// Select list spliced into the by-id, by-user_id, by-number and by-token lookups; it
        /// currently selects every column.
        /// </summary>
        private string sql_select = "*";

        /// <summary>
        /// Turns one caller-given column name into a bracket-quoted SQL Server identifier. It
        /// trims, removes one outer pair of brackets and un-doubles "]]", then re-escapes and
        /// re-wraps. Example: " user_money " becomes "[user_money]", and "[a]]b]" becomes "a]b" and
        /// then "[a]]b]" again.
        /// </summary>
        private static string QuoteColumn(string name)
        {
            string n = name.Trim();
            // A name only counts as pre-quoted when both ends are brackets. "[x" stays as is here
            // and later becomes "[[x]".
            if (n.Length > 1 && n.StartsWith("[") && n.EndsWith("]"))
            {
                n = n.Substring(1, n.Length - 2).Replace("]]", "]");
            }
            // A bare asterisk has to stay unquoted, because "[*]" would name a column literally
            // called *.
            if (n == "*")
            {
                return n;
            }
            // Doubling "]" keeps a bracket inside the name from closing the identifier early.
            return "[" + n.Replace("]", "]]") + "]";
        }

        /// <summary>
        /// Quotes each comma-separated piece on its own and rejoins them with commas. "id, user_id"
        /// becomes "[id],[user_id]", and the spaces disappear because QuoteColumn trims each piece.
        /// </summary>
        private static string QuoteColumns(string names)
        {
            return string.Join(",", names.Split(',').Select(c => QuoteColumn(c)).ToArray());
        }
        /// <summary>
        /// Lookup by the integer primary key, returned as a DataView. An empty view means no row
        /// has that id.
        /// </summary>
        public System.Data.DataView GetDataViewById(int id)
        {
            // Parameters must be cleared before adding, or a name bound by an earlier call would
            // still be on the shared command and the new Add would clash with it.
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@id", SqlDbType.Int).Value = id;
            string strSQL = "SELECT " + sql_select + " FROM [user] WHERE id=@id";
            return db.getDataView(strSQL);
        }
        /// <summary>
        /// Returns the row only when that id really sits directly under user_up. TOP 1 caps the
        /// result at a single row.
        /// </summary>
        public DataTable GetUserByIdAndUserUp(int id, string user_up)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@id", SqlDbType.Int).Value = id;
            db.comm.Parameters.Add("@user_up", SqlDbType.NVarChar).Value = user_up;
            string strSQL = "SELECT TOP 1 " + sql_select + " FROM [user] WHERE id=@id AND user_up=@user_up";
            return db.getDataTable(strSQL);
        }
        /// <summary>
        /// Same lookup as GetDataViewById but keyed on the text account name user_id instead of the
        /// numeric id.
        /// </summary>
        public System.Data.DataView GetDataViewByUser_Id(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            string strSQL = "SELECT " + sql_select + " FROM [user] WHERE [user_id]=@user_id";
            return db.getDataView(strSQL);
        }
        /// <summary>
        /// Lists every column of each account whose direct superior is user_up, meaning one level
        /// down only.
        /// </summary>
        public System.Data.DataView GetAllByUser_up(string user_up)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_up", SqlDbType.NVarChar).Value = user_up;
            string strSQL = "SELECT * FROM [user] WHERE user_up=@user_up";
            return db.getDataView(strSQL);
        }
        /// <summary>
        /// Returns the chain from the given account up to the top of the hierarchy, ordered from
        /// the highest superior down to the account itself.
        /// </summary>
        public DataTable GetAllUserUpByUserId(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            // Recursive CTE: the anchor row is the account itself at level 0, and each step joins
            // to the row whose user_id equals the current user_up, adding 1 to the level. With c
            // under b and b under a, the rows are (c,0), (b,1), (a,2), and DESC ordering returns
            // a, b, c. The recursion stops when a user_up matches no user_id. SQL Server's default
            // recursion limit of 100 applies to very deep chains.
            string strSQL = @"WITH UserTree AS (
                SELECT [user_id], [user_up], 0 AS [user_level] FROM [user] WHERE [user_id]=@user_id
                UNION ALL 
                SELECT [user].[user_id],[user].[user_up],UserTree.[user_level]+1 AS [user_level] FROM UserTree
                JOIN [user] ON UserTree.[user_up]= [user].[user_id]
            )
            SELECT * FROM UserTree ORDER BY [user_level] DESC;";
            return db.getDataTable(strSQL);
        }
        /// <summary>
        /// 检查传入的上级账号是否为当前账号的上级
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="user_up"></param>
        /// <returns></returns>
        public bool IsUserUpChildren(string userId, string user_up)
        {
            // Walks the same upward chain as GetAllUserUpByUserId and counts rows whose user_id
            // equals user_up. The level-0 anchor is the account itself, so passing the same value
            // for both arguments returns true whenever that account exists. An unknown userId
            // gives an empty chain and false.
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@user_up", SqlDbType.NVarChar).Value = user_up;
            string strSQL = @"WITH UserTree AS (
                SELECT [user_id], [user_up], 0 AS [user_level] FROM [user] WHERE [user_id]=@user_id
                UNION ALL 
                SELECT [user].[user_id],[user].[user_up],UserTree.[user_level]+1 AS [user_level] FROM UserTree
                JOIN [user] ON UserTree.[user_up]= [user].[user_id]
            )
            SELECT COUNT(*) FROM UserTree WHERE [user_id]=@user_up;";
            return db.getRecordQuantity(strSQL) > 0;
        }

        /// <summary>
        /// 获取对应会员账号向上的list账号
        /// </summary>
        /// <param name="userList"></param>
        /// <param name="upUser">上一级账号</param>
        /// <param name="underUser">下一级账号</param>
        /// <returns></returns>
        public List<string> GetUpUserByUserID(List<string> userList,string upUser, string underUser)
        {
            // Builds the list by recursion instead of a CTE, one query per level. The list passed
            // in is modified in place and then returned.
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = underUser;
            string strSQL = "SELECT [user_id],user_up FROM [user] WHERE [user_id]=@user_id";
            DataTable dtUser = db.getDataTable(strSQL);
            string user_up = string.Empty;
            // A missing underUser row adds nothing and ends the walk.
            if (dtUser.Rows.Count>0)
            {
                user_up = Convert.ToString(dtUser.Rows[0]["user_up"]);
                // An account with an empty or blank user_up is the top of the chain. It is not
                // added to the list, and the walk stops there.
                if (!string.IsNullOrWhiteSpace(user_up))
                {
                    // Example with c under b, b under a, upUser a and underUser c: c is added and
                    // the walk recurses on b; b's superior equals a, so b is added and the walk
                    // stops, giving [c, b]. upUser itself is never added. A null upUser throws
                    // here, because Equals is called on it.
                    if (!upUser.Equals(user_up))
                    {
                        userList.Add(underUser);
                        GetUpUserByUserID(userList, upUser, user_up);
                    }
                    else
                    {
                        userList.Add(underUser);
                    }
                }
            }
            return userList;
        }

        /// <summary>
        /// Returns only the user_id column of each direct subordinate. Getuser_idByuser_up runs the
        /// same query.
        /// </summary>
        public System.Data.DataView GetDataViewByUser_up(string user_up)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_up", SqlDbType.NVarChar).Value = user_up;
            string strSQL = "select user_id from [user] where user_up=@user_up";
            return db.getDataView(strSQL);
        }
        /// <summary>
        /// Counts direct subordinates of user_up, optionally narrowed by userId. A null or empty
        /// userId skips the filter.
        /// </summary>
        public int GetUserCount(string user_up, string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_up", user_up);
            string strSQL = "SELECT COUNT(*) as cnt from [user] where user_up=@user_up";
            // userId is bound as a LIKE pattern exactly as given. The caller adds % for partial
            // matches; without wildcards it matches the whole id, though any % or _ inside it
            // still act as wildcards.
            if (!String.IsNullOrEmpty(userId))
            {
                db.comm.Parameters.AddWithValue("@user_id", userId);
                strSQL = "SELECT COUNT(*) as cnt from [user] where user_up=@user_up and [user_id] like @user_id";
            }
            return db.getRecordQuantity(strSQL);
        }
        /// <summary>
        /// Direct subordinates with their betting and online fields, newest date_time first.
        /// </summary>
        public DataTable GetSelfUserByUserup(string user_up)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_up", SqlDbType.NVarChar).Value = user_up;
            string strSQL = "select id,[user_id],bet_money,onlineLastTime,date_time,server_zone from [user] where user_up=@user_up order by date_time desc";
            return db.getDataTable(strSQL);
        }
        /// <summary>
        /// Same count as getUserCount and GetUserCount without a filter: rows whose user_up equals
        /// the argument.
        /// </summary>
        public int GetUserCountByUserup(string user_up)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_up", SqlDbType.NVarChar).Value = user_up;
            string strSQL = "select count(*) from [user] where user_up=@user_up";
            return db.getRecordQuantity(strSQL);
        }
        /// <summary>
        /// Returns at most the one account named userId, and only when it sits directly under
        /// user_up. An empty table means it does not exist or belongs to someone else.
        /// </summary>
        public DataTable GetUserByUserID(string userId, string user_up)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@user_up", SqlDbType.NVarChar).Value = user_up;
            string strSQL = "select id,[user_id],bet_money,user_type,onlineLastTime,date_time,server_zone from [user] where [user_id]=@user_id and user_up=@user_up order by date_time desc";
            return db.getDataTable(strSQL);
        }
        /// <summary>
        /// One page of the direct subordinates of user_up, joined to user_level for level_value and
        /// newest first. page is 1-based.
        /// </summary>
        public DataTable GetDataViewByUser_up(int page, int page_size, string user_up, string userId)
        {
            // Rows to skip before this page. For example, page 3 with page_size 20 gives skip 40,
            // so the first 40 ids are excluded and the next 20 are taken.
            int skip = (page - 1) * page_size;
            db.comm.Parameters.Clear();
            // Paging works through TOP and NOT IN. The inner query picks the ids of the first skip
            // rows in the same order and filter, and the outer query takes the next page_size
            // rows. page_size and skip are ints, so only digits and a sign can reach the SQL text.
            // On page 1, TOP 0 returns nothing, so the NOT IN excludes no rows.
            string strSQL = @"select top " + page_size + @" [user_id],[user_number],[user_type],[user_money],[user_level],fan_shui,[online],[onlineLastTime],[lock],[date_time],level_value
       from [user] as a left join user_level as b on a.user_level=b.level_id where a.id not in (select top " + skip + " id from [user] where user_up=@user_up order by date_time desc ) and user_up=@user_up order by date_time desc ";
            // When a userId pattern is given, it has to filter both the inner skip list and the
            // outer query. Otherwise the skipped ids would come from a different row set than the
            // page itself.
            if (!String.IsNullOrEmpty(userId))
            {
                strSQL = @"select top " + page_size + @" [user_id],[user_number],[user_type],[user_money],[user_level],fan_shui,[online],[onlineLastTime],[lock],[date_time],level_value
       from [user] as a left join user_level as b on a.user_level=b.level_id where a.id not in (select top " + skip + " id from [user] where user_up=@user_up and [user_id] like @user_id order by date_time desc ) and user_up=@user_up and user_id like @user_id order by date_time desc";
            }
            // Parameters are bound after the SQL text is chosen, and @user_id is added only when
            // the text references it.
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_up", user_up);
            if (!String.IsNullOrEmpty(userId)) db.comm.Parameters.AddWithValue("@user_id", userId);
            return db.getDataTable(strSQL);
        }
        /// <summary>
        /// Returns the single highest id in [user], despite the name. An empty table gives an empty
        /// view.
        /// </summary>
        public System.Data.DataView GetLastIdByuser_number()
        {
            db.comm.Parameters.Clear();
            string strSQL = "select top 1 id from [user] order by id desc";
            return db.getDataView(strSQL);
        }
        /// <summary>
        /// Looks up the account by user_number. TOP 1 keeps the result to one row even if the
        /// number is shared.
        /// </summary>
        public System.Data.DataView GetDataViewByuser_number(string user_number)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_number", SqlDbType.NVarChar).Value = user_number;
            string strSQL = "select top 1 " + sql_select + " from [user] where user_number=@user_number";
            return db.getDataView(strSQL);
        }

        /// <summary>
        /// Resolves a session token to its account. The token is written by UpdateUserToken and set
        /// to NULL by logout, so a token that has been logged out finds nothing.
        /// </summary>
        public System.Data.DataView GetDataViewBytoken(string token)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@token", SqlDbType.NVarChar).Value = token;
            string strSQL = "select top 1 " + sql_select + " from [user] where token=@token";
            return db.getDataView(strSQL);
        }

        /// <summary>
        /// Adds money to both user_credit and user_credit_init, so user_credit_init keeps a running
        /// total of credit given. cutCredit lowers only user_credit.
        /// </summary>
        public void addCredit(string user_id, double money)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = user_id;
            db.comm.Parameters.Add("@money", SqlDbType.Money).Value = money;
            // An unknown user_id updates no rows and raises no error.
            string strSQL = "update [user] set user_credit=user_credit+@money,user_credit_init=user_credit_init+@money where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Inserts one row into [message]. The int type is bound through a VarChar parameter and
        /// converted to text when the command runs.
        /// </summary>
        public void addMessage(string userId, int type, string title, string message)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@message_type", SqlDbType.VarChar).Value = type;
            db.comm.Parameters.Add("@message_title", SqlDbType.VarChar).Value = title;
            db.comm.Parameters.Add("@message_content", SqlDbType.VarChar).Value = message;
            db.excuteSQL("insert into [message]([user_id],message_type,message_title,message_content)values(@user_id,@message_type,@message_title,@message_content)");

        }
        /// <summary>
        /// Adjusts user_money in one UPDATE statement, so the read-and-add happens inside the
        /// database rather than in this process. A negative money lowers the balance.
        /// </summary>
        public void addMoney(string userId, double money)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@addMoney", SqlDbType.Money).Value = money;
            string strSQL = "update [user] set user_money=user_money+@addMoney where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Returns one row per [report] date for the user between the two bounds, both included,
        /// with the personal columns and their _tuandui counterparts side by side. The bounds are
        /// bound as VarChar text, so SQL Server converts them when it compares them with date_time.
        /// </summary>
        public System.Data.DataView betAcount(string userId, string beginTime, string endTime, bool flag_tuandui)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@beginTime", SqlDbType.VarChar).Value = beginTime;
            db.comm.Parameters.Add("@endTime", SqlDbType.VarChar).Value = endTime;
            string strSQL = "select acount,acount_tuandui,return_point_other,return_point_other_tuandui from [report] where [user_id]=@user_id and date_time between @beginTime and @endTime ";
            return db.getDataView(strSQL);
        }

        /// <summary>
        /// Same date-range report read as betAcount, returning the bet and bet_tuandui columns.
        /// </summary>
        public System.Data.DataView betTotal(string userId, string beginTime, string endTime, bool flag_tuandui)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@beginTime", SqlDbType.VarChar).Value = beginTime;
            db.comm.Parameters.Add("@endTime", SqlDbType.VarChar).Value = endTime;
            string strSQL = "select bet,bet_tuandui from [report] where [user_id]=@user_id and date_time between @beginTime and @endTime ";
            return db.getDataView(strSQL);
        }
        /// <summary>
        /// Same date-range report read as betAcount, returning the chongzhi and chongzhi_tuandui
        /// columns.
        /// </summary>
        public System.Data.DataView chongzhiAcount(string userId, string beginTime, string endTime, bool flag_tuandui)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@beginTime", SqlDbType.VarChar).Value = beginTime;
            db.comm.Parameters.Add("@endTime", SqlDbType.VarChar).Value = endTime;
            string strSQL = "select chongzhi,chongzhi_tuandui from [report] where [user_id]=@user_id and date_time between @beginTime and @endTime ";
            return db.getDataView(strSQL);
        }
        /// <summary>
        /// Lowers user_credit only and leaves user_credit_init unchanged, so user_credit_init still
        /// shows the total credit given through addCredit.
        /// </summary>
        public void cutCredit(string userId, double money)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@money", SqlDbType.Money).Value = money;
            string strSQL = "update [user] set user_credit=user_credit-@money where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// 冻结金额提现表里金额
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public System.Data.DataView dongjie_tixian(string userId)
        {
            // Uses its own manageDB pointed at the money connection string. The shared db and its
            // parameter list stay untouched, and each call opens a fresh instance.
            manageDB db_pay = new manageDB();
            db_pay.connString = CConnString.connString_money;
            db_pay.comm.Parameters.Clear();
            db_pay.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            // Returns one row per matching withdrawal order, where status is N'否' and order_type
            // is '1'. The caller adds up order_money if it needs a total.
            string strSQL = "select order_money from money_withdraw where [user_id]=@user_id and [status]=N'否' and order_type='1'";
            return db_pay.getDataView(strSQL);
        }

        /// <summary>
        /// 获取会员流水财务表里的交易记录
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="order_id"></param>
        /// <returns></returns>
        public System.Data.DataView reportMoneyOrder(string userId, string order_id)
        {
            // Like dongjie_tixian, this runs on a separate manageDB bound to the money connection.
            manageDB db_pay = new manageDB();
            db_pay.connString = CConnString.connString_money;
            db_pay.comm.Parameters.Clear();
            db_pay.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            db_pay.comm.Parameters.Add("@money_order_id", SqlDbType.VarChar).Value = order_id;
            // The table name comes from CTableName.money_order() and is spliced in, while the
            // order and user values are parameters. Rows come newest id first.
            return db_pay.getDataView("select order_type,order_money,date_time from " + CTableName.money_order() + " where order_id=@money_order_id and [user_id]=@user_id order by id desc");
        }

        /// <summary>
        /// 获取指定级别的分红百分比
        /// </summary>
        /// <param name="user_level"></param>
        /// <returns></returns>
        public double fenhongPercen(int user_level)
        {
            // Returns 0 when the level has no user_level row. Otherwise it parses the fenhong
            // value through its string form.
            double fenhong = 0;
            string strSQL = "select fenhong from user_level where level_id=@user_level";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_level", SqlDbType.Int).Value = user_level;
            SqlDataReader sqlDataReader = db.getDataReader(strSQL);
            // Read is called once, so only the first matching row is used.
            if (sqlDataReader.Read())
            {
                fenhong = Convert.ToDouble(sqlDataReader["fenhong"].ToString());
            }
            // The reader holds the connection open, so it is closed before closeDB releases db's
            // connection.
            sqlDataReader.Close();
            db.closeDB();
            return fenhong;
        }/// <summary>
        ///  会员下线统计
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public int getUserCount(string userId)
        {
            // Counts accounts whose user_up is this user, which means direct subordinates only and
            // not the whole subtree.
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            string strSQL = "SELECT COUNT(*) FROM [user] WHERE [user_up]=@user_id";
            return db.getRecordQuantity(strSQL);
        }


        /// <summary>
        /// Reads one column of one account and returns it as a string, or "" when no account
        /// matches. The column name is quoted in the SQL, but the reader is indexed by the item as
        /// passed, so item should be the plain column name.
        /// </summary>
        public string getUserInfo(string userId, string item)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            // QuoteColumn makes item a single bracketed identifier, so it can only name a column.
            // "*" passes through unquoted.
            string strSQL = "SELECT " + QuoteColumn(item) + " FROM [user] WHERE [user_id]=@user_id";
            SqlDataReader sqlDataReader = db.getDataReader(strSQL);
            string strValue = "";
            if (sqlDataReader.Read())
            {
                // A database NULL becomes "" through DBNull.ToString.
                strValue = sqlDataReader[item].ToString();
            }
            // The reader holds the connection open, so it is closed before closeDB.
            sqlDataReader.Close();
            db.closeDB();
            return strValue;
        }

        /// <summary>
        /// 获取多个字段值，{field1,field2,field3}
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="field"></param>
        /// <returns>C#的IDictionary</returns>
        public Dictionary<string, object> GetUserInfos(string userId, string field)
        {
            // Fetches several columns of one account in a single query. field is a comma-separated
            // list such as "user_money,user_level".
            string strSQL = "SELECT TOP 1 " + QuoteColumns(field) + " FROM [user] WHERE [user_id]=@user_id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            DataTable dt = db.getDataTable(strSQL);
            // Returns null, not an empty dictionary, when the account does not exist, so callers
            // must check for null.
            if (dt.Rows.Count == 0)
            {
                return null;
            }
            // The dictionary keys are the raw pieces of field split on commas, untrimmed and
            // unquoted, and each piece is also used to look up its column in the result row.
            string[] colArr = field.Split(',');
            Dictionary<string, object> dic = new Dictionary<string, object>();
            foreach (string col in colArr)
            {
                // Dictionary.Add cannot take the same key twice, so each name should appear once
                // in field.
                dic.Add(col, dt.Rows[0][col]);
            }
            return dic;
        }
        /// <summary>
        /// 根据会员编号获取单个字段值
        /// </summary>
        /// <param name="user_number"></param>
        /// <param name="item"></param>
        /// <returns>字段值，不存在时为空字符串</returns>
        public string getUserInfoByUser_number(string user_number, string item)
        {
            // Reads one column by user_number. The column name is quoted the same way as in
            // getUserInfo.
            string strSQL = "SELECT TOP 1 " + QuoteColumn(item) + " from [user] where user_number=@user_number";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_number", SqlDbType.NVarChar).Value = user_number;
            // A null from GetScalar, meaning no row, is turned into "" below, which the summary
            // above promises.
            object v = db.GetScalar(strSQL);
            if (v == null)
                return "";
            return v.ToString();
        }

        /// <summary>
        /// All columns of the account named userId, as a DataTable. It is empty when the account
        /// does not exist.
        /// </summary>
        public DataTable getUserTable(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            string strSQL = "select * from [user] where [user_id]=@user_id";
            return db.getDataTable(strSQL);
        }

        /// <summary>
        /// 根据主键ID查找数据
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public DataTable getUserTable(int id)
        {
            // Primary-key overload: the int id is bound through an NVarChar parameter, and SQL
            // Server converts it when comparing with [id].
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@id", SqlDbType.NVarChar).Value = id;
            string strSQL = "select * from [user] where [id]=@id";
            return db.getDataTable(strSQL);
        }
        /// <summary>
        /// Same date-range report read as betAcount, returning the four return_point columns
        /// personal and team.
        /// </summary>
        public System.Data.DataView huishuiAcount(string userId, string beginTime, string endTime, bool flag_tuandui)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@beginTime", SqlDbType.VarChar).Value = beginTime;
            db.comm.Parameters.Add("@endTime", SqlDbType.VarChar).Value = endTime;
            string strSQL = "select return_point,return_point_tuandui,return_point_other,return_point_other_tuandui from [report] where [user_id]=@user_id and date_time between @beginTime and @endTime ";
            return db.getDataView(strSQL);
        }

        /// <summary>
        /// Direct subordinates' user_id values, the same result as GetDataViewByUser_up(string).
        /// </summary>
        public System.Data.DataView Getuser_idByuser_up(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            string strSQL = "select [user_id] from [user] where user_up=@user_id";
            return db.getDataView(strSQL);
        }
        /// <summary>
        /// Toggles the lock flag based on the value the caller passes as current. "是" stores '否',
        /// and any other value, including null, stores '是'.
        /// </summary>
        public void lockModify(string userId, string user_lock)
        {
            string strSQL = "";
            if (user_lock == "是")
            {
                strSQL = "update [user] set [lock]='否' where [user_id]=@user_id";
            }
            else
            {
                strSQL = "update [user] set [lock]='是' where [user_id]=@user_id";
            }
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// 退出登录时清空token
        /// </summary>
        /// <param name="userId"></param>
        public void logout(string userId)
        {
            // Clears the session token and marks the account offline in one statement, so
            // GetDataViewBytoken and GetUserByToken stop finding it.
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            string strSQL = "update [user] set token=null,online=N'否' where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Direct subordinates with their user_money, for summing a team balance.
        /// </summary>
        public System.Data.DataView moneyTuanduiLeft(string userId)
        {
            string strSQL = "select [user_id],user_money from [user] where user_up=@user_id";
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            return db.getDataView(strSQL);
        }

        /// <summary>
        /// 判断report表里面指定日期数据是否存在
        /// </summary>
        /// <param name="userId">会员账户</param>
        /// <param name="item">item</param>
        /// <param name="money">金额</param>
        /// <param name="date_time">指定日期</param>
        public bool CheckReportExist(string userId, string item, double money, string date_time)
        {
            // Only user_id and date_time decide the result. It is true when a [report] row already
            // exists for that exact date_time, so the caller can choose between AddReport and the
            // Update methods.
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@date_time", SqlDbType.DateTime);
            // date_time arrives as a string and is bound to a DateTime parameter, so it must be a
            // date SqlClient can convert when the command runs.
            db.comm.Parameters["@date_time"].Value = date_time;
            string strSQL = "select id from [report] where [user_id]=@user_id and date_time=@date_time";
            DataTable dt = db.getDataTable(strSQL);
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// Creates the empty [report] row for a user and date that the Update methods below add
        /// into. Only user_id and date_time are written.
        /// </summary>
        public void AddReport(string userId, string item, double money, string date_time)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@date_time", SqlDbType.DateTime);
            db.comm.Parameters["@date_time"].Value = date_time;
            db.excuteSQL("insert into [report]([user_id],date_time) values(@user_id,@date_time)");
        }
        /// <summary>
        /// Adds money to both the named column and its _tuandui counterpart on an existing row.
        /// Without a matching report row the UPDATE changes nothing, so AddReport must run first
        /// for new dates.
        /// </summary>
        public void UpdateReportPersonItem(string userId, string item, double money, string date_time)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@date_time", SqlDbType.DateTime);
            db.comm.Parameters["@date_time"].Value = date_time;
            db.comm.Parameters.Add("@money", SqlDbType.Float).Value = money;
            // The team column is built from the bare item name. With item "bet" this gives
            // [bet_tuandui], and the statement below becomes [bet]=[bet]+@money,
            // [bet_tuandui]=[bet_tuandui]+@money.
            string tuanduiColumn = QuoteColumn(item.Trim() + "_tuandui");
            string column = QuoteColumn(item);
            string strSQL = "update [report] set " + column + "=" + column + "+@money," + tuanduiColumn + "=" + tuanduiColumn + "+@money where [user_id]=@user_id and date_time=@date_time";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Adds money only to the named column. A column such as bet_tuandui is passed in directly,
        /// and the personal column is left alone.
        /// </summary>
        public void UpdateReportTuanduiItem(string userId, string item, double money, string date_time)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@date_time", SqlDbType.DateTime);
            db.comm.Parameters["@date_time"].Value = date_time;
            db.comm.Parameters.Add("@money", SqlDbType.Float).Value = money;
            string column = QuoteColumn(item);
            string strSQL = "update [report] set " + column + "=" + column + "+@money where [user_id]=@user_id and date_time=@date_time";
            db.excuteSQL(strSQL);

        }
        /// <summary>
        /// Overwrites bet_count for that user and date rather than adding to it. A missing report
        /// row means nothing is written.
        /// </summary>
        public void updataReportBetCount(string userId, string date_time, int bet_count)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@bet_count", SqlDbType.Int).Value = bet_count;
            db.comm.Parameters.Add("@date_time", SqlDbType.DateTime);
            db.comm.Parameters["@date_time"].Value = date_time;
            string strSQL = "update [report] set bet_count=@bet_count where [user_id]=@user_id and date_time=@date_time";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Overwrites user_number. This is the column GetDataViewByuser_number and
        /// GetUserByInviteCode search by.
        /// </summary>
        public void update_user_number(string userId, string user_number)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@user_number", SqlDbType.NVarChar).Value = user_number;
            db.excuteSQL("update [user] set user_number=@user_number where [user_id]=@user_id");
        }
        /// <summary>
        /// Stores the flag value exactly as given, with no check on what it contains.
        /// </summary>
        public void update_user_bet_alert(string userId, string is_bet_alert)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@is_bet_alert", SqlDbType.NVarChar).Value = is_bet_alert;
            db.excuteSQL("update [user] set is_bet_alert=@is_bet_alert where [user_id]=@user_id");
        }
        /// <summary>
        /// Stores the flag value exactly as given, with no check on what it contains.
        /// </summary>
        public void update_user_show_betconfirm(string userId, string is_show_betconfirm)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@is_show_betconfirm", SqlDbType.NVarChar).Value = is_show_betconfirm;
            db.excuteSQL("update [user] set is_show_betconfirm=@is_show_betconfirm where [user_id]=@user_id");
        }
        /// <summary>
        /// Same date-range report read as betAcount, returning tixian and tixian_tuandui.
        /// </summary>
        public System.Data.DataView tixianAcount(string userId, string beginTime, string endTime, bool flag_tuandui)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@beginTime", SqlDbType.VarChar).Value = beginTime;
            db.comm.Parameters.Add("@endTime", SqlDbType.VarChar).Value = endTime;
            string strSQL = "select tixian,tixian_tuandui from [report] where [user_id]=@user_id and date_time between @beginTime and @endTime ";
            return db.getDataView(strSQL);
        }
        /// <summary>
        /// user_level is an int and is written straight into the SQL text, so only a number can
        /// appear there.
        /// </summary>
        public void update_user_level(string userId, int user_level)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            string strSQL = "update [user] set user_level=" + user_level + " where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Overwrites fan_shui with the given value, bound as a Float.
        /// </summary>
        public void update_user_returnPoint(string userId, double returnPoint)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = userId;
            db.comm.Parameters.Add("@fan_shui", SqlDbType.Float).Value = returnPoint;
            string strSQL = "update [user] set fan_shui=@fan_shui where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Marks the account online and stamps onlineLastTime with the database server's clock
        /// (GETDATE) instead of this machine's.
        /// </summary>
        public void onlineLast(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.excuteSQL("update [user] set online='是', onlineLastTime=GETDATE() where [user_id]=@user_id");
        }

        /// <summary>
        ///  累计充值次数
        /// </summary>
        /// <param name="userId"></param>
        public void onChongzhi_Times(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            // ISNULL treats a missing count as 0, so the first call on a NULL chongzhi_times
            // stores 1.
            db.excuteSQL("UPDATE [user] SET chongzhi_times=ISNULL(chongzhi_times, 0)+1 where [user_id]=@user_id");
        }

        /// <summary>
        /// The counterpart of onlineLast: it marks the account offline and still stamps
        /// onlineLastTime. Unlike logout, it keeps the token.
        /// </summary>
        public void Disconnect(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.excuteSQL("UPDATE [user] SET online=N'否',onlineLastTime=GETDATE() where [user_id]=@user_id");
        }
        /// <summary>
        /// Overwrites chedan with the given string.
        /// </summary>
        public void UpdateChedan(string userId, string chedan)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@chedan", chedan);
            db.comm.Parameters.AddWithValue("@user_id", userId);
            string strSQL = "update [user] set chedan=@chedan where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// Overwrites the user's tixian column with the given string. This is the [user] column,
        /// not the [report] one.
        /// </summary>
        public void UpdateTixian(string userId, string tixian)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@tixian", tixian);
            string strSQL = "update [user] set tixian=@tixian where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Overwrites user_name even when the value is empty. UpdateUserInfo skips empty values
        /// instead.
        /// </summary>
        public void UpdateUser_name(string userId, string user_name)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_name", user_name);
            db.comm.Parameters.AddWithValue("@user_id", userId);
            string strSQL = "update [user] set user_name=@user_name where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Writes both columns at once, so an empty user_qq clears the stored one.
        /// </summary>
        public void UpdateUser_email(string userId, string user_email, string user_qq)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_email", user_email);
            db.comm.Parameters.AddWithValue("@user_qq", user_qq);
            db.comm.Parameters.AddWithValue("@user_id", userId);
            string strSQL = "update [user] set user_email=@user_email,user_qq=@user_qq where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// Passes "" for user_tel, which makes the full overload leave the phone column unchanged.
        /// </summary>
        public void UpdateUserInfo(string userId, string user_name, string user_email, string user_qq)
        {
            UpdateUserInfo(userId, user_name, user_email, user_qq, "");
        }

        /// <summary>
        /// Partial update that always sets update_time and changes only the fields given as
        /// non-empty.
        /// </summary>
        public void UpdateUserInfo(string userId, string user_name, string user_email, string user_qq, string user_tel)
        {
            string strSQL = "update [user] set update_time=@update_time ";
            db.comm.Parameters.Clear();
            // update_time is this machine's local time, formatted as text, not the database
            // server's clock.
            string now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            db.comm.Parameters.AddWithValue("@update_time", now);
            // Each non-empty field appends ", col=@col" together with its parameter. With only
            // user_email given, the statement is "set update_time=@update_time
            // ,user_email=@user_email where [user_id]=@user_id".
            if (!string.IsNullOrEmpty(user_name))
            {
                strSQL += " ,user_name=@user_name ";
                db.comm.Parameters.AddWithValue("@user_name", user_name);
            }
            if (!string.IsNullOrEmpty(user_email))
            {
                strSQL += " ,user_email=@user_email ";
                db.comm.Parameters.AddWithValue("@user_email", user_email);
            }
            if (!string.IsNullOrEmpty(user_qq))
            {
                strSQL += " ,user_qq=@user_qq ";
                db.comm.Parameters.AddWithValue("@user_qq", user_qq);
            }
            if (!string.IsNullOrEmpty(user_tel))
            {
                strSQL += " ,user_tel=@user_tel ";
                db.comm.Parameters.AddWithValue("@user_tel", user_tel);
            }
            // @user_id is added last, but SqlClient matches parameters by name, so the order in
            // which they are added does not matter.
            strSQL += " where [user_id]=@user_id";
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.excuteSQL(strSQL);
        }


        /// <summary>
        /// True when the account exists and the fund password matches exactly. The same query in
        /// GetByUserIdAndUser_password_money also returns the bank columns.
        /// </summary>
        public bool CheckByUserIdAndUser_password_money(string userId, string user_password_money)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_password_money", user_password_money);
            string strSQL = "select id,bank_name,bank_user,bank_number from [user] where [user_id]=@user_id and user_password_money=@user_password_money";
            return db.getDataView(strSQL).Count > 0;
        }
        /// <summary>
        /// Returns the bank columns only when the fund password matches. An empty view means a
        /// wrong account or a wrong password.
        /// </summary>
        public System.Data.DataView GetByUserIdAndUser_password_money(string userId, string user_password_money)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_password_money", user_password_money);
            string strSQL = "select id,bank_name,bank_user,bank_number from [user] where [user_id]=@user_id and user_password_money=@user_password_money";
            return db.getDataView(strSQL);
        }
        /// <summary>
        /// Same yes/no as CheckByUserIdAndUser_password_money, done with a reader and followed by
        /// closeDB.
        /// </summary>
        public bool CheckByUser_password_money(string userId, string user_password_money)
        {
            bool flag = false;
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_password_money", user_password_money);
            string strSQL = "select [user_id] from [user] where [user_id]=@user_id and user_password_money=@user_password_money";
            SqlDataReader sqlDataReader = db.getDataReader(strSQL);
            if (sqlDataReader.Read())
            {
                flag = true;
            }
            sqlDataReader.Close();
            db.closeDB();
            return flag;
        }

        /// <summary>
        /// Writes the poker account id onto the member's row. Call CheckPokerUserId first to make
        /// sure no other row already holds it.
        /// </summary>
        public void CreatePokerUserId(string user_id, string pokerUserId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", user_id);
            db.comm.Parameters.AddWithValue("@poker_user_id", pokerUserId);
            db.excuteSQL("update [user] set poker_user_id=@poker_user_id where [user_id]=@user_id");
        }

        public bool CheckPokerUserId(string pokerUserId)
        {
            db.comm.Parameters.Clear();
            string strSQL = "select [poker_user_id] from [user] where [poker_user_id]=@poker_user_id";
            db.comm.Parameters.AddWithValue("@poker_user_id", pokerUserId);
            // Returns true when no account uses this poker id, meaning it is still free, and false
            // when it is taken.
            return db.getDataView(strSQL).Count == 0;
        }
        /// <summary>
        /// True when a row matches both user_id and the login password exactly. The reader is
        /// closed before closeDB.
        /// </summary>
        public bool CheckByUser_password(string userId, string user_password)
        {
            bool flag = false;
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_password", user_password);
            string strSQL = "select * from [user] where [user_id]=@user_id and user_password=@user_password";
            SqlDataReader sqlDataReader = db.getDataReader(strSQL);
            if (sqlDataReader.Read())
            {
                flag = true;
            }
            sqlDataReader.Close();
            db.closeDB();
            return flag;
        }
        /// <summary>
        /// True when any row has this user_id. CheckUserExistById does the same with TOP 1.
        /// </summary>
        public bool CheckUserIdExistByUserId(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            string strSQL = "select id from [user] where [user_id]=@user_id";
            DataTable dt = db.getDataTable(strSQL);
            return dt.Rows.Count > 0;
        }
        /// <summary>
        /// The parameter is named reg_peiE_new, but the column written is reg_peiE.
        /// </summary>
        public void Updatereg_peiE_new(string userId, string reg_peiE_new)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@reg_peiE_new", reg_peiE_new);
            db.excuteSQL("update [user] set reg_peiE=@reg_peiE_new where [user_id]=@user_id");
        }

        /// <summary>
        /// Inserts an account from a User model, with typed parameters for each of the listed
        /// columns. It returns true when db.ExecuteNonQuery reports at least one affected row, and
        /// columns not listed keep their database defaults.
        /// </summary>
        public bool AddUser(User user)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.NVarChar).Value = user.user_id;
            db.comm.Parameters.Add("@user_type", SqlDbType.NVarChar).Value = user.user_type;
            db.comm.Parameters.Add("@user_up", SqlDbType.NVarChar).Value = user.user_up;
            db.comm.Parameters.Add("@user_password", SqlDbType.NVarChar).Value = user.user_password;
            db.comm.Parameters.Add("@user_password_money", SqlDbType.NVarChar).Value = user.user_password_money;
            db.comm.Parameters.Add("@user_level", SqlDbType.NVarChar).Value = user.user_level;
            db.comm.Parameters.Add("@bank_user", SqlDbType.NVarChar).Value = user.bank_user;
            db.comm.Parameters.Add("@user_tel", SqlDbType.NVarChar).Value = user.user_tel;
            db.comm.Parameters.Add("@user_qq", SqlDbType.NVarChar).Value = user.user_qq;
            db.comm.Parameters.Add("@user_weixin", SqlDbType.NVarChar).Value = user.user_weixin;
            db.comm.Parameters.Add("@user_email", SqlDbType.NVarChar).Value = user.user_email;
            db.comm.Parameters.Add("@fan_shui", SqlDbType.Float).Value = user.fan_shui;
            db.comm.Parameters.Add("@recommend_user_id", SqlDbType.NVarChar).Value = user.recommend_user_id;
            db.comm.Parameters.Add("@server_zone", SqlDbType.Int).Value = user.server_zone;
            db.comm.Parameters.Add("@user_number", SqlDbType.NVarChar).Value = user.user_number;
            db.comm.Parameters.Add("@is_xuxian", SqlDbType.NVarChar).Value = user.is_xuxian;
            db.comm.Parameters.Add("@lottery_pan", SqlDbType.NVarChar).Value = user.lottery_pan;
            db.comm.Parameters.Add("@bank_ceng", SqlDbType.NVarChar).Value = user.bank_ceng;
            db.comm.Parameters.Add("@remark", SqlDbType.NText).Value = user.remark;

            string strSQL = "INSERT INTO [user]([user_id],[user_type],[user_up],[user_password],[user_password_money],[user_level],[bank_user],[user_tel],[user_qq],[user_weixin],[user_email],[fan_shui],[recommend_user_id],[server_zone],[user_number],[is_xuxian],[lottery_pan],[bank_ceng],[remark]) \r\n" +
                                      "                                      VALUES (@user_id,@user_type,@user_up,@user_password,@user_password_money,@user_level,@bank_user,@user_tel,@user_qq,@user_weixin,@user_email,@fan_shui,@recommend_user_id,@server_zone,@user_number,@is_xuxian,@lottery_pan,@bank_ceng,@remark)";
            // The only insert here that reports an outcome; the overloads below return void.
            return db.ExecuteNonQuery(strSQL) > 0;
        }


        /// <summary>
        /// Short insert overload. The same login password is bound to both user_password and
        /// user_password_money.
        /// </summary>
        public void AddUser(string userId, string user_type, string user_up, string user_password, string user_level, double fan_shui, string server_zone)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_type", user_type);
            db.comm.Parameters.AddWithValue("@user_up", user_up);
            db.comm.Parameters.AddWithValue("@user_password", user_password);
            db.comm.Parameters.AddWithValue("@user_level", user_level);
            db.comm.Parameters.AddWithValue("@fan_shui", fan_shui);
            db.comm.Parameters.AddWithValue("@server_zone", server_zone);
            // @user_password appears twice in VALUES, which is how the fund password starts out
            // equal to the login password.
            string strSQL = "insert into [user]([user_id],user_type,user_up,user_password,user_password_money,user_level,fan_shui,server_zone) values(@user_id,@user_type,@user_up,@user_password,@user_password,@user_level,@fan_shui,@server_zone)";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Insert overload that takes a separate fund password plus qq, phone and user_number.
        /// </summary>
        public void AddUserEx(string userId, string user_type, string user_up, string user_password, string user_password_money, string user_level, string user_qq, string user_tel, double fan_shui, string server_zone, string user_number)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_type", user_type);
            db.comm.Parameters.AddWithValue("@user_up", user_up);
            db.comm.Parameters.AddWithValue("@user_password", user_password);
            db.comm.Parameters.AddWithValue("@user_level", user_level);
            db.comm.Parameters.AddWithValue("@user_password_money", user_password_money);
            db.comm.Parameters.AddWithValue("@user_qq", user_qq);
            db.comm.Parameters.AddWithValue("@user_tel", user_tel);
            db.comm.Parameters.AddWithValue("@fan_shui", fan_shui);
            db.comm.Parameters.AddWithValue("@server_zone", server_zone);
            db.comm.Parameters.AddWithValue("@user_number", user_number);
            string strSQL = "insert into [user]([user_id],user_type,user_up,user_password,user_password_money,user_level,user_qq,user_tel,fan_shui,server_zone,user_number) values(@user_id,@user_type,@user_up,@user_password,@user_password_money,@user_level,@user_qq,@user_tel,@fan_shui,@server_zone,@user_number)";
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// Insert overload with bank holder, email and the is_xuxian, lottery_pan and bank_ceng
        /// settings. It leaves remark unset.
        /// </summary>
        public void AddUser(string userId, string user_type, string user_up, string user_password, string user_password_money, string bank_user, string user_tel, string user_email, string user_level, double fan_shui, string server_zone, string user_number, string is_xuxian, string lottery_pan, string bank_ceng)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_type", user_type);
            db.comm.Parameters.AddWithValue("@user_up", user_up);
            db.comm.Parameters.AddWithValue("@user_password", user_password);
            db.comm.Parameters.AddWithValue("@user_level", user_level);
            db.comm.Parameters.AddWithValue("@user_password_money", user_password_money);
            db.comm.Parameters.AddWithValue("@bank_user", bank_user);
            db.comm.Parameters.AddWithValue("@user_tel", user_tel);
            db.comm.Parameters.AddWithValue("@user_email", user_email);
            db.comm.Parameters.AddWithValue("@fan_shui", fan_shui);
            db.comm.Parameters.AddWithValue("@server_zone", server_zone);
            db.comm.Parameters.AddWithValue("@user_number", user_number);
            db.comm.Parameters.AddWithValue("@is_xuxian", is_xuxian);
            db.comm.Parameters.AddWithValue("@lottery_pan", lottery_pan);
            db.comm.Parameters.AddWithValue("@bank_ceng", bank_ceng);
            string strSQL = "insert into [user]([user_id],user_type,user_up,user_password,user_password_money,user_level,bank_user,user_tel,user_email,fan_shui,server_zone,user_number,is_xuxian,lottery_pan,bank_ceng) values(@user_id,@user_type,@user_up,@user_password,@user_password_money,@user_level,@bank_user,@user_tel,@user_email,@fan_shui,@server_zone,@user_number,@is_xuxian,@lottery_pan,@bank_ceng)";
            db.excuteSQL(strSQL);
        }


        /// <summary>
        /// Same insert as the overload above, plus the remark column.
        /// </summary>
        public void AddUser(string userId, string user_type, string user_up, string user_password, string user_password_money, string bank_user, string user_tel, string user_email, string user_level, double fan_shui, string server_zone, string user_number, string is_xuxian, string lottery_pan, string bank_ceng, string remark)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_type", user_type);
            db.comm.Parameters.AddWithValue("@user_up", user_up);
            db.comm.Parameters.AddWithValue("@user_password", user_password);
            db.comm.Parameters.AddWithValue("@user_level", user_level);
            db.comm.Parameters.AddWithValue("@user_password_money", user_password_money);
            db.comm.Parameters.AddWithValue("@bank_user", bank_user);
            db.comm.Parameters.AddWithValue("@user_tel", user_tel);
            db.comm.Parameters.AddWithValue("@user_email", user_email);
            db.comm.Parameters.AddWithValue("@fan_shui", fan_shui);
            db.comm.Parameters.AddWithValue("@server_zone", server_zone);
            db.comm.Parameters.AddWithValue("@user_number", user_number);
            db.comm.Parameters.AddWithValue("@is_xuxian", is_xuxian);
            db.comm.Parameters.AddWithValue("@lottery_pan", lottery_pan);
            db.comm.Parameters.AddWithValue("@bank_ceng", bank_ceng);
            db.comm.Parameters.AddWithValue("@remark", remark);
            string strSQL = "insert into [user]([user_id],user_type,user_up,user_password,user_password_money,user_level,bank_user,user_tel,user_email,fan_shui,server_zone,user_number,is_xuxian,lottery_pan,bank_ceng,remark) values(@user_id,@user_type,@user_up,@user_password,@user_password_money,@user_level,@bank_user,@user_tel,@user_email,@fan_shui,@server_zone,@user_number,@is_xuxian,@lottery_pan,@bank_ceng,@remark)";
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// Inserts an account with fixed literal values for is_xuxian, lottery_pan and the starting
        /// user_money, in place of caller-supplied ones.
        /// </summary>
        public void AddGuestUser(string userId, string user_number, string user_type, string user_up, string user_name, string user_password, string user_password_money, string user_level, string server_zone)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_number", user_number);
            db.comm.Parameters.AddWithValue("@user_type", user_type);
            db.comm.Parameters.AddWithValue("@user_up", user_up);
            db.comm.Parameters.AddWithValue("@user_name", user_name);
            db.comm.Parameters.AddWithValue("@user_password", user_password);
            db.comm.Parameters.AddWithValue("@user_level", user_level);
            db.comm.Parameters.AddWithValue("@user_password_money", user_password_money);
            db.comm.Parameters.AddWithValue("@server_zone", server_zone);
            // The literals '是', 'A' and 2000 are written into every account this method creates.
            string strSQL = @"insert into [user]([user_id],user_number,user_type,user_up,user_password,user_password_money,user_level,user_name,server_zone,is_xuxian,lottery_pan,user_money) 
                            values(@user_id,@user_number,@user_type,@user_up,@user_password,@user_password_money,@user_level,@user_name,@server_zone,'是','A',2000)";
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// Overwrites is_xuxian. loadAllUsers and loadAllUsersCount only list accounts where it is
        /// '否'.
        /// </summary>
        public void UpdateIs_xuxian(string userId, string is_xuxian)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@is_xuxian", is_xuxian);
            string strSQL = "update [user] set is_xuxian=@is_xuxian where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Changes lottery_pan and server_zone together in one UPDATE.
        /// </summary>
        public void UpdateLottery_pan(string userId, string lottery_pan, string server_zone)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@lottery_pan", lottery_pan);
            db.comm.Parameters.AddWithValue("@server_zone", server_zone);
            string strSQL = "update [user] set lottery_pan=@lottery_pan,server_zone=@server_zone where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Overwrites bank_ceng with the given value.
        /// </summary>
        public void UpdateBank_ceng(string userId, string bank_ceng)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@bank_ceng", bank_ceng);
            string strSQL = "update [user] set bank_ceng=@bank_ceng where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Sets the referrer and at the same time resets is_present to N'否'.
        /// </summary>
        public void UpdateRecommend_user_id(string userId, string recommend_user_id)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@recommend_user_id", recommend_user_id);
            string strSQL = "update [user] set recommend_user_id=@recommend_user_id,is_present=N'否' where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Replaces all three bank columns together. An empty argument clears its column.
        /// CheckBank_numberExist can be used beforehand to test whether a bank number is already
        /// taken.
        /// </summary>
        public void UpdateBank(string userId, string bank_name, string bank_user, string bank_number)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@bank_name", bank_name);
            db.comm.Parameters.AddWithValue("@bank_user", bank_user);
            db.comm.Parameters.AddWithValue("@bank_number", bank_number);
            db.comm.Parameters.AddWithValue("@user_id", userId);
            string strSQL = "update [user] set bank_name=@bank_name,bank_user=@bank_user,bank_number=@bank_number where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// Stores the login password exactly as given. CheckByUser_password and GetLockByUser_id
        /// compare against this stored value as it is.
        /// </summary>
        public void UpdateUser_password(string userId, string user_password)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_password", user_password);
            string strSQL = "update [user] set user_password=@user_password where [user_id]=@user_id";
            db.excuteSQL(strSQL);

        }
        /// <summary>
        /// Stores the fund password exactly as given. The CheckBy...password_money methods compare
        /// against it as it is.
        /// </summary>
        public void UpdateUser_password_money(string userId, string user_password_money)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_password_money", user_password_money);
            string strSQL = "update [user] set user_password_money=@user_password_money where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Sets type, level and fan_shui together. The three-argument overload below leaves
        /// fan_shui unchanged.
        /// </summary>
        public void UpdateUser(string userId, string user_type, int user_level, double fan_shui)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@fan_shui", fan_shui);
            db.comm.Parameters.AddWithValue("@user_type", user_type);
            db.comm.Parameters.AddWithValue("@user_level", user_level);
            string strSQL = "update [user] set user_type=@user_type,user_level=@user_level,fan_shui=@fan_shui where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Sets only user_type and user_level.
        /// </summary>
        public void UpdateUser(string userId, string user_type, int user_level)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_type", user_type);
            db.comm.Parameters.AddWithValue("@user_level", user_level);
            string strSQL = "update [user] set user_type=@user_type,user_level=@user_level where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// 获得会员锁定状态
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="user_password"></param>
        /// <returns></returns>
        public DataView GetLockByUser_id(string userId, string user_password)
        {
            // Returns the lock and is_xuxian flags only when the login password matches, so an
            // empty view stands for both an unknown account and a wrong password.
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@user_password", user_password);
            string strSQL = "select [lock],is_xuxian from [user] where [user_id]=@user_id and user_password=@user_password";
            return db.getDataView(strSQL);
        }

        /// <summary>
        /// Marks a login: online flag, onlineInfo, server-clock time and the new token in one
        /// statement. The token replaces any earlier one, and logout later sets it to NULL.
        /// </summary>
        public void UpdateUserToken(string userId, string onlineInfo, string token)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@onlineInfo", onlineInfo);
            db.comm.Parameters.AddWithValue("@token", token);
            string strSQL = "update [user] set online='是',onlineInfo=@onlineInfo,onlineLastTime=GETDATE(),token=@token where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// Reads the online flag and onlineInfo stored by UpdateUserToken.
        /// </summary>
        public DataView GetOnlineInfo(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            string strSQL = "select online,onlineInfo from [user] where [user_id]=@user_id";
            return db.getDataView(strSQL);
        }

        /// <summary>
        /// Same effect as onlineLast, refreshing the online flag and onlineLastTime.
        /// </summary>
        public void UpdateOnLineLastTime(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            string strSQL = "update [user] set online=N'是',onlineLastTime=GETDATE() where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }
        /// <summary>
        /// Adds to bet_money inside the UPDATE. updateBet_money below replaces the value instead.
        /// </summary>
        public void AddBet_money(string userId, double betMoney)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@bet_money", betMoney);
            string strSQL = "update [user] set bet_money=bet_money+@bet_money where [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// 更新会员下注金额
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="betMoney"></param>
        public void updateBet_money(string userId, double betMoney)
        {
            // Replaces bet_money with the given value rather than adding to it.
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@bet_money", betMoney);
            string strSQL = "UPDATE [user] SET [bet_money]=@bet_money WHERE [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// 更新会员充值金额和时间
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="topUpMoney"></param>
        public void UpdateTopUpMoney(string userId, double topUpMoney)
        {
            // Overwrites topup_money, not adding to it, and stamps topup_time with the server
            // clock.
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            db.comm.Parameters.AddWithValue("@topup_money", topUpMoney);
            string strSQL = "UPDATE [user] SET [topup_money]=@topup_money,[topup_time]=GETDATE() WHERE [user_id]=@user_id";
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// Accounts of one user_type whose lock flag is '否', with their levels.
        /// </summary>
        public DataView getUserLevel4Type(string userType)
        {
            string strSQL = "select [user_id],user_level from [user] where user_type=@userType and [lock]='否' ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@userType", userType);
            return db.getDataView(strSQL);
        }
        /// <summary>
        /// 创建会员PT账号
        /// </summary>
        /// <param name="userId">系统会员账号</param>
        /// <param name="ptUserId">PT会员账号</param>
        /// <param name="ptPwd">PT会员密码</param>
        public void createPTUser(string userId, string ptUserId, string ptPwd)
        {
            // Stores the linked PT account and its password on the member's row.
            // loadUserIds4PTUserIds maps PT ids back to members through pt_user_id.
            string strSQL = "update [user] set pt_user_id=@ptUserId, pt_pwd=@ptPwd where [user_id]=@userId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@userId", userId);
            db.comm.Parameters.AddWithValue("@ptUserId", ptUserId);
            db.comm.Parameters.AddWithValue("@ptPwd", ptPwd);
            db.excuteSQL(strSQL);
        }

        /// <summary>
        /// 加载pt用户id对应的系统用户user_id
        /// </summary>
        /// <param name="ptUserIds">多个pt用户id用逗号隔开，可加单引号：'备用账号1','备用账号2'</param>
        /// <returns></returns>
        public Dictionary<string, string> loadUserIds4PTUserIds(string ptUserIds)
        {
            // Returns null for an empty input, and also below when no row matches, so callers must
            // check for null rather than for an empty dictionary.
            if (String.IsNullOrEmpty(ptUserIds))
            {
                return null;
            }

            Dictionary<string, string> dir = null;
            db.comm.Parameters.Clear();
            // Each comma-separated piece gets its own parameter, and the IN list is made of those
            // parameter names, so no id text enters the SQL.
            string[] ptIdArr = ptUserIds.Split(',');
            List<string> paramNames = new List<string>();
            for (int i = 0; i < ptIdArr.Length; i++)
            {
                string paramName = "@pt_user_id" + i;
                paramNames.Add(paramName);
                // Whitespace is trimmed before the quotes. "'a', 'b'" yields a and b, while "' b'"
                // keeps the inner space and yields " b".
                db.comm.Parameters.AddWithValue(paramName, ptIdArr[i].Trim().Trim('\''));
            }
            // For example, three ids produce "in(@pt_user_id0,@pt_user_id1,@pt_user_id2)".
            string strSQL = "select [user_id],pt_user_id from [user] where pt_user_id in(" + string.Join(",", paramNames) + ")";
            DataTable dt = db.getDataTable(strSQL);
            if (dt != null && dt.Rows.Count > 0)
            {
                dir = new Dictionary<string, string>();
                foreach (DataRow dr in dt.Rows)
                {
                    string userId = dr["user_id"].ToString();
                    string ptUserId = dr["pt_user_id"].ToString();
                    // Keys are pt_user_id. If two members share one PT id, the first row returned
                    // wins.
                    if (!dir.ContainsKey(ptUserId))
                    {
                        dir.Add(ptUserId, userId);
                    }
                }
            }
            return dir;

        }

        /// <summary>
        /// 获取会员账号
        /// </summary>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataTable loadAllUsers(int pageIndex, int pageSize)
        {
            // Numbers the matching accounts newest date_time first and keeps the rows whose rowId
            // falls in the page range, both ends included. It only counts accounts with is_xuxian
            // '否' that have a non-empty bbin or PT id; ISNULL makes NULL and '' both count as
            // empty.
            string strSQL = @"select * from (select row_number() over (order by date_time desc) as rowId, 
                            [user_id], user_type, user_up, bbin_user_id, pt_user_id from [user] where is_xuxian='否' and 
                            (isnull(bbin_user_id,'') <> '' or isnull(pt_user_id,'') <> '' )) as c 
                            where rowId between @start and @end ";
            // pageIndex is 1-based. pageIndex 2 with pageSize 10 gives rows 11 to 20.
            int start = (pageIndex - 1) * pageSize + 1;
            int end = (pageIndex - 1) * pageSize + pageSize;
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@start", SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", SqlDbType.Int).Value = end;
            return db.getDataTable(strSQL);
        }

        /// <summary>
        /// 获得账户总数量
        /// </summary>
        /// <returns></returns>
        public int loadAllUsersCount()
        {
            // Uses the same filter as loadAllUsers, so this total and that paging describe the
            // same row set.
            string strSQL = "select count(1) total from [user] where is_xuxian='否' and (isnull(bbin_user_id,'') <> '' or isnull(pt_user_id,'') <> '' ) ";
            db.comm.Parameters.Clear();
            DataTable dt = db.getDataTable(strSQL);
            if (dt != null && dt.Rows.Count > 0)
            {
                string count = dt.Rows[0]["total"].ToString();
                if (!string.IsNullOrEmpty(count))
                {
                    // The total is read through its string form and parsed, and 0 is returned when
                    // no row or value comes back.
                    return Convert.ToInt32(count);
                }
            }
            return 0;
        }

        /// <summary>
        /// Sets the VIP name and points, adds vipSendMoney to user_money and records vipUpdateTime.
        /// It does this only when the stored vip_update_time differs from the new value.
        /// </summary>
        public void setUserVipInfo(string userId, string vipName, int vipIntergral, double vipSendMoney, string vipUpdateTime)
        {
            // Because of the vip_update_time<> condition, repeating the call with the same
            // vipUpdateTime matches no row, so the bonus is credited once per distinct time value.
            string strSQL = "update [user] set vip_name=@vipName,user_intergral=@vipIntergral,user_money=user_money+@vipSendMoney,"
            + "vip_update_time=@vipUpdateTime where [user_id]=@userId and vip_update_time<>@vipUpdateTime1 ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@userId", userId);
            db.comm.Parameters.AddWithValue("@vipSendMoney", vipSendMoney);
            db.comm.Parameters.AddWithValue("@vipName", vipName);
            db.comm.Parameters.AddWithValue("@vipIntergral", vipIntergral);
            db.comm.Parameters.AddWithValue("@vipUpdateTime", vipUpdateTime);
            db.comm.Parameters.AddWithValue("@vipUpdateTime1", vipUpdateTime);
            db.excuteSQL(strSQL);

        }

        /// <summary>
        /// vip账号列表
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="vipName"></param>
        /// <param name="pageIndex"></param>
        /// <param name="pageSize"></param>
        /// <returns></returns>
        public DataTable loadVipUsers(String userId, string vipName, int pageIndex, int pageSize)
        {
            // The "where 1=1" base lets each optional filter be appended with " and ...". The
            // paging wrapper is added after the filters.
            string strSQL = @"select * from (select row_number() over (order by vip_update_time desc) as rowId,vip_name,user_intergral,vip_update_time,[user_id] from [user] where 1=1 ";
            db.comm.Parameters.Clear();
            if (!String.IsNullOrEmpty(userId))
            {
                strSQL += " and [user_id]=@userId";
                db.comm.Parameters.AddWithValue("@userId", userId);
            }
            if (!String.IsNullOrEmpty(vipName))
            {
                strSQL += " and vip_name=@vipName";
                db.comm.Parameters.AddWithValue("@vipName", vipName);
            }
            // Same inclusive rowId range as loadAllUsers, ordered by vip_update_time descending.
            strSQL += ") as c where rowId between @start and @end ";
            int start = (pageIndex - 1) * pageSize + 1;
            int end = (pageIndex - 1) * pageSize + pageSize;
            db.comm.Parameters.AddWithValue("@start", start);
            db.comm.Parameters.AddWithValue("@end", end);
            return db.getDataTable(strSQL);
        }
        /// <summary>
        /// vip账号个数
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="vipName"></param>
        /// <returns></returns>
        public int loadVipUserCount(String userId, string vipName)
        {
            // Applies the same optional filters as loadVipUsers, for computing the page count.
            string strSQL = @"select count(1) total from [user] where 1=1 ";
            db.comm.Parameters.Clear();
            if (!String.IsNullOrEmpty(userId))
            {
                strSQL += " and [user_id]=@userId";
                db.comm.Parameters.AddWithValue("@userId", userId);
            }
            if (!String.IsNullOrEmpty(vipName))
            {
                strSQL += " and vip_name=@vipName";
                db.comm.Parameters.AddWithValue("@vipName", vipName);
            }

            // Convert.ToInt32 of the scalar COUNT result.
            return Convert.ToInt32(db.GetScalar(strSQL));
        }


        /// <summary>
        /// Resolves a session token to the account with its game-platform ids. An empty table means
        /// the token is unknown or has been cleared.
        /// </summary>
        public DataTable GetUserByToken(string token)
        {
            string strSQL = "select user_id, user_type, user_up, user_money, [bbin_user_id], [bbin_pwd], uppername, pt_user_id, is_xuxian FROM [user] where token=@token";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@token", token);
            return db.getDataTable(strSQL);
        }


        /// <summary>
        /// 根据银行卡账号判断是否存在
        /// </summary>
        /// <param name="bank_number"></param>
        /// <returns></returns>
        public bool CheckBank_numberExist(string bank_number)
        {
            // True when any account already stores this bank_number, the column UpdateBank writes.
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@bank_number", bank_number);
            string strSQL = "SELECT [id] FROM [user] WHERE bank_number=@bank_number";
            DataTable dt = db.getDataTable(strSQL);
            return dt.Rows.Count > 0;
        }

        /// <summary>
        /// 验证是否邮箱的正确user_email
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="user_email"></param>
        /// <returns></returns>
        public bool CheckUser_emailCorrect(string userId, string user_email)
        {
            // Returns true when the account has no email on file (NULL or blank), accepting any
            // input, or when the stored email equals user_email exactly. C# string equality is
            // case-sensitive.
            bool flag = false;
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            SqlDataReader sqlDataReader = db.getDataReader("SELECT [user_email] FROM [user] WHERE [user_id]=@user_id");
            if (sqlDataReader.Read())
            {
                // The DBNull test comes first so that NULL and blank stored emails take the same
                // branch.
                if (sqlDataReader["user_email"] is DBNull || sqlDataReader["user_email"].ToString().Trim() == "")
                {
                    flag = true;
                }
                else if (sqlDataReader["user_email"].ToString() == user_email)
                {
                    flag = true;
                }
            }
            sqlDataReader.Close();
            db.closeDB();
            return flag;
        }
        /// <summary>
        /// True when the account exists. TOP 1 stops at the first row.
        /// </summary>
        public bool CheckUserExistById(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_id", userId);
            string strSQL = "SELECT TOP 1 [id] FROM [user] WHERE [user_id]=@user_id";
            DataTable dt = db.getDataTable(strSQL);
            return dt.Rows.Count > 0;
        }
        /// <summary>
        /// 根据推荐码获得用户信息
        /// </summary>
        /// <param name="inviteCode"></param>
        /// <returns></returns>
        public DataTable GetUserByInviteCode(string inviteCode, string fields)
        {
            // The invite code is looked up in the user_number column. fields goes through
            // QuoteColumns, so a value like "id,user_id" becomes "[id],[user_id]".
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@user_number", inviteCode);
            string strSQL = string.Format("SELECT TOP 1 {0} from [user] where [user_number]=@user_number", QuoteColumns(fields));
            return db.getDataTable(strSQL);
        }
        /// <summary>
        /// 根据user_level_id查找对应的user_level_value
        /// </summary>
        /// <param name="levelId"></param>
        /// <returns></returns>
        public double GetLevelByLevelId(int levelId)
        {
            // Returns level_value for the level, or 0 when GetScalar returns null because no row
            // matches.
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@level_id", levelId);
            string strSQL = "SELECT TOP 1 [level_value] FROM [user_level] WHERE [level_id]=@level_id";
            object o = db.GetScalar(strSQL);
            if (o == null)
            {
                return 0;
            }
            else
            {
                return Convert.ToDouble(o);
            }
        }
        /// <summary>
        /// 获取下一个会员的id
        /// </summary>
        /// <returns></returns>
        public int GetMaxId()
        {
            // Suggests the next id as the current highest id plus 1, or 1 on an empty table. For
            // example, a highest id of 57 gives 58.
            string strSQL = "SELECT TOP 1 [id] FROM [user] ORDER BY [id] DESC";
            object o = db.GetScalar(strSQL);
            if (o != null)
            {
                return Convert.ToInt32(o) + 1;
            }
            return 1;
        }

        /// <summary>
        /// Sets is_ban_chatroom by primary key. The string id is bound to an Int parameter and
        /// converted when the command runs.
        /// </summary>
        public void UpdateUserIsBanChatroom(string id, int isBanChatroom)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@id", SqlDbType.Int).Value = id;
            db.comm.Parameters.Add("@is_ban_chatroom", SqlDbType.Int).Value = isBanChatroom;
            db.excuteSQL("update [user] set is_ban_chatroom=@is_ban_chatroom where [id]=@id");
        }

        /// <summary>
        /// Like getUserInfo, but keyed on the primary key. It returns "" when no row matches or the
        /// value is NULL.
        /// </summary>
        public string GetUserInfosById(string id, string field)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@id", SqlDbType.Int).Value = id;
            string strSQL = "SELECT " + QuoteColumn(field) + " FROM [user] WHERE [id]=@id";
            SqlDataReader sqlDataReader = db.getDataReader(strSQL);
            string strValue = "";
            if (sqlDataReader.Read())
            {
                strValue = sqlDataReader[field].ToString();
            }
            sqlDataReader.Close();
            db.closeDB();
            return strValue;
        }
        /// <summary>
        /// 统计时间段内有报表记录的账号数（本人及直属下级）
        /// </summary>
        /// <param name="userId"></param>
        /// <returns></returns>
        public string GetUserCountByID(string userId, DateTime startDate, DateTime endDate)
        {
            // Counts distinct accounts, this user or a direct subordinate, that have at least one
            // [report] row between the two dates, both included. The result is returned as a
            // string.
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@startDate", SqlDbType.DateTime).Value = startDate;
            db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;
            // DISTINCT on user_id makes an account with several report rows in the range count
            // once.
            string strSQL = @"SELECT COUNT(*) AS cnt FROM (SELECT DISTINCT a.user_id AS cnt FROM [report] AS a 
            WHERE [user_id] IN (SELECT [user_id] FROM [user] WHERE user_up=@user_id OR [user_id]=@user_id) AND date_time BETWEEN @startDate AND @endDate) AS c";
            return Convert.ToString(db.getRecordQuantity(strSQL));
        }


        /// <summary>
        /// Counts this account plus its direct subordinates, so an existing account with three
        /// subordinates gives "4".
        /// </summary>
        public string GetUserCntByID(string userId)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            string strSQL = @"SELECT COUNT(*) AS cnt FROM [user] WHERE user_up=@user_id OR [user_id]=@user_id";
            return Convert.ToString(db.getRecordQuantity(strSQL));
        }

        /// <summary>
        /// Same count as the overload above, limited to account rows whose date_time falls between
        /// the two dates, both included.
        /// </summary>
        public string GetUserCntByID(string userId, DateTime startDate, DateTime endDate)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@user_id", SqlDbType.VarChar).Value = userId;
            db.comm.Parameters.Add("@startDate", SqlDbType.DateTime).Value = startDate;
            db.comm.Parameters.Add("@endDate", SqlDbType.DateTime).Value = endDate;
            string strSQL = "SELECT COUNT(*) FROM [user] WHERE (user_up=@user_id OR [user_id]=@user_id) AND date_time BETWEEN @startDate AND @endDate";
            return Convert.ToString(db.getRecordQuantity(strSQL));
        }

    }
}
