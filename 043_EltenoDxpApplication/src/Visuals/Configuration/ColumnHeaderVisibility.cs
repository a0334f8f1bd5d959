/*
 * Header visibility for a graphical table, serialized by name. The values are implicit, so ShowAll
 * = 0, HideFirst = 1 and HideAll = 2 depend on member order.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Properties/GraphicalTableHeader", "ColumnHeaderVisibility")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum ColumnHeaderVisibility
	{
		[EnumMember(Value = nameof(ShowAll))]
		ShowAll,

		[EnumMember(Value = nameof(HideFirst))]
		HideFirst,

		[EnumMember(Value = nameof(HideAll))]
		HideAll
	}
}
