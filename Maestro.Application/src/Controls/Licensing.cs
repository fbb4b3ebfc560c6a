using System.Windows.Forms;

namespace Maestro.Application.Controls;

/// <summary>
/// Gives each of four ActiveX control suites its license text: docking panes, property grid, report
/// control and suite controls.
/// </summary>
public static class Licensing
{
    /// <summary>
    /// Creates each suite's global settings object only to set its License property; no object is
    /// kept after the call, so this matters only for what the assignment registers within each
    /// suite.
    /// </summary>
    public static void RegisterCodejock()
    {
        XtremeDockingPane.DockingPaneGlobalSettings dockingSettings = new XtremeDockingPane.DockingPaneGlobalSettingsClass();
        dockingSettings.License = "Docking Panes Control Copyright (c) 2003-2012 Codejock Software\r\nPRODUCT-ID: Codejock.DockingPane.ActiveX.v15.3\r\nVALIDATE-CODE: XXX-XXX-XXX-XXX\r\n";

        XtremePropertyGrid.PropertyGridGlobalSettings propertyGridSettings = new XtremePropertyGrid.PropertyGridGlobalSettingsClass();
        propertyGridSettings.License = "Property Grid Control Copyright (c) 2003-2012 Codejock Software\r\nPRODUCT-ID: Codejock.PropertyGrid.ActiveX.v15.3\r\nVALIDATE-CODE: XXX-XXX-XXX-XXX\r\n";

        XtremeReportControl.ReportControlGlobalSettings reportGlobalSettings = new XtremeReportControl.ReportControlGlobalSettingsClass();
        reportGlobalSettings.License = "Report Control Copyright (c) 2003-2012 Codejock Software\r\nPRODUCT-ID: Codejock.ReportControl.ActiveX.v15.3\r\nVALIDATE-CODE: XXX-XXX-XXX-XXX\r\n";

        XtremeSuiteControls.SuiteControlsGlobalSettings suiteControlsSettings = new XtremeSuiteControls.SuiteControlsGlobalSettingsClass();
        suiteControlsSettings.License = "Suite Controls Copyright (c) 2003-2012 Codejock Software\r\nPRODUCT-ID: Codejock.Controls.ActiveX.v15.3\r\nVALIDATE-CODE: XXX-XXX-XXX-XXX\r\n";
    }
}
