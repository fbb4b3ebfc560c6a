/*
 * Splash screen whose options are stored as named properties on the inherited Controller. Each
 * constructor runs Initialize, which stores defaults and then starts the splash form on its own
 * thread, so a splash appears as soon as an object is created. A shared object is created lazily
 * through Instance, and Close hides the splash and brings the application's main form to the
 * front.
 */
using System.Drawing;
using System.Threading;
using System.Windows.Forms;
using Seagull.Framework.About.Library;
using Seagull.Framework.Resources;

namespace Seagull.Framework.About
{
    public class Splash : AboutBase
    {
        /// <summary>
        /// Backing field for Instance; it stays null until Instance is first read, and HasInstance
        /// checks it without creating a splash.
        /// </summary>
        private static Splash _instance;
        public Splash()
        {
            Initialize(null);
        }

        /// <summary>
        /// The culture is passed on to the controller when it starts the form; the parameterless
        /// constructor passes null instead.
        /// </summary>
        public Splash(System.Globalization.CultureInfo culture)
        {
            Initialize(culture);
        }

        /// <summary>
        /// These setters are write-only. Each one stores its value under a string key that matches
        /// the property name, so renaming a key changes which controller setting is written.
        /// </summary>
        public bool CloseOnClick
        {
            set
            {
                Controller.SetProperty("CloseOnClick", value);
            }
        }

        public bool CloseOnDeactivate
        {
            set
            {
                Controller.SetProperty("CloseOnDeactivate", value);
            }
        }

        public string LoadingProgressText
        {
            set
            {
                Controller.SetProperty("LoadingProgressText", value);
            }
        }        

        public Color SeparatorColor
        {
            set
            {
                Controller.SetProperty("SeparatorColor", value);
            }
        }
        public int ShowSplashForXMilliseconds
        {
            set
            {
                Controller.SetProperty("ShowSplashForXMilliseconds", value);
            }
        }

        public bool ShowCopyright
        {
            set
            {
                Controller.SetProperty("ShowCopyright", value);
            }
        }
        public bool ShowSeparator
        {
            set
            {
                Controller.SetProperty("ShowSeparator", value);
            }
        }
        public string TitleTemplateSplash
        {
            set
            {
                Controller.SetProperty("TitleTemplateSplash", value);
            }
        }

        public Color TransparentColor
        {
            set
            {
                Controller.SetProperty("TransparentColor", value);
            }
        }

        /// <summary>
        /// Creates the splash on first access, using the calling thread's UI culture, and returns
        /// that same object on every later read.
        /// </summary>
        public static Splash Instance
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new Splash(Thread.CurrentThread.CurrentUICulture);
                }
                return _instance;
            }
        }

        public static bool HasInstance
        {
            get
            {
                return _instance != null;
            }
        }

        /// <summary>
        /// Uses the inherited overload with the file name Splash.config.
        /// </summary>
        public void CollectData()
        {
            CollectData("Splash.config", true);
        }

        public void Close(Form mainForm)
        {
            Controller.Close();
            if (mainForm != null)
            {
                // Setting TopMost on and then back, and minimizing and then restoring, brings the
                // main form to the front after the splash closes. The saved values put TopMost and
                // WindowState back as they were, so the form ends in its original state.
                bool b = mainForm.TopMost;
                mainForm.TopMost = true;
                mainForm.TopMost = b;
                mainForm.BringToFront();
                FormWindowState state = mainForm.WindowState;
                mainForm.WindowState = FormWindowState.Minimized;
                mainForm.WindowState = state;
            }
        }

        private void Initialize(System.Globalization.CultureInfo culture)
        {
            // The defaults are stored first and the form is started last, so these values are
            // already in the controller when StartFormInThread runs.
            Controller.SetProperty("DisposeOnClose", true);
            TitleForeColor = Color.Black;
            TextForeColor = Color.DimGray;
            LoadingProgressText = Seagull.Framework.Resources.About.IdsLoading;
            CloseOnDeactivate = true;
            CloseOnClick = true;
            ShowCopyright = true;
            ShowSeparator = true;
            ShowSplashForXMilliseconds = 3000;
            TransparentColor = Color.FromArgb(255, 255, 240);
            FadeEnable = true;
            // Fading is switched off when running in a terminal server (remote desktop) session.
            if (SystemInformation.TerminalServerSession)
            {
                FadeEnable = false;
            }

            CenterOnScreen();
            Controller.StartFormInThread(Seagull.Framework.About.Controller.FormIDs.Splash, culture);

        }
    }
}
