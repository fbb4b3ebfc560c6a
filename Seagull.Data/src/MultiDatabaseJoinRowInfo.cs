/*
 * Holds one parsed join condition between two record sets: the record sets, the field indexes, the
 * column types, the operator and the source row number.
 */
using System.Data;
using Seagull.Data.Core;

namespace Seagull.Data
{
  internal class MultiDatabaseJoinRowInfo
  {
    public DatabaseRecordSet LeftRecordSet { get; set; }
    public DatabaseRecordSet RightRecordSet { get; set; }
    public int LeftFieldNumber { get; set; }
    public int RightFieldNumber { get; set; }
    public int OriginalRowNumber;
    public DbOperator Operator { get; set; }
    public DbType LeftDbType;
    public DbType RightDbType;
  }
}
