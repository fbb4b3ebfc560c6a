using System;
using System.Text.RegularExpressions;


namespace Seagull.BtSystem.Wizard.LogDb
{
    /// <summary>
    /// The SQLScriptParser class is used to find breaks in passed in script lines that 
    /// signify the start and end of SQL command text.
    /// It uses Regular Expressions to find these breaks and stores the lines in a block
    /// </summary>
    /// 
    internal class SQLScriptParser
    {
        #region Public Properties

        public Regex NoOpExpression
        {
            get { return m_rgxNoOps; }
            set { m_rgxNoOps = value; }
        }

        public Regex ProcedureExpression
        {
            get { return m_rgxProcedure; }
            set { m_rgxProcedure = value; }
        }

        public Regex EndExpression
        {
            get { return m_rgxBlockEnd; }
            set { m_rgxBlockEnd = value; }
        }

        public Regex UseExpression
        {
            get { return m_rgxUse; }
            set { m_rgxUse = value; }
        }

        public Regex MessageExpression
        {
            get { return m_rgxMessage; }
            set { m_rgxMessage = value; }
        }
        #endregion

        #region Internal/Private Methods

        private int             m_lineNumber;

        /// <summary>
        /// Feeds one script line into the current block. It returns false only for null, empty or
        /// whitespace-only lines, and even those are recorded through AddLine(). Line numbers keep
        /// counting across calls until Reset().
        /// </summary>
        public bool ParseLine( string sLine, SQLScriptBlock block )
        {
            // The counter moves before any check, so blank lines still keep block line numbers
            // aligned with the script file.
            m_lineNumber++;

            // A StartLine of 0 means the block has no lines yet, so the first line passed sets it,
            // even if that line is blank.
            if ( block.StartLine == 0 )
                block.StartLine = m_lineNumber;

            if ( string.IsNullOrEmpty(sLine) )
            {
                block.AddLine();
                return false;
            }

            // Patterns are matched against the trimmed text, so their ^ and $ anchors ignore
            // surrounding whitespace. For example, "  GO  " still ends a block.
            string sScript = sLine.Trim();

            if ( string.IsNullOrEmpty(sScript) )
            {
                block.AddLine();
                return false;
            }

            // This is set by any matching line and never cleared here, so the flag covers the
            // whole block.
            if ( ContainsUse(sScript) )
                block.HasSelectDatabase = true;

            string sMessage = GetMessageID(sScript);
            // A found ID overwrites MessageID, but a line without one keeps the earlier value.
            if ( !string.IsNullOrEmpty(sMessage) )
            {

                block.MessageID = sMessage;
            }

            Match match = m_rgxProcedure.Match(sScript);
            if( match.Success )
            {

                // This is set here but never cleared, so a single matching line marks the whole
                // block as a procedure.
                block.Procedure = true;
            }

            bool noOpIsNecessary = NoOpIsNecessary( sScript );

            match = m_rgxBlockEnd.Match( sScript );
            // A line ends the block only when the whole trimmed line is GO in any case. For
            // example, "go" matches but "GO;" does not.
            block.AddLine( sScript, noOpIsNecessary, match.Success );

            return true;
        }
        
        /// <summary>
        /// Only the line numbering restarts. Any replaced patterns stay in place.
        /// </summary>
        public void Reset()
        {
            m_lineNumber = 0;
        }

        /// <summary>
        /// ParseLine calls the procedure and block-end patterns directly, so those two must stay
        /// non-null. A null no-op, use or message pattern simply turns that check off.
        /// </summary>
        private Regex m_rgxNoOps         = cnDefaultNoOps;
        private Regex m_rgxBlockEnd      = cnDefaultBlockEnd;
        private Regex m_rgxProcedure      = cnDefaultCreateProc;
        private Regex m_rgxUse = cnDefaultUse;
        private Regex m_rgxMessage      = cnDefaultMessage;

        private bool NoOpIsNecessary( string sScript )
        {
            if ( m_rgxNoOps == null )
            {
                return false;
            }

            Match match = m_rgxNoOps.Match(sScript);
            return match.Success;
        }

        private bool ContainsUse(string sScript)
        {
            //the cnDefaultUse has a value
            if (m_rgxUse == null)
            {

                return false;
            }

            Match match = m_rgxUse.Match(sScript);
            return match.Success;
        }

        private string GetMessageID(string sScript)
        {
            // retrieve Resource id
            
            //the cnDefaultMessage has a value
            if (m_rgxMessage == null)
            {
                return string.Empty;
            }

            Match match = m_rgxMessage.Match(sScript);
            if( !match.Success )
            {

                return string.Empty;
            }
            
            // This returns only the named group. For example, "-- RESOURCE: IDS_ABC" yields
            // "IDS_ABC".
            return match.Groups[cnsMessage].Value;
        }

        #region Constants and Static Variables

        /// <summary>
        /// This must match the group name built into cnDefaultMessage, or GetMessageID returns an
        /// empty value for every match.
        /// </summary>
        static private readonly string      cnsMessage		            = "message";


        // Regular expression used for finding SQL operations that do NOT require a begin transaction ...commit transaction wrapper
        static private readonly Regex      cnDefaultNoOps           = new Regex(
            @"(^begin tran|\s+commit|^IF\s+\@\@ERROR\<\>0\s+|^drop database)",
            RegexOptions.IgnoreCase);

        // Regular expression used for finding the end of a script block
        static private readonly Regex       cnDefaultBlockEnd        = new Regex(
            "(^GO$)", RegexOptions.IgnoreCase);

        // Regular expression used for finding the creation of a stored procedure
        static private readonly Regex       cnDefaultCreateProc      = new Regex(
            "create proc",
            RegexOptions.IgnoreCase);

        /// <summary>
        /// Matches a line that starts with a USE of the $(dbname) placeholder in brackets, with
        /// spaces allowed inside them, e.g. "use [ $(dbname) ]".
        /// </summary>
        static private readonly Regex       cnDefaultUse      = new Regex(
            @"^use\s+\[\s*\$\(dbname\)\s*\]",
            RegexOptions.IgnoreCase);
        
        /// <summary>
        /// The group name comes from cnsMessage so both stay in step. The ID must start with IDS_
        /// followed by word characters.
        /// </summary>
        static private readonly Regex       cnDefaultMessage      = new Regex(
            @"RESOURCE:\s*(?<" + cnsMessage + ">IDS_\\w+)",
            RegexOptions.IgnoreCase);

        #endregion

        #endregion
    }
}
