/*
 * Wraps a System.Drawing Font behind the library's font interface. Each property and measurement
 * call goes to the wrapped Font, and GDI+ style and unit enums are converted to the library's Sf
 * enums. Instances come either from the constructor, around a Font that already exists, or from
 * Create, which builds the Font from a family, a size and an optional style and unit. Dispose
 * releases the wrapped Font.
 */
namespace Elteno.Dxp.Drawing.SystemDrawing
{
    using System;
    using System.Drawing;
    using Elteno.Dxp.Drawing.Enums;
    using Elteno.Dxp.Drawing.Interfaces;
    using Elteno.Dxp.Drawing.Internal;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal sealed class SystemDrawingFont : IFontImpl, IImplOwner<Font>
    {
        private readonly Font impl;

        public SystemDrawingFont(Font impl, SfFontFamily family = null)
        {
            this.impl = impl;

            // If no family is passed, a new SfFontFamily wrapper is built around the wrapped
            // Font's own family. Create always passes the family it was given, so that object is
            // kept rather than rewrapped.
            this.FontFamily = family ?? new SfFontFamily(new SystemDrawingFontFamily(impl.FontFamily));
        }

        public bool Bold => this.impl.Bold;

        public SfFontFamily FontFamily { get; }

        public int Height => this.impl.Height;

        public bool Italic => this.impl.Italic;

        public float Size => this.impl.Size;

        public float SizeInPoints => this.impl.SizeInPoints;

        public bool Strikeout => this.impl.Strikeout;

        public SfFontStyle Style => this.impl.Style.ToSfFontStyle();

        public bool Underline => this.impl.Underline;

        public SfGraphicsUnit Unit => this.impl.Unit.ToSfGraphicsUnit();

        Font IImplOwner<Font>.Impl => this.impl;

        /// <summary>
        /// Picks one of four Font constructors depending on which optional arguments have values,
        /// and lets GDI+ defaults cover the missing ones. For example, style null and unit Pixel
        /// gives new Font(family, emSize, Pixel).
        /// </summary>
        public static IFontImpl Create(SfFontFamily family, float emSize, SfFontStyle? style, SfGraphicsUnit? unit)
        {
            Font systemDrawingFont;

            if (style.HasValue && unit.HasValue)
            {
                systemDrawingFont = new Font(family.CastToSystemDrawing(), emSize, style.Value.ToFontStyle(), unit.Value.ToGraphicsUnit());
            }
            else if (unit.HasValue)
            {
                systemDrawingFont = new Font(family.CastToSystemDrawing(), emSize, unit.Value.ToGraphicsUnit());
            }
            else if (style.HasValue)
            {
                systemDrawingFont = new Font(family.CastToSystemDrawing(), emSize, style.Value.ToFontStyle());
            }
            else
            {
                systemDrawingFont = new Font(family.CastToSystemDrawing(), emSize);
            }

            return new SystemDrawingFont(systemDrawingFont, family);
        }

        public void Dispose()
        {
            this.impl.Dispose();
        }

        /// <summary>
        /// Equality and hashing both go through the wrapped Font, so two wrappers around equal Font
        /// values compare equal and hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            return obj is SystemDrawingFont other && this.impl.Equals(other.impl);
        }

        public override int GetHashCode()
        {
            return this.impl.GetHashCode();
        }

        public float GetHeight()
        {
            return this.impl.GetHeight();
        }

        /// <summary>
        /// Measures against the given graphics, whose resolution affects the result; the SfGraphics
        /// is unwrapped to its System.Drawing Graphics first.
        /// </summary>
        public float GetHeight(SfGraphics graphics)
        {
            return this.impl.GetHeight(graphics.CastToSystemDrawing());
        }

        public override string ToString()
        {
            return this.impl.ToString();
        }
    }
}
