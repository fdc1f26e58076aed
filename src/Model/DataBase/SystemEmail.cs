/*
 * Entity for one row of the system_email table, holding a mail host, account, password, type and
 * use flag.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ClsDatabase.Model.DataBase
{
    /// <summary>
    /// 系统邮件
    /// </summary>
    [Serializable]
    [Table("system_email")]
    public class SystemEmail
    {
        public SystemEmail()
        { }
        #region Model
        /// <summary>
        /// 邮箱ID
        /// </summary>
        public string email_id { get; set; }
        public string email_type { get; set; }
        public string email_host { get; set; }
        public string email_account { get; set; }
        public string email_pwd { get; set; }
        /// <summary>
        /// Stored as a string, so its flag values are not limited by this class.
        /// </summary>
        public string is_use { get; set; }
        #endregion Model
    }
}
