namespace Seagull.Data.ClientBase.Properties
{
    /// <summary>
    /// A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [System.CodeDom.Compiler.GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [System.Diagnostics.DebuggerNonUserCode]
    internal class Resources
    {
        private static System.Resources.ResourceManager resourceMan;

        private static System.Globalization.CultureInfo resourceCulture;

        internal Resources()
        {
        }

        /// <summary>
        /// Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Resources.ResourceManager ResourceManager
        {
            get
            {
                if (ReferenceEquals(resourceMan, null))
                {
                    var manager = new System.Resources.ResourceManager(
                        "Seagull.Data.ClientBase.Properties.Resources", typeof(Resources).Assembly);
                    resourceMan = manager;
                }
                return resourceMan;
            }
        }

        /// <summary>
        /// Overrides the current thread's CurrentUICulture property for all
        /// resource lookups using this strongly typed resource class.
        /// </summary>
        [System.ComponentModel.EditorBrowsable(System.ComponentModel.EditorBrowsableState.Advanced)]
        internal static System.Globalization.CultureInfo Culture
        {
            get { return resourceCulture; }
            set { resourceCulture = value; }
        }

        internal static string EndOfStatementError
        {
            get { return ResourceManager.GetString("EndOfStatementError", resourceCulture); }
        }

        internal static string FieldNamesError
        {
            get { return ResourceManager.GetString("FieldNamesError", resourceCulture); }
        }

        internal static string FromClauseError
        {
            get { return ResourceManager.GetString("FromClauseError", resourceCulture); }
        }

        internal static string OrderByClauseError
        {
            get { return ResourceManager.GetString("OrderByClauseError", resourceCulture); }
        }

        internal static string ParsingSelectStatementError
        {
            get { return ResourceManager.GetString("ParsingSelectStatementError", resourceCulture); }
        }

        internal static string SelectKeywordError
        {
            get { return ResourceManager.GetString("SelectKeywordError", resourceCulture); }
        }

        internal static string ThrownExceptionError
        {
            get { return ResourceManager.GetString("ThrownExceptionError", resourceCulture); }
        }

        internal static string WhereClauseError
        {
            get { return ResourceManager.GetString("WhereClauseError", resourceCulture); }
        }
    }
}
