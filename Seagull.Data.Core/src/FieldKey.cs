/*
 * Pairs a database number with a column number. With no Equals override, two keys compare by
 * reference.
 */
namespace Seagull.Data.Core
{
   public class FieldKey
   {
      public FieldKey(int databaseNumber, int columnNumber)
      {
         DatabaseNumber = databaseNumber;
         ColumnNumber = columnNumber;
      }

      public int DatabaseNumber
      {
         get; set;
      }

      public int ColumnNumber
      {
         get; set;
      }
   }
}
