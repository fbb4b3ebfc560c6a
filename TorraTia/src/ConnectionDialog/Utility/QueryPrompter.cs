#region Directives
using System.Collections.Generic;
using System.Linq;
using Caliburn.Micro;
using TorraTia.ConnectionDialog.Dialogs.ViewModels;
using TorraTia.Model;
using TorraTia.Utility;
using Seagull.Data.Core;
using Seagull.Framework.Extensions;
#endregion

namespace TorraTia.ConnectionDialog.Utility
{
	/// <summary>
	/// Gathers prompts, if any, from the user.
	/// </summary>
	internal class QueryPrompter
	{
		#region Constructors
		public QueryPrompter(Screen parent, List<QueryPromptInfo> prompts, RecordSetDescriptor recordSet)
		{
			_parentScreen = parent;
			_prompts = prompts;
			_recordSet = recordSet;
		}
		#endregion


		#region Public Methods
		/// <summary>
		/// Scans the query for prompts, if it should (doesn't if it already has been
		/// prompted) and prepares the prompt results as filter variables.
		/// </summary>
		/// <returns>Returns true if the UI should update, false otherwise.</returns>
		public bool UpdateFilterVariables()
		{
			// Without a parent screen there is nothing to own the prompt dialog, so the method
			// gives up instead of prompting.
			if (_parentScreen == null || _recordSet == null || _recordSet.SyntaxHelper == null)
			{
				return false;
			}

			if (string.IsNullOrWhiteSpace(_recordSet.UseCustomSql ? _recordSet.CustomSql : _recordSet.Filter))
			{
				return false;
			}

			// Replacements are rebuilt from scratch on every call, and ReplaceFilterVariables
			// stays false unless a later step succeeds.
			if (_recordSet.FilterReplacements == null)
			{
				_recordSet.FilterReplacements = new FilterVariables();
			}
			else
			{
				_recordSet.FilterReplacements.Clear();
			}

			_recordSet.ReplaceFilterVariables = false;

			string filterOrSql = _recordSet.UseCustomSql ? _recordSet.CustomSql : _recordSet.Filter;

			// The same text checked for emptiness is scanned here, custom SQL when UseCustomSql is
			// set and the filter otherwise.
			if (!QueryPromptUtility.MightHavePrompt(filterOrSql) || _prompts == null)
			{
				return false;
			}

			List<string> names = QueryPromptUtility.ListPrompts(filterOrSql);

			// If names is not null, then MightHavePrompt should have passed so we really expect names to not be null or empty.
			if (names == null || names.Count == 0)
			{
				return false;
			}

			// Only prompts named in the query are kept; configured prompts the query does not
			// mention are ignored.
			List<QueryPromptInfo> prompts = _prompts.Where((prompt) => names.Contains(prompt.Name)).ToList();

			if (prompts == null || prompts.Count == 0)
			{
				return false;
			}

			// Check if there is any prompt meant to be presented to the user.
			bool promptsHaveNoDefault = prompts.Any((prompt) => string.IsNullOrWhiteSpace(prompt.DefaultValue));

			// One prompt without a default shows the dialog for all of them, and then every value
			// comes from EnteredValue, defaults included. Cancelling leaves replacements empty and
			// returns false.
			if (promptsHaveNoDefault)
			{
				var promptWindow = new QueryPrompterViewModel(prompts);

				if (!promptWindow.ShowDialog(_parentScreen))
				{
					return false;
				}
			}

			_recordSet.ReplaceFilterVariables = true;

			// Values go through TryToSortableDatabaseDateTime so that date entries reach the query
			// in the form that function produces.
			foreach (var prompt in prompts)
			{
				_recordSet.FilterReplacements.Add(prompt.Name, promptsHaveNoDefault ? prompt.EnteredValue.TryToSortableDatabaseDateTime() : prompt.DefaultValue.TryToSortableDatabaseDateTime());
			}

			return true;
		}
		#endregion


		#region Public Properties
		public string UpdatedFilter
		{
			get;
			private set;
		}
		#endregion


		#region Member Variables
		private List<QueryPromptInfo> _prompts;
		private Screen _parentScreen;
		private RecordSetDescriptor _recordSet;
		#endregion
	}
}
