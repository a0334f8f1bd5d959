/*
 * Zoom-slider axis choice, written to JSON as "X", "Y" or "Z"; the numbers are implicit, 0 to 2.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Properties/ZoomSlider", "AxisType")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum AxisType
	{
		[EnumMember(Value = nameof(X))]
		X,

		[EnumMember(Value = nameof(Y))]
		Y,

		[EnumMember(Value = nameof(Z))]
		Z
	}
}
