/*
 * Gridline kinds, serialized through their EnumMember text, with explicit values 0 to 4.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Properties/Gridlines", "GridlineType")]
	[JsonConverter(typeof(StringEnumConverter))]
	internal enum GridlineType
	{
		[EnumMember(Value = nameof(X))]
		X = 0,

		[EnumMember(Value = nameof(Y))]
		Y = 1,

		[EnumMember(Value = nameof(Z))]
		Z = 2,

		/// <summary>
		/// Unlike the others, the JSON text here contains a space: YNear is written "Y Near" and
		/// YFar "Y Far".
		/// </summary>
		[EnumMember(Value = "Y Near")]
		YNear = 3,

		[EnumMember(Value = "Y Far")]
		YFar = 4
	}
}
