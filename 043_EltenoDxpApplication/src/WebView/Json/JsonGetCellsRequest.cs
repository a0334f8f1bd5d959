/*
 * Holds a cells request read through JsonBase.Deserialize, with lowercase public fields as the
 * JSON keys: pixel rectangles for the four table regions, a generation number, scroll and mouse
 * positions, a render action, a streaming flag and a highlight bundle.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.WebView.Json
{
    [DoNotUseOutsideAssembly]
    internal sealed class JsonGetCellsRequest : JsonBase<JsonGetCellsRequest>
    {
        public JsonPixelRectangle frozenColumns;
        public JsonPixelRectangle frozenRows;
        public int generation;
        public JsonPixelRectangle topLeftCorner;
        public JsonPixelRectangle valueCells;
        public JsonPixelPoint scrollPosition;
        public string renderAction;
        public bool isStreaming;
        public JsonPixelPoint mousePosition;
        public JsonBundle highlight;
    }
}
