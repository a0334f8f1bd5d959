/*
 * Carries name and value string pairs as JSON. Each PromptedValue holds one pair, and
 * PromptedValues wraps them in an array under the key values.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Actions.Dto
{
   [TypeScriptDto( "Actions/InvokeExternalAction", "PromptedValue" )]
   internal class PromptedValue: IJsonable
   {
      public PromptedValue(
         string name,
         string value
      )
      {
         Name = name;
         Value = value;
      }

      [JsonProperty( "name" )]
      public string Name { get; set; }

      [JsonProperty( "value" )]
      public string Value { get; set; }

      public string ToJson() => JsonConvert.SerializeObject( this );

      public static PromptedValue FromJson( string json ) => JsonConvert.DeserializeObject<PromptedValue>( json );
   }

   [TypeScriptDto( "Actions/InvokeExternalAction", "PromptedValues" )]
   internal class PromptedValues : IJsonable
   {
      /// <summary>
      /// The array is kept as passed. Nothing checks for duplicate or null names, and a null array
      /// serializes as "values":null because nulls are not ignored.
      /// </summary>
      public PromptedValues( PromptedValue[] values )
      {
         Values = values;
      }

      [JsonProperty( "values" )]
      public PromptedValue[] Values { get; set; }

      public string ToJson() => JsonConvert.SerializeObject( this );

      public static PromptedValues FromJson( string json ) => JsonConvert.DeserializeObject<PromptedValues>( json );
   }
}
