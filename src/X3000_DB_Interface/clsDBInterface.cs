/*
 * Runs SQL on one Npgsql connection, opened on first use, and rethrows driver errors as
 * PsqlException.
 */
using System;
using System.Data;
using Npgsql;

namespace X3000_DB_Interface
{
    public class clsDBInterface
    {
        private readonly NpgsqlConnection conn;

        public clsDBInterface(string sConnectionString)
        {
            conn = new NpgsqlConnection(sConnectionString);
        }

        public void FillDataTable(DataTable dtTable, string sSql)
        {
            FillDataTable(dtTable, sSql, 0);
        }

        // iMaxRows 0 reads all rows.
        public void FillDataTable(DataTable dtTable, string sSql, int iMaxRows)
        {
            // Fill starts at record 0 and reads at most iMaxRows; for example, 2 on five rows adds
            // the first two. Rows are added to whatever the table already holds.
            Execute(sSql, cmd => new NpgsqlDataAdapter(cmd).Fill(0, iMaxRows, dtTable));
        }

        public int cmdExecuteNonQuery(string sSql)
        {
            return Execute(sSql, cmd => cmd.ExecuteNonQuery());
        }

        public void Close()
        {
            conn.Close();
        }

        // One connection serves all calls, so session state such as an advisory lock lasts
        // until Close.
        private int Execute(string sSql, Func<NpgsqlCommand, int> function)
        {
            try
            {
                // This also reopens the connection after Close, so the object stays usable.
                if (conn.State != ConnectionState.Open) conn.Open();
                using (NpgsqlCommand cmd = new NpgsqlCommand(sSql, conn))
                {
                    return function(cmd);
                }
            }
            catch (NpgsqlException ex)
            {
                // Exceptions of other types pass through unwrapped.
                throw new PsqlException(ex.Message, ex);
            }
        }
    }
}
