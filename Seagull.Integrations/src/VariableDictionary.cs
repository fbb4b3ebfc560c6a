/*
 * Variable store used for text substitution, with reads and writes routed by an optional name
 * prefix. SYSTEM reads environment variables and is read-only, GLOBAL goes to WcfDomainCache, and
 * LOCAL goes to this dictionary's own concurrent map. Names without a known prefix are looked up
 * in order: built-in runtime values, the local map, the global cache, then the environment.
 * Substitution temporarily adds legacy aliases of new-style names so that old placeholders
 * resolve, and removes them afterwards.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using Seagull.Framework.Collections;
using Seagull.Framework.Utils;
using Seagull.Integrations.Actions;
using Seagull.Integrations.Properties;
using Seagull.Framework.Services.Host;
using System.Collections.Concurrent;

namespace Seagull.Integrations
{
    public class VariableDictionary : DynamicConcurrentDictionary
    {
        const string _sSystem = "SYSTEM";
        const string _sGlobal = "GLOBAL";
        const string _sLocal = "LOCAL";
 
 
        public VariableDictionary(string itemXmlTagName)
            : base(itemXmlTagName)
        { }
        public VariableDictionary()
        { }

        /// <summary>
        /// Affects only dynamic member access through TryGetMember; the indexer getter returns null
        /// for a missing name either way.
        /// </summary>
        public bool ThrowExceptionIfNameNotFound { get; set; }

        [XmlIgnore]
        public override object this[string variableName]
        {
            get
            {
                // A null or empty name throws instead of returning null.
                if (string.IsNullOrEmpty(variableName))
                    throw new ArgumentOutOfRangeException();
                object value;
                if (!TryGetValue(variableName, out value))
                    return null;
                return value;
            }
            set
            {
                if (string.IsNullOrEmpty(variableName))
                    throw new ArgumentOutOfRangeException();
                // The prefix is removed from variableName, so each case below works on the bare
                // name. For example, "global:Count" is stored under "Count" in the global cache.
                string prefix = ExtractVariablePrefix(ref variableName);
                switch (prefix)
                {
                    case _sSystem:
                        throw new InvalidOperationException(string.Format(Resources.Msg_VariableDictionary_VariableIsReadOnly, string.Format("{0}:{1}", _sSystem, variableName)));
                    case _sGlobal:
                        { 
                            
                            WcfDomainCache.SetValue(variableName, value);
                            return;
                        }
                    case _sLocal:
                        ((ConcurrentDictionary<string, object>)Dictionary)[variableName] = value;
                        return;
                }

                string stringValue;
                // Built-in runtime names such as CurrentDate can't be overwritten without a
                // prefix; LOCAL or GLOBAL still bypass this check.
                if (GetRunTimeVariableValue(variableName, out stringValue))
                    throw new InvalidOperationException(string.Format(Resources.Msg_VariableDictionary_VariableIsReadOnly, variableName));
                else
                    ((ConcurrentDictionary<string, object>)Dictionary)[variableName] = value;
               
            }
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            if (!TryGetValue(binder.Name, out result))
            {
                if (ThrowExceptionIfNameNotFound)
                    throw new KeyNotFoundException(string.Format(Resources.Msg_VariableNotFound, binder.Name));
                // Missing members yield GetDefault(binder.ReturnType) unless throwing is enabled.
                result = GetDefault(binder.ReturnType);
            }
            // Always true, so the dynamic binder never reports a missing member on its own.
            return true;
        }

        public override bool TryGetValue(string variableName, out object value)
        {
            string prefix = ExtractVariablePrefix(ref variableName);
            switch (prefix)
            {
                case _sSystem:
                    value = Environment.GetEnvironmentVariable(variableName);
                    return value != null;
                case _sGlobal:
                        return WcfDomainCache.TryGetValue(variableName, out value);
                case _sLocal:
                    return ((ConcurrentDictionary<string, object>)Dictionary).TryGetValue(variableName, out value);
            }

            string stringValue;
            // Runtime values come first, so a local or global variable named "ComputerName" is
            // never returned without a prefix.
            if (GetRunTimeVariableValue(variableName, out stringValue))
            {
                value = stringValue;
                return true;
            }

            if (((ConcurrentDictionary<string, object>)Dictionary).TryGetValue(variableName, out value))
                return true;
            
            if (WcfDomainCache.TryGetValue(variableName, out value))
                return true;

            // Last fallback is an environment variable; false is returned only when that is absent
            // too.
            value = Environment.GetEnvironmentVariable(variableName);
            return value != null;
          
        }

        public override string Substitute(string text)
        {
            List<string> keysToRemove = new List<string>();
            // try to find the legacy name if the new name exists in the VariableDictionary
            foreach (string k in VariableNames._LegacyCompatibleToNewNamesTable.Keys)
            {
                // Legacy keys are used without spaces; an alias is added only when the new name
                // exists and no variable already holds the space-stripped legacy name.
                string strippedK = k.Replace(" ", "");
                string v = VariableNames._LegacyCompatibleToNewNamesTable[k];
                if (((ConcurrentDictionary<string, object>)Dictionary).ContainsKey(v) && !((ConcurrentDictionary<string, object>)Dictionary).ContainsKey(strippedK))
                {
                    ((ConcurrentDictionary<string, object>)Dictionary)[strippedK] = ((ConcurrentDictionary<string, object>)Dictionary)[v];
                    keysToRemove.Add(strippedK);
                }
            }
                
            // The text is passed through CorrectLegacyNames before the base substitution runs with
            // the aliases in place.
            string strRet = base.Substitute(VariableNames.CorrectLegacyNames(text), true);
            
            // remove legacy name because we just added them to the variable dictionary
            // We should not do this unconditionally because we may remove existing legacy named variables
            // and this will break actions like ExecuteSQLStatement (they depend on the new names not in the dictionary)

            object dummy2;
            foreach (string k in keysToRemove)
            {
                ((ConcurrentDictionary<string, object>)Dictionary).TryRemove(k, out dummy2);
            }
            
            return strRet;
        }

      

        /// <summary>
        /// Names are matched exactly and case-sensitively. Date and time values use the current
        /// local time and culture formatting; each value is read separately, so parts read across a
        /// boundary can disagree.
        /// </summary>
        public bool GetRunTimeVariableValue(string variableName, out string value)
        {
            switch (variableName)
            {
                case "CurrentDate":
                        value = DateTime.Now.ToShortDateString();
                        break;
                case "CurrentDateYear":
                        value = DateTime.Now.Year.ToString();
                        break;
                case "CurrentDateMonth":
                        value = DateTime.Now.Month.ToString();
                        break;
                case "CurrentDateDay":
                        value = DateTime.Now.Day.ToString();
                        break;
                case "CurrentTime":
                        value = DateTime.Now.ToLongTimeString();
                        break;
                case "CurrentTimeHour":
                        value = DateTime.Now.Hour.ToString();
                        break;
                case "CurrentTimeMinute":
                        value = DateTime.Now.Minute.ToString();
                        break;
                case "CurrentTimeSeconds":
                        value = DateTime.Now.Second.ToString();
                        break;
                case "DefaultPrinterName":
                    try
                    {
                        value = PrinterHelper.GetDefaultPrinterName();
                    }
                    catch (Exception ex)
                    {
                        // A printer lookup failure still returns true, with the exception message
                        // as the value.
                        value = ex.Message;
                    }
                    break;

                case "ComputerName":
                        value = Environment.MachineName;
                        break;
                case "UserName":
                        value = string.Format(@"{0}\{1}", Environment.UserDomainName, Environment.UserName);
                        break;
                case "ApplicationName":
                        value = AppDomain.CurrentDomain.FriendlyName;
                        break;
                default:
                    // Unknown names give an empty string and false, so callers fall through to the
                    // other sources.
                    value = string.Empty;
                    return false;
            }
            return true;
        }
     

        public string SubstituteTwice(string text)
        {
            // The second pass expands variable references that appear inside values substituted by
            // the first pass; references nested deeper stay as text.
            return Substitute(Substitute(text));
        }

        private string ExtractVariablePrefix(ref string variableName)
        {
            // Only the first colon counts, so "LOCAL:a:b" gives prefix LOCAL and name "a:b".
            int indexOfColon = variableName.IndexOf(':');
            if (indexOfColon < 0)
                return string.Empty;
            string prefix = variableName.Substring(0, indexOfColon).ToUpper();
            // Unknown prefixes leave the name whole, colon included. For example, "Printer:Name"
            // is looked up as written.
            if (prefix != _sSystem && prefix != _sGlobal && prefix != _sLocal)
                return string.Empty;
            variableName = variableName.Substring(indexOfColon + 1);
            return prefix;
        }
    }
}
