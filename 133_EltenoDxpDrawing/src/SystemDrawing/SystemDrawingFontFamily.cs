/*
 * Wraps a System.Drawing FontFamily for the library's family interface, forwarding each metric
 * query after converting SfFontStyle to FontStyle. Dispose releases the wrapped family.
 */
namespace Elteno.Dxp.Drawing.SystemDrawing
{
    using System.Drawing;
    using Elteno.Dxp.Drawing.Enums;
    using Elteno.Dxp.Drawing.Interfaces;
    using Elteno.Dxp.Drawing.Internal;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal sealed class SystemDrawingFontFamily : IFontFamilyImpl, IImplOwner<FontFamily>
    {
        public SystemDrawingFontFamily(string name)
            : this(new FontFamily(name))
        {
        }

        public SystemDrawingFontFamily(FontFamily impl)
        {
            this.Impl = impl;
            // The name is read once here and kept, so it reflects the UI culture current at
            // construction, which the font cache sets to en-US while it builds its entries.
            this.Name = impl.Name;
        }

        public string Name { get; }

        private FontFamily Impl { get; }

        FontFamily IImplOwner<FontFamily>.Impl => this.Impl;

        public void Dispose()
        {
            this.Impl.Dispose();
        }

        /// <summary>
        /// The ascent, descent, em height and line spacing queries return GDI+ design units, not
        /// pixels or points; scale by size divided by GetEmHeight to convert.
        /// </summary>
        public int GetCellAscent(SfFontStyle style)
        {
            return this.Impl.GetCellAscent(style.ToFontStyle());
        }

        public int GetCellDescent(SfFontStyle style)
        {
            return this.Impl.GetCellDescent(style.ToFontStyle());
        }

        public float GetEmHeight(SfFontStyle style)
        {
            return this.Impl.GetEmHeight(style.ToFontStyle());
        }

        public int GetLineSpacing(SfFontStyle style)
        {
            return this.Impl.GetLineSpacing(style.ToFontStyle());
        }

        /// <summary>
        /// Reports whether the wrapped family supports the given style; Font creation can fail for
        /// styles it lacks.
        /// </summary>
        public bool IsStyleAvailable(SfFontStyle style)
        {
            return this.Impl.IsStyleAvailable(style.ToFontStyle());
        }

        internal static SystemDrawingFontFamily Wrap(FontFamily impl)
        {
            return new SystemDrawingFontFamily(impl);
        }
    }
}
