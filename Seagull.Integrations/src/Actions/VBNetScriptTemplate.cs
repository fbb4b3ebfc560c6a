using System;
using System.Text;
using Seagull.Scripting;

namespace Seagull.Integrations.Actions
	{
	public class VBNetScriptTemplate : VBCodeTemplate
		{
		#region Constructors
		/// <summary>
		/// Creates an instance of the VBNetScriptTemplate class.
		/// </summary>
		public VBNetScriptTemplate()
			{
			// These assemblies are passed by file location so that scripts compile against the
			// same copies this service loaded.
			string variableDictionaryAssembly = typeof(VariableDictionary).Assembly.Location;
			string codeTemplateAssembly = typeof(CodeTemplateParameters).Assembly.Location;

			// Setup the default set of code generation parameters
			Parameters = new CodeTemplateParameters();

			// Setup default reference assemblies
			Parameters.ReferenceAssemblies.Add("System.dll");
			Parameters.ReferenceAssemblies.Add("System.Core.dll");
			Parameters.ReferenceAssemblies.Add("Microsoft.VisualBasic.dll");
			Parameters.ReferenceAssemblies.Add(codeTemplateAssembly);
			Parameters.ReferenceAssemblies.Add(variableDictionaryAssembly);

			// Name of the class to generate
			Parameters.ClassName = "Script";

			// Main code generation template, VB version.
			// Note: The following default-using statements are used:
			//
			//   System
			//   System.IO
			//   System.IO.Ports
			//   System.Collections.Generic
			//   System.Net.Sockets
			//   System.Text
			//   System.Threading
			//   Seagull.Integrations.Actions
			//   Seagull.Scripting.Extensions.Collections
			//
			Parameters.TemplateCode = @"Option Strict Off
Imports System
Imports System.IO
Imports System.IO.Ports
Imports System.Collections.Generic
Imports System.Net.Sockets
Imports System.Text
Imports System.Threading
Imports Seagull.Integrations.Actions
Imports Seagull.Scripting.Extensions.Collections
%UsingStatements%

Class %ClassName%
  Public Property RunScriptContext As IRunScriptContext
%MethodCode%
End Class";
			}
		#endregion

		#region Public Methods
		/// <summary>
		/// Creates the VB source code based on template and parameters.
		/// </summary>
		/// <returns>The source code with code replaced into the template.</returns>
		public override StringBuilder CreateSourceCode()
			{
			StringBuilder sourceCode = new StringBuilder(Parameters.TemplateCode.Trim());

			sourceCode.Replace(CodeTemplateParameters.ClassNameField, Parameters.ClassName);

			// With no extra Imports, the placeholder line is removed rather than replaced with
			// empty text.
			if (Parameters.UsingStatements.Count >= 1)
				{
				sourceCode.Replace(
					CodeTemplateParameters.UsingStatementsField,
					CreateUsingStatements().ToString());
				}
			else
				{
				RemoveUnusedVariable(sourceCode, CodeTemplateParameters.UsingStatementsField);
				}

			sourceCode.Replace(CodeTemplateParameters.MethodCodeField, Indent(Parameters.MethodCode));

			return sourceCode;
			}
		#endregion

		#region Private Methods
		private static string Indent(string snippet)
			{
			// Null or empty method code leaves the class holding only the RunScriptContext
			// property.
			if (string.IsNullOrEmpty(snippet))
				{
				return string.Empty;
				}

			// Two spaces go after every CRLF, so each line of the snippet sits inside the Class
			// block. A bare LF gets no indent. For example, "Sub A()\r\nEnd Sub" becomes "\r\n
			// Sub A()\r\n  End Sub".
			return 
				"\r\n  " + snippet.Trim().Replace(
					"\r\n", 
					"\r\n  ");
			}

		private static void RemoveUnusedVariable(StringBuilder sourceCode, string variable)
			{
			// The placeholder is removed together with the line break before it, so no empty line
			// is left behind.
			sourceCode.Replace("\r\n" + variable, string.Empty);
			// This catches a placeholder that has no CRLF directly before it.
			sourceCode.Replace(variable, string.Empty);
			}
		#endregion
		}
	}
