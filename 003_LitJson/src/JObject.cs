/*
 * Properties are kept in a dictionary keyed by name, and enumeration yields name and value pairs
 * in the dictionary's order, not the JSON order. A null name throws from the dictionary.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LitJson
{
    /// <summary>
    /// Values by property name. Setting a name that is already there replaces its value.
    /// </summary>
    public class JObject : JValue, IEnumerable<KeyValuePair<string, JValue>>
    {
        readonly Dictionary<string, JValue> properties;

        public JObject()
        {
            properties = new Dictionary<string, JValue> ();
        }

        public JObject(int capacity)
        {
            properties = new Dictionary<string, JValue> (capacity);
        }

        public override JValueType ValueType
        {
            get { return JValueType.Object; }
        }

        public int Count
        {
            get { return properties.Count; }
        }

        /// <summary>
        /// A missing name reads as null, the same as a JSON null.
        /// </summary>
        public JValue this[string name]
        {
            get
            {
                JValue value;
                // On a miss, TryGetValue leaves value at its default, null.
                properties.TryGetValue (name, out value);
                return value;
            }
            set { properties[name] = value; }
        }

        public void Add(string name, JValue value)
        {
            // Unlike the indexer setter, this throws ArgumentException when the name is already
            // present.
            properties.Add (name, value);
        }

        public bool ContainsKey(string name)
        {
            // The indexer reads a missing name and a stored null alike as null, so this is the way
            // to tell them apart.
            return properties.ContainsKey (name);
        }

        public bool Remove(string name)
        {
            return properties.Remove (name);
        }

        public IEnumerator<KeyValuePair<string, JValue>> GetEnumerator()
        {
            return properties.GetEnumerator ();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator ();
        }
    }
}
