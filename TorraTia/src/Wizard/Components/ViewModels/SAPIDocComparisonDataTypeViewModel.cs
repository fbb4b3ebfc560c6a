/*
 * Offers one SimpleRule data type as a selectable option under a display name, enabled by default.
 */
namespace TorraTia.Wizard.Components.ViewModels
{
    using Seagull.Data.SAPIDocFileClient;
    using Seagull.Wpf.Mvvm;
    
    internal class SAPIDocComparisonDataTypeViewModel: OptionViewModel<SimpleRule.DataType>
    {
        public SAPIDocComparisonDataTypeViewModel(string displayName, SimpleRule.DataType value, bool isEnabled = true)
            : base(displayName, value, int.MinValue, isEnabled)
        {
        }
   }
}
