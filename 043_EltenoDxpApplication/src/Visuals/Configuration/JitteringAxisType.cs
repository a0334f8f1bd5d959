/*
 * Jittering axes whose JSON text is lowercase: X is written "x", Y "y" and Z "z"; the numeric
 * values are 0 to 2.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Properties/Jittering", "JitteringAxisType")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum JitteringAxisType
	{
		[EnumMember(Value = "x")]
		X = 0,

		[EnumMember(Value = "y")]
		Y = 1,

		[EnumMember(Value = "z")]
		Z = 2
	}
}
