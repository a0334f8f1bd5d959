/*
 * Named compression levels for cabinet archives, from none to maximum.
 */
namespace Elteno.Dxp.Deployment
{
	internal enum CabCompressionLevel
	{
		None = 0,
		Min = 1,
		Normal = 6,
		Max = 10
	}
}
