using System;
using System.Linq;
using System.Security.Principal;
using System.Web;
using System.Web.Configuration;
using System.Web.Mvc;
using System.Web.Routing;
using DevExpress.Web.Mvc;
using System.Web.UI;
using DevExpress.Web;

namespace Seagull.Web.BarTender
{
    public class MvcApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            AreaRegistration.RegisterAllAreas();

            FilterConfig.RegisterGlobalFilters(GlobalFilters.Filters);
            RouteConfig.RegisterRoutes(RouteTable.Routes);
            AuthConfig.RegisterAuth();

            //NOTE: These lines must be before first call to any DevExpress control or code for serialization or de-serialization to work
            ModelBinders.Binders.DefaultBinder = new DevExpressEditorsBinder();
            // For details, see http://devexpress.com/Support/Center/p/T141825
            System.Web.Helpers.AntiForgeryConfig.SuppressIdentityHeuristicChecks = false;
        }

        /// <summary>
        /// Handle IE 8 and above checking IE version here. 
        /// From http://documentation.devexpress.com/#AspNet/DevExpressWebUniversalASPxWebControlSetIECompatibilityMode
        /// </summary>
        protected void Application_BeginRequest(object sender, EventArgs e)
        {
            // Set IE 7 compatibility mode for IE 8 running in compatibility view.
            if (Request != null && Request.UserAgent != null && Request.UserAgent.Contains("MSIE 7.0") && Request.UserAgent.Contains("Trident/4.0;"))
                ASPxWebControl.SetIECompatibilityMode(7);
            // For IE 8 and above
            else
                ASPxWebControl.SetIECompatibilityModeEdge();
        }

        /// <summary>
        /// Based on request, set culture
        /// </summary>
        protected void Application_AcquireRequestState(object sender, EventArgs e)
        {
            // Only MVC-handled requests get a culture; static files and other handlers leave the
            // thread culture as it was and never touch Session.
            MvcHandler mvcHandler = Context.Handler as MvcHandler;
            if (mvcHandler == null)
            {
                return;
            }

            // Starts empty so each source below is tried in turn: cookie, then session, then
            // browser languages, then English.
            string culture = string.Empty;

            // Coming from "Select Language' popup, look first for culture cookie
            if (string.IsNullOrEmpty(culture) && Request.Cookies["PrintPortal_language"] != null)
            {
                // An empty cookie value leaves culture empty, so the session and browser checks
                // still run.
                culture = Request.Cookies["PrintPortal_language"].Value;
                if (!string.IsNullOrEmpty(culture))
                {
                    Log.Trace("Setting culture to {0} from cookie value", culture);
                }
            }

            // Then look for session culture - note that embedded API does not support sessions, so the session will nbe null
            if (string.IsNullOrEmpty(culture) && Context.Session != null && Context.Session["culture"] != null)
            {
                culture = Context.Session["culture"].ToString();
                if (!string.IsNullOrEmpty(culture))
                {
                    Log.Trace("Setting culture to {0} from session", culture);
                }
            }

            // The English fallback sits inside this block, so a request with no cookie, no session
            // value and no Accept-Language header keeps an empty culture and the culture is left
            // unchanged.
            if (string.IsNullOrEmpty(culture) && this.Request.UserLanguages != null && this.Request.UserLanguages.Length > 0)
            {
                foreach (string language in Request.UserLanguages)
                {

                    // The first browser language with a supported match wins; the header order is
                    // the user's preference order.
                    culture = LanguageSupport.GetMatchingCulture(language);

                    if (!string.IsNullOrEmpty(culture))
                    {
                        Log.Trace("Setting culture to {0} from browser language preference {1}", culture, language);
                        break;
                    }
                }

                // If no supported culture found, use English
                if (string.IsNullOrEmpty(culture))
                {
                    Log.Trace("Setting culture to English. No cookie language preference, and no supported browser language");
                    culture = "en-US";
                }
            }

            // Set the current culture based on the chosen culture and store it
            // in the session, if not already stored there (embedded API does not upport sessions
            if (!string.IsNullOrEmpty(culture))
            {
                // The chosen culture is written back to the session every time, so a cookie value
                // also replaces any earlier session value on later requests.
                if (Context.Session != null)
                {
                    Context.Session["culture"] = culture;
                }
                LanguageSupport.SetCulture(culture);
            }
        }
    }
}
