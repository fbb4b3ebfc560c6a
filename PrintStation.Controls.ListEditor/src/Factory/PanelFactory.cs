using System;
using PrintStation.Controls.ListEditor.Windows;
using PrintStation.Controls.ListEditor.Data;

namespace PrintStation.Controls.ListEditor.Factory
{
    public class PanelFactory
    {
        /// <summary>
        /// Creates the new dynamic UI form
        /// </summary>
        /// <param name="panelAppData">The data source behind the the panel</param>
        /// <param name="typeOfPanelToLoad">The type of panel to create</param>
        /// <returns>The panel with the proper data fields loaded</returns>
        public static IDynamicPanel CreatePanel(IPanelData panelAppData, Type typeOfPanelToLoad)
        {
            // Ok... because we are assigning this object to the data within this ItemsControl...
            //  We NEED to make a new COPY so that every schedule has it's own database object
            //  When saving, we will saved more than one copy over the top of previous copys...
            IDynamicPanel dynamicPanel = null;

            // Every failure below, whether a null or wrong type, a failed constructor or a
            // throwing Clone or LoadPanelData, is swallowed, and the method then returns null or a
            // panel that may be only partly loaded, so callers must check the result.
            try
            {
                IPanelData panelAppDataClone = null;
                // A null data source is allowed; the new panel is then given null and must handle
                // it in LoadPanelData.
                if (panelAppData != null)
                    panelAppDataClone = panelAppData.Clone();

                // The type needs a public parameterless constructor and must implement
                // IDynamicPanel; if it does not implement it, the cast yields null and the next
                // line throws, which the catch then hides.
                dynamicPanel = Activator.CreateInstance(typeOfPanelToLoad) as IDynamicPanel;
                dynamicPanel.LoadPanelData(panelAppDataClone);
            }
            catch { }

            return dynamicPanel;
        }
    }
}
