/*
 * Identifies which axis's formatting is being addressed. StringEnumConverter writes each member as
 * its EnumMember text, which here is always the member name through nameof.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Properties/Axis/Formatting", "AxisFormattingKey")]
	[JsonConverter(typeof(StringEnumConverter))]
	enum AxisFormattingKey
	{
		/// <summary>
		/// Renaming a member changes its JSON text, since nameof follows the new name; the explicit
		/// numbers 0 to 5 stay fixed.
		/// </summary>
		[EnumMember(Value = nameof(XAxisFormatting))]
		XAxisFormatting = 0,

		[EnumMember(Value = nameof(YAxisFormatting))]
		YAxisFormatting = 1,

		[EnumMember(Value = nameof(YAxisDualFormatting))]
		YAxisDualFormatting = 2,

		[EnumMember(Value = nameof(ZAxisFormatting))]
		ZAxisFormatting = 3,

		[EnumMember(Value = nameof(KpiYAxisFormatting))]
		KpiYAxisFormatting = 4,

		[EnumMember(Value = nameof(KpiComparativeAxisFormatting))]
		KpiComparativeAxisFormatting = 5
	}
}
