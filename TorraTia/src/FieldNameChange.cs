/*
 * Pairs a field's previous name with its current name.
 */
using Seagull.Data.Core;

namespace TorraTia
{
    public class FieldNameChange
    {
        public FieldName OldName { get; set; }

        public FieldName CurrentName { get; set; }
    }
}
