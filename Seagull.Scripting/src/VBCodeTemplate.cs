/*
 * Builds the Visual Basic source that CodeEngine compiles, with the same marker scheme as the C#
 * template. The constructor sets default references, the class name and a template with %...%
 * markers, and CreateSourceCode replaces each marker in turn. Value method, expression and Imports
 * text are generated only from non-empty inputs; otherwise their markers vanish. Option Strict Off
 * in the template lets script code use late binding and implicit narrowing conversions.
 */
using System;
using System.CodeDom.Compiler;
using System.Text;
using Microsoft.VisualBasic;

namespace Seagull.Scripting
{
    /// <summary>
    /// VB code template for compiling VB code.
    /// </summary>
    public class VBCodeTemplate : ICodeTemplate
    {
        public VBCodeTemplate()
        {
            // Location gives the file path of the assembly that holds CodeTemplateParameters. It
            // is referenced so scripts can use this library's types through the imported
            // collections namespace.
            var currentAssemblyDirectory = typeof(CodeTemplateParameters).Assembly.Location;
            Parameters = new CodeTemplateParameters();
            Parameters.ReferenceAssemblies.Add("System.dll");
            Parameters.ReferenceAssemblies.Add("System.Core.dll");
            Parameters.ReferenceAssemblies.Add("Microsoft.VisualBasic.dll");
            Parameters.ReferenceAssemblies.Add(currentAssemblyDirectory);
            // CodeEngine matches this name through Assembly.GetType, and the template places the
            // class outside any namespace.
            Parameters.ClassName = "CodeModule";
            Parameters.TemplateCode = @"
            Option Strict Off

            Imports System
            Imports System.Collections.Generic
            Imports System.Text
            Imports Seagull.Scripting.Extensions.Collections
            %UsingStatements%
            
            Class %ClassName%           

               %MethodCode%
               
               %ValueMethod%
               
               %Expression%            

            End Class
          "; 
        }

        public CodeTemplateParameters Parameters { get; set; }

        public CodeDomProvider Provider
        {
            get
            {
                return new VBCodeProvider();
            }
        }

        public virtual StringBuilder CreateSourceCode()
        {
            var sourceCode = new StringBuilder(Parameters.TemplateCode);
            sourceCode.Replace(CodeTemplateParameters.ClassNameField, Parameters.ClassName);
            // Replacement runs in this fixed order, so marker text inside MethodCode is also
            // substituted by the later steps; a null MethodCode just removes the marker.
            sourceCode.Replace(CodeTemplateParameters.MethodCodeField, Parameters.MethodCode);
            sourceCode.Replace(CodeTemplateParameters.UsingStatementsField, Parameters.UsingStatements.Count >= 1 ? CreateUsingStatements().ToString() :
                                                                                                                      string.Empty);

            sourceCode.Replace(CodeTemplateParameters.ValueMethodField, !string.IsNullOrEmpty(Parameters.ValueMethodCode) ? CreateValueMethod().ToString() :
                                                                                                                      string.Empty);

            sourceCode.Replace(CodeTemplateParameters.ExpressionField, !string.IsNullOrEmpty(Parameters.Expression) ? CreateExpression().ToString() :
                                                                                                                      string.Empty);
            return sourceCode;          
        }

        private StringBuilder CreateExpression()
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrEmpty(Parameters.Expression))
            {
                // A Function without an access modifier is Public in a VB class, which lets
                // CodeEngine's GetMethod find it by name.
                builder.Append("Function ");
                builder.Append(Parameters.ExpressionMethodName);
                builder.Append("() as ");
                builder.Append(Parameters.ExpressionReturnType.FullName);
                builder.Append("\n");
                // The expression is used as a condition. Example: "3 > 2" with return type
                // System.Boolean yields "Function RunExpression() as System.Boolean", then "Return
                // IF((3 > 2), True, False)", then "End Function", so the function returns True or
                // False.
                builder.Append("  Return IF((" + Parameters.Expression + "), True, False)");
                builder.Append("\n");
                builder.Append("End Function\n\n");
            }

            return builder;
        }

        private StringBuilder CreateValueMethod()
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrEmpty(Parameters.ValueMethodCode))
            {
                builder.Append("Function ");
                builder.Append(Parameters.ValueMethodName);
                // Value is passed ByVal, so the snippet may reassign it freely and the appended
                // Return hands back its final value.
                builder.Append("(ByVal Value As String) as String\n");
                if (!string.IsNullOrEmpty(Parameters.ValueMethodCode))
                {
                    builder.Append(Parameters.ValueMethodCode + "\n");
                }
                builder.Append("  Return Value\n");
                builder.Append("End Function\n\n");
            }

            return builder;
        }

        protected StringBuilder CreateUsingStatements()
        {
            var builder = new StringBuilder();
            if (Parameters.UsingStatements.Count >= 1)
            {
                foreach (var usingStatement in Parameters.UsingStatements)
                {
                    builder.Append("Imports ");
                    builder.Append(usingStatement);
                    // Entries are bare namespace names: "System.Linq" becomes "Imports
                    // System.Linq".
                    builder.Append("\n");
                }
            }

            return builder;
        }

    }
}
