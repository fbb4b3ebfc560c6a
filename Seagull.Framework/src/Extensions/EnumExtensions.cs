using System;
using System.Linq;
using System.Reflection;

namespace Seagull.Framework.Extensions
{
    /// <summary>
    /// Gives an enum member the text that stands for it outside the program, such as a MIME type
    /// or a key of a script.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UserStringAttribute : Attribute
    {
        public UserStringAttribute(string userString)
        {
            UserString = userString;
        }

        public string UserString { get; private set; }
    }

    public static class EnumExtensions
    {
        /// <summary>
        /// Returns the UserString of the member, or its name when it has none. A value that names no
        /// member gives its number.
        /// </summary>
        public static string ToUserString(this Enum value)
        {
            FieldInfo field = value.GetType().GetField(value.ToString());
            var attribute = field == null ? null : (UserStringAttribute)Attribute.GetCustomAttribute(field, typeof(UserStringAttribute));
            return attribute == null ? value.ToString() : attribute.UserString;
        }

        /// <summary>
        /// Returns the member of T whose UserString, or else whose name, equals the text.
        /// </summary>
        /// <exception cref="ArgumentException">No member matches.</exception>
        public static T ParseUserString<T>(this string userString, bool ignoreCase = false) where T : struct
        {
            StringComparison comparison = ignoreCase ? StringComparison.OrdinalIgnoreCase : StringComparison.Ordinal;
            foreach (T value in Enum.GetValues(typeof(T)).Cast<T>())
            {
                if (string.Equals(((Enum)(object)value).ToUserString(), userString, comparison))
                    return value;
            }
            return (T)Enum.Parse(typeof(T), userString, ignoreCase);
        }

        /// <summary>
        /// Throws when the value is not one of the members of its enum.
        /// </summary>
        /// <exception cref="ArgumentOutOfRangeException">The value names no member.</exception>
        public static void ThrowIfNotDefined(this Enum value)
        {
            if (!Enum.IsDefined(value.GetType(), value))
                throw new ArgumentOutOfRangeException("value", value, string.Format("{0} is not a defined value of {1}.", value, value.GetType().Name));
        }
    }
}
