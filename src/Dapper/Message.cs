/*
 * Maps one row of the message table to a serializable class whose property names match its column
 * names.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace ClsDatabase.Dapper
{
    /// <summary>
    /// The Table attribute gives the table name that this class stands for.
    /// </summary>
    [Serializable]
    [Table("message")]
    public class Message
    {
        public int id { get; set; }

        public int company_id { get; set; }

        public String user_id { get; set; }

        public int message_type { get; set; }

        public string message_title { get; set; }

        public string message_content { get; set; }

        public DateTime date_time { get; set; }
    }
}
