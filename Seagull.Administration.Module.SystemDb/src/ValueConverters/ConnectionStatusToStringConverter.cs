/*
 * Turns ConnectionStatus values into localized text for WPF bindings, and turns that text back
 * into a status.
 */
using System;
using System.Globalization;
using Seagull.Administration.Module.SystemDb.Models;
using Seagull.Administration.Module.SystemDb.Properties;
using Seagull.Wpf.ValueConverters;

namespace Seagull.Administration.Module.SystemDb.ValueConverters
{
    public class ConnectionStatusToStringConverter : ValueConverterBase
    {
        /// <summary>
        /// Read when the converter is created; ConvertBack compares its input against these exact
        /// strings.
        /// </summary>
        private readonly string _statusConnected = Resources.ConnectionStatus_Connected;
        private readonly string _statusNotConnected = Resources.ConnectionStatus_NotConnected;

        #region Overrides of ValueConverterBase

        public override object Convert(Object value, Type targetType, object parameter, CultureInfo culture)
        {
            var status = String.Empty;
            if (value == null)
            {
                return status;
            }

            var enumValue = (ConnectionStatus)value;
            // A status other than Connected or NotConnected matches neither case and yields the
            // empty string.
            switch (enumValue)
            {
                case ConnectionStatus.Connected:
                    status = _statusConnected;
                    break;
                case ConnectionStatus.NotConnected:
                    status = _statusNotConnected;
                    break;
            }
            return status;
        }

        public override object ConvertBack(Object value, Type targetType, object parameter, CultureInfo culture)
        {
            var connectionStatus = ConnectionStatus.NotConnected;
            var valueAsString = value as String;
            if (valueAsString != null)
            {
                // Only an exact match with the connected text gives Connected. The not-connected
                // text, any other string, or a non-string or null value all give NotConnected.
                connectionStatus = valueAsString == _statusConnected
                                       ? ConnectionStatus.Connected
                                       : ConnectionStatus.NotConnected;
            }
            return connectionStatus;
        }

        #endregion
    }
}
