namespace Seagull.IntegrationUI.Management.Views.Controls
{
    using DevExpress.Xpf.Editors;
    using DevExpress.Xpf.Editors.EditStrategy;

    /// <summary>
    /// Defines a drop-down editor that combines text box input
    /// and a drop-down list of values.
    /// </summary>
    public class ComboBoxEditEx : ComboBoxEdit
    {
        protected override EditStrategyBase CreateEditStrategy()
        {
            // Every editor of this type uses the replacement backspace handling in place of the
            // default strategy.
            return new ComboBoxEditFixedStrategy(this);
        }
    }
}
