/*
 * Keys for axis trays, written by StringEnumConverter as their member names (CardHeader,
 * TrellisRow, and so on), with explicit values 0 to 6 fixing the numeric form.
 * IConfigurableProperty.GetAxes keys its dictionary by these values.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Components/AxisTray", "AxisTrayKey")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum AxisTrayKey
	{
		[EnumMember(Value = nameof(CardHeader))]
		CardHeader = 0,

		[EnumMember(Value = nameof(TrellisRow))]
		TrellisRow = 1,

		[EnumMember(Value = nameof(TrellisColumn))]
		TrellisColumn = 2,

		[EnumMember(Value = nameof(TrellisPage))]
		TrellisPage = 3,

		[EnumMember(Value = nameof(TrellisPanel))]
		TrellisPanel = 4,

		[EnumMember(Value = nameof(LineConnection))]
		LineConnection = 5,

		[EnumMember(Value = nameof(LineOrder))]
		LineOrder = 6
	}
}
