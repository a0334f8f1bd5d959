/*
 * Describes one input to prompt for, as JSON: a name, a ParameterInputType, a label, and an
 * optional description, enumEntries, value, integerLimits and error flag. Optional fields are
 * dropped from the output when null, so a minimal input serializes to just name, type and label.
 * FromJson rebuilds the nested EnumEntry and IntegerLimits objects through their constructors.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Actions.Dto
{
   [TypeScriptDto("Actions/InvokeExternalAction", "PromptInputSettings")]
   internal class PromptInputSettings: IJsonable
   {
      public PromptInputSettings(
         string name,
         ParameterInputType type,
         string label,
         string description = null,
         EnumEntry[] enumEntries = null,
         string value = null,
         IntegerLimits integerLimits = null,
         bool? error = null
      )
      {
         Name = name;
         Type = type;
         Label = label;
         Description = description;
         EnumEntries = enumEntries;
         Value = value;
         IntegerLimits = integerLimits;
         Error = error;
      }

      [JsonProperty("name")]
      public string Name { get; set; }

      [JsonProperty("type")]
      public ParameterInputType Type { get; set; }

      [JsonProperty("label")]
      public string Label { get; set; }

      [JsonProperty("description", NullValueHandling=NullValueHandling.Ignore)]
      public string Description { get; set; }

      [JsonProperty("enumEntries", NullValueHandling = NullValueHandling.Ignore)]
      public EnumEntry[] EnumEntries { get; set; }

      /// <summary>
      /// Value is a string whatever Type says; nothing here converts it to the kind of input that
      /// Type names.
      /// </summary>
      [JsonProperty("value", NullValueHandling = NullValueHandling.Ignore)]
      public string Value { get; set; }

      [JsonProperty("integerLimits", NullValueHandling = NullValueHandling.Ignore)]
      public IntegerLimits IntegerLimits { get; set; }

      /// <summary>
      /// Error is a nullable bool, so false is still written; only null leaves the key out.
      /// </summary>
      [JsonProperty("error", NullValueHandling = NullValueHandling.Ignore)]
      public bool? Error { get; set; }

      public string ToJson() => JsonConvert.SerializeObject( this );

      public static PromptInputSettings FromJson( string json ) => JsonConvert.DeserializeObject<PromptInputSettings>( json );
   }
}
