using System;
using System.Globalization;

namespace LitJson
{
    /// <summary>
    /// Readers for JSON values. They are extension methods so that a null value (missing, or JSON
    /// null) can be read too: it gives 0, false or null instead of throwing. A value of another
    /// kind gives the same, except that a number reads as text and a number of one kind reads as
    /// another.
    /// </summary>
    public static class JValueExtensions
    {
        public static int Int(this JValue value)
        {
            JNumber number = value as JNumber;
            return number != null ? (int) number.value : 0;
        }

        public static float Float(this JValue value)
        {
            JNumber number = value as JNumber;
            return number != null ? (float) number.value : 0f;
        }

        public static bool Bool(this JValue value)
        {
            JNumber number = value as JNumber;
            return number != null && number.value != 0;
        }

        /// <summary>
        /// Numbers come back as their JSON text, so an id sent as a number reads as a string.
        /// </summary>
        public static string String(this JValue value)
        {
            if (value == null)
                return null;

            switch (value.ValueType) {
            case JValueType.String:
                return ((JString) value).value;
            case JValueType.Int:
                return value.Int ().ToString (CultureInfo.InvariantCulture);
            case JValueType.Float:
                return value.Float ().ToString ("R", CultureInfo.InvariantCulture);
            case JValueType.Bool:
                return value.Bool () ? "true" : "false";
            }
            return null;
        }

        public static JObject Object(this JValue value)
        {
            return value as JObject;
        }

        public static JArray Array(this JValue value)
        {
            return value as JArray;
        }

        /// <summary>
        /// The number of items of an array or properties of an object; 0 for anything else.
        /// </summary>
        public static int Count(this JValue value)
        {
            JArray array = value as JArray;
            if (array != null)
                return array.Count;

            JObject obj = value as JObject;
            return obj != null ? obj.Count : 0;
        }

        /// <summary>
        /// The property of an object; null when the value is not an object or lacks the name.
        /// </summary>
        public static JValue Value(this JValue value, string name)
        {
            JObject obj = value as JObject;
            return obj != null ? obj[name] : null;
        }

        public static int Int(this JValue value, string name)
        {
            return value.Value (name).Int ();
        }

        public static bool Bool(this JValue value, string name)
        {
            return value.Value (name).Bool ();
        }

        public static string String(this JValue value, string name)
        {
            return value.Value (name).String ();
        }

        public static JObject Object(this JValue value, string name)
        {
            return value.Value (name).Object ();
        }

        public static JArray Array(this JValue value, string name)
        {
            return value.Value (name).Array ();
        }

        /// <summary>
        /// The item of an array as an object; null when the value is not an array or the item is
        /// not an object.
        /// </summary>
        public static JObject Object(this JValue value, int index)
        {
            JArray array = value as JArray;
            return array != null ? array[index].Object () : null;
        }
    }
}
