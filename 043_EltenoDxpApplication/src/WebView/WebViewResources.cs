using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;


namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Service that provides resources needed by all WebViews.
	/// </summary>
	internal sealed class WebViewResources : ReadOnlyService
	{
		private static readonly object GlobalModResourceHashLock = new object();
		private static string globalModResourcesHash;
		/// <summary>
		/// The built-in texts are always added first. Registered callbacks run after them and can
		/// overwrite keys.
		/// </summary>
		private readonly List<Action<JsonBundle>> bundleCallbacks = new List<Action<JsonBundle>>{PopulateResourcesBundle}; // always have a default value in our bundles.

		/// <summary>
		/// (Compressed) Stream of WebView Css resource.
		/// </summary>
		public static MemoryStream WebViewCss
		{
			get { return GetEmbeddedResourceBytes("Elteno.Dxp.Application.WebView.Resources.WebView.css.compressed"); }
		}

		/// <summary>
		/// (Compressed) Stream of WebView JavaScript resource.
		/// </summary>
		public static MemoryStream WebViewJavaScript
		{
			get { return GetEmbeddedResourceBytes("Elteno.Dxp.Application.WebView.Resources.WebView.js.compressed"); }
		}

		/// <summary>
		/// (Compressed) Stream of Javascript Mod Api resource.
		/// </summary>
		public static MemoryStream JavaScriptModApi
		{
			get { return GetEmbeddedResourceBytes("Elteno.Dxp.Application.WebView.Resources.elteno-api.js.compressed"); }
		}

		/// <summary>
		/// (Compressed) Stream of Content Loader Html resource.
		/// </summary>
		public static MemoryStream ContentLoaderHtml
		{
			get { return GetEmbeddedResourceBytes("Elteno.Dxp.Application.WebView.Resources.content-loader.html.compressed"); }
		}

		/// <summary>
		/// Gets a hash representing all of the global mod resources (Javascript files, css files, etc)
		/// </summary>
		public static string GlobalModResourcesHash
		{
			get
			{
				lock (GlobalModResourceHashLock)
				{
					// Computed once per process under the lock, then cached. The embedded
					// resources cannot change while the process runs.
					if (globalModResourcesHash == null)
					{
						byte[] javaScriptModApi = JavaScriptModApi.ToArray();
						byte[] customWebViewFonts = CustomWebViewFonts.ToArray();
						byte[] contentLoaderHtml = ContentLoaderHtml.ToArray();

						// Concatenate the byte buffers corresponding to each item and use that to calculate the combined hash.
						using (var hashAlgorithmProvider = Cryptography.CreateHashAlgorithmProvider(Cryptography.HashAlgorithmType.Md5))
						{
							globalModResourcesHash =
								hashAlgorithmProvider.ComputeHash(javaScriptModApi.Concat(customWebViewFonts).Concat(contentLoaderHtml).ToArray()).AsUrlFriendlyBase64String().Substring(0, 20);
						}
					}
				}

				return globalModResourcesHash;
			}
		}

		// WebView Css Fonts files
		/// <summary>
		/// Gets (Compressed) Stream of a Css file that contains references to Custom WebView fonts.
		/// </summary>
		public static MemoryStream CustomWebViewFonts
		{
			get { return GetEmbeddedResourceBytes("Elteno.Dxp.Application.WebView.Resources.Fonts.css.compressed"); }
		}

		/// <summary>
		/// Writes the localization resources to a script builder.
		/// </summary>
		/// <param name="scriptBuilder">The script builder to which the resources will be written.</param>
		public void InitializeLocalizationResources(StringBuilder scriptBuilder)
		{
			// Callbacks run in registration order into one bundle. When keys collide, the last
			// writer wins.
			ValidateReadingAllowed();

			JsonBundle resourceBundle = new JsonBundle();
			foreach (Action<JsonBundle> bundleCallback in bundleCallbacks)
			{
				bundleCallback(resourceBundle);
			}
			scriptBuilder.AppendFormat("Elteno.registerNameSpace('Localization.resources',{0});", resourceBundle.ToJson());

			JsonBundle colorBundle = new JsonBundle()
				.Add("ColorPalette", ColorPalette.ToBundles(ColorPalette.PaletteColors))
				.Add("MarkingColorPalette", ColorPalette.ToBundles(ColorPalette.MarkingPaletteColors));
			scriptBuilder.AppendFormat("Elteno.registerNameSpace('Colors',{0});", colorBundle.ToJson());
		}

		/// <summary>
		/// Registers a callback to be executed when localization resources are initialized.
		/// </summary>
		/// <param name="action">The callback that will update resources.</param>
		public void RegisterLocalizationResourceCallback(Action<JsonBundle> action)
		{
			// Only allowed while the service still accepts changes, so callbacks must be
			// registered before it becomes read-only.
			ValidateModificationAllowed();

			bundleCallbacks.Add(action);
		}

		private static readonly string dirSeparator = string.Format("{0}", System.IO.Path.DirectorySeparatorChar);

		private static MemoryStream GetEmbeddedResourceBytes(string name)
		{
			// A null stream here, meaning the resource name was not found, makes CopyTo throw.
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(name))
			{
				var memoryStream = new ChunkedMemoryStream();
				stream.CopyTo(memoryStream);
				// The position is rewound so that callers read from the start.
				memoryStream.Position = 0;
				return memoryStream;
			}
		}

		private static void PopulateResourcesBundle(JsonBundle bundle)
		{
			// dock panel
			bundle["DockPanel"] = Resources.DockPanel;

			// filter panel
			bundle["ClosePanel"] = Resources.Close;
			bundle["FilterPanelTypeToSearch"] = Resources.FilterPanelTypeToSearch;
			bundle["FilterPanelReset"] = Resources.FilterPanelReset;
			bundle["ListBoxFilterTypeToSearch"] = Resources.ListBoxFilterTypeToSearch;
			bundle["ListBoxFilterClickToSearch"] = Resources.ListBoxFilterClickToSearch;
			bundle["IncludeEmptyValues"] = Resources.RangeFilterIncludeEmpty;
			bundle["HierarchyFilterNoNodes"] = Resources.HierarchyFilterNoNodes;
			bundle["ColumnFilterTruncated"] = Resources.ColumnFilterTruncated;

			// Day and month names follow the UI culture, but the first day of the week follows the
			// formatting culture. The two can differ.
			bundle["DayNames"] = CultureInfo.CurrentUICulture.DateTimeFormat.AbbreviatedDayNames;
			bundle["ShortDayNames"] = CultureInfo.CurrentUICulture.DateTimeFormat.ShortestDayNames;
			bundle["MonthNames"] = CultureInfo.CurrentUICulture.DateTimeFormat.MonthNames;
			bundle["FirstDayOfWeek"] = (int)CultureInfo.CurrentCulture.DateTimeFormat.FirstDayOfWeek;

			// data panel
			bundle["DataPanelEmptySearchText"] = Resources.DataPanelEmptySearchText;
			bundle["DataPanelTableListBoxTitle"] = Resources.DataPanelTableListBoxTitle;
			bundle["DataPanelMeasureGroupListBoxTitle"] = Resources.DataPanelMeasureGroupListBoxTitle;
			bundle["DataPanelRelatedDimensionListBoxTitle"] = Resources.DataPanelDimensionListBoxTitle;
			bundle["DataPanelRelationalTableListBoxTitle"] = Resources.DataPanelRelationalTableListBoxTitle;
			bundle["DataPanelColumnListBoxTitle"] = Resources.DataPanelColumnListBoxTitle;
			bundle["DataPanelColumnCategoryAll"] = Resources.DataPanelColumnCategoryAll;
		}
	}
}
