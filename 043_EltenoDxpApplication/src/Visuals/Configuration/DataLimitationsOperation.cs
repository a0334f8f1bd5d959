/*
 * Add or remove operation on data limitations, written as "AddLimitation" or "RemoveLimitation" in
 * JSON; the values 0 and 1 are explicit.
 */
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Configuration
{
	[TypeScriptDto("Visuals/Configuration/Properties/DataLimitations", "DataLimitationsOperation")]
	[JsonConverter(typeof(StringEnumConverter))]
	enum DataLimitationsOperation
	{
        [EnumMember(Value = nameof(AddLimitation))]
		AddLimitation = 0,

        [EnumMember(Value = nameof(RemoveLimitation))]
		RemoveLimitation = 1
	}
}
