/*
 * Carries only the current canvas view id and the canvas type, under the same keys and converter
 * as the matching fields of InitArgs. Its JSON therefore matches those two keys of InitArgs, with
 * the type written as its member name.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Data.Canvas;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data.Canvas;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Application/DataCanvas", "UpdateArgs")]
internal class UpdateArgs : IJsonable
{
    /// <summary>
    /// Both values are value types, so neither can be null and each key is always written.
    /// </summary>
    public UpdateArgs(System.Guid currentCanvasView, DataCanvasItemType currentCanvasType) {
        CurrentCanvasView = currentCanvasView;
        CurrentCanvasType = currentCanvasType;
    }
    [JsonProperty("currentCanvasView")]
    public System.Guid CurrentCanvasView {
        get; set;
    }
    [JsonConverter(typeof(StringEnumConverter))]
    [JsonProperty("currentCanvasType")]
    public DataCanvasItemType CurrentCanvasType {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static UpdateArgs FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<UpdateArgs>(json);
    }
}
