using System;
using System.Collections.Generic;
using System.Drawing;
using System.Dynamic;
using System.IO;
using System.Web;
using Newtonsoft.Json;
using Seagull.Forms;

namespace Seagull.Web.BarTender.PrintPortal.DataEntry
{
    public partial class DataEntryControl
    {
        public enum ReadingOrders
        {
            LeftToRight,
            RightToLeft
        }

        /// <summary>"#RRGGBB" for the browser; "transparent" for a colour with no opacity.</summary>
        public static string ColorToHtmlHex(Color color)
        {
            return color.A == 0 ? "transparent" : string.Format("#{0:X2}{1:X2}{2:X2}", color.R, color.G, color.B);
        }

        /// <summary>True for controls that take a value from the user; static text, lines, pictures and group boxes do not.</summary>
        public virtual bool IsInputControl()
        {
            return false;
        }

        /// <summary>The browser element id of the control's input.</summary>
        public virtual string GetInputControlClientID()
        {
            return ID.ToString();
        }

        /// <summary>The browser element id that holds the value to send; the input itself unless a control says otherwise.</summary>
        public virtual string GetValueControlClientID()
        {
            return GetInputControlClientID();
        }

        /// <summary>The data source's type name read from the document ("NumberDataType", ...); text when none was read.</summary>
        public string GetDataType()
        {
            var properties = (IDictionary<string, object>)Properties;
            object dataType;
            return properties.TryGetValue("DataType", out dataType) && dataType != null ? (string)dataType : "TextDataType";
        }

        public virtual string ExportToJson()
        {
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Writes a picture held in the document archive into the temp folder and returns its app-relative URL.
        /// The archive holds pictures as base64 text under their names.
        /// </summary>
        protected string ExtractImage(string imageName)
        {
            string data = _documentArchive.ExtractText(imageName);
            if (data == null)
                return string.Empty;
            Directory.CreateDirectory(TempFilesPath);
            string path = System.IO.Path.Combine(TempFilesPath, System.IO.Path.GetFileName(imageName));
            File.WriteAllBytes(path, Convert.FromBase64String(data));
            return GetRelativeTempPath() + "/" + System.IO.Path.GetFileName(imageName);
        }

        /// <summary>TempFilesPath as an app-relative path ("~/Content/Cache/DataEntry/...").</summary>
        public string GetRelativeTempPath()
        {
            string serverRoot = HttpContext.Current.Server.MapPath("~").TrimEnd('/', '\\');
            return TempFilesPath.TrimEnd('/', '\\').Replace(serverRoot, "~").Replace('\\', '/');
        }

        protected static OffsetTransformSourceType ParseOffsetTransformSourceType(string value)
        {
            OffsetTransformSourceType result;
            return Enum.TryParse(value, true, out result) ? result : OffsetTransformSourceType.None;
        }

        protected static DateTimeOffsetTransformUnit ParseDateTimeOffsetTransformUnits(string value)
        {
            DateTimeOffsetTransformUnit result;
            return Enum.TryParse(value.TrimEnd('s', 'S'), true, out result) ? result : DateTimeOffsetTransformUnit.Day;
        }

        /// <summary>The date moved by offset units; a move past the calendar's ends stays at the end.</summary>
        protected static DateTime ApplyDateTimeOffset(DateTime value, DateTimeOffsetTransformUnit unit, int offset)
        {
            try
            {
                switch (unit)
                {
                    case DateTimeOffsetTransformUnit.Week: return value.AddDays(7.0 * offset);
                    case DateTimeOffsetTransformUnit.Month: return value.AddMonths(offset);
                    case DateTimeOffsetTransformUnit.Year: return value.AddYears(offset);
                    case DateTimeOffsetTransformUnit.Hour: return value.AddHours(offset);
                    case DateTimeOffsetTransformUnit.Minute: return value.AddMinutes(offset);
                    case DateTimeOffsetTransformUnit.Second: return value.AddSeconds(offset);
                    default: return value.AddDays(offset);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return offset < 0 ? DateTime.MinValue : DateTime.MaxValue;
            }
        }

        /// <summary>
        /// A control posted back by the browser comes with Properties as a dictionary; this makes it the
        /// ExpandoObject the rest of the code reads.
        /// </summary>
        public void ConvertPropertiesExpandoAfterDeserialization()
        {
            var dictionary = Properties as IDictionary<string, object>;
            if (dictionary == null || dictionary is ExpandoObject)
                return;
            IDictionary<string, object> expando = new ExpandoObject();
            foreach (var pair in dictionary)
                expando[pair.Key] = pair.Value;
            Properties = expando;
        }
    }
}
