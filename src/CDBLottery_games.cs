/*
 * Reads odds rows from the lottery_games table, filtered by template code and lottery pan, and
 * returns them as DataViews in bet_id order. Each query method first clears the parameters of the
 * one command in the db field, then adds its own and runs the SQL through manageDB, so a call's
 * parameters exist only for that call. GetByTemplate turns a comma-separated games list into one
 * parameter per item. getLHCTemplate builds on it to turn the pan "A" rows into a bet_id-to-odds
 * map.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using System.Data.SqlClient;
using taltanor.system;

namespace ClsDatabase
{
    public class CDBLottery_games
    {
        /// <summary>
        /// Shared by all methods here; each call clears and refills db.comm.Parameters before
        /// running, so the command carries only the current query's parameters.
        /// </summary>
        public manageDB db = new manageDB();

        public DataView GetByTemplate_code(string template_code, string lottery_pan)
        {
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.AddWithValue("@template_code", template_code);
            this.db.comm.Parameters.AddWithValue("@lottery_pan", lottery_pan);

            string sql = @"SELECT [id],[bet_id],[bet_subid],[bet_name],[bet_subname],[bet_peilv],[lottery_pan],[games],template_code,return_point_percent
                     FROM [lottery_games] where template_code=@template_code and lottery_pan=@lottery_pan order by bet_id asc";

            return this.db.getDataView(sql);
        }

        /// <summary>
        /// Returns the same columns as the two-argument GetByTemplate_code, limited to rows whose
        /// is_lm is '1'.
        /// </summary>
        public DataView GetByTemplate_codeLM(string template_code, string lottery_pan)
        {
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.AddWithValue("@template_code", template_code);
            this.db.comm.Parameters.AddWithValue("@lottery_pan", lottery_pan);

            string sql = @"SELECT [id],[bet_id],[bet_subid],[bet_name],[bet_subname],[bet_peilv],[lottery_pan],[games],template_code,return_point_percent
                     FROM [lottery_games] where template_code=@template_code and lottery_pan=@lottery_pan and is_lm='1' order by bet_id asc";

            return this.db.getDataView(sql);
        }

        /// <summary>
        /// 通过玩法模板代码以及
        /// </summary>
        /// <param name="template_code">玩法模板代码</param>
        /// <param name="games">玩法左侧大分类</param>
        /// <param name="lottery_pan">哪个盘口的赔率</param>
        /// <returns>赔率信息</returns>
        public DataView GetByTemplate_code(string template_code, string games, string lottery_pan)
        {
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.AddWithValue("@template_code", template_code);
            this.db.comm.Parameters.AddWithValue("@games", games);
            this.db.comm.Parameters.AddWithValue("@lottery_pan", lottery_pan);

            // games is matched to a single value, so ordering by games and then bet_id comes out
            // in bet_id order.
            string sql = @"SELECT [id],[bet_id],[bet_subid],[bet_name],[bet_subname],[bet_peilv],[lottery_pan],[games],template_code,return_point_percent
                     FROM [lottery_games] WHERE template_code=@template_code and games=@games AND lottery_pan=@lottery_pan order by games,bet_id";

            return this.db.getDataView(sql);
        }

        public DataView GetByTemplate(string template_code,string games,string lottery_pan)
        {
            this.db.comm.Parameters.Clear();
            this.db.comm.Parameters.AddWithValue("@template_code", template_code);
            this.db.comm.Parameters.AddWithValue("@lottery_pan", lottery_pan);
            StringBuilder sb = new StringBuilder();

            int index = 0;
            // Each comma-separated item gets its own numbered parameter; "x,y" yields @games0 and
            // @games1 and the clause IN (@games0,@games1). An empty games string still yields one
            // item, so @games0 is bound to empty text.
            foreach (string item in games.Split(','))
            {
                string paramName = "@games" + index++;
                sb.AppendFormat("{0},", paramName);
                this.db.comm.Parameters.AddWithValue(paramName, item);
            }
            // Trim removes the trailing comma that the loop's "{0}," format leaves after the last
            // parameter name.
            string sql = @"SELECT [id],[bet_id],[bet_subid],[bet_name],[bet_subname],[bet_peilv],[lottery_pan],[games],template_code,return_point_percent FROM [lottery_games]
                      WHERE template_code=@template_code AND lottery_pan=@lottery_pan AND games IN (" + sb.ToString().Trim(',') + ") ORDER BY bet_id ASC";
            return this.db.getDataView(sql);
        }

        public Dictionary<string, string> getLHCTemplate(string templateCode, string games) {
            Dictionary<string, string> dict = new Dictionary<string, string>();
            // The pan is always "A"; bet_id becomes the key and bet_peilv the value, both as text.
            foreach (DataRow dataRow in GetByTemplate(templateCode, games, "A").Table.Rows)
            {
                // Dictionary.Add throws if the same bet_id appears in two rows of the result.
                dict.Add(dataRow["bet_id"].ToString(), dataRow["bet_peilv"].ToString());
            }
            return dict;
        }    
    }
}
