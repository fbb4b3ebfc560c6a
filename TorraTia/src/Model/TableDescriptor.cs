  /*
   * Describes a table: its columns, cached key column, foreign keys and owning record set. It
   * builds unquoted or quoted path strings through inherited path helpers and adds the parent
   * record set's name to the path. Equality, hashing and ordering all use Name. MergeFrom copies
   * alias details from another descriptor onto matching columns.
   */
  using System;
using System.Collections.Generic;
using System.Linq;
using TorraTia.Interfaces;
using Seagull.Data.Core;

namespace TorraTia.Model
{
	public class TableDescriptor : QuotedIdentifier, IComparable<TableDescriptor>, IEquatable<TableDescriptor>
	{
		private ColumnDescriptor _keyColumn;

		#region Public Properties
		public string RecordSetParentedName
		{
			get
			{
				// _pathList is an inherited list that each of these path getters reuses for
				// building the path.
				int maxParentLevels = 0;
				RecordSetBasedPath(this, _pathList, PathOptions.None, maxParentLevels);
				return AssemblePathList(SyntaxHelper, _pathList, PathOptions.None);
			}
		}

		public string RecordSetParentedAlias
		{
			get
			{
				const int _maxRecordSetParentLevel = 0;
				// AliasChild is passed only while building the list. Assembly uses
				// PathOptions.None, so the result is neither quoted nor escaped.
				RecordSetBasedPath(this, _pathList, PathOptions.AliasChild, _maxRecordSetParentLevel);
				return AssemblePathList(SyntaxHelper, _pathList, PathOptions.None);
			}
		}

		public override string QuotedEscapedRecordSetParentedName
		{
			get
			{
				// Quote and Escape are applied both when building the list and when assembling it.
				var options = PathOptions.Quote | PathOptions.Escape;
				const int maxParentLevels = 0;
				RecordSetBasedPath(this, _pathList, options, maxParentLevels);
				return AssemblePathList(SyntaxHelper, _pathList, options);
			}
		}

		public RecordSetDescriptor ParentRecordSet { get; set; }
		public string TypeName { get; set; }
		public string TableSchema { get; set; }
		public bool DB2Rules { get; set; }
		public TableTypes TableType { get; set; }
		public List<ColumnDescriptor> Columns { get; set; }

		/// <summary>
		/// Caches the first column flagged IsKey, in list order. When no column qualifies, the list
		/// is scanned again on every read. A null Columns returns null even if a key column was
		/// cached earlier.
		/// </summary>
		public ColumnDescriptor KeyColumn
		{
			get
			{
				if (Columns == null)
					return null;
				if (_keyColumn != null)
					return _keyColumn;
				var found = Columns.Where(column => column.IsKey);
				if (found != null && found.Count() > 0)
					_keyColumn = found.First();
				return _keyColumn;
			}
		}

		public List<IForeignKeyDescriptor> ForeignKeys { get; set; }
		public bool IsInUse { get; set; }
		public bool HasAnyAlias
		{
			get
			{
				if (HasAlias)
					return true;
				if (Columns == null || Columns.Count == 0)
					return false;
				return Columns.Any(column => column.HasAlias);
			}
		}
		#endregion
		#region Constructor/Destructor
		public TableDescriptor(string name, ISyntaxHelper helper = null, IQuotedIdentifier parent = null) : base(name, helper, parent)
		{
		}

		public TableDescriptor()
		{
		}
		#endregion
		#region Equality Functions
		/// <summary>
		/// Any other type becomes null after the cast, so the typed Equals returns false for it.
		/// </summary>
		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			if (ReferenceEquals(this, obj))
				return true;
			return Equals(obj as TableDescriptor);
		}

		public override string ToString()
		{
			if (string.IsNullOrEmpty(Name))
				return base.ToString();
			return Name;
		}

		public override int GetHashCode()
		{
			if (string.IsNullOrEmpty(Name))
				return base.GetHashCode();
			return Name.GetHashCode();
		}
		#endregion
		#region Public Functions
		public bool ColumnsContainSeparator()
		{
			if (Columns == null || Columns.Count == 0 || SyntaxHelper == null)
				return false;
			// A column name containing the helper's PathSeparator would be ambiguous inside an
			// assembled path.
			return Columns.Any(column => NameContainsSeparator(column.Name));
		}

		public ColumnDescriptor FindColumn(string nameOrAlias, bool ignoreCase = false)
		{
			if (Columns == null || Columns.Count == 0)
				return null;
			// A column matches on its plain name, then its quoted escaped name, and only then on
			// its alias when it has one. The first column in list order wins. A null nameOrAlias
			// matches a column whose Name is null, because comparing two nulls gives 0.
			return Columns.FirstOrDefault(column =>
			{
				if (string.Compare(nameOrAlias, column.Name, ignoreCase) == 0 ||
				    string.Compare(nameOrAlias, column.QuotedEscapedName, ignoreCase) == 0)
					return true;
				if (!column.HasAlias)
					return false;
				if (string.Compare(nameOrAlias, column.Alias, ignoreCase) == 0 ||
				    string.Compare(nameOrAlias, column.Alias, ignoreCase) == 0)
					return true;
				return false;
			});
		}

		public bool RecordSetBasedPath(IQuotedIdentifier identifier, List<string> pathList, PathOptions options = PathOptions.None, int maxParentLevel = 0)
		{
			if (!BuildParentChildPathList(identifier, pathList, options, maxParentLevel))
				return false;
			if (ParentRecordSet == null || string.IsNullOrWhiteSpace(ParentRecordSet.Name))
				return true;
			// The record set name is added after the entries produced by BuildParentChildPathList.
			// A false result from that method stops the path early without adding the name.
			pathList.Add(ParentRecordSet.Name);
			return true;
		}

		public void MergeFrom(TableDescriptor otherTable)
		{
			if (otherTable == null)
				return;
			// Existing aliases are kept; the other table's alias fills only a blank one.
			if (string.IsNullOrWhiteSpace(Alias))
				Alias = otherTable.Alias;
			if (Columns == null || otherTable.Columns == null)
				return;

			foreach (var remoteColumn in otherTable.Columns)
			{
				// Columns are matched case-insensitively, by name first and then by alias. Remote
				// columns with no match are ignored, and no columns are ever added.
				var column = FindColumn(remoteColumn.Name, true) ?? FindColumn(remoteColumn.Alias, true);
				if (column != null)
					column.MergeFrom(remoteColumn);
			}
		}
		#endregion
		#region Private Functions
		private bool NameContainsSeparator(string name)
		{
			if (string.IsNullOrWhiteSpace(name) || SyntaxHelper == null)
				return false;
			return name.Contains(SyntaxHelper.PathSeparator);
		}
		#endregion
		#region IComparable and IEquatable Methods
		public bool Equals(TableDescriptor other)
		{
			if (other == null)
				return false;
			// A null Name is never equal to anything here, not even to another null Name.
			// Equals(object) still returns true for the same reference.
			if (Name == null)
				return false;
			return Name.Equals(other.Name);
		}
		
		public int CompareTo(TableDescriptor other)
		{   
			// A null other, or a null own Name, sorts this descriptor first. Name.CompareTo is
			// culture-sensitive, unlike the ordinal Equals above.
			if (other == null)
				return -1;
			if (Name == null)
				return -1;
			return Name.CompareTo(other.Name);
		}
		#endregion
	}
} 
