/*
 * Reads an optional XML cobranding configuration and answers branding queries from it. Any value
 * that is missing or unreadable falls back to a built-in resource. The constructor loads the XML
 * once and then parses an optional JSON preferences file that the XML names. After that, every
 * property queries the loaded document again by XPath on each call, so only the document and the
 * parsed preferences are kept. File names in the XML are resolved against the directory holding
 * the configuration file. A document with no root element means no cobranding, and every getter
 * then returns its default.
 */
using Elteno.Dxp.Shared;
using Elteno.Dxp.Internal.Diagnostics;
using System;
using System.Drawing;
using System.IO;
using System.Web;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using log4net;
using Newtonsoft.Json.Linq;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using ProductConstants = Elteno.Dxp.Internal.Utilities.ProductConstants;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	internal sealed class CobrandingService
	{
		/// <summary>
		/// Uses the platform separator, so on Windows this is CoBranding\. PathUrlPrefix below is
		/// the fixed forward-slash form used to build URLs.
		/// </summary>
		public static readonly string PathPrefix = string.Format("CoBranding{0}", Path.DirectorySeparatorChar);
		private static readonly ILog Logger = LogManager.GetLogger(typeof (CobrandingService));
		public const string PathUrlPrefix = "CoBranding/";
		public const string ResourceName = "cobranding.config";
		private readonly bool isCloudCobranding;

		/// <summary>
		/// The top-level JSON object from the defaultPreferences file. It stays null when no such
		/// file is configured, the file cannot be read, or its text is not a JSON object.
		/// </summary>
		private JObject preferenceObjects;

		/// <summary>
		/// The directory of the configuration file; every relative file name taken from the XML is
		/// combined with it. It is null when the service was built with a null path.
		/// </summary>
		private readonly string sourceConfigPath;

		/// <summary>
		/// Never null after construction. An empty document with no root element means cobranding
		/// is off.
		/// </summary>
		private XmlDocument config;

		/// <summary>
		/// Must stay equal to the literal prefix in the image regex of CustomLandingPageContent,
		/// because each match is replaced by this constant plus the captured path.
		/// </summary>
		private const string CustomizableLandingPageAppPathPlaceHolder = "/[%AppPath%]/";

		//The path is a path to the file on the local file system, rather than a URI.
		public CobrandingService(string coBrandingConfigPath, bool isCloudCobranding = false)
		{
			this.isCloudCobranding = isCloudCobranding;
			// Set before InitializeConfig runs, because loading the preferences file already
			// resolves its name against this directory.
			sourceConfigPath = Path.GetDirectoryName(coBrandingConfigPath);

			InitializeConfig(coBrandingConfigPath);
		}

		public static CobrandingService Create(ModulesService modulesService)
		{
			var configPath = modulesService.GetResourcePath(CobrandingService.ResourceName);
			// The cloud flag depends only on whether a module with this fixed id is registered,
			// not on anything in the XML.
			var isCloudCobranding = modulesService.GetModule(Guid.Parse("774074c5-f43f-4a2a-953e-b0a6f525db9b")) != null;
			return new CobrandingService(configPath, isCloudCobranding);
		}

		public bool IsCloudCobranding
		{
			get
			{
				return isCloudCobranding;
			}
		}

		/// <summary>
		/// True if cobranding has been enabled in this client
		/// </summary>
		public bool IsEnabled
		{
			get
			{
				// A missing, unreadable or malformed file all leave the empty document, so they
				// read as disabled rather than throwing.
				return config.DocumentElement != null;
			}
		}

		/// <summary>
		/// Client name
		/// </summary>
		public string ProductName
		{
			get
			{
				return GetStringFromXml("/cobranding/productName", ProductConstants.ProductNameStandard);
			}
		}

		/// <summary>
		/// Applies when IsEnabled is false. The product name with trademark symbol used if not cobranded.
		/// </summary>
		public string InstalledClientProductCaptionTrademarked
		{
			get
			{
				// When cobranding is enabled this is ProductName, which is the untrademarked
				// standard name if the XML has no productName element.
				return IsEnabled ? ProductName : ProductConstants.InstalledClientProductCaptionTrademarked;
			}
		}
		
		public string WebProductCaptionTrademarked
		{
			get
			{
				return IsEnabled ? ProductName : ProductConstants.WebProductCaptionTrademarked;
			}
		}

		public string ProductNameWeb 
		{
			get
			{
				return GetStringFromXml("/cobranding/productNameWeb", ProductConstants.ProductNameStandard);
			}
		}
		
		/// <summary>
		/// The image to use as the logo banner. The best image height is 60 pixels and the banner will be resized
		/// to this height. The banner background color should be white.
		/// </summary>
		public SfImage LogoBannerImage
		{
			get
			{
				// Loaded again on every call, so each read yields fresh image objects that the
				// caller owns.
				var defaultLogo = Properties.Resources.LogoBannerImage.ToImage(false).ValidateNotNull();
				// With no usable custom PNG, the fallback returns defaultLogo itself. Its height
				// then equals defaultLogo's height, so the else branch returns it unchanged.
				var customImage = GetImage("/cobranding/logoBanner", () =>
				{
					return defaultLogo;
				});

				// if customImage has a height greater to defaultLogo, upscale a new Image to preserve custom aspect ratio, but decrease size when on high-dpi screens
				if (customImage.Height > defaultLogo.Height)
				{
					// Scales to the default height and keeps the aspect ratio. For example, a
					// 300x120 custom image with a 60-pixel default gives 300*60/120 = 150, so
					// 150x60. Math.Max keeps the width at least 1: a 1x200 image would otherwise
					// give 60/200 = 0.
					SfBitmap resizedImage = new SfBitmap(Math.Max(1, customImage.Width * defaultLogo.Height / customImage.Height), defaultLogo.Height);
					using (SfGraphics graphics = SfGraphics.FromImage(resizedImage))
					{
						Rectangle rect = new Rectangle(0, 0, resizedImage.Width, resizedImage.Height);
						graphics.DrawImage(customImage, rect, new Rectangle(0, 0, customImage.Width, customImage.Height));
					}

					// Both source images are disposed, because only the new bitmap leaves the
					// getter.
					defaultLogo.Dispose();
					customImage.Dispose();

					return resizedImage;
				}
				else
				{					
					return customImage;
				}
			}
		}

		/// <summary>
		/// The image to use as the logo banner. The best image height is 60 pixels and the banner will be resized
		/// to this height. The banner background color should be white.
		/// The image is represented as a base64 string.
		/// </summary>
		public string? CustomizedLogoBannerImageAsPngOrNull
		{
			get
			{
				// The null fallback makes this return null whenever no custom PNG banner can be
				// loaded, instead of the default image. The using block disposes the custom image
				// on every path.
				using (SfImage? customImage = GetImage("/cobranding/logoBanner", () => null))
				{
					if (customImage == null)
					{
						return null;
					}

					// Loaded only so its height can be read for the scaling check; the finally
					// block disposes it on every path.
					var defaultLogo = Properties.Resources.LogoBannerImage.ToImage(false).ValidateNotNull();
					try
					{
						// if customImage has a height greater to defaultLogo, upscale a new Image to preserve custom aspect ratio, but decrease size when on high-dpi screens
						if (customImage.Height > defaultLogo.Height)
						{
							// Same scaling as LogoBannerImage. The resized bitmap lives only long
							// enough to be encoded, which is why the encoding happens inside the
							// using blocks.
							using (SfImage resized = new SfBitmap(Math.Max(1, customImage.Width * defaultLogo.Height / customImage.Height), defaultLogo.Height))
							using (SfGraphics graphics = SfGraphics.FromImage(resized))
							{
								Rectangle rect = new Rectangle(0, 0, resized.Width, resized.Height);
								graphics.DrawImage(customImage, rect, new Rectangle(0, 0, customImage.Width, customImage.Height));
								return resized.ToPngBase64String();
							}
						}
						else
						{
							return customImage.ToPngBase64String();
						}
					}
					finally
					{
						defaultLogo?.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Test on the introduction button shown in the welcome page.
		/// </summary>
		public string WelcomePageButtonText
		{
			get
			{
				return GetStringFromXml("/cobranding/welcomePage/introButton/text", Properties.Resources.WelcomePageIntroButtonText);
			}
		}

		/// <summary>
		/// URL for the introduction button shown in the welcome page.
		/// </summary>
		public string WelcomePageButtonUrl
		{
			get
			{
				return GetStringFromXml("/cobranding/welcomePage/introButton/url", Properties.Resources.WelcomePageIntroButtonUrl);
			}
		}

		/// <summary>
		/// The support text shown in the help menu. Is rendered in Html so it may contain html tags.
		/// </summary>
		public string SupportText
		{
			get
			{
				// The default is a localized format filled with the standard product name, never
				// with a cobranded name.
				var defaultSupportText = Localization.Format(Properties.Resources.HelpSupportFormat, ProductConstants.ProductNameStandard);
				// Line breaks are stripped from both the configured text and the default text.
				return RemoveNewLines(GetStringFromXml("/cobranding/support/text", defaultSupportText));
			}
		}

		/// <summary>
		/// The support text shown, in plain text, in the details, e.g. tracing, in S+ about box.
		/// Used if presentation mode is ALLBUTLOGO to set tool tips.
		/// </summary>
		public string SupportToolTipText
		{
			get
			{
				// Drops each ampersand that directly precedes non-whitespace, so &Help becomes
				// Help. An ampersand followed by whitespace or at the very end is kept.
				return Regex.Replace(SupportText, @"&(?<trail>\S+)", m => m.Groups["trail"].ToString());
			}
		}

		/// <summary>
		/// The community text shown in the help menu. Is rendered in Html so it may contain html tags.
		/// </summary>
		public string CommunityText
		{
			get
			{
				return RemoveNewLines(GetStringFromXml("/cobranding/community/text", Properties.Resources.CommunityText));
			}
		}

		/// <summary>
		/// The community url, where the community text should link to.
		/// </summary>
		public string CommunityUrl
		{
			get
			{
				return RemoveNewLines(GetStringFromXml("/cobranding/community/url", Properties.Resources.CommunityUrl));
			}
		}

		/// <summary>
		/// The about text shown in the help menu and in the about dialog. Is rendered in Html so it may contain html tags.
		/// </summary>
		public string AboutText
		{
			get
			{
				var defaultAboutText = Localization.Format(Properties.Resources.AboutCaptionFormat, ProductConstants.ProductNameStandard);
				var aboutText = GetStringFromXml("/cobranding/about", defaultAboutText);
				return RemoveNewLines(aboutText);
			}
		}

		/// <summary>
		///  The support url, where the support text should link to.
		/// </summary>
		public string SupportUrl
		{
			get
			{
				return GetStringFromXml("/cobranding/support/url", Properties.Resources.HelpSupportUrl);
			}
		}

		/// <summary>
		///  The company url, where the company logo etc should link to.
		/// </summary>
		public string CompanyUrl
		{
			get
			{
				return GetStringFromXml("/cobranding/companyUrl", Properties.Resources.HelpCompanyUrl);
			}
		}

		public string WebHeaderFileName
		{
			get
			{
				var file = GetStringFromXml("/cobranding/web/header", null);
				// Null both when cobranding is off and when no header is configured. Otherwise the
				// configured name gets the URL prefix, so header.htm becomes
				// CoBranding/header.htm.
				return file != null ? PathUrlPrefix + file : null;
			}
		}

		/// <summary>
		/// True if the cobranding client should show a watermark on all pages, indicating that it has
		/// been cobranded. The watermark is a reference to the original client name and only applies
		/// when installed client is cobranded.
		/// </summary>
		public bool ShowWatermark
		{
			get
			{
				if (config.DocumentElement != null)
				{
					try
					{
						// True exactly when a productName element exists. Other cobranded settings
						// on their own never turn the watermark on.
						if (config.DocumentElement.SelectSingleNode("/cobranding/productName") != null)
						{
							return true;
						}
					}
					catch (XPathException e)
					{
						LogDebug("XPath expression error", e);
					}
				}
				return false;
			}
		}

		/// <summary>
		/// Custom Landing page, if there is one. If it is null, the client should use the default one.
		/// </summary>
		public string CustomLandingPageContent
		{
			get
			{
				string customLandingPageContent;
				string filePath;

				// Null when no landingPage is configured or its file is missing. Exceptions from
				// File.ReadAllText on an existing file propagate to the caller.
				customLandingPageContent = this.TryGetFilePath("/cobranding/landingPage", out filePath) ? File.ReadAllText(filePath) : null;
				if (customLandingPageContent == null)
				{
					return null;
				}
				// Each match captures the text between the /[%AppPath%]/ placeholder and the next
				// quote. For example, src="/[%AppPath%]/img/logo.png" captures img/logo.png.
				MatchCollection imgMatches = Regex.Matches(customLandingPageContent, @"(?:\/\[%AppPath%]\/)(.*?)(?:""|')");
				for (int i = 0; i < imgMatches.Count; i++)
				{
					string customLandingPagePathSrc = imgMatches[i].Groups[1].Value;
					// The captured URL path becomes a backslash-separated path under the
					// configuration directory, so img/logo.png turns into img\logo.png.
					filePath = Path.Combine(this.sourceConfigPath, customLandingPagePathSrc.ReplaceOrdinal("/", @"\"));
					if (File.Exists(filePath))
					{
						// An existing file is inlined as a base64 data URI built from its
						// extension and bytes. Every occurrence of the placeholder plus this path
						// is replaced. References to missing files are left untouched.
						string content = "data:image/" + Path.GetExtension(filePath) + ";base64," + Convert.ToBase64String(File.ReadAllBytes(filePath));
						customLandingPageContent = customLandingPageContent.ReplaceOrdinal(CobrandingService.CustomizableLandingPageAppPathPlaceHolder + customLandingPagePathSrc, content);
					}
				}

				// Captures everything between <a and the next >, which is the attribute text of
				// each anchor.
				MatchCollection hrefMatches = Regex.Matches(customLandingPageContent, @"(?:<a)(.*?)(?:>)");
				for (int i = 0; i < hrefMatches.Count; i++)
				{
					string hrefString = hrefMatches[i].Groups[1].Value;
					string newHrefString = hrefString;
					// Any occurrence of the word target counts as having a target. Only a quoted
					// target whose value is not _blank is rewritten, and it becomes the unquoted
					// target=_blank.
					if (!newHrefString.ContainsOrdinal("target"))
					{
						newHrefString += @" target=""_blank""";
					}
					else
					{
						MatchCollection targetMatches = Regex.Matches(newHrefString, "(?:target=\"|target=')(.*?)(?:\"|')");
						if (targetMatches.Count != 0)
						{
							if (targetMatches[0].Groups[1].Value != "_blank")
							{
								newHrefString = newHrefString.ReplaceOrdinal(targetMatches[0].Value, "target=_blank");
							}
						}
					}

					// An empty href in either quote style becomes javascript:. For example, the
					// attribute text href="" first becomes href="" target="_blank", then
					// href="javascript:" target="_blank".
					if (newHrefString.ContainsOrdinal(@"href=""""")
					)
					{
						newHrefString = newHrefString.ReplaceOrdinal(@"href=""""", @"href=""javascript:""");
					}
					else if (newHrefString.ContainsOrdinal("href=''"))
					{
						newHrefString = newHrefString.ReplaceOrdinal("href=''", @"href=""javascript:""");
					}

					// Replaces every occurrence of the original attribute text in the whole page,
					// not only this match.
					customLandingPageContent = customLandingPageContent.ReplaceOrdinal(hrefString, newHrefString);
				}
				return customLandingPageContent;
			}
		}

		/// <summary>
		/// The image used as the side image on the login page.
		/// </summary>
		/// <value>The side image.</value>
		public SfImage SideBarImage
		{
			get
			{
				// Returns the configured PNG when it loads; otherwise it returns a new copy of the
				// built-in login image.
				return GetImage("/cobranding/loginPageSideImage",
					() => Properties.Resources.LoginSideImage.ToImage(false));
			}
		}

		/// <summary>
		/// Tries to get an absolute path to a file listed in a module package.
		/// </summary>
		/// <param name="relativeFilePath">Relative path to a file in a client module package.</param>
		/// <param name="packageFilePath">Absolute path to the specified file.</param>
		/// <returns>True if the file exists.</returns>
		public bool TryGetPackageFilePath(string relativeFilePath, out string packageFilePath)
		{
			// The out value stays null on every false return, unlike TryGetFilePath, which can
			// leave a path behind.
			packageFilePath = null;

			if (config.DocumentElement == null)
			{
				return false;
			}

			try
			{
				string full = Path.Combine(sourceConfigPath, relativeFilePath);

				string fileName = Path.GetFileName(full);

				// Refuses the package's module.xml and the cobranding configuration file itself by
				// file name, in any letter case.
				if ("module.xml".Equals(fileName, StringComparison.OrdinalIgnoreCase) ||
				    ResourceName.Equals(fileName, StringComparison.OrdinalIgnoreCase))
				{
					LogWarn("Invalid file name: " + fileName);
					return false;
				}

				// A path is only handed out when the file exists; a missing file is logged as a
				// warning and gives false.
				bool exists = File.Exists(full);
				if (!exists)
				{
					LogWarn("Could not find file: " + full);
				}
				else
				{
					packageFilePath = full;
				}
				return exists;
			
			}
			catch (ArgumentException e)
			{
				// An ArgumentException from the path calls, for example for illegal path
				// characters, is logged at debug level and reported as false.
				LogDebug("Incorrect relative path " + relativeFilePath, e);
			}
			return false;
		}

		/// <summary>
		/// Gets the custom logo banner path.
		/// </summary>
		/// <param name="logoBannerPath">The path to a file with the logo banner image.</param>
		/// <returns>True if the file exists.</returns>
		public bool TryGetLogoBannerPath(out string logoBannerPath)
		{
			return TryGetFilePath("/cobranding/logoBanner", out logoBannerPath);
		}

		public bool TryGetSideBarImagePath(out string sideBarImagePath)
		{
			return TryGetFilePath("/cobranding/loginPageSideImage", out sideBarImagePath);
		}

		/// <summary>
		/// Gets the content of the html page to be shown after an OAuth callback has been used to authenticate a user.
		/// </summary>
		/// <param name="hasError">True if there was an error and an error should be displayed on the page.</param>
		/// <returns>Html page containing a message and a logo.</returns>
		public string GetOAuthResponsePage(bool hasError)
		{
			// Passing null for both messages selects the built-in resource texts.
			return GetOAuthResponsePage(hasError, null, null);
		}

		/// <summary>
		/// Gets the content of the html page to be shown after an OAuth callback has been used to authenticate a user.
		/// </summary>
		/// <param name="hasError">True if there was an error and an error should be displayed on the page.</param>
		/// <param name="customErrorMessage">A customized text to be shown if hasError is true(default message otherwise).</param>
		/// <returns>Html page containing a message and a logo.</returns>
		public string GetOAuthResponsePage(bool hasError, string customErrorMessage)
		{
			return GetOAuthResponsePage(hasError, customErrorMessage, null);
		}

		/// <summary>
		/// Gets the content of the html page to be shown after an OAuth callback has been used to authenticate a user.
		/// </summary>
		/// <param name="hasError">True if there was an error and an error should be displayed on the page.</param>
		/// <param name="customErrorMessage">A customized text to be shown if hasError is true(default message otherwise).</param>
		/// <param name="customCloseMessage">A customized text to be shown that the browser window can be closed.</param>
		/// <returns>Html page containing a message and a logo.</returns>
		public string GetOAuthResponsePage(bool hasError, string customErrorMessage, string customCloseMessage)
		{
			using (SfImage faviconImage = Properties.Resources.OAuth2_favicon.ToImage(true).ValidateNotNull())
			{
				// The favicon is inlined as base64, and the image is disposed once it has been
				// encoded.
				string icon = faviconImage.ToPngBase64String();

				//handle custom error handling:
				string errorMessage = customErrorMessage ?? Properties.Resources.OAuth2_Authentication_Failed;
				string closeMessage = customCloseMessage ?? Properties.Resources.OAuth2_Authentication_WindowCanBeClosed;
				// The messages are inserted into HTML, so each newline becomes <BR/> to keep the
				// line breaks.
				errorMessage = errorMessage.Replace("\n", "<BR/>");
				closeMessage = closeMessage.Replace("\n", "<BR/>");

				// The custom error message replaces the success text only when hasError is true.
				// The close message is used in both cases. The ok and error images are switched on
				// or off through display styles.
				string page = Properties.Resources.OAuth2_Authentication_ResponseHtml
				   .ReplaceOrdinal("%%FavIcon%%", icon)
				   .ReplaceOrdinal("%%OAuth2_Authentication_Successful%%", hasError ? errorMessage : Properties.Resources.OAuth2_Authentication_Successful)
				   .ReplaceOrdinal("%%OAuth2_ResultImage_Ok_Style_Display%%", hasError ? "none" : "inline")
				   .ReplaceOrdinal("%%OAuth2_ResultImage_Error_Style_Display%%", hasError ? "inline" : "none")
				   .ReplaceOrdinal("%%OAuth2_Authentication_WindowCanBeClosed%%", closeMessage)
				   .ReplaceOrdinal("%%ProductCaption%%", this.ProductName);

				// Null when no custom PNG banner can be loaded. In that case the fallback branch
				// runs.
				string image = CustomizedLogoBannerImageAsPngOrNull;
				if (image != null)
				{
					page = page
						.ReplaceOrdinal("%%LogoBannerImage%%", image)
						.ReplaceOrdinal("%%OAuth2_CustomLogo_No_Style_Display%%", "none")
						.ReplaceOrdinal("%%OAuth2_CustomLogo_Yes_Style_Display%%", "inline");
				}
				else
				{
					// Without a custom logo, the image placeholder still gets a fixed inline
					// base64 value so no placeholder text remains. The default-logo block is shown
					// instead.
					page = page
						.ReplaceOrdinal("%%LogoBannerImage%%",
										"iVBORw0KGgoAAAANSUhEUgAAAAEAAAABAQMAAAAl21bKAAAABlBMVEUAAAD///+l2Z/dAAAACXBIWXMAABnVAAAZ1QG1aOuAAAAACklEQVQY02NgAAAAAgABmGNs1wAAAABJRU5ErkJggg==")
						.ReplaceOrdinal("%%OAuth2_CustomLogo_No_Style_Display%%", "inline")
						.ReplaceOrdinal("%%OAuth2_CustomLogo_Yes_Style_Display%%", "none");
				}

				return page;
			}
		}

		/// <summary>
		/// Gets a preference key, if it has been overridden via the defaultPreferences file.
		/// </summary>
		/// <param name="preferenceName">The name of the setting to get.</param>
		/// <param name="valueType">The type of the the value to get.</param>
		/// <returns>The preference value as an object.</returns>
		public object GetPreference(string preferenceName, Type valueType)
		{
			// Returns null when no preferences were loaded, which looks the same to the caller as
			// a key that is not present.
			if (this.preferenceObjects == null)
			{
				return null;
			}

			var token = this.preferenceObjects[preferenceName];
			if(token != null)
			{
				object value = null;
				try
				{
					// Conversion failures of the listed kinds are logged and give null; any other
					// exception propagates to the caller.
					value = token.ToObject(valueType);
				}
				catch (Exception e) when (e is ArgumentException || e is FormatException || e is InvalidCastException || e is OverflowException || e is Newtonsoft.Json.JsonException)
				{
					Logger.Error(Localization.Format("Could not parse the cobranding value for preference named {0} to the type {1}.", preferenceName, valueType.Name));
				}
				return value;
			}
			Internal.Diagnostics.TraceLogger.Trace(Logger, Localization.Format("Could not find a cobranding value for preference named {0}", preferenceName));
			return null;
		}

		private static string RemoveNewLines(string input)
		{
			// Removes every CR and LF, so CRLF pairs disappear too; a\r\nb becomes ab.
			return Regex.Replace(input, @"\n|\r|\r\n", string.Empty);
		}

		private static void LogWarn(string message)
		{
			Logger.Warn(message);
		}

		private static void LogWarn(string message, Exception e)
		{
			Logger.Warn(message, e);
		}

		private static void LogDebug(string message)
		{
			Logger.Debug(message);
		}

		private static void LogDebug(string message, Exception e)
		{
			Logger.Debug(message, e);
		}

		private void InitializeConfig(string configPath)
		{
			// Starts with an empty document whose XmlResolver is null. Any early return or load
			// failure therefore leaves a valid configuration that reads as disabled.
			config = new XmlDocument { XmlResolver = null };
			if (configPath == null)
			{
				// A null path also skips preference loading, so preferenceObjects stays null.
				return;
			}

			try
			{
				config = SafeXmlHelper.LoadXmlDocument(configPath);
			}
			catch (UnauthorizedAccessException e)
			{
				// in web it is more common that there are no configuration files for clients that are not cobranded
				// so this won't be an actual exception warranting an error log level.
				CobrandingService.LogWarn("Failed to load cobranding configuration from " + configPath, e);
			}
			catch (IOException e)
			{
				// in web it is more common that there are no configuration files for clients that are not cobranded
				// so this won't be an actual exception warranting an error log level.
				CobrandingService.LogWarn("Failed to load cobranding configuration from " + configPath, e);

			}
			catch (XmlException e)
			{
				CobrandingService.LogWarn("Failed to load cobranding configuration from " + configPath, e);
			}

			// Runs after load failures as well. With the empty document it finds no file and only
			// logs at debug level.
			this.InitPreferenceOverrides();
		}

		private string GetStringFromXml(string xpath, string defaultValue)
		{
			string value = null;
			// Returns the inner text of the first matching node. A disabled configuration, a
			// missing node or a bad XPath falls back to defaultValue, while an empty element
			// returns an empty string.
			if (this.config.DocumentElement != null)
			{
				try
				{
					XmlNode getStringFromNode = this.config.DocumentElement.SelectSingleNode(xpath);
					if (getStringFromNode != null)
					{
						value = getStringFromNode.InnerText;
					}
					else
					{
						LogDebug("Config file does not contain path: " + xpath);
					}
				}
				catch (XPathException e)
				{
					LogDebug("XPath expression error", e);
				}
			}

			return value ?? defaultValue;
		}

		/// <summary>
		/// Gets an Image from the specified xml xpath, belonging to the loaded cobranding config.
		/// </summary>
		private SfImage? GetImage(string xpath, [InstantHandle] Func<SfImage?> defaultImage)
		{
			string path;
			// Only PNG files are accepted. A file that loads in another format, or fails to load,
			// is logged, and then the fallback factory is invoked. The factory runs only on this
			// fallback path, so defaults are built only when needed.
			if (TryGetFilePath(xpath, out path))
			{
				SfImage? returnedImage;
				Exception? errorReturned;

				if (SfImage.TryCreateFromFile(path, out returnedImage, out errorReturned))
				{
					if (returnedImage.RawFormat.Equals(SfImageFormat.Png))
					{
						return returnedImage;
					}

					LogWarn("Image format is not recognized as png for image " + path);
				}
				else
				{
					LogWarn("Failed to load image " + path, errorReturned);
				}
			}

			return defaultImage();
		}

		private void InitPreferenceOverrides()
		{
			// Despite its name, the variable holds the file's text, not a path. An empty string
			// means no file is configured, the file is missing, or reading failed.
			var preferencesPath = GetTextFromFile("/cobranding/defaultPreferences");
			if (string.IsNullOrEmpty(preferencesPath))
			{
				LogDebug("No defaultPreferences file could be found.");
				return;
			}

			try
			{
				// Invalid JSON, or JSON that is not an object, is caught and leaves
				// preferenceObjects null.
				this.preferenceObjects = JObject.Parse(preferencesPath);
			}
			catch (Exception)
			{
				LogWarn("Parse error when trying to read defaultPreferences.");
			}
		}

		private string GetTextFromFile(string xpath)
		{
			string path;

			// Returns an empty string both when no file is configured and when reading fails. Read
			// errors are logged, not thrown.
			if (TryGetFilePath(xpath, out path))
			{
				try
				{
					return File.ReadAllText(path);
				}
				catch (Exception e)
				{
					LogWarn(Localization.Format("Exception when trying to read file {0}.", path), e);
				}
			}
			return string.Empty;
		}

		private bool TryGetFilePath(string xpath, out string path)
		{
			// On a false return, path is empty unless the node existed. In that case it holds the
			// combined path of the missing file.
			path = string.Empty;

			if (config.DocumentElement == null)
			{
				return false;
			}

			try
			{
				XmlNode node = config.DocumentElement.SelectSingleNode(xpath);

				if (node != null)
				{
					// InnerText is used as given, relative to the configuration directory. An
					// absolute value makes Path.Combine return that value unchanged.
					path = Path.Combine(sourceConfigPath, node.InnerText);

					var exists = File.Exists(path);

					if (!exists)
					{
						LogWarn("Could not find file " + path);
					}
					return exists;
				}

				LogDebug("Config file does not contain path: " + xpath);
			}
			catch (XPathException e)
			{
				LogDebug("XPath expression error", e);
			}
			return false;
		}
	}
}
