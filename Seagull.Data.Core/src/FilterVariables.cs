using Seagull.Framework.Utility;

namespace Seagull.Data.Core
{
    public class FilterVariables : MultiStringReplacer
    {
        //------------------------------
        // FilterVariables::Add
        //------------------------------
        public override void Add(string search, string replace)
        {
            // Once the bulk pass has run it will not run again, so a late entry must be escaped
            // here or it would stay unescaped.
            if (_escapementCompleted && replace != null)
                replace = replace.Replace("'", "''");

            if (search[0] == '?')
                base.Add("\u0001" + search.Substring(1), replace);
            else
                base.Add("\u0001" + search, replace);
        }


        //------------------------------
        // FilterVariables::DoReplacements
        //------------------------------
        public override void DoReplacements(ref string targetString)
        {
            // EscapeApostrophes:
            if (!_escapementCompleted)
            {
                for (int nReplacement = 0; nReplacement < Count; nReplacement++)
                {
                    base[nReplacement] = base[nReplacement].Replace("'", "''");
                }
                
                _escapementCompleted = true;
            }

            targetString = targetString.Replace("?", "\u0001");

            base.DoReplacements(ref targetString);

            targetString = targetString.Replace("\u0001", "?");
        }


		//------------------------------
		// FilterVariables::Clear
		//------------------------------
		public override void Clear()
		{
			base.Clear();

			_escapementCompleted = false;
		}


        //------------------------------
        // Members
        //------------------------------
        private bool _escapementCompleted = false;
    }
}
