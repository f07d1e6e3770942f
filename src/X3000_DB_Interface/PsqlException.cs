/*
 * Carries database driver errors out of clsDBInterface, with the driver's exception kept as inner.
 */
using System;

namespace X3000_DB_Interface
{
    public class PsqlException : Exception
    {
        public PsqlException(string sMessage, Exception innerException) : base(sMessage, innerException)
        {
        }
    }
}
