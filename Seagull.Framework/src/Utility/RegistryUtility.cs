namespace Seagull.Framework.Utility
{
    #region Usings

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Microsoft.Win32;

    #endregion

    /// <summary>
    /// Utility to deal with Windows® registry.
    /// </summary>
    public static class RegistryUtility
    {
        #region RegistryPathException

        /// <summary>
        /// Exception raised if an error occured when partsing a registry path.
        /// </summary>
        public class RegistryPathException : ApplicationException
        {
            /// <summary>
            /// Constructor.
            /// </summary>
            public RegistryPathException()
                : base("Registry path is malformed or unknown.")
            { }
        }

        #endregion

        #region Public methods and Properties

        /// <summary>
        /// Creates the Windows® registry key.
        /// </summary>
        /// <param name="rootPath">A string representing a relative registry path.</param>
        /// <param name="registryPath">
        /// A string representing a registry path either absolute or relative.
        /// Relative registry path is introduced by the string "Root:" or "UserRoot:"
        /// followed by a relative path from the respective root provided by the rootPath parameter.
        /// This parameter can be created from the RegistryUtility.VersionInfo.RootKey property value.
        /// </param>
        /// <returns>The Windows® registry key created.</returns>
        public static RegistryKey CreateKey(string rootPath, string registryPath)
        {
            // Opens the key if it already exists and needs write access to the chosen hive. The
            // caller disposes the returned key.
            RegistryKey rootKey;
            ParseRegistryPath(rootPath, ref registryPath, out rootKey);
            return rootKey.CreateSubKey(registryPath);
        }

        /// <summary>
        /// Gets the Windows® registry key.
        /// </summary>
        /// <param name="rootPath">A string representing a relative registry path.</param>
        /// <param name="registryPath">
        /// A string representing a registry path either absolute or relative.
        /// Relative registry path is introduced by the string "Root:" or "UserRoot:"
        /// followed by a relative path from the respective root provided by the rootPath parameter.
        /// This parameter can be created from the RegistryUtility.VersionInfo.RootKey property value.
        /// </param>
        /// <param name="writable">If true, open the Windows® registry key in write mode.</param>
        /// <returns>The Windows® registry key, or null if the key does not exist.</returns>
        /// <remarks>For more details about the registry path, see
        /// <see cref="P:Seagull.Framework.Global.VersionInfo.RootKey" />.
        /// </remarks>
        public static RegistryKey OpenKey(string rootPath, string registryPath, bool writable)
        {
            RegistryKey rootKey;
            ParseRegistryPath(rootPath, ref registryPath, out rootKey);
            // Returns null when the key does not exist; otherwise the caller owns and disposes the
            // returned key.
            return rootKey.OpenSubKey(registryPath, writable);
        }

        /// <summary>
        /// Gets a Windows® registry key in read only mode.
        /// </summary>
        /// <param name="rootPath">A string representing a relative registry path.</param>
        /// <param name="registryPath">
        /// A string representing a registry path either absolute or relative.
        /// Relative registry path is introduced by the string "Root:" or "UserRoot:"
        /// followed by a relative path from the respective root provided by the rootPath parameter.
        /// This parameter can be created from the RegistryUtility.VersionInfo.RootKey property value.
        /// </param>
        /// <returns>The Windows® registry key, or null if the key does not exist.</returns>
        /// <remarks>For more details about the registry path, see
        /// <see cref="P:Seagull.Framework.Global.VersionInfo.RootKey" />.
        /// </remarks>
        public static RegistryKey OpenKeyReadOnly(string rootPath, string registryPath)
        {
            return OpenKey(rootPath, registryPath, false);
        }

        /// <summary>
        /// Gets a non null unsigned integer from a Windows® registry key.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">The value returned if the value does not exist or null is passed for key.</param>
        /// <returns>A non null value stored in a Windows® registry key, or defaultValue.</returns>
        public static UInt32 GetUInt(RegistryKey key, string name, UInt32 defaultValue)
        {
            if (key != null)
            {
                // Because defaultValue is passed to GetValue, a missing value comes back as that
                // boxed UInt32 and is returned. DWORD values arrive as Int32 and are reinterpreted
                // bit for bit, so -1 gives 4294967295. Other kinds, such as strings or QWORDs,
                // give defaultValue.
                object readValue = key.GetValue(name, defaultValue);
                if (readValue is UInt32 || readValue is Int32)
                {
                    return readValue is UInt32 ? (UInt32)readValue : unchecked((UInt32)(Int32)readValue);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Loads an unsigned integer from a Windows® registry key.
        /// If the value does not exist or if key is null, then nothing is done.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">To be loaded with the value stored in the Windows® key if successfull (unchanged otherwise).</param>
        /// <returns>True if successfull (otherwise, false).</returns>
        public static bool LoadUInt(RegistryKey key, string name, ref UInt32 defaultValue)
        {
            if (key != null)
            {
                // A missing value comes back as the boxed current value, so this returns true and
                // leaves the ref unchanged. It returns false only for a null key or a value of
                // another kind.
                object readValue = key.GetValue(name, defaultValue);
                if (readValue is UInt32 || readValue is Int32)
                {
                    defaultValue = readValue is UInt32 ? (UInt32)readValue : unchecked((UInt32)(Int32)readValue);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Gets a non null integer from a Windows® registry key.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">The value returned if the value does not exist or null is passed for key.</param>
        /// <returns>A non null value stored in a Windows® registry key, or defaultValue.</returns>
        public static int GetInt(RegistryKey key, string name, int defaultValue)
        {
            if (key != null)
            {
                // A missing value returns the boxed default int. Strings and other kinds fall back
                // to defaultValue.
                object readValue = key.GetValue(name, defaultValue);
                if (readValue is UInt32 || readValue is Int32)
                {
                    return (Int32)readValue;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Loads an integer from a Windows® registry key.
        /// If the value does not exist or if key is null, then nothing is done.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">To be loaded with the value stored in the Windows® key if successfull (unchanged otherwise).</param>
        /// <returns>True if successfull (otherwise, false).</returns>
        public static bool LoadInt(RegistryKey key, string name, ref int defaultValue)
        {
            if (key != null)
            {
                // As in LoadUInt, a missing value returns true and leaves the ref unchanged.
                object readValue = key.GetValue(name, defaultValue);
                if (readValue is UInt32 || readValue is Int32)
                {
                    defaultValue = (Int32)readValue;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Save an integer from a Windows® registry key.
        /// If key is null, then nothing happens.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="valueToSave">the value.</param>
        public static void SaveInt(RegistryKey key, string name, int valueToSave)
        {
            if (key != null)
            {
                // Stored as REG_DWORD. GetUInt reads a negative int back as its unsigned bit
                // pattern.
                key.SetValue(name, valueToSave, RegistryValueKind.DWord);
            }
        }
        /// <summary>
        /// Gets a non null Boolean value from a Windows® registry key.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">The value returned if the value does not exist or null is passed for key.</param>
        /// <returns>A non null value stored in a Windows® registry key, or defaultValue.</returns>
        public static bool GetBool(RegistryKey key, string name, bool defaultValue)
        {
            if (key != null)
            {
                // The default here is a boxed bool, which fails the integer check, so a missing
                // value returns defaultValue. Any non-zero DWORD reads as true.
                object readValue = key.GetValue(name, defaultValue);
                if (readValue is UInt32 || readValue is Int32)
                {
                    return (0 != (Int32)readValue);
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Loads an Boolean value from a Windows® registry key.
        /// If the value does not exist or if key is null, then nothing is done.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">To be loaded with the value stored in the Windows® key if successfull (unchanged otherwise).</param>
        /// <returns>True if successfull (otherwise, false).</returns>
        public static bool LoadBool(RegistryKey key, string name, ref bool defaultValue)
        {
            if (key != null)
            {
                // Unlike LoadInt, a missing value returns false here, because the boxed bool
                // default is not an integer.
                object readValue = key.GetValue(name, defaultValue);
                if (readValue is UInt32 || readValue is Int32)
                {
                    defaultValue = (0 != (Int32)readValue);
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Save an Boolean value from a Windows® registry key.
        /// If key is null, then nothing happens.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="valueToSave">the value.</param>
        public static void SaveBool(RegistryKey key, string name, bool valueToSave)
        {
            if (key != null)
            {
                // Written as 1 or 0 so that GetBool and LoadBool read it back.
                key.SetValue(name, valueToSave ? 1 : 0, RegistryValueKind.DWord);
            }
        }

        /// <summary>
        /// Gets a non null string from a Windows® registry key.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">The value returned if the value does not exist or null is passed for key.</param>
        /// <returns>A non null value stored in a Windows® registry key, or defaultValue.</returns>
        public static string GetString(RegistryKey key, string name, string defaultValue)
        {
            if (key != null)
            {
                // GetValue expands environment variables in REG_EXPAND_SZ values by default.
                // Values of any non-string kind give defaultValue.
                object readValue = key.GetValue(name, defaultValue);
                if (readValue is string)
                {
                    return readValue as string;
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Loads a string from a Windows® registry key.
        /// If the value does not exist or if key is null, then nothing is done.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">To be loaded with the value stored in the Windows® key if successfull (unchanged otherwise).</param>
        /// <returns>True if successfull (otherwise, false).</returns>
        public static bool LoadString(RegistryKey key, string name, ref string defaultValue)
        {
            if (key != null)
            {
                // A missing value comes back as the current ref value. This returns true if that
                // value is a non-null string and false if it is null.
                object readValue = key.GetValue(name, defaultValue);
                if (readValue is string)
                {
                    defaultValue = readValue as string;
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Save an string from a Windows® registry key.
        /// If key is null, then nothing happens.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="valueToSave">the value.</param>
        public static void SaveString(RegistryKey key, string name, string valueToSave)
        {
            if (key != null)
            {
                // Stored as REG_SZ, replacing any value of another kind under the same name.
                key.SetValue(name, valueToSave, RegistryValueKind.String);
            }
        }

        /// <summary>
        /// Gets a non null string array from a Windows® registry key.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">The value returned if the value does not exist or null is passed for key.</param>
        /// <returns>A non null value stored in a Windows® registry key, or defaultValue.</returns>
        public static string[] GetStringArray(RegistryKey key, string name, string[] defaultValue)
        {
            if (key != null)
            {
                object readValue = key.GetValue(name, defaultValue);
                if (readValue is string[])
                {
                    return readValue as string[];
                }
            }
            return defaultValue;
        }

        /// <summary>
        /// Loads a string array from a Windows® registry key.
        /// If the value does not exist or if key is null, then nothing is done.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">To be loaded with the value stored in the Windows® key if successfull (unchanged otherwise).</param>
        /// <returns>True if successfull (otherwise, false).</returns>
        public static bool LoadStringArray(RegistryKey key, string name, ref string[] defaultValue)
        {
            if (key != null)
            {
                // Same rule as LoadString: a missing value gives true only when the current array
                // is not null.
                object readValue = key.GetValue(name, defaultValue);
                if (readValue is string[])
                {
                    defaultValue = readValue as string[];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Save an string array from a Windows® registry key.
        /// If key is null, then nothing happens.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="valueToSave">the value.</param>
        public static void SaveStringArray(RegistryKey key, string name, string[] valueToSave)
        {
            if (key != null)
            {
                // Stored as REG_MULTI_SZ, which GetStringArray returns as string[].
                key.SetValue(name, valueToSave, RegistryValueKind.MultiString);
            }
        }

        /// <summary>
        /// Gets a non null dictionary from a Windows® registry key.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="defaultValue">To be loaded with the value stored in the Windows® key if successfull (unchanged otherwise).</param>
        /// <returns>A non null value stored in a Windows® registry key, or defaultValue.</returns>
        public static IDictionary<string, int> GetDictionary(RegistryKey key, string name, IDictionary<string, int> defaultValue)
        {
            if (key != null)
            {
                // With a non-null key the result is never defaultValue. A missing or non-array
                // value gives an empty dictionary.
                IDictionary<string, int> readDictionary = new Dictionary<string, int>();
                string[] readStringArray = GetStringArray(key, name, new string[0]);
                if (null != readStringArray)
                {
                    foreach (string iter in readStringArray)
                    {
                        // Each entry has the form name|number, so "Width|120" gives Width = 120.
                        // Entries with no bar, more than one bar, or a number that is not an int
                        // are skipped.
                        string[] splitPairString = iter.Split('|');
                        if (null != splitPairString && 2 == splitPairString.Length)
                        {
                            int readIntValue = 0;
                            bool bOk = int.TryParse(splitPairString[1], out readIntValue);
                            if (bOk)
                            {
                                // Add throws ArgumentException when a name appears twice.
                                readDictionary.Add(splitPairString[0], readIntValue);
                            }
                        }
                    }
                }
                return readDictionary;
            }
            return defaultValue;
        }

        /// <summary>
        /// Save a dictionary from a Windows® registry key.
        /// If key is null, then nothing happens.
        /// </summary>
        /// <param name="key">The Windows® registry key.</param>
        /// <param name="name">The name of the value to retrieve.</param>
        /// <param name="valueToSave">the value.</param>
        public static void SaveDictionary(RegistryKey key, string name, IDictionary<string, int> valueToSave)
        {
            if (null != key && null != valueToSave)
            {
                List<string> writeStringList = new List<string>();
                int iValue;
                foreach (string sKey in valueToSave.Keys)
                {
                    iValue = 0;
                    if (valueToSave.TryGetValue(sKey, out iValue))
                    {
                        // A key that contains '|' is written here but is skipped by GetDictionary
                        // when read back.
                        writeStringList.Add(sKey + "|" + iValue.ToString());
                    }
                }
                // An empty dictionary writes an empty list, replacing any earlier stored list.
                SaveStringArray(key, name, writeStringList.ToArray());
            }
        }


        #endregion

        #region Non Public
        /// <summary>
        /// Parse registry path.
        /// </summary>
        private static void ParseRegistryPath(string rootPath, ref string registryPath, out RegistryKey rootKey)
        {
            // The path must contain a colon. The text up to and including the first colon is the
            // tag.
            int iPos = registryPath.IndexOf(':');
            if (iPos < 0)
            {
                throw new RegistryPathException();
            }
            string sTag = registryPath.Substring(0, iPos + 1);
            string sPath = registryPath.Substring(iPos + 1);

            // Only the tag picks the hive, case-insensitively: Root: means HKEY_LOCAL_MACHINE and
            // UserRoot: means HKEY_CURRENT_USER. Any other tag throws RegistryPathException.
            if ("Root:".Equals(sTag, StringComparison.InvariantCultureIgnoreCase))
            {
                rootKey = Registry.LocalMachine;
                sTag = rootPath;
            }
            else if ("UserRoot:".Equals(sTag, StringComparison.InvariantCultureIgnoreCase))
            {
                rootKey = Registry.CurrentUser;
                sTag = rootPath;
            }
            else
            {
                throw new RegistryPathException();
            }

            // The result is rootPath, followed by a backslash and the rest when the rest is not
            // empty. Example: rootPath Software\App with UserRoot:Print gives
            // HKEY_CURRENT_USER\Software\App\Print, and Root: alone gives
            // HKEY_LOCAL_MACHINE\Software\App.
            registryPath = sTag;
            if (0 < sPath.Length)
            {
                registryPath = registryPath + @"\" + sPath;
            }
        }

        #endregion
    }
}
