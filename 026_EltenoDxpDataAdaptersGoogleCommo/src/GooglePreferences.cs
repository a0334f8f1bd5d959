/*
 * Persists Google authentication preferences under the Google Authentication subcategory,
 * persistence version 1.0.
 */
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Data.Adapters.GoogleCommon
{
	[PersistenceVersion(1, 0)]
	internal sealed class GooglePreferences : GoogleAuthenticationPreferences
	{
		protected override string SubCategoryName => "Google Authentication";
	}
}
