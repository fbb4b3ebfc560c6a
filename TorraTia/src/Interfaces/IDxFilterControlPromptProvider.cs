/*
 * Supplies a DevExpress filter control with prompt text, the current clause, values for a named
 * column, and a prompt editor.
 */
using System.Collections.Generic;
using DevExpress.Xpf.Editors.Filtering;

namespace TorraTia.Interfaces
{
	internal interface IDxFilterControlPromptProvider
	{
		string PromptText { get; }

		ClauseNode CurrentClause { get; set; }

		bool SupportsPrompts { get; }
		
		List<object> GetColumnValues(string columnName);
		
		void ShowPromptEditor(string makeNewPrompt);
	}
}
