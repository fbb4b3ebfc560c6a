/*
 * Builds C# source for a script class by filling placeholders in a fixed template that declares a
 * class with an IRunScriptContext property, a set of using directives and caller-supplied method
 * code. The constructor sets the reference assemblies (framework libraries plus the assemblies
 * holding CodeTemplateParameters and VariableDictionary), the class name and the template text.
 * CreateSourceCode then replaces the class name, the optional using statements and the method code
 * in that order. Parameters, including MethodCode, must be filled in before CreateSourceCode is
 * called.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using Seagull.Scripting;
using Seagull.Scripting.Extensions.Collections;

namespace Seagull.Integrations.Actions
{
    public class CSharpScriptTemplate : CSharpCodeTemplate
    {
        public CSharpScriptTemplate()
        {
            string scriptExtensions = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            string scriptingExtensionsAssembly = typeof(CodeTemplateParameters).Assembly.Location;
            string collectionsAssembly = typeof(VariableDictionary).Assembly.Location;

            Parameters = new CodeTemplateParameters();
            Parameters.ReferenceAssemblies.Add("System.dll");
            Parameters.ReferenceAssemblies.Add("System.Core.dll");
            Parameters.ReferenceAssemblies.Add("Microsoft.CSharp.dll");
            Parameters.ReferenceAssemblies.Add(scriptingExtensionsAssembly);
            Parameters.ReferenceAssemblies.Add(collectionsAssembly);
            Parameters.ClassName = "Script";
            Parameters.TemplateCode =
              @"using System;
using System.IO;
using System.IO.Ports;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Seagull.Integrations.Actions;
using Seagull.Scripting.Extensions.Collections;
%UsingStatements%

public class %ClassName%
{
  public IRunScriptContext RunScriptContext { get; set; }
%MethodCode%
};";
        }

        public override StringBuilder CreateSourceCode()
        {
            StringBuilder resultSourceCode = new StringBuilder(Parameters.TemplateCode.Trim());
            resultSourceCode.Replace(CodeTemplateParameters.ClassNameField, Parameters.ClassName);

            // With no using statements, the placeholder is deleted so the generated code keeps no
            // stray marker.
            if (Parameters.UsingStatements.Count >= 1)
            {
                resultSourceCode.Replace(CodeTemplateParameters.UsingStatementsField, CreateUsingStatements().ToString());
            }
            else
            {
                RemoveUnusedVariable(resultSourceCode, CodeTemplateParameters.UsingStatementsField);
            }

            resultSourceCode.Replace(CodeTemplateParameters.MethodCodeField, Indent(Parameters.MethodCode));

            return resultSourceCode;
        }

        private static string Indent(string snippet)
        {
            if (string.IsNullOrEmpty(snippet))
            {
                return string.Empty;
            }

            // Trims the snippet, then puts two spaces before the first line and after each CRLF,
            // so "a\r\nb" becomes "  a\r\n  b" to match the class body indent; lines split by a
            // bare LF are not indented.
            return "  " + snippet.Trim().Replace("\r\n", "\r\n  ");
        }

        private static void RemoveUnusedVariable(StringBuilder sourceCode, string variable)
        {
            // Removing the CRLF together with the placeholder drops its whole line; the second
            // Replace catches a placeholder that has no CRLF before it.
            sourceCode.Replace("\r\n" + variable, string.Empty);
            sourceCode.Replace(variable, string.Empty);
        }
    }
}
