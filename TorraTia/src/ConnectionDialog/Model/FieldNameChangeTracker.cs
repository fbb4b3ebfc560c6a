/*
 * Remembers which fields, named by record set, table and column, are in use, and later works out
 * what each one is called after the record sets were edited. AddFieldsToTrack flattens the
 * container tree into _recordSets, creates one FieldTracker per field, binds each tracker to its
 * original column and record set, and logs fields that were missing or ambiguous.
 * GetFieldNameUpdates re-flattens the same stored root, finds each tracker's current column and
 * fills the caller's list with old and new names for fields that differ. AddFieldsToTrack must run
 * first. Trackers accumulate across calls until Clear.
 */
namespace TorraTia.ConnectionDialog.Model
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Text;

	using TorraTia.Model;
	using Seagull.Data.Core;
	using Seagull.Framework.Logging;

	public class FieldNameChangeTracker
	{
		private static Log _logger = new Log();

		/// <summary>
		/// One tracker per field passed to AddFieldsToTrack, across every call since the last
		/// Clear.
		/// </summary>
		private List<FieldTracker> _fieldTrackers = new List<FieldTracker>();
		/// <summary>
		/// Stored by AddFieldsToTrack and walked again by GetFieldNameUpdates to see the record
		/// sets as they are now.
		/// </summary>
		private RecordSetContainer _containerRoot;
		/// <summary>
		/// Flat list of record set descriptors, refilled from the tree by each public method before
		/// use.
		/// </summary>
		private List<RecordSetDescriptor> _recordSets = new List<RecordSetDescriptor>();
		private StringBuilder _builder = new StringBuilder();

		/// <summary>
		/// A null root returns without storing anything. An empty field list stores the root but
		/// adds no trackers.
		/// </summary>
		public void AddFieldsToTrack(RecordSetContainer containerRoot, List<FieldNameChange> fieldsInUse)
		{
			if (containerRoot == null)
			{
				return;
			}
			_containerRoot = containerRoot;
			if (fieldsInUse == null || fieldsInUse.Count == 0)
			{
				return;
			}
			_recordSets.Clear();
			ListRecordSets(containerRoot);

			fieldsInUse.ForEach((field) =>
							    {
								    _fieldTrackers.Add(new FieldTracker(field.OldName));
							    });
			// Each tracker tries every record set, but InitializeOriginalColumn acts only on the
			// one whose name equals the field's record set name.
			_recordSets.ForEach((descriptor) =>
							    {
								    _fieldTrackers.ForEach((tracker) =>
														   {
															   tracker.InitializeOriginalColumn(descriptor);
														   });
							    });

			// We need to count matches even when they match multiple times:
			_recordSets.ForEach((descriptor) =>
								{
									_fieldTrackers.ForEach((tracker) =>
														   {
															   tracker.CountMatchingColumns(descriptor, true);
														   });
								});

			// Lists trackers whose MatchCount is 0, that is, no candidate column was found during
			// initialization. The warning is skipped when any record set uses custom SQL.
			string errantFields = ListErrantFields(true);
			if (!string.IsNullOrEmpty(errantFields))
			{
				if (!_recordSets.Any((recordSet) => recordSet.UseCustomSql))
				{
					_logger.Warning("The following fields were not found in the RecordSet: {0}", errantFields);
				}
			}
			// Lists trackers with more than one candidate column.
			errantFields = ListErrantFields(false);
			if (!string.IsNullOrEmpty(errantFields))
			{
				_logger.Assert("The following fields were found multiple times in the RecordSet: {0}", errantFields);
			}

		}

		/// <summary>
		/// The caller's list is always cleared first. It stays empty when nothing is tracked, no
		/// record sets remain, or no field changed.
		/// </summary>
		public void GetFieldNameUpdates(List<FieldNameChange> updates)
		{
			if (updates == null)
			{
				return;
			}
			updates.Clear();
			if (_fieldTrackers.Count == 0)
			{
				return;
			}
			// Rebuilt from the stored root, because record sets may have been added, removed or
			// replaced since tracking began.
			_recordSets.Clear();
			ListRecordSets(_containerRoot);
			if (_recordSets.Count == 0)
			{
				return;
			}
			// We need to prep for more column counts to occur:
			_fieldTrackers.ForEach((tracker) => tracker.ClearCounts());
			// We only want to count what should be in the new list:
			_recordSets.ForEach((descriptor) =>
								{
									_fieldTrackers.ForEach((tracker) =>
														   {
															   tracker.CountMatchingColumns(descriptor, false);
														   });
								});
			// A field is looked for in its own record set while that is still there (renamed or not);
			// only a field whose record set was replaced is looked for in any.
			_recordSets.ForEach((descriptor) =>
								{
									_fieldTrackers.ForEach((tracker) =>
														   {
															   if (descriptor == tracker.OriginalRecordSet || !_recordSets.Contains(tracker.OriginalRecordSet))
															   {
																   tracker.FindCurrentColumn(descriptor);
															   }
														   });
								});

			// See if anything changed:
			if (!_fieldTrackers.Any((tracker) => tracker.MatchCount > 0))
			{
				return;
			}
			IEnumerable<FieldTracker> changes = null;
			try
			{
				// The query is lazy, so IsUnchanged first runs inside Any. An exception there
				// returns with the list still empty.
				changes = _fieldTrackers.Where((tracker) => !tracker.IsUnchanged());
				if (changes == null || !changes.Any())
				{
					return;
				}
			}
			catch
			{
				return;
			}
			changes.ToList().ForEach((tracker) =>
									 {
										 // A field whose column can no longer be found produces no
										 // entry.
										 if (tracker.CurrentColumn != null)
										 {
											 updates.Add(tracker.MakeFieldNameChange());
										 }
									 });
		}

		public void Clear()
		{
			_fieldTrackers.Clear();
		}

		/// <summary>
		/// Adds descriptors depth-first, parent before children. A container without a descriptor
		/// adds nothing, but its children are still visited. The list is appended to, so callers
		/// clear it first.
		/// </summary>
		private void ListRecordSets(RecordSetContainer container)
		{
			if (container == null)
			{
				return;
			}
			if (container.Descriptor != null)
			{
				_recordSets.Add(container.Descriptor);
			}
			foreach (var child in container.Children)
			{
				ListRecordSets(child);
			}
		}

		/// <summary>
		/// With unused true, it lists trackers with no match; otherwise, trackers with more than
		/// one. Names are joined by bare commas, for example "a,b". An exception leaves whatever
		/// text was built so far.
		/// </summary>
		private string ListErrantFields(bool unused)
		{
			_builder.Clear();
			try
			{
				var names = _fieldTrackers.Where((tracker) => unused ? (tracker.MatchCount == 0) : (tracker.MatchCount > 1));
				if (names.Any())
				{
					bool isFirst = true;
					foreach (var name in names)
					{
						if (isFirst)
						{
							isFirst = false;
						}
						else
						{
							_builder.Append(",");
						}
						_builder.Append(name.OriginalNameOrAlias.FullyQualifiedWithQuotesEscaped);
					}
				}
			}
			catch
			{
				// nada
			}
			return _builder.ToString();
		}

		/// <summary>
		/// Follows one field from its original name to the column it now refers to.
		/// </summary>
		private class FieldTracker
		{
			public FieldName OriginalNameOrAlias
			{
				private set;
				get;
			}

			public RecordSetDescriptor OriginalRecordSet
			{
				private set;
				get;
			}

			public ColumnDescriptor OriginalColumn
			{
				set;
				get;
			}

			public ColumnDescriptor CurrentColumn
			{
				set;
				get;
			}

			/// <summary>
			/// Increased by every FindColumnInRecordSet call. It is reset only by ClearCounts.
			/// </summary>
			public int MatchCount
			{
				set;
				get;
			}

			/// <summary>
			/// Summed over record sets by CountMatchingColumns, during the first or second pass
			/// respectively.
			/// </summary>
			public int OriginalCount
			{
				set;
				get;
			}

			public int FinalCount
			{
				set;
				get;
			}

			/// <summary>
			/// True when the field's record set had exactly one selected table. Any table then
			/// matches, and alias-versus-name cross matches are allowed for columns.
			/// </summary>
			private bool _matchAnything;

			public FieldTracker(FieldName original)
			{
				OriginalNameOrAlias = original;
			}

			/// <summary>
			/// The first matching column is kept, and the record set is remembered only once a
			/// column has been found.
			/// </summary>
			public void InitializeOriginalColumn(RecordSetDescriptor recordSet)
			{
				if (recordSet.Name != OriginalNameOrAlias.RecordSetName)
				{
					return;
				}
				_matchAnything = recordSet.SelectedTables != null && recordSet.SelectedTables.Count == 1;
				var columns = FindColumnInRecordSet(recordSet, MatchesOriginalField, MatchesOriginalField);
				if (OriginalColumn == null)
				{
					OriginalColumn = columns.FirstOrDefault();
				}
				if (OriginalColumn != null)
				{
					OriginalRecordSet = recordSet;
				}
			}

			/// <summary>
			/// Only the first match is kept, but every call still adds its matches to MatchCount.
			/// </summary>
			public void FindCurrentColumn(RecordSetDescriptor recordSet)
			{
				var columnMatches = FindColumnInRecordSet(recordSet, MatchesOriginalTable, MatchesOriginalColumn);
				if (CurrentColumn == null)
				{
					CurrentColumn = columnMatches.FirstOrDefault();
				}
			}

			public FieldNameChange MakeFieldNameChange()
			{
				FieldNameChange result = new FieldNameChange()
				                         {
					                         OldName = OriginalNameOrAlias,
					                         CurrentName = MakeFieldName(CurrentColumn),
				                         };
				return result;
			}

			/// <summary>
			/// Returns true only when the current column's record set name, table alias-or-name and
			/// column alias-or-name all equal the original parts; missing information counts as
			/// changed. For example, an original column "Amount" now aliased "Total" compares
			/// "Amount" with "Total" and is reported as changed.
			/// </summary>
			public bool IsUnchanged()
			{
				if (OriginalColumn == null || CurrentColumn == null)
				{
					// No way to test
					return false;
				}
				var currentTable = CurrentColumn.Parent as TableDescriptor;
				if (currentTable == null || currentTable.ParentRecordSet == null)
				{
					return false;
				}
				if (OriginalNameOrAlias.RecordSetName != currentTable.ParentRecordSet.Name)
				{
					return false;
				}
				if (OriginalNameOrAlias.TableName != currentTable.AliasOrName)
				{
					return false;
				}
				if (OriginalNameOrAlias.ColumnName != CurrentColumn.AliasOrName)
				{
					return false;
				}
				return true;
			}

			/// <summary>
			/// Does nothing until an original column is known.
			/// </summary>
			public void CountMatchingColumns(RecordSetDescriptor recordSet, bool isOriginalCount)
			{
				if (OriginalColumn == null || recordSet == null)
				{
					return;
				}
				if (isOriginalCount)
				{
					OriginalCount += DoColumnCount(recordSet);
				}
				else
				{
					FinalCount += DoColumnCount(recordSet);
				}
			}

			public void ClearCounts() 
			{
				MatchCount = 0;
			}

			/// <summary>
			/// Counts columns in every selected table whose Name equals the original column's name.
			/// For example, two tables each holding a column with that name give 2.
			/// </summary>
			private int DoColumnCount(RecordSetDescriptor recordSet)
			{
				if (OriginalColumn == null || recordSet == null || recordSet.SelectedTables == null)
				{
					return 0;
				}
				int count = 0;
				recordSet.SelectedTables.ForEach((table) =>
												 {
													 count += table.Columns.Count(
														 (column) => (column != null && column.Name == OriginalColumn.Name));
												 });
				return count;
			}

			/// <summary>
			/// Collects the matching columns of every table that passes matchTable. An exception
			/// within one table skips only that table's columns.
			/// </summary>
			private List<ColumnDescriptor> FindColumnInRecordSet(RecordSetDescriptor recordSet, 
																 Func<RecordSetDescriptor, TableDescriptor, bool> matchTable,
																 Func<ColumnDescriptor, bool> matchColumn)
			{
				var columns = new List<ColumnDescriptor>();
				if (recordSet.SelectedTables == null)
				{
					return columns;
				}
				foreach (var table in recordSet.SelectedTables)
				{
					if (matchTable(recordSet, table))
					{
						try
						{
							var matches = table.Columns.Where((column) => matchColumn(column));
							if (matches == null || !matches.Any())
							{
								continue;
							}
							columns.AddRange(matches);
						}
						catch
						{
							// Nada
						}
					}
				}
				MatchCount += columns.Count;
				return columns;
			}

			/// <summary>
			/// Table test used at initialization: the field's table name may be either the table's
			/// name or its alias.
			/// </summary>
			private bool MatchesOriginalField(RecordSetDescriptor recordSet, TableDescriptor table)
			{
				return (NamesMatch(OriginalNameOrAlias.TableName, table.Name) ||
					   NamesMatch(OriginalNameOrAlias.TableName, table.Alias));
			}

			/// <summary>
			/// Column test used at initialization: the field's column name may be either the
			/// column's name or its alias.
			/// </summary>
			private bool MatchesOriginalField(ColumnDescriptor column)
			{
				return (NamesMatch(column.Name, OriginalNameOrAlias.ColumnName) ||
					   NamesMatch(column.Alias, OriginalNameOrAlias.ColumnName));
			}

			/// <summary>
			/// With a single selected table, any table is accepted; otherwise the table must share
			/// its name with the original column's parent table.
			/// </summary>
			private bool MatchesOriginalTable(RecordSetDescriptor recordSet, TableDescriptor table)
			{
				if (OriginalColumn == null || OriginalColumn.Parent == null)
				{
					return false;
				}
				var originalTable = OriginalColumn.Parent as TableDescriptor;
				if (_matchAnything)
				{
					return true;
				}
				return NamesMatch(table.Name, originalTable.Name);
			}

			/// <summary>
			/// Accepts the same instance, an equal alias or an equal name, and also cross matches
			/// between alias and name when _matchAnything is set.
			/// </summary>
			private bool MatchesOriginalColumn(ColumnDescriptor column)
			{
				if (OriginalColumn == null)
				{
					return false;
				}
				if (object.ReferenceEquals(OriginalColumn, column))
				{
					return true;
				}
				if (NamesMatch(column.Alias, OriginalColumn.Alias) || NamesMatch(column.Name, OriginalColumn.Name))
				{
					return true;
				}
				if (_matchAnything)
				{
					if (NamesMatch(column.Alias, OriginalColumn.Name) || NamesMatch(column.Name, OriginalColumn.Alias))
					{
						return true;
					}
				}
				return false;
			}

			/// <summary>
			/// Fills as many name parts as the column's parents allow, leaving the rest empty, and
			/// always keeps the original field's quote characters.
			/// </summary>
			private FieldName MakeFieldName(ColumnDescriptor column)
			{
				if (column == null)
				{
					return new FieldName(string.Empty, string.Empty, string.Empty, OriginalNameOrAlias.FieldStartQuoteChar, OriginalNameOrAlias.FieldEndQuoteChar);
				}
				var parentTable = column.Parent as TableDescriptor;
				if (parentTable == null)
				{
					return new FieldName(string.Empty, string.Empty, CurrentColumn.AliasOrName, OriginalNameOrAlias.FieldStartQuoteChar, OriginalNameOrAlias.FieldEndQuoteChar);
				}
				if (parentTable.ParentRecordSet == null)
				{
					return new FieldName(string.Empty, parentTable.AliasOrName, CurrentColumn.AliasOrName, OriginalNameOrAlias.FieldStartQuoteChar, OriginalNameOrAlias.FieldEndQuoteChar);
				}
				return new FieldName(parentTable.ParentRecordSet.Name, parentTable.AliasOrName, column.AliasOrName, OriginalNameOrAlias.FieldStartQuoteChar, OriginalNameOrAlias.FieldEndQuoteChar);
			}

			/// <summary>
			/// A blank value on either side never matches, so two columns without aliases are not
			/// matched through their empty aliases.
			/// </summary>
			private bool NamesMatch (string left, string right)
			{
				if (string.IsNullOrWhiteSpace(left) || string.IsNullOrWhiteSpace(right))
				{
					return false;
				}
				return left == right;
			}
		}
	}
}
