/*
 * Maps a FormIDs value to a new form: About gives an AboutRtfForm and Splash a SplashRtfForm, each
 * returned as IControllerForm.
 */
namespace Seagull.Framework.About.Controller
{
    using Seagull.Framework.About.Presentation;
    
    /// <summary>
    /// Static class to create feature specific forms.
    /// </summary>
    public static class FormFactory
    {
        public static IControllerForm Create(FormIDs formId)
        {
            switch (formId)
            {
                case FormIDs.About:
                    return new AboutRtfForm();
                
                case FormIDs.Splash:
                    return new SplashRtfForm();

                // Any other ID yields null, so callers must check the result.
                default:
                    return null;
            }
        }
    }
}
