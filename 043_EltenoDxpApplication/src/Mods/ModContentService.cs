/*
 * Serves mod web content to the web view under the /elteno/wp/mods/ prefix. A URL is split into a
 * hash and a resource path. The hash either names the global resources (the API script, the font
 * stylesheet and the content loader page) or a mod definition registered earlier under that key.
 * Registrations are reference counted, so a definition stays served while any registration holds
 * it, and one lock guards every dictionary access. Each response also returns
 * Content-Security-Policy headers, which are specific to the mod when a mod file is served.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Mods {
	internal class ModContentService {

		/// <summary>
		/// Number of current registrations per key. A key is present here exactly when it is
		/// present in modDefinitions.
		/// </summary>
		private readonly Dictionary<string, int> modDefinitionReferenceCounters = new Dictionary<string, int>();
		private readonly Dictionary<string, ModDefinition> modDefinitions = new Dictionary<string, ModDefinition>();
		/// <summary>
		/// Guards both dictionaries; every read and write of them takes this lock.
		/// </summary>
		private readonly object refLock = new object();
		/// <summary>
		/// The path splits on '/' into "", "elteno", "wp", "mods" and then the hash, so the hash
		/// is part 4.
		/// </summary>
		const int HashPos = 4;

		public static string ApiPath => "elteno/elteno-api.js";
		public static string LoaderPath => "elteno/content-loader.html";
		public static string FontCssPath => "elteno/fonts.css";
		
		public static string UrlPrefix => "/elteno/wp/mods/";

		protected string[] GetAllModDefinitionKeys() {
			lock (refLock) {
				// Returns a copy, so callers can enumerate it without holding the lock.
				return modDefinitions.Keys.ToArray();
			}
		}

		public virtual void RegisterAllModResources() {
		}

		private static bool TryGetGlobalResource(string hash, string resource, out HttpContent content) {
			// A global resource is a spfire script or css. Not a resource in a mod.
			if (hash != WebViewResources.GlobalModResourcesHash) {
				content = null;
				return false;
			}

			if (resource.EndsWith(ApiPath)) {
				content = GetEltenoApiJs();
				return true;
			}

			if (resource.EndsWith(FontCssPath)) {
				content = GetEltenoFontCss();
				return true;
			}
			if (resource.EndsWith(LoaderPath)) {
				content = GetLoaderHtml();
				return true;
			}

			content = null;
			return false;
		}

		public HttpContent GetResource(string hash, string resource, out string[] responseHeaders) {
			// Defaults to headers without a mod, so global resources and misses get the policy with
			// no external resources while sandboxing is on.
			responseHeaders = ModContentSecurityPolicyHeader.Create();
			if (TryGetGlobalResource(hash, resource, out var content)) {
				return content;
			}
			ModDefinition modDef;
			lock (refLock) {
				// Only the lookup runs under the lock; reading the file from the definition
				// happens after it is released.
				if (!modDefinitions.TryGetValue(hash, out modDef)) {
					return null;
				}
			}
			if (modDef.TryGetFileEntry(resource, out var entry)) {
				// A file found in the mod replaces the default headers with ones that add the
				// mod's external resources.
				responseHeaders = ModContentSecurityPolicyHeader.Create(modDef);
				return new HttpContent(entry.ContentType, entry.Data);
			}
			return null;
		}

		/// <summary>
		/// Default implementation keeps track of the number of mod usages (Mod in a Mod Visualization). Each mod has its own
		/// content url with its own set of (slightly different) content security policy headers.
		/// </summary>
		/// <returns>Whether this was the first reference to this mod</returns>
		public virtual bool RegisterModDefinition(string modDefinitionKey, ModDefinition modDefinition) {
			lock (refLock) {
				// A repeated key only raises the count, and the definition passed with it is
				// ignored, so the first one stays. For example, two registrations give a count of
				// 2.
				if (modDefinitionReferenceCounters.ContainsKey(modDefinitionKey)) {
					modDefinitionReferenceCounters[modDefinitionKey] = modDefinitionReferenceCounters[modDefinitionKey] + 1;
					return false;
				}
				modDefinitionReferenceCounters[modDefinitionKey] = 1;
				modDefinitions[modDefinitionKey] = modDefinition;
				return true;
			}
		}

		public bool TryGetResource(
			string urlAbsolutePath, out HttpContent content, out string[] responseHeaders) {
			responseHeaders = null;
			content = null;

			// Paths outside the prefix return false with both outputs null; the comparison ignores
			// case.
			if (!urlAbsolutePath.StartsWith(UrlPrefix, StringComparison.OrdinalIgnoreCase)) {
				return false;
			}

			if (TryParseModUrl(urlAbsolutePath, out string extensionHash, out string resource)) {
				content = GetResource(extensionHash, resource, out responseHeaders);
			}
			if (content != null) {
				Log.DebugFormat("Mod resource for {0} with hash {1} and response headers {2}", resource, extensionHash, string.Join("; ", responseHeaders ?? Array.Empty<string>()));
			} else {
				Log.DebugFormat("No Mod resource for {0}", urlAbsolutePath);
			}

			return content != null;
		}

		public virtual bool UnregisterModDefinition(string modDefinitionKey) {
			int i;
			lock (refLock) {
				// With a count above 1, only the count drops. With a count of 1, or a key never
				// registered, both entries are removed and true is returned. For example,
				// registering twice and then unregistering twice returns false, then true.
				if (modDefinitionReferenceCounters.TryGetValue(modDefinitionKey, out i) && i > 1) {
					modDefinitionReferenceCounters[modDefinitionKey] = modDefinitionReferenceCounters[modDefinitionKey] - 1;
					return false;
				}
				modDefinitionReferenceCounters.Remove(modDefinitionKey);
				modDefinitions.Remove(modDefinitionKey);
				return true;
			}
		}

		private static HttpContent GetEltenoApiJs() {
			// When the helper finds that folder, the script is read from disk; otherwise the
			// embedded resource stream is used. GetLoaderHtml follows the same pattern.
			if (InternalIOUtilities.TryGetSourceCheckoutRootFolder(@"build\elteno-api", out var path)) {
				var filePath = Path.Combine(path, "elteno-api.js");
				return new HttpContent("application/javascript", File.ReadAllBytes(filePath));
			} else {
				var stream = WebViewResources.JavaScriptModApi;
				return new HttpContent("application/javascript",
					Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length) );
			}
		}

		private static HttpContent GetLoaderHtml() {
			if (InternalIOUtilities.TryGetSourceCheckoutRootFolder(@"build\elteno-api", out var path)) {
				var filePath = Path.Combine(path, "content-loader.html");
				return new HttpContent("text/html", File.ReadAllBytes(filePath));
			} else {
				var stream = WebViewResources.ContentLoaderHtml;
				return new HttpContent("text/html",
					Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length));
			}
		}

		private static HttpContent GetEltenoFontCss() {
			var stream = WebViewResources.CustomWebViewFonts;
			return new HttpContent("text/css",
				Encoding.UTF8.GetString(stream.GetBuffer(), 0, (int)stream.Length));
		}

		private static bool TryParseModUrl(string fullPath, out string hash, out string resource) {
			if (fullPath.StartsWith(UrlPrefix, StringComparison.OrdinalIgnoreCase)) {
				var parts = fullPath.Split('/');
				hash = parts[HashPos];
				// Everything after the hash is rejoined and URL-decoded. For example,
				// "/elteno/wp/mods/abc/lib/a%20b.js" gives hash "abc" and resource "lib/a b.js".
				resource = HttpUtility.UrlDecode(String.Join("/", parts.Skip(HashPos + 1)));
				if (string.IsNullOrEmpty(resource)) {
					// An empty remainder, as in "/elteno/wp/mods/abc/" or "/elteno/wp/mods/abc",
					// means the mod's index page.
					resource = "index.html";
				}
				return true;
			}
			hash = null;
			resource = null;
			return false;
		}

		static readonly log4net.ILog Log = log4net.LogManager.GetLogger(typeof(ModContentService));
	}
}
