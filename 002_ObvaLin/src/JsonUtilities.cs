/*
 * Extension methods for LitJson readers and writers that walk JSON objects property by property
 * and send each value to a callback, or to a callback chosen by property name. Values that no
 * handler takes are skipped as whole subtrees, so the reader stays aligned with the object's
 * structure. Dates are written in the round-trip "O" format and read back in any of three
 * invariant formats. Numbers and booleans are read as floats.
 */
using LitJson;
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ObvaLin
{
    public static class JsonUtilities
    {
        private readonly static string[] _dateTimeFormats = { "O", "s", "u" };

        public static void ReadObject<T>(this JsonReader reader, T obj, Action<JsonReader, string, T> action)
        {
            // The reader must already be on the ObjectStart token; anywhere else, nothing is read.
            if (reader.Token != JsonToken.ObjectStart) return;

            // Each pass reads the property name and then moves onto its value token. The action
            // must leave the reader on the value's last token, which is the ObjectEnd or ArrayEnd
            // for a nested value, so that the next Read lands on a property name or on this
            // object's ObjectEnd.
            while (reader.Read() && reader.Token != JsonToken.ObjectEnd)
            {
                var name = (string)reader.Value;
                reader.Read();
                if (action != null)
                    action(reader, name, obj);
                else
                    SkipToEnd(reader);
            }
        }

        public static void ReadObject<T>(this JsonReader reader, Dictionary<string, Action<JsonReader, string, T>> map, T obj, Action<JsonReader, string, T> defaultAction)
        {
            // Without a map, every property goes to defaultAction, or is skipped when that is null
            // as well.
            if (map == null) { ReadObject(reader, obj, defaultAction); return; }
            if (reader.Token != JsonToken.ObjectStart) return;

            while (reader.Read() && reader.Token != JsonToken.ObjectEnd)
            {
                string name;
                if (!ReadProperty(reader, map, obj, out name))
                {
                    if (defaultAction != null)
                        defaultAction(reader, name, obj);
                    else
                        SkipToEnd(reader);
                }
            }
        }

        /// <summary>
        /// Expects the reader to be on a property name. It always advances onto the value, even
        /// when the name is not in the map, and hands the name back out so the caller can apply its
        /// fallback to that value.
        /// </summary>
        public static bool ReadProperty<T>(this JsonReader reader, Dictionary<string, Action<JsonReader, string, T>> map, T obj, out string name)
        {
            name = (string)reader.Value;
            reader.Read();
            Action<JsonReader, string, T> action;
            if (!map.TryGetValue(name, out action))
                return false;
            action(reader, name, obj);
            return true;
        }

        /// <summary>
        /// Scalar values are one token, so the method returns at once. For a start token it reads
        /// up to the matching end and recurses for nested containers. For example, on the
        /// ArrayStart of [1,{"b":2}] it passes 1, recurses through the inner object to its
        /// ObjectEnd, and stops on the ArrayEnd.
        /// </summary>
        public static void SkipToEnd(this JsonReader reader)
        {
            JsonToken end;

            switch (reader.Token)
            {
                case JsonToken.ObjectStart:
                    end = JsonToken.ObjectEnd;
                    break;
                case JsonToken.ArrayStart:
                    end = JsonToken.ArrayEnd;
                    break;
                default:
                    return;
            }

            while (reader.Read())
            {
                if (reader.Token == end) return;
                if (reader.Token == JsonToken.ObjectStart || reader.Token == JsonToken.ArrayStart)
                    SkipToEnd(reader);
            }
        }

        public static void WriteDateTime(this JsonWriter writer, DateTime value)
        {
            writer.Write(value.ToString(_dateTimeFormats[0], CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Non-string tokens return false with default(DateTime). Strings must match "O", "s" or
        /// "u" exactly under the invariant culture.
        /// </summary>
        public static bool ReadDateTime(this JsonReader reader, out DateTime value)
        {
            if (reader.Token != JsonToken.String)
            {
                value = new DateTime();
                return false;
            }

            return DateTime.TryParseExact((string)(reader.Value), _dateTimeFormats, CultureInfo.InvariantCulture, DateTimeStyles.None, out value);
        }

        /// <summary>
        /// Double values are narrowed to float, booleans become 1 or 0, and any other token, such
        /// as a string or null, gives 0.
        /// </summary>
        public static float ReadFloat(this JsonReader reader)
        {
            switch (reader.Token)
            {
                case JsonToken.Double:
                    return (float)(double)reader.Value;
                case JsonToken.Int:
                    return (int)reader.Value;
                case JsonToken.Long:
                    return (long)reader.Value;
                case JsonToken.Boolean:
                    return (bool) reader.Value ? 1f : 0f;

                default:
                    return 0;
            }
        }
    }
}
