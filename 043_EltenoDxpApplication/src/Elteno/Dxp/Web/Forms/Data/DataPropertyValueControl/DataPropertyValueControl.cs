/*
 * Describes a value editor's state as one IState that nests an input field state and a check box
 * state, plus optional table and column ids. Serializing IState writes both nested objects in full
 * through their own property attributes, and FromJson rebuilds them the same way. Each nested
 * state has its own disabled flag, so either part can be turned off apart from the other.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Forms.Data.DataPropertyValueControl;
#pragma warning disable SPOT0006 // The class or struct is missing a documentation comment and can not be used with IntelliSense.

[TypeScriptDto("DataCanvas/DataPropertyValueControl", "IState")]
internal class IState : IJsonable
{
    /// <summary>
    /// The nested states are required constructor arguments but may be null. Their keys have no
    /// null handling, so a null one is written as null, unlike the two ids, which are left out when
    /// null.
    /// </summary>
    public IState(IInputFieldState inputFieldState, ICheckBoxState checkBoxState, System.Nullable<System.Guid> dataTableId = default(System.Nullable<System.Guid>), System.Nullable<System.Guid> columnId = default(System.Nullable<System.Guid>)) {
        InputFieldState = inputFieldState;
        CheckBoxState = checkBoxState;
        DataTableId = dataTableId;
        ColumnId = columnId;
    }
    [JsonProperty("inputFieldState")]
    public IInputFieldState InputFieldState {
        get; set;
    }
    [JsonProperty("checkBoxState")]
    public ICheckBoxState CheckBoxState {
        get; set;
    }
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

/// <summary>
/// Holds two booleans that are always written, since value types are never null. A key missing on
/// reading gives false.
/// </summary>
[TypeScriptDto("DataCanvas/DataPropertyValueControl", "ICheckBoxState")]
internal class ICheckBoxState : IJsonable
{
    public ICheckBoxState(System.Boolean isChecked, System.Boolean disabled) {
        IsChecked = isChecked;
        Disabled = disabled;
    }
    [JsonProperty("isChecked")]
    public System.Boolean IsChecked {
        get; set;
    }
    [JsonProperty("disabled")]
    public System.Boolean Disabled {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static ICheckBoxState FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<ICheckBoxState>(json);
    }
}

[TypeScriptDto("DataCanvas/DataPropertyValueControl", "IInputFieldState")]
internal class IInputFieldState : IJsonable
{
    /// <summary>
    /// The error text and the showErrorIcons flag are independent, so an error can be stored while
    /// its icons stay hidden. The value is kept as a string whatever data it stands for.
    /// </summary>
    public IInputFieldState(System.String value, System.String errorMessage, System.Boolean showErrorIcons, System.Boolean disabled, System.Boolean multipleLines) {
        Value = value;
        ErrorMessage = errorMessage;
        ShowErrorIcons = showErrorIcons;
        Disabled = disabled;
        MultipleLines = multipleLines;
    }
    [JsonProperty("value")]
    public System.String Value {
        get; set;
    }
    [JsonProperty("errorMessage")]
    public System.String ErrorMessage {
        get; set;
    }
    [JsonProperty("showErrorIcons")]
    public System.Boolean ShowErrorIcons {
        get; set;
    }
    [JsonProperty("disabled")]
    public System.Boolean Disabled {
        get; set;
    }
    [JsonProperty("multipleLines")]
    public System.Boolean MultipleLines {
        get; set;
    }
    public string ToJson() {
        return Newtonsoft.Json.JsonConvert.SerializeObject(this);
    }
    public static IInputFieldState FromJson(string json) {
        return Newtonsoft.Json.JsonConvert.DeserializeObject<IInputFieldState>(json);
    }
}
