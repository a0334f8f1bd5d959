/*
 * Axis actions exchanged as JSON strings. Each EnumMember uses nameof, so the string matches the
 * member name: SetScaleType is written as "SetScaleType", not as 1.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Properties/Axis/AxisActions", "AxisOperation")]
	[JsonConverter(typeof(StringEnumConverter))]
	enum AxisOperation
	{
		[EnumMember(Value = nameof(SetScalePosition))]
		SetScalePosition = 0,

		[EnumMember(Value = nameof(SetScaleType))]
		SetScaleType = 1,

		[EnumMember(Value = nameof(SetScaleConfiguration))]
		SetScaleConfiguration = 2,

		[EnumMember(Value = nameof(ResetScaleConfiguration))]
		ResetScaleConfiguration = 3,

		/// <summary>
		/// Explicit values 0 to 4 keep the numeric form stable if members are reordered.
		/// </summary>
		[EnumMember(Value = nameof(SetLabelRenderingOperation))]
		SetLabelRenderingOperation = 4
	}
}
