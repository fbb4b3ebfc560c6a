using DevExpress.Data;
using DevExpress.Xpf.Editors.Filtering;
using DevExpress.Data.Filtering.Helpers;

namespace TorraTia.Controls
{
	/// <summary>
	/// Filter control whose new clauses start with Equals for every field, whatever the field's
	/// type.
	/// </summary>
	public class DxFilterControlWithDefaultOperation : FilterControl
	{
		protected override ClauseType GetDefaultOperation(string fieldName)
		{
			return ClauseType.Equals;
		}
	}

	/// <summary>
	/// This class is used to allow us to force a default operator of Equals but still support only certain clause types
	/// (e.g. before, after), which the DevExpress control doesn't expose.
	/// </summary>
	public class DxFilterColumnWithOperatorFilter : FilterColumn
	{
		/// <summary>
		/// Copies only the caption, type, editor and header settings from the wrapped column;
		/// anything else on the original stays at its default here.
		/// </summary>
		public DxFilterColumnWithOperatorFilter(FilterColumn original)
		{
			ColumnCaption = original.ColumnCaption;
			ColumnType = original.ColumnType;
			EditSettings = original.EditSettings;
			FieldName = original.FieldName;
			HeaderTemplate = original.HeaderTemplate;
			HeaderTemplateSelector = original.HeaderTemplateSelector;
		}

		public virtual ClauseType DefaultClauseType { get { return ClauseType.Equals; } }

		/// <summary>
		/// Text-matching clauses are offered only for string columns, and range clauses are never
		/// offered, so the user cannot build Between or NotBetween.
		/// </summary>
		public override bool IsValidClause(ClauseType clause)
		{
			switch (clause)
			{
				case ClauseType.Contains:
				case ClauseType.DoesNotContain:
				case ClauseType.NotLike:
				case ClauseType.EndsWith:
				case ClauseType.Like:
				case ClauseType.BeginsWith:
					return ColumnType == typeof(string);

				case ClauseType.Equals:
				case ClauseType.DoesNotEqual:
				case ClauseType.Less:
				case ClauseType.LessOrEqual:
				case ClauseType.Greater:
				case ClauseType.GreaterOrEqual:
					return true;

				case ClauseType.Between:
				case ClauseType.NotBetween:
				default:
					return false;
			}
		}
	}
}
