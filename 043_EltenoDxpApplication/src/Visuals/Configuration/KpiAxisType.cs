/*
 * KPI axis kinds, serialized by name as "Time" (0) or "Tile" (1); renaming a member changes its
 * JSON text.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Properties/Axis/Axis", "KpiAxisType")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum KpiAxisType
	{
		[EnumMember(Value = nameof(Time))]
		Time = 0,

		[EnumMember(Value = nameof(Tile))]
		Tile = 1
	}
}
