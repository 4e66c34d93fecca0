// Stand-in for Yarn Spinner's core (Yarn, v1 model): Value, a number, string, bool or null held by a variable or passed to a function.
using System.Globalization;

namespace Yarn
{
    /// <summary>
    /// Holds one value tagged as null, number, string or bool, copying the tag and fields when
    /// built from another Value, and converts it on request: a string reads as a number through an
    /// invariant-culture parse (0 if unparsable), non-zero or non-empty reads as true, and null
    /// reads as "null", 0 and false.
    /// </summary>
    public class Value
    {
        private enum Type
        {
            Null,
            Number,
            String,
            Bool
        }

        private readonly Type type;
        private readonly float numberValue;
        private readonly string stringValue;
        private readonly bool boolValue;

        public Value(object value)
        {
            switch (value)
            {
                case null:
                    type = Type.Null;
                    break;
                case Value other:
                    type = other.type;
                    numberValue = other.numberValue;
                    stringValue = other.stringValue;
                    boolValue = other.boolValue;
                    break;
                case string s:
                    type = Type.String;
                    stringValue = s;
                    break;
                case bool b:
                    type = Type.Bool;
                    boolValue = b;
                    break;
                default:
                    type = Type.Number;
                    numberValue = System.Convert.ToSingle(value, CultureInfo.InvariantCulture);
                    break;
            }
        }

        public string AsString
        {
            get
            {
                switch (type)
                {
                    case Type.Number:
                        return numberValue.ToString(CultureInfo.InvariantCulture);
                    case Type.String:
                        return stringValue;
                    case Type.Bool:
                        return boolValue.ToString();
                    default:
                        return "null";
                }
            }
        }

        public float AsNumber
        {
            get
            {
                switch (type)
                {
                    case Type.Number:
                        return numberValue;
                    case Type.String:
                        float.TryParse(stringValue, NumberStyles.Float, CultureInfo.InvariantCulture, out float parsed);
                        return parsed;
                    case Type.Bool:
                        return boolValue ? 1 : 0;
                    default:
                        return 0;
                }
            }
        }

        public bool AsBool
        {
            get
            {
                switch (type)
                {
                    case Type.Number:
                        return numberValue != 0;
                    case Type.String:
                        return !string.IsNullOrEmpty(stringValue);
                    case Type.Bool:
                        return boolValue;
                    default:
                        return false;
                }
            }
        }

        // Numbers compare as numbers, bools as bools, the rest as text
        public bool EqualTo(Value other)
        {
            if (type == Type.Number && other.type == Type.Number)
            {
                return numberValue == other.numberValue;
            }
            if (type == Type.Bool || other.type == Type.Bool)
            {
                return AsBool == other.AsBool;
            }
            return AsString == other.AsString;
        }
    }
}
