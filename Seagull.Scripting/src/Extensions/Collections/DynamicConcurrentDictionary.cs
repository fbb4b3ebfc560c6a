using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Seagull.Scripting.Extensions.Collections
{
    /// <summary>
    /// DynamicConcurrentDictionary is a dynamic object backed by a concurrent dictionary.
    /// </summary>
    public class DynamicConcurrentDictionary : DynamicObject
    {   
        private ConcurrentDictionary<string, object> _dictionary = new ConcurrentDictionary<string, object>();

        public DynamicConcurrentDictionary(){}

        /// <summary>
        /// Gets the count of items in the dynamic dictionary.
        /// </summary>
        public int Count
        {
            get
            {
                return _dictionary.Count;
            }
        }

        /// <summary>
        /// Gets and sets items by indexing into the dictionary as follows:
        /// ex.
        /// dynamicDict["variable"] = value;
        /// or
        /// dynamicDict.variable = value;
        /// 
        /// or
        /// var value = dynamicdDict["variable"];
        /// or
        /// var value = dynamicDict.variable;
        /// </summary>
        public object this[string variable]
        {
            get
            {
                // Reading a missing key throws KeyNotFoundException, unlike member access, which
                // reports failure to the binder.
                return _dictionary[variable];
            }
            set
            {
                _dictionary[variable] = value;
            }
        }

        /// <summary>
        /// Used internally to get the underlying concurrent dictionary.
        /// </summary>
        internal ConcurrentDictionary<string, object> Dictionary
        {
            get
            {
                return _dictionary;
            }
        }

        public override IEnumerable<string> GetDynamicMemberNames()
        {
            return _dictionary.Keys;
        }

        /// <summary>
        /// Returns true if a variables is stored in the dictionary.
        /// </summary>
        public bool Contains(string variable)
        {
            return _dictionary.ContainsKey(variable);
        }

        /// <summary>
        /// Copys the value from the called dynamic dictionary into this dictionary.
        /// </summary>
        public void CopyFrom(DynamicConcurrentDictionary from)
        {
            // Works on a snapshot array so concurrent writers to the source cannot disturb the
            // loop; existing keys are overwritten.
            foreach (var item in from._dictionary.ToArray())
            {
                _dictionary[item.Key] = item.Value;
            }
        }

        /// <summary>
        /// Clears all the items in this dynamic dictionary.
        /// </summary>
        public void Clear()
        {
            _dictionary.Clear();
        }

        /// <summary>
        /// Add a key and value to the dynamic dictionary.
        /// </summary>
        public void Add(string key, object value)
        {
            // Overwrites an existing key instead of throwing on a duplicate.
            _dictionary[key] = value;
        }

        public override bool TryGetMember(GetMemberBinder binder, out object result)
        {
            object varType = GetDefault(binder.ReturnType);

            // TryGetValue always assigns its out value, so on a miss result is null and the binder
            // raises the usual missing-member error.
            var success = _dictionary.TryGetValue(binder.Name, out varType);

            result = varType;
            return success;
        }

        public override bool TrySetMember(SetMemberBinder binder, object value)
        {
            // Always succeeds; setting an existing member replaces its value.
            _dictionary[binder.Name] = value;
            return true;
        }

        /// <summary>
        /// Returns the default value of the type if the type is a value type otherwise null;
        /// </summary>
        private object GetDefault(Type type)
        {
            if (type.IsValueType)
            {
                return Activator.CreateInstance(type);
            }
            else
            {
                return null;
            }
        }
    }
}
