// Stand-in for the licence holders and layout exchange of Codejock's Docking Pane, Property Grid and
// Suite Controls ActiveX libraries (v15.3): the members the suite calls.
namespace XtremeDockingPane
{
    public interface DockingPaneGlobalSettings
    {
        string License { get; set; }
    }

    public class DockingPaneGlobalSettingsClass : DockingPaneGlobalSettings
    {
        public string License { get; set; }
    }

    public class PropExchange
    {
        public object Value { get; set; }
    }
}

namespace XtremePropertyGrid
{
    public interface PropertyGridGlobalSettings
    {
        string License { get; set; }
    }

    public class PropertyGridGlobalSettingsClass : PropertyGridGlobalSettings
    {
        public string License { get; set; }
    }
}

namespace XtremeSuiteControls
{
    public interface SuiteControlsGlobalSettings
    {
        string License { get; set; }
    }

    public class SuiteControlsGlobalSettingsClass : SuiteControlsGlobalSettings
    {
        public string License { get; set; }
    }
}
