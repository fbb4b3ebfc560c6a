/*
 * Builds identifier text wrapped in the configured field quote strings, doubling any end quote
 * that appears inside the name. QuotedNameBase quotes a single name. TableName adds an optional
 * schema prefix joined with a dot, and its ToString gives that qualified form.
 */
using System;
using System.Linq;
using System.Text;

namespace Seagull.Data.Core
{
   public class QuotedNameBase
   {
      protected const int ExpectedStringLength = 128;

      public string Name { get; set; }
      public string FieldStartQuoteChar { get; set; }
      public string FieldEndQuoteChar { get; set; }

      public virtual string NameQuotedAndEscaped
      {
         get { return QuoteAndEscape(Name); }
      }

      /// <summary>
      /// Returns the name unchanged when it is blank, when either quote string is blank, or when
      /// either quote begins with the NUL character, which IsNullOrWhiteSpace does not count as
      /// blank. Otherwise, with [ and ] as quotes, a]b becomes [a]]b].
      /// </summary>
      public string QuoteAndEscape(string name)
      {
         if (string.IsNullOrWhiteSpace(name))
         {
            return name;
         }
         if (string.IsNullOrWhiteSpace(FieldStartQuoteChar)  ||  string.IsNullOrWhiteSpace(FieldEndQuoteChar))
         {
            return name;
         }
         if (FieldStartQuoteChar[0] == char.MinValue  ||   FieldEndQuoteChar[0] == char.MinValue)
         {
            return name;
         }

         // Both builders belong to the instance and are reused on every call, so they are cleared
         // first.
         _quoteEscaper.Clear();
         _quotedNameBuilder.Clear();
         _quoteEscaper.Append(name);

         _quotedNameBuilder.Append(FieldStartQuoteChar);
         _quotedNameBuilder.Append(_quoteEscaper.Replace(FieldEndQuoteChar, FieldEndQuoteChar + FieldEndQuoteChar));
         _quotedNameBuilder.Append(FieldEndQuoteChar);

         return _quotedNameBuilder.ToString();
      }

      private readonly StringBuilder _quoteEscaper = new StringBuilder(ExpectedStringLength);
      private readonly StringBuilder _quotedNameBuilder = new StringBuilder(ExpectedStringLength);
   }

   public class TableName : QuotedNameBase
   {
      public string Schema { get; set; }

      /// <summary>
      /// With schema s, name t and double quotes as both quote strings, this gives "s"."t". A blank
      /// schema leaves just the quoted name.
      /// </summary>
      public string FullyQualifiedWithQuotesEscaped
      {
         get
         {
            var sb = new StringBuilder(ExpectedStringLength);
            if (!string.IsNullOrWhiteSpace(Schema))
            {
               sb.Append(QuoteAndEscape(Schema));
               sb.Append(".");
            }
            sb.Append(NameQuotedAndEscaped);
            return sb.ToString();
         }
      }

      public TableName(string schema, string name, string fieldStartQuoteChar, string fieldEndQuoteChar)
      {
         Schema = schema;
         Name = name;
         FieldStartQuoteChar = fieldStartQuoteChar;
         FieldEndQuoteChar = fieldEndQuoteChar;
      }

      public override string ToString()
      {
         return FullyQualifiedWithQuotesEscaped;
      }
   }
}
