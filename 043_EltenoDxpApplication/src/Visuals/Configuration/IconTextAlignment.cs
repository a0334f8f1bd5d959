/*
 * Icon alignment values, serialized by name as "Left", "Center" or "Right", with explicit numbers
 * 0, 1 and 2.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Properties/IconAlignment", "IconTextAlignment")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum IconTextAlignment
	{
		[EnumMember(Value = nameof(Left))]
		Left = 0,

		[EnumMember(Value = nameof(Center))]
		Center = 1,

		[EnumMember(Value = nameof(Right))]
		Right = 2
	}
}
