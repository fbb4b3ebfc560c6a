using System.Collections.Generic;
using System.Linq;

namespace Seagull.Framework.Utility
{
    /// <summary>
    /// Replaces every registered search string in a target string with its replacement. Longer
    /// search strings are replaced first, so "?Name" never eats the front of "?NameX".
    /// </summary>
    public class MultiStringReplacer
    {
        private readonly List<string> _searches = new List<string>();
        private readonly List<string> _replacements = new List<string>();

        public int Count
        {
            get { return _searches.Count; }
        }

        /// <summary>The replacement string at the given index.</summary>
        public string this[int index]
        {
            get { return _replacements[index]; }
            set { _replacements[index] = value; }
        }

        public virtual void Add(string search, string replace)
        {
            _searches.Add(search);
            _replacements.Add(replace ?? string.Empty);
        }

        public virtual void DoReplacements(ref string targetString)
        {
            if (string.IsNullOrEmpty(targetString)) { return; }

            foreach (int i in Enumerable.Range(0, Count).OrderByDescending(i => _searches[i].Length))
            {
                targetString = targetString.Replace(_searches[i], _replacements[i]);
            }
        }

        public virtual void Clear()
        {
            _searches.Clear();
            _replacements.Clear();
        }
    }
}
