using System;
using System.Linq;
using System.ComponentModel;
using System.Windows.Media;
using PrintStation.Controls.ListEditor.Data;

namespace PrintStation.Controls.ListEditor.Windows
{
	/// <summary>
	/// Forms that are to be dynamically loaded in the DynamicList UI have
	/// a IDynamicPanel interface
	/// </summary>
	public interface IDynamicPanel : INotifyPropertyChanged
    {
        /// <summary>
        /// Set from outside the panel when another list item shows the same name; it is separate
        /// from HasErrors, which covers validation.
        /// </summary>
        bool HasDuplicateName { get; set; }
        /// <summary>
        /// Used primarily for copy, cut, paste actions
        /// </summary>
        /// <returns>A new instance of IDynamicPanel that is a deep copy reference.</returns>
        IDynamicPanel Clone();

        /// <summary>
        /// Will be used as the default item name prefix incremental naming scheme:
        /// HTTP (1)
        /// HTTP (2)
        /// HTTP (3)
        /// etc...
        /// </summary>
        string DefaultNameSeed { get;}

        /// <summary>
        /// Names the client may declare for the control:
        /// HTTP, Telnet, Raptor, Oracle, etc...
        /// </summary>
        string ControlName { get; }

        /// <summary>
        /// Require how the button displays it's name within the
        /// list cell...
        /// </summary>
        string NameToDisplay { get;}

        /// <summary>
        /// Required image to display alongside the NameToDisplay
        /// </summary>
        ImageSource Image { get; set; }

        /// <summary>
        /// Filled the Dynamic Panel UI with the data...
        /// </summary>
        /// <param name="panelData"></param>
        void LoadPanelData(IPanelData panelData);

        /// <summary>
        /// Get the panel data from the View....
        /// </summary>
        /// <returns>A filled IPanelData Object</returns>
        IPanelData GetPanelData();

        /// <summary>
        /// Perform any validation on the input required...
        /// </summary>
        void Validate();

        /// <summary>
        /// Clear any validation errors...
        /// </summary>
        void ClearErrors();

        /// <summary>
        /// Any errors to be shown in the ui?
        /// </summary>
        bool HasErrors{get;}
    }
}
