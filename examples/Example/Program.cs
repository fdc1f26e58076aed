// Registers two members under one agent, reads one back and lists the agent's downline.
using System;
using System.Data;
using ClsDatabase;

namespace Example
{
    class Program
    {
        static void Main()
        {
            // The suffix is the time to the second, e.g. agent143005 at 14:30:05; runs in the same
            // second, or at that time on another day, reuse these ids.
            string agent = "agent" + DateTime.Now.ToString("HHmmss");
            CDBUser users = new CDBUser();
            users.AddUser(agent + "a", "H", agent, "pass-a", "1", 0.5, "1");
            users.AddUser(agent + "b", "H", agent, "pass-b", "1", 0.5, "1");

            // Row 0 is read without a check, so the lookup must find the row just added.
            DataView member = users.GetDataViewByUser_Id(agent + "a");
            Console.WriteLine("member {0}: type {1}, up {2}", member[0]["user_id"], member[0]["user_type"], member[0]["user_up"]);

            Console.WriteLine("downline of {0}:", agent);
            foreach (DataRow row in users.GetSelfUserByUserup(agent).Rows)
            {
                Console.WriteLine("  {0} registered {1}", row["user_id"], row["date_time"]);
            }
        }
    }
}
