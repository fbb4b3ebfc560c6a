/*
 * Converts between internal names, a prefix followed by an integer, and user-friendly names
 * produced by a composite format whose last space-separated word carries the number. With a prefix
 * "F" and a format "Field {0}", for instance, "F12" and "Field 12" both carry 12. Each instance
 * method uses the stored prefix and format and delegates to a static overload taking them as
 * arguments. Conversions always go through the integer and report success as a bool, with the
 * result in an out parameter that is null or 0 when they fail early.
 */
namespace TorraTia.ConnectionDialog.Model
{
	using TorraTia.ConnectionDialog.Interfaces;

	internal class NumericNameTransformer : INumericNameTransformer
	{
		public string InternalNamePrefix
		{
			set;
			get;
		}

		public string UserFriendlyFormat
		{
			set;
			get;
		}

		public NumericNameTransformer(string internalPrefix, string userFriendlyFormat)
		{
			InternalNamePrefix = internalPrefix;
			UserFriendlyFormat = userFriendlyFormat;
		}

		/// <summary>
		/// A blank prefix never matches. Otherwise the name must start with the prefix and the rest
		/// must parse as an int; with prefix "F", "F12" passes and "Fx" fails.
		/// </summary>
		public bool IsInternalName(string name)
		{
			if (string.IsNullOrWhiteSpace(InternalNamePrefix))
			{
				return false;
			}
			return name.StartsWith(InternalNamePrefix) && TestHasInternalNumber(name);
		}

		/// <summary>
		/// True when the name has the format's shape with an integer in the last word.
		/// </summary>
		public bool IsUserFriendlyName(string name)
		{
			if (string.IsNullOrWhiteSpace(name) || string.IsNullOrWhiteSpace(UserFriendlyFormat))
			{
				return false;
			}
			int number;
			return ExtractUserFriendyNumber(name, out number);
		}

		public bool ToUserFriendlyName(int number, out string userFriendlyName)
		{
			return ToUserFriendlyName(number, UserFriendlyFormat, out userFriendlyName);
		}

		/// <summary>
		/// Extracts the number from the internal name and formats it. With prefix "F" and format
		/// "Field {0}", "F7" becomes "Field 7".
		/// </summary>
		public bool ToUserFriendlyName(string internalName, out string userFriendlyName)
		{
			userFriendlyName = null;
			if (string.IsNullOrWhiteSpace(InternalNamePrefix))
			{
				return false;
			}
			return ToUserFriendlyName(internalName, InternalNamePrefix, UserFriendlyFormat, out userFriendlyName);
		}

		public bool ExtractUserFriendyNumber(string userFriendlyName, out int number)
		{
			return ExtractUserFriendyNumber(userFriendlyName, UserFriendlyFormat, out number);
		}

		public bool ToInternalName(int number, out string internalName)
		{
			internalName = null;
			if (string.IsNullOrWhiteSpace(InternalNamePrefix))
			{
				return false;
			}
			return ToInternalName(number, InternalNamePrefix, out internalName);
		}

		public bool ToInternalName(string userFriendlyName, out string internalName)
		{
			internalName = null;
			if (string.IsNullOrWhiteSpace(InternalNamePrefix))
			{
				return false;
			}
			return ToInternalName(userFriendlyName, UserFriendlyFormat, InternalNamePrefix, out internalName);
		}

		public bool ExtractInternalNumber(string internalName, out int number)
		{
			number = 0;
			if (string.IsNullOrWhiteSpace(InternalNamePrefix))
			{
				return false;
			}
			return ExtractInternalNumber(internalName, InternalNamePrefix, out number);
		}

		/// <summary>
		/// The number is passed as argument {0} to string.Format. The method fails only for a blank
		/// format or a blank result.
		/// </summary>
		public static bool ToUserFriendlyName(int number, string userFriendlyFormat, out string userFriendlyName)
		{
			userFriendlyName = null;
			if (string.IsNullOrWhiteSpace(userFriendlyFormat))
			{
				return false;
			}
			userFriendlyName = string.Format(userFriendlyFormat, number);
			return !string.IsNullOrWhiteSpace(userFriendlyName);
		}

		public static bool ToUserFriendlyName(string internalName, string internalPrefix, string userFriendlyFormat, out string userFriendlyName)
		{
			userFriendlyName = null;
			if (string.IsNullOrWhiteSpace(userFriendlyFormat))
			{
				return false;
			}
			int number = 0;
			if (!ExtractInternalNumber(internalName, internalPrefix, out number))
			{
				return false;
			}
			return ToUserFriendlyName(number, userFriendlyFormat, out userFriendlyName);
		}

		/// <summary>
		/// Both strings are split on single spaces and must have the same number of parts. With
		/// format "Field {0}", "Field 12" gives 12, while "Field 12 x" has three parts and fails.
		/// </summary>
		public static bool ExtractUserFriendyNumber(string userFriendlyName, string userFriendlyFormat, out int number)
		{
			number = 0;
			if (string.IsNullOrWhiteSpace(userFriendlyName) || string.IsNullOrWhiteSpace(userFriendlyFormat))
			{
				return false;
			}
			string[] nameParts = userFriendlyName.Split(' ');
			string[] formatParts = userFriendlyFormat.Split(' ');
			if (nameParts.Length != formatParts.Length)
			{
				return false;
			}
			// The last part is skipped here because it is the number's slot, so whatever the
			// format's last word says is never compared.
			for (int i = 0; i < nameParts.Length - 1; ++i)
			{
				if (nameParts[i] != formatParts[i])
				{
					return false;
				}
			}
			if (!int.TryParse(nameParts[nameParts.Length - 1], out number))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Simple concatenation: prefix "F" and 3 give "F3".
		/// </summary>
		public static bool ToInternalName(int number, string internalPrefix, out string internalName)
		{
			internalName = null;
			if (string.IsNullOrWhiteSpace(internalPrefix))
			{
				return false;
			}
			internalName = internalPrefix + number.ToString();
			return true;
		}

		/// <summary>
		/// Reverses a user-friendly name: "Field 9" gives 9, which gives prefix plus "9".
		/// </summary>
		public static bool ToInternalName(string userFriendlyName, string userFriendlyFormat, string internalPrefix, out string internalName)
		{
			internalName = null;
			if (string.IsNullOrWhiteSpace(internalPrefix))
			{
				return false;
			}
			int number = 0;
			if (!ExtractUserFriendyNumber(userFriendlyName, userFriendlyFormat, out number))
			{
				return false;
			}
			return ToInternalName(number, internalPrefix, out internalName);
		}

		public static bool ExtractInternalNumber(string internalName, string internalPrefix, out int number)
		{
			number = 0;
			if (string.IsNullOrWhiteSpace(internalName) || string.IsNullOrWhiteSpace(internalPrefix))
			{
				return false;
			}
			// The name must start with the prefix: with prefix "F", "X12" is rejected, and a name
			// shorter than the prefix never reaches Substring.
			if (!internalName.StartsWith(internalPrefix, System.StringComparison.Ordinal) || !int.TryParse(internalName.Substring(internalPrefix.Length), out number))
			{
				return false;
			}
			return true;
		}

		/// <summary>
		/// Assumes the name begins with the prefix, as IsInternalName checks before calling, and
		/// parses everything after it.
		/// </summary>
		private bool TestHasInternalNumber(string internalName)
		{
			if (string.IsNullOrWhiteSpace(InternalNamePrefix))
			{
				return false;
			}
			int number = 0;
			return int.TryParse(internalName.Substring(InternalNamePrefix.Length), out number);
		}
	}
}
