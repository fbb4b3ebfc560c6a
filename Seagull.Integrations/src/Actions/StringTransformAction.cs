/*
 * Transforms a text value for an integration workflow. OnRun resolves the Source text, substitutes
 * variables into the search and new text, passes them to Process, and stores the result in Output,
 * in the Response or EventData variable, and in an optional named variable. Process handles
 * Prepend and Append directly, sends regular-expression searches to the .NET Regex helpers, and
 * sends literal and wildcard searches to ProcessLiteralWildcards, a character-by-character
 * matcher. That matcher keeps a linked list of partial-match StringTransformToken objects,
 * advances each one through MatchCharacter or MatchLineEnd, and calls Transform when a token
 * completes. OnValidate and the run-time substitution share the same pattern checks, which throw
 * InvalidIntegrationActionException.
 */
#region using statements
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;
using System.ComponentModel;
using System.Text.RegularExpressions;

using Seagull.Framework.AppManager;
using Seagull.Framework.Serialization;
using Seagull.Framework.Extensions;
using Seagull.Framework.Logging;
using Seagull.Framework.Workers;
using Seagull.Framework.Utility;
using Seagull.Framework.Collections;

using Seagull.Integrations.Properties;
#endregion

namespace Seagull.Integrations.Actions
{
	#region Enums
  /// <summary>
  /// Chooses how SearchText is read. Process sends RegularExpression to .NET Regex, and sends both
  /// Literal and Wildcards to ProcessLiteralWildcards; for Wildcards, hex escapes in both texts are
  /// unescaped first.
  /// </summary>
  public enum StringTransformSearchSyntax
  {
    Literal,
    /// <summary>
    /// In the wildcard matcher, '?' takes any one character, '*' absorbs a run of characters, '^'
    /// needs the start of a line, '$' matches only at a line end or the end of input, and a
    /// backslash makes the next character literal.
    /// </summary>
    Wildcards,
    /// <summary>
    /// Patterns run with RegexOptions.Multiline, so ^ and $ anchor at every line of the source.
    /// </summary>
    RegularExpression,
  }

  // replace/delete                          Replace/Delete a string to or from data
  // insert before/insert after              Insert text before or after a searched string
  // delete everything before a match        Delete everything before the whole occurance of the string (inclusive)
  // delete everything after a match         Delete everything after the whole occurance of the string (inclusive)
  
  public enum StringTransformType
  {
    /// <summary>
    /// Replace, Delete, InsertAfter and InsertBefore honour MaxOccurrences. The two
    /// DeleteEverything types act on the first match only. Prepend and Append ignore SearchText
    /// entirely.
    /// </summary>
    Replace,
    InsertAfter,
    InsertBefore,
    Delete, 
    DeleteEverythingAfter,
    DeleteEverythingBefore,
    Prepend,
    Append
  }
		#endregion

	/// <summary>
	/// Action configuration serialized to XML under the StringTransformAction root. The settings
	/// are the public properties near the end of the class; Output carries the run result and is
	/// excluded from serialization.
	/// </summary>
	[Serializable]
  [XmlRoot("StringTransformAction")]
  public class StringTransformAction : IntegrationAction
  {
		/// <summary>
		/// Defaults are assigned by InitializeProperties_StringTransformAction, because
		/// DefaultValue attributes only inform the serializer and set no values themselves.
		/// </summary>
		public StringTransformAction ()
		{
			InitializeProperties_StringTransformAction();
      Output = new DataTarget();
		} 

		// ******************************************************************************
    // Private Member Variables
    // ******************************************************************************
		private DataTarget _output = new DataTarget();
		
		// ******************************************************************************
    // Properties
    // ******************************************************************************
    [XmlIgnore]
    public DataTarget Output {
      // Both accessors lock the DataTarget currently held in _output, so the setter locks the old
      // instance while it replaces it.
      get { lock (_output) { return _output; } }
      set { lock (_output) { _output = value; } }
    }		
    
	#region Process Regular Expression Method Calls
    /// <summary>
    /// Apply the action - Replace/Delete for each of the occurance of matched string 
    /// </summary>
    /// <param name="actionCopy"></param>
    /// <param name="source"></param>
    /// <param name="searchText"></param>
    /// <param name="newText"></param>
    /// <returns>the result string</returns>
    protected string ProcessRegularExpression_ReplaceDelete(StringTransformAction actionCopy, string source, string searchText, string newText)
    {
      try
      {
        // Multiline lets ^ and $ match at every line boundary. Here newText is a replacement
        // pattern, so $1 or ${name} insert captured groups.
        Regex regex = new Regex(searchText, RegexOptions.Multiline);
        // MaxOccurrences 0 means no limit. Example: source "a1b2c3", pattern "\d", newText "#" and
        // MaxOccurrences 2 give "a#b#c3".
        if (actionCopy.MaxOccurrences == 0)
        {
          return regex.Replace(source, newText);
        }

        return regex.Replace(source, newText, actionCopy.MaxOccurrences);
      }
      catch(ArgumentException) // Handle regular expression pattern is invalid
      {
        // An invalid pattern leaves the source unchanged instead of failing the run.
        return source;
      }
    }
    
    /// <summary>
    /// Apply the action - Delete everything before/after the whole matched string occurrence
    /// </summary>
    /// <param name="actionCopy"></param>
    /// <param name="source"></param>
    /// <param name="searchText"></param>
    /// <returns>the result string</returns>
    protected string ProcessRegularExpression_DeleteEverythingBeforeAfter(StringTransformAction actionCopy, string source, string searchText)
    {
      if(actionCopy.Type != StringTransformType.DeleteEverythingBefore && 
        actionCopy.Type != StringTransformType.DeleteEverythingAfter)
        return source;

      Match match;
      try
      {
        // Only the first match matters here, so MaxOccurrences is not consulted.
        match = Regex.Match(source, searchText, RegexOptions.Multiline);
      }
      catch(ArgumentException) // Handle regular expression pattern is invalid
      {
        return source;
      }

      if (!match.Success)
        return source;

      if (Type == StringTransformType.DeleteEverythingBefore)
      {
        // Keeps the match and everything after it: "id=42;x" with pattern "=" has match.Index 2
        // and yields "=42;x".
        return source.Substring(match.Index);
      }

      if (Type == StringTransformType.DeleteEverythingAfter)
      {
        // Keeps everything up to and including the match: the same input yields "id=".
        return source.Substring(0, match.Index + match.Length);
      }

      return source;
    }

    /// <summary>
    /// Apply the action - InsertBefore/After for each their occurance of matched string 
    /// </summary>
    /// <param name="actionCopy"></param>
    /// <param name="source"></param>
    /// <param name="searchText"></param>
    /// <param name="newText"></param>
    /// <returns>the result string</returns>
    protected string ProcessRegularExpression_InsertBeforeAfter(StringTransformAction actionCopy, string source, string searchText, string newText)
    {
      if (actionCopy.Type != StringTransformType.InsertBefore &&
        actionCopy.Type != StringTransformType.InsertAfter)
        return source;

      try
      {
        // In replacement string, every combination of characters that starts with a dollar sign ("$")
        // is interpreted as a group substitution. With the below members 
        // you can add the text depending on the InsertBefore or InsertAfter transform type.
        RegexMatchEvaluator.ReplaceText = newText;
        if (actionCopy.Type == StringTransformType.InsertBefore)
        {
          RegexMatchEvaluator.Type = RegexMatchEvaluator.InsertType.Before;
        }
        else
        {
          RegexMatchEvaluator.Type = RegexMatchEvaluator.InsertType.After;
        }

        // The static RegexMatchEvaluator.ReplaceText and Type are assigned above, before Replace
        // calls Insert once per match. A string returned from a MatchEvaluator is used as is, so a
        // '$' in newText gets no group substitution on this path.
        MatchEvaluator evaluator = new MatchEvaluator(RegexMatchEvaluator.Insert);
        Regex regex = new Regex(searchText, RegexOptions.Multiline);
        // MaxOccurrences 0 inserts at every match; otherwise only the first MaxOccurrences matches
        // receive text.
        if (actionCopy.MaxOccurrences == 0)
        {
          return regex.Replace(source, evaluator);
        }

        return regex.Replace(source, evaluator, actionCopy.MaxOccurrences);
      }
      catch(ArgumentException) // Handle regular expression pattern is invalid
      {
        return source;
      }
    }
	#endregion

    /// <summary>
    /// This method would call the regular expression search and replace algorithms.
    /// </summary>
    /// <param name="actionCopy"></param>
    /// <param name="source"></param>
    /// <param name="searchText"></param>
    /// <param name="newText"></param>
    /// <returns>the result string</returns>
    private string ProcessRegularExpression(StringTransformAction actionCopy, string source, string searchText, string newText)
    {
      // String.Empty is what Prepend and Append would get here, but Process handles them before
      // calling this method.
      string result = String.Empty;
      switch (actionCopy.Type)
      {
      case StringTransformType.Replace:
        result = ProcessRegularExpression_ReplaceDelete(actionCopy, source, searchText, newText);
        break;
      case StringTransformType.Delete:
        // Delete is a Replace with empty text, so matches are removed up to MaxOccurrences.
        result = ProcessRegularExpression_ReplaceDelete(actionCopy, source, searchText, String.Empty);
        break;
      case StringTransformType.InsertAfter:
      case StringTransformType.InsertBefore:
        result = ProcessRegularExpression_InsertBeforeAfter(actionCopy, source, searchText, newText);
        break;
      case StringTransformType.DeleteEverythingAfter:
      case StringTransformType.DeleteEverythingBefore:
        result = ProcessRegularExpression_DeleteEverythingBeforeAfter(actionCopy, source, searchText);
        break;
      default:
        break;
      }

      return result;
    }

		/// <summary>
		/// Produces the transformed text for one run. Prepend and Append need no search. Every
		/// other type needs a usable searchText and goes either to the Regex helpers or to the
		/// character matcher. Any case that applies nowhere returns inputData unchanged.
		/// </summary>
		private string Process(StringTransformAction actionCopy, string inputData, string searchText, string newText, ActionContext actionContext)
		{
      switch (actionCopy.Type)
      {
      case StringTransformType.Prepend:
        // Example: inputData "body" with newText "HDR:" gives "HDR:body"; Append gives "bodyHDR:".
        return (newText.UnescapeHexCharacters() + inputData);
      case StringTransformType.Append:
        return inputData + newText.UnescapeHexCharacters();
      default:
        break;
      }

      // If the SearchText is empty, nothing to search and replace
      if (!string.IsNullOrEmpty(searchText) || (actionCopy.Type != StringTransformType.DeleteEverythingBefore &&
        actionCopy.Type != StringTransformType.DeleteEverythingAfter &&
        actionCopy.Type != StringTransformType.Delete && !string.IsNullOrEmpty(newText) &&
        actionCopy.SearchSyntax == StringTransformSearchSyntax.RegularExpression))
      {
        // The condition above lets an empty searchText through only for regular-expression
        // Replace, InsertBefore or InsertAfter with a non-empty newText. An empty regex matches at
        // every position, so replacing in "ab" with "-" yields "-a-b-". Any other empty search
        // returns inputData as is.
        switch (actionCopy.SearchSyntax)
        {
        case StringTransformSearchSyntax.RegularExpression:
          {
            // If you use the replacement pattern, you will be use backslash symbol or "$".
            // For avoiding the possible replacement errors (it usually occurs in the form of an "IndexOutOfRange" exception).
            // If you are using a backslash for other reasons than the specified in C# (".NET") - "Regular expression language elements" or JavaScript,
            // the substitution will not be executed and source string will returned back by default.
            newText = Regex.Unescape(newText);

            // newText went through Regex.Unescape just above, so an escape such as \t typed in the
            // configuration becomes a real tab. A malformed escape makes that call throw, which is
            // the same call CheckUnescapePatternIsValid probes.
            return ProcessRegularExpression(actionCopy, inputData, searchText, newText);
          }
        case StringTransformSearchSyntax.Wildcards:
          {
            // Unescape Hex codes
            searchText = searchText.UnescapeHexCharacters();
            // The wildcard characters themselves are interpreted later, by MatchCharacterWildcards
            // and MatchLineEndWildcards.
            newText = newText.UnescapeHexCharacters();

            return ProcessLiteralWildcards(actionCopy, inputData, searchText, newText, actionContext);
          }
        case StringTransformSearchSyntax.Literal:
          // Literal syntax passes both texts through without hex unescaping.
          return ProcessLiteralWildcards(actionCopy, inputData, searchText, newText, actionContext);
        default:
          break;
        }
      }

      // Reached when there is nothing to search for, or when the syntax value is not one of the
      // three handled.
      return inputData;
		}

    /// <summary>
    /// Throws InvalidIntegrationActionException when regexPattern does not compile. This happens
    /// only under RegularExpression syntax and for the six searching types. The test Regex is built
    /// without options, unlike the Multiline ones used at run time.
    /// </summary>
    private void CheckRegularExpressionPatternIsValid(string regexPattern)
    {
      if (SearchSyntax != StringTransformSearchSyntax.RegularExpression)
        return;

      switch (Type)
      {
        case StringTransformType.Replace:
        case StringTransformType.InsertAfter:
        case StringTransformType.InsertBefore:
        case StringTransformType.Delete:
        case StringTransformType.DeleteEverythingAfter:
        case StringTransformType.DeleteEverythingBefore:
          try
          {
            Regex regex = new Regex(regexPattern);
          }
          catch (Exception ex)
          {
            throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_StringTransformAction_RegularExpressionPatternInvalid, ex.Message);
          }
          break;
      }
    }

    /// <summary>
    /// Only Replace, InsertAfter and InsertBefore are checked, since the other searching types do
    /// not write NewText into the result.
    /// </summary>
    private void CheckUnescapePatternIsValid(string unescape)
    {
      if (SearchSyntax != StringTransformSearchSyntax.RegularExpression)
        return;

      switch (Type)
      {
        case StringTransformType.Replace:
        case StringTransformType.InsertAfter:
        case StringTransformType.InsertBefore:
          try
          {
            // The unescaped value only serves as a probe. A failure is wrapped with the resource
            // message plus the original exception message.
            unescape = Regex.Unescape(unescape);
          }
          catch (Exception ex)
          {
            throw new InvalidIntegrationActionException(Seagull.Integrations.Properties.Resources.Msg_StringTransformAction_UnescapePatternInvalid, ex.Message);
          }
          break;
      }
    }

    /// <summary>
    /// Gets this run's search and new text from the action copy. Each text is used as stored unless
    /// its Allow...Variables flag is set and it is non-empty. In that case variables are
    /// substituted and the result is checked again, so a pattern that only becomes invalid after
    /// substitution throws here, at run time.
    /// </summary>
    private void SubstituteSearchNewText(ActionContext actionContext, StringTransformAction action, out string searchText, out string newText)
    {
      searchText = action.SearchText;
      newText = action.NewText;

      if (action.AllowSearchTextVariables && !String.IsNullOrEmpty(searchText))
      {
        searchText = actionContext.Variables.SubstituteTwice(searchText);

        // Check if any unresolved variables
        if (!String.IsNullOrEmpty(searchText))
        {
          // Unresolved names are only reported at Info level; the text keeps them and the run
          // continues.
          if (DynamicConcurrentDictionary.HasUnresolvedVariables(searchText))
          {
            WriteMessage(actionContext, ActionMessageLevel.Info, 
              Seagull.Integrations.Properties.Resources.Msg_StringTransformAction_SearchTextHasUnresolvedNames, searchText);
          }

          // Under RegularExpression syntax this throws InvalidIntegrationActionException if the
          // substituted text does not compile.
          CheckRegularExpressionPatternIsValid(searchText);
        }
      }

      if (action.AllowNewTextVariables && !String.IsNullOrEmpty(newText))
      {
        // Normal replacement
        newText = actionContext.Variables.SubstituteTwice(newText);

        // Check if any unresolved variables
        if (!String.IsNullOrEmpty(newText))
        {
          if (DynamicConcurrentDictionary.HasUnresolvedVariables(newText))
          {
            WriteMessage(actionContext, ActionMessageLevel.Info, 
              Seagull.Integrations.Properties.Resources.Msg_StringTransformAction_NewTextHasUnresolvedNames, newText);
          }

          // Under RegularExpression syntax this throws for Replace and the insert types if the
          // substituted new text has an escape Regex.Unescape rejects.
          CheckUnescapePatternIsValid(newText);
        }
      }
    }

    /// <summary>
    /// Writes the result to Response when Source is exactly the tagged Response variable, and to
    /// EventData otherwise, matching what GetOutputVariableInfoList lists. A non-blank
    /// OutputVariableName also receives the result, both as a variable and as a response result
    /// property. With the default name "EventData", that variable is assigned twice with the same
    /// value.
    /// </summary>
    private void SaveResultToOutput(ref ActionContext actionContext, StringTransformAction action, string result)
    {
			// Save output to EventData
			if ((string)action.Source.Value == VariableNames.GetVariableWithTags("Response"))
				actionContext.Variables["Response"] = result;
			else
      actionContext.Variables["EventData"] = result;

			WriteMessage(actionContext, ActionMessageLevel.Trace, "String Transform Result: {0}", result);

      // Save output to custom variable if we defined
			if (!String.IsNullOrWhiteSpace(action.OutputVariableName))
			{
				actionContext.Variables[action.OutputVariableName] = result;
				actionContext.Response.Result.Properties[action.OutputVariableName] = result;
			}
    }

		// ******************************************************************************
		// Methods
		// ******************************************************************************
		protected override ActionContext OnRun(ActionContext actionContext, IntegrationAction actionProperties)
		{
			// The settings for this run come from actionProperties, while results go into this
			// instance's Output.
			StringTransformAction action = actionProperties as StringTransformAction;

      // Cancellation is checked once, before any work starts.
      ThrowIfCanceled();

      string searchText = string.Empty; 
      string newText = string.Empty;

      // Source is resolved against the context variables; a null result counts as empty.
      string sourceText = ((string)action.Source.ToStringValue(actionContext.Variables, CancelToken) ?? string.Empty);

      // Log variable values
      WriteMessage(actionContext, ActionMessageLevel.Trace, "String Transform Source {0}.", sourceText);

			// An empty source skips substitution and pattern checks. The outputs are set to empty,
			// a warning is logged, and the base run continues.
			if (String.IsNullOrEmpty(sourceText))
			{
        Output.Value = String.Empty;
        SaveResultToOutput(ref actionContext, action, String.Empty);
				
        WriteMessage(actionContext, ActionMessageLevel.Warning,
					Resources.Msg_StringTransformAction_SourceIsEmpty);

        return base.OnRun(actionContext, actionProperties);
      }

      // Output holds the untouched source until Process returns.
      Output.Value = sourceText;

			SubstituteSearchNewText(actionContext, action, out searchText, out newText);

      WriteMessage(actionContext, ActionMessageLevel.Trace, "Search Text after substitute {0}", searchText);
      WriteMessage(actionContext, ActionMessageLevel.Trace, "New Text after substitute {0}", newText);

      Output.Value = Process(action, sourceText, searchText, newText, actionContext);

      // The transformed text is read back through Output.ToStringValue against the variables and
      // stored as a SerializableString, with null becoming empty. This is the value saved and
      // logged below.
      Output.Value = (Seagull.Framework.Serialization.SerializableString)(Output.ToStringValue(actionContext.Variables) ?? string.Empty);

      SaveResultToOutput(ref actionContext, action, Output.Value.ToString());

			WriteMessage(actionContext, ActionMessageLevel.Info,
				Resources.Msg_StringTransformAction_TransformedSucceeded, Output.Value.ToString());

			return base.OnRun(actionContext, actionProperties);
		}

		/// <summary>
		/// Configuration-time checks. A text that still contains unresolved variables while
		/// substitution is enabled is skipped, because its final form is only known at run time,
		/// where SubstituteSearchNewText checks it.
		/// </summary>
		protected override void OnValidate()
		{
			base.OnValidate();

      if (!String.IsNullOrEmpty(SearchText))
      {
        // With AllowSearchTextVariables false, the text is checked as stored, even if it looks
        // like a variable reference.
        if (!AllowSearchTextVariables || !DynamicConcurrentDictionary.HasUnresolvedVariables(SearchText))
        {
          CheckRegularExpressionPatternIsValid(SearchText);
        }
      }

      if (!String.IsNullOrEmpty(NewText))
      {
        if (!AllowNewTextVariables ||!DynamicConcurrentDictionary.HasUnresolvedVariables(NewText))
        {
          CheckUnescapePatternIsValid(NewText);
        }
      }

			// 0 means unlimited, so only negative counts are rejected.
			if (MaxOccurrences < 0)
			{
				throw new InvalidIntegrationActionException(Resources.Msg_StringTransformAction_MaxOccurrenceIsInvalid);
			}
		}

		/// <summary>
		/// Lists the variables OnRun writes: Response or EventData, depending on Source, plus
		/// OutputVariableName, sorted by name.
		/// </summary>
		public override List<VariableInfo> GetOutputVariableInfoList(bool unconditional)
		{
			// The base list is requested with false, whatever unconditional is.
			List<VariableInfo> infos = base.GetOutputVariableInfoList(false);

			try
			{
				// Uses the same comparison as SaveResultToOutput. If Source is null or its value
				// is not a string, the catch lists both Response and EventData.
				if ((string)Source.Value == VariableNames.GetVariableWithTags("Response"))
				{
					infos.Add(new VariableInfo("Response", typeof(string)));
				}
				else
				{
					infos.Add(new VariableInfo("EventData", typeof(string)));
				}
			}
			catch
			{
				infos.Add(new VariableInfo("Response", typeof(string)));
				infos.Add(new VariableInfo("EventData", typeof(string)));
			}

			// No de-duplication is done: with the default OutputVariableName "EventData" and a
			// non-Response source, EventData appears twice.
			if (!String.IsNullOrWhiteSpace(OutputVariableName))
			{
				infos.Add(new VariableInfo(OutputVariableName.ToString(), typeof(string)));
			}

			infos.Sort((info1, info2) => info1.VariableName.CompareTo(info2.VariableName));

			return infos;
    }

    /// <summary>
    /// Scans source one character at a time for Literal or Wildcards syntax. Each pass starts a new
    /// candidate token at the current position and feeds the character, or a line end, to every
    /// live token. The first token to complete clears all candidates, the untouched text before it
    /// is copied, and Transform writes the edit. Matches therefore never overlap.
    /// </summary>
    public string ProcessLiteralWildcards(StringTransformAction actionCopy, string source, string searchText, string newText, ActionContext actionContext)
    {
      // sourceIndex is the next character to read, and startIndex is the first source character
      // not yet copied to strResult. recordIndex is the earliest start of any live token; text
      // below it is safe to copy.
      int sourceIndex = 0;
      int startIndex = sourceIndex;
      int recordIndex = sourceIndex;
      int nMaxCount;
      bool bLineStart = true;
      bool bEnd = false;

      // -1 stands for unlimited: it only decreases, so it never reaches the 0 that stops the scan.
      // With MaxOccurrences 2, the scan stops after the second match and appends the rest.
      nMaxCount = (actionCopy.MaxOccurrences == 0 ? -1 : actionCopy.MaxOccurrences);

      bool bLine = false;

      var strResult = new StringBuilder();

      LinkedList<StringTransformToken> tokenList = new LinkedList<StringTransformToken>();

      // if the sent in string is a '^' it matches everything but doesn't gives a better idea of reg ex and we'll handle this
      // case to work the same
      if ((searchText.Length == 1) && (String.Equals(searchText, "^")))
      {
        // A lone '^' has nothing to match after the anchor, so the source is returned as is.
        return (source);
      }

      do
      {
        // nChar keeps this placeholder only at end of input, where tokens go through MatchLineEnd
        // and never compare it. A fresh token holding the full pattern starts at sourceIndex on
        // every pass, so a match can begin at any position.
        char nChar = '0';
        // add the command string that's being searched for
        tokenList.AddLast(new StringTransformToken(searchText, sourceIndex));

        if (bEnd == false)
        {
          bLine = false;
          if (sourceIndex >= source.Length)
          {
            bEnd = true;
          }
          else
          {
            nChar = source[sourceIndex++];
          }

          // make sure that the \r\n combination is consider as one character so the 
          // following check would work
          if(nChar == '\r')
          {
            // make sure not to got out of the bounds as you need to check 
            // next character whether it is \n
            if (sourceIndex == source.Length)
            {
              // A '\r' that is the last character is treated as end of input, not compared as a
              // character.
              bEnd = true;
            }
            else if (source[sourceIndex] == '\n')
            {
              // A CRLF pair counts as one line end: both characters are consumed, and live tokens
              // see it through MatchLineEnd instead of as characters, so only a pattern's "\r\n"
              // pair can match it.
              bLine = true;
              sourceIndex++;
            }
          }
        }

        //  backup 1
        recordIndex = sourceIndex;
        // recordIndex starts after the character just read and is lowered to the start of every
        // token that stays Active. i advances only for kept tokens, because Remove shifts the next
        // token into slot i.
        for (int i = 0; i < tokenList.Count; )
        {
          var token = tokenList.ElementAt(i);
          var trailToken = (StringTransformToken)null;
          var nResult = MatchState.Failed;

          // check for the character range only if neither:
          //   - source is not at the end   and
          //   - token is not at the line end.
          //
          // In case the token finds the line end char(s), 
          // leave the source index unchanged to catch the case
          // when MaxCount is greater than 1.
          if (!bLine && !bEnd)
          {
            // bLineStart is cleared after the first token of the pass is tested, so only that
            // token sees the line-start flag.
            nResult = MatchCharacter(token, ref trailToken, actionCopy.SearchSyntax, nChar, bLineStart, actionContext);

            // A token tested against a character now ends just after it; Transform uses this
            // EndIndex when the token completes.
            token.EndIndex = sourceIndex;

            // Unset the line start char once the source char
            // is read by the token
            bLineStart = false;
          }
          else
          {
            nResult = MatchLineEnd(token, actionCopy.SearchSyntax, bLineStart, bEnd, sourceIndex, actionContext);
          }

          // Check the state, then act accordingly
          switch (nResult)
          {
            // The next token slides into index i, so i is not advanced.
            case MatchState.Failed:
              tokenList.Remove(token);
              break;

            case MatchState.Active:
              if (recordIndex > token.StartIndex)
              {
                recordIndex = token.StartIndex;
              }
              // When MatchCharacterWildcards split a '*' into two readings, the clone that keeps
              // the '*' is inserted ahead of the current token and skipped over, so it is not
              // tested again against the character it already absorbed.
              i++;

              // Add trailing token back to the token list
              if (trailToken != null)
              {
                // Add the node before the current token (NOTE: don't use AddAfter)
                tokenList.AddBefore(tokenList.Find(token), trailToken);
                // Advance past the newly added node
                i++;
              }
              break;

            // The first token to complete wins; all other candidates, including ones that started
            // earlier and still overlap, are discarded.
            case MatchState.Succeeded:
              nMaxCount--;

              recordIndex = token.StartIndex;
              tokenList.Clear();
              if (recordIndex > startIndex)
              {
                // Copies the unmatched text between the last copy point and the start of the
                // match.
                strResult.Append(source, startIndex, recordIndex - startIndex);
                startIndex = recordIndex;
              }

              // Transform appends the edit and moves startIndex past the match. It returns true
              // only for the DeleteEverything types, whose result is final.
              if (Transform(token, ref startIndex, sourceIndex, actionCopy, source, ref strResult, searchText, newText))
              {
                return strResult.ToString();
              }

              // MaxOccurrences is used up, so the rest of the source is copied unchanged and
              // scanning stops.
              if (nMaxCount == 0)
              {
                // Keep remaining if not end
                if (sourceIndex < source.Length)
                {
                  strResult.Append(source, startIndex, source.Length - startIndex);
                }
                return strResult.ToString();
              }
              break;
          } // switch (nResult)
        } // for (int i = 0; i < tokenList.Count; )

        // Text before recordIndex cannot belong to any live token. Example: for source "xab" and
        // search "ab", after 'x' no token survives and "x" is copied; after 'a', the live token
        // starting at 1 holds recordIndex at 1, so nothing more is copied until "ab" completes.
        if (recordIndex > startIndex)
        {
          strResult.Append(source, startIndex, recordIndex - startIndex);
          startIndex = recordIndex;
        }

        if (bLine)
        {
          // Line start
          bLineStart = true;
        }

        // OR-ing in bEnd makes the while condition false, so the pass that reached end of input is
        // the last one.
        bLine = bLine | bEnd;
      } while ((bEnd == false) || (bLine == false));

       // Copies whatever follows the last match or the last flushed position.
       if (source.Length > startIndex)
       {
        strResult.Append(source, startIndex, source.Length - startIndex);
        startIndex = source.Length;
       }

      return strResult.ToString();
    }

    /// <summary>
    /// What a token reports after consuming a character or a line end. Active keeps it as a partial
    /// match, Failed removes it, and Succeeded means the whole pattern was consumed.
    /// </summary>
    public enum MatchState
    {
      Active,
      Failed,
      Succeeded
    }

    /// <summary>
    /// Advances a token by one source character. Matching removes characters from the front of the
    /// token's SearchText, so what remains is always the part of the pattern still to be matched.
    /// </summary>
    private MatchState MatchCharacter(StringTransformToken token, ref StringTransformToken clonedToken, StringTransformSearchSyntax searchSyntax, char target, bool bLineStart, ActionContext actionContext)
    {
      switch (searchSyntax)
      {
        case StringTransformSearchSyntax.Literal:
          // Example: a token holding "ab" tested against 'a' is left with "b" and is Active;
          // tested next against 'b', it empties and succeeds.
          if (token.SearchText[0] == target)
          {
              token.SearchText.Remove(0, 1);

              if (token.SearchText.Length == 0)
              {
                  return (MatchState.Succeeded);
              }
              else
              {
                  return (MatchState.Active);
              }
          }
          else
          {
              return (MatchState.Failed);
          }
        case StringTransformSearchSyntax.Wildcards:
          return (MatchCharacterWildcards(token, ref clonedToken, target, bLineStart, actionContext));
        case StringTransformSearchSyntax.RegularExpression:
          // Process sends RegularExpression to the Regex helpers, so here the token just fails.
          WriteMessage(actionContext, ActionMessageLevel.Error, "Regular expression match should not go here!");
          return MatchState.Failed;
        default:
          return (MatchState.Failed);
      }
    }

    /// <summary>
    /// Offers a CRLF line end, or the end of input, to a token. For Literal syntax, only a pattern
    /// that continues with "\r\n" can advance.
    /// </summary>
    private MatchState MatchLineEnd(StringTransformToken token, StringTransformSearchSyntax searchSyntax, bool bLineStart, bool bEnd, int sourceIndex, ActionContext actionContext)
    {
      switch (searchSyntax)
      {
        case StringTransformSearchSyntax.Literal:
          // Literal end line
          if ((token.SearchText.Length >= 2) && (token.SearchText[0] == '\r') && (token.SearchText[1] == '\n'))
          {
            token.SearchText.Remove(0, 2);

            // At end of input there is no real line break, so the token stays Active without
            // completing; this is the last pass, so it never completes.
            if (bEnd == true)
            {
              return (MatchState.Active);
            }

            // The match now ends after the CRLF, so Replace includes the line break.
            token.EndIndex = sourceIndex;

            if (token.SearchText.Length == 0)
            {
              return (MatchState.Succeeded);
            }

            return (MatchState.Active);
          }

          return (MatchState.Failed);
        case StringTransformSearchSyntax.Wildcards:
          return (MatchLineEndWildcards(token, bLineStart, bEnd, sourceIndex));
        case StringTransformSearchSyntax.RegularExpression:
          WriteMessage(actionContext, ActionMessageLevel.Error, "Regular expression match should not go here!");
          return MatchState.Failed;
        default:
          return (MatchState.Failed);
      }
    }

    /// <summary>
    /// Wildcard form of one-character matching. It may set cloneToken when a '*' can either stop or
    /// keep absorbing, so that both readings stay live.
    /// </summary>
    private MatchState MatchCharacterWildcards(StringTransformToken token, ref StringTransformToken cloneToken, 
      char target, bool bLineStart, ActionContext actionContext)
    {
      MatchState nResult = MatchState.Active;
      bool bWildcard = false;

      // Start of line match - Assume that this is always the first char to be checked.
      if (token.SearchText[0] == '^')
      {
        // '^' passes only while bLineStart is still set for this pass.
        if (bLineStart == false)
        {
          return (MatchState.Failed);
        }

        token.SearchText.Remove(0, 1);
      }

      // A pattern that was only an anchor has nothing left to compare with a character.
      if (token.SearchText.Length <= 0)
      {
        WriteMessage(actionContext, ActionMessageLevel.Info, "Search Text length is 0");
        return (MatchState.Failed);
      }

      switch (token.SearchText[0])
      {
        // '$' can only be satisfied through MatchLineEndWildcards, so a character fails it.
        case '$':
          return (MatchState.Failed);

        // '?' consumes this character, whatever it is.
        case '?':
          token.SearchText.Remove(0, 1);
          bWildcard = true;
          break;

        // '*' always consumes this character. When the pattern ends in '*', the star is dropped
        // and the token completes on this character.
        case '*':
          bWildcard = true;
          if (token.SearchText.Length == 1)
          {
            token.SearchText.Remove(0, 1);
          }
          else
          {
            // chNext decides how the star can end. Before '$' or '?', a clone keeps the star
            // running while this token drops it. Otherwise the star ends only when this character
            // equals the literal that follows it.
            char chNext = token.SearchText[1];

            // Compare char after the '*' - '$' or '?'
            if (chNext == '$' || chNext == '?')
            {
              // The clone keeps the '*'; the token drops it, so its next character goes to '?', or
              // its line end goes to '$'.
              cloneToken = new StringTransformToken(token.SearchText.ToString(), token.StartIndex);
              token.SearchText.Remove(0, 1);
            }
            else
            {
              // Process here - Comparision of the char after wild card char '*'
              StringBuilder pszSub = new StringBuilder(token.SearchText.ToString());
              pszSub.Remove(0, 1);

              // Skip the escape character '\'
              if (chNext == '\\')
              {
                pszSub.Remove(0, 1);
              }

              // Example: a remaining "*x1" tested against 'x' clones "*x1" and leaves the token
              // with "1". Against any other character, the token stays "*x1" and the star absorbs
              // the character.
              if (pszSub[0] == target) // current char
              {
                cloneToken = new StringTransformToken(token.SearchText.ToString(), token.StartIndex);

                pszSub.Remove(0, 1);
                token.SearchText.Clear();
                token.SearchText = pszSub;
              }
            }
          }
          break;

        // Skip escape character - \*, \?, \$ or \\
        case '\\':
          // After the backslash is dropped, the check below compares the next character literally,
          // even if it is '*', '?' or '$'.
          token.SearchText.Remove(0, 1);
          break;
      }

      // Plain and escaped characters must equal the source character.
      if (!bWildcard)
      {
        if (token.SearchText[0] == target)
        {
          token.SearchText.Remove(0, 1);
        }
        else
        {
          nResult = MatchState.Failed;
        }
      }

      if (token.SearchText.Length == 0 && nResult == MatchState.Active)
      {
        nResult = MatchState.Succeeded;
      }

      return (nResult);
    }

    /// <summary>
    /// Line-end handling for Wildcards. '^' still needs bLineStart. After that, a '$', a run of '*'
    /// (optionally followed by '$' or "\r\n"), or a literal "\r\n" can consume the line end;
    /// anything else fails.
    /// </summary>
    private MatchState MatchLineEndWildcards(StringTransformToken token, bool bLineStart, bool bEnd, int sourceIndex)
    {
      MatchState eResult = MatchState.Active;

      // start of line
      if (token.SearchText[0] == '^')
      {
        if (bLineStart == true)
        {
          token.SearchText.Remove(0, 1);
        }
        else
        {
          return (MatchState.Failed);
        }
      }


      // For '$', EndIndex stays where the last matched character ended, so the line break stays
      // outside the match and is copied through.
      if (token.SearchText[0] == '$')
      {
        token.SearchText.Remove(0, 1);
      }
      else if (token.SearchText[0] == '*')
      {
        // Stars have nothing left to absorb at a line end, so the whole run of them is dropped.
        while (token.SearchText.Length > 0 && token.SearchText[0] == '*')
        {
          token.SearchText.Remove(0, 1);
        }

        if (token.SearchText.Length > 0)
        {
          if (token.SearchText[0] == '$')
          {
            token.SearchText.Remove(0, 1);
          }
          else if ((token.SearchText.Length >= 2) && (token.SearchText[0] == '\r') && (token.SearchText[1] == '\n'))
          {
            token.SearchText.Remove(0, 2);
          }
          else
          {
            eResult = MatchState.Failed;
          }
        }
      }
      else if ((token.SearchText.Length >= 2) && (token.SearchText[0] == '\r') && (token.SearchText[1] == '\n'))
      {
        token.SearchText.Remove(0, 2);
        // At end of input there is no line break to consume, so the token stays Active without
        // completing.
        if (bEnd == true)
        {
          // End of remaining string => considered as line start to match next chars
          return (eResult);
        }

        // The match now extends past the CRLF.
        token.EndIndex = sourceIndex;
      }
      else
      {
        eResult = MatchState.Failed;
      }

      if (token.SearchText.Length == 0 && eResult == MatchState.Active)
      {
        eResult = MatchState.Succeeded;
      }

      return (eResult);
    }

    /// <summary>
    /// Writes one match's edit into dest. The caller has already copied everything before the
    /// match, so nStart is at the match start. The return value tells the caller whether scanning
    /// must stop.
    /// </summary>
    private bool Transform(StringTransformToken command, ref int nStart, int sourceIndex,
           StringTransformAction actionCopy, string source, ref StringBuilder dest,
           string sz, string szRepl)
    {
      switch (actionCopy.Type)
      {
        case StringTransformType.Replace:
          dest.Append(szRepl);

          // Skips the matched text: "a-b" with "-" replaced by "+" gives "a+b".
          nStart = command.EndIndex;
          return (false);

        case StringTransformType.InsertAfter:
          // Copies the match itself and then the new text: "a-b" with InsertAfter "!" gives
          // "a-!b".
          dest.Append(source, nStart, command.EndIndex - command.StartIndex);
          dest.Append(szRepl);

          nStart = command.EndIndex;
          return (false);

        case StringTransformType.InsertBefore:
          // The new text goes ahead of the match: "a-b" with InsertBefore "!" gives "a!-b".
          dest.Append(szRepl);
          dest.Append(source, nStart, command.EndIndex - command.StartIndex); 

          nStart = command.EndIndex;
          return (false);

        case StringTransformType.Delete:
          // Moves past the character that completed the match and writes nothing, so the match
          // disappears.
          nStart = sourceIndex;

          return (false);

        case StringTransformType.DeleteEverythingAfter:
          // Keep string up to this start
          dest.Append(source, nStart, command.EndIndex - command.StartIndex);

          // dest already holds everything before the match. Appending the match and returning true
          // drops the rest: "key=value" with "=" yields "key=".
          return (true);

        case StringTransformType.DeleteEverythingBefore:
          // Keep string starting from this location
          dest.Clear();
          // Clearing dest discards the prefix copied so far, and the match and the rest follow:
          // "key=value" yields "=value". Returning true means only the first match counts.
          dest.Append(source, nStart, source.Length - command.StartIndex);

          return (true);
        default:           break;
      }

      return (false);
    }

		#region {Properities to Serializer}
		// ******************************************************************************
		// Properties to Serialize
		// ******************************************************************************
		[XmlElement]
		public DataTarget Source { get; set; }

		/// <summary>
		/// Searched text or pattern, read according to SearchSyntax. When AllowSearchTextVariables
		/// is set, its variables are substituted before each run.
		/// </summary>
		[XmlElement]
		[DefaultValue("")]
    public Seagull.Framework.Serialization.SerializableString SearchText { get; set; }

		/// <summary>
		/// Text written by Replace, InsertBefore, InsertAfter, Prepend and Append; Delete and the
		/// DeleteEverything types do not write it.
		/// </summary>
		[XmlElement]
		[DefaultValue("")]
    public Seagull.Framework.Serialization.SerializableString NewText { get; set; }

		[XmlAttribute]
		[DefaultValue(StringTransformType.Replace)]
		public StringTransformType Type { get; set; }

		[XmlAttribute]
		[DefaultValue(StringTransformSearchSyntax.Wildcards)]
		public StringTransformSearchSyntax SearchSyntax { get; set; }

		/// <summary>
		/// 0 means every match; OnValidate rejects negative values.
		/// </summary>
		[XmlAttribute]
		[DefaultValue(0)]
		public int MaxOccurrences { get; set; }

		[XmlAttribute]
		[DefaultValue(true)]
		public bool AllowSearchTextVariables { get; set; }

		[XmlAttribute]
		[DefaultValue(true)]
		public bool AllowNewTextVariables { get; set; }
		#endregion

		/// <summary>
		/// Extra variable that receives the result and is also copied into the response result
		/// properties; a blank value turns it off.
		/// </summary>
		[XmlElement]
		[DefaultValue("EventData")]
		public Seagull.Framework.Serialization.SerializableString OutputVariableName { get; set; }

		#region Conditional Serializers
		// ******************************************************************************
		// Conditional Serializers
		// ******************************************************************************
		public bool ShouldSerializeSearchText()
		{
			// XmlSerializer finds ShouldSerialize methods by naming convention, so an empty
			// SearchText or NewText element is left out of the XML.
			return !String.IsNullOrEmpty(SearchText);
		}

		public bool ShouldSerializeNewText()
		{
			return !String.IsNullOrEmpty(NewText);
		}
	#endregion

		#region [Default Value Initializer]
		// ******************************************************************************
    // Serialized Properties Initializer
    // ******************************************************************************
		public void InitializeProperties_StringTransformAction()
		{
      // Mirrors the DefaultValue attributes on the serialized properties, and also resets the
      // inherited Description and Name.
      Source = new DataTarget();
      Description = String.Empty;
      SearchText = String.Empty;
      NewText = String.Empty;
			Type = StringTransformType.Replace;
			SearchSyntax = StringTransformSearchSyntax.Wildcards;
			MaxOccurrences = 0;
			Name = Resources.DefaultValue_SearchAndReplaceAction_Name;

      AllowSearchTextVariables = true;
      AllowNewTextVariables = true;

			OutputVariableName = "EventData";
		}
		#endregion
	}
}
