/*
 * Wraps a JoinMethod value as a selectable option with a display name, passing Int32.MinValue as
 * the base class's third argument.
 */
using System;
using Seagull.Data.Core;
using Seagull.Wpf.Mvvm;

namespace TorraTia.Components.ViewModels
{
    internal class JoinTypeViewModel : OptionViewModel<JoinMethod>
    {
        public JoinTypeViewModel(string displayName, JoinMethod value, bool isEnabled = true)
            : base(displayName, value, Int32.MinValue, isEnabled)
        {
        }
    }
}
