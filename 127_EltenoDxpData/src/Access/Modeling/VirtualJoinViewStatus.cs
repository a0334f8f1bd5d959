/*
 * Health of a virtual join view, ranging from valid through having warnings to broken.
 */
namespace Elteno.Dxp.Data.Access.Modeling
{
	internal enum VirtualJoinViewStatus
	{
		Valid,
		HasWarnings,
		Broken
	}
}
