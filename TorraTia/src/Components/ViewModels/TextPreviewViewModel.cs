using Seagull.Wpf.Mvvm;

namespace TorraTia.Components.ViewModels
{
    /// <summary>
    /// Base of the text file previews (TextPreviewView); the preview with columns adds the parsed rows.
    /// </summary>
    public class TextPreviewViewModel : PropertyNotifierBase
    {
    }
}
