/*
 * Carries the state of a sort-order dialog as JSON: which sorting kinds are allowed, the current
 * SortChoice, and whether data is present or still awaited. It adds these on top of the title,
 * tooltip and copy settings inherited from IBaseSettings.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.SortFormatBase;


namespace Elteno.Dxp.Data.SortOrderDialog {
    
    [TypeScriptDto("Data/SortOrderDialog", "SortSettings")]
    internal class SortSettings : IBaseSettings, IJsonable {

    public SortSettings(bool allowStandard, bool allowNatural, bool allowCustom, SortChoice sortchoice, bool hasData, bool isAwaitingData, string dialogTitle, string okButtonDisabledTooltip = null, CopySettings copySettings = null) : base(dialogTitle, okButtonDisabledTooltip, copySettings) {
        AllowStandard = allowStandard;
        AllowNatural = allowNatural;
        AllowCustom = allowCustom;
        Sortchoice = sortchoice;
        HasData = hasData;
        IsAwaitingData = isAwaitingData;
    }

    [JsonProperty("allowStandard")]
    public bool AllowStandard { get; set; }

    [JsonProperty("allowNatural")]
    public bool AllowNatural { get; set; }

    [JsonProperty("allowCustom")]
    public bool AllowCustom { get; set; }

    /// <summary>
    /// The JSON key is written all in lower case as sortchoice, unlike the camel-case keys around
    /// it, and the constructor parameter uses the same spelling.
    /// </summary>
    [JsonProperty("sortchoice")]
    public SortChoice Sortchoice { get; set; }

    /// <summary>
    /// HasData and IsAwaitingData are set independently, and nothing here prevents both from being
    /// true at the same time.
    /// </summary>
    [JsonProperty("hasData")]
    public bool HasData { get; set; }

    [JsonProperty("isAwaitingData")]
    public bool IsAwaitingData { get; set; }


    public string ToJson() {
        return JsonConvert.SerializeObject(this);
    }


    public static SortSettings FromJson(string json) {
        return JsonConvert.DeserializeObject<SortSettings>(json);
    }


}
}
