/*
 * Describes a two-colour linear gradient background: a direction plus a start colour and an end
 * colour, fixed at construction. It round-trips through ISerializable under the keys Direction,
 * FromColor and ToColor. It renders itself as a CSS linear-gradient value.
 */
using System;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Framework.Styles
{
    [Immutable]
    [Serializable]
    [PersistenceVersion(15, 0)]
    internal sealed class LinearGradient : BackgroundImage, ISerializable
    {
        readonly GradientDirection direction;
        readonly ColorInfo fromColor;
        readonly ColorInfo toColor;

        /// <summary>
        /// Initializes a new instance of the LinearGradient class.
        /// </summary>
        public LinearGradient(GradientDirection direction, ColorInfo fromColor, ColorInfo toColor)
        {
            this.direction = direction;
            this.fromColor = fromColor;
            this.toColor = toColor;
        }

        /// <summary>
        /// Deserialization constructor. The key names must stay identical to those written in
        /// GetObjectData, or stored values will no longer read back.
        /// </summary>
        LinearGradient(SerializationInfo info, StreamingContext context)
        {
            this.direction = info.GetValue<GradientDirection>("Direction");
            this.fromColor = info.GetValue<ColorInfo>("FromColor");
            this.toColor = info.GetValue<ColorInfo>("ToColor");
        }

        public GradientDirection Direction
        {
            get { return direction; }
        }

        public ColorInfo FromColor
        {
            get { return fromColor; }
        }

        public ColorInfo ToColor
        {
            get { return toColor; }
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Direction", this.Direction);
            info.AddValue("FromColor", this.FromColor);
            info.AddValue("ToColor", this.ToColor);
        }

        internal override string ToHtmlCss()
        {
            var sb = new StringBuilder();
            var direction = string.Empty;

            // Only four directions have a CSS form: ToRightBottom maps to bottom right, and any
            // other enum value throws NotImplementedException.
            switch (this.direction)
            {
                case GradientDirection.ToBottom:
                    direction = "bottom";
                    break;
                case GradientDirection.ToRight:
                    direction = "right";
                    break;
                case GradientDirection.ToRightBottom:
                    direction = "bottom right";
                    break;
                case GradientDirection.ToLeft:
                    direction = "left";
                    break;
                default:
                    throw new NotImplementedException("Unsupported gradient direction.");
            }

            var fromColorString = FromColor.ToCssColor();
            var toColorString = ToColor.ToCssColor();

            // Example: ToRight with start colour a and end colour b gives linear-gradient(to
            // right, a, b), with each colour in the text that ToCssColor produces.
            sb.AppendFormat("linear-gradient(to {0}, {1}, {2})", direction, fromColorString, toColorString);
            return sb.ToString();
        }
    }
}
