/*
 * Describes a list of named arguments as JSON. Each Argument pairs a name with an
 * ArgumentValueType and a string value, and GetArgumentsResult wraps them in an array under the
 * key arguments. Serializing the wrapper writes each argument as a nested object, and FromJson on
 * the wrapper rebuilds the whole array in one call through the constructors.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Actions.Dto
{
   [TypeScriptDto( "Actions/InvokeExternalAction", "Argument" )]
   internal class Argument : IJsonable
   {
      public Argument(
         string name,
         ArgumentValueType valueType,
         string value
      )
      {
         Name = name;
         ValueType = valueType;
         Value = value;
      }

      [JsonProperty( "name" )]
      public string Name { get; set; }

      [JsonProperty( "valueType" )]
      public ArgumentValueType ValueType { get; set; }

      [JsonProperty( "value" )]
      public string Value { get; set; }

      public string ToJson() => JsonConvert.SerializeObject( this );

      public static Argument FromJson( string json ) => JsonConvert.DeserializeObject<Argument>( json );
   }

   [TypeScriptDto( "Actions/InvokeExternalAction", "GetArgumentsResult" )]
   internal class GetArgumentsResult : IJsonable
   {
      public GetArgumentsResult(
         Argument[] arguments
      )
      {
         // The array is stored as given, not copied. No null handling is set, so a null array is
         // written as "arguments":null rather than left out.
         Arguments = arguments;
      }

      [JsonProperty( "arguments" )]
      public Argument[] Arguments { get; set; }

      public string ToJson() => JsonConvert.SerializeObject( this );

      public static GetArgumentsResult FromJson( string json ) => JsonConvert.DeserializeObject<GetArgumentsResult>( json );
   }
}
