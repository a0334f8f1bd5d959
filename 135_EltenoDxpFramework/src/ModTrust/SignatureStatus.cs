/*
 * Signature states a mod can have; SignatureBytesTrustSignature reports Invalid when verification
 * yields no verified signature.
 */
namespace Elteno.Dxp.Framework.ModTrust
{
	internal enum SignatureStatus
	{
		Signed,
		Unsigned,
		Invalid,
		Unknown
	}
}
