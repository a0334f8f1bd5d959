/*
 * A plain width and height pair with lowercase public fields, so it serializes through JsonBase
 * with exactly those keys.
 */
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.WebView.Json
{
    [DoNotUseOutsideAssembly]
    internal class JsonPixelSize : JsonBase<JsonPixelSize>
    {
        public long width;
        public long height;
        public JsonPixelSize()
        {
        }
        public JsonPixelSize(long width, long height)
        {
            this.width = width;
            this.height = height;
        }
    }
}
