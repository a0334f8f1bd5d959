/*
 * Scale identifiers, serialized by name with explicit values 0 to 5. XY = 0 is also the value an
 * unset field of this type holds.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Properties/Axis/IndividualScalesAccordion", "GeneralScaleIdentifier")]
	[JsonConverter(typeof(StringEnumConverter))]
	enum GeneralScaleIdentifier
	{
		[EnumMember(Value = nameof(XY))]
		XY = 0,

		[EnumMember(Value = nameof(Far))]
		Far = 1,

		[EnumMember(Value = nameof(Near))]
		Near = 2,

		[EnumMember(Value = nameof(DefaultColor))]
		DefaultColor = 3,

		[EnumMember(Value = nameof(DefaultTrellis))]
		DefaultTrellis = 4,

		[EnumMember(Value = nameof(DefaultLine))]
		DefaultLine = 5
	}
}
