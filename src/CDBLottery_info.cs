/*
 * Reads and updates draw records in the lottery_info table through the one manageDB instance held
 * in db. Each method clears the command's parameters, binds its own, builds a SQL string and hands
 * it to db to get a view, a table or a scalar, or to run it. The count and page methods come in
 * pairs that build the same filters, so a count can size the pages its partner returns. Every call
 * rebinds the same parameter list, so calls on one instance have to run one at a time.
 */
using log4net;
using taltanor.system;
using System;
using System.Data;
using System.Linq;


namespace ClsDatabase
{
    /// <summary>
    /// 对lottery_info进行操作的类。  
    /// db操作的对象
    /// </summary>
    public class CDBLottery_info
    {
        /// <summary>
        /// Every method works through this one command. Its parameter list is cleared at the start
        /// of each call, so nothing bound by an earlier call is sent again.
        /// </summary>
        public manageDB db = new manageDB();

        /// <summary>
        /// 根据彩种的ID得到最新的几期开奖信息
        /// </summary>
        /// <param name="top">多少期</param>
        /// <param name="lotteryType">彩种的ID</param>
        /// <returns></returns>
        public DataView GetTopBylottery_type(int top, int lotteryType)
        {
            db.comm.Parameters.Clear();

            // The integer type ID is bound as NVarChar, so lottery_type is compared as text: 12 is
            // sent as '12'.
            db.comm.Parameters.Add("@lottery_type", SqlDbType.NVarChar).Value = lotteryType;

            // top is written into the SQL text rather than bound. With top 5 the statement starts
            // SELECT TOP 5 and returns the five highest expect_number values for the type, newest
            // issue first.
            string query = "SELECT TOP " + top + " * from [lottery_info] where lottery_type=@lottery_type order by expect_number desc";

            return db.getDataView(query);
        }

        /// <summary>
        /// 加载开奖记录总数(根据期号,彩种)
        /// </summary>
        /// <param name="lotteryType"></param>
        /// <param name="expectNumber"></param>
        /// <returns></returns>
        public int loadOpenRecordTotal(string lotteryType, string expectNumber)
        {
            db.comm.Parameters.Clear();

            // The 1=1 lets each optional filter below be appended with a leading "and", whatever
            // came before it. With both arguments null or empty, the count covers the whole table.
            string query = " select count(1) as total from lottery_info li where 1=1 ";
            if (!string.IsNullOrEmpty(expectNumber))
            {
                query += " and li.expect_number=@expectNumber ";
                db.comm.Parameters.Add("@expectNumber", SqlDbType.NVarChar).Value = expectNumber;
            }
            if (!string.IsNullOrEmpty(lotteryType))
            {
                query += " and li.lottery_type=@lotteryType ";
                db.comm.Parameters.Add("@lotteryType", SqlDbType.NVarChar).Value = lotteryType;
            }
            // GetScalar returns the single count, which Convert.ToInt32 turns into an int.
            return Convert.ToInt32(db.GetScalar(query));
        }
        /// <summary>
        /// 加载开奖记录(根据期号,彩种)
        /// </summary>
        /// <param name="lotteryType"></param>
        /// <param name="expectNumber"></param>
        /// <returns></returns>
        public DataTable loadOpenRecord(string lotteryType, string expectNumber, int pageSize, int pageIndex)
        {
            db.comm.Parameters.Clear();

            // Row numbers start at 1 and the between test includes both ends. pageIndex 3 with
            // pageSize 10 gives start 21 and end 30, which is ten rows; pageIndex 1 gives rows 1
            // to 10.
            int start = (pageIndex - 1) * pageSize + 1;
            int end = start + pageSize - 1;

            // The filters sit inside the subquery, so row_number counts only matching rows. This
            // keeps the pages in step with loadOpenRecordTotal for the same arguments.
            string query = " select * from (select row_number() over (order by expect_number desc) as rowId, * from lottery_info li where 1=1 ";
            if (!string.IsNullOrEmpty(expectNumber))
            {
                query += " and li.expect_number=@expectNumber ";
                db.comm.Parameters.Add("@expectNumber", SqlDbType.NVarChar).Value = expectNumber;
            }
            if (!string.IsNullOrEmpty(lotteryType))
            {
                query += " and li.lottery_type=@lotteryType ";
                db.comm.Parameters.Add("@lotteryType", SqlDbType.NVarChar).Value = lotteryType;
            }
            query += " ) as c where rowId between @start and @end ";

            db.comm.Parameters.Add("@start", SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", SqlDbType.Int).Value = end;

            return db.getDataTable(query);
        }

        /// <summary>
        /// 加载揭晓历史记录总数(根据开奖时间,彩种)
        /// </summary>
        /// <param name="lotteryType"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public int loadOpenHistoryTotal(string lotteryType, string startTime, string endTime)
        {
            db.comm.Parameters.Clear();

            int totalRecord = 0;

            string query = " select count(1) as total from lottery_info li where 1=1 ";

            // An empty start or end falls back to the first or last second of today. Calling with
            // neither bound therefore counts only today's draws.
            if (string.IsNullOrEmpty(startTime))
            {
                startTime = DateTime.Today.ToString("yyyy-MM-dd") + " 00:00:00";
            }
            if (string.IsNullOrEmpty(endTime))
            {
                endTime = DateTime.Today.ToString("yyyy-MM-dd") + " 23:59:59";
            }

            // between includes both ends, so a draw at exactly 23:59:59 is counted.
            query += " and li.open_time between @startTime and @endTime ";
            // AddWithValue binds the bounds as strings, so the server converts them when comparing
            // them with open_time.
            db.comm.Parameters.AddWithValue("@startTime", startTime);
            db.comm.Parameters.AddWithValue("@endTime", endTime);
            if (!string.IsNullOrEmpty(lotteryType))
            {
                query += " and li.lottery_type=@lotteryType ";
                db.comm.Parameters.Add("@lotteryType", SqlDbType.NVarChar).Value = lotteryType;
            }
            DataTable mytable = db.getDataTable(query);
            // A missing table or an empty result yields 0 instead of failing.
            if (mytable != null && mytable.Rows.Count > 0)
            {
                // Reads the total column of the first row and parses its text.
                totalRecord = Int32.Parse(mytable.Rows[0]["total"].ToString());
            }
            return totalRecord;
        }
        /// <summary>
        /// 加载开奖历史(根据开奖时间,彩种)
        /// </summary>
        /// <param name="lotteryType"></param>
        /// <param name="startTime"></param>
        /// <param name="endTime"></param>
        /// <returns></returns>
        public DataTable loadOpenHistory(string lotteryType, string startTime, string endTime, int pageSize, int pageIndex)
        {
            db.comm.Parameters.Clear();

            // Uses the same paging as loadOpenRecord: pageIndex 2 with pageSize 20 gives rows 21
            // to 40.
            int start = (pageIndex - 1) * pageSize + 1;
            int end = start + pageSize - 1;

            // The time range filters on open_time, but rows are numbered by expect_number,
            // descending.
            string query = " select * from ( select row_number() over (order by expect_number desc) as rowId, * from lottery_info li where 1=1 ";

            // Uses the same defaults as loadOpenHistoryTotal, so both methods read an empty range
            // as meaning today.
            if (string.IsNullOrEmpty(startTime))
            {
                startTime = DateTime.Today.ToString("yyyy-MM-dd") + " 00:00:00";
            }
            if (string.IsNullOrEmpty(endTime))
            {
                endTime = DateTime.Today.ToString("yyyy-MM-dd") + " 23:59:59";
            }

            query += " and li.open_time between @startTime and @endTime ";
            db.comm.Parameters.AddWithValue("@startTime", startTime);
            db.comm.Parameters.AddWithValue("@endTime", endTime);
            if (!string.IsNullOrEmpty(lotteryType))
            {
                query += " and li.lottery_type=@lotteryType ";
                db.comm.Parameters.Add("@lotteryType", SqlDbType.NVarChar).Value = lotteryType;
            }

            query += " ) as c where rowId between @start and @end ";

            db.comm.Parameters.Add("@start", SqlDbType.Int).Value = start;
            db.comm.Parameters.Add("@end", SqlDbType.Int).Value = end;

            return db.getDataTable(query);
        }

        /// <summary>
        /// 加载六合彩开奖记录(根据期号)
        /// </summary>
        /// <param name="expectNumber"></param>
        /// <returns></returns>
        public DataTable loadLHCOpenRecord(string expectNumber, int pageSize, int pageIndex)
        {
            // Passes the fixed type "12" as text, with the same issue filter and paging as
            // loadOpenRecord.
            return loadOpenRecord("12", expectNumber, pageSize, pageIndex);
        }
        /// <summary>
        /// 加载最新的几期开奖信息
        /// </summary>
        /// <param name="lotteryType">彩种类型</param>
        /// <param name="pageSize">要返回的记录数</param>
        /// <returns></returns>
        public DataTable loadHistory(string lotteryType, int pageSize)
        {
            db.comm.Parameters.Clear();
            db.comm.Parameters.Add("@lottery_type", SqlDbType.NVarChar).Value = lotteryType;

            // pageSize only sets the TOP count here. With no page index, this always returns the
            // newest pageSize issues, and only four columns.
            string query = "SELECT TOP " + pageSize + " lottery_type,expect_number,open_number,open_time FROM lottery_info WHERE lottery_type=@lottery_type ORDER BY expect_number DESC";
            return db.getDataTable(query);
        }
        /// <summary>
        /// 加载六合彩开奖记录总数(根据期号)
        /// </summary>
        /// <param name="expectNumber"></param>
        /// <returns></returns>
        public int loadLHCOpenRecordTotal(string expectNumber)
        {
            // Uses the same fixed type as loadLHCOpenRecord, so the total matches that method's
            // pages.
            return loadOpenRecordTotal("12", expectNumber);
        }

        /// <summary>
        /// 更新开奖结果
        /// </summary>
        /// <param name="lotteryType">彩种ID</param>
        /// <param name="expectNumber">彩期</param>
        /// <param name="detail">开奖结果详情(开奖号码+玩法简写)</param>
        /// <param name="result">开奖结果(用标志位展现)</param>
        public void Update(int lotteryType, string expectNumber, string detail, string result, string resultOther)
        {
            // Only result, detail and resultOther change. Every row matching the lottery_type and
            // expect_number pair is overwritten, and a pair that matches no row leaves the table
            // unchanged.
            string query = "UPDATE [lottery_info] SET result=@result,[detail]=@detail,[resultOther]=@resultOther WHERE lottery_type=@lottery_type AND expect_number=@expect_number";
            //参数清空
            db.comm.Parameters.Clear();

            //开奖结果
            db.comm.Parameters.AddWithValue("@result", result);
            //开奖结果详情
            db.comm.Parameters.AddWithValue("@detail", detail);
            db.comm.Parameters.AddWithValue("@resultOther", resultOther);

            db.comm.Parameters.Add("@lottery_type", SqlDbType.NVarChar).Value = lotteryType;

            db.comm.Parameters.Add("@expect_number", SqlDbType.NVarChar).Value = expectNumber;

            db.excuteSQL(query);
        }

        /// <summary>
        /// 根据彩种的ID、彩期返回一行数据
        /// </summary>
        /// <param name="lotteryType">彩种的ID</param>
        /// <returns></returns>
        public DataView GetBylottery_typeAndexpectNumber(int lotteryType, string expectNumber)
        {
            db.comm.Parameters.Clear();

            db.comm.Parameters.Add("@lottery_type", SqlDbType.NVarChar).Value = lotteryType;
            db.comm.Parameters.Add("@expect_number", SqlDbType.NVarChar).Value = expectNumber;

            // If more than one row shares the type and issue, the row with the latest open_time is
            // returned.
            string query = "SELECT TOP 1 * FROM [lottery_info] WHERE lottery_type=@lottery_type AND expect_number=@expect_number ORDER BY open_time DESC";

            return db.getDataView(query);
        }

        /// <summary>
        /// The inner query takes the newest top draws by open_time, and the outer query puts them
        /// back in ascending order. With draws at 9:00, 9:10, 9:20 and 9:30 and top 3, it returns
        /// 9:10, 9:20, 9:30.
        /// </summary>
        public DataView GetTopBylottery_type2(int top, int lotteryType)
        {
            db.comm.Parameters.Clear();

            db.comm.Parameters.Add("@lottery_type", SqlDbType.NVarChar).Value = lotteryType;

            string query = "SELECT * FROM (SELECT TOP " + top + " * FROM [lottery_info] WHERE lottery_type=@lottery_type ORDER BY open_time DESC) AS b ORDER BY open_time";
            return db.getDataView(query);
        }

        /// <summary>
        /// Works like GetTopBylottery_type2 but across all lottery types: it returns the latest top
        /// draws overall, oldest of them first.
        /// </summary>
        public DataView GetAll(int top)
        {
            db.comm.Parameters.Clear();

            string query = "SELECT * FROM (SELECT TOP " + top + " * FROM [lottery_info] ORDER BY open_time DESC) AS b ORDER BY open_time";

            return db.getDataView(query);
        }

        /// <summary>
        /// Lists the distinct days on which the type has draws. CONVERT style 23 cuts open_time to
        /// its yyyy-mm-dd text, DISTINCT keeps one row per day, and that text sorts in date order,
        /// so the newest day comes first.
        /// </summary>
        public DataTable GetBylottery_type(int lotteryType)
        {
            db.comm.Parameters.Clear();

            db.comm.Parameters.Add("@lottery_type", SqlDbType.NVarChar).Value = lotteryType;

            string query = "SELECT DISTINCT CONVERT(VARCHAR(100), open_time, 23) AS open_time FROM [lottery_info] WHERE lottery_type=@lottery_type ORDER BY open_time DESC";
            return db.getDataTable(query);
        }

        /// <summary>
        /// Returns every draw of the type with five columns, newest open_time first.
        /// </summary>
        public DataTable GetDataBy_lottery_type(int lotteryType)
        {
            db.comm.Parameters.Clear();

            db.comm.Parameters.Add("@lottery_type", SqlDbType.NVarChar).Value = lotteryType;

            string query = "SELECT id,lottery_type,open_number,expect_number,open_time FROM [lottery_info] WHERE lottery_type=@lottery_type ORDER BY open_time DESC";
            return db.getDataTable(query);
        }

        public DataTable GetDataBylottery_opentime(int lotteryType, DateTime? startOpenTime, DateTime? endOpenTime)
        {
            db.comm.Parameters.Clear();

            db.comm.Parameters.Add("@lottery_type", SqlDbType.NVarChar).Value = lotteryType;
            // The cast to object lets ?? combine a boxed nullable with DBNull.Value. An empty
            // DateTime? boxes to null and is replaced by DBNull.
            db.comm.Parameters.Add("@start_open_time", SqlDbType.DateTime).Value = (object)startOpenTime ?? DBNull.Value;
            db.comm.Parameters.Add("@end_open_time", SqlDbType.DateTime).Value = (object)endOpenTime ?? DBNull.Value;

            // The range takes the start and leaves out the end, so adjacent ranges never share a
            // draw. A null bound is sent as NULL, which no open_time matches.
            string query = "SELECT id,lottery_type,open_number,expect_number,open_time FROM [lottery_info] WHERE lottery_type=@lottery_type AND @start_open_time<=open_time AND open_time<@end_open_time ORDER BY open_time DESC";

            return db.getDataTable(query);
        }

        /// <summary>
        /// lottery_id is matched against the lottery_type column. count is written into the SQL
        /// text and selects the newest count draws by open_time.
        /// </summary>
        public DataTable QueryOpenNumberById(int lottery_id, int count)
        {
            db.comm.Parameters.Clear();

            db.comm.Parameters.Add("@lottery_type", SqlDbType.NVarChar).Value = lottery_id;

            string query = "SELECT top " + count + " id,lottery_type,open_number,expect_number,open_time FROM [lottery_info] WHERE lottery_type=@lottery_type ORDER BY open_time DESC";
            return db.getDataTable(query);
        }

        /// <summary>
        /// Uses the same half-open range as GetDataBylottery_opentime, start included and end left
        /// out. Here both bounds are required, and only the newest count rows are kept.
        /// </summary>
        public DataTable QueryOpenNumberByOpenTime(int lottery_Id, DateTime start_time, DateTime end_time, int count)
        {
            db.comm.Parameters.Clear();

            db.comm.Parameters.Add("@lottery_type", SqlDbType.NVarChar).Value = lottery_Id;
            db.comm.Parameters.Add("@start_open_time", SqlDbType.DateTime).Value = start_time;
            db.comm.Parameters.Add("@end_open_time", SqlDbType.DateTime).Value = end_time;

            string query = "SELECT top " + count + " id,lottery_type,open_number,expect_number,open_time FROM [lottery_info] WHERE lottery_type=@lottery_type AND @start_open_time<=open_time AND open_time<@end_open_time ORDER BY open_time DESC";

            return db.getDataTable(query);
        }

        /// <summary>
        /// 取得最近的开奖号码(在线投注大厅用)
        /// </summary>
        /// <returns></returns>
        public DataTable GetPopularLottery()
        {
            // ROW_NUMBER restarts for each lottery_type and orders by newest open_time, so rowId=1
            // keeps the latest draw of each of the four listed types. A type with no draws gives
            // no row.
            string query = "SELECT lottery_type,expect_number,open_number FROM\r\n            (SELECT ROW_NUMBER() OVER(PARTITION BY lottery_type ORDER BY open_time DESC) rowId,lottery_type,expect_number,open_number\r\n            FROM lottery_info WHERE lottery_type IN ('1', '10', '12', '20')) AS T WHERE rowId=1;";

            // The query has no parameters, but clearing still stops earlier bindings on the shared
            // command from being sent.
            db.comm.Parameters.Clear();

            return db.getDataTable(query);
        }
    }
}
