using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;
using System.Runtime.Serialization;

namespace Elteno.Dxp.Data.SortOrderDialog
{
	/// <summary>
	/// The domain model for the different values of the ListSortproperty type.
	/// </summary>
	[TypeScriptDto("Data/SortOrderDialog", "SortChoice")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum SortChoice
	{
		/// <summary>
		/// List is sorted by value ascending.
		/// </summary>
		[EnumMember(Value = "Standard")]
		Standard,

		/// <summary>
		/// List is sorted by influence descending.
		/// </summary>
		[EnumMember(Value = "Natural")]
		Natural,

		/// <summary>
		/// List is neither sorted on value ascending nor on influence descending.
		/// </summary>
		[EnumMember(Value = "Custom")]
		Custom,
	}
}
