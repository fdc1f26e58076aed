/*
 * Wraps one SqlConnection and one SqlCommand per instance and runs text statements and the
 * PROCE_PAGECHANGE procedure on them. Callers fill comm.Parameters and then call a run method.
 * Each run method calls openDB, which assigns the connection string copied at construction and
 * opens the connection; it then sets the command text, executes, and in most methods calls closeDB
 * in finally. Apart from the paging methods, none clear comm.Parameters. Failures are logged with
 * the statement and masked parameter values, then rethrown as a plain Exception carrying the
 * message or, in some methods, the full exception text.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.OleDb;
using System.Data.SqlClient;
using log4net;
namespace taltanor.system
{
    /// <summary>
    /// 对数据库进行各种操作的类
    /// 类名：manageDB
    /// 功能说明：连接数据库，对数据库进行相应的操作。
    /// </summary>
    public class manageDB
    {
        public static readonly ILog log = LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);
        /// <summary>
        /// 数据连接对象。
        /// </summary>
        public SqlCommand comm = new SqlCommand();
        /// <summary>
        /// Shared by every call on this instance: openDB binds comm to it, and its Open state
        /// decides whether closeDB acts. connString below is read from CConnString once, at
        /// construction, so a later setConnString does not reach an existing instance.
        /// </summary>
        public SqlConnection conn = new SqlConnection();
        /// <summary>
        /// 数据连接字符串。
        /// </summary>
        public string connString = ClsDatabase.CConnString.connString;
        /// <summary>
        /// 关闭数据连接。
        /// </summary>
        public void closeDB()
        {
            // Only an open connection is closed and disposed, along with comm. On a closed
            // instance closeDB does nothing, so the finally blocks can call it even after a failed
            // open.
            if (this.conn.State == ConnectionState.Open)
            {
                this.conn.Close();
                this.conn.Dispose();
                this.comm.Dispose();
            }
        }
        /// <summary>
        /// 取参数值用于日志，密码类参数不写出实际值。
        /// </summary>
        private static string logValue(SqlParameter p)
        {
            // Names are compared in lower case, so "@user_password", "@pwd" and "@googletoken" all
            // log as "***", while "@id" with value 5 logs as "5". A null or DBNull value logs as
            // an empty string.
            string name = p.ParameterName.ToLower();
            if (name.Contains("password") || name.Contains("pwd") || name.Contains("token"))
            {
                return "***";
            }
            return Convert.ToString(p.Value);
        }
        /// <summary>
        /// 执行一个SQL语句
        /// </summary>
        /// <param name="sql">SQL语句，String类型</param>
        /// <returns>无返回值。</returns>
        public void excuteSQL(string sql)
        {
            try
            {
                openDB();
                comm.CommandType = CommandType.Text;
                comm.CommandText = sql;
                comm.ExecuteNonQuery();
                // Statements containing onlineLastTime (a case-sensitive match) run but are not
                // logged. All others are logged after they succeed, with parameters as
                // comma-terminated name=value pairs such as "@id=5,@lock=1,".
                if (sql.IndexOf("onlineLastTime") < 0)
                {
                    System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                    foreach (SqlParameter p in comm.Parameters)
                    {
                        strBuilder.Append(p.ParameterName + "=" + logValue(p) + ",");
                    }
                    log.Info(sql);
                    log.Info(strBuilder.ToString());
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Error("sql 出错:" + sql);
                printParameter(sql);
                // Callers get a new Exception holding only the message; the original type and
                // stack trace remain only in the log.
                throw new Exception(ex.Message);
            }
            finally
            {
                closeDB();
            }
        }
        /// <summary>
        ///  执行一个SQL语句
        /// </summary>
        /// <param name="sql">SQL语句，String类型</param>
        public void ExecuteSqlNoCloseDB(string sql)
        {
            try
            {
                // Opens only a closed connection and never closes it, so several calls can share
                // one open connection. It stays open until closeDB, or another method's finally
                // block, closes it.
                if (this.conn.State == ConnectionState.Closed)
                {
                    openDB();
                }
                comm.CommandType = CommandType.Text;
                comm.CommandText = sql;
                comm.ExecuteNonQuery();

                if (sql.IndexOf("onlineLastTime") < 0)
                {
                    System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                    foreach (SqlParameter p in comm.Parameters)
                    {
                        strBuilder.Append(p.ParameterName + "=" + logValue(p) + ",");
                    }
                    log.Info(sql);
                    log.Info(strBuilder.ToString());
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Error("sql 出错:" + sql);
                printParameter(sql);
                throw new Exception(ex.Message);
            }
        }
        /// <summary>
        /// 执行 SQL 语句将返回影响行数
        /// </summary>
        /// <param name="sql"></param>
        /// <returns></returns>
        public int ExecuteNonQuery(string sql)
        {
            int ret = -1;
            try
            {
                openDB();
                comm.CommandType = CommandType.Text;
                comm.CommandText = sql;
                // This method logs the statement and parameters before executing, so they reach
                // the log even when the statement then fails.
                if (sql.IndexOf("onlineLastTime") < 0)
                {
                    System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                    foreach (SqlParameter p in comm.Parameters)
                    {
                        strBuilder.Append(p.ParameterName + "=" + logValue(p) + ",");
                    }
                    log.Info(sql);
                    log.Info(strBuilder.ToString());
                }
                // Returns the rows affected by UPDATE, INSERT and DELETE; for other statements
                // SqlCommand reports -1.
                ret = comm.ExecuteNonQuery();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Error("sql 出错:" + sql);
                printParameter(sql);
                throw new Exception(ex.Message);
            }
            finally
            {
                closeDB();
            }
            return ret;
        }
        /// <summary>
        /// Logs the statement and masked parameters for the catch blocks and returns the joined
        /// pairs. If building them fails, it logs that error and returns its message instead of
        /// throwing, so the caller still rethrows the original exception.
        /// </summary>
        public string printParameter(string sql)
        {
            try
            {
                System.Text.StringBuilder strBuilder = new System.Text.StringBuilder();
                foreach (SqlParameter p in comm.Parameters)
                {
                    strBuilder.Append(p.ParameterName + "=" + logValue(p) + ",");
                }
                log.Info(sql);
                log.Info(strBuilder.ToString());
                return strBuilder.ToString();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Error("sql 出错:" + sql);
                return ex.Message;
            }
        }

        /// <summary>
        /// 执行一个查询语句
        /// </summary>
        /// <param name="sql">SQL语句，String类型</param>
        /// <returns>SqlDataReader类型的只读只进数据集。</returns>
        public SqlDataReader getDataReader(string sql)
        {
            SqlDataReader dr = null;
            try
            {
                openDB();
                comm.CommandType = CommandType.Text;
                comm.CommandText = sql;
                // CloseConnection ties the connection's life to the reader, so no finally block
                // closes it here; the caller must close the reader to release the connection. On
                // failure the connection is closed before the exception is rethrown with its full
                // text.
                dr = comm.ExecuteReader(CommandBehavior.CloseConnection);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Error("sql 出错:" + sql);
                printParameter(sql);
                closeDB();
                throw new Exception(ex.ToString());

            }
            return dr;
        }
        /// <summary>
        /// 执行一个统计查询语句并返回一个Object对象。（例如：统计某表中的记录数量）
        /// </summary>
        /// <param name="sql">SQL语句，String类型</param>
        /// <returns>我们想要的统计数据</returns>
        public object GetScalar(string sql)
        {
            object obj = null;
            try
            {
                openDB();
                comm.CommandType = CommandType.Text;
                comm.CommandText = sql;
                // ExecuteScalar gives the first column of the first row, null when there are no
                // rows, and DBNull.Value when that cell is NULL.
                obj = comm.ExecuteScalar();
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Error("sql 出错:" + sql);
                printParameter(sql);
                throw new Exception(ex.Message);
            }
            finally
            {
                closeDB();
            }
            return obj;
        }
        /// <summary>
        /// 执行一个查询语句，返回DataSet类型的数据集
        /// </summary>
        /// <param name="sql">SQL语句，String类型</param>
        /// <returns>返回DataSet类型的数据集</returns>
        public DataSet getDataSet(string sql)
        {
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter();
            try
            {
                openDB();
                comm.CommandType = CommandType.Text;
                comm.CommandText = sql;
                da.SelectCommand = comm;
                // The connection is already open, so Fill leaves it open and the finally block
                // closes it.
                da.Fill(ds);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Error("sql 出错:" + sql);
                printParameter(sql);
                throw new Exception(ex.Message);
            }
            finally
            {
                closeDB();
            }
            return ds;
        }
        public DataTable getDataTable(string sql)
        {
            DataTable dt = new DataTable();
            SqlDataAdapter da = new SqlDataAdapter();
            try
            {
                openDB();
                comm.CommandType = CommandType.Text;
                comm.CommandText = sql;
                da.SelectCommand = comm;
                da.Fill(dt);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Error("sql 出错:" + sql);
                log.Info(conn.Database);
                printParameter(sql);
                throw new Exception(ex.Message);
            }
            finally
            {
                closeDB();
            }
            return dt;
        }
        public DataView getDataView(string sql)
        {
            SqlDataAdapter da = new SqlDataAdapter();
            DataView dv = new DataView();
            DataSet ds = new DataSet();
            try
            {
                
                // The start time is taken before openDB, so the measured time covers opening the
                // connection as well as the query. Anything over 2 seconds is logged with the
                // statement.
                DateTime dtNow =  System.DateTime.Now;
                openDB();
                comm.CommandType = CommandType.Text;
                comm.CommandText = sql;
                da.SelectCommand = comm;
                da.Fill(ds);
                // Only the first result table's view is returned. A statement that yields no
                // result set has no Tables[0], so the indexer throws and the catch block rethrows.
                dv = ds.Tables[0].DefaultView;

                TimeSpan span = System.DateTime.Now-dtNow;
                if (span.TotalSeconds > 2)
                {
                    log.Info("getDataView 耗时:" + span.TotalSeconds + "s, " + sql);
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                printParameter(sql);
                throw new Exception(ex.Message);
            }
            finally
            {
                closeDB();
            }
            return dv;
        }
        public DataTable GetListByPageByWhere4(string tableName, string fields, int pageSize, int pageIndex, string strWhere, string sort, string order)
        {
            string sql = string.Empty;
            // This is the default order when sort is empty. With sort "add_time" and order "DESC",
            // rows are numbered by "add_time DESC".
            string by = "ID ASC";
            if (!string.IsNullOrEmpty(sort))
            {
                by = sort + " " + order;//DESC ASC
            }
            if (string.IsNullOrEmpty(strWhere))
            {
                // "1=1" keeps the WHERE clause valid when no filter is given.
                strWhere = "1=1";
            }
            SqlParameter[] parameter = new SqlParameter[] {
                new SqlParameter("@BeginID", SqlDbType.Int),
                new SqlParameter("@EndID", SqlDbType.Int)
            };
            // ROW_NUMBER counts from 1. pageSize 20 and pageIndex 3 give bounds 40 and 60, so
            // IDRank 41 to 60 is kept; pageIndex 1 starts at 0 and returns rows 1 to pageSize.
            parameter[0].Value = pageSize * (pageIndex - 1);
            parameter[1].Value = pageSize * pageIndex;
            // With pageSize below 1, sql stays empty, and getDataTable receives an empty command
            // text, which SqlCommand rejects with an exception.
            if (pageSize >= 1)
            {
                // The fields, sort, order, tableName and strWhere values are inserted as text, not
                // bound, so strWhere can refer to parameters the caller already put on comm.
                sql = string.Format("SELECT * FROM(SELECT {0},ROW_NUMBER() OVER(ORDER BY {1}) AS IDRank FROM {2} where {3}) AS IDWithRowNumber WHERE IDRank > @BeginID AND IDRank <= @EndID ", fields, by, tableName, strWhere);
            }
            // The caller's parameters for the where stay; only an earlier page's bounds go.
            foreach (SqlParameter p in parameter)
            {
                if (comm.Parameters.Contains(p.ParameterName)) comm.Parameters.RemoveAt(p.ParameterName);
            }
            comm.Parameters.AddRange(parameter);
            return this.getDataTable(sql);
        }
        public DataTable GetListByPageByWhere3(string tableName, string reFieldsStr, int pageSize, int pageIndex, string strWhere, string sort, string order)
        {
            string sql = string.Empty;
            string by = "ID ASC";
            if (!string.IsNullOrEmpty(sort))
            {
                by = sort + " " + order;//DESC ASC
            }
            if (string.IsNullOrEmpty(strWhere))
            {
                strWhere = "1=1";
            }
            SqlParameter[] parameter = new SqlParameter[] {
                new SqlParameter("@BeginID", SqlDbType.Int),
                new SqlParameter("@EndID", SqlDbType.Int)
            };
            parameter[0].Value = pageSize * (pageIndex - 1);
            parameter[1].Value = pageSize * pageIndex;
            if (pageSize >= 1)
            {
                sql = string.Format("SELECT * FROM(SELECT {0},ROW_NUMBER() OVER(ORDER BY {1}) AS IDRank FROM {2} where {3}) AS IDWithRowNumber WHERE IDRank > @BeginID AND IDRank <= @EndID ", reFieldsStr, by, tableName, strWhere);
            }

            // Unlike GetListByPageByWhere4, this clears every parameter, so strWhere must be
            // literal SQL; a @name inside it would have no value.
            comm.Parameters.Clear();
            comm.Parameters.AddRange(parameter);
            return this.getDataTable(sql);

        }
        /// <summary>
        /// 执行分页查询
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="ReFieldsStr"></param>
        /// <param name="PageSize"></param>
        /// <param name="PageIndex"></param>
        /// <param name="strWhere"></param>
        /// <param name="sort"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public DataSet GetListByPageByWhere2(string TableName, string ReFieldsStr, int PageSize, int PageIndex, string strWhere, string sort, string order)
        {

            SqlParameter[] parameter = new SqlParameter[]{
                                        new SqlParameter("@TableName",SqlDbType.VarChar,50),
                                        new SqlParameter("@ReFieldsStr",SqlDbType.VarChar,200),
                                        new SqlParameter("@OrderString",SqlDbType.VarChar,200),
                                        new SqlParameter("@WhereString",SqlDbType.VarChar,500),
                                        new SqlParameter("@PageSize",SqlDbType.Int),
                                        new SqlParameter("@PageIndex",SqlDbType.Int),
                                        new SqlParameter("@TotalRecord",SqlDbType.Int)
            };
            parameter[0].Value = TableName;
            parameter[1].Value = ReFieldsStr;
            // With an empty sort the order string is just a space and the order, such as " DESC";
            // there is no "ID ASC" default as in the text paging methods.
            parameter[2].Value = sort + " " + order;
            parameter[3].Value = strWhere;
            parameter[4].Value = PageSize;
            parameter[5].Value = PageIndex;
            // @TotalRecord is sent as an input of 1. Its Direction stays Input, so no count is
            // read back into it.
            parameter[6].Value = 1;
            comm.Parameters.Clear();
            comm.Parameters.AddRange(parameter);
            string procedure = "PROCE_PAGECHANGE";
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter();
            try
            {
                openDB();
                // CommandType stays StoredProcedure on comm after this call. Every other run
                // method sets it back to Text before use, so they are unaffected.
                comm.CommandType = CommandType.StoredProcedure;
                comm.CommandText = procedure;
                da.SelectCommand = comm;
                da.Fill(ds);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Error("sql 出错:" + procedure);
                printParameter(procedure);
                throw new Exception(ex.Message);
            }
            finally
            {
                closeDB();
            }
            return ds;
        }
        /// <summary>
        /// 执行分页查询
        /// </summary>
        /// <param name="TableName"></param>
        /// <param name="ReFieldsStr"></param>
        /// <param name="PageSize"></param>
        /// <param name="PageIndex"></param>
        /// <param name="strWhere"></param>
        /// <param name="sort"></param>
        /// <param name="order"></param>
        /// <returns></returns>
        public DataSet GetListByPageByWhere(string TableName, string ReFieldsStr, int PageSize, int PageIndex, string strWhere, string sort, string order)
        {

            // Same parameters, procedure and result as GetListByPageByWhere2.
            SqlParameter[] parameter = new SqlParameter[]{
                                        new SqlParameter("@TableName",SqlDbType.VarChar,50),
                                        new SqlParameter("@ReFieldsStr",SqlDbType.VarChar,200),
                                        new SqlParameter("@OrderString",SqlDbType.VarChar,200),
                                        new SqlParameter("@WhereString",SqlDbType.VarChar,500),
                                        new SqlParameter("@PageSize",SqlDbType.Int),
                                        new SqlParameter("@PageIndex",SqlDbType.Int),
                                        new SqlParameter("@TotalRecord",SqlDbType.Int)
            };
            parameter[0].Value = TableName;
            parameter[1].Value = ReFieldsStr;
            parameter[2].Value = sort + " " + order;
            parameter[3].Value = strWhere;
            parameter[4].Value = PageSize;
            parameter[5].Value = PageIndex;
            parameter[6].Value = 1;
            comm.Parameters.Clear();
            comm.Parameters.AddRange(parameter);
            string procedure = "PROCE_PAGECHANGE";
            DataSet ds = new DataSet();
            SqlDataAdapter da = new SqlDataAdapter();
            try
            {
                openDB();
                comm.CommandType = CommandType.StoredProcedure;
                comm.CommandText = procedure;
                da.SelectCommand = comm;
                da.Fill(ds);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Error("sql 出错:" + procedure);
                printParameter(procedure);
                throw new Exception(ex.Message);
            }
            finally
            {
                closeDB();
            }
            return ds;
        }
        /// <summary>
        /// 执行一个统计查询语句并返回一个int值。（例如：统计某表中的记录数量）
        /// </summary>
        /// <param name="sql">SQL语句，String类型</param>
        /// <returns>我们想要的统计数据</returns>

        public int getRecordQuantity(string sql)
        {
            int quantity = 0;
            try
            {
                openDB();
                comm.CommandType = CommandType.Text;
                comm.CommandText = sql;
                // A null or DBNull result converts to an empty string, and a decimal such as
                // "12.5" fails int.TryParse. Both return 0, the same as a real count of 0.
                int.TryParse(Convert.ToString(comm.ExecuteScalar()), out quantity);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Error("sql 出错:" + sql);
                printParameter(sql);
                throw new Exception(ex.ToString());
            }
            finally
            {
                closeDB();
            }
            return quantity;
        }
        /// <summary>
        /// 执行一个统计查询语句并返回一个Decimal对象。（例如：统计某表中的记录数量）
        /// </summary>
        /// <param name="sql">SQL语句，String类型</param>
        /// <returns>我们想要的统计数据</returns>
        public decimal getDecimalQuantity(string sql)
        {
            decimal decObj = 0;
            try
            {
                openDB();
                comm.CommandType = CommandType.Text;
                comm.CommandText = sql;
                // A NULL result, as SUM gives over no rows, is returned as 0.
                decimal.TryParse(Convert.ToString(comm.ExecuteScalar()), out decObj);
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Error("sql 出错:" + sql);
                printParameter(sql);
                throw new Exception(ex.ToString());
            }
            finally
            {
                closeDB();
            }
            return decObj;
        }

        /// <summary>
        /// 打开数据库连接。
        /// </summary>
        public void openDB()
        {
            // Nothing happens unless the state is Closed, so an already open connection is reused
            // as it is. The connection string is assigned on every open from the field copied at
            // construction.
            if (this.conn.State == ConnectionState.Closed)
            {
                conn.ConnectionString = connString;
                comm.Connection = conn;
                try
                {
                    conn.Open();
                }
                catch (Exception ex)
                {
                    log.Error(ex);
                    // Open failures are logged here and rethrown with only the message. The run
                    // methods call openDB inside their own try, so they log the same failure
                    // again.
                    throw new Exception(ex.Message);
                }
            }
        }
    }
}
