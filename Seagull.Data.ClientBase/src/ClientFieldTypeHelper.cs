using System;
using System.Collections.Generic;

namespace Seagull.Data.ClientBase
{
    /// <summary>
    /// Helper mapping between field type names and system types.
    /// </summary>
    public class ClientFieldTypeHelper
    {
        #region Constant Data

        /// <summary>
        /// Keys are short .NET type names, matching what GetDataTypeName returns; lookups are
        /// case-sensitive.
        /// </summary>
        private static readonly Dictionary<string, Type> TypePairs = new Dictionary<string, Type> {
            {"String", Type.GetType("System.String")},
            {"Boolean", Type.GetType("System.Boolean")},
            {"Decimal", Type.GetType("System.Decimal")},
            {"Double", Type.GetType("System.Double")},
            {"Single", Type.GetType("System.Single")},
            {"Guid", Type.GetType("System.Guid")},
            {"Int16", Type.GetType("System.Int16")},
            {"Int32", Type.GetType("System.Int32")},
            {"Int64", Type.GetType("System.Int64")},
            {"DateTime", Type.GetType("System.DateTime")},
        };

        #endregion

        #region Public Properties

        /// <summary>
        /// Return a default type for field data.
        /// </summary>
        public static Type DefaultType
        {
            get
            {
                return Type.GetType("System.String");
            }
        }

        /// <summary>
        /// Return the type name of the default field storage type for this system.
        /// </summary>
        public static string DefaultTypeName
        {
            get
            {
                return "String";
            }
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Given a type name (should be one of the type names known to this implementation), retrieve the actual type.
        /// If it doesn't belong to this database type, it will return null.
        /// </summary>
        /// <param name="typeName">The type name to convert.</param>
        /// <returns>System type.</returns>
        public static Type TypeFromName(string typeName)
        {
            Type returnType = null;
            // A null typeName makes ContainsKey throw ArgumentNullException.
            if (TypePairs.ContainsKey(typeName))
            {
                returnType = TypePairs[typeName];
            }
            return returnType;
        }

        /// <summary>
        /// Given a type name (should be one of "fully qualified system type" attributes from this implementation), retrieve the actual type.
        /// If it doesn't belong to this database type, it will return null.
        /// </summary>
        /// <param name="systemTypeName">The fully qualified system type name to convert.</param>
        /// <returns>Formal system type.</returns>
        public static Type TypeFromSystemName(string systemTypeName)
        {
            Type returnType;
            try
            {
                // Type.GetType returns null for an unknown name and throws for a null or malformed
                // one; both give null here.
                returnType = Type.GetType(systemTypeName);
            }
            catch
            {
                returnType = null;
            }
            // Only types in the table are accepted, e.g. "System.Int32" passes and "System.Byte"
            // gives null.
            if ((returnType != default(Type)) && (TypeNameOf(returnType) != null))
            {
                return returnType;
            }
            return null;
        }

        /// <summary>
        /// Given a type, return the data engine type's name.
        /// </summary>
        /// <param name="theType">The type whose db name to return.</param>
        /// <returns>String DB name, or null if such alignment doesn't exist.</returns>
        public static string TypeNameOf(Type theType)
        {
            foreach (var item in TypePairs)
            {
                // A linear search over the ten entries; each value is unique, so the first match
                // is the only one.
                if (item.Value == theType)
                {
                    return item.Key;
                }
            }
            return null;
        }
        /// <summary>
        /// Given a type, return the data engine type's system "fully qualified" name,
        /// which may be used by <see cref="Type.GetType(string)"/> to fetch the actual type
        /// object.
        /// </summary>
        /// <param name="theType">The type whose db name to return.</param>
        /// <returns>The full name of the type.</returns>
        public static string SystemTypeNameOf(Type theType)
        {
            // Gives, e.g., "System.Int32", which TypeFromSystemName maps back to the same type.
            return theType.FullName;
        }

        #endregion
    }
}
