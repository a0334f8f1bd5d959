/*
 * Help provider that sends a fixed set of help file names to a web page and all other names to a
 * file located through the modules service. Setting HelpNamespace resolves an optional culture
 * prefix and picks the URL template. SetHelpKeyword and GetHelpKeyword then rewrite the base
 * namespace to a web URL for the keyword. ShowHelp either calls Windows Forms help or opens the
 * web URL after a 200 ms pause. Static fields shared by every instance hold that pause state.
 * Initialize supplies the modules service; until it is called, names are used as given.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Loader
{
	/// <summary>
	/// Wrapper to the HelpProvider to have some more control over how help are handle by Elteno.
	/// </summary>
	[EltenoInternalAttribute]
	[ToolboxItem(false)]
	public sealed class DxpHelpProvider : HelpProvider
	{
		/// <summary>
		/// Null until Initialize runs, and ResolveNameSpace then returns the name unchanged.
		/// </summary>
		private static ModulesService modulesService;
		/// <summary>
		/// Set only by ResolveNameSpace; it is non-empty just for the listed help files and
		/// switches the class to web mode.
		/// </summary>
		private string oneHelpUrlTemplate;
		private string culture;
		private string baseHelpNameSpaceString;

		private static ILog Log
		{
			get { return LogManager.GetLogger(typeof(DxpHelpProvider)); }
		}


		internal static void Initialize(ModulesService modulesService)
		{
			Robustness.ValidateArgumentNotNull("modulesService", modulesService);
			DxpHelpProvider.modulesService = modulesService;
		}

		/// <summary>
		/// Get or set the current help namespace (see HelpNamespace in base class), if the 
		/// string contains a language culture (i.e de-DE), this culture will be used 
		/// by the help provider. The language culture given as mainculture/subculture 
		/// will have precedence of the current thread culture.
		/// </summary>
		public override string HelpNamespace
		{
			set
			{
				string culture;
				base.HelpNamespace = this.ResolveNameSpace(value, false, out culture);

				// For "de-DE/elteno.help.client.chm" the culture is "de-DE"; with no prefix the
				// current UI culture is used.
				this.culture = culture ?? LocalizationService.CurrentUICulture.Name;

				// The raw value is kept so SetInvariantHelpNamespace can resolve it again.
				this.baseHelpNameSpaceString = value;
			}
			get
			{
				return base.HelpNamespace;
			}
		}

		/// <summary>
		/// Static, so a ShowHelp call on any instance cancels the pending one of another.
		/// </summary>
		private static CancellationTokenSource cancellationTokenSource;
		private static string helpTopicToShow;

		public override void SetHelpKeyword(Control ctl, string keyword)
		{
			// Stored before the base call so a later HelpNamespace assignment can build the URL
			// for this keyword.
			this.currentKeyword = keyword;

			base.SetHelpKeyword(ctl, keyword);

			string url;
			bool isHelpUrlSet = this.TryBuildWebHelpUrl(keyword, out url);
			if (isHelpUrlSet)
			{
				// Writes the base property directly, which skips the override and keeps the
				// template and culture as they are.
				base.HelpNamespace = url;
			}
		}

		public override string GetHelpKeyword(Control ctl)
		{
			string keyword = base.GetHelpKeyword(ctl);

			string url;
			bool isHelpUrlSet = this.TryBuildWebHelpUrl(keyword, out url);
			if (isHelpUrlSet)
			{
				base.HelpNamespace = url;
			}

			return keyword;
		}

		private bool TryBuildWebHelpUrl(string keyword, out string url)
		{
			if (!String.IsNullOrEmpty(this.oneHelpUrlTemplate))
			{
				// A short version of "5.2" becomes "5-2" and fills {0}; the culture fills {1} and
				// the keyword {2}.
				string shortVersion = ProductConstants.ProductShortVersion.Replace(".", "-");
				url = String.Format(oneHelpUrlTemplate ?? string.Empty, shortVersion, this.culture, keyword);

				Uri uri;
				bool validUri = Uri.TryCreate(url, UriKind.Absolute, out uri);
				// If either check fails, url is set to null and the method returns false.
				if (validUri && uri.IsWellFormedOriginalString())
				{
					url = uri.AbsoluteUri;
					return true;
				}
			}

			url = null;
			return false;
		}

		private string currentKeyword;
		private const string DefaultTopic = "5001000";

		public void ShowHelp(Control control)
		{
			// Besides reading the keyword, this call also points the base namespace at the web
			// URL.
			string keyword = GetHelpKeyword(control);
			if (String.IsNullOrEmpty(oneHelpUrlTemplate))
			{
				try
				{
					Help.ShowHelp(control, HelpNamespace, GetHelpNavigator(control), keyword);
				}
				catch (Exception ex)
				{
					var formattedHelpNameSpaceRef = HelpNamespace ?? "null";
					Log.Error("Unexpected error showing help (" + formattedHelpNameSpaceRef + "). " + ex.Message + ".");
				}

				return;
			}

			// Each call replaces and cancels the previous delay, so only the last call within 200
			// ms opens a page.
			var newCancellationTokenSource = new CancellationTokenSource();
			CancellationTokenSource oldCancellationTokenSource = Interlocked.Exchange(ref cancellationTokenSource, newCancellationTokenSource);
			if (oldCancellationTokenSource != null)
			{
				oldCancellationTokenSource.Cancel();
			}

			var previousHelpTopic = Interlocked.Exchange(ref helpTopicToShow, keyword);
			// The default topic does not displace a specific one: "1234" pending, then "5001000",
			// leaves "1234" to be shown.
			if (keyword == DefaultTopic && !String.IsNullOrEmpty(previousHelpTopic) && previousHelpTopic != DefaultTopic)
			{
				Interlocked.Exchange(ref helpTopicToShow, previousHelpTopic);
			}

			// Runs on the thread pool; a cancelled delay ends here without opening anything.
			Task.Delay(200, newCancellationTokenSource.Token).ContinueWith(task =>
			{
				if (task.IsCanceled)
				{
					return;
				}

				// Taking the topic and clearing it means each pending topic opens at most once.
				var topic = Interlocked.Exchange(ref helpTopicToShow, null);
				string url;
				if (!String.IsNullOrEmpty(topic) && this.TryBuildWebHelpUrl(topic, out url))
				{
					Process.Start(url);
				}
			}, TaskScheduler.Default);
		}

		[Obsolete("Is this method needed or can it be removed?")]
		public void SetInvariantHelpNamespace()
		{
			string culture;
			base.HelpNamespace = this.ResolveNameSpace(this.baseHelpNameSpaceString, true, out culture);
			// Sets the culture to en-US even if the stored namespace had a culture prefix.
			this.culture = "en-US";
		}

		private static string GetUrlTemplate(string baseUrl)
		{
			string urlTemplate = null;
			if (baseUrl == "elteno.help.client.chm" ||
				baseUrl == "elteno.help.admin.chm" ||
				baseUrl == "ts.qual.chm")
			{
				urlTemplate = "https://docs.example/users-guide-{0}/{1}/index.html?context={2}";
			}

			// Null for every other name, which keeps the provider in local-file mode.
			return urlTemplate;
		}

		private string ResolveNameSpace(string baseUrl, bool invariant, out string specifiedCulture)
		{
			// Matches a culture such as "en-US", then a slash, then a name with no whitespace.
			var cultureRegex = new Regex("^([a-z]{2}-[A-Z]{2})\\/(\\S+)$");
			var match = cultureRegex.Match(baseUrl ?? String.Empty);
			if (match.Success)
			{
				specifiedCulture = match.Groups[1].Value;
				baseUrl = match.Groups[2].Value;
			}
			else
			{
				specifiedCulture = null;
			}

			this.oneHelpUrlTemplate = GetUrlTemplate(baseUrl);
			if (!string.IsNullOrEmpty(this.oneHelpUrlTemplate))
			{
				string url;
				if (!string.IsNullOrEmpty(this.currentKeyword) && this.TryBuildWebHelpUrl(this.currentKeyword, out url))
				{
					return url;
				}

				// Null until a keyword is known; SetHelpKeyword sets the URL later.
				return null;
			}

			if (modulesService == null)
			{
				return baseUrl;
			}

			if (String.IsNullOrEmpty(baseUrl))
			{
				return null;
			}

			string path;
			if (invariant)
			{
				path = modulesService.GetInvariantResourcePath(baseUrl);
			}
			else
			{
				path = modulesService.GetResourcePath(baseUrl);
			}

			// Falls back to the plain name when the modules service finds no path.
			return path ?? baseUrl;
		}
	}
}
