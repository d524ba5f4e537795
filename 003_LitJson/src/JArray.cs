/*
 * Elements are kept in a list in the order they were added. The indexer and the enumerator read
 * that list directly, so an index outside 0 to Count - 1 throws.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace LitJson
{
    /// <summary>
    /// A list of values. A JSON null element is kept as a null item.
    /// </summary>
    public class JArray : JValue, IEnumerable<JValue>
    {
        readonly List<JValue> items;

        public JArray()
        {
            items = new List<JValue> ();
        }

        public JArray(int capacity)
        {
            items = new List<JValue> (capacity);
        }

        public override JValueType ValueType
        {
            get { return JValueType.Array; }
        }

        public int Count
        {
            get { return items.Count; }
        }

        public JValue this[int index]
        {
            get { return items[index]; }
        }

        public void Add(JValue item)
        {
            items.Add (item);
        }

        /// <summary>
        /// This is the list's own enumerator, so calling Add during a foreach makes the next step
        /// throw InvalidOperationException.
        /// </summary>
        public IEnumerator<JValue> GetEnumerator()
        {
            return items.GetEnumerator ();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator ();
        }
    }
}
