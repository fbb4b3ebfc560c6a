using System.Data;
using System.Windows.Forms;

namespace Seagull.Framework.About.Controller
{
    /// <summary>
    /// A form run by FormRunner. SetProperty is called on the form's own thread.
    /// </summary>
    public interface IControllerForm
    {
        void SetProperty(PropertyCollection properties);

        Form Form { get; }
    }

    public enum FormIDs
    {
        About,
        Splash
    }
}
