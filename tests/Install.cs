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

        /// <summary>Makes cas.db anew from the shipped schema and seed, as the build does.</summary>
        public static void FreshDatabase(string name = "cas.db")
        {
            foreach (string file in new[] { name, name + "-wal", name + "-shm" }) File.Delete(Path(file));
            var psi = new ProcessStartInfo("sh", "-c \"(echo \\\"PRAGMA key='" + Password + "';\\\"; cat cas.sql) | sqlcipher " + name + "\"")
            { WorkingDirectory = Dir, UseShellExecute = false, RedirectStandardOutput = true };
            using (var p = Process.Start(psi)) { p.StandardOutput.ReadToEnd(); p.WaitForExit(); }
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
