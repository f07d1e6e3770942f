/*
 * Checks that each Logfiles_write call appends one line to the KALOG file named after sKasse.
 */
using System.IO;
using X3000_Log;
using Xunit;

namespace X3000.Tests
{
    public class clsLogTests
    {
        [Fact]
        public void Logfiles_write_AppendsALineToKALOG()
        {
            string sFolder = clsTestDatabase.Folder();
            clsLog log = new clsLog("999", sFolder);

            log.Logfiles_write(clsLog.enumTabellen._unbekannt, "Erste Zeile", clsLog.enumLogModus.Normal);
            log.Logfiles_write(clsLog.enumTabellen._unbekannt, "Zweite Zeile", clsLog.enumLogModus.Normal);

            string[] aLines = File.ReadAllLines(Path.Combine(sFolder, "KALOG999.LOG"));
            // The fresh folder holds no earlier log, so the file has exactly these two lines.
            Assert.Equal(2, aLines.Length);
            Assert.EndsWith("_unbekannt Zweite Zeile", aLines[1]);
        }
    }
}
