/*
 * Defines JSON argument types for the sort and format forms: a remote dropdown item, a name to
 * copy from, and range or search requests. Each class has a constructor that sets its properties
 * and uses Json.NET for ToJson and FromJson, with wire names fixed by JsonProperty.
 */
using Newtonsoft.Json;using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Web.Forms.SortFormatBase{[TypeScriptDto("Data/SortFormatBase","IRemoteDropdownItem")]internal class IRemoteDropdownItem:IJsonable{public IRemoteDropdownItem(string text,int index){Text=text;Index=index;}[JsonProperty("text")]public string Text{get;set;}[JsonProperty("index")]public int Index{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static IRemoteDropdownItem FromJson(string json){return JsonConvert.DeserializeObject<IRemoteDropdownItem>(json);}}
/// <summary>
/// Name is carried as a plain string, and a JSON object without "name" gives null.
/// </summary>
[TypeScriptDto("Data/SortFormatBase","SetToCopyFromArg")]internal class SetToCopyFromArg:IJsonable{public SetToCopyFromArg(string name){Name=name;}[JsonProperty("name")]public string Name{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SetToCopyFromArg FromJson(string json){return JsonConvert.DeserializeObject<SetToCopyFromArg>(json);}}
/// <summary>
/// SearchExpression is optional. With its default of null, the "searchExpression" key is left out
/// completely: new RangeAndSearchExpressionArg(0, 49).ToJson() gives {"low":0,"high":49}. Reading
/// that JSON back gives null again.
/// </summary>
[TypeScriptDto("Data/SortFormatBase","RangeAndSearchExpressionArg")]internal class RangeAndSearchExpressionArg:IJsonable{public RangeAndSearchExpressionArg(int low,int high,string searchExpression=null){Low=low;High=high;SearchExpression=searchExpression;}[JsonProperty("low")]public int Low{get;set;}[JsonProperty("high")]public int High{get;set;}[JsonProperty("searchExpression",NullValueHandling=NullValueHandling.Ignore)]public string SearchExpression{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static RangeAndSearchExpressionArg FromJson(string json){return JsonConvert.DeserializeObject<RangeAndSearchExpressionArg>(json);}}
/// <summary>
/// This class has no NullValueHandling, unlike RangeAndSearchExpressionArg, so a null expression is
/// written as "searchExpression":null rather than omitted.
/// </summary>
[TypeScriptDto("Data/SortFormatBase","SearchExpressionArg")]internal class SearchExpressionArg:IJsonable{public SearchExpressionArg(string searchExpression){SearchExpression=searchExpression;}[JsonProperty("searchExpression")]public string SearchExpression{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SearchExpressionArg FromJson(string json){return JsonConvert.DeserializeObject<SearchExpressionArg>(json);}}
}
