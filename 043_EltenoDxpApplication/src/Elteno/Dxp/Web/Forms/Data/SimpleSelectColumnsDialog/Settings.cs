/*
 * Bundles a web view id, the settings of a column selection control and two flags about the OK
 * button. The nested control settings serialize through their own class, so they appear as one
 * nested object under selectColumnsControlSettings.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsDialog;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("Data/SimpleSelectColumnsDialog", "Settings")]
internal class Settings : IJsonable
{
    /// <summary>
    /// The nested type is written with its full namespace because, inside this class, the bare name
    /// Settings means this class itself.
    /// </summary>
    public Settings(System.Guid webViewId, Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsControl.Settings selectColumnsControlSettings, System.Boolean okButtonEnabled, System.Boolean disableOkIfNothingSelected) {
        WebViewId = webViewId;
        SelectColumnsControlSettings = selectColumnsControlSettings;
        OkButtonEnabled = okButtonEnabled;
        DisableOkIfNothingSelected = disableOkIfNothingSelected;
    }
    [JsonProperty("webViewId")]
    public System.Guid WebViewId {
        get; set;
    }
    [JsonProperty("selectColumnsControlSettings")]
    public Elteno.Dxp.Web.Forms.Data.SimpleSelectColumnsControl.Settings SelectColumnsControlSettings {
        get; set;
    }
    [JsonProperty("okButtonEnabled")]
    public System.Boolean OkButtonEnabled {
        get; set;
    }
    [JsonProperty("disableOkIfNothingSelected")]
    public System.Boolean DisableOkIfNothingSelected {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static Settings FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<Settings>(json);
    }
}
