using System;
using System.Data;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace BarTender.Services.Integrations
{
    [Serializable]
    public class DbRecordSet : DataSet
    {
        /// <summary>
        /// Gives the CSV text of the first table only.
        /// </summary>
        public override string ToString()
        {
            return this.ToCSV();
        }

        public string ToXML()
        {
            return this.GetXml();
        }

        /// <summary>
        /// This method will convert the records in this object to a CSV
        /// string.  This only processes the first table in the object.
        /// The row values and column names are processed such that any 
        /// commas and quotes will be delimited properly.
        /// </summary>
        /// <returns></returns>
        public string ToCSV()
        {
            // If the records are missing or there are no columns, return 
            // an empty string.
            if ((this.Tables == null) || (this.Tables.Count == 0))
            {
                return string.Empty;
            }
            if ((this.Tables[0].Columns == null) || (this.Tables[0].Columns.Count == 0))
            {
                return string.Empty;
            }

            // Build the header row based on the column names.
            var csv = new StringBuilder();
            foreach (DataColumn column in this.Tables[0].Columns)
            {
                if (csv.Length != 0)
                {
                    csv.Append(",");
                }
                csv.Append(ProcessCommaAndQuote(column.ColumnName));
            }
            csv.AppendLine();

            // Process all of the data rows.
            foreach (DataRow row in this.Tables[0].Rows)
            {
                var csvRow = new StringBuilder();
                foreach (DataColumn column in this.Tables[0].Columns)
                {
                    if (column.Ordinal != 0)
                    {
                        csvRow.Append(",");
                    }
                    // DBNull becomes an empty field. Every row ends with a line break, including
                    // the last one.
                    csvRow.Append(ProcessCommaAndQuote(row[column].ToString()));
                }
                csv.AppendLine(csvRow.ToString());
            }

            return csv.ToString();
        }

        /// <summary>
        /// This method will return clone of this data set object.
        /// </summary>
        /// <returns></returns>
        public new DbRecordSet Clone()
        {
            return (DbRecordSet)base.Clone();
        }

        /// <summary>
        /// This method will return a copy of this data set object.
        /// </summary>
        /// <returns></returns>
        public new DbRecordSet Copy()
        {
            return (DbRecordSet)base.Copy();
        }

        /// <summary>
        /// This method returns a new DbRecordSet from a GetXml string.
        /// </summary>
        /// <param name="xml"></param>
        /// <returns></returns>
        public static DbRecordSet FromXML(string xml)
        {
            DbRecordSet recordSet = new DbRecordSet();
            recordSet.ReadXml(new StringReader(xml));
            return recordSet;
        }

        /// <summary>
        /// This method doubles any quotes in the given value and wraps
        /// the value in quotes when it contains a comma, a quote or a line break.
        /// </summary>
        /// <param name="stringIn"></param>
        /// <returns></returns>
        private static string ProcessCommaAndQuote(string stringIn)
        {
            // If the string isn't there, return it unchanged.
            if (string.IsNullOrEmpty(stringIn) == true)
            {
                return stringIn;
            }

            // First, double any double quotes.
            var output = stringIn.Replace("\"", "\"\"");

            // If there is a comma, a quote or a line break present,
            // then wrap the string in quotes.
            var regex = new Regex("[\",\r\n]+");
            if (regex.IsMatch(output))
            {
                // For example, a"b becomes "a""b".
                output = string.Format("\"{0}\"", output);
            }

            return output;
        }
    }
}
