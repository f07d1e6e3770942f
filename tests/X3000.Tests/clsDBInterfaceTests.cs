/*
 * Tests clsDBInterface on a new database for each test, since xUnit builds the class anew for each
 * test and calls Dispose after it.
 */
using System.Data;
using Npgsql;
using X3000_DB_Interface;
using Xunit;

namespace X3000.Tests
{
    public class clsDBInterfaceTests : System.IDisposable
    {
        private readonly clsTestDatabase db = new clsTestDatabase();
        private readonly clsDBInterface dbif;

        public clsDBInterfaceTests()
        {
            dbif = new clsDBInterface(db.ConnectionString);
        }

        public void Dispose()
        {
            dbif.Close();
            db.Dispose();
        }

        [Fact]
        public void FillDataTable_ReadsTheRows_AndTheCapStopsThem()
        {
            const string sSql = "SELECT i, 'Zeile ' || i AS s FROM generate_series(1, 5) AS i ORDER BY i";
            DataTable dtTable = new DataTable();

            dbif.FillDataTable(dtTable, sSql);
            Assert.Equal(5, dtTable.Rows.Count);
            Assert.Equal("Zeile 3", dtTable.Rows[2]["s"]);

            // Fill adds to existing rows, so the table is emptied before the capped read.
            dtTable.Clear();
            dbif.FillDataTable(dtTable, sSql, 2);
            Assert.Equal(2, dtTable.Rows.Count);
            // The cap of 2 keeps the rows with i = 1 and 2.
            Assert.Equal(2, dtTable.Rows[1]["i"]);
        }

        [Fact]
        public void cmdExecuteNonQuery_ChangesRows_AndReturnsTheirCount()
        {
            dbif.cmdExecuteNonQuery("CREATE TABLE t (i integer)");
            Assert.Equal(4, dbif.cmdExecuteNonQuery("INSERT INTO t SELECT generate_series(1, 4)"));
            // Of the four rows, i = 2, 3 and 4 match, so the count is 3.
            Assert.Equal(3, dbif.cmdExecuteNonQuery("UPDATE t SET i = 0 WHERE i > 1"));

            DataTable dtTable = new DataTable();
            dbif.FillDataTable(dtTable, "SELECT count(*) FROM t WHERE i = 0");
            // count(*) is bigint in Postgres, so the cell holds a long.
            Assert.Equal(3L, dtTable.Rows[0][0]);
        }

        [Fact]
        public void RejectedStatement_AndUnreachableServer_ThrowPsqlException()
        {
            PsqlException ex = Assert.Throws<PsqlException>(() => dbif.cmdExecuteNonQuery("UPDATE gibtsnicht SET i = 1"));
            Assert.Contains("gibtsnicht", ex.Message);
            // A statement the server rejects comes back wrapped, with the driver's
            // PostgresException inside.
            Assert.IsAssignableFrom<PostgresException>(ex.InnerException);

            // A failed connection attempt on port 1 is wrapped the same way.
            clsDBInterface dbifOhneServer = new clsDBInterface("Host=127.0.0.1;Port=1;Username=postgres");
            Assert.Throws<PsqlException>(() => dbifOhneServer.FillDataTable(new DataTable(), "SELECT 1"));
        }
    }
}
