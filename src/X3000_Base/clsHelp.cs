/*
 * Holds the log for sKasse and a lenient date parser.
 */
using System;
using X3000_Log;

namespace X3000_Base
{
    public class clsHelp
    {
        public clsLog log;

        public clsHelp(string sKasse, string sDirectory)
        {
            log = new clsLog(sKasse, sDirectory);
        }

        /// <summary>
        /// Unparseable text gives DateTime.MinValue instead of an exception.
        /// </summary>
        public DateTime DatumParsen(string sDatum)
        {
            DateTime dtDatum;
            return DateTime.TryParse(sDatum, out dtDatum) ? dtDatum : DateTime.MinValue;
        }
    }
}
