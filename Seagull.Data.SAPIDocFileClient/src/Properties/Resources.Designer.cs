using System.CodeDom.Compiler;
using System.Reflection;
using System.Resources;
using System.Diagnostics;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.ComponentModel;

namespace Seagull.Data.SAPIDocFileClient.Properties
{
    [GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0"), DebuggerNonUserCode]
    internal class Resources
    {

        private static global::System.Resources.ResourceManager resourceMan;

        private static global::System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static global::System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (object.ReferenceEquals(resourceMan, null))
                {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("Seagull.Data.SAPIDocFileClient.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }

        [EditorBrowsable(EditorBrowsableState.Advanced)]
        internal static global::System.Globalization.CultureInfo Culture
        {
            get
            {
                return resourceCulture;
            }
            set
            {
                resourceCulture = value;
            }
        }

        internal static string ConnectionStringEmpty
        {
            get
            {
                return ResourceManager.GetString("ConnectionStringEmpty", resourceCulture);
            }
        }

        internal static string ControlRecordRequired
        {
            get
            {
                return ResourceManager.GetString("ControlRecordRequired", resourceCulture);
            }
        }

        internal static string ErrMsgNoSegmentFields
        {
            get
            {
                return ResourceManager.GetString("ErrMsgNoSegmentFields", resourceCulture);
            }
        }

        internal static string ErrMsgNoSegments
        {
            get
            {
                return ResourceManager.GetString("ErrMsgNoSegments", resourceCulture);
            }
        }

        internal static string ErrMsgParserError
        {
            get
            {
                return ResourceManager.GetString("ErrMsgParserError", resourceCulture);
            }
        }

        internal static string GroupChangeSegmentNameMissing
        {
            get
            {
                return ResourceManager.GetString("GroupChangeSegmentNameMissing", resourceCulture);
            }
        }

        internal static string IDocFilePathNameMissing
        {
            get
            {
                return ResourceManager.GetString("IDocFilePathNameMissing", resourceCulture);
            }
        }

        internal static string ParserFileOpenError
        {
            get
            {
                return ResourceManager.GetString("ParserFileOpenError", resourceCulture);
            }
        }

        internal static string ParserFilePathNameMissing
        {
            get
            {
                return ResourceManager.GetString("ParserFilePathNameMissing", resourceCulture);
            }
        }

        internal static string UnknownError
        {
            get
            {
                return ResourceManager.GetString("UnknownError", resourceCulture);
            }
        }
    }
}
