/*
 * Holds one immutable shadow setting, made of offsets, blur, spread, color and a type word, that
 * serializes by field name, compares by value and renders as a CSS box-shadow string. The shared
 * None instance is built by the private constructor, so its numbers are zero, its color is the
 * default and its type is null. IsNone is a value comparison against that instance.
 */
using System;
using System.Globalization;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Framework.Styles
{
    [Serializable]
    [Immutable]
    [PersistenceVersion(15, 0)]
    internal sealed class BoxShadow : ISerializable
    {
        private static readonly BoxShadow none = new BoxShadow();

        private readonly int horizontalOffset;
        private readonly int verticalOffset;
        private readonly int blurRadius;
        private readonly int spreadDistance;
        private readonly ColorInfo color;
        private readonly string type;

        /// <summary>
        /// This constructor leaves type empty, so ToHtmlCss ends with a trailing space after the
        /// color.
        /// </summary>
        public BoxShadow(int horizontalOffset, int verticalOffset, int blurRadius, int spreadDistance, ColorInfo color) : this(horizontalOffset, verticalOffset, blurRadius, spreadDistance, color, string.Empty)
        {
        }

        public BoxShadow(int horizontalOffset, int verticalOffset, int blurRadius, int spreadDistance, ColorInfo color, string type)
        {
            this.horizontalOffset = horizontalOffset;
            this.verticalOffset = verticalOffset;
            this.blurRadius = blurRadius;
            this.spreadDistance = spreadDistance;
            this.color = color;
            this.type = type;
        }

        private BoxShadow()
        {
        }

        /// <summary>
        /// A stream without a string "type" entry reads as an empty type rather than failing.
        /// </summary>
        private BoxShadow(SerializationInfo info, StreamingContext context)
        {
            horizontalOffset = info.GetValue<int>("horizontalOffset");
            verticalOffset = info.GetValue<int>("verticalOffset");
            blurRadius = info.GetValue<int>("blurRadius");
            spreadDistance = info.GetValue<int>("spreadDistance");
            color = info.GetValue<ColorInfo>("color");
            type = info.ContainsEntry("type", typeof(string)) ? info.GetValue<string>("type") : string.Empty;
        }

        public static BoxShadow None
        {
            get { return none; }
        }

        /// <summary>
        /// Because Equals compares type with ==, a shadow of zeros and default color built through
        /// the five-argument constructor has an empty type, not null, and so isn't None.
        /// </summary>
        public bool IsNone
        {
            get { return Equals(None); }
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("horizontalOffset", horizontalOffset);
            info.AddValue("verticalOffset", verticalOffset);
            info.AddValue("blurRadius", blurRadius);
            info.AddValue("spreadDistance", spreadDistance);
            info.AddValue("color", color);
            info.AddValue("type", type);
        }

        /// <summary>
        /// The hash starts at 23 and folds in each field with a factor of 37. It covers the same
        /// fields that Equals compares, so equal shadows hash alike.
        /// </summary>
        public override int GetHashCode()
        {
            // The type field is null for the None instance, so a null type hashes as zero.
            return ((((((23 * 37 + horizontalOffset) * 37 + verticalOffset) * 37 + blurRadius) * 37 + spreadDistance) * 37 + color.GetHashCode()) * 37) + (type != null ? type.GetHashCodeOrdinal() : 0);
        }

        public override bool Equals(object obj)
        {
            var valueImpl = obj as BoxShadow;
            return valueImpl != null
                   && valueImpl.horizontalOffset == horizontalOffset
                   && valueImpl.verticalOffset == verticalOffset
                   && valueImpl.blurRadius == blurRadius
                   && valueImpl.spreadDistance == spreadDistance
                   && valueImpl.color.Equals(color)
                   && valueImpl.type == type;
        }

        /// <summary>
        /// For example, (2, 3, 4, 0, color, "inset") gives "2px 3px 4px 0px ", then the CSS color,
        /// then " inset". Invariant culture keeps the number formatting independent of the current
        /// locale.
        /// </summary>
        internal string ToHtmlCss()
        {
            return IsNone ? "none" : string.Format(CultureInfo.InvariantCulture,"{0}px {1}px {2}px {3}px {4} {5}", horizontalOffset, verticalOffset, blurRadius, spreadDistance, color.ToCssColor(), type);
        }
    }
}
