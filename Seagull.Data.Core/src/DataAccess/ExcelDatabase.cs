/*
 * Ties the Excel connection type to OleDbBaseDatabase's literal-delimiter lookup, adding nothing
 * of its own.
 */
namespace Seagull.Data.Core.DataAccess
    {
    public class ExcelDatabase : OleDbBaseDatabase
        {
        public ExcelDatabase (
            ConnectionType connectionType
            ) : 
            base(connectionType)
            { }
        }
    }
