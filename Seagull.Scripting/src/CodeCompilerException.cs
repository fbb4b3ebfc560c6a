using System;
using System.CodeDom.Compiler;
using System.Text;
using Seagull.Scripting.Properties;

namespace Seagull.Scripting
{
    /// <summary>
    /// Exception class for showing errors from the code providers.
    /// </summary>
    public class CodeCompilerException : Exception
    {
        private string _compilerMessages = string.Empty;

        /// <summary>
        /// The message text is built once here from the results, so later changes to Results do not
        /// alter Message.
        /// </summary>
        public CodeCompilerException(CompilerResults compilerResults, string sourceCode)
        {
            Results = compilerResults;
            SourceCode = sourceCode;
            _compilerMessages = MessagesToString();
        }

        public override string Message
        {
            get
            {
                return _compilerMessages;
            }
        }

        /// <summary>
        /// The original compiler results.
        /// </summary>
        public CompilerResults Results { get; private set; }

        /// <summary>
        /// The source code for the compiler code.
        /// </summary>
        public string SourceCode { get; private set; }

        /// <summary>
        /// Called to automatically create a string of message to display.
        /// </summary>
        private string MessagesToString()
        {
            // Every entry in Errors is listed, warnings included, one per line using the
            // CompileErrorTemplate resource; with no errors or warnings Message is empty.
            var builder = new StringBuilder();

            if (Results.Errors.HasErrors ||
                Results.Errors.HasWarnings)
            {
                foreach (CompilerError error in Results.Errors)
                {
                    builder.Append(string.Format(Properties.Resources.CompileErrorTemplate, error.Line, error.Column, error.ErrorNumber, error.ErrorText));
                    builder.Append("\n");
                }
            }

            return builder.ToString();
        }
    }
}
