/*
 * Finds the newest SqlServer.dll built under stubs/SqlServer/bin and runs it with dotnet. It
 * passes SqlPort and the db folder. Start blocks until the process prints a line starting with
 * "listening". Dispose kills the process if it is still running. DbCollection ties the fixture to
 * every class marked [Collection("db")], and xUnit runs those classes one after another.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace ClsDatabase.Tests
{
    /// <summary>
    /// Starts the SQL Server stand-in (stubs/SqlServer) on the port that App.config names, with the
    /// schema of db/, once for every test of the "db" collection, and stops it at the end.
    /// </summary>
    public class Servers : IDisposable
    {
        /// <summary>
        /// Must agree with the port in App.config's connection string.
        /// </summary>
        public const int SqlPort = 14331;
        public static readonly string Root = FindRoot();
        private readonly Process sqlServer;

        public Servers()
        {
            string dll = Directory.GetFiles(Path.Combine(Root, "stubs", "SqlServer", "bin"), "SqlServer.dll", SearchOption.AllDirectories)
                .OrderByDescending(File.GetLastWriteTimeUtc).First();
            sqlServer = Start("dotnet", "\"" + dll + "\" " + SqlPort + " \"" + Path.Combine(Root, "db") + "\"");
        }

        /// <summary>
        /// Starts a program and waits for its "listening" line.
        /// </summary>
        public static Process Start(string file, string arguments)
        {
            Process process = Process.Start(new ProcessStartInfo(file, arguments)
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            });
            // Standard error is copied to this process's error stream as it arrives, so server
            // messages show in test output.
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) Console.Error.WriteLine(e.Data); };
            process.BeginErrorReadLine();
            string line;
            // Stops at the first line starting with "listening", or at end of stream if the
            // process exits first.
            while ((line = process.StandardOutput.ReadLine()) != null && !line.StartsWith("listening"))
            {
            }
            if (line == null)
            {
                throw new InvalidOperationException(file + " " + arguments + " ended before listening");
            }
            // Keeps reading stdout in the background, so the server does not block on a full
            // output pipe.
            new System.Threading.Thread(() => process.StandardOutput.ReadToEnd()) { IsBackground = true }.Start();
            return process;
        }

        private static string FindRoot()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the test binaries' folder to the one holding ClsDatabase.sln.
            while (!File.Exists(Path.Combine(dir, "ClsDatabase.sln")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            return dir;
        }

        public void Dispose()
        {
            // Kill is only called on a process that is still running.
            if (!sqlServer.HasExited)
            {
                sqlServer.Kill();
            }
        }
    }

    [CollectionDefinition("db")]
    public class DbCollection : ICollectionFixture<Servers>
    {
    }
}
