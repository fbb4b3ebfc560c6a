using System.Windows;
using System.Windows.Media;

namespace Seagull.IntegrationUI.Management.AttachedProperties
{
    /// <summary>
    /// Attached property to help set the size of a
    /// button image. This is necessary because the button
    /// has a large number of inbuilt control types that
    /// change the button size externally from XAML.
    /// </summary>
    static public class ButtonImage
    {
        #region Image Source
        /// <summary>
        /// Attached property SourceProperty
        /// </summary>
        public static readonly DependencyProperty SourceProperty;

        /// <summary>
        /// Gets the Source property.
        /// This dependency property indicates
        /// the Image.
        /// </summary>
        public static ImageSource GetSource(DependencyObject obj)
        {
            return (ImageSource)obj.GetValue(SourceProperty);
        }

        /// <summary>
        /// Sets the Source property.
        /// This dependency property indicates
        /// the Image.
        /// </summary>
        public static void SetSource(DependencyObject obj, ImageSource value)
        {
            obj.SetValue(SourceProperty, value);
        }
        #endregion

        #region constructor
        /// <summary>
        /// Initializes a new instance of the ButtonImage class.
        /// </summary>
        static ButtonImage()
        {
            // Setup Source property
            FrameworkPropertyMetadata metadata = new FrameworkPropertyMetadata(null);
            // Default value is null, so buttons that do not set Source show no image.
            SourceProperty = DependencyProperty.RegisterAttached(
                "Source",
                typeof(ImageSource),
                typeof(ButtonImage),
                metadata);
        }
        #endregion
    }
}
