/*
 * Holds a data property's name, data type and description, an error text with a flag for showing
 * it, an edit-mode flag, and optional table and column ids. The error text and its flag are
 * separate fields, so the text can be kept while the flag hides it. The two ids are nullable and
 * left out of the JSON when null, so a state built without them writes six keys.
 */
using System;
using System.ComponentModel;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data.AddEditDataPropertyDialog;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("DataCanvas/AddEditDataPropertyDialog", "IState")]
internal class IState : IJsonable
{
    /// <summary>
    /// Both ids default to null, so a call that passes only the first six arguments writes neither
    /// key.
    /// </summary>
    public IState(System.String propertyName, Elteno.Dxp.Web.Data.DataType dataType, System.String description, System.String propertyNameError, System.Boolean showPropertyNameError, System.Boolean isEditMode, System.Nullable<System.Guid> dataTableId = default(System.Nullable<System.Guid>), System.Nullable<System.Guid> columnId = default(System.Nullable<System.Guid>)) {
        PropertyName = propertyName;
        DataType = dataType;
        Description = description;
        PropertyNameError = propertyNameError;
        ShowPropertyNameError = showPropertyNameError;
        IsEditMode = isEditMode;
        DataTableId = dataTableId;
        ColumnId = columnId;
    }
    [JsonProperty("propertyName")]
    public System.String PropertyName {
        get; set;
    }
    /// <summary>
    /// The type is written with its full namespace because this file has no using directive for
    /// Elteno.Dxp.Web.Data. No converter is named on this property.
    /// </summary>
    [JsonProperty("dataType")]
    public Elteno.Dxp.Web.Data.DataType DataType {
        get; set;
    }
    [JsonProperty("description")]
    public System.String Description {
        get; set;
    }
    [JsonProperty("propertyNameError")]
    public System.String PropertyNameError {
        get; set;
    }
    [JsonProperty("showPropertyNameError")]
    public System.Boolean ShowPropertyNameError {
        get; set;
    }
    [JsonProperty("isEditMode")]
    public System.Boolean IsEditMode {
        get; set;
    }
    /// <summary>
    /// A set value is written as a hyphenated Guid string and read back from that form.
    /// </summary>
    [JsonProperty("dataTableId", NullValueHandling = NullValueHandling.Ignore)]
    public System.Nullable<System.Guid> DataTableId {
        get; set;
    }
    [JsonProperty("columnId", NullValueHandling = NullValueHandling.Ignore)]
    public System.Nullable<System.Guid> ColumnId {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static IState FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<IState>(json);
    }
}
