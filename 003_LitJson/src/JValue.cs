/*
 * JValue is the abstract root of a JSON value tree. Implicit conversions wrap CLR values into
 * JNumber and JString nodes. ReadJson and ReadJsonValue build a tree recursively from a
 * JsonReader's token stream, and WriteJson walks a tree back out through a JsonWriter. FromJson
 * and ToJson wrap these for whole strings. A JSON null, and a DateTime.MinValue conversion, are
 * represented by a C# null reference rather than by a node.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace LitJson
{
    public abstract class JValue
    {
        public abstract JValueType ValueType { get; }
        /// <summary>
        /// The internal constructor means only types in this assembly can derive from JValue.
        /// </summary>
        internal JValue() { }

        public static implicit operator JValue(float value)
        {
            return JNumber.Float(value);
        }

        public static implicit operator JValue(int value)
        {
            return JNumber.Int(value);
        }

        public static implicit operator JValue(bool value)
        {
            return JNumber.Bool(value);
        }

        public static implicit operator JValue(string value)
        {
            return JString.String(value);
        }

        public static implicit operator JValue(DateTime value)
        {
            // MinValue becomes a null reference, which WriteJson then emits through its null
            // branch.
            if (value == DateTime.MinValue)
            {
                return null;
            }
            // The value is shifted to UTC and formatted with the round-trip "O" pattern under the
            // invariant culture, so the text does not depend on the thread's culture.
            return JString.String(value.ToUniversalTime().ToString("O", CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Reads the next token itself before dispatching, so the reader must sit just before the
        /// value, not on it. Both JSON null and an array end return null, so callers tell them
        /// apart through reader.Token.
        /// </summary>
        public static JValue ReadJson(JsonReader reader)
        {
            reader.Read();

            if (reader.Token == JsonToken.ArrayEnd ||
                reader.Token == JsonToken.Null)
                return null;

            if (reader.Token == JsonToken.String)
                return JString.String ((string) reader.Value);

            if (reader.Token == JsonToken.Double)
                return JNumber.Float((float)(double) reader.Value);

            if (reader.Token == JsonToken.Int)
                return JNumber.Int((int) reader.Value);

            if (reader.Token == JsonToken.Long)
                return JNumber.Int((int)(long) reader.Value);

            if (reader.Token == JsonToken.Boolean)
                return JNumber.Bool((bool) reader.Value);

            if (reader.Token == JsonToken.ArrayStart) {

                JArray array = new JArray ();

                while (true) {
                    // The recursive call consumes the next token. A null result with an ArrayEnd
                    // token closes the array. A JSON null element (token Null) falls through and
                    // is added as a null entry, so [1,null] yields two items.
                    JValue item = ReadJson (reader);
                    if (item == null && reader.Token == JsonToken.ArrayEnd)
                        break;

                    array.Add (item);
                }

                return array;
            }

            if (reader.Token == JsonToken.ObjectStart) {

                JObject obj = new JObject ();

                while (true) {
                    // This read lands on either the property name or the closing brace. ReadJson
                    // below then reads the property's value token itself.
                    reader.Read ();
                    if (reader.Token == JsonToken.ObjectEnd)
                        break;

                    string property = (string) reader.Value;

                    obj [property] = ReadJson (reader);
                }

                return obj;
            }

            throw new InvalidOperationException ("Unknown JSON token " +
                                                 reader.Token);
        }

        /// <summary>
        /// Unlike ReadJson, this expects the reader to already be positioned on the value's token.
        /// For that reason its loops call Read before each recursive call.
        /// </summary>
        public static JValue ReadJsonValue(JsonReader reader)
        {
            if (reader.Token == JsonToken.ArrayEnd ||
                reader.Token == JsonToken.Null)
                return null;

            if (reader.Token == JsonToken.String)
                return JString.String ((string) reader.Value);

            if (reader.Token == JsonToken.Double)
                return JNumber.Float((float)(double) reader.Value);

            if (reader.Token == JsonToken.Int)
                return JNumber.Int((int) reader.Value);

            if (reader.Token == JsonToken.Long)
                return JNumber.Int((int)(long) reader.Value);

            if (reader.Token == JsonToken.Boolean)
                return JNumber.Bool((bool) reader.Value);

            if (reader.Token == JsonToken.ArrayStart) {

                JArray array = new JArray ();

                while (true) {
                    reader.Read ();
                    JValue item = ReadJsonValue (reader);
                    if (item == null && reader.Token == JsonToken.ArrayEnd)
                        break;

                    array.Add (item);
                }

                return array;
            }

            if (reader.Token == JsonToken.ObjectStart) {

                JObject obj = new JObject ();

                while (true) {
                    reader.Read ();
                    if (reader.Token == JsonToken.ObjectEnd)
                        break;

                    string property = (string) reader.Value;

                    // Advances from the property name to the value token, because ReadJsonValue
                    // does not read on its own.
                    reader.Read ();
                    obj[property] = ReadJsonValue(reader);
                }

                return obj;
            }

            throw new InvalidOperationException ("Unknown JSON token " +
                                                 reader.Token);
        }

        public static void WriteJson(JValue value, JsonWriter writer)
        {
            // A null reference is written by passing a null string to the writer.
            if (value == null) {
                writer.Write ((string) null);
                return;
            }

            // Any ValueType not listed below writes nothing.
            switch (value.ValueType) {
            case JValueType.Object:
                writer.WriteObjectStart ();
                // Each property writes its name first, then its value recursively, so nested
                // objects and arrays come out depth-first.
                foreach (KeyValuePair<string, JValue> val in
                         (JObject) value)
                {
                    writer.WritePropertyName(val.Key);
                    WriteJson(val.Value, writer);
                }
                writer.WriteObjectEnd ();
                break;

            case JValueType.Array:
                writer.WriteArrayStart ();
                foreach (JValue val in (JArray) value)
                    WriteJson (val, writer);
                writer.WriteArrayEnd ();
                break;

            case JValueType.Bool:
                writer.Write (value.Bool ());
                break;

            case JValueType.Int:
                writer.Write (value.Int ());
                break;

            case JValueType.Float:
                writer.Write (value.Float ());
                break;

            case JValueType.String:
                writer.Write (value.String ());
                break;
            }
        }

        public static JValue FromJson(string s)
        {
            // Null or empty input returns null without creating a reader.
            if (string.IsNullOrEmpty (s))
                return null;

            return ReadJson (new JsonReader (s));
        }

        public string ToJson()
        {
            // Each call uses a fresh writer, so the returned text holds only this value's tree.
            JsonWriter writer = new JsonWriter ();
            WriteJson (this, writer);
            return writer.ToString ();
        }
    }
}
