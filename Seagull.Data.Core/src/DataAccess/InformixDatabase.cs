/*
 * Adds no behaviour of its own: literal delimiters come from the IBM schema lookup, and the
 * formatting methods from the base fallbacks.
 */
using System.Data.Common;
using System.Data.OleDb;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;

namespace Seagull.Data.Core.DataAccess
{
   public class InformixDatabase : IBMDatabase
   {
      public InformixDatabase(ConnectionType connectionType) : base(connectionType)
      {
      }
   }
}
