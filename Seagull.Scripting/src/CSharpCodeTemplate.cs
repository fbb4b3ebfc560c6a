/*
 * Builds the C# source that CodeEngine compiles. The constructor fills a CodeTemplateParameters
 * with default assembly references, the class name and a template that holds %...% markers, and
 * CreateSourceCode swaps each marker for generated text. The private helpers produce the value
 * method, the expression method and the using lines only when their inputs are non-empty;
 * otherwise those markers are removed. CodeEngine then reads Provider and
 * Parameters.ReferenceAssemblies to compile the result. It finds the class by ClassName and the
 * methods by ExpressionMethodName or ValueMethodName.
 */
using System;
using System.CodeDom.Compiler;
using System.Text;
using Microsoft.CSharp;

namespace Seagull.Scripting
{
    /// <summary>
    /// C# code template for compiling C# code.
    /// </summary>
    public class CSharpCodeTemplate : ICodeTemplate
    {
        public CSharpCodeTemplate()
        {
            // Location is the full path of this assembly's file. Adding it as a reference lets
            // script code use types from this library, such as those in the imported
            // Seagull.Scripting.Extensions.Collections namespace.
            var currentAssemblyDirectory = typeof(CSharpCodeTemplate).Assembly.Location;
            Parameters = new CodeTemplateParameters();
            Parameters.ReferenceAssemblies.Add("System.dll");
            Parameters.ReferenceAssemblies.Add("System.Xml.dll");
            Parameters.ReferenceAssemblies.Add("System.Core.dll");
            Parameters.ReferenceAssemblies.Add("Microsoft.CSharp.dll");
            Parameters.ReferenceAssemblies.Add(currentAssemblyDirectory);
            // The template declares the class outside any namespace, so this plain name is what
            // CodeEngine passes to Assembly.GetType to find it.
            Parameters.ClassName = "CodeClass";
            Parameters.TemplateCode = @"
            using System;
            using System.Collections.Generic;
            using System.Text;
            using Seagull.Scripting.Extensions.Collections;
            %UsingStatements%

            public class %ClassName%
            {
               %MethodCode%
               
               %ValueMethod%
               
               %Expression%            
            };
          "; 
        }

        public CodeTemplateParameters Parameters { get; set; }
        
        public CodeDomProvider Provider
        {
            get 
            {
                // A new provider is created on each read; CodeEngine.Compile reads it once per
                // compile.
                return new CSharpCodeProvider();
            }
        }

        public virtual StringBuilder CreateSourceCode()
        {
            
            var sourceCode = new StringBuilder(Parameters.TemplateCode);            
            // Markers are replaced in this fixed order, so any marker text inside MethodCode is
            // itself replaced by the later steps; a null MethodCode simply removes its marker.
            sourceCode.Replace(CodeTemplateParameters.ClassNameField, Parameters.ClassName);
            sourceCode.Replace(CodeTemplateParameters.MethodCodeField, Parameters.MethodCode);
            sourceCode.Replace(CodeTemplateParameters.UsingStatementsField, Parameters.UsingStatements.Count >= 1 ?  CreateUsingStatements().ToString() :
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
                builder.Append("public ");
                builder.Append(Parameters.ExpressionReturnType.FullName);
                builder.Append(" ");
                builder.Append(Parameters.ExpressionMethodName);
                builder.Append("()\n");
                // Example: Expression "1 + 2" with return type System.Int32 yields "public
                // System.Int32 RunExpression() { return (1 + 2); }", and the parentheses keep the
                // text a single expression. ExpressionReturnType must be set, as CodeExpression
                // does, or reading FullName throws.
                builder.Append("{\n\n  return (");
                builder.Append(Parameters.Expression);
                builder.Append(");\n");
                builder.Append("}\n\n");
            }

            return builder;
        }

        private StringBuilder CreateValueMethod()
        {
            var builder = new StringBuilder();
            if (!string.IsNullOrEmpty(Parameters.ValueMethodCode))
            {
                builder.Append("public string ");
                builder.Append(Parameters.ValueMethodName);
                builder.Append("(string Value)\n");
                builder.Append("{\n");
                if (!string.IsNullOrEmpty(Parameters.ValueMethodCode))
                {
                    // The snippet runs against the Value parameter and the appended return hands
                    // back its final value, so the snippet is expected to reassign Value rather
                    // than return.
                    builder.Append(Parameters.ValueMethodCode + "\n");
                }
                builder.Append("  return Value;\n");
                builder.Append("}\n\n");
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
                    builder.Append("using ");
                    // Entries are bare namespace names: "System.Linq" becomes "using
                    // System.Linq;".
                    builder.Append(usingStatement);
                    builder.Append(";\n");
                }
            }

            return builder;
        }

    }
}
