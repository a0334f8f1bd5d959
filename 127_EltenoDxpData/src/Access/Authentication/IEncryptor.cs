/*
 * Pairs string encryption with a TryDecrypt whose bool result tells whether a decrypted value was
 * produced.
 */
namespace Elteno.Dxp.Data.Access.Authentication
{
	internal interface IEncryptor
	{
		string Encrypt(string unencryptedValue);
		bool TryDecrypt(string encryptedValue, out string decryptedValue);
	}
}
