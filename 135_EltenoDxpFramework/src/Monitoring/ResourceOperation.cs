/*
 * Add or Remove of a resource, serialized under the same names.
 */
using System.Runtime.Serialization;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.Monitoring
{
	enum ResourceOperation
	{
		[EnumMember(Value = "Add")]
		Add = 0,
		[EnumMember(Value = "Remove")]
		Remove
	}
}
