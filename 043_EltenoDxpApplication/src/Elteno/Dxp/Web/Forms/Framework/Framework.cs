/*
 * Defines JSON message types for the info bar: tab rename, move and view-spawn arguments, the full
 * bar settings, a per-tab wrapper and the active page status. Each class has a constructor that
 * sets all of its properties, JsonProperty names for the wire keys, and ToJson and FromJson over
 * Json.NET. TabSettings nests InfoBarSettings, which nests an InfoBarPage array, so one ToJson
 * call on a TabSettings writes the whole tree as one string.
 */
using Newtonsoft.Json;using System.Collections.Generic;using Elteno.Dxp.Application;using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Web.Forms.Framework{[TypeScriptDto("Application/InfoBar","TabRenameArgs")]internal class TabRenameArgs:IJsonable{public TabRenameArgs(int index,string newName){Index=index;NewName=newName;}[JsonProperty("index")]public int Index{get;set;}[JsonProperty("newName")]public string NewName{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static TabRenameArgs FromJson(string json){return JsonConvert.DeserializeObject<TabRenameArgs>(json);}}
/// <summary>
/// The class holds a page index and a window index. Both are plain ints, and each reads as 0 when
/// its key is missing from incoming JSON.
/// </summary>
[TypeScriptDto("Application/InfoBar","SpawnViewArgs")]internal class SpawnViewArgs:IJsonable{public SpawnViewArgs(int pageIndex,int windowIndex){PageIndex=pageIndex;WindowIndex=windowIndex;}[JsonProperty("pageIndex")]public int PageIndex{get;set;}[JsonProperty("windowIndex")]public int WindowIndex{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static SpawnViewArgs FromJson(string json){return JsonConvert.DeserializeObject<SpawnViewArgs>(json);}}
/// <summary>
/// This class checks no bounds on Index or To. A missing key deserializes to 0.
/// </summary>
[TypeScriptDto("Application/InfoBar","TabMoveArgs")]internal class TabMoveArgs:IJsonable{public TabMoveArgs(int index,int to){Index=index;To=to;}[JsonProperty("index")]public int Index{get;set;}[JsonProperty("to")]public int To{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static TabMoveArgs FromJson(string json){return JsonConvert.DeserializeObject<TabMoveArgs>(json);}}
/// <summary>
/// Mode is written as the enum member's name through StringEnumConverter, so renaming a
/// PageNavigationMode member changes the JSON, and reading a name that is not a member throws.
/// CurrentIndex is a double, so a value such as 1.5 round-trips unchanged. Pages is written element
/// by element, and a null array becomes JSON null. All eight constructor parameters match their
/// JSON keys by name, which is how FromJson fills them.
/// </summary>
[TypeScriptDto("Application/InfoBar","InfoBarSettings")]internal class InfoBarSettings:IJsonable{public InfoBarSettings(PageNavigationMode mode,double currentIndex,InfoBarPage[] pages,bool isMultipleViewsEnabled,bool featureToggleDynamicPageLayout,bool showStatus,bool showNavigation,bool showOnTop){Mode=mode;CurrentIndex=currentIndex;Pages=pages;IsMultipleViewsEnabled=isMultipleViewsEnabled;FeatureToggleDynamicPageLayout=featureToggleDynamicPageLayout;ShowStatus=showStatus;ShowNavigation=showNavigation;ShowOnTop=showOnTop;}[JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter)),JsonProperty("mode")] public PageNavigationMode Mode{get;set;}[JsonProperty("currentIndex")]public double CurrentIndex{get;set;}[JsonProperty("pages")]public InfoBarPage[] Pages{get;set;}[JsonProperty("isMultipleViewsEnabled")]public bool IsMultipleViewsEnabled{get;set;}[JsonProperty("featureToggleDynamicPageLayout")]public bool FeatureToggleDynamicPageLayout{get;set;}[JsonProperty("showStatus")]public bool ShowStatus{get;set;}[JsonProperty("showNavigation")]public bool ShowNavigation{get;set;}[JsonProperty("showOnTop")]public bool ShowOnTop{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static InfoBarSettings FromJson(string json){return JsonConvert.DeserializeObject<InfoBarSettings>(json);}}
/// <summary>
/// Json.NET writes Id, a System.Guid, as a hyphenated string and parses it back. Settings is
/// written in full as a nested object.
/// </summary>
[TypeScriptDto("Application/InfoBar","TabSettings")]internal class TabSettings:IJsonable{public TabSettings(System.Guid id,InfoBarSettings settings){Id=id;Settings=settings;}[JsonProperty("id")]public System.Guid Id{get;set;}[JsonProperty("settings")]public InfoBarSettings Settings{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static TabSettings FromJson(string json){return JsonConvert.DeserializeObject<TabSettings>(json);}}
/// <summary>
/// CurrentIndex is a double, as in InfoBarSettings. CanBack and CanForward are independent flags
/// that nothing in this class derives from CurrentIndex, so the sender must set them consistently.
/// </summary>
[TypeScriptDto("Application/InfoBar","ActivePageInfo")]internal class ActivePageInfo:IJsonable{public ActivePageInfo(string activePageName,bool visible,double currentIndex,bool canBack,bool canForward){ActivePageName=activePageName;Visible=visible;CurrentIndex=currentIndex;CanBack=canBack;CanForward=canForward;}[JsonProperty("activePageName")]public string ActivePageName{get;set;}[JsonProperty("visible")]public bool Visible{get;set;}[JsonProperty("currentIndex")]public double CurrentIndex{get;set;}[JsonProperty("canBack")]public bool CanBack{get;set;}[JsonProperty("canForward")]public bool CanForward{get;set;}public string ToJson(){return JsonConvert.SerializeObject(this);}public static ActivePageInfo FromJson(string json){return JsonConvert.DeserializeObject<ActivePageInfo>(json);}}
}
