namespace Seagull.Data.ClientBase
{
    /// <summary>
    /// Convenience class to hold data field name, type pairs
    /// indexed by ordinal position in a field list.
    /// </summary>
    public class FieldData
    {
        /// <summary>
        /// Name of data field
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// Type of data field
        /// </summary>
        public string ShortTypeName { get; set; }

        /// <summary>
        /// Full Framework type name, if available, or
        /// (though deprecated) can be parsed as "System.Type" by default.
        /// </summary>
        public string FullTypeName
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ShortTypeName))
                {
                    return null;
                }
                // Any dotted name is taken as already full, e.g. "System.Int32" stays and "Int32"
                // becomes "System.Int32".
                if (ShortTypeName.Contains("."))
                {
                    return ShortTypeName;
                }
                return "System." + ShortTypeName;
            }
        }

        /// <summary>
        /// Nullable <see cref="System"/> type for field.  Calculated
        /// using <see cref="FullTypeName"/>, and this property is also
        /// null safe.
        /// </summary>
        public System.Type FieldType
        {
            get
            {
                if (string.IsNullOrWhiteSpace(FullTypeName))
                {
                    return null;
                }
                // Type.GetType returns null when the name does not resolve, e.g. a type outside
                // mscorlib given without its assembly.
                return System.Type.GetType(FullTypeName);
            }
        }
    }
}
