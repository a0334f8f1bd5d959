/*
 * Holds optional integer bounds that PromptInputSettings carries in its IntegerLimits property,
 * converted to and from JSON.
 */
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Actions.Dto
{
   [TypeScriptDto( "Actions/InvokeExternalAction", "IntegerLimits" )]
   internal class IntegerLimits: IJsonable
   {
      public IntegerLimits(
         int? maximum = null,
         int? minimum = null
      )
      {
         Maximum = maximum;
         Minimum = minimum;
      }

      /// <summary>
      /// A null bound is left out of the JSON, so new IntegerLimits(maximum: 10) serializes to
      /// {"maximum":10}, and a missing key reads back as null.
      /// </summary>
      [JsonProperty( "maximum", NullValueHandling = NullValueHandling.Ignore )]
      public int? Maximum { get; set; }

      [JsonProperty( "minimum", NullValueHandling = NullValueHandling.Ignore )]
      public int? Minimum { get; set; }

      public string ToJson() => JsonConvert.SerializeObject( this );

      public static IntegerLimits FromJson( string json ) => JsonConvert.DeserializeObject<IntegerLimits>( json );
   }
}
