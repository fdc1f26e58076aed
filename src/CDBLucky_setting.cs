/*
 * Manages lucky_setting rows, which are the prize definitions. Lookups return the first matching
 * DataRow or null. Add, update and delete first run such a lookup and return "fail" when it rules
 * the call out; otherwise they return "success". lucky_no is checked for duplicates on add, while
 * update and delete find rows by lucky_id. Each method clears the shared command's parameters
 * before binding its own.
 */
using System.Data.SqlClient;
using System.Data;

namespace ClsDatabase
{
    public class CDBLucky_setting
    {
        public taltanor.system.manageDB db = new taltanor.system.manageDB();

        public DataTable loadLockySettings()
        {
            // Only active settings with status '1' are returned, sorted by lucky_no.
            string sql = "select * from lucky_setting where lucky_status='1' order by lucky_no ";
            db.comm.Parameters.Clear();
            return db.getDataTable(sql);
        }

        public DataRow loadLuckySetting4No(string luckyNo) {
            // There is no order by, so if lucky_no were duplicated, which row is returned would
            // not be fixed.
            string sql = "select top 1 * from lucky_setting where lucky_no=@luckyNo ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyNo", luckyNo);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        public DataRow loadLuckySetting4Id(string luckyId) {
            string sql = "select top 1 * from lucky_setting where lucky_id=@luckyId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyId", luckyId);
            DataTable dt = db.getDataTable(sql);
            if (dt != null && dt.Rows.Count > 0)
            {
                return dt.Rows[0];
            }
            return null;
        }

        /// <summary>
        /// An existing lucky_no makes the call return "fail" with nothing inserted. The lookup and
        /// the insert are separate statements, and luckyId comes from the caller.
        /// </summary>
        public string addLockySetting(LuckySetting luckySetting) {
            DataRow dr = loadLuckySetting4No(luckySetting.luckyNo);
            if (dr != null) {
                return "fail";
            }

            string sql = "insert into lucky_setting(lucky_id, lucky_no, lucky_type, lucky_money, lucky_name, lucky_content, lucky_desc, lucky_num, lucky_status) "
                            + "values( @luckyId, @luckyNo, @luckyType, @luckyMoney, @luckyName, @luckyContent, @luckyDesc, @luckyNum, @luckyStatus)";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyId", luckySetting.luckyId);
            db.comm.Parameters.AddWithValue("@luckyNo", luckySetting.luckyNo);
            db.comm.Parameters.AddWithValue("@luckyType", luckySetting.luckyType);
            db.comm.Parameters.AddWithValue("@luckyMoney", luckySetting.luckyMoney);
            db.comm.Parameters.AddWithValue("@luckyName", luckySetting.luckyName);
            db.comm.Parameters.AddWithValue("@luckyContent", luckySetting.luckyContent);
            db.comm.Parameters.AddWithValue("@luckyDesc", luckySetting.luckyDesc);
            db.comm.Parameters.AddWithValue("@luckyNum",  luckySetting.luckyNum);
            db.comm.Parameters.AddWithValue("@luckyStatus", luckySetting.luckyStatus);
            db.excuteSQL(sql);
            return "success";
        }

        public string updateLuckySetting(LuckySetting luckySetting) {
            DataRow dr = loadLuckySetting4Id(luckySetting.luckyId);
            if (dr == null) {
                return "fail";
            }

            // lucky_no is not in the SET list, so an update keeps the setting's number.
            string sql = "update lucky_setting set lucky_name=@luckyName,lucky_type=@luckyType, lucky_money=@luckyMoney, lucky_content=@luckyContent, lucky_desc=@luckyDesc, lucky_num=@luckyNum, lucky_status=@luckyStatus where lucky_id=@luckyId";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyId", luckySetting.luckyId);
            db.comm.Parameters.AddWithValue("@luckyName", luckySetting.luckyName);
            db.comm.Parameters.AddWithValue("@luckyType", luckySetting.luckyType);
            db.comm.Parameters.AddWithValue("@luckyMoney", luckySetting.luckyMoney);
            db.comm.Parameters.AddWithValue("@luckyContent", luckySetting.luckyContent);
            db.comm.Parameters.AddWithValue("@luckyDesc", luckySetting.luckyDesc);
            db.comm.Parameters.AddWithValue("@luckyNum", luckySetting.luckyNum);
            db.comm.Parameters.AddWithValue("@luckyStatus", luckySetting.luckyStatus);

            db.excuteSQL(sql);
            return "success";

        }

        public string deleteLuckySetting(string luckyId) {
            // Deleting an unknown id returns "fail" and runs no delete.
            DataRow dr = loadLuckySetting4Id(luckyId);
            if (dr == null)
            {
                return "fail";
            }

            string sql = "delete from lucky_setting where lucky_id=@luckyId ";
            db.comm.Parameters.Clear();
            db.comm.Parameters.AddWithValue("@luckyId", luckyId);
            db.excuteSQL(sql);
            return "success";
        }

    }

    /// <summary>
    /// Carries every lucky_setting column as a string, including luckyNum and luckyMoney. Those
    /// strings are bound as they are in the insert and update.
    /// </summary>
    public class LuckySetting
    {
        /// <summary>
        /// 序号Id
        /// </summary>
        public string luckyId { get; set; }
        /// <summary>
        /// 序列号
        /// </summary>
        public string luckyNo { get; set; }
        /// <summary>
        /// 加好类型
        /// </summary>
        public string luckyType { get; set; }
        /// <summary>
        /// 抽奖名称
        /// </summary>
        public string luckyName { get; set; }
        /// <summary>
        /// 抽奖内容
        /// </summary>
        public string luckyContent { get; set; }
        /// <summary>
        /// 抽奖简介
        /// </summary>
        public string luckyDesc { get; set; }
        /// <summary>
        /// 奖项数量
        /// </summary>
        public string luckyNum { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public string luckyStatus { get; set; }

        /// <summary>
        /// 抽奖金额
        /// </summary>
        public string luckyMoney { get; set; }
    }
}
