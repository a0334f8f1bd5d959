/*
 * Line option for empty values, written as "Continuous" (0) or "BreakOnEmpty" (1). The JSON
 * carries the names, not the numbers.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Properties/BreakLineEmptyVal", "BreakLineOption")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum BreakLineOption
	{
		[EnumMember(Value = nameof(Continuous))]
		Continuous = 0,

		[EnumMember(Value = nameof(BreakOnEmpty))]
		BreakOnEmpty = 1
	}
}
