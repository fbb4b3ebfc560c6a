/*
 * Provides a list of last-field-value items with an Add overload that builds the item. Lookups by
 * variable or field name use List.Find, which returns the first match in list order, or the
 * default value when nothing matches.
 */
using System;
using System.Collections.Generic;

namespace BarTender.Services.Integrations.Integrations
{
	[System.Serializable]
    public class LastFieldValueList : List<LastFieldValueItem>
    {
		public void Add(string variableName, string fieldName, string defaultValue)
		{
			this.Add(new LastFieldValueItem(variableName, fieldName, defaultValue));
		}

		public LastFieldValueItem FindByVariableName(string variableName)
		{
			return this.Find(x => x.VariableName == variableName);
		}

		public LastFieldValueItem FindByFieldName(string fieldName)
		{
			return this.Find(x => x.FieldName == fieldName);
		}
	}
}
