/*
 * Describes one system_email row, an email account with its identifier, type, host, login,
 * password and a use flag.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ClsDatabase.Dapper
{
    [Serializable]
    [Table("system_email")]
    public class SystemEmail
    {
        public String email_id { get; set; }

        public String email_type { get; set; }

        public string email_host { get; set; }

        public string email_account { get; set; }

        public string email_pwd { get; set; }

        /// <summary>
        /// The flag is text, not a bool.
        /// </summary>
        public string is_use { get; set; }

    }

}
