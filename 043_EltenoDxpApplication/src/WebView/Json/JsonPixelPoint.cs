/*
 * Wraps a PixelPoint so it serializes as an object with lowercase x and y properties, which read
 * and write the wrapped point. Implicit conversions in both directions let code pass PixelPoint
 * and this type interchangeably, as the cells response does for the scroll position and cell
 * locations. The parameterless constructor starts from PixelPoint.Empty.
 */
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.WebView.Json
{
    [DoNotUseOutsideAssembly]
    internal class JsonPixelPoint : JsonBase<JsonPixelPoint>
    {
        private PixelPoint point;
        public JsonPixelPoint()
        {
            point = PixelPoint.Empty;
        }
        public JsonPixelPoint(long x, long y)
        {
            point = new PixelPoint(x, y);
        }
        private JsonPixelPoint(PixelPoint point)
        {
            this.point = point;
        }
        public long x
        {
            get { return point.X; }
            set { point.X = value; }
        }
        public long y
        {
            get { return point.Y; }
            set { point.Y = value; }
        }

        public static implicit operator PixelPoint(JsonPixelPoint point)
        {
            return point.point;
        }

        public static implicit operator JsonPixelPoint(PixelPoint point)
        {
            return new JsonPixelPoint(point);
        }
    }
}
