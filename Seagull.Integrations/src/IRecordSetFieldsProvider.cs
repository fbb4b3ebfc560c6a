using System.Collections.Generic;

namespace Seagull.Integrations
{
    /// <summary>
    /// An action or integration that puts a record set into a variable, and the variables its fields give.
    /// </summary>
    public interface IRecordSetFieldsProvider
    {
        List<VariableInfo> FieldVariables { get; }

        string RecordSetVariableName { get; }
    }
}
