/*
 * Collects the parts of a query being built or parsed: selected fields, joins, filter queries,
 * sort order, row limit, filter text and filter-variable settings. The four lists are created with
 * the object and have no setters, so callers fill them in place and Clear empties them.
 */
using System.Collections.Generic;

namespace Seagull.Data.Core
{
	public class SqlComponents
	{
		public List<FieldName> Fields
		{
			get { return _fields; }
		}

		public List<JoinTablesData> Joins
		{
			get { return _joins; }
		}

		public List<QueryData> Queries
		{
			get { return _queries; }
		}

		public List<SortData> OrderBy
		{
			get { return _orderBy; }
		}

		/// <summary>
		/// Defaults to true.
		/// </summary>
		public bool AllowDuplicates
		{
			get { return _allowDuplicates; }

			set { _allowDuplicates = value; }
		}

		public bool IgnoreQueryPrompts { get; set; }

		public int TopNRows { get; set; }

		public FilterVariables
			FilterVariables { get; set; }

		private bool
			_doReplacements = false;

		public bool ReplaceFilterVariables
		{
			// True only when replacement was requested and there is at least one filter variable.
			// Setting it to true with no variables still reads back false.
			get { return _doReplacements && (null != FilterVariables) && FilterVariables.Count > 0; }

			set { _doReplacements = value; }
		}

		public string Filter { get; set; }

		/// <summary>
		/// Empties the collections and the filter text but leaves AllowDuplicates, TopNRows,
		/// IgnoreQueryPrompts and the replacement flag unchanged. The FilterVariables object is
		/// cleared, not set to null.
		/// </summary>
		public virtual void Clear()
		{
			if (Fields != null) { Fields.Clear(); }

			if (Joins != null) { Joins.Clear(); }

			if (OrderBy != null) { OrderBy.Clear(); }

			if (Queries != null) { Queries.Clear(); }

			if (null != FilterVariables) { FilterVariables.Clear(); }

			Filter = null;
		}
		#region members

		private List<FieldName> _fields = new List<FieldName>();
		private List<JoinTablesData> _joins = new List<JoinTablesData>();
		private List<QueryData> _queries = new List<QueryData>();
		private List<SortData> _orderBy = new List<SortData>();
		private bool _allowDuplicates = true;
		#endregion
	}
}
