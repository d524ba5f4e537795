using System;

namespace LitJson
{
    /// <summary>
    /// An int, float or bool value. The number is kept as a double, which holds every int and
    /// every float exactly, and ValueType says which of the three it was made from.
    /// </summary>
    public class JNumber : JValue
    {
        internal readonly double value;
        readonly JValueType type;

        JNumber(double value, JValueType type)
        {
            this.value = value;
            this.type = type;
        }

        public override JValueType ValueType
        {
            get { return type; }
        }

        public static JNumber Int(int value)
        {
            return new JNumber (value, JValueType.Int);
        }

        public static JNumber Float(float value)
        {
            return new JNumber (value, JValueType.Float);
        }

        public static JNumber Bool(bool value)
        {
            return new JNumber (value ? 1 : 0, JValueType.Bool);
        }
    }
}
