using System.Linq;
using Seagull.Wpf.Mvvm;
using TorraTia.Interfaces;

namespace TorraTia.Components.ViewModels
{
    /// <summary>
    /// The column widths of a fixed-width text file, in characters, typed as the connection keeps them: comma
    /// separated ("10,5,8").
    /// </summary>
    public class ColumnWidthPanelViewModel : PropertyNotifierBase
    {
        private readonly ITextFileConnectionDescriptor _connection;
        private string _fieldWidths;

        public ColumnWidthPanelViewModel(ITextFileConnectionDescriptor connection)
        {
            _connection = connection;
            _fieldWidths = string.Join(",", connection.FieldWidth);
        }

        /// <summary>
        /// The text as typed; the connection takes the widths it gives (entries that are no width are left out).
        /// </summary>
        public string FieldWidths
        {
            get { return _fieldWidths; }
            set
            {
                _connection.FieldWidth = (value ?? string.Empty).Split(',')
                    .Select(entry => { int width; return int.TryParse(entry.Trim(), out width) ? width : 0; }).Where(width => width > 0).ToList();
                SetProperty(ref _fieldWidths, value, () => FieldWidths);
            }
        }
    }
}
