/*
 * Resolves screens and services through Caliburn.Micro's static IoC locator, and maps each handled
 * ConnectionType to its connection wizard page view model.
 */
using Caliburn.Micro;
using Seagull.Data.Core;
using TorraTia.ViewModels;
using Seagull.WizardFramework;
using System;
using System.Collections.Generic;

namespace TorraTia
{
    public static class ConfigurationScreenFactory
    {
        #region Implementation

        /// <summary>
        /// The key defaults to null, which is passed unchanged to IoC.Get.
        /// </summary>
        public static T Get<T>(string key = null)
        {
            return IoC.Get<T>(key);
        }

        public static IEnumerable<T> GetAll<T>()
        {
            return IoC.GetAll<T>();
        }

        /// <summary>
        /// Each handled connection type resolves its own page type from the container; any other
        /// value returns null, so callers must check the result.
        /// </summary>
        public static IWizardPage GetWizardPage(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.ACCESS:
                    return Get<AccessConnectionPageViewModel>();;

                case ConnectionType.DB2:
                    return Get<DB2ConnectionPageViewModel>();;

                case ConnectionType.EXCEL:
                    return Get<ExcelConnectionPageViewModel>();;

                case ConnectionType.INFORMIX:
                    return Get<InformixConnectionPageViewModel>();;

                case ConnectionType.ODBC:
                    return Get<ODBCSelectionPageViewModel>();

                case ConnectionType.OLEDB:
                    return Get<OleDbConnectionPageViewModel>();;

                case ConnectionType.ORACLE:
                    return Get<OracleConnectionPageViewModel>();;

                case ConnectionType.SAPIDOC:
                    return Get<SAPIDocConnectionPageViewModel>();;

                case ConnectionType.SSQLS:
                    return Get<SqlServerConnectionPageViewModel>();;

                case ConnectionType.TEXTFILE:
                    return Get<TextConnectionPageViewModel>();;

                case ConnectionType.UDL:
                    return Get<UDLConnectionPageViewModel>();;

                default:
                    return null;
            }
        }

        /// <summary>
        /// A public, settable delegate that by default forwards to IoC.GetInstance; assigning
        /// another function changes only what this field resolves, while Get and GetAll keep
        /// calling IoC directly.
        /// </summary>
        public static Func<Type, string, object> GetInstance =
            (service, key) => IoC.GetInstance(service, key);

        #endregion
    }
}
