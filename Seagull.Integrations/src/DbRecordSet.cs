using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace Seagull.Integrations 
{  
  /// <summary>
  /// Returns a DataSet, usually for JSON serialization and use in DbEventExpressions 
  /// Since DataSet is already serializable, the DbRecordSet addes a few methods, such as ToXml and ToString (CSV)
  /// </summary>
  [Serializable]
  public class DbRecordSet : DataSet
  {    
    /// <summary>
    /// ToString override returns a CSV representation of the of the dataset
    /// </summary>
    /// <returns></returns>
    public override string ToString()
    {
      return ToCSV();
    }

    /// <summary>
    /// Returns an XML representation of the dataset
    /// </summary>
    /// <returns></returns>
    public string ToXML()
    {
      return this.GetXml();
    }

    /// <summary>
    /// Returns a delimited comma representation of the dataset, only for the first table. 
    /// </summary>
    /// <returns></returns>
    public string ToCSV()
    {
      // Only the first table is exported; a set with no tables, or a first table with no columns,
      // yields an empty string.
      if (this.Tables == null || this.Tables.Count == 0)
      {
        return string.Empty;
      }

      if (this.Tables[0].Columns == null || this.Tables[0].Columns.Count == 0 )
      {
        return string.Empty;
      }

      StringBuilder sb = new StringBuilder();

      // column names -delimited by commas in the first row
      foreach (DataColumn column in this.Tables[0].Columns)
      {
        // The builder is empty only before the first header, so this puts commas between column
        // names but not before the first one.
        if (sb.Length > 0)
        {
          sb.Append(",");
        }
        sb.Append(ProcessCommaAndQuote(column.ColumnName));
      }
      sb.AppendLine();

      // rest of data
      foreach (DataRow dr in this.Tables[0].Rows)
      {
        StringBuilder sbData = new StringBuilder();        
        foreach (DataColumn column in this.Tables[0].Columns)
        {
          if (column.Ordinal != 0)
          {
            sbData.Append(",");
          }
          // DBNull values turn into empty fields because their ToString is empty.
          sbData.Append(ProcessCommaAndQuote(dr[column].ToString()));
        }
        // Each record ends with AppendLine, so line breaks follow Environment.NewLine, and even
        // the last row ends with a newline.
        sb.AppendLine(sbData.ToString());
      }

      return sb.ToString();
    }

    /// <summary>
    /// Convenience function for cloning the DataSet into a DbRecordSet
    /// </summary>
    /// <returns></returns>
    public new DbRecordSet Clone()
    {
      // The base Clone builds an instance of the runtime type, so the cast holds when this object
      // is a DbRecordSet.
      return (DbRecordSet)base.Clone();
    }

    /// <summary>
    /// Convenience function for copying the DataSet into a DbRecordSet
    /// </summary>
    /// <returns></returns>
    public new DbRecordSet Copy()
    {
      return (DbRecordSet)base.Copy();
    }

    /// <summary>
    /// Builds a DbRecordSet from XML
    /// </summary>
    /// <param name="xml"></param>
    /// <returns></returns>
    public static DbRecordSet FromXML(string xml)
    {
      DbRecordSet d = new DbRecordSet();
      d.ReadXml(new StringReader(xml));
      return d;
    }



    private static string ProcessCommaAndQuote(string stringIn)
    {
      // Null and empty values pass through unquoted, so a null column value adds
      // nothing to its field.
      if (string.IsNullOrEmpty(stringIn))
      {
        return stringIn;
      }
      // Quotes are doubled before the check, so a value holding a quote or comma is wrapped in
      // quotes; for example a,"b becomes "a,""b". Line breaks also cause quoting.
      string str = stringIn.Replace("\"", "\"\"");
      var regex = new Regex("[\",\r\n]+");
      if (regex.IsMatch(str))
      {
        str = string.Format("\"{0}\"", str);
      }

      return str;
    }
   
  }
}
