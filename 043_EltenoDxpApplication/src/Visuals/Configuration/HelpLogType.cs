/*
 * Help-tooltip log kinds whose JSON text differs from their names: Read is "read", ReadMoreClicked
 * is "read more clicked".
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Components/HelpTooltip", "HelpLogType")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum HelpLogType
	{
		[EnumMember(Value = "read")]
		Read = 0,

		[EnumMember(Value = "read more clicked")]
		ReadMoreClicked = 1
	}
}
