// Stand-in for the DevExpress WPF libraries: maps the schemas.devexpress.com XAML namespaces the suite's views use
// onto this assembly's CLR namespaces, so those views compile unchanged.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors.Settings")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors.Filtering")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/layoutcontrol", "DevExpress.Xpf.LayoutControl")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/docking", "DevExpress.Xpf.Docking")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/docking", "DevExpress.Xpf.Docking.Base")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/charts", "DevExpress.Xpf.Charts")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/grid", "dxg")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/editors", "dxe")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/layoutcontrol", "dxlc")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/docking", "dxdo")]
[assembly: XmlnsPrefix("http://schemas.devexpress.com/winfx/2008/xaml/charts", "dxc")]
