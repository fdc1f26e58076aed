/*
 * Writes and reads draw results in lottery_games_value, one row per lottery type, expect number
 * and games code, holding the open number and the result value. The int overload of Add formats
 * the value and hands it to the string overload, which does the insert. GetByLottery reads the
 * rows of one draw back. Both clear the shared command's parameters before binding their own.
 */
using System.Data.SqlClient;
using System.Data;
using taltanor.system;

namespace ClsDatabase
{
    /// <summary>
    /// 开奖结果处理类
    /// </summary>
    public class CDBLottery_games_value
    {
        public manageDB db = new manageDB();

        /// <summary>
        /// 添加数字开奖数据
        /// </summary>
        /// <param name="lottery_type"></param>
        /// <param name="expect_number"></param>
        /// <param name="open_number"></param>
        /// <param name="games"></param>
        /// <param name="games_value"></param>
        public void Add(int lottery_type, string expect_number, string open_number,
            string games, int games_value) {
                // Delegates with the value's decimal text, so an int result is never null and
                // always reaches the insert.
                this.Add(lottery_type, expect_number, open_number, games, games_value.ToString());
        }

        /// <summary>
        /// 添加开奖数据
        /// </summary>
        /// <param name="lottery_type">彩种</param>
        /// <param name="expect_number">期数</param>
        /// <param name="games">玩法编码</param>
        /// <param name="games_value">结果编号</param>
        public void Add(int lottery_type, string expect_number, string open_number, string games, string games_value)
        {
            // A null result value makes the call a no-op: no row is inserted and no error is
            // raised.
            if (games_value == null)
            {
                return;
            }

            // date_time comes from the database server's getDate(), not from the application's
            // clock.
            string sql = @"INSERT INTO [lottery_games_value]
           ([lottery_type]
           ,[expect_number]
            ,[open_number]
           ,[games]
           ,[games_value]
           ,[date_time])
     VALUES
           (@lottery_type
           ,@expect_number
            ,@open_number
           ,@games
           ,@games_value
           ,getDate())
";
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.AddWithValue("@lottery_type", lottery_type);
            this.db.comm.Parameters.AddWithValue("@expect_number", expect_number);
            this.db.comm.Parameters.AddWithValue("@open_number", open_number);
            this.db.comm.Parameters.AddWithValue("@games", games);
            this.db.comm.Parameters.AddWithValue("@games_value", games_value);
            this.db.excuteSQL(sql);
        }

        /// <summary>
        /// 通过彩种编号和期数编号查询开奖记录
        /// </summary>
        /// <param name="lottery_type">彩种编号</param>
        /// <param name="expect_number">期数编号</param>
        /// <returns>开奖数据</returns>
        public DataView GetByLottery(int lottery_type, string expect_number)
        {
            // Returns only the games and games_value pairs of the one draw, ordered by games; the
            // view is empty when the draw has no rows.
            string sql = @"SELECT [games]
      ,[games_value]
  FROM [lottery_games_value]
 where lottery_type=@lottery_type and expect_number=@expect_number order by games";
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.AddWithValue("@lottery_type", lottery_type);
            this.db.comm.Parameters.AddWithValue("@expect_number", expect_number);
            return this.db.getDataView(sql);
        }      
    }
}
