using System;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using taltanor.system;

namespace ClsDatabase.Tests
{
    /// <summary>
    /// Test data: unique keys, since all tests share one database a run, and rows written through
    /// manageDB where the library has no insert of its own.
    /// </summary>
    static class TestData
    {
        public static string Unique(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 12);
        }

        // Runs one statement with @p0, @p1, ... bound; a null binds as NULL.
        public static void Exec(string connString, string sql, params object[] values)
        {
            manageDB db = new manageDB { connString = connString };
            for (int i = 0; i < values.Length; i++)
            {
                db.comm.Parameters.AddWithValue("@p" + i, values[i] ?? DBNull.Value);
            }
            db.excuteSQL(sql);
        }

        // Runs step(0) to step(count - 1), up to eight at once.
        public static void Race(int count, Action<int> step)
        {
            Parallel.For(0, count, new ParallelOptions { MaxDegreeOfParallelism = 8 }, step);
        }

        // A column's values as text, in row order.
        public static string[] Col(DataTable dt, string column)
        {
            return dt.Rows.Cast<DataRow>().Select(r => r[column].ToString()).ToArray();
        }
    }
}
