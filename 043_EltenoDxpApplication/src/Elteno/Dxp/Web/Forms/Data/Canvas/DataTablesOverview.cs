/*
 * Defines two small JSON shapes: a sort setting made of a field number and an order, and a row
 * selection given as an array of strings. Each class writes and reads itself through
 * Newtonsoft.Json with default settings and no null handling, so nulls are written out.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data.Canvas;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("DataCanvas/DataTablesOverview", "SortOrderSettings")]
internal class SortOrderSettings : IJsonable
{
    /// <summary>
    /// The field is an int, so it is written as a plain JSON number such as "sortByField":2. This
    /// class gives the number no meaning and passes it on as given.
    /// </summary>
    public SortOrderSettings(System.Int32 sortByField, SortOrder order) {
        SortByField = sortByField;
        Order = order;
    }
    [JsonProperty("sortByField")]
    public System.Int32 SortByField {
        get; set;
    }
    [JsonProperty("order")]
    public SortOrder Order {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static SortOrderSettings FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<SortOrderSettings>(json);
    }
}

[TypeScriptDto("DataCanvas/DataTablesOverview", "RowSelection")]
internal class RowSelection : IJsonable
{
    /// <summary>
    /// The array is stored by reference without a copy, so changes the caller makes to it after
    /// construction appear in the next ToJson output.
    /// </summary>
    public RowSelection(System.String[] selectedRows) {
        SelectedRows = selectedRows;
    }
    [JsonProperty("selectedRows")]
    public System.String[] SelectedRows {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static RowSelection FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<RowSelection>(json);
    }
}
