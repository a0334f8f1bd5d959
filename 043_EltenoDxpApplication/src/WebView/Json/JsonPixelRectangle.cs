/*
 * Wraps a PixelRectangle with lowercase x, y, width and height properties that read and write the
 * wrapped rectangle. Implicit conversions in both directions let either type be passed where the
 * other is expected. The parameterless constructor starts from PixelRectangle.Empty.
 */
using System.IO;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Json
{
    [DoNotUseOutsideAssembly]
    internal class JsonPixelRectangle : JsonBase<JsonPixelRectangle>
    {
        private PixelRectangle rectangle;
        public JsonPixelRectangle()
        {
            rectangle = PixelRectangle.Empty;
        }
        public JsonPixelRectangle(long x, long y, long width, long height)
        {
            rectangle = new PixelRectangle(x, y, width, height);
        }
        public JsonPixelRectangle(PixelRectangle rectangle)
        {
            this.rectangle = rectangle;
        }
        public long x
        {
            get { return rectangle.X; }
            set { rectangle.X = value; }
        }
        public long y
        {
            get { return rectangle.Y; }
            set { rectangle.Y = value; }
        }
        public long width
        {
            get { return rectangle.Width; }
            set { rectangle.Width = value; }
        }
        public long height
        {
            get { return rectangle.Height; }
            set { rectangle.Height = value; }
        }

        public static implicit operator PixelRectangle(JsonPixelRectangle rectangle)
        {
            return rectangle.rectangle;
        }

        public static implicit operator JsonPixelRectangle(PixelRectangle rectangle)
        {
            return new JsonPixelRectangle(rectangle);
        }

        /// <summary>
        /// Writes a rectangle straight to the writer through PixelRectangle.ToBundle, without
        /// creating a wrapper. The JSON shape therefore comes from that bundle, not from this
        /// class's properties. The cells response uses this for region bounds and tooltip bounds.
        /// </summary>
        public static void ToJson(PixelRectangle rec, TextWriter builder)
        {
            rec.ToBundle().ToJson(builder);
        }
    }
}
