using System;
using Elteno.Dxp.Data;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Holds all settings for the Data tray.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Data", "DataSettings")]
    internal class DataSettings : IJsonable
    {
        /// <summary>
        /// Creates an instance of DataSettings
        /// </summary>
        /// <param name="dataLimitations"></param>
        /// <param name="emptyAfterFilteringSettings"></param>
        /// <param name="dataTableMatching"></param>
        /// <param name="tableTraySettings"></param>
        public DataSettings(DataLimitations dataLimitations, EmptyAfterFilteringSettings emptyAfterFilteringSettings, DataTableMatchingSettings dataTableMatching, DataTableTray tableTraySettings)
        {
            // None of the four parts uses NullValueHandling.Ignore. A null part is written as an
            // explicit null under its key, not left out.
            DataLimitations = dataLimitations;
            // The parts are stored by reference, so later changes to them show up in ToJson.
            EmptyAfterFilteringSettings = emptyAfterFilteringSettings;
            // The JSON key for this part is "dataTableMatching", not "dataTableMatchingSettings".
            // The constructor parameter carries the same name so that deserialization binds it.
            DataTableMatching = dataTableMatching;
            // The key here is "tableTraySettings", while the type is DataTableTray. The parameter
            // name has to stay in line with that key.
            TableTraySettings = tableTraySettings;
        }

        /// <summary>
        /// Data limiting and scale setting UI elements
        /// </summary>
        [JsonProperty("dataLimitations")]
        public DataLimitations DataLimitations { get; set; }

        /// <summary>
        /// Empty after filtering settings tray
        /// </summary>
        [JsonProperty("emptyAfterFilteringSettings")]
        public EmptyAfterFilteringSettings EmptyAfterFilteringSettings { get; set; }

        /// <summary>
        /// DataTableMatching settings to configure push based labeling
        /// </summary>
        [JsonProperty("dataTableMatching")]
        public DataTableMatchingSettings DataTableMatching { get; set; }

        /// <summary>
        /// DataTableTraySettings to manage Data sources
        /// </summary>
        [JsonProperty("tableTraySettings")]
        public DataTableTray TableTraySettings { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // The whole tree is written in one call: limitations, empty-after-filtering, column
            // matches with their other matchings, and tray items with their data functions.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static DataSettings FromJson(string json)
        {
            // Each nested object is rebuilt through its own constructor. A key left out of the
            // JSON leaves that part null.
            return JsonConvert.DeserializeObject<DataSettings>(json);
        }
    }
    
    /// <summary>
    /// Settings to indicate what happens when the visualization is filtered by all marking in an auto linked data table.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Data", "EmptyAfterFilteringSettings")]
    internal class EmptyAfterFilteringSettings : IJsonable
    {
        /// <summary>
        /// Creates an instance of EmptyAfterFilteringTraySettings.
        /// </summary>
        /// <param name="emptyBehavior"></param>
        /// <param name="message"></param>
        public EmptyAfterFilteringSettings(LimitingMarkingsEmptyBehavior emptyBehavior, string message = null)
        {
            // EmptyBehavior is the only enum in these files written as a string, because of the
            // StringEnumConverter on the property. Renaming an enum member changes the JSON, but
            // renumbering does not.
            EmptyBehavior = emptyBehavior;
            // A null message is left out of the JSON. The message is stored whatever EmptyBehavior
            // holds.
            Message = message;
        }

        /// <summary>
        /// Specifies what happens when proper data expression filters a limited marking set to be empty in an auto linked data table.
        /// </summary>
        // Use StringEnumConverter to avoid serializing as integers.
        [JsonConverter(typeof(Newtonsoft.Json.Converters.StringEnumConverter))]
        [JsonProperty("emptyBehavior")]
        public LimitingMarkingsEmptyBehavior EmptyBehavior { get; set; }
        
        /// <summary>
        /// Message that will be shown only when <see cref="EmptyBehavior"/> is set to <see cref="LimitingMarkingsEmptyBehavior.UseEmptyBehaviorMessage"/>.
        /// </summary>
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Example: {"emptyBehavior":"UseEmptyBehaviorMessage","message":"..."}, with the name
            // written in place of the number.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static EmptyAfterFilteringSettings FromJson(string json)
        {
            // The converter also accepts the enum's name on the way in. A name that does not match
            // any member makes deserialization throw.
            return JsonConvert.DeserializeObject<EmptyAfterFilteringSettings>(json);
        }
    }
    
    /// <summary>
    ///  DataTableMatching tray settings UI elements
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Data", "DataTableMatchingSettings")]
    internal class DataTableMatchingSettings : IJsonable
    {
        /// <summary>
        /// Creates an instance of DataTableMatchingSettings.
        /// </summary>
        /// <param name="columnMatches"></param>
        /// <param name="showMismatchWarnings"></param>
        public DataTableMatchingSettings(ColumnMatch[] columnMatches, bool showMismatchWarnings)
        {
            // A null columnMatches is written as "columnMatches": null, not as [], because no null
            // handling is set.
            ColumnMatches = columnMatches;
            // The flag is always written, whatever the array holds.
            ShowMismatchWarnings = showMismatchWarnings;
        }

        /// <summary>
        /// Default to Version 11.0; ColumnMatches(UI elements) related settings
        /// </summary>
        [JsonProperty("columnMatches")]
        public ColumnMatch[] ColumnMatches { get; set; }
        
        /// <summary>
        /// Show mismatch warnings
        /// </summary>
        [JsonProperty("showMismatchWarnings")]
        public bool ShowMismatchWarnings { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Every ColumnMatch, and each of its OtherMatch items, is written in full inside this
            // JSON.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static DataTableMatchingSettings FromJson(string json)
        {
            // The order of the array is kept from the JSON. Duplicate merge keys are neither
            // checked nor removed.
            return JsonConvert.DeserializeObject<DataTableMatchingSettings>(json);
        }
    }

    /// <summary>
    /// A class which match the name of context columns to the name of the referenced column
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Data", "ColumnMatch")]
    internal class ColumnMatch : IJsonable
    {
        /// <summary>
        /// Creates an instance of ColumnMatch.
        /// </summary>
        /// <param name="mergeKey"></param>
        /// <param name="isHeader"></param>
        /// <param name="text"></param>
        /// <param name="errorType"></param>
        /// <param name="hasOtherMatchings"></param>
        /// <param name="id"></param>
        /// <param name="otherMatchings"></param>
        public ColumnMatch(string mergeKey, bool isHeader, string text, ColumnMatchingType errorType, bool hasOtherMatchings, Guid id, OtherMatch[] otherMatchings)
        {
            // MergeKey is not checked for uniqueness here. A string key is used, unlike the Guid
            // merge key of DataTableTrayItem.
            MergeKey = mergeKey;
            IsHeader = isHeader;
            Text = text;
            // ErrorType is written as the integer value of ColumnMatchingType, since no
            // StringEnumConverter is applied.
            ErrorType = errorType;
            // HasOtherMatchings is stored independently of OtherMatchings. Nothing here keeps the
            // flag in step with whether the array is empty.
            HasOtherMatchings = hasOtherMatchings;
            // The Guid is written as its hyphenated string, and Guid.Empty is accepted.
            Id = id;
            // A null array is written as "otherMatchings": null, since no null handling is set.
            OtherMatchings = otherMatchings;
        }
        
        /// <summary>
        /// A unique string identifier
        /// </summary>
        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        /// <summary>
        /// Whether is header for UI element
        /// </summary>
        [JsonProperty("isHeader")]
        public bool IsHeader { get; set; }

        /// <summary>
        /// Text for UI element
        /// </summary>
        [JsonProperty("text")]
        public string Text { get; set; }

        /// <summary>
        /// Error type
        /// </summary>
        [JsonProperty("errorType")]
        public ColumnMatchingType ErrorType { get; set; }

        /// <summary>
        /// Has other matchings
        /// </summary>
        [JsonProperty("hasOtherMatchings")]
        public bool HasOtherMatchings { get; set; }

        /// <summary>
        /// Data function id
        /// </summary>
        [JsonProperty("id")]
        public Guid Id { get; set; }

        /// <summary>
        /// A list of data functions
        /// </summary>
        [JsonProperty("otherMatchings")]
        public OtherMatch[] OtherMatchings { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // All seven keys are always written, null values included.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static ColumnMatch FromJson(string json)
        {
            // Keys left out of the JSON fall back to default values through the constructor, for
            // example false, Guid.Empty or null.
            return JsonConvert.DeserializeObject<ColumnMatch>(json);
        }
    }
    
    /// <summary>
    /// Other match item.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Data", "OtherMatch")]
    internal class OtherMatch : IJsonable
    {
        /// <summary>
        /// Creates an instance of OtherMatch.
        /// </summary>
        /// <param name="mergeKey"></param>
        /// <param name="value"></param>
        /// <param name="isSelected"></param>
        public OtherMatch(string mergeKey, string value, bool? isSelected = null)
        {
            // The merge key is not checked for null or for duplicates.
            MergeKey = mergeKey;
            Value = value;
            // Null means the selection state is unknown, and the key is then left out. An explicit
            // false is still written.
            IsSelected = isSelected;
        }

        /// <summary>
        /// A unique string identifier
        /// </summary>
        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        /// <summary>
        /// The value of the item
        /// </summary>
        [JsonProperty("value")]
        public string Value { get; set; }

        /// <summary>
        /// Shows whether it is selected or not
        /// </summary>
        [JsonProperty("isSelected", NullValueHandling = NullValueHandling.Ignore)]
        public bool? IsSelected { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Example: {"mergeKey":"k","value":"v"}, or the same with "isSelected": true or false
            // added.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static OtherMatch FromJson(string json)
        {
            // A missing "isSelected" key gives null, not false.
            return JsonConvert.DeserializeObject<OtherMatch>(json);
        }
    }
    
    /// <summary>
    /// Manages Data sources (DataTables) to use with the visualization
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Data", "DataTableTray")]
    internal class DataTableTray : IJsonable
    {
        /// <summary>
        /// Creates an instance of DataTableTraySettings.
        /// </summary>
        /// <param name="items"></param>
        /// <param name="canChange"></param>
        /// <param name="text"></param>
        /// <param name="fxEnabled"></param>
        public DataTableTray(DataTableTrayItem[] items, bool canChange, string text, bool fxEnabled)
        {
            // A null items array is written as "items": null. Pass an empty array when the web
            // side expects a list.
            Items = items;
            // CanChange and FxEnabled are independent flags. Neither one limits the other here.
            CanChange = canChange;
            Text = text;
            FxEnabled = fxEnabled;
        }

        /// <summary>
        /// Items in the DataTable tray
        /// </summary>
        [JsonProperty("items")]
        public DataTableTrayItem[] Items { get; set;}
        
        /// <summary>
        /// Determines if the tray is disabled or not
        /// </summary>
        [JsonProperty("canChange")]
        public bool CanChange { get; set; }
        
        /// <summary>
        /// Header text for the tray
        /// </summary>
        [JsonProperty("text")]
        public string Text { get; set; }
        
        /// <summary>
        /// Shows if DataTableTrayItem fx is enabled or not
        /// </summary>
        [JsonProperty("fxEnabled")]
        public bool FxEnabled { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Each DataTableTrayItem is written in full, with its nested data functions.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static DataTableTray FromJson(string json)
        {
            // Deserialization goes through the constructor, so all four parameter names must match
            // their JSON keys, ignoring case.
            return JsonConvert.DeserializeObject<DataTableTray>(json);
        }
    }
    
    /// <summary>
    /// Holds DataTableTray item
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Data", "DataTableTrayItem")]
    internal class DataTableTrayItem : IJsonable
    {
        /// <summary>
        /// Creates an instance of DataTableTrayItem.
        /// </summary>
        /// <param name="text"></param>
        /// <param name="enabled"></param>
        /// <param name="isChecked"></param>
        /// <param name="mergeKey"></param>
        /// <param name="dataFunctions"></param>
        public DataTableTrayItem(string text, bool enabled, bool isChecked, Guid mergeKey, DataFunction[] dataFunctions)
        {
            // Enabled and IsChecked are stored independently. An item can be checked while it is
            // not enabled.
            Text = text;
            Enabled = enabled;
            IsChecked = isChecked;
            // The merge key here is a Guid, so it is written as a hyphenated string. Other merge
            // keys in this file are plain strings.
            MergeKey = mergeKey;
            // A null dataFunctions is written as "dataFunctions": null.
            DataFunctions = dataFunctions;
        }
        
        /// <summary>
        /// DataTableTrayItemText
        /// </summary>
        [JsonProperty("text")]
        public string Text { get; set; }
        
        /// <summary>
        /// Context DataTable mode is enabled or not
        /// </summary>
        [JsonProperty("enabled")]
        public bool Enabled { get; set; }

        /// <summary>
        /// Whether is checked or not
        /// </summary>
        [JsonProperty("isChecked")]
        public bool IsChecked { get; set; }
        
        /// <summary>
        /// A unique string identifier
        /// </summary>
        [JsonProperty("mergeKey")]
        public Guid MergeKey { get; set; }

        /// <summary>
        /// Data functions
        /// </summary>
        [JsonProperty("dataFunctions")]
        public DataFunction[] DataFunctions { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // All five keys are always written, null values included.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static DataTableTrayItem FromJson(string json)
        {
            // A missing "mergeKey" key gives Guid.Empty, and missing booleans give false.
            return JsonConvert.DeserializeObject<DataTableTrayItem>(json);
        }
    }

    /// <summary>
    /// A class which wraps the aggregation and special functions of the visualization where there's a need to configure
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/Properties/Data", "DataFunction")]
    internal class DataFunction : IJsonable
    {
        /// <summary>
        /// Creates an instance of DataFunction.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="mergeKey"></param>
        public DataFunction(string name, string mergeKey)
        {
            // Neither string is checked. Null values are written as explicit JSON nulls.
            Name = name;
            MergeKey = mergeKey;
        }
        
        /// <summary>
        /// Name of an aggregation or special function or column (in the expression case)
        /// </summary>
        [JsonProperty("name")]
        public string Name { get; set; }
        
        /// <summary>
        /// A unique string identifier
        /// </summary>
        [JsonProperty("mergeKey")]
        public string MergeKey { get; set; }

        /// <summary>
        /// Returns a string that's the TypeScript JSON representation of this object.
        /// </summary>
        /// <returns></returns>
        public string ToJson()
        {
            // Example: {"name":"n","mergeKey":"k"}.
            return JsonConvert.SerializeObject(this);
        }

        /// <summary>
        /// Creates a new instance based on a TypeScript JSON representation.
        /// </summary>
        /// <param name="json"></param>
        /// <returns></returns>
        public static DataFunction FromJson(string json)
        {
            // Missing keys come back as null strings, through the constructor.
            return JsonConvert.DeserializeObject<DataFunction>(json);
        }
    }
}
