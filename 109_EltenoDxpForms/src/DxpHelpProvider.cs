using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms
{
	/// <summary>
	/// A helpprovider that handles invariant helppages in opt files. if url is invariant the similar url will be resolved in the locales folder.
	/// Example: "localhelp:///tools/resources/draw.htm" will be displayed in a window titled "用語集 - 描画" if the current language is ja-JP.
	/// </summary>
	[EltenoInternal]
	[ToolboxItem(false)]
	public sealed class DxpHelpProvider : HelpProvider
	{
		private static ModulesService modulesService;
		private string baseHelpNameSpaceString;

		/// <summary>
		/// Set ModulesService
		/// </summary>
		public static void Initialize(ModulesService modulesService)
		{
			Robustness.ValidateArgumentNotNull("modulesService", modulesService);

			DxpHelpProvider.modulesService = modulesService;
		}

		/// <summary>
		/// Overrides to always return locale url resolved of the string setted.
		/// </summary>
		public override string HelpNamespace
		{
			get
			{
				return base.HelpNamespace;
			}
			set
			{
				// The given value is kept unresolved so SetInvariantHelpNamespace can later
				// resolve it again in invariant mode.
				base.HelpNamespace = ResolveUrl(value, false);
				baseHelpNameSpaceString = value;
			}
		}

		/// <summary>
		/// Explicitly set current context help.
		/// </summary>
		/// <param name="control">in what context the help should be displayed</param>
		public void ShowHelp(Control control)
		{
			Help.ShowHelp(control, HelpNamespace, GetHelpNavigator(control), GetHelpKeyword(control));
		}

		/// <summary>
		/// Changes the helpmodule namespace to resolve in invariant mode.
		/// </summary>
		public void SetInvariantHelpNamespace()
		{
			// If HelpNamespace was never set, the stored string is null; with a ModulesService
			// present this gives null.
			base.HelpNamespace = ResolveUrl(baseHelpNameSpaceString, true);
		}

		private static string ResolveUrl(string url, bool invariant)
		{
			// Before Initialize is called, URLs pass through unchanged.
			if (modulesService == null)
			{
				return url;
			}

			if (string.IsNullOrEmpty(url))
			{
				// Null and empty both give null once a ModulesService is set.
				return null;
			}

			string resourcePath = invariant
				? modulesService.GetInvariantResourcePath(url)
				: modulesService.GetResourcePath(url);

			// Falls back to the URL as given when no resource path is found.
			return resourcePath ?? url;
		}
	}
}
