/*
 * Carries the busy state a view binds to: a message and a flag for showing it, each stored in a
 * backing field and published through SetProperty.
 */
using System.CodeDom;
using System.Windows;
using System.Windows.Controls;
using Caliburn.Micro;
using gar = Seagull.Data.Core.GrammarAccess;
using TorraTia.Dialogs;
using TorraTia.Helpers;
using TorraTia.Interfaces;
using TorraTia.Model;
using TorraTia.Properties;
using TorraTia.Views;
using Seagull.Wpf.Mvvm;

namespace TorraTia.Components.ViewModels
{
    public class BusyViewModel : PropertyNotifierBase
    {
        private string _message;
        private bool _show;

        public string Message
        {
            get
            {
                return _message;
            }

            set
            {
                SetProperty(ref _message, value, () => Message);
            }
        }

        public bool ShowBusy
        {
            get
            {
                return _show;
            }

            set
            {
                // The lambda names ShowBusy for SetProperty, so the change notification carries
                // this property's name.
                SetProperty(ref _show, value, () => ShowBusy);
            }
        }
    }
}
