/*
 * Holds a line-height setting, either the normal keyword or a plain number, with value equality,
 * custom serialization and CSS output.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Styles
{
    [Serializable]
    [PersistenceVersion(21, 0)]
    internal class LineHeight : ISerializable
    {
        public LineHeight(LineHeightType type, float? number = null)
        {
            // Normal must not carry a number; in that case ExceptionHelper.Argument is called with
            // the offending type.
            if (type == LineHeightType.Normal && number.HasValue)
            {
                ExceptionHelper.Argument("Cannot specify a number when type is {0}", type);
            }
            Type = type;
            Number = number;
        }

        LineHeight(SerializationInfo info, StreamingContext context)
        {
            Type = info.GetValue<LineHeightType>("type");
            // number is written only for the Number type, so it is read back only for that type
            // and stays null otherwise.
            if (Type == LineHeightType.Number)
            {
                Number = info.GetValue<float?>("number"); 
            }
        }

        public float? Number { get; private set; }

        public LineHeightType Type { get; private set; }

        public override bool Equals(object obj)
        {
            var other = obj as LineHeight;
            if (other == null)
            {
                return false;
            }

            // Two line heights are equal only when both the type and the optional number match; a
            // null number equals only another null.
            return Type == other.Type && Number == other.Number;
        }

        public override int GetHashCode()
        {
            return (Type.GetHashCode() * 37) + Number.GetHashCode();
        }

        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("type", Type);
            if (Type == LineHeightType.Number)
            {
                info.AddValue("number", Number);
            }
        }

        public string ToHtmlCss()
        {
            // Any value without a number, including Normal, renders as normal.
            if (Number == null)
            {
                return "normal";
            }

            // The invariant culture keeps a dot as the decimal separator, so 1.5 is written as 1.5
            // in every locale.
            return Number.Value.ToString(CultureInfo.InvariantCulture);
        }

        public override string ToString()
        {
            return "line-height: " + ToHtmlCss();
        }
    }
}
