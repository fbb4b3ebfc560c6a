/*
 * Generates the C# source for a compiled "ActionCondition" class from a fixed template and can
 * bake a variable dictionary into it. The constructor adds the needed reference assemblies and
 * stores the template text. CreateSourceCode takes the base class's output and fills the
 * %AddVariablesToDictionary% slot with code that rebuilds the dictionary at run time. The
 * dictionary is serialized to XML, compressed, and written into the generated code as a string
 * literal; the template's own UnZip extension reverses this inside the compiled class.
 */
using System.Text;

using Seagull.Framework.Extensions;
using Seagull.Scripting;

namespace Seagull.Integrations
{
   using Seagull.Framework.Collections;

   internal class ActionConditionTemplateCSharp : CSharpCodeTemplate
   {
      public ActionConditionTemplateCSharp()
      {
         // The compiled script names VariableDictionary and uses the collections namespace, so
         // both assemblies must be referenced or compilation of the generated code fails.
         var dynamicConcurrentDictionaryAssembly = typeof (DynamicConcurrentDictionary).Assembly.Location;
         var variableDictionaryAssembly = typeof (VariableDictionary).Assembly.Location;

         base.Parameters.ReferenceAssemblies.Add(dynamicConcurrentDictionaryAssembly);
         base.Parameters.ReferenceAssemblies.Add(variableDictionaryAssembly);

         Parameters.ClassName = "ActionCondition";
         Parameters.TemplateCode = @"
                              using System;
                              using System.Collections.Generic;
                              using System.Dynamic;
                              using System.IO;
                              using System.IO.Compression;
                              using System.Text;
                              using Seagull.Scripting.Extensions.Collections;
                              using Seagull.Integrations;
                              %UsingStatements%

                              public class ActionCondition
                              {
                                 private dynamic Variables { get { return _variables; } }
                                 private VariableDictionary _variables = new VariableDictionary();
                              
                                 public ActionCondition()
                                 {
                                    %AddVariablesToDictionary%
                                 }

                                 %ValueMethod%

                                 %Expression%
                              };

                              public static class StringExtensions
                              {
                                 public static string UnZip(this string compressedBase64Text)
                                 {
                                    byte[] gZipBuffer = Convert.FromBase64String(compressedBase64Text);
                                    using (var memoryStream = new MemoryStream())
                                    {
                                       int dataLength = BitConverter.ToInt32(gZipBuffer, 0);
                                       memoryStream.Write(gZipBuffer, 4, gZipBuffer.Length - 4);

                                       var buffer = new byte[dataLength];

                                       memoryStream.Position = 0;
                                       using (var gZipStream = new GZipStream(memoryStream, CompressionMode.Decompress))
                                       {
                                          int total = 0, read;
                                          while (total < buffer.Length &&
                                                 (read = gZipStream.Read(buffer, total, buffer.Length - total)) > 0)
                                             total += read;
                                       }

                                       return Encoding.UTF8.GetString(buffer);
                                    }
                                 }
                              };
                             ";
      }

      /// <summary>
      /// Optional; when null the generated constructor stays empty and Variables is a new, empty
      /// VariableDictionary.
      /// </summary>
      internal DynamicConcurrentDictionary VariableDictionary { get; set; }

      public override StringBuilder CreateSourceCode()
      {
         var builder = base.CreateSourceCode();

         // Only this placeholder is replaced here; the other placeholders in the template are not
         // touched by this method.
         builder.Replace("%AddVariablesToDictionary%",
                         (VariableDictionary != null)
                            ? CreateAddVariablesToDictionary().ToString()
                            : string.Empty);

         return builder;
      }

      /// <summary>
      /// Emits three statements for the generated constructor: embed the compressed text, unzip it,
      /// and deserialize it into _variables.
      /// </summary>
      private StringBuilder CreateAddVariablesToDictionary()
      {
         var builder = new StringBuilder();

         if (VariableDictionary != null)
         {
            string xml = VariableDictionary.ToXML();
            // The template's UnZip reads base64, takes the first 4 bytes as the uncompressed
            // length and gzip-decompresses the rest, so Zip must produce exactly that layout.
            string zipXml = xml.Zip();

            // Base64 text contains no quotes or backslashes, so it can sit inside a C# string
            // literal without escaping.
            builder.Append("string zipXml = \"" + zipXml + "\";");
            builder.Append("\n");
            builder.Append("string xml = zipXml.UnZip();");
            builder.Append("\n");
            builder.Append("_variables = VariableDictionary.FromXML<VariableDictionary>(xml);");
            builder.Append("\n");
            // Set after deserializing, so the setting applies to the dictionary that was just
            // loaded rather than to the one the field initializer created.
            builder.Append("_variables.ThrowExceptionIfNameNotFound = true;");
         }

         return builder;
      }
   }
}
