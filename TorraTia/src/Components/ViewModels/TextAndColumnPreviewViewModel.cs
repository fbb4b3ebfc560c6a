using System.Data;
using TorraTia.Properties;

namespace TorraTia.Components.ViewModels
{
    /// <summary>
    /// Defines the ViewModel to show the column preview in the
    /// text column widths page.
    /// </summary>
    public class TextAndColumnPreviewViewModel : TextPreviewViewModel
    {
        /// <summary>
        /// Index of the field (column) preview among the available views; the page opens on it by
        /// default.
        /// </summary>
        private const int FieldPreviewIndex = 1;
        /// <summary>
        /// Starts with the generic no-preview text so the view has a message before any load fails.
        /// </summary>
        private string _errorMessage = Resources.NoPreviewAvailableText;
        private int _selectedViewIndex = FieldPreviewIndex;
        private DataView _previewData;
        private bool _hasPreviewData;
        private bool _hasNoPreviewData;
        private bool _rightClickSelectEnabled;


        /// <summary>
        /// Gets or sets the PreviewData for the column preview.
        /// </summary>
        public DataView PreviewData
        {
            get { return _previewData; }
            set { SetProperty(ref _previewData, value, () => PreviewData); }
        }


        /// <summary>
        /// Gets or sets whether the preview data is available or not.
        /// </summary>
        public bool HasPreviewData
        {
            get { return _hasPreviewData; }
            set
            {
                // HasNoPreviewData is updated on every set, so the two stay opposite as long as
                // HasNoPreviewData is not set directly.
                SetProperty(ref _hasPreviewData, value, () => HasPreviewData);
                HasNoPreviewData = !value;
            }
        }

        /// <summary>
        /// Gets or sets whether the preview data is missing.
        /// </summary>

        public bool HasNoPreviewData
        {
            get { return _hasNoPreviewData; }
            set { SetProperty(ref _hasNoPreviewData, value, () => HasNoPreviewData); }
        }

        /// <summary>
        /// Gets or sets the error message when no preview is available 
        /// </summary>
        public string ErrorMessage
        {
            get { return _errorMessage; }
            set { SetProperty(ref _errorMessage, value, () => ErrorMessage); }
        }

        /// <summary>
        /// Gets or sets the selected index from the available column views.
        /// </summary>
        public int SelectedViewIndex
        {
            get { return _selectedViewIndex; }
            set { SetProperty(ref _selectedViewIndex, value, () => SelectedViewIndex); }
        }

        /// <summary>
        /// Gets or sets whether the right click column select is enabled.
        /// </summary>
        public bool RightClickSelectEnabled
        {
            get { return _rightClickSelectEnabled; }
            set { SetProperty(ref _rightClickSelectEnabled, value, () => RightClickSelectEnabled); }
        }

    }
}
