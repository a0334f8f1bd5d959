/*
 * Defines small JSON message types for the formatting control: dropdown items and single-value
 * arguments such as a formatter key, a decimal or date index, a currency value, a custom format
 * string or a checkbox state. Every class follows one pattern. A constructor sets every property,
 * and JsonProperty attributes fix the camelCase wire names. ToJson serializes the whole object
 * with Json.NET, and a static FromJson rebuilds it. The classes hold no shared state and need no
 * call order.
 */
using Newtonsoft.Json;using System.Collections.Generic;using Elteno.Dxp.Data.FormattingControl;using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Web.Forms.FormattingControl{[TypeScriptDto("Data/FormattingControl","IDropdownItem")]internal class IDropdownItem:IJsonable{public IDropdownItem(string text,int index){Text=text;Index=index;}[JsonProperty("text")]public string Text{get;set;}[JsonProperty("index")]public int Index{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static IDropdownItem FromJson(string json){return JsonConvert.DeserializeObject<IDropdownItem>(json);}}
/// <summary>
/// Unlike IDropdownItem, this item carries only text and no index, so its JSON is the single "text"
/// key. Incoming JSON without that key gives a null Text.
/// </summary>
[TypeScriptDto("Data/FormattingControl","ISNFDropdownItem")]internal class ISNFDropdownItem:IJsonable{public ISNFDropdownItem(string text){Text=text;}[JsonProperty("text")]public string Text{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static ISNFDropdownItem FromJson(string json){return JsonConvert.DeserializeObject<ISNFDropdownItem>(json);}}
/// <summary>
/// FromJson works without a parameterless constructor because Json.NET uses the single public
/// constructor and matches its parameter name "key" to the JSON key. Unlike InfoBarSettings.Mode,
/// no StringEnumConverter is put on Key, so its JSON form follows FormatterKey's own serialization.
/// </summary>
[TypeScriptDto("Data/FormattingControl","SetFormatterTypeArg")]internal class SetFormatterTypeArg:IJsonable{public SetFormatterTypeArg(FormatterKey key){Key=key;}[JsonProperty("key")]public FormatterKey Key{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SetFormatterTypeArg FromJson(string json){return JsonConvert.DeserializeObject<SetFormatterTypeArg>(json);}}
/// <summary>
/// Key here is a plain string rather than a FormatterKey, so whatever text is sent is carried
/// through as is, with no mapping to a fixed set of values.
/// </summary>
[TypeScriptDto("Data/FormattingControl","SetNegativeArg")]internal class SetNegativeArg:IJsonable{public SetNegativeArg(string key){Key=key;}[JsonProperty("key")]public string Key{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SetNegativeArg FromJson(string json){return JsonConvert.DeserializeObject<SetNegativeArg>(json);}}
/// <summary>
/// A JSON object that lacks "index" deserializes to Index 0, which reads the same as an explicit 0.
/// </summary>
[TypeScriptDto("Data/FormattingControl","SetDecimalArg")]internal class SetDecimalArg:IJsonable{public SetDecimalArg(int index){Index=index;}[JsonProperty("index")]public int Index{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SetDecimalArg FromJson(string json){return JsonConvert.DeserializeObject<SetDecimalArg>(json);}}
/// <summary>
/// The currency value is sent as a string, so no numeric parsing or culture rules apply at this
/// layer.
/// </summary>
[TypeScriptDto("Data/FormattingControl","SetCurrencyArg")]internal class SetCurrencyArg:IJsonable{public SetCurrencyArg(string value){Value=value;}[JsonProperty("value")]public string Value{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SetCurrencyArg FromJson(string json){return JsonConvert.DeserializeObject<SetCurrencyArg>(json);}}
[TypeScriptDto("Data/FormattingControl","SetSNFArg")]internal class SetSNFArg:IJsonable{public SetSNFArg(string text){Text=text;}[JsonProperty("text")]public string Text{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SetSNFArg FromJson(string json){return JsonConvert.DeserializeObject<SetSNFArg>(json);}}
/// <summary>
/// It has the same shape as SetDecimalArg and SetBooleanArg. The separate classes only give each
/// argument its own TypeScriptDto name.
/// </summary>
[TypeScriptDto("Data/FormattingControl","SetDateArg")]internal class SetDateArg:IJsonable{public SetDateArg(int index){Index=index;}[JsonProperty("index")]public int Index{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SetDateArg FromJson(string json){return JsonConvert.DeserializeObject<SetDateArg>(json);}}
/// <summary>
/// The boolean choice travels as an int index, unlike ThousandsSeparatorArg and UseSnfArg, which
/// send a real bool.
/// </summary>
[TypeScriptDto("Data/FormattingControl","SetBooleanArg")]internal class SetBooleanArg:IJsonable{public SetBooleanArg(int index){Index=index;}[JsonProperty("index")]public int Index{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SetBooleanArg FromJson(string json){return JsonConvert.DeserializeObject<SetBooleanArg>(json);}}
/// <summary>
/// The wire key "timeLevel" and the constructor parameter timeLevel have the same name, which lets
/// FromJson fill the property through the constructor.
/// </summary>
[TypeScriptDto("Data/FormattingControl","SetTimeLevelArg")]internal class SetTimeLevelArg:IJsonable{public SetTimeLevelArg(string timeLevel){TimeLevel=timeLevel;}[JsonProperty("timeLevel")]public string TimeLevel{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SetTimeLevelArg FromJson(string json){return JsonConvert.DeserializeObject<SetTimeLevelArg>(json);}}
/// <summary>
/// Check is a bool, and a JSON object without "check" deserializes to false.
/// </summary>
[TypeScriptDto("Data/FormattingControl","ThousandsSeparatorArg")]internal class ThousandsSeparatorArg:IJsonable{public ThousandsSeparatorArg(bool check){Check=check;}[JsonProperty("check")]public bool Check{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static ThousandsSeparatorArg FromJson(string json){return JsonConvert.DeserializeObject<ThousandsSeparatorArg>(json);}}
[TypeScriptDto("Data/FormattingControl","UseSnfArg")]internal class UseSnfArg:IJsonable{public UseSnfArg(bool check){Check=check;}[JsonProperty("check")]public bool Check{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static UseSnfArg FromJson(string json){return JsonConvert.DeserializeObject<UseSnfArg>(json);}}
/// <summary>
/// The format string is written verbatim. Json.NET escapes quotes and backslashes in it, so any
/// pattern survives the ToJson and FromJson round-trip.
/// </summary>
[TypeScriptDto("Data/FormattingControl","SetCustomArg")]internal class SetCustomArg:IJsonable{public SetCustomArg(string formatString){FormatString=formatString;}[JsonProperty("formatString")]public string FormatString{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SetCustomArg FromJson(string json){return JsonConvert.DeserializeObject<SetCustomArg>(json);}}
}
