// Stand-in for UBlockly (the Unity block-coding library): the values the interpreter passes between
// blocks (DataStruct, Number, Define.EDataType).
using System.Collections;
using System.Globalization;

namespace UBlockly
{
    public static class Define
    {
        public enum EDataType
        {
            Undefined,
            Number,
            String,
            Boolean,
            List
        }
    }

    /// <summary>
    /// A block's number: whole numbers stay whole until a float joins them (the default is whole 0).
    /// </summary>
    public struct Number
    {
        public readonly bool IsFloat;
        public readonly float Value;

        public Number(int value)
        {
            IsFloat = false;
            Value = value;
        }

        public Number(float value)
        {
            IsFloat = true;
            Value = value;
        }

        private bool IsWhole
        {
            get { return !IsFloat; }
        }

        public static Number operator +(Number a, Number b)
        {
            if (a.IsWhole && b.IsWhole)
            {
                return new Number((int)a.Value + (int)b.Value);
            }
            return new Number(a.Value + b.Value);
        }

        /// <summary>
        /// Reads the text of a number field ("30", "1.5"), written in the invariant culture.
        /// </summary>
        public static Number Parse(string text)
        {
            if (int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out int i))
            {
                return new Number(i);
            }
            float.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out float f);
            return new Number(f);
        }

        public override string ToString()
        {
            return IsWhole ? ((int)Value).ToString() : Value.ToString();
        }
    }

    /// <summary>
    /// One value of a block: a number, a text, a boolean or a list of plain values. The default is
    /// Undefined.
    /// </summary>
    public struct DataStruct
    {
        public Define.EDataType Type { get; private set; }
        public Number NumberValue { get; private set; }
        public string StringValue { get; private set; }
        public bool BooleanValue { get; private set; }
        public ArrayList ListValue { get; private set; }

        public DataStruct(int value) : this(new Number(value))
        {
        }

        public DataStruct(float value) : this(new Number(value))
        {
        }

        public DataStruct(Number value) : this()
        {
            Type = Define.EDataType.Number;
            NumberValue = value;
        }

        public DataStruct(string value) : this()
        {
            Type = Define.EDataType.String;
            StringValue = value;
        }

        public DataStruct(bool value) : this()
        {
            Type = Define.EDataType.Boolean;
            BooleanValue = value;
        }

        public DataStruct(ArrayList value) : this()
        {
            Type = Define.EDataType.List;
            ListValue = value;
        }

        /// <summary>
        /// The plain value held (float, string, bool, ArrayList, or null when undefined), as a
        /// list keeps its items.
        /// </summary>
        public object Value
        {
            get
            {
                switch (Type)
                {
                    case Define.EDataType.Number:
                        return NumberValue.Value;
                    case Define.EDataType.String:
                        return StringValue;
                    case Define.EDataType.Boolean:
                        return BooleanValue;
                    case Define.EDataType.List:
                        return ListValue;
                    default:
                        return null;
                }
            }
        }

        public override string ToString()
        {
            switch (Type)
            {
                case Define.EDataType.Number:
                    return NumberValue.ToString();
                case Define.EDataType.String:
                    return StringValue;
                case Define.EDataType.Boolean:
                    return BooleanValue ? "true" : "false";
                case Define.EDataType.List:
                    return "[" + string.Join(", ", ListValue.ToArray()) + "]";
                default:
                    return "undefined";
            }
        }
    }
}
