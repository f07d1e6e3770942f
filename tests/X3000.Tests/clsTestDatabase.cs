using System;
using System.IO;
using Npgsql;

namespace X3000.Tests
{
    // A database of its own on the test server (X3000_TEST_SERVER), dropped again at the end.
    public sealed class clsTestDatabase : IDisposable
    {
        public static readonly string sServer = Environment.GetEnvironmentVariable("X3000_TEST_SERVER") ?? "Host=127.0.0.1;Port=5432;Username=postgres";

        public readonly string sName = "x3000_test_" + Guid.NewGuid().ToString("N");

        public clsTestDatabase()
        {
            Admin($"CREATE DATABASE {sName}");
        }

        public string ConnectionString => $"{sServer};Database={sName}";

        public void Dispose()
        {
            Admin($"DROP DATABASE {sName} WITH (FORCE)");
        }

        // A new folder, with a DATENBANK.INI of these lines where they are given.
        public static string Folder(params string[] aIniLines)
        {
            string sFolder = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"))).FullName;
            if (aIniLines.Length > 0) File.WriteAllLines(Path.Combine(sFolder, "DATENBANK.INI"), aIniLines);
            return sFolder;
        }

        private static void Admin(string sSql)
        {
            using (NpgsqlConnection conn = new NpgsqlConnection(sServer + ";Database=postgres"))
            using (NpgsqlCommand cmd = new NpgsqlCommand(sSql, conn))
            {
                conn.Open();
                cmd.ExecuteNonQuery();
            }
        }
    }
}
