/*
 * Reads two connection strings from DATENBANK.INI in the given folder and checks a database by
 * running the embedded schema.sql script under a Postgres advisory lock. The constructor only
 * parses the file. OpenDatabase picks the string by database number and mode, takes the lock, runs
 * the script, releases the lock and keeps the connection as DBIF for database 1. Failures are
 * reported through ErrorNumber and ErrorMessage rather than thrown, and are written to help.log.
 */
using System;
using System.Data;
using System.IO;
using X3000_DB_Interface;
using X3000_Log;

namespace X3000_Base
{
    public class clsBase
    {
        // Key of the advisory lock that lets the database check run at one workstation at a time.
        private const long lCheckLock = 3000999;

        private readonly int iModus;
        private readonly string sIniFile;
        private readonly string sConnectionString = string.Empty;

        public string ConnectionStringOFF = string.Empty;
        public clsHelp help;
        public clsDBInterface DBIF;
        public int ErrorNumber;
        public string ErrorMessage = string.Empty;

        // iModus 1 works on ConnectionString, 2 on ConnectionStringOFF.
        public clsBase(string sKasse, int iModus, string sDirectory)
        {
            this.iModus = iModus;
            // Created before the INI check, so OpenDatabase can still log when the file is
            // missing.
            help = new clsHelp(sKasse, sDirectory);
            sIniFile = Path.Combine(sDirectory, "DATENBANK.INI");
            if (!File.Exists(sIniFile)) return;

            // A key given twice keeps its last value, and lines without '=' are skipped.
            foreach (string sLine in File.ReadAllLines(sIniFile))
            {
                int iPos = sLine.IndexOf('=');
                if (iPos < 0) continue;
                string sKey = sLine.Substring(0, iPos).Trim();
                if (sKey == "ConnectionString") sConnectionString = sLine.Substring(iPos + 1).Trim();
                if (sKey == "ConnectionStringOFF") ConnectionStringOFF = sLine.Substring(iPos + 1).Trim();
            }
        }

        // Database 1 is the one of the mode, database 2 always the offline one; only database 1
        // becomes DBIF.
        public void OpenDatabase(int iDB)
        {
            ErrorNumber = 0;
            ErrorMessage = string.Empty;
            // Example: mode 1 with iDB 1 uses ConnectionString; mode 2 with iDB 1, or iDB 2 in any
            // mode, uses ConnectionStringOFF.
            string sConnection = iDB == 1 && iModus == 1 ? sConnectionString : ConnectionStringOFF;
            clsDBInterface dbif = null;

            try
            {
                if (!File.Exists(sIniFile)) throw new FileNotFoundException($"Datei {sIniFile} nicht gefunden");
                if (sConnection == string.Empty) throw new InvalidDataException($"Kein ConnectionString für Datenbank {iDB} in {sIniFile}");

                dbif = new clsDBInterface(sConnection);
                DataTable dtLock = new DataTable();
                dbif.FillDataTable(dtLock, $"SELECT pg_try_advisory_lock({lCheckLock})");
                // False means another session holds the lock; the result is then -6 with an empty
                // message and no log line.
                if (!(bool)dtLock.Rows[0][0])
                {
                    dbif.Close();
                    ErrorNumber = -6;
                    return;
                }

                using (StreamReader reader = new StreamReader(typeof(clsBase).Assembly.GetManifestResourceStream("X3000_Base.schema.sql")))
                {
                    dbif.cmdExecuteNonQuery(reader.ReadToEnd());
                }
                // The unlock must run on the same session that took the lock, which works because
                // clsDBInterface keeps one connection open between calls.
                dbif.cmdExecuteNonQuery($"SELECT pg_advisory_unlock({lCheckLock})");

                if (iDB == 1) DBIF = dbif;
                else dbif.Close();
            }
            catch (Exception ex)
            {
                dbif?.Close();
                // -2 for errors from the database driver, -1 for anything else, such as a missing
                // INI file or an empty connection string.
                ErrorNumber = ex is PsqlException ? -2 : -1;
                ErrorMessage = $"Datenbank {iDB}: {ex.Message}";
                help.log.Logfiles_write(clsLog.enumTabellen._unbekannt, ErrorMessage, clsLog.enumLogModus.Normal);
            }
        }
    }
}
