using System.IO;
using Microsoft.Win32;
using Seagull.Data.Core;
using TorraTia.ConnectionDialog.Model;
using TorraTia.Properties;

namespace TorraTia.Utility
{
    /// <summary>
    /// Names and descriptions of the connection types as the wizard lists them, connections' internal names, and
    /// the file dialog of the connection pages.
    /// </summary>
    public static class DatabaseConfigurationHelper
    {
        public static string GetConnectionTypeName(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.Access: return Resources.DbProvider_MicrosoftAccess;
                case ConnectionType.Excel: return Resources.DbProvider_MicrosoftExcel;
                case ConnectionType.SqlServer: return Resources.DbProvider_SqlServer;
                case ConnectionType.Azure: return Resources.DbProvider_SqlServerAzure;
                case ConnectionType.Oracle: return Resources.DbProvider_Oracle;
                case ConnectionType.DB2: return Resources.DbProvider_IbmDB2;
                case ConnectionType.Informix: return Resources.DbProvider_IbmInformix;
                case ConnectionType.OLEDB: return Resources.DbProvider_OleDb;
                case ConnectionType.ODBC: return Resources.DbProvider_Odbc;
                case ConnectionType.UDL: return Resources.DbProvider_UDL;
                case ConnectionType.SAPIDocFile: return Resources.DbProvider_SapIdoc;
                case ConnectionType.TextFile: return Resources.TextFileText;
                default: return Resources.UnknownText;
            }
        }

        public static string GetConnectionTypeDescription(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.Access: return Resources.DbProviderDescription_MicrosoftAccess;
                case ConnectionType.Excel: return Resources.DbProviderDescription_MicrosoftExcel;
                case ConnectionType.SqlServer: return Resources.DbProviderDescription_SqlServer;
                case ConnectionType.Oracle: return Resources.DbProviderDescription_Oracle;
                case ConnectionType.DB2: return Resources.DbProviderDescription_IbmDB2;
                case ConnectionType.Informix: return Resources.DbProviderDescription_IbmInformix;
                case ConnectionType.OLEDB: return Resources.DbProviderDescription_OleDb;
                case ConnectionType.ODBC: return Resources.DbProviderDescription_Odbc;
                case ConnectionType.SAPIDocFile: return Resources.DbProviderDescription_SapIdoc;
                default: return string.Empty;
            }
        }

        /// <summary>
        /// The internal name of the connection numbered number ("@1", ...).
        /// </summary>
        public static string CreateInternalConnectionName(int number)
        {
            string name;
            NumericNameTransformer.ToInternalName(number, "@", out name);
            return name;
        }

        /// <summary>
        /// Asks for a file to open, starting in folder (which then becomes the chosen file's folder); null when
        /// the user cancels.
        /// </summary>
        public static string GetOpenFileName(string title, string defaultExtension, string filter, bool multiselect, ref string folder)
        {
            var dialog = new OpenFileDialog { Title = title, DefaultExt = defaultExtension, Filter = filter, Multiselect = multiselect, InitialDirectory = folder };
            if (dialog.ShowDialog() != true)
            {
                return null;
            }
            folder = Path.GetDirectoryName(dialog.FileName);
            return dialog.FileName;
        }
    }
}
