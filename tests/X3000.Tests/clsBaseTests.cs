/*
 * Integration tests of clsBase against throwaway Postgres databases, each with its own temporary
 * folder for DATENBANK.INI and KALOG999.LOG. They cover a successful schema check with reads
 * through DBIF, the -6 result while the lock is held elsewhere, failures from a missing server or
 * missing settings, and which connection string each mode and database number uses.
 */
using System;
using System.Data;
using System.IO;
using Npgsql;
using X3000_Base;
using X3000_DB_Interface;
using Xunit;

namespace X3000.Tests
{
    public class clsBaseTests
    {
        private static object Scalar(clsDBInterface dbif, string sSql)
        {
            DataTable dtTable = new DataTable();
            dbif.FillDataTable(dtTable, sSql);
            return dtTable.Rows[0][0];
        }

        [Fact]
        public void OpenDatabase_CreatesTheTables_AndDBIFReadsThem()
        {
            using (clsTestDatabase db = new clsTestDatabase())
            {
                string sFolder = clsTestDatabase.Folder("ConnectionString=" + db.ConnectionString);
                clsBase _Base = new clsBase("999", 1, sFolder);
                _Base.OpenDatabase(1);
                Assert.Equal(0, _Base.ErrorNumber);

                // These inserts work only if the schema script created both tables.
                _Base.DBIF.cmdExecuteNonQuery("INSERT INTO kaprsql VALUES ('g1', '2026-12-13', 7)");
                _Base.DBIF.cmdExecuteNonQuery("INSERT INTO kaprzlqusql VALUES ('g1', 1, 'BAR', 4), ('g1', 2, 'CC', 0)");

                // The next start checks the same database again, on a new connection.
                clsBase baseNochmal = new clsBase("999", 1, sFolder);
                // Succeeds although _Base.DBIF is still open on the session that took the lock,
                // because OpenDatabase unlocked it after the script; the script also runs again
                // over existing tables.
                baseNochmal.OpenDatabase(1);
                Assert.Equal(0, baseNochmal.ErrorNumber);

                DataTable dtPr = new DataTable();
                baseNochmal.DBIF.FillDataTable(dtPr, "SELECT prdatum, prrenr FROM kaprsql JOIN kaprzlqusql ON prguid = przlquguid WHERE przlquart = 'CC'");
                Assert.Equal(7, dtPr.Rows[0]["prrenr"]);
                // The date column comes back as text through ToString and is read by DatumParsen
                // with the current culture.
                Assert.Equal(new DateTime(2026, 12, 13), baseNochmal.help.DatumParsen(dtPr.Rows[0]["prdatum"].ToString()));
                Assert.Equal(DateTime.MinValue, baseNochmal.help.DatumParsen("kein Datum"));
                baseNochmal.DBIF.Close();
                _Base.DBIF.Close();
            }
        }

        [Fact]
        public void OpenDatabase_GivesMinus6_WhileAnotherConnectionHoldsTheLock()
        {
            using (clsTestDatabase db = new clsTestDatabase())
            using (NpgsqlConnection conn = new NpgsqlConnection(db.ConnectionString))
            {
                conn.Open();
                // Takes the same key as clsBase's lock on a separate session and holds it until
                // conn is disposed.
                new NpgsqlCommand("SELECT pg_try_advisory_lock(3000999)", conn).ExecuteScalar();

                clsBase _Base = new clsBase("999", 1, clsTestDatabase.Folder("ConnectionString=" + db.ConnectionString));
                _Base.OpenDatabase(1);

                Assert.Equal(-6, _Base.ErrorNumber);
                Assert.Null(_Base.DBIF);
                // to_regclass gives NULL, so the schema script never ran.
                Assert.Null(new NpgsqlCommand("SELECT to_regclass('kaprsql')", conn).ExecuteScalar() as string);
            }
        }

        /// <summary>
        /// The three cases: nothing listens on port 1 (driver error), only the OFF key in mode 1
        /// (empty connection string), and no INI file at all.
        /// </summary>
        [Theory]
        [InlineData("ConnectionString=Host=127.0.0.1;Port=1;Username=postgres")]
        [InlineData("ConnectionStringOFF=Host=127.0.0.1;Port=1;Username=postgres")]
        [InlineData(null)]
        public void OpenDatabase_Fails_WithoutServerOrSettings(string sIniLine)
        {
            string sFolder = sIniLine == null ? clsTestDatabase.Folder() : clsTestDatabase.Folder(sIniLine);
            clsBase _Base = new clsBase("999", 1, sFolder);
            _Base.OpenDatabase(1);

            Assert.True(_Base.ErrorNumber < 0 && _Base.ErrorNumber != -6);
            Assert.NotEmpty(_Base.ErrorMessage);
            // The message reaches the log file even without an INI file, because help is created
            // first.
            Assert.Contains(_Base.ErrorMessage, File.ReadAllText(Path.Combine(sFolder, "KALOG999.LOG")));
        }

        [Fact]
        public void OfflineMode_AndOpenDatabase2_OpenConnectionStringOFF()
        {
            using (clsTestDatabase db = new clsTestDatabase())
            using (clsTestDatabase dbOff = new clsTestDatabase())
            {
                string sFolder = clsTestDatabase.Folder("ConnectionString=" + db.ConnectionString, "ConnectionStringOFF=" + dbOff.ConnectionString);

                clsBase _Base = new clsBase("999", 1, sFolder);
                _Base.OpenDatabase(1);
                _Base.OpenDatabase(2);
                Assert.Equal(0, _Base.ErrorNumber);
                // Mode 1 keeps database 1 as DBIF, and opening database 2 leaves DBIF as it was.
                Assert.Equal(db.sName, Scalar(_Base.DBIF, "SELECT current_database()"));
                // The offline database got the schema too, although its connection was closed
                // after the check.
                Assert.Equal("kaprzlqusql", Scalar(new clsDBInterface(dbOff.ConnectionString), "SELECT to_regclass('kaprzlqusql')::text"));
                _Base.DBIF.Close();

                // In mode 2, database 1 also maps to ConnectionStringOFF.
                clsBase baseOffline = new clsBase("999", 2, sFolder);
                baseOffline.OpenDatabase(1);
                Assert.Equal(0, baseOffline.ErrorNumber);
                Assert.Equal(dbOff.sName, Scalar(baseOffline.DBIF, "SELECT current_database()"));
                baseOffline.DBIF.Close();
            }
        }
    }
}
