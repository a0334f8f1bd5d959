/*
 * Lists the three choices for where adapter credentials are kept: not saved, saved in the
 * analysis, or taken from a profile.
 */
namespace Elteno.Dxp.Data.Access.Adapters
{
	internal enum CredentialsPersistenceOption
	{
		DontSave,
		SaveInAnalysis,
		UseProfile
	}
}
