using System;

namespace LitJson
{
    public class JString : JValue
    {
        internal readonly string value;

        JString(string value)
        {
            this.value = value;
        }

        public override JValueType ValueType
        {
            get { return JValueType.String; }
        }

        /// <summary>
        /// A null string gives null, which is written as JSON null.
        /// </summary>
        public static JString String(string value)
        {
            if (value == null)
                return null;

            return new JString (value);
        }
    }
}
