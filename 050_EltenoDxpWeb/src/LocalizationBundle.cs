using System.Collections;
using System.Globalization;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web
{
	/// <summary>
	/// Fills the localization bundle of the web client with the texts of the web controls.
	/// </summary>
	internal static class LocalizationBundle
	{
		/// <summary>
		/// Adds every text of <see cref="WebControlResources"/> to the bundle under its resource
		/// name, in the culture the resources are set to, or else the current UI culture.
		/// </summary>
		/// <param name="bundle">The bundle of localization resources sent to the client.</param>
		internal static void Populate(JsonBundle bundle)
		{
			var culture = WebControlResources.Culture ?? CultureInfo.CurrentUICulture;
			var resourceSet = WebControlResources.ResourceManager.GetResourceSet(culture, true, true);
			if (resourceSet == null)
			{
				return;
			}

			foreach (DictionaryEntry entry in resourceSet)
			{
				if (entry.Value is string text)
				{
					bundle[(string)entry.Key] = text;
				}
			}
		}
	}
}
