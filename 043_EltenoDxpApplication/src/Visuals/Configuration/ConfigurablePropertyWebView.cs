/*
 * Json.NET DTOs for a configurable property web view: wrappers that mark a value as one to ignore,
 * settings and events tagged with a generation number, and error payloads. SettingsWithGeneration
 * pairs an int generation with a settings string, and SettingsWithUserAction adds a user action to
 * that pair. ErrorWithGeneration wraps an ErrorEvent with its own generation. IgnoreObject and
 * IgnoreObjectValueType give reference values and value types the same JSON shape, so
 * ConfigurationExtensions can send a nullable bool through it.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    /// <summary>
    /// Typescript DTO Object IgnoreObject.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/ConfigurablePropertyWebView", "IgnoreObject")]
    internal class IgnoreObject<T> : IJsonable where T : class
    {
        /// <summary>
        /// null is the default, and it gives an object whose JSON holds only the ignoreThisObject
        /// marker because Value is then dropped.
        /// </summary>
        public IgnoreObject(T value = null)
        {
            Value = value;
        }

        /// <summary>
        /// The property is get-only and constant, so it is always written as the string "true" and
        /// has no setter to take a value when JSON is parsed.
        /// </summary>
        [JsonProperty("ignoreThisObject")]
        public string IgnoreThisObject =>
            "true";

        [JsonProperty("value",
            NullValueHandling = NullValueHandling.Ignore)]
        public T Value { get; set; }

        public string ToJson() => JsonConvert.SerializeObject(this);

        public static IgnoreObject<T> FromJson(string json) => JsonConvert.DeserializeObject<IgnoreObject<T>>(json);
    }

    /// <summary>
    /// Typescript DTO Object IgnoreObject.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/ConfigurablePropertyWebView", "IgnoreObject")]
    internal class IgnoreObjectValueType<T> : IJsonable where T : struct
    {
        /// <summary>
        /// Value is a T?, so this value-type variant can also be empty: new
        /// IgnoreObjectValueType&lt;bool&gt;(null) serializes as {"ignoreThisObject":"true"}, while
        /// true adds "value":true. The implicit conversion below always produces a wrapper that
        /// holds a value.
        /// </summary>
        public IgnoreObjectValueType(T? value = null)
        {
            Value = value;
        }

        [JsonProperty("ignoreThisObject")]
        public string IgnoreThisObject =>
            "true";

        [JsonProperty("value",
            NullValueHandling = NullValueHandling.Ignore)]
        public T? Value { get; set; }

        public string ToJson() => JsonConvert.SerializeObject(this);

        public static IgnoreObjectValueType<T> FromJson(string json) => JsonConvert.DeserializeObject<IgnoreObjectValueType<T>>(json);

        /// <summary>
        /// Wraps a plain value.
        /// </summary>
        public static implicit operator IgnoreObjectValueType<T>(T value) => new IgnoreObjectValueType<T>(value);
    }

    /// <summary>
    /// Typescript DTO Object SettingsWithGeneration.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/ConfigurablePropertyWebView", "SettingsWithGeneration")]
    internal class SettingsWithGeneration : IJsonable
    {
        /// <summary>
        /// generation is an int here and in UpdateEvent, but ErrorWithGeneration stores it as a
        /// double.
        /// </summary>
        public SettingsWithGeneration(int generation, string settings)
        {
            Generation = generation;
            Settings = settings;
        }

        [JsonProperty("generation")]
        public int Generation { get; set; }

        [JsonProperty("settings")]
        public string Settings { get; set; }

        public string ToJson() => JsonConvert.SerializeObject(this);

        public static SettingsWithGeneration FromJson(string json) => JsonConvert.DeserializeObject<SettingsWithGeneration>(json);
    }

    /// <summary>
    /// Typescript DTO Object SettingsWithUserAction.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/ConfigurablePropertyWebView", "SettingsWithUserAction")]
    internal class SettingsWithUserAction : SettingsWithGeneration, IJsonable
    {
        /// <summary>
        /// generation and settings go through the base constructor, so the JSON holds all three
        /// keys.
        /// </summary>
        public SettingsWithUserAction(UserActionOperation userAction, int generation, string settings)
            : base(generation, settings)
        {
            UserAction = userAction;
        }

        [JsonProperty("userAction")]
        public UserActionOperation UserAction { get; set; }

        /// <summary>
        /// new hides the base methods instead of overriding them. ToJson gives the same output
        /// either way, because SerializeObject uses the runtime type. The base FromJson, run on
        /// this JSON, returns a SettingsWithGeneration and loses userAction.
        /// </summary>
        new public string ToJson() => JsonConvert.SerializeObject(this);

        new public static SettingsWithUserAction FromJson(string json) => JsonConvert.DeserializeObject<SettingsWithUserAction>(json);
    }

    /// <summary>
    /// Typescript DTO Object UpdateEvent.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/ConfigurablePropertyWebView", "UpdateEvent")]
    internal class UpdateEvent : IJsonable
    {
        /// <summary>
        /// The event carries only the generation number and no settings payload.
        /// </summary>
        public UpdateEvent(int generation)
        {
            Generation = generation;
        }

        [JsonProperty("generation")]
        public int Generation { get; set; }

        public string ToJson() => JsonConvert.SerializeObject(this);

        public static UpdateEvent FromJson(string json) => JsonConvert.DeserializeObject<UpdateEvent>(json);
    }

    /// <summary>
    /// Typescript DTO Object ErrorEvent.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/ConfigurablePropertyWebView", "ErrorEvent")]
    internal class ErrorEvent : IJsonable
    {
        /// <summary>
        /// Neither property ignores nulls, so an array that was not supplied is written as JSON
        /// null.
        /// </summary>
        public ErrorEvent(string[] settings, Guid[] nodeIds)
        {
            Settings = settings;
            NodeIds = nodeIds;
        }

        [JsonProperty("settings")]
        public string[] Settings { get; set; }

        [JsonProperty("nodeIds")]
        public Guid[] NodeIds { get; set; }

        public string ToJson() => JsonConvert.SerializeObject(this);

        public static ErrorEvent FromJson(string json) => JsonConvert.DeserializeObject<ErrorEvent>(json);
    }

    /// <summary>
    /// Typescript DTO Object ErrorWithGeneration.
    /// </summary>
    [TypeScriptDto("Visuals/Configuration/ConfigurablePropertyWebView", "ErrorWithGeneration")]
    internal class ErrorWithGeneration : IJsonable
    {
        /// <summary>
        /// generation is a double here, and the ErrorEvent is nested as an object under the
        /// errorEvent key.
        /// </summary>
        public ErrorWithGeneration(double generation, ErrorEvent errorEvent)
        {
            Generation = generation;
            ErrorEvent = errorEvent;
        }

        [JsonProperty("generation")]
        public double Generation { get; set; }

        [JsonProperty("errorEvent")]
        public ErrorEvent ErrorEvent { get; set; }

        public string ToJson() => JsonConvert.SerializeObject(this);

        public static ErrorWithGeneration FromJson(string json) => JsonConvert.DeserializeObject<ErrorWithGeneration>(json);
    }
}
