/*
 * Carries a view id, the current canvas view id, the canvas item type, a visibility flag and a
 * side navigation web view id. The Guid values serialize as hyphenated strings. The canvas type
 * uses StringEnumConverter, so it is written as its member name.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Data.Canvas;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data.Canvas;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Application/DataCanvas", "InitArgs")]
internal class InitArgs : IJsonable
{
    public InitArgs(System.Guid viewId, System.Guid currentCanvasView, DataCanvasItemType currentCanvasType, System.Boolean isVisible, System.Guid sideNavWebViewId) {
        ViewId = viewId;
        CurrentCanvasView = currentCanvasView;
        CurrentCanvasType = currentCanvasType;
        IsVisible = isVisible;
        SideNavWebViewId = sideNavWebViewId;
    }
    [JsonProperty("viewId")]
    public System.Guid ViewId {
        get; set;
    }
    [JsonProperty("currentCanvasView")]
    public System.Guid CurrentCanvasView {
        get; set;
    }
    /// <summary>
    /// StringEnumConverter writes the enum member's name instead of its number, and reading accepts
    /// that name. Renaming a DataCanvasItemType member therefore changes the JSON.
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    [JsonProperty("currentCanvasType")]
    public DataCanvasItemType CurrentCanvasType {
        get; set;
    }
    [JsonProperty("isVisible")]
    public System.Boolean IsVisible {
        get; set;
    }
    [JsonProperty("sideNavWebViewId")]
    public System.Guid SideNavWebViewId {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static InitArgs FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<InitArgs>(json);
    }
}
