using System;
using System.CodeDom.Compiler;
using System.Reflection;
using Seagull.Scripting.Properties;

namespace Seagull.Scripting
{
    /// <summary>
    /// Primary engine for compiling and running code expressions 
    /// and methods.
    /// </summary>
    public class CodeEngine
    {
        private ICodeTemplate _codeTemplate;
        private Assembly _compileAssembly;

        /// <summary>
        /// An event handler that is called after the object is created
        /// during runtime but before the methods are to be executed.
        /// 
        /// This allows you to initialize the object if needed.
        /// </summary>
        public event Action<Object> OnRunObjectInitialization;

        /// <summary>
        /// Creates a new code engine using the selected code language to select
        /// the default code template.  To specify a different code template 
        /// use the constructor taking a code template.
        /// </summary>
        public CodeEngine(CodeLanguage scriptLanguage)
        {
            // Create the default code template for the language selected.
            _codeTemplate = CreateCodeTemplate(scriptLanguage);
        }

        /// <summary>
        /// Creates a new code engine with the selected code template that 
        /// defines the provider used to compiled the code.
        /// </summary>
        public CodeEngine(ICodeTemplate template)
        {
            _codeTemplate = template;
        }

        /// <summary>
        /// Returns the parameters of the code template containing the code
        /// for the methods to be compiled.
        /// </summary>
        public CodeTemplateParameters TemplateParameters
        {
            get
            {
                return _codeTemplate.Parameters;
            }
        }

        public string CompiledSourceCode { get; private set; }

        /// <summary>
        /// Called to compile the code for the code template.
        /// </summary>
        /// <returns>CompilerResults - the results of the compiled code.</returns>
        public CompilerResults Compile()
        {
            // Create the compiler parameters.
            var compilerParameters = new CompilerParameters();

            // Create a compiler parameters that generates the assembly in memory.
            compilerParameters.GenerateInMemory = true;
            // Treat compiler warnings as errors.
            compilerParameters.TreatWarningsAsErrors = true;
            // Level 4 reports every warning, and with TreatWarningsAsErrors any warning fails the
            // compile.
            compilerParameters.WarningLevel = 4;

            // Set the reference assemblies on the compiler parameters.
            foreach (var assembly in TemplateParameters.ReferenceAssemblies)
            {
                compilerParameters.ReferencedAssemblies.Add(assembly);
            }

            // Get the code provider and the compiled code.
            var codeProvider = _codeTemplate.Provider;
            // Kept so exceptions and run results can show the exact source that was compiled.
            CompiledSourceCode = _codeTemplate.CreateSourceCode().ToString();

            // For compiling generate the code in memory and not temp files.
            // So we have to combine the CompilerParamters and any source code to compile
            // in this case the script code.
            var compilerResults = codeProvider.CompileAssemblyFromSource(compilerParameters, 
                                                                        new string[] { CompiledSourceCode });

            // Has the results errors or warnings.
            if (compilerResults.Errors.HasErrors || compilerResults.Errors.HasWarnings)
            {
                // Yep, set the compiled assembly to null so we can tell we have to
                // compile again.
                _compileAssembly = null;
            }
            else
            {
                // No, hold onto the compiled assembly.
                _compileAssembly = compilerResults.CompiledAssembly;
            }

            // Return the compiler results for parsing.
            return compilerResults;
        }

        /// <summary>
        /// Runs a method with the name specified in the code template
        /// some arguments.
        /// </summary>
        /// <returns>Object results we do not know the type to expect
        /// back from the compiled methods.</returns>
        public object RunMethod(string methodName, object[] arguments)
        {
            return RunCode(methodName, arguments);
        }

        /// <summary>
        /// Run expresion from the code template that should have
        /// a value to return back.  Typically this is used for 
        /// expressions to parse form other code to match string patterns
        /// or to calculate a value.
        /// </summary>
        public T RunExpression<T>()
        {
            // The cast throws InvalidCastException if the method's return type does not match T;
            // null casts only to reference or nullable types.
            return (T)RunCode(_codeTemplate.Parameters.ExpressionMethodName);
        }

        /// <summary>
        /// Creates a new code template with a default task for the selected code language.
        /// </summary>
        private ICodeTemplate CreateCodeTemplate(CodeLanguage codeLanguage)
        {
            switch (codeLanguage)
            {
                case CodeLanguage.VB:
                    return new VBCodeTemplate();
                case CodeLanguage.CSharp:
                    return new CSharpCodeTemplate();
                default:
                    throw new CodeEngineException("The language selected is not supported.");
            }
        }

        /// <summary>
        /// Runs code defaulting with no arguments.
        /// </summary>
        private object RunCode(string methodName)
        {
            return RunCode(methodName, null);
        }

        /// <summary>
        /// Runs code with the methodName specified and a set of arguements.
        /// </summary>
        private object RunCode(string methodName, object[] arguments)
        {
            // Double check we have this code compiled.
            if (_compileAssembly == null)
            {
                throw new CodeEngineException(Resources.RunError_NotCompiled);
            }

            // Find the class type defined in the code template.
            var classType = _compileAssembly.GetType(_codeTemplate.Parameters.ClassName);
            // Check the class type was found from the assembly.
            if (classType == null)
            {
                throw new CodeEngineException(string.Format(Resources.RunError_ClassTypeNotFound, _codeTemplate.Parameters.ClassName));
            }

            // Create an instace of the class object.
            var methodInvoke = Activator.CreateInstance(classType);

            // Find the methodName specified.
            var methodInfo = classType.GetMethod(methodName);
            // Make sure we have a methodInfo object from the assembly.
            if (methodInfo == null)
            {
                throw new CodeEngineException(string.Format(Resources.RunError_MethodNotFound, methodName));
            }

            // When the object is created but not yet executed fire an event 
            // to allow the caller to initialize the fields on the object as 
            // needed.
            if (OnRunObjectInitialization != null)
            {
                // Runs after the method is found but before it is invoked, so handlers can set
                // fields the method reads.
                OnRunObjectInitialization(methodInvoke);
            }

            // Exceptions from the user code arrive wrapped in TargetInvocationException.
            return methodInfo.Invoke(methodInvoke, arguments);
        }
    }
}
