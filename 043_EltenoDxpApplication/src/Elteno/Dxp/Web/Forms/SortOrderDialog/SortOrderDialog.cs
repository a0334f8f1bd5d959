/*
 * Defines JSON messages for the sort order dialog and the custom sort order control: list items,
 * the chosen sort, value requests for a low/high range, item-count requests, their results and
 * move requests. The value requests carry a caller-supplied generation number, and GetValuesResult
 * carries its own GetValuesGeneration beside the items. Wire casing is mixed. Request keys are
 * camelCase, while the result keys and the Text and Selected keys of IInternalListItem are
 * PascalCase, exactly as the JsonProperty attributes spell them.
 */
using Newtonsoft.Json;using Elteno.Dxp.Data.SortOrderDialog;using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Web.Forms.SortOrderDialog{[TypeScriptDto("Data/SortOrderDialog","IInternalListItem")]internal class IInternalListItem:IJsonable{public IInternalListItem(int index,string text,bool selected){Index=index;Text=text;Selected=selected;}[JsonProperty("index")]public int Index{get;set;}[JsonProperty("Text")]public string Text{get;set;}[JsonProperty("Selected")]public bool Selected{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static IInternalListItem FromJson(string json){return JsonConvert.DeserializeObject<IInternalListItem>(json);}}
/// <summary>
/// SelectedChoice has no converter attribute, so its JSON form follows SortChoice's own
/// serialization.
/// </summary>
[TypeScriptDto("Data/SortOrderDialog","SetSortOrderArg")]internal class SetSortOrderArg:IJsonable{public SetSortOrderArg(SortChoice selectedChoice){SelectedChoice=selectedChoice;}[JsonProperty("selectedChoice")]public SortChoice SelectedChoice{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SetSortOrderArg FromJson(string json){return JsonConvert.DeserializeObject<SetSortOrderArg>(json);}}
/// <summary>
/// Low, High and Comparer describe which values to fetch and by which SortChoice. Generation is a
/// plain int taken from the caller; this class neither increments nor checks it.
/// </summary>
[TypeScriptDto("Data/SortOrderDialog","GetValuesArg")]internal class GetValuesArg:IJsonable{public GetValuesArg(int low,int high,SortChoice comparer,int generation){Low=low;High=high;Comparer=comparer;Generation=generation;}[JsonProperty("low")]public int Low{get;set;}[JsonProperty("high")]public int High{get;set;}[JsonProperty("comparer")]public SortChoice Comparer{get;set;}[JsonProperty("generation")]public int Generation{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static GetValuesArg FromJson(string json){return JsonConvert.DeserializeObject<GetValuesArg>(json);}}
/// <summary>
/// Only the comparer is sent, with no range.
/// </summary>
[TypeScriptDto("Data/SortOrderDialog","GetValuesCountArg")]internal class GetValuesCountArg:IJsonable{public GetValuesCountArg(SortChoice comparer){Comparer=comparer;}[JsonProperty("comparer")]public SortChoice Comparer{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static GetValuesCountArg FromJson(string json){return JsonConvert.DeserializeObject<GetValuesCountArg>(json);}}
/// <summary>
/// Each element of Items is written with IInternalListItem's keys, so "index" is lowercase next to
/// "Text" and "Selected". A null Items array is written as JSON null.
/// </summary>
[TypeScriptDto("Data/SortOrderDialog","GetValuesResult")]internal class GetValuesResult:IJsonable{public GetValuesResult(int topIndex,IInternalListItem[] items,int getValuesGeneration){TopIndex=topIndex;Items=items;GetValuesGeneration=getValuesGeneration;}[JsonProperty("TopIndex")]public int TopIndex{get;set;}[JsonProperty("Items")]public IInternalListItem[] Items{get;set;}[JsonProperty("GetValuesGeneration")]public int GetValuesGeneration{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static GetValuesResult FromJson(string json){return JsonConvert.DeserializeObject<GetValuesResult>(json);}}
/// <summary>
/// The count is a plain int, and a JSON object without "TotalItemCount" deserializes to 0.
/// </summary>
[TypeScriptDto("Data/SortOrderDialog","GetValuesCountResult")]internal class GetValuesCountResult:IJsonable{public GetValuesCountResult(int totalItemCount){TotalItemCount=totalItemCount;}[JsonProperty("TotalItemCount")]public int TotalItemCount{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static GetValuesCountResult FromJson(string json){return JsonConvert.DeserializeObject<GetValuesCountResult>(json);}}
/// <summary>
/// To is nullable and defaults to null, and a null To leaves out the "to" key. For example, new
/// CustomSortOrderMoveArg(new[]{2,5}).ToJson() gives {"indices":[2,5]}, while passing to 0 gives
/// {"indices":[2,5],"to":0}. This keeps 0 distinct from absent.
/// </summary>
[TypeScriptDto("Data/CustomSortOrderControl","CustomSortOrderMoveArg")]internal class CustomSortOrderMoveArg:IJsonable{public CustomSortOrderMoveArg(int[] indices,int? to=default){Indices=indices;To=to;}[JsonProperty("indices")]public int[] Indices{get;set;}[JsonProperty("to",NullValueHandling=NullValueHandling.Ignore)]public int? To{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static CustomSortOrderMoveArg FromJson(string json){return JsonConvert.DeserializeObject<CustomSortOrderMoveArg>(json);}}
/// <summary>
/// It has the same range and generation fields as GetValuesArg but no comparer, so the keys are
/// "low", "high" and "generation".
/// </summary>
[TypeScriptDto("Data/CustomSortOrderControl","CustomSortOrderGetValuesArg")]internal class CustomSortOrderGetValuesArg:IJsonable{public CustomSortOrderGetValuesArg(int low,int high,int generation){Low=low;High=high;Generation=generation;}[JsonProperty("low")]public int Low{get;set;}[JsonProperty("high")]public int High{get;set;}[JsonProperty("generation")]public int Generation{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static CustomSortOrderGetValuesArg FromJson(string json){return JsonConvert.DeserializeObject<CustomSortOrderGetValuesArg>(json);}}
}
