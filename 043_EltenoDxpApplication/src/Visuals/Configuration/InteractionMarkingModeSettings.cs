/*
 * Marking shapes for interaction mode, serialized as "Rectangle", "Lasso" or "Circle". The
 * explicit values 0 to 2 make Rectangle what an unset field holds.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
    [TypeScriptDto("Visuals/Configuration/Properties/InteractionMode", "InteractionMarkingModeSettings")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum InteractionMarkingModeSettings
	{
		[EnumMember(Value = nameof(Rectangle))]
		Rectangle = 0,

		[EnumMember(Value = nameof(Lasso))]
		Lasso = 1,

		[EnumMember(Value = nameof(Circle))]
		Circle = 2
	}
}
