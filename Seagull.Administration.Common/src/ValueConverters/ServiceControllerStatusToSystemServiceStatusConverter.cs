/*
 * Maps each service state reported by ServiceController to the SystemServiceStatus value of the
 * same name, and back again, as a value converter. Both directions use one switch with a case per
 * shared state: seven states match one to one, and any value outside that set gives
 * DependencyProperty.UnsetValue instead of a status. The pair is symmetric, so a value that
 * converts forward converts back to what it started as. The targetType, parameter and culture
 * arguments are never read.
 */
namespace Seagull.Administration.Common.ValueConverters
{
    #region Using Directives

    using System;
    using System.Globalization;
    using System.ServiceProcess;
    using System.Windows;

    using Seagull.Administration.Common.Models;
    using Seagull.Wpf.ValueConverters;

    #endregion

    /// <summary>
    /// Converts a .NET Framework <see cref="ServiceControllerStatus"/> into the equivalent <see cref="SystemServiceStatus"/>.
    /// </summary>
    /// <remarks>
    /// It is expected that the <see cref="ServiceControllerStatus"/> will come from a query of the System Service.  See <see cref="SystemServiceStatusModel"/>
    /// or the <see cref="ServiceController.Status"/> property for an example.
    /// </remarks>
    public class ServiceControllerStatusToSystemServiceStatusConverter
        : ValueConverterBase
    {
        #region Overridden Methods

        /// <summary>
        /// Forward mapping: takes a boxed ServiceControllerStatus and returns a boxed
        /// SystemServiceStatus.
        /// </summary>
        public override Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            SystemServiceStatus systemServiceStatus;
            // Unboxing cast: a null value throws NullReferenceException, and a boxed value of
            // another type throws InvalidCastException.
            switch ((ServiceControllerStatus) value)
            {
                case ServiceControllerStatus.ContinuePending:
                    systemServiceStatus = SystemServiceStatus.ContinuePending;
                    break;
                case ServiceControllerStatus.PausePending:
                    systemServiceStatus = SystemServiceStatus.PausePending;
                    break;
                case ServiceControllerStatus.Paused:
                    systemServiceStatus = SystemServiceStatus.Paused;
                    break;
                case ServiceControllerStatus.Running:
                    systemServiceStatus = SystemServiceStatus.Running;
                    break;
                case ServiceControllerStatus.StartPending:
                    systemServiceStatus = SystemServiceStatus.StartPending;
                    break;
                case ServiceControllerStatus.StopPending:
                    systemServiceStatus = SystemServiceStatus.StopPending;
                    break;
                case ServiceControllerStatus.Stopped:
                    systemServiceStatus = SystemServiceStatus.Stopped;
                    break;
                default:
                    // An undefined ServiceControllerStatus value returns
                    // DependencyProperty.UnsetValue, the WPF marker for "no value", rather than a
                    // status. Callers that cast the result straight to SystemServiceStatus must
                    // not reach this branch.
                    return DependencyProperty.UnsetValue;
            }
            return systemServiceStatus;
        }

        /// <summary>
        /// Reverse of Convert, with the same seven matching pairs.
        /// </summary>
        public override Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            ServiceControllerStatus controllerStatus;
            // The same casting rules as in Convert apply here, now for SystemServiceStatus.
            switch ((SystemServiceStatus) value)
            {
                case SystemServiceStatus.ContinuePending:
                    controllerStatus = ServiceControllerStatus.ContinuePending;
                    break;
                case SystemServiceStatus.PausePending:
                    controllerStatus = ServiceControllerStatus.PausePending;
                    break;
                case SystemServiceStatus.Paused:
                    controllerStatus = ServiceControllerStatus.Paused;
                    break;
                case SystemServiceStatus.Running:
                    controllerStatus = ServiceControllerStatus.Running;
                    break;
                case SystemServiceStatus.StartPending:
                    controllerStatus = ServiceControllerStatus.StartPending;
                    break;
                case SystemServiceStatus.StopPending:
                    controllerStatus = ServiceControllerStatus.StopPending;
                    break;
                case SystemServiceStatus.Stopped:
                    controllerStatus = ServiceControllerStatus.Stopped;
                    break;
                default:
                    // Any SystemServiceStatus with no ServiceControllerStatus counterpart,
                    // NotInstalled for example, returns UnsetValue here.
                    return DependencyProperty.UnsetValue;
            }
            return controllerStatus;
        }

        #endregion
    }
}
