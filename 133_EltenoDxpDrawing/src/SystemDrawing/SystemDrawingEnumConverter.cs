/*
 * Converts between the library's Sf enums and System.Drawing enums in both directions, as
 * extension methods used by the System.Drawing backend; SfSystemFonts, for example, uses
 * ToSfFontStyle and ToSfGraphicsUnit when it reads the Windows default font. Two styles are used.
 * A plain numeric cast keeps the number and so depends on both enums sharing values. A switch maps
 * listed members by name and throws ArgumentOutOfRangeException for anything else, including
 * members one enum has that the other lacks. Switch pairs mirror each other, so adding a member
 * needs a case on both sides for round trips to hold.
 */
using System;
using Elteno.Dxp.Drawing.Enums;

namespace Elteno.Dxp.Drawing.SystemDrawing
{
    /// <summary>
    /// Stateless; every member is an extension method, so calls read as value.ToX().
    /// </summary>
    internal static class SystemDrawingEnumConverter
    {
        /// <summary>
        /// The cast copies the number unchanged and never throws; an Sf value with no
        /// System.Drawing counterpart passes through as an undefined enum value rather than failing
        /// here.
        /// </summary>
        public static System.Drawing.Drawing2D.CompositingMode ToCompositingMode(this SfCompositingMode mode)
        {
            return (System.Drawing.Drawing2D.CompositingMode)mode;
        }

        /// <summary>
        /// Same unchecked cast as ToCompositingMode; correctness rests on SfCompositingQuality
        /// numbering matching CompositingQuality member for member.
        /// </summary>
        public static System.Drawing.Drawing2D.CompositingQuality ToCompositingQuality(this SfCompositingQuality quality)
        {
            return (System.Drawing.Drawing2D.CompositingQuality)quality;
        }

        /// <summary>
        /// Only Solid, Dash and Dot are mapped; any other SfDashStyle number, such as one cast from
        /// an integer, throws with the offending value attached.
        /// </summary>
        public static System.Drawing.Drawing2D.DashStyle ToDashStyle(this SfDashStyle dashStyle)
        {
            switch (dashStyle)
            {
                case SfDashStyle.Solid:
                    return System.Drawing.Drawing2D.DashStyle.Solid;
                case SfDashStyle.Dash:
                    return System.Drawing.Drawing2D.DashStyle.Dash;
                case SfDashStyle.Dot:
                    return System.Drawing.Drawing2D.DashStyle.Dot;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dashStyle), dashStyle, null);
            }
        }

        /// <summary>
        /// All three listed EMF kinds map by name, so SfEmfType numbers need not match EmfType;
        /// unlisted values throw.
        /// </summary>
        public static System.Drawing.Imaging.EmfType ToEmfType(this SfEmfType emfType)
        {
            switch (emfType)
            {
                case SfEmfType.EmfPlusDual:
                    return System.Drawing.Imaging.EmfType.EmfPlusDual;
                case SfEmfType.EmfOnly:
                    return System.Drawing.Imaging.EmfType.EmfOnly;
                case SfEmfType.EmfPlusOnly:
                    return System.Drawing.Imaging.EmfType.EmfPlusOnly;
                default:
                    throw new ArgumentOutOfRangeException(nameof(emfType), emfType, null);
            }
        }

        /// <summary>
        /// FontStyle is a flags enum, so the cast also carries combinations: Bold with Italic
        /// arrives as the same combined number, provided the Sf bits line up with System.Drawing's.
        /// </summary>
        public static System.Drawing.FontStyle ToFontStyle(this SfFontStyle style)
        {
            return (System.Drawing.FontStyle)style;
        }

        /// <summary>
        /// Covers all seven System.Drawing units by name, so the Sf numbering may differ;
        /// ToSfGraphicsUnit is its exact inverse, so converting there and back returns the starting
        /// unit.
        /// </summary>
        public static System.Drawing.GraphicsUnit ToGraphicsUnit(this SfGraphicsUnit unit)
        {
            switch (unit)
            {
                case SfGraphicsUnit.World:
                    return System.Drawing.GraphicsUnit.World;
                case SfGraphicsUnit.Display:
                    return System.Drawing.GraphicsUnit.Display;
                case SfGraphicsUnit.Pixel:
                    return System.Drawing.GraphicsUnit.Pixel;
                case SfGraphicsUnit.Point:
                    return System.Drawing.GraphicsUnit.Point;
                case SfGraphicsUnit.Inch:
                    return System.Drawing.GraphicsUnit.Inch;
                case SfGraphicsUnit.Document:
                    return System.Drawing.GraphicsUnit.Document;
                case SfGraphicsUnit.Millimeter:
                    return System.Drawing.GraphicsUnit.Millimeter;
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
            }
        }

        /// <summary>
        /// Unchecked cast like the other numeric ones; undefined numbers go on to System.Drawing as
        /// they are.
        /// </summary>
        public static System.Drawing.Drawing2D.InterpolationMode ToInterpolationMode(this SfInterpolationMode mode)
        {
            return (System.Drawing.Drawing2D.InterpolationMode)mode;
        }

        /// <summary>
        /// Maps all four gradient directions by name; any other number throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static System.Drawing.Drawing2D.LinearGradientMode ToLinearGradientMode(this SfLinearGradientMode horizontal)
        {
            switch (horizontal)
            {
                case SfLinearGradientMode.Horizontal:
                    return System.Drawing.Drawing2D.LinearGradientMode.Horizontal;
                case SfLinearGradientMode.Vertical:
                    return System.Drawing.Drawing2D.LinearGradientMode.Vertical;
                case SfLinearGradientMode.ForwardDiagonal:
                    return System.Drawing.Drawing2D.LinearGradientMode.ForwardDiagonal;
                case SfLinearGradientMode.BackwardDiagonal:
                    return System.Drawing.Drawing2D.LinearGradientMode.BackwardDiagonal;
                default:
                    throw new ArgumentOutOfRangeException(nameof(horizontal), horizontal, null);
            }
        }

        /// <summary>
        /// Only Flat, Square and Round are mapped, so other caps System.Drawing supports cannot be
        /// asked for through SfLineCap; undefined values throw.
        /// </summary>
        public static System.Drawing.Drawing2D.LineCap ToLineCap(this SfLineCap lineCap)
        {
            switch (lineCap)
            {
                case SfLineCap.Flat:
                    return System.Drawing.Drawing2D.LineCap.Flat;
                case SfLineCap.Square:
                    return System.Drawing.Drawing2D.LineCap.Square;
                case SfLineCap.Round:
                    return System.Drawing.Drawing2D.LineCap.Round;
                default:
                    throw new ArgumentOutOfRangeException(nameof(lineCap), lineCap, null);
            }
        }

        /// <summary>
        /// Maps the three listed joins by name; System.Drawing's MiterClipped has no Sf counterpart
        /// and cannot be produced here.
        /// </summary>
        public static System.Drawing.Drawing2D.LineJoin ToLineJoin(this SfLineJoin lineJoin)
        {
            switch (lineJoin)
            {
                case SfLineJoin.Miter:
                    return System.Drawing.Drawing2D.LineJoin.Miter;
                case SfLineJoin.Round:
                    return System.Drawing.Drawing2D.LineJoin.Round;
                case SfLineJoin.Bevel:
                    return System.Drawing.Drawing2D.LineJoin.Bevel;
                default:
                    throw new ArgumentOutOfRangeException(nameof(lineJoin), lineJoin, null);
            }
        }

        /// <summary>
        /// Maps all three lock modes by name for SystemDrawingBitmap.LockBits; because the argument
        /// is converted first, an undefined value throws before any lock is taken.
        /// </summary>
        public static System.Drawing.Imaging.ImageLockMode ToLockMode(this SfImageLockMode readOnly)
        {
            switch (readOnly)
            {
                case SfImageLockMode.ReadOnly:
                    return System.Drawing.Imaging.ImageLockMode.ReadOnly;
                case SfImageLockMode.WriteOnly:
                    return System.Drawing.Imaging.ImageLockMode.WriteOnly;
                case SfImageLockMode.ReadWrite:
                    return System.Drawing.Imaging.ImageLockMode.ReadWrite;
                default:
                    throw new ArgumentOutOfRangeException(nameof(readOnly), readOnly, null);
            }
        }

        /// <summary>
        /// Only the two 32-bit ARGB layouts, straight and premultiplied, are accepted; any other
        /// value throws, so the SystemDrawingBitmap constructors and LockBits fail with
        /// ArgumentOutOfRangeException before a Bitmap is touched.
        /// </summary>
        public static System.Drawing.Imaging.PixelFormat ToPixelFormat(this SfPixelFormat pixelFormat)
        {
            switch (pixelFormat)
            {
                case SfPixelFormat.Format32bppArgb:
                    return System.Drawing.Imaging.PixelFormat.Format32bppArgb;
                case SfPixelFormat.Format32bppPArgb:
                    return System.Drawing.Imaging.PixelFormat.Format32bppPArgb;
                default:
                    throw new ArgumentOutOfRangeException(nameof(pixelFormat), pixelFormat, null);
            }
        }

        /// <summary>
        /// Reverse unchecked cast, mirroring ToCompositingMode.
        /// </summary>
        public static SfCompositingMode ToSfCompositingMode(this System.Drawing.Drawing2D.CompositingMode mode)
        {
            return (SfCompositingMode)mode;
        }

        /// <summary>
        /// Reverse of ToCompositingQuality; the number read from System.Drawing is kept as it is.
        /// </summary>
        public static SfCompositingQuality ToSfCompositingQuality(this System.Drawing.Drawing2D.CompositingQuality quality)
        {
            return (SfCompositingQuality)quality;
        }

        /// <summary>
        /// Reverse of ToDashStyle: DashDot, DashDotDot and Custom have no case and throw.
        /// </summary>
        public static SfDashStyle ToSfDashStyle(this System.Drawing.Drawing2D.DashStyle dashStyle)
        {
            switch (dashStyle)
            {
                case System.Drawing.Drawing2D.DashStyle.Solid:
                    return SfDashStyle.Solid;
                case System.Drawing.Drawing2D.DashStyle.Dash:
                    return SfDashStyle.Dash;
                case System.Drawing.Drawing2D.DashStyle.Dot:
                    return SfDashStyle.Dot;
                default:
                    throw new ArgumentOutOfRangeException(nameof(dashStyle), dashStyle, null);
            }
        }

        /// <summary>
        /// Reverse of ToFontStyle; combined style flags survive as one number.
        /// </summary>
        public static SfFontStyle ToSfFontStyle(this System.Drawing.FontStyle style)
        {
            return (SfFontStyle)style;
        }

        /// <summary>
        /// Inverse of ToGraphicsUnit over the same seven units; GraphicsUnit.Point becomes
        /// SfGraphicsUnit.Point, which ToGraphicsUnit turns back into GraphicsUnit.Point.
        /// </summary>
        public static SfGraphicsUnit ToSfGraphicsUnit(this System.Drawing.GraphicsUnit unit)
        {
            switch (unit)
            {
                case System.Drawing.GraphicsUnit.World:
                    return SfGraphicsUnit.World;
                case System.Drawing.GraphicsUnit.Display:
                    return SfGraphicsUnit.Display;
                case System.Drawing.GraphicsUnit.Pixel:
                    return SfGraphicsUnit.Pixel;
                case System.Drawing.GraphicsUnit.Point:
                    return SfGraphicsUnit.Point;
                case System.Drawing.GraphicsUnit.Inch:
                    return SfGraphicsUnit.Inch;
                case System.Drawing.GraphicsUnit.Document:
                    return SfGraphicsUnit.Document;
                case System.Drawing.GraphicsUnit.Millimeter:
                    return SfGraphicsUnit.Millimeter;
                default:
                    throw new ArgumentOutOfRangeException(nameof(unit), unit, null);
            }
        }
  
        /// <summary>
        /// Reverse unchecked cast of ToInterpolationMode.
        /// </summary>
        public static SfInterpolationMode ToSfInterpolationMode(this System.Drawing.Drawing2D.InterpolationMode mode)
        {
            return (SfInterpolationMode)mode;
        }

        /// <summary>
        /// Reverse of ToLineCap; any cap other than Flat, Square and Round, such as an anchor cap,
        /// throws instead of being approximated.
        /// </summary>
        public static SfLineCap ToSfLineCap(this System.Drawing.Drawing2D.LineCap lineCap)
        {
            switch (lineCap)
            {
                case System.Drawing.Drawing2D.LineCap.Flat:
                    return SfLineCap.Flat;
                case System.Drawing.Drawing2D.LineCap.Square:
                    return SfLineCap.Square;
                case System.Drawing.Drawing2D.LineCap.Round:
                    return SfLineCap.Round;
                default:
                    throw new ArgumentOutOfRangeException(nameof(lineCap), lineCap, null);
            }
        }

        /// <summary>
        /// Reverse of ToLineJoin; the case order differs but each join still maps to its namesake,
        /// and MiterClipped throws.
        /// </summary>
        public static SfLineJoin ToSfLineJoin(this System.Drawing.Drawing2D.LineJoin lineJoin)
        {
            switch (lineJoin)
            {
                case System.Drawing.Drawing2D.LineJoin.Miter:
                    return SfLineJoin.Miter;
                case System.Drawing.Drawing2D.LineJoin.Bevel:
                    return SfLineJoin.Bevel;
                case System.Drawing.Drawing2D.LineJoin.Round:
                    return SfLineJoin.Round;
                default:
                    throw new ArgumentOutOfRangeException(nameof(lineJoin), lineJoin, null);
            }
        }

        /// <summary>
        /// Reverse of ToSmoothingMode; with no switch, every System.Drawing value, defined or not,
        /// converts without an exception.
        /// </summary>
        public static SfSmoothingMode ToSfSmoothingMode(this System.Drawing.Drawing2D.SmoothingMode mode)
        {
            return (SfSmoothingMode)mode;
        }

        /// <summary>
        /// Maps the three alignments by name; the case order differs from ToStringAlignment, but
        /// each member still goes to its namesake.
        /// </summary>
        public static SfStringAlignment ToSfStringAlignment(this System.Drawing.StringAlignment alignment)
        {
            switch (alignment)
            {
                case System.Drawing.StringAlignment.Near:
                    return SfStringAlignment.Near;
                case System.Drawing.StringAlignment.Center:
                    return SfStringAlignment.Center;
                case System.Drawing.StringAlignment.Far:
                    return SfStringAlignment.Far;
                default:
                    throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null);
            }
        }

        /// <summary>
        /// StringFormatFlags is a flags enum, so the cast keeps whole combinations; bits with no Sf
        /// meaning are kept rather than dropped.
        /// </summary>
        public static SfStringFormatFlags ToSfStringFormatFlags(this System.Drawing.StringFormatFlags flags)
        {
            return (SfStringFormatFlags)flags;
        }

        /// <summary>
        /// All six System.Drawing trimming modes have a case, so only undefined numbers throw;
        /// ToStringTrimming reverses it exactly.
        /// </summary>
        public static SfStringTrimming ToSfStringTrimming(this System.Drawing.StringTrimming trimming)
        {
            switch (trimming)
            {
                case System.Drawing.StringTrimming.None:
                    return SfStringTrimming.None;
                case System.Drawing.StringTrimming.EllipsisCharacter:
                    return SfStringTrimming.EllipsisCharacter;
                case System.Drawing.StringTrimming.EllipsisWord:
                    return SfStringTrimming.EllipsisWord;
                case System.Drawing.StringTrimming.EllipsisPath:
                    return SfStringTrimming.EllipsisPath;
                case System.Drawing.StringTrimming.Character:
                    return SfStringTrimming.Character;
                case System.Drawing.StringTrimming.Word:
                    return SfStringTrimming.Word;
                default:
                    throw new ArgumentOutOfRangeException(nameof(trimming), trimming, null);
            }
        }

        /// <summary>
        /// Unchecked cast, paired with ToTextRenderingHint.
        /// </summary>
        public static SfTextRenderingHint ToSfTextRenderingHint(this System.Drawing.Text.TextRenderingHint hint)
        {
            return (SfTextRenderingHint)hint;
        }

        /// <summary>
        /// Unchecked cast back to System.Drawing, not checked against the defined members.
        /// </summary>
        public static System.Drawing.Drawing2D.SmoothingMode ToSmoothingMode(this SfSmoothingMode mode)
        {
            return (System.Drawing.Drawing2D.SmoothingMode)mode;
        }

        /// <summary>
        /// Inverse of ToSfStringAlignment; Near, Far and Center map to their namesakes and any
        /// other number throws.
        /// </summary>
        public static System.Drawing.StringAlignment ToStringAlignment(this SfStringAlignment alignment)
        {
            switch (alignment)
            {
                case SfStringAlignment.Near:
                    return System.Drawing.StringAlignment.Near;
                case SfStringAlignment.Far:
                    return System.Drawing.StringAlignment.Far;
                case SfStringAlignment.Center:
                    return System.Drawing.StringAlignment.Center;
                default:
                    throw new ArgumentOutOfRangeException(nameof(alignment), alignment, null);
            }
        }

        /// <summary>
        /// Flag combinations pass through as one number, so two set flags reach System.Drawing as
        /// their unchanged bitwise union.
        /// </summary>
        public static System.Drawing.StringFormatFlags ToStringFormatFlags(this SfStringFormatFlags flags)
        {
            return (System.Drawing.StringFormatFlags)flags;
        }

        /// <summary>
        /// Mirror of ToSfStringTrimming over the same six modes.
        /// </summary>
        public static System.Drawing.StringTrimming ToStringTrimming(this SfStringTrimming trimming)
        {
            switch (trimming)
            {
                case SfStringTrimming.None:
                    return System.Drawing.StringTrimming.None;
                case SfStringTrimming.EllipsisCharacter:
                    return System.Drawing.StringTrimming.EllipsisCharacter;
                case SfStringTrimming.EllipsisWord:
                    return System.Drawing.StringTrimming.EllipsisWord;
                case SfStringTrimming.EllipsisPath:
                    return System.Drawing.StringTrimming.EllipsisPath;
                case SfStringTrimming.Character:
                    return System.Drawing.StringTrimming.Character;
                case SfStringTrimming.Word:
                    return System.Drawing.StringTrimming.Word;
                default:
                    throw new ArgumentOutOfRangeException(nameof(trimming), trimming, null);
            }
        }

        /// <summary>
        /// Unchecked cast; undefined hint numbers are handed to System.Drawing unchanged.
        /// </summary>
        public static System.Drawing.Text.TextRenderingHint ToTextRenderingHint(this SfTextRenderingHint hint)
        {
            return (System.Drawing.Text.TextRenderingHint)hint;
        }
    }
}
