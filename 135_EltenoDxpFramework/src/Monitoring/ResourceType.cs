using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Monitoring
{
	/// <summary>
	/// Serialized names are fixed by EnumMember strings, independent of the member names.
	/// </summary>
	enum ResourceType
	{
		/// <summary>
		/// a sha512 hash of the mods
		/// </summary>
		[EnumMember(Value = "ModsSha512")]
		ModsSha512 = 0,
		/// <summary>
		/// a data connector
		/// </summary>
		[EnumMember(Value = "Connector")]
		Connector = 1,
		/// <summary>
		/// the web player js API version
		/// </summary>
		[EnumMember(Value = "WebPlayerJSApiVersion")]
		WebPlayerJSApiVersion = 2
	}
}
