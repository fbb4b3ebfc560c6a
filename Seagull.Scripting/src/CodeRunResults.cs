using System.CodeDom.Compiler;

namespace Seagull.Scripting
{
    /// <summary>
    /// Wrapper class for holding code compiler results and a value returned.
    /// </summary>
    public class CodeRunResults<TValue>
    {
        /// <summary>
        /// The code compiler results.
        /// </summary>
        public CompilerResults CompilerResults { get; set; }

        /// <summary>
        /// The compiled source code.
        /// </summary>
        public string CompiledSourceCode { get; set; }

        /// <summary>
        /// The value of the run results.
        /// </summary>
        public TValue Value { get; set; }

        /// <summary>
        /// Returns true if the code had errors.
        /// </summary>
        public bool HasErrors
        {
            // Null CompilerResults counts as an error, so a result that was never filled in reads
            // as failed.
            get
            {
                return CompilerResults == null || CompilerResults.Errors.HasErrors;
            }
        }

        /// <summary>
        /// Returns true if the run had any compiler warnings.
        /// </summary>
        public bool HasWarnings
        {
            get
            {
                // Null CompilerResults also reports warnings, matching HasErrors.
                return CompilerResults == null || CompilerResults.Errors.HasWarnings;
            }
        }
    }
}
