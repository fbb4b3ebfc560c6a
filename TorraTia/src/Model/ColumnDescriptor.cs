using System;
using Seagull.Data.ClientBase;
using TorraTia.DataAccess;
using TorraTia.Interfaces;
using Seagull.Data.Core;

namespace TorraTia.Model
{
#pragma warning disable 659
	/// <summary>
	/// Columns are equal by Name, so Equals, GetHashCode and CompareTo all follow the name and
	/// ignore alias, type and width.
	/// </summary>
	public class ColumnDescriptor : QuotedIdentifier, IEquatable<ColumnDescriptor>, IComparable<ColumnDescriptor>
	{
		public string RecordSetParentedName
		{
			get
			{
				// check for "table ." prefix - add record set as prefix for the child
				if (Parent as TableDescriptor is TableDescriptor)
				{
					// Returns the record-set-based path through _pathList; when that fails, the
					// plain Name is used.
					if ((Parent as TableDescriptor).RecordSetBasedPath(this, _pathList))
					{
						return QuotedIdentifier.AssemblePathList(SyntaxHelper, _pathList);
					}
				}

				// no parent table to check, or didn't find a multi-table parent, just use regular name
				return Name;
			}
		}

		public string RecordSetParentedAlias
		{
			get
			{
				// check for "table ." prefix - add record set as prefix for the child
				if (Parent as TableDescriptor is TableDescriptor)
				{
					// Same lookup as RecordSetParentedName, but both the parent and the child
					// parts take their aliases.
					if ((Parent as TableDescriptor).RecordSetBasedPath(this, _pathList, PathOptions.AliasParent | PathOptions.AliasChild))
					{
						return QuotedIdentifier.AssemblePathList(SyntaxHelper, _pathList);
					}
				}

				// no parent table to check, or didn't find a multi-table parent, just use regular name
				return Alias;
			}
		}

		public override string QuotedEscapedRecordSetParentedName
		{
			get
			{
				// check for "table ." prefix - add record set as prefix for the child
				if (Parent as TableDescriptor is TableDescriptor)
				{
					// Quotes and escapes both when building the path parts and when joining them,
					// so the result can go straight into SQL.
					if ((Parent as TableDescriptor).RecordSetBasedPath(this, _pathList, PathOptions.Quote | PathOptions.Escape))
					{
						return QuotedIdentifier.AssemblePathList(SyntaxHelper, _pathList, PathOptions.Quote | PathOptions.Escape);
					}
				}

				// no parent table to check, or didn't find a multi-table parent, just use the quoted, escaped name
				return QuotedEscapedName;
			}
		}

		public string DotNetType { get; set; }

		public string DbDataType { get; set; }

		// used as an override / passed to provider dictionary
		public int ProviderDataType { get; set; }

		public bool IsKey { get; set; }

		public int Width { get; set; }

		public bool IsFixedWidthChar { get; set; }

		public bool SortDescending { get; set; }

		// for sorting presentation of columns
		public int Ordinal { get; set; }

		public bool IsSelected { get; set; }

		public ColumnDescriptor(string name, ISyntaxHelper helper, TableDescriptor parent)
			: base(name, helper, parent)
		{
			// New columns start selected, whichever constructor is used.
			IsSelected = true;
		}

		public ColumnDescriptor()
		{
			IsSelected = true;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}

			if (object.ReferenceEquals(this, obj))
			{
				return true;
			}

			// Any object that is not a ColumnDescriptor casts to null, and the typed Equals
			// returns false for it.
			return this.Equals(obj as ColumnDescriptor);
		}

		public override string ToString()
		{
			if (!String.IsNullOrEmpty(Name))
			{
				return Name;
			}

			return base.ToString();
		}

		public override int GetHashCode()
		{
			if (!String.IsNullOrEmpty(Name))
			{
				// Columns with equal names get equal hashes, which matches the name-based Equals.
				return Name.GetHashCode();
			}

			return base.GetHashCode();
		}

		/// <summary>
		/// Copies only the values that other actually sets. Blank strings and a zero provider type
		/// keep the current value.
		/// </summary>
		public void MergeFrom(ColumnDescriptor other)
		{
			if (other == null) return;

			if (!String.IsNullOrWhiteSpace(other.Alias))
			{
				Alias = other.Alias;
			}

			if (!String.IsNullOrWhiteSpace(other.DotNetType))
			{
				DotNetType = other.DotNetType;
			}

			if (other.ProviderDataType != 0)
			{
				ProviderDataType = other.ProviderDataType;
			}

			if (!String.IsNullOrWhiteSpace(other.DbDataType))
			{
				DbDataType = other.DbDataType;
			}

			// These two flags are always overwritten, even when other leaves them false.
			IsKey = other.IsKey;
			IsFixedWidthChar = other.IsFixedWidthChar;

			// Width only fills a gap. With this.Width 0 and other.Width 40 the result is 40; with
			// this.Width 20 it stays 20.
			if (this.Width <= 0)
			{
				this.Width = other.Width;
			}
		}

		/// <summary>
		/// True only for the signed and unsigned 16-, 32- and 64-bit integers. Byte, decimal and
		/// the floating types count as non-integral.
		/// </summary>
		public bool IsIntegral()
		{
			try
			{
				if (String.IsNullOrWhiteSpace(DotNetType))
				{
					return false;
				}

				// Type.GetType returns null for a name it cannot resolve. Reading t.Name then
				// throws, and the catch turns that into false.
				Type t = Type.GetType(DotNetType);

				// Compares short names only, so a type is matched by name rather than by
				// namespace.
				if (t.Name == typeof(int).Name
				    || t.Name == typeof(uint).Name
				    || t.Name == typeof(Int16).Name
				    || t.Name == typeof(UInt16).Name
				    || t.Name == typeof(Int64).Name
				    || t.Name == typeof(UInt64).Name)
				{
					return true;
				}

				return false;
			}
			catch
			{
				return false;
			}
		}

		public string QuoteData(string data, ConnectionType dbConnectionType, string connectionString = null)
		{
			// Null data and a missing syntax helper both return the input unchanged.
			if (data == null) return data;

			if (SyntaxHelper == null) return data;

			return SyntaxHelper.QuoteDataWithProvider((int)dbConnectionType, ProviderDataType, connectionString, data);
		}

		public bool Equals(ColumnDescriptor other)
		{
			if (other == null || Name == null)
			{
				return false;
			}

			// Uses an ordinal, case-sensitive name comparison.
			return Name.Equals(other.Name);
		}

		public int CompareTo(ColumnDescriptor other)
		{
			// Uses a culture-sensitive ordering. Both columns and this Name must be non-null.
			return Name.CompareTo(other.Name);
		}
	}
#pragma warning restore 659
}
