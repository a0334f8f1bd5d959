using System.Linq;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Web.Mods
{
	/// <summary>
	/// Reads a svg image from a mod.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class ModSvgIcon
	{
		/// <summary>
		/// Tries to read a svg-image from mod card data.
		/// This method will take effect if <paramref name="method"/> is "GetModSvg"
		/// otherwise it will return null.
		/// </summary>
		/// <param name="method"> String specifying a method, should be "GetModSvg" for this method to do anything. </param>
		/// <param name="args"> Bundle-serialized arguments specifying which mod to find. </param>
		/// <param name="modCards"> A collection of mod cards to search in.</param>
		public static SvgReadResult WebViewRead(string method, string args, params IModCardData[] modCards)
		{
			// Null cards are dropped so the hash lookup further down never calls into a null card.
			return WebViewRead(method, args, null, null, null, modCards.Where(mc => mc != null));
		}

		/// <summary>
		/// Tries to read a svg-image from library mod card data.
		/// This method will take effect if <paramref name="method"/> is "GetModSvg"
		/// otherwise it will return null.
		/// </summary>
		/// <param name="method">
		/// String specifying a method, should be "GetModSvg" for this method to do anything.
		/// </param>
		/// <param name="args">Bundle-serialized arguments specifying which mod to find.</param>
		/// <param name="libraryMods">The library mods to search in.</param>
		public static SvgReadResult WebViewRead(string method, string args, ILibraryMods libraryMods)
		{
			return WebViewRead(method, args, null, libraryMods, null, null);
		}

		/// <summary>
		/// Tries to read a svg-image from installed mod data.
		/// This method will take effect if <paramref name="method"/> is "GetModSvg"
		/// otherwise it will return null.
		/// </summary>
		/// <param name="method">String specifying a method, should be "GetModSvg" for this method to do anything. </param>
		/// <param name="args">Bundle-serialized arguments specifying which mod to find.</param>
		/// <param name="installedMods">A collection of installed mods to search in.</param>
		/// <param name="readFromDocument">Method for reading from document. </param>
		public static SvgReadResult WebViewRead(string method, string args, InstalledMods installedMods, System.Func<string, ModDefinition> readFromDocument)
		{
			return WebViewRead(method, args, installedMods, null, readFromDocument, null);
		}


		private static SvgReadResult WebViewRead(string method, string args, InstalledMods installedMods, ILibraryMods libraryMods, System.Func<string, ModDefinition> readFromDocument, System.Collections.Generic.IEnumerable<IModCardData> modCards)
		{
			// Any other method name returns null rather than an empty result, which lets callers
			// tell "not handled" apart from "no icon".
			if (!"GetModSvg".Equals(method, System.StringComparison.Ordinal))
			{
				return null;
			}

			var modSvgArgs = JsonBundle.Deserialize(args);
			var id = modSvgArgs.GetString("modId");

			if (modSvgArgs.ContainsKey("location"))
			{
				// When the value cannot be read as a location, Installed is used as the fallback.
				var location = modSvgArgs.GetEnumValue("location", ModLocation.Installed);
				switch (location)
				{
					case ModLocation.Installed:
						if (installedMods != null && installedMods.TryGet(id, out var installedMod))
						{
							// If the installed mod has no definition this returns null rather than
							// an empty result.
							return installedMod.Definition?.GetSvgIcon();
						}
						break;
					case ModLocation.Document:
						// A document lookup never falls through to the card search; a missing
						// reader or definition yields an empty result.
						return readFromDocument?.Invoke(id)?.GetSvgIcon() ?? new SvgReadResult(null);
					case ModLocation.Library:
						// A libraryId that is not a valid Guid is skipped, and the search then
						// continues with the cards.
						if (libraryMods != null && System.Guid.TryParse(modSvgArgs.GetString("libraryId"), out var libraryGuid)
												&& libraryMods.TryGetSvgIcon(libraryGuid, out var result))
						{
							return result;
						}
						break;
				}
			}

			// Cards are matched on an ordinal hash comparison, and the first match wins. This
			// search also runs when no location is given, or when an installed or library lookup
			// finds nothing.
			var selectedModCard = modCards?.FirstOrDefault(card => card.GetMetadata().Hash.EqualsOrdinal(modSvgArgs.GetString("modHash")));
			if (selectedModCard != null)
			{
				return selectedModCard.GetSvgIcon();
			}

			// An empty result is returned when no source produced an icon.
			return new SvgReadResult(null);
		}
	}
}
