using Seagull.Integrations.Properties;
using Seagull.Scripting;
using System.CodeDom.Compiler;
using System.Reflection;

namespace Seagull.Integrations.Actions
{
	public class ScriptRunner
	{
		protected CodeEngine _codeEngine;
		protected CompilerResults _compilerResults;
		/// <summary>
		/// Starts true so that the first Run always compiles.
		/// </summary>
		protected bool _needsCompile = true;

		public ScriptRunner(DotNetScriptType scriptType)
		{
			// Any script type other than CSharp selects the VB.NET template.
			if (scriptType == DotNetScriptType.CSharp)
				this._codeEngine = new CodeEngine(new CSharpScriptTemplate());
			else
				this._codeEngine = new CodeEngine(new VBNetScriptTemplate());
		}

		public string MethodCode
		{
			get
			{
				return this._codeEngine.TemplateParameters.MethodCode;
			}

			set
			{
				// Assigning an unchanged value does not force a recompile.
				if (value != this._codeEngine.TemplateParameters.MethodCode)
				{
					this._codeEngine.TemplateParameters.MethodCode = value;
					this._needsCompile = true;
				}
			}
		}

		public string TemplateCode
		{
			get
			{
				return this._codeEngine.TemplateParameters.TemplateCode;
			}

			set
			{
				if (value != this._codeEngine.TemplateParameters.TemplateCode)
				{
					this._codeEngine.TemplateParameters.TemplateCode = value;
					this._needsCompile = true;
				}
			}
		}

		public string ClassName
		{
			get { return this._codeEngine.TemplateParameters.ClassName; }
			set 
			{ 
				if(value != this._codeEngine.TemplateParameters.ClassName)
				{
					this._codeEngine.TemplateParameters.ClassName = value;
					this._needsCompile = true;
				}
			}
		}

		public void AddUsingStatement(string usingStatement)
		{
			this._codeEngine.TemplateParameters.UsingStatements.Add(usingStatement);
			this._needsCompile = true;
		}

		public void AddReferenceAssembly(string assembly)
		{
			this._codeEngine.TemplateParameters.ReferenceAssemblies.Add(assembly);
			this._needsCompile = true;
		}

		/// <summary>
		/// Does not clear _needsCompile, so a later Run still recompiles after an explicit call.
		/// </summary>
		public CompilerResults Compile()
		{
			this._compilerResults = this._codeEngine.Compile();
			return this._compilerResults;
		}
		
		public object Run(string methodName, object[] parameters, IRunScriptContext runScriptContext = null)
		{
			if (this._needsCompile)
			{
				this.Compile();
				// Warnings count as failures too. The flag stays true, so the next Run compiles
				// again.
				if (this._compilerResults.Errors.HasErrors || this._compilerResults.Errors.HasWarnings)
					throw new CodeCompilerException(this._compilerResults, this._codeEngine.CompiledSourceCode);

				this._needsCompile = false;
			}

			if (runScriptContext != null)
			{
				this._codeEngine.OnRunObjectInitialization += (codeObject) => 
				{
					var codeObjectType = codeObject.GetType();
					var propertyInfos = codeObjectType.GetProperties();
					foreach (var propertyInfo in propertyInfos)
					{
						// Only the first writable property whose declared type is exactly
						// IRunScriptContext receives the context.
						if (propertyInfo.PropertyType == typeof(IRunScriptContext) && propertyInfo.CanWrite)
						{
							propertyInfo.SetValue(codeObject, runScriptContext, null);
							break;
						}
					}
				};
			}

			return this._codeEngine.RunMethod(methodName, parameters);
		}
	}
}
