/*
 * Stores LastFieldValueItem entries built from a variable name, a field name and a default value,
 * and finds the first entry whose variable or field name matches.
 */
using System;
using System.Collections.Generic;

namespace Seagull.Integrations.Integrations
{
    [Serializable]
    public class LastFieldValueList : List<LastFieldValueItem>
    {
        public void Add(string variableName, string fieldName, string defaultValue)
        {
            base.Add(new LastFieldValueItem(variableName, fieldName, defaultValue));
        }

        public LastFieldValueItem FindByVariableName(string variableName)
        {
            // Names are compared with the ordinal, case-sensitive string ==. List.Find returns the
            // first match, or the type's default when nothing matches.
            return Find(delegate(LastFieldValueItem x) { return x.VariableName == variableName; });
        }

        public LastFieldValueItem FindByFieldName(string fieldName)
        {
            return Find(delegate(LastFieldValueItem x) { return x.FieldName == fieldName; });
        }
    }
}
