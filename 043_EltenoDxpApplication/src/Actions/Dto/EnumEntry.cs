/*
 * Holds one entry of the enumEntries list used by PromptInputSettings: a value string and a valid
 * flag, converted to and from JSON under the keys value and valid.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Actions.Dto
{
   [TypeScriptDto( "Actions/InvokeExternalAction", "EnumEntry" )]
   internal class EnumEntry: IJsonable
   {
      public EnumEntry(
         string value,
         bool valid
      )
      {
         Value = value;
         Valid = valid;
      }

      [JsonProperty( "value" )]
      public string Value { get; set; }

      [JsonProperty( "valid" )]
      public bool Valid { get; set; }

      public string ToJson() => JsonConvert.SerializeObject( this );

      public static EnumEntry FromJson( string json ) => JsonConvert.DeserializeObject<EnumEntry>( json );
   }
}
