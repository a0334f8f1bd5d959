/*
 * Wraps a backend solid brush that GraphicsFactory.Current creates for the given colour, and reads
 * and writes its Color through the base Impl cast to ISolidBrushImpl.
 */
using System.Drawing;
using Elteno.Dxp.Drawing.Interfaces;

namespace Elteno.Dxp.Drawing
{
    internal sealed class SfSolidBrush : SfBrush
    {
        public SfSolidBrush(Color color)
            : base(GraphicsFactory.Current.CreateSolidBrush(color))
        {
        }

        public new Color Color
        {
            get { return Impl.Color; }

            set { Impl.Color = value; }
        }

        private new ISolidBrushImpl Impl
        {
            get { return (ISolidBrushImpl)base.Impl; }
        }
    }
}
