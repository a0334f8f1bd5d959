/*
 * Column matching types, serialized by member name, with explicit values 0 to 3. Default is 3, so
 * it is not the zero value that a fresh variable of this type holds; AddMatching is.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Properties/Data", "ColumnMatchingType")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum ColumnMatchingType
	{
		[EnumMember(Value = nameof(AddMatching))]
		AddMatching = 0,

		[EnumMember(Value = nameof(SelectMatching))]
		SelectMatching = 1,

		[EnumMember(Value = nameof(ExpressionCanNotBeMatched))]
		ExpressionCanNotBeMatched = 2,

		[EnumMember(Value = nameof(Default))]
		Default = 3
	}
}
