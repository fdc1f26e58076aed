/*
 * Entity for one row of the message table, recording which company and user posted a message, its
 * type key, title, body and time.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ClsDatabase.Model.DataBase
{
    /// <summary>
    /// 用户留言
    /// </summary>
    [Serializable]
    [Table("message")]
    public class Message
    {
        public Message()
        { }
        #region Model
        public int id { set; get; }

        public int company_id { set; get; }

        public string user_id { set; get; }
        /// <summary>
        /// 用户留言类型主键
        /// </summary>
        public int message_type { set; get; }
        public string message_title { set; get; }
        public string message_content { set; get; }
        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime date_time { set; get; }
        #endregion Model
    }
}
