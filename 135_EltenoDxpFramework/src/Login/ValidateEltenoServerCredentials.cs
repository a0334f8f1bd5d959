/*
 * Checks a user name and password, with error text returned through errors.
 */
namespace Elteno.Dxp.Framework.Login
{
	delegate bool ValidateEltenoServerCredentials(string userName, string password, out string errors);
}
