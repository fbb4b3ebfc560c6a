/*
 * Editable row for one column of a record set, adding change notification and alias validation to
 * the base wrapper. Each overridden setter calls the base setter and notifies only when the base
 * flagged a real change. The indexer implements IDataErrorInfo, so bindings that validate through
 * it report an alias that RecordSet says is in use for Column.
 */
using System.Collections.Generic;
using System.ComponentModel;
using TorraTia.Components.ViewModels;
using TorraTia.Model;
using TorraTia.Properties;

namespace TorraTia.ConnectionDialog.ViewModels
{
	internal class DatabaseColumnViewModel : DatabaseColumnViewModelBase, IDataErrorInfo
	{
		private string _errorMessage;

		public RecordSetDescriptor RecordSet { get; set; }

		public override string DisplayName
		{
			get
			{
				if (Column == null) return string.Empty;
				// Unlike the base, the alias is not shown when the parent name is hidden; the
				// plain column name is returned.
				return ShowParentName ? Column.AliasedParentPlainChildName : Column.Name;
			}
		}

		public override string Alias
		{
			get
			{
				return base.Alias;
			}
			set
			{
				base.Alias = value;
				if (_baseClassPropertyChanged)
				{
					NotifyOfPropertyChange(() => Alias);
				}
			}
		}

		public override string DotNetType
		{
			get
			{
				return base.DotNetType;
			}
			set
			{
				base.DotNetType = value;
				if (_baseClassPropertyChanged)
				{
					NotifyOfPropertyChange(() => DotNetType);
				}
			}
		}

		public override int ColumnWidth
		{
			get
			{
				return base.ColumnWidth;
			}
			set
			{
				base.ColumnWidth = value;
				if (_baseClassPropertyChanged)
				{
					NotifyOfPropertyChange(() => ColumnWidth);
				}
			}
		}

		public bool IsKey
		{
			get
			{
				if (Column == null) return false;
				return Column.IsKey;
			}
		}

		public static List<string> AvailableDataTypes
		{
			get;
			private set;
		}

		static DatabaseColumnViewModel()
		{
			// Shared by all instances: the full .NET names System.String, System.Int32 and
			// System.Single.
			AvailableDataTypes = new List<string>()
			{
				typeof(string).FullName,
				typeof(int).FullName,
				typeof(float).FullName,
			};
		}

		public DatabaseColumnViewModel(RecordSetDescriptor recordSet, ColumnDescriptor column)
		{
			RecordSet = recordSet;
			Column = column;
		}

		#region IDataErrorInfo Members

		public string Error
		{
			get
			{
				return _errorMessage;
			}
		}

		public string this[string columnName]
		{
			get
			{
				// Each lookup overwrites _errorMessage, so Error reports only the most recently
				// checked property.
				_errorMessage = string.Empty;

				if (columnName == "Alias" &&
					RecordSet.IsColumnAliasInUse(Alias, Column))
				{
					_errorMessage = string.Format(
						Resources.AliasInUseError,
						Alias);
				}

				return _errorMessage;
			}
		}

		#endregion
	}
}
