using System.CodeDom.Compiler;

namespace Seagull.Scripting
{
    /// <summary>
    /// CodeValueMethod class for compiling and running a value method that transforms a string value.
    /// </summary>
    public class CodeValueMethod
    {
        private CodeEngine _codeEngine;
        private CompilerResults _compilerResults;

        /// <summary>
        /// Flag for whether the CodeValueMethod needs to recompile code.
        /// </summary>
        private bool _needsCompile = true;

        /// <summary>
        /// Creates a new code value method with the called language to compile.
        /// </summary>
        public CodeValueMethod(CodeLanguage codeLanguage)
        {
            _codeEngine = new CodeEngine(codeLanguage);
        }

        /// <summary>
        /// Creates a new code value method using the called code template for compiling the code.
        /// </summary>
        public CodeValueMethod(ICodeTemplate template)
        {
            _codeEngine = new CodeEngine(template);
        }

        /// <summary>
        /// The value method code that will be compiled into code.
        /// </summary>
        public string ValueMethodCode
        {
            get
            {
                return _codeEngine.TemplateParameters.ValueMethodCode;
            }

            set
            {
                if (value != _codeEngine.TemplateParameters.ValueMethodCode)
                {
                    _codeEngine.TemplateParameters.ValueMethodCode = value;
                    // Need to recompile since the method has changed.
                    _needsCompile = true;
                }
            }
        }

        /// <summary>
        /// The template for the compiler to use for compiling the code.
        /// </summary>
        public string TemplateCode
        {
            get
            {
                return _codeEngine.TemplateParameters.TemplateCode;
            }

            set
            {
                if (value != _codeEngine.TemplateParameters.TemplateCode)
                {
                    _codeEngine.TemplateParameters.TemplateCode = value;
                    // Need to recompile since the TemplateCode has changed.
                    _needsCompile = true;
                }
            }
        }

        /// <summary>
        /// The class name for the compiled code.
        /// </summary>
        public string ClassName
        {
            get
            {
                return _codeEngine.TemplateParameters.ClassName;
            }

            set
            {
                if (value != _codeEngine.TemplateParameters.ClassName)
                {
                    _codeEngine.TemplateParameters.ClassName = value;
                    // Need to recompile since the ClassName has changed.
                    _needsCompile = true;
                }
            }
        }

        /// <summary>
        /// Adds a using/import statement to the compiled code.
        /// </summary>
        public void AddUsingStatement(string usingStatement)
        {
            _codeEngine.TemplateParameters.UsingStatements.Add(usingStatement);
            // Need to recompile since the template has changed.
            _needsCompile = true;
        }

        /// <summary>
        /// Adds a reference assembly to the code to be compiled.
        /// </summary>
        public void AddReferenceAssembly(string assembly)
        {
            _codeEngine.TemplateParameters.ReferenceAssemblies.Add(assembly);
            // Need to recompile since the reference assembly has changed.
            _needsCompile = true;
        }

        /// <summary>
        /// Compiles the code for the value method part of a compiled class.
        /// </summary>
        public CompilerResults Compile()
        {
            _compilerResults = _codeEngine.Compile();
            return _compilerResults;
        }

        /// <summary>
        /// Runs the compiled code insize the value method of a compiled class.
        /// If compiled code was not present, will compile the code then run.
        /// </summary>
        public string Run(string value)
        {
            // Null input becomes an empty string, so the generated method never receives null.
            if (value == null)
            {
                value = string.Empty;
            }
            // Does the code need compiling?
            if (_needsCompile)
            {
                // Compile
                Compile();

                // Has the compile results errors or warnings?
                if (_compilerResults.Errors.HasErrors ||
                    _compilerResults.Errors.HasWarnings)
                {
                    // Had a failure, throw an exception with the code compiler errors.
                    throw new CodeCompilerException(_compilerResults, _codeEngine.CompiledSourceCode);
                }

                // Compiled the code no errors - reset the needs compiling flag.
                _needsCompile = false;
            }

            // Run the code after compiling.
            return _codeEngine.RunMethod(_codeEngine.TemplateParameters.ValueMethodName, new object[]{value}).ToString();
        }

        /// <summary>
        /// Trys to run the value method and returns the results in a string value.
        /// </summary>
        public CodeRunResults<string> TryRun(string value)
        {
            if (value == null)
            {
                value = string.Empty;
            }
            var compiledResults = new CodeRunResults<string>();
            if (_needsCompile)
            {
                // Compile the code.
                Compile();
                // Compiled code - reset the needs compiling flag.
                _needsCompile = false;
            }

            // Set the result
            compiledResults.CompilerResults = _compilerResults;
            compiledResults.CompiledSourceCode = _codeEngine.CompiledSourceCode;

            // Check for errors or warnings from the last compile.
            if (_compilerResults.Errors.HasErrors ||
                _compilerResults.Errors.HasWarnings)
            {
                // Had errors or warnings - set the value to null and set a needs compiling flag.
                // This forces the code engine to recompile.
                compiledResults.Value = null;
                // Forces a fresh compile on the next call after a failed one.
                _needsCompile = true;
                return compiledResults;
            }

            // Run the code engine and return the results.
            compiledResults.Value = _codeEngine.RunMethod(_codeEngine.TemplateParameters.ValueMethodName, new object[] { value }).ToString();

            // Return the run results.
            return compiledResults;
        }
    }
}
