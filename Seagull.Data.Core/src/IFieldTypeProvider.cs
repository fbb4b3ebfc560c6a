/*
 * Lets a connection report a field's .NET type and whether the field holds strings, which
 * TextBaseDatabase uses to choose literal delimiters.
 */
using System;

namespace Seagull.Data.Core
{
    public interface IFieldTypeProvider
    {
        Type GetFieldType(string fieldName);
        bool IsStringField(string fieldName);
    }
}
