using System;
using System.Collections.Generic;
using System.Text;

namespace Seagull.BtSystem.Wizard.LogDb
{
    internal enum ESqlAuthenticationType
    {
        Windows,
        SqlServer
    }

    /// <summary>What the wizard does to the database.</summary>
    [Flags]
    internal enum DatabaseFacets
    {
        None = 0,
        Create = 1,
        Upgrade = 2,
        SchemaOnly = 4,
        Backup = 8
    }

    /// <summary>A SQL server the user chose, kept in the recently-used list as "server|authentication|user".</summary>
    internal class ServerSelectionInfo
    {
        public string ServerName { get; set; }
        public ESqlAuthenticationType Authentication { get; set; }
        public string UserName { get; set; }

        public bool FromString(string text)
        {
            string[] parts = (text ?? string.Empty).Split('|');
            ESqlAuthenticationType authentication;
            if (parts.Length != 3 || parts[0].Length == 0 || !Enum.TryParse(parts[1], out authentication))
                return false;
            ServerName = parts[0];
            Authentication = authentication;
            UserName = parts[2];
            return true;
        }

        public override string ToString()
        {
            return ServerName + "|" + Authentication + "|" + UserName;
        }

        /// <summary>The same server (names compared without case).</summary>
        public override bool Equals(object obj)
        {
            ServerSelectionInfo other = obj as ServerSelectionInfo;
            return other != null && string.Equals(ServerName, other.ServerName, StringComparison.OrdinalIgnoreCase);
        }

        public override int GetHashCode()
        {
            return (ServerName ?? string.Empty).ToUpperInvariant().GetHashCode();
        }

        public void CopyFrom(ServerSelectionInfo other)
        {
            ServerName = other.ServerName;
            Authentication = other.Authentication;
            UserName = other.UserName;
        }
    }

    /// <summary>
    /// One batch of a SQL script (the lines up to GO): whether it selects a database, runs
    /// without a transaction wrapper (NoOp), creates a procedure, and the message resource it names.
    /// </summary>
    internal class SQLScriptBlock
    {
        private readonly StringBuilder m_text = new StringBuilder();

        public int StartLine { get; set; }
        public int LineCount { get; private set; }
        public bool HasSelectDatabase { get; set; }
        public string MessageID { get; set; }
        public bool Procedure { get; set; }
        public bool NoOp { get; private set; }
        public bool Complete { get; private set; }
        public string Text { get { return m_text.ToString(); } }

        /// <summary>Counts a line that adds no text (blank or a comment).</summary>
        public void AddLine()
        {
            LineCount++;
        }

        /// <summary>Adds a line; the block end (GO) is not part of the text.</summary>
        public void AddLine(string text, bool noOp, bool end)
        {
            LineCount++;
            NoOp |= noOp;
            if (end)
                Complete = true;
            else
                m_text.AppendLine(text);
        }
    }

    /// <summary>The wizard's log: a file in the temp folder.</summary>
    internal class Logger
    {
        private static readonly Logger s_instance = new Logger();
        private readonly string m_file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "LogDbWizard.log");

        public static Logger Instance { get { return s_instance; } }

        public void Error(string message)
        {
            Write("Error", message);
        }

        public void Info(string message)
        {
            Write("Info", message);
        }

        private void Write(string level, string message)
        {
            try
            {
                lock (this)
                    System.IO.File.AppendAllText(m_file, string.Format("{0:u} {1}: {2}{3}", DateTime.Now, level, message, Environment.NewLine));
            }
            catch (Exception)
            {
            }
        }
    }
}
