// Stand-in for Microsoft SQL Server, which these machines lack. It speaks just enough TDS 7.4 on
// 127.0.0.1 for the project's calls (see TdsSession) and runs the SQL on SQLite (see SqlEngine).
// Usage: SqlServer.exe <port> [schema.sql ...]; each schema file is split at GO lines and run at
// start on a new, empty database file.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;

namespace SqlServerStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            string file = Path.Combine(Path.GetTempPath(), "sqlserver-standin-" + port + ".db");
            foreach (var path in new[] { file, file + "-wal", file + "-shm" })
                File.Delete(path);
            string connectionString = "Data Source=" + file;

            using (var engine = new SqlEngine(connectionString))
            {
                // Write-ahead logging lets readers go on while another connection writes.
                engine.ExecuteBatch("PRAGMA journal_mode=WAL", null, result => { });
                for (int i = 1; i < args.Length; i++)
                    foreach (var batch in Regex.Split(File.ReadAllText(args[i]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                        engine.ExecuteBatch(batch, null, result => { });
            }

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:" + port);
            while (true)
            {
                var client = listener.AcceptTcpClient();
                new Thread(() => new TdsSession(client, connectionString).Run()) { IsBackground = true }.Start();
            }
        }
    }
}
