using System;
using System.Collections.Generic;

namespace Seagull.Scripting
{
    /// <summary>
    /// CodeTemplateParameters class for holding the parameters for an arbitrary code template.
    /// </summary>
    public class CodeTemplateParameters
    {
        /// <summary>
        /// Code Template Parameters constructor.  
        /// By default sets the valueMethodName and expressionMethodName.
        /// </summary>
        public CodeTemplateParameters()
        {
            ReferenceAssemblies = new List<string>();
            UsingStatements = new List<string>();
            ExpressionMethodName = "RunExpression";
            ValueMethodName = "RunValueMethod";
        }
        
        // Markers for key fields for code generation in the template code.
        public static string ClassNameField = "%ClassName%";
        public static string MethodCodeField = "%MethodCode%";
        public static string UsingStatementsField = "%UsingStatements%";
        public static string ValueMethodField = "%ValueMethod%";
        public static string ExpressionField = "%Expression%";

        // Class name defines the code class name for the compiled code.
        public string ClassName { get; set; }

        // The Expression used to generate the code.
        public string Expression { get; set; }

        // The returnType for the expression.
        public Type ExpressionReturnType { get; set; }

        // The name of the method for running the code for the expression.
        public string ExpressionMethodName { get; set; }

        // The value method code.
        public string ValueMethodCode { get; set; }

        // The name for the code method for the value method.
        public string ValueMethodName { get; set; }

        // All the methods to be compiled.
        public string MethodCode { get; set; }

        // The code template for the code.
        public string TemplateCode { get; set; }

        // The using statements required for the compiled code.
        public List<string> UsingStatements { get; set; }

        // Reference assemblies for the code to be compiled.
        public List<string> ReferenceAssemblies { get; set; }
    }
}
