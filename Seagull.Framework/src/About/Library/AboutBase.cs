using System.Drawing;
using System.IO;
using System.Reflection;
using Seagull.Framework.About.Controller;

namespace Seagull.Framework.About.Library
{
    /// <summary>
    /// Base of the About and Splash screens: the properties set here go to the form through the
    /// controller, also while the form is shown.
    /// </summary>
    public abstract class AboutBase
    {
        private readonly FormController _controller = new FormController();

        protected FormController Controller
        {
            get { return _controller; }
        }

        public Color TitleForeColor
        {
            set { Controller.SetProperty("TitleForeColor", value); }
        }

        public Color TextForeColor
        {
            set { Controller.SetProperty("TextForeColor", value); }
        }

        public bool FadeEnable
        {
            set { Controller.SetProperty("FadeEnable", value); }
        }

        public void CenterOnScreen()
        {
            Controller.SetProperty("CenterOnScreen", true);
        }

        /// <summary>
        /// Shows the product name, version and copyright of the program, then, when
        /// readSettingsFile is set, the settings saved in settingsFileName beside the program,
        /// which win over them.
        /// </summary>
        public void CollectData(string settingsFileName, bool readSettingsFile)
        {
            Assembly program = Assembly.GetEntryAssembly() ?? typeof(AboutBase).Assembly;
            var product = (AssemblyProductAttribute)program.GetCustomAttribute(typeof(AssemblyProductAttribute));
            var copyright = (AssemblyCopyrightAttribute)program.GetCustomAttribute(typeof(AssemblyCopyrightAttribute));
            Controller.SetProperty("ProductName", product != null ? product.Product : program.GetName().Name);
            Controller.SetProperty("Version", program.GetName().Version.ToString());
            Controller.SetProperty("Copyright", copyright != null ? copyright.Copyright : string.Empty);

            string path = Path.Combine(Path.GetDirectoryName(program.Location), settingsFileName);
            if (readSettingsFile && File.Exists(path))
            {
                foreach (PersistentProperty property in PersistentPropertyCollection.Load<AboutSettingsCollection>(path).Properties)
                {
                    Controller.SetProperty(property.Name, property.Value);
                }
            }
        }
    }
}
