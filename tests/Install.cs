using System;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;

namespace CallAccounting.Tests
{
    /// <summary>
    /// The test output folder stands for the install folder: the code under test finds cas.db,
    /// Limitation.ini and CAS.DAT beside the test assembly, as it does beside its exe.
    /// </summary>
    public static class Install
    {
        public static readonly string Dir = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('/');
        public const string Password = "1234";

        public static string Path(string name) { return System.IO.Path.Combine(Dir, name); }

        /// <summary>
        /// Makes cas.db anew from the shipped schema and seed, as the build does. An existing file
        /// is emptied in place, not deleted: connections of this process (and a running web host)
        /// may still hold it and its write-ahead log.
        /// </summary>
        public static void FreshDatabase(string name = "cas.db")
        {
            if (!File.Exists(Path(name)))
            {
                var psi = new ProcessStartInfo("sh", "-c \"(echo \\\"PRAGMA key='" + Password + "';\\\"; cat cas.sql) | sqlcipher " + name + "\"")
                { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true };
                using (var p = Process.Start(psi)) { p.StandardOutput.ReadToEnd(); p.WaitForExit(); }
                return;
            }
            using (var conn = Open(name))
            {
                var tables = new System.Collections.Generic.List<string>();
                using (var cmd = new SQLiteCommand("SELECT name FROM sqlite_master WHERE type = 'table' AND name NOT LIKE 'sqlite_%'", conn))
                using (var reader = cmd.ExecuteReader())
                    while (reader.Read()) tables.Add(reader.GetString(0));
                foreach (string table in tables)
                    using (var cmd = new SQLiteCommand("DROP TABLE " + table, conn)) cmd.ExecuteNonQuery();
                using (var cmd = new SQLiteCommand(File.ReadAllText(Path("cas.sql")), conn)) cmd.ExecuteNonQuery();
            }
        }

        public static SQLiteConnection Open(string name = "cas.db")
        {
            var conn = new SQLiteConnection("Data Source=" + Path(name));
            conn.SetPassword(Password);
            conn.Open();
            return conn;
        }

        public static int Execute(string sql, params object[] values)
        {
            using (var conn = Open())
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                return cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(string sql, params object[] values)
        {
            using (var conn = Open())
            using (var cmd = new SQLiteCommand(sql, conn))
            {
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                return cmd.ExecuteScalar();
            }
        }
    }
}
