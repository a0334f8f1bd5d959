/*
 * Describes services and their parameters as JSON objects. MeshService holds ten strings, an
 * authentication flag and an array of MeshServiceParameter. Each MeshServiceParameter extends
 * MeshServiceBaseParameter with a location and an optional element schema. The base class carries
 * a name, description, required flag and type, plus optional constraints whose keys match JSON
 * Schema validation keyword names. Every type round-trips through Newtonsoft.Json: ToJson writes
 * the object together with its nested arrays, and FromJson rebuilds them through each type's
 * constructor, pairing JSON keys with constructor parameter names.
 */
using System;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Actions.Dto
{
   [TypeScriptDto("Actions/MeshChooser", "MeshService")]
   internal class MeshService: IJsonable
   {
      /// <summary>
      /// FromJson also goes through this constructor. A key missing from the JSON reaches it as
      /// null or false, so deserialization does not fail on a missing field but leaves that field
      /// unset.
      /// </summary>
      public MeshService(
         string gsbc,
         string serviceId,
         string title,
         string path,
         string method,
         string description,
         string baseUrl,
         string basePath,
         MeshServiceParameter[] parameters,
         bool requiresAuthentication,
         string issuerUrl,
         string meshChooserResult
      )
      {
         Gsbc = gsbc;
         ServiceId = serviceId;
         Title = title;
         Path = path;
         Method = method;
         Description = description;
         BaseUrl = baseUrl;
         BasePath = basePath;
         Parameters = parameters;
         RequiresAuthentication = requiresAuthentication;
         IssuerUrl = issuerUrl;
         MeshChooserResult = meshChooserResult;
      }

      /// <summary>
      /// No property of MeshService ignores nulls, so a null string or a null parameters array is
      /// written as an explicit null key instead of being dropped.
      /// </summary>
      [JsonProperty("gsbc")]
      public string Gsbc { get; set; }

      [JsonProperty("serviceId")]
      public string ServiceId { get; set; }

      [JsonProperty("title")]
      public string Title { get; set; }

      [JsonProperty("path")]
      public string Path { get; set; }

      [JsonProperty("method")]
      public string Method { get; set; }

      [JsonProperty("description")]
      public string Description { get; set; }

      [JsonProperty("baseUrl")]
      public string BaseUrl { get; set; }

      [JsonProperty("basePath")]
      public string BasePath { get; set; }

      /// <summary>
      /// Elements read back are built with the MeshServiceParameter constructor, so their
      /// parameterIn and items keys are restored along with the base fields.
      /// </summary>
      [JsonProperty("parameters")]
      public MeshServiceParameter[] Parameters { get; set; }

      [JsonProperty("requiresAuthentication")]
      public bool RequiresAuthentication { get; set; }

      [JsonProperty("issuerUrl")]
      public string IssuerUrl { get; set; }

      [JsonProperty("meshChooserResult")]
      public string MeshChooserResult { get; set; }

      public string ToJson() => JsonConvert.SerializeObject( this );

      public static MeshService FromJson( string json ) => JsonConvert.DeserializeObject<MeshService>( json );
   }


   [TypeScriptDto("Actions/MeshChooser", "MeshServiceBaseParameter")]
   internal class MeshServiceBaseParameter: IJsonable
   {
      /// <summary>
      /// Only name, description, required and type are mandatory. Every constraint defaults to null
      /// and so stays out of the JSON. Nothing ties the enum arrays or bounds to Type, so any
      /// combination is stored and written exactly as given.
      /// </summary>
      public MeshServiceBaseParameter(
         string name,
         string description,
         bool required,
         MeshServiceParameterType type,
         string[] stringEnum = null,
         double[] numberEnum = null,
         int[] integerEnum = null,
         bool[] booleanEnum = null,
         double? multipleOf = null,
         double? maximum = null,
         bool? exclusiveMaximum = null,
         double? minimum = null,
         bool? exclusiveMinimum = null,
         int? maxLength = null,
         int? minLength = null,
         string pattern = null,
         int? minItems = null,
         int? maxItems = null,
         bool? uniqueItems = null
      )
      {
         Name = name;
         Description = description;
         Required = required;
         Type = type;
         StringEnum = stringEnum;
         NumberEnum = numberEnum;
         IntegerEnum = integerEnum;
         BooleanEnum = booleanEnum;
         MultipleOf = multipleOf;
         Maximum = maximum;
         ExclusiveMaximum = exclusiveMaximum;
         Minimum = minimum;
         ExclusiveMinimum = exclusiveMinimum;
         MaxLength = maxLength;
         MinLength = minLength;
         Pattern = pattern;
         MinItems = minItems;
         MaxItems = maxItems;
         UniqueItems = uniqueItems;
      }

      /// <summary>
      /// These four keys have no null handling and are always written, even when name or
      /// description is null.
      /// </summary>
      [Newtonsoft.Json.JsonProperty( "name" )]
      public string Name { get; set; }

      [Newtonsoft.Json.JsonProperty( "description" )]
      public string Description { get; set; }

      [Newtonsoft.Json.JsonProperty( "required" )]
      public bool Required { get; set; }

      [JsonProperty( "type" )]
      public MeshServiceParameterType Type { get; set; }

      /// <summary>
      /// Each enum array is left out when null but written when empty, so an empty stringEnum
      /// appears as "stringEnum":[] in the output.
      /// </summary>
      [JsonProperty( "stringEnum", NullValueHandling = NullValueHandling.Ignore )]
      public string[] StringEnum { get; set; }

      [JsonProperty( "numberEnum", NullValueHandling = NullValueHandling.Ignore )]
      public double[] NumberEnum { get; set; }

      [JsonProperty( "integerEnum", NullValueHandling = NullValueHandling.Ignore )]
      public int[] IntegerEnum { get; set; }

      [JsonProperty( "booleanEnum", NullValueHandling = NullValueHandling.Ignore )]
      public bool[] BooleanEnum { get; set; }

      [JsonProperty( "multipleOf", NullValueHandling = NullValueHandling.Ignore )]
      public double? MultipleOf { get; set; }

      /// <summary>
      /// A bound and its exclusive flag are separate keys. Maximum 10 with exclusiveMaximum true
      /// writes "maximum":10.0,"exclusiveMaximum":true, while maximum 10 alone writes only
      /// "maximum":10.0 and leaves the flag out.
      /// </summary>
      [JsonProperty( "maximum", NullValueHandling = NullValueHandling.Ignore )]
      public double? Maximum { get; set; }

      [JsonProperty( "exclusiveMaximum", NullValueHandling = NullValueHandling.Ignore )]
      public bool? ExclusiveMaximum { get; set; }

      [JsonProperty( "minimum", NullValueHandling = NullValueHandling.Ignore )]
      public double? Minimum { get; set; }

      [JsonProperty( "exclusiveMinimum", NullValueHandling = NullValueHandling.Ignore )]
      public bool? ExclusiveMinimum { get; set; }

      [JsonProperty( "maxLength", NullValueHandling = NullValueHandling.Ignore )]
      public int? MaxLength { get; set; }

      [JsonProperty( "minLength", NullValueHandling = NullValueHandling.Ignore )]
      public int? MinLength { get; set; }

      [JsonProperty( "pattern", NullValueHandling = NullValueHandling.Ignore )]
      public string Pattern { get; set; }

      [JsonProperty( "minItems", NullValueHandling = NullValueHandling.Ignore )]
      public int? MinItems { get; set; }

      [JsonProperty( "maxItems", NullValueHandling = NullValueHandling.Ignore )]
      public int? MaxItems { get; set; }

      [JsonProperty( "uniqueItems", NullValueHandling = NullValueHandling.Ignore )]
      public bool? UniqueItems { get; set; }

      public string ToJson() => JsonConvert.SerializeObject( this );

      public static MeshServiceBaseParameter FromJson( string json ) => JsonConvert.DeserializeObject<MeshServiceBaseParameter>( json );
   }


   /// <summary>
   /// Items is typed as the base class, so elements read back through FromJson are
   /// MeshServiceBaseParameter objects without parameterIn or items of their own. A round trip
   /// therefore keeps only one level of nested schema.
   /// </summary>
   [TypeScriptDto( "Actions/MeshChooser", "MeshServiceParameter" )]
   internal class MeshServiceParameter: MeshServiceBaseParameter, IJsonable
   {
      /// <summary>
      /// parameterIn comes first and items follows type, so the argument order differs from the
      /// base constructor. The other values are passed to base unchanged.
      /// </summary>
      public MeshServiceParameter(
         MeshServiceParameterLocation parameterIn,
         string name,
         string description,
         bool required,
         MeshServiceParameterType type,
         MeshServiceBaseParameter[] items = null,
         string[] stringEnum = null,
         double[] numberEnum = null,
         int[] integerEnum = null,
         bool[] booleanEnum = null,
         double? multipleOf = null,
         double? maximum = null,
         bool? exclusiveMaximum = null,
         double? minimum = null,
         bool? exclusiveMinimum = null,
         int? maxLength = null,
         int? minLength = null,
         string pattern = null,
         int? minItems = null,
         int? maxItems = null,
         bool? uniqueItems = null
      ): base( name, description, required, type, 
         stringEnum, numberEnum, integerEnum, booleanEnum, multipleOf,
         maximum, exclusiveMaximum, minimum, exclusiveMinimum, maxLength,
         minLength, pattern, minItems, maxItems, uniqueItems )
      {
         ParameterIn = parameterIn;
         Items = items;
      }

      [JsonProperty( "parameterIn" )]
      public MeshServiceParameterLocation ParameterIn { get; set; }

      [JsonProperty( "items", NullValueHandling = NullValueHandling.Ignore )]
      public MeshServiceBaseParameter[] Items { get; set; }

      /// <summary>
      /// These declarations hide the inherited pair. SerializeObject works from the runtime type,
      /// so either ToJson writes the subclass keys, while only this FromJson yields a
      /// MeshServiceParameter with parameterIn and items.
      /// </summary>
      public string ToJson() => JsonConvert.SerializeObject( this );

      public static MeshServiceParameter FromJson( string json ) => JsonConvert.DeserializeObject<MeshServiceParameter>( json );
   }
}
