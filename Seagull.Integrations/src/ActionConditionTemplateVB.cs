/*
 * Builds the VB.NET source of a generated ActionCondition class from a fixed template.
 * CreateSourceCode takes the text produced by the base template and replaces the
 * %AddVariablesToDictionary% placeholder, so that each entry of VariableDictionary becomes one
 * Variables.Add call in the generated constructor. VariableDictionary has to be set before
 * CreateSourceCode runs, or the generated constructor is left empty.
 */
namespace Seagull.Integrations
{
        internal class ActionConditionTemplateVB : Seagull.Scripting.VBCodeTemplate
        {
                public ActionConditionTemplateVB()
                        : base()
                {
                        // Matches the Class name declared inside the template text below.
                        this.Parameters.ClassName = "ActionCondition";
                        // Variables is declared As Object under Option Strict Off, so generated
                        // code may use late binding on it.
                        this.Parameters.TemplateCode =
                           @"
                              Option Strict Off

                              Imports System
                              Imports System.Collections.Generic
                              Imports Seagull.Scripting.Extensions.Collections
                              %UsingStatements%

                              Class ActionCondition

                                 Private Variables As Object = New DynamicConcurrentDictionary()
                              
                                 Public Sub New()
                                    %AddVariablesToDictionary%
                                 End Sub

                                 %ValueMethod%

                                 %Expression%
                              End Class
                             ";
                }

                /// <summary>
                /// Emits one Variables.Add line per dictionary entry, with both key and value
                /// written as VB string literals, so every sample value reaches the generated code
                /// as a string whatever its original type.
                /// </summary>
                private System.Text.StringBuilder CreateAddVariablesToDictionary()
                {
                        var aGeneratedPart = new System.Text.StringBuilder();

                        if(this.VariableDictionary != null)
                        {
                                //Add meaning full sample values
                                foreach(var currentVariable in this.VariableDictionary.Dictionary)
                                {
                                        aGeneratedPart.Append("Variables.Add(\"");
                                        // VB escapes a quote inside a literal by doubling it, so
                                        // the key a"b is emitted as Variables.Add("a""b","...").
                                        aGeneratedPart.Append(currentVariable.Key.Replace("\"", "\"\""));
                                        aGeneratedPart.Append("\",\"");
                                        aGeneratedPart.Append(System.Convert.ToString(currentVariable.Value).Replace("\"", "\"\""));
                                        aGeneratedPart.Append("\")");
                                        // The newline keeps each generated Add call as its own VB
                                        // statement.
                                        aGeneratedPart.Append("\n");
                                }
                        }

                        return aGeneratedPart;
                }

              public override System.Text.StringBuilder CreateSourceCode()
              {
                 var aResult = base.CreateSourceCode();
                 // When no dictionary is set, the placeholder is replaced with nothing.
                 aResult.Replace("%AddVariablesToDictionary%", this.VariableDictionary != null ? CreateAddVariablesToDictionary().ToString() : string.Empty);
                 return aResult;
              }

                internal Seagull.Framework.Collections.DynamicConcurrentDictionary VariableDictionary { get; set; }
        }
}
