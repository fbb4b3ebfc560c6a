using DataAcInt = TorraTia.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TorraTia.Model
{
    /// <summary>
    /// Name with an optional alias and a chain of parents; the path properties walk that chain
    /// through the SyntaxHelper.
    /// </summary>
    public class QuotedIdentifier : DataAcInt.IQuotedIdentifier
    {
        /// <summary>
        /// Limits the parent-child forms to one parent level, for example table.column; the full
        /// name walks every parent.
        /// </summary>
        private const int ImmediateParent = 1;

        /// <summary>
        /// Scratch list shared by every path build on this instance, so concurrent builds on one
        /// identifier would interfere.
        /// </summary>
        protected List<String> _pathList = new List<String>();

        public string Name
        {
            get;
            set;
        }

        public string Alias
        {
            get
            {
                return _alias;
            }
            set
            {
                if (_alias == value)
                {
                    return;
                }
                _alias = value;
                // HasAlias follows each set of Alias, but it also has a public setter that can
                // make it disagree with Alias.
                HasAlias = ! String.IsNullOrWhiteSpace(_alias);
            }
        } string _alias;

        public bool HasAlias
        {
            get;
            set;
        }

        public string AliasOrName
        {
            get
            {
                if (!HasAlias)
                {
                    return Name;
                }
                return Alias;
            }
        }

        public string QuotedName
        {
            get
            {
                if (SyntaxHelper != null)
                {
                    return SyntaxHelper.QuoteName(Name);
                }
                // we don't throw an exception because some facilities check validity which requires a syntax helper
                // if we don't bail out, the unquoted name is used, and check incorrectly fails.
                return Name;
            }
        }

        public string QuotedEscapedName
        {
            get
            {
                if (SyntaxHelper != null)
                {
                    return SyntaxHelper.QuoteName(SyntaxHelper.QuoteEscapeName(Name));
                }
                return Name;
            }
        }

        public string QuotedAlias
        {
            get
            {
                if (SyntaxHelper != null)
                {
                    return SyntaxHelper.QuoteName(AliasOrName);
                }
                return AliasOrName;
            }
        }

        public string QuotedEscapedAlias
        {
            get
            {
                if (SyntaxHelper != null)
                {
                    return SyntaxHelper.QuoteName(SyntaxHelper.QuoteEscapeName(AliasOrName));
                }
                return AliasOrName;
            }
        }

        public string ParentChildName
        {
            get
            {
                return BuildParentChildPathName(Name, DataAcInt.PathOptions.None,
                    ImmediateParent);
            }
        }

        public string AliasedParentPlainChildName
        {
            get
            {
                return BuildParentChildPathName(Name, DataAcInt.PathOptions.AliasParent,
                    ImmediateParent);
            }
        }
        public string AliasedParentChildName
        {
            get
            {
                // Passes Alias as the fallback, so without a SyntaxHelper this returns the alias,
                // which may be null, instead of the name.
                return BuildParentChildPathName(Alias, DataAcInt.PathOptions.AliasParent | DataAcInt.PathOptions.AliasChild,
                    ImmediateParent);
            }
        }
        public string QuotedEscapedParentChildName
        {
            get
            {
                return BuildParentChildPathName(Name, DataAcInt.PathOptions.Quote |
                                                      DataAcInt.PathOptions.Escape,
                                                      ImmediateParent);
            }
        }
        public string QuotedEscapedFullName
        {
            get
            {
                return BuildParentChildPathName(Name, DataAcInt.PathOptions.Quote | DataAcInt.PathOptions.Escape);
            }
        }
        public string QuotedEscapedAliasedParentChildName
        {
            get
            {
                return BuildParentChildPathName(Alias, DataAcInt.PathOptions.Quote |
                                                       DataAcInt.PathOptions.Escape |
                                                       DataAcInt.PathOptions.AliasParent |
                                                       DataAcInt.PathOptions.AliasChild,
                                                       ImmediateParent);
            }
        }

        /// <summary>
        /// Gets the quoted parent parent child name.
        /// </summary>
        /// <value>
        /// The quoted parent parent child name.
        /// </value>
        public virtual string QuotedEscapedRecordSetParentedName
        {
            get
            {
                return Name;
            }
        }
        #region IQuotedIdentifier Members

        public DataAcInt.IQuotedIdentifier Parent 
		{
			get;
			set;
		}

        public DataAcInt.ISyntaxHelper SyntaxHelper 
		{
			get;
			set;
		}

        #endregion IQuotedIdentifier Members

        #region Ctor
        public QuotedIdentifier(string name, DataAcInt.ISyntaxHelper helper = null, DataAcInt.IQuotedIdentifier parent = null)
            : this(name)
        {
            SyntaxHelper = helper;
            Parent = parent;
        }

        public QuotedIdentifier(string name)
        {
            Name = name;
        }

        public QuotedIdentifier()
        { 
        }
        #endregion Ctor

        #region Static Methods
        
        /// <summary>
        /// Builds the parent child path name from another IQuotedIdentifier
        /// </summary>
        /// <param name="identifier">the IQuotedIdentifier (normally a TableDescriptor or a ColumnDescriptor) to append</param>
        /// <param name="options">options which specify any prepending for quoting</param>
        /// <param name="maxParentLevel">the maximum number of parent levels to assemble</param>
        /// <returns>the full path name to the identifier</returns>
        public static string BuildParentChildPathName(DataAcInt.IQuotedIdentifier identifier, List<String> pathList,
            DataAcInt.PathOptions options = DataAcInt.PathOptions.None,
            Int32 maxParentLevel = Int32.MaxValue)
        {
            if (!BuildParentChildPathList(identifier: identifier,
                pathList: pathList,
                options: options,
                maxParentLevel: maxParentLevel))
            {
                return null;
            }
            // The list is built child first, then parents; the final true passed to AddRange
            // presumably lets the helper order the parts.
            return AssemblePathList(identifier.SyntaxHelper, pathList, options);
        }

        /// <summary>
        /// Builds the parent child path list from another IQuotedIdentifier
        /// </summary>
        /// <param name="identifier">the IQuotedIdentifier (normally a TableDescriptor or a ColumnDescriptor) to append</param>
        /// <param name="pathList">the path list to fill out</param>
        /// <param name="options">options which specify any prepending for quoting</param>
        /// <param name="maxParentLevel">the maximum number of parent levels to assemble</param>
        public static bool BuildParentChildPathList(DataAcInt.IQuotedIdentifier identifier, List<String> pathList,
            DataAcInt.PathOptions options = DataAcInt.PathOptions.None,
            Int32 maxParentLevel = Int32.MaxValue)
        {
            bool preParentName = options.HasFlag(DataAcInt.PathOptions.AliasParent);
            bool preName = options.HasFlag(DataAcInt.PathOptions.AliasChild);

            if (identifier == null ||
                identifier.SyntaxHelper == null ||
                pathList == null)
            {
                return false;
            }

            // Any earlier contents of the caller's list are discarded.
            pathList.Clear();

            // add my name
            pathList.Add(preName && !String.IsNullOrWhiteSpace(identifier.Alias) ? identifier.Alias : identifier.Name);

            // add all my parents name
            var currentParent = identifier.Parent;
            // maxParentLevel counts parents only: 1 gives the name plus its immediate parent, and
            // 0 gives the name alone.
            for (int i = 0; i < maxParentLevel && currentParent != null; currentParent = currentParent.Parent, i++)
            {
                pathList.Add(preParentName && !String.IsNullOrWhiteSpace(currentParent.Alias) ? currentParent.Alias : currentParent.Name);
            }
            return true;
        }

        /// <summary>
        /// Assembles the path list.
        /// </summary>
        /// <param name="pathList">The path list.</param>
        /// <param name="options">The options.</param>
        public static string AssemblePathList(DataAcInt.ISyntaxHelper syntaxHelper, List<String> pathList, DataAcInt.PathOptions options = DataAcInt.PathOptions.None)
        {
            bool quote = options.HasFlag(DataAcInt.PathOptions.Quote);
            bool escape = options.HasFlag(DataAcInt.PathOptions.Escape);

            if (syntaxHelper == null)
            {
                return null;
            }

            if (pathList == null || pathList.Count == 0)
            {
                return null;
            }

            // The helper is stateful and shared, so it is cleared before each assembly;
            // FinalString is only valid until the next Clear.
            syntaxHelper.Clear();
            syntaxHelper.AddRange(pathList, quote, escape, true);
            return syntaxHelper.FinalString;
        }
        #endregion Static Methods

        #region Methods
        public string UnQuoteName(string name)
        {
            if (SyntaxHelper == null)
            {
                return null;
            }
            return SyntaxHelper.UnQuoteName(name);
        }

        /// <summary>
        /// Builds the parent child path name from another IQuotedIdentifier
        /// </summary>
        /// <param name="defaultValue">the name from the derived object to append</param>
        /// <param name="options">options which specify any prepending for quoting</param>
        /// <param name="maxParentLevel">the maximum number of parent levels to assemble</param>
        /// <returns>the full path name to the identifier</returns>
        protected string BuildParentChildPathName(string defaultValue,
            DataAcInt.PathOptions options,
            Int32 maxParentLevel = Int32.MaxValue)
        {
            if (SyntaxHelper == null)
            {
                // Without a SyntaxHelper the plain fallback name is returned, so callers still get
                // a usable name.
                return defaultValue;
            }
            return BuildParentChildPathName(this, _pathList, options, maxParentLevel);
        }
        #endregion Methods
    }
}
