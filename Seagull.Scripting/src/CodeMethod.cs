using System.CodeDom.Compiler;

namespace Seagull.Scripting
{
    /// <summary>
    /// Class for compiling and running methods as compiled code.
    /// </summary>
    public class CodeMethod
    {
        protected CodeEngine _codeEngine;
        protected CompilerResults _compilerResults;

        /// <summary>
        /// Flag for whether the CodeMethod needs to recompile code.
        /// </summary>
        protected bool _needsCompile = true;

        /// <summary>
        /// Creates a new CodeMethod using the language selected.
        /// </summary>
        public CodeMethod(CodeLanguage codeLanguage)
        {
            // Only MethodCode is set by this class; the expression and value-method markers stay
            // empty unless set on the parameters.
            _codeEngine = new CodeEngine(codeLanguage);
        }

        /// <summary>
        /// Creates a new CodeMethod using the code template for the compiler.
        /// </summary>
        public CodeMethod(ICodeTemplate template)
        {
            _codeEngine = new CodeEngine(template);
        }

        /// <summary>
        /// The code for all the methods to be compiled.
        /// </summary>
        public string MethodCode
        {
            get
            {
                return _codeEngine.TemplateParameters.MethodCode;
            }

            set
            {
                if (value != _codeEngine.TemplateParameters.MethodCode)
                {
                    _codeEngine.TemplateParameters.MethodCode = value;
                    // Need to recompile since the method has changed.
                    _needsCompile = true;
                }
            }
        }

        /// <summary>
        ///  The code template for the compiler to use for compiling the code.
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
        /// The class name of the code to be compiled.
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
        /// Adds a using/import statement to the compiled code for the method.
        /// </summary>
        public void AddUsingStatement(string usingStatement)
        {
            _codeEngine.TemplateParameters.UsingStatements.Add(usingStatement);
            // Need to recompile since the template has changed.
            _needsCompile = true;
        }

        /// <summary>
        /// Adds a reference assembly to the code to be compiled for the method.
        /// </summary>
        public void AddReferenceAssembly(string assembly)
        {
            _codeEngine.TemplateParameters.ReferenceAssemblies.Add(assembly);
            // Need to recompile since the reference assembly has changed.
            _needsCompile = true;
        }

        /// <summary>
        /// Compiles the methods.
        /// </summary>
        public CompilerResults Compile()
        {
            _compilerResults = _codeEngine.Compile();
            return _compilerResults;
        }

        /// <summary>
        /// Runs a compiled methid with arguments.
        /// </summary>
        public object Run(string methodName, object[] arguments)
        {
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
            return _codeEngine.RunMethod(methodName, arguments);
        }

        /// <summary>
        /// The method code does not throw any exceptions but wraps the results in a code run results class.
        /// </summary>
        public CodeRunResults<object> TryRun(string methodName, object[] arguments)
        {
            var compiledResults = new CodeRunResults<object>();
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
                // The next call recompiles even though the code is unchanged.
                _needsCompile = true;
                return compiledResults;
            }

            // Run the code engine and return the results.
            compiledResults.Value = _codeEngine.RunMethod(methodName, arguments);

            // Return the run resulst.
            return compiledResults;
        }
    }
}
