using System.CodeDom.Compiler;

namespace Seagull.Scripting
{
    /// <summary>
    /// CodeExpression class for compiling and running code expressions of types.
    /// </summary>
    public class CodeExpression<T>
    {
        private CodeEngine _codeEngine;
        private CompilerResults _compilerResults;

        /// <summary>
        /// Flag for whether the CodeExpression needs to recompile code.
        /// </summary>
        private bool _needsCompile = true;

        /// <summary>
        /// Creates a new code expression with the called language to compile.
        /// </summary>
        public CodeExpression(CodeLanguage codeLanguage)
        {
            // A fresh engine per instance, so each expression owns its own template parameters and
            // compiled assembly.
            _codeEngine = new CodeEngine(codeLanguage);
            // Set the return type for the expected type on the compile class.
            _codeEngine.TemplateParameters.ExpressionReturnType = typeof(T);
        }

        /// <summary>
        /// Creates a new code expression using the called code template for compiling the code.
        /// </summary>
        public CodeExpression(ICodeTemplate template)
        {
            _codeEngine = new CodeEngine(template);
            // Set the return type for the expected type on the compile class.
            _codeEngine.TemplateParameters.ExpressionReturnType = typeof(T);
        }

        /// <summary>
        /// The expression that will be compiled into code.
        /// </summary>
        public string Expression
        {
            get
            {
                return _codeEngine.TemplateParameters.Expression;
            }

            set
            {
                // Setting the same value again keeps the current compiled assembly instead of
                // forcing a recompile.
                if (value != _codeEngine.TemplateParameters.Expression)
                {
                    _codeEngine.TemplateParameters.Expression = value;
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
            // Duplicates are not filtered, so adding the same namespace twice emits it twice.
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
        /// Compiles the code for the code expression.
        /// </summary>
        public CompilerResults Compile()
        {
            // Compiles regardless of the flag and does not clear it, so the next Run or TryRun
            // compiles again.
            _compilerResults = _codeEngine.Compile();
            return _compilerResults;
        }

        /// <summary>
        /// Runs the compiled code expression.
        /// If compiled code was not present, will compile the code then run.
        /// </summary>
        public T Run()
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
            return _codeEngine.RunExpression<T>();
        }

        /// <summary>
        /// Trys to run the code expression and returns the results in a type value.
        /// </summary>
        public CodeRunResults<T> TryRun()
        {
            var compiledResults = new CodeRunResults<T>();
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
                compiledResults.Value = default(T);
                // Keeping the flag set means a later call retries compilation, even if nothing was
                // changed.
                _needsCompile = true;
                return compiledResults;
            }

            // Run the code engine and return the results.
            compiledResults.Value = _codeEngine.RunExpression<T>();

            // Return the run results.
            return compiledResults;
        }
    }
}
