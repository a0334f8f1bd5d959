using Elteno.Dxp.Shared;
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Services;
using Elteno.Dxp.Framework.Library;

namespace Elteno.Dxp.Framework.Library
{
	/// <summary>
	/// Class for parsing, validating and providing features based on MelbeNo Link.
	/// </summary>
	internal class MelbeNoLink
	{
		/// <summary>
		/// Link type of the link. A certain type may require certain parameters
		/// to be present.
		/// </summary>
		internal enum LinkType
		{
			Unknown = 0,
			Analysis = 1,				// Must have Path or LibraryId
			InformationLink = 2,		// Must have Path or LibraryId
			Search = 3,					// Must have SearchPattern
			Server = 4,
			FileLink = 5,			// A link to a file
			WebFileLink = 6		// A link to a file on the web
		}

		[Flags]
		internal enum PreferredOutput
		{
			None = 0,
			Path = 2,
			LibraryIdentifier = 4,
			UrlEncode = 8,
			LinkEncode = 16,
			DefaultHttp = Path | UrlEncode,
			DefaultMelbeNo = Path | LinkEncode,

			/// <summary>Outputs the forms ask for by purpose.</summary>
			ClientLink = DefaultMelbeNo,
			LibraryLink = DefaultMelbeNo,
			WebPlayer = DefaultHttp,
			WebLink = DefaultHttp,
			WebPlayerAnalysisLink = DefaultHttp,
			WebPlayerUrlUsingPath = Path | UrlEncode,
			WebPlayerUrlUsingId = LibraryIdentifier | UrlEncode,
			BuiltInDirectFileUrlUsingPath = Path | UrlEncode,
			BuiltInDirectFileUrlUsingId = LibraryIdentifier | UrlEncode,
			ImageExport = None
		}
		private const char Quote = '"';
		private const char SingleQuote = '\'';
		private const char Backslash = '\\';
		private const char Colon = ':';
		private const char EscapeCharacter = '\\';

		private static readonly char[] EncodeSpecials = {Quote, Backslash, Colon};
		private static readonly char[] DecodeSpecials = {Backslash};

		private static readonly ILog Log = LogManager.GetLogger(typeof(MelbeNoLink));

		private static readonly Regex PathRegex
			= new Regex(@"^(?<path>(/[^/]+)+)$",
				RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private static readonly Regex RewriteTextAreaLinks
			= new Regex(@"\<a href=""(?<href>melbeno:[^""]*)""", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		private static readonly Regex ChromeBackslashColonEscapeFix = new Regex(@"%5[cC]:", RegexOptions.Compiled);
		private static readonly Regex ChromeBackslashBackslashEscapeFix = new Regex(@"%5[cC]%5[cC]", RegexOptions.Compiled);
		private static readonly Regex ChromeBackslashSingleQuoteEscapeFix = new Regex(@"%5[cC]'", RegexOptions.Compiled);

		private static readonly Dictionary<string, MelbeNoLinkFeatures> stringToFeatureMap
			= new Dictionary<string, MelbeNoLinkFeatures>(StringComparer.OrdinalIgnoreCase);

		private readonly Uri webClientUrl;

		private string configurationBlock;
		private MelbeNoLinkFeatures features;
		private bool isValid;
		private LinkType linkType;
		private string path;
		private SearchParameters search;
		private Uri eltenoServerUrl;

		private static readonly MelbeNoLinkFeatures[] validFeatures
			= new[]
				{
					// Path can be replaced by LibraryId
					MelbeNoLinkFeatures.Analysis,
					MelbeNoLinkFeatures.Analysis | MelbeNoLinkFeatures.ConfigurationBlock,
					MelbeNoLinkFeatures.Analysis | MelbeNoLinkFeatures.Bookmark,

					// Path can be replaced by LibraryId
					MelbeNoLinkFeatures.InformationLink,
					MelbeNoLinkFeatures.InformationLink | MelbeNoLinkFeatures.ConfigurationBlock,

					MelbeNoLinkFeatures.Search,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.OrderBy,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.OrderBy | MelbeNoLinkFeatures.SearchIn,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.OrderBy | MelbeNoLinkFeatures.MaxResult,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.OrderBy | MelbeNoLinkFeatures.MaxResult | MelbeNoLinkFeatures.SearchIn,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.OrderBy | MelbeNoLinkFeatures.SortDirection,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.OrderBy | MelbeNoLinkFeatures.SortDirection | MelbeNoLinkFeatures.SearchIn,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.OrderBy | MelbeNoLinkFeatures.MaxResult | MelbeNoLinkFeatures.SortDirection,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.OrderBy | MelbeNoLinkFeatures.MaxResult | MelbeNoLinkFeatures.SortDirection | MelbeNoLinkFeatures.SearchIn,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.SortDirection,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.MaxResult | MelbeNoLinkFeatures.SortDirection,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.MaxResult | MelbeNoLinkFeatures.SortDirection | MelbeNoLinkFeatures.SearchIn,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.MaxResult,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.MaxResult | MelbeNoLinkFeatures.SearchIn,
					MelbeNoLinkFeatures.Search | MelbeNoLinkFeatures.SearchIn,
				};

		/// <summary>
		/// Fills the lookup table with every enum name, so link keys are exactly the enum names,
		/// compared without regard to case.
		/// </summary>
		static MelbeNoLink()
		{
			foreach (MelbeNoLinkFeatures feature in Enum.GetValues(typeof(MelbeNoLinkFeatures)))
			{
				stringToFeatureMap.Add(Enum.GetName(typeof(MelbeNoLinkFeatures), feature), feature);
			}
		}

		private Guid bookmark = Guid.Empty;
		private Guid guid = Guid.Empty;

		/// <summary>
		/// Create an link by parsing an URI. The link syntax is described in its documentation.
		/// </summary>
		/// <param name="uri">URI to be parsed.</param>
		internal MelbeNoLink(string uri)
		{
			// A null or empty input leaves every field at its default and makes the link invalid.
			if (String.IsNullOrEmpty(uri))
			{
				isValid = false;
				return;
			}

			if (Log.IsDebugEnabled)
			{
				Log.DebugFormat(Localization.InvariantCulture, "Parsing input {0}", uri);
			}

			// Clear known prefixes
			if (uri.StartsWith("melbeno:", StringComparison.OrdinalIgnoreCase))
			{
				// Only the scheme and its colon are stripped; the rest is parsed as a sequence of
				// key:value pairs.
				uri = uri.Substring("melbeno".Length + 1);
			}
			else if (uri.StartsWith("elteno:", StringComparison.OrdinalIgnoreCase))
			{
				uri = uri.Substring("elteno".Length + 1);
			}
			else if (uri.StartsWith("?", StringComparison.OrdinalIgnoreCase))
			{
				// Handle ? prefix -> replace = and & with :
				// Do NOT UrlDecode the query string! We want to preserve encoded : as is!
				uri = uri.Substring(1).Replace('=', ':').Replace('&', ':');
			}

			Init(uri);
		}

		internal MelbeNoLink(LinkType linkType, Guid id)
			: this(linkType, id, Guid.Empty, String.Empty, null, null)
		{
		}

		internal MelbeNoLink(LinkType linkType, string path)
		{
			Init(GetTypeAsString(linkType) + ":" + path);
		}

		/// <summary>
		/// Builds the colon form of a link from its parts and parses it through Init, so this
		/// instance ends up in the same state as one parsed from text. An empty id always gives an
		/// invalid link.
		/// </summary>
		private MelbeNoLink(LinkType linkType, Guid id, Guid bookmarkId, string libraryPath, Uri eltenoServerUrl, Uri webClientUrl)
		{
			if (Guid.Empty.Equals(id))
			{
				this.linkType = LinkType.Unknown;
				isValid = false;
				return;
			}

			var b = new System.Text.StringBuilder();

			if (eltenoServerUrl != null)
			{
				b.Append("server:");
				b.Append(WebLink.EncodeUrl(eltenoServerUrl.ToString()));
				b.Append(':');
			}

			b.Append(GetTypeAsString(linkType));
			b.Append(':');

			// When a path is given, only the path is written into the text, and Init never sees
			// the id. The id is therefore stored directly, so that HasId and GetDirectDownloadUrl
			// still work.
			if (!string.IsNullOrEmpty(libraryPath))
			{
				b.Append(WebLink.EncodeUrl(libraryPath));
				guid = id;
			}
			else
			{
				b.Append(GuidConverter.Convert(id));
			}

			if (bookmarkId != Guid.Empty)
			{
				b.Append(":bookmark:");
				b.Append(GuidConverter.Convert(bookmarkId));
			}

			if (webClientUrl != null)
			{
				if (!webClientUrl.ToString().EndsWith("/", StringComparison.OrdinalIgnoreCase))
				{
					webClientUrl = new Uri(webClientUrl.ToString() + "/");
				}
				// This is set before Init, so it survives a failed parse.
				this.webClientUrl = webClientUrl;
			}

			Init(b.ToString());
		}

		/// <summary>
		/// If true, the link contain a valid bookmark. Trying to access BookmarkId (or BookmarkIdAsString) if
		/// HasBookmark is false, results in an exception being thrown.
		/// </summary>
		internal Guid BookmarkId
		{
			get
			{
				if (!HasBookmark)
				{
					throw ExceptionHelper.InvalidOperation("Bookmark is not valid.");
				}
				return bookmark;
			}
		}

		/// <summary>
		/// If true, the link contain a valid bookmark. Trying to access BookmarkId (or BookmarkIdAsString) if
		/// HasBookmark is false, results in an exception being thrown.
		/// </summary>
		internal string BookmarkIdAsString
		{
			get
			{
				if (!HasBookmark)
				{
					throw ExceptionHelper.InvalidOperation("Guid is not valid.");
				}
				return GuidConverter.Convert(BookmarkId);
			}
		}

		/// <summary>
		/// If true, the link contain a valid configuration block. Trying to access ConfigurationBlock if
		/// HasConfigurationBlock is false, results in an exception being thrown.
		/// </summary>
		internal string ConfigurationBlock
		{
			get
			{
				if (!HasConfigurationBlock)
				{
					throw ExceptionHelper.InvalidOperation("Configuration Block is not valid.");
				}
				return configurationBlock;
			}
		}

		/// <summary>
		/// Gets the features contained within the link.
		/// </summary>
		internal MelbeNoLinkFeatures Features
		{
			get { return features; }
		}

		/// <summary>
		/// Returns true if the link contain a bookmark.
		/// </summary>
		internal bool HasBookmark
		{
			get { return !Guid.Empty.Equals(bookmark); }
		}

		/// <summary>
		/// Returns true if the link contain a configuration block.
		/// </summary>
		internal bool HasConfigurationBlock
		{
			get { return !String.IsNullOrEmpty(configurationBlock); }
		}

		/// <summary>
		/// True if the link has identifier to the document or information link.
		/// Identifier can be replaced by path.
		/// </summary>
		internal bool HasId
		{
			get { return !Guid.Empty.Equals(guid); }
		}

		/// <summary>
		/// True if the link has path to the document or information link.
		/// Path can be replaced by identifier.
		/// </summary>
		internal bool HasPath
		{
			get { return !String.IsNullOrEmpty(path); }
		}

		/// <summary>
		/// True if the link has url to the server where the item is located.
		/// </summary>
		internal bool HasServerUrl
		{
			get { return eltenoServerUrl != null; }
		}

		/// <summary>
		/// Identifier of the document if HasId is true.
		/// </summary>
		internal Guid Id
		{
			get
			{
				if (!HasId)
				{
					throw ExceptionHelper.InvalidOperation("Guid is not valid.");
				}
				return guid;
			}
		}

		/// <summary>
		/// Identifier of the document if HasId is true.
		/// </summary>
		internal string IdAsString
		{
			get
			{
				if (!HasId)
				{
					throw ExceptionHelper.InvalidOperation("Guid is not valid.");
				}
				return GuidConverter.Convert(Id);
			}
		}

		/// <summary>
		/// IsValid indication of all features in MelbeNoLink.  If true it's OK to use all those features.
		/// </summary>
		internal bool IsValid
		{
			get { return isValid; }
		}

		/// <summary>
		/// Server path to the document if HasPath is true. Throws if HasPath is false.
		/// </summary>
		internal string Path
		{
			get
			{
				if (!HasPath)
				{
					throw ExceptionHelper.InvalidOperation("Path is not valid.");
				}
				return path;
			}
		}

		internal SearchParameters Search
		{
			get
			{
				if (Type != LinkType.Search)
				{
					throw ExceptionHelper.InvalidOperation("The link does not represent a search.");
				}
				return search;
			}
		}

		/// <summary>
		/// Public value of the server to used for retrieving the document.
		/// </summary>
		internal Uri ServerUrl
		{
			get
			{
				if (!HasServerUrl)
				{
					throw ExceptionHelper.InvalidOperation("Server Url is not valid.");
				}
				return eltenoServerUrl;
			}
		}

		/// <summary>
		/// Link type to be used when retrieving the document.
		/// </summary>
		internal LinkType Type
		{
			get { return linkType; }
		}

		/// <summary>
		/// Encode the input string.  The encode function escapes Elteno link magic chars in
		/// the input.  Use it to encode strings before appending to the MelbeNoLink input.
		/// </summary>
		/// <returns>A encoded copy of the input string or String.Empty is the input is null.</returns>
		public static string EncodeValue(string s)
		{
			// Don't allow "null" as result: use empty string instead, which is same for TS
			if (null == s)
			{
				return string.Empty;
			}

			// Check that there are no special characters
			if (s.IndexOfAny(EncodeSpecials) < 0)
			{
				return s;
			}

			// We have a special character
			var sb = new StringBuilder(s.Length);
			for (var i = 0; i < s.Length; i++)
			{
				if (s[i] == Quote)
				{
					sb.Append(EscapeCharacter);
					sb.Append(SingleQuote);
				}
				else if (Backslash == s[i])
				{
					sb.Append(EscapeCharacter);
					sb.Append(Backslash);
				}
				else if (s[i] == Colon)
				{
					sb.Append(EscapeCharacter);
					sb.Append(Colon);
				}
				else
				{
					sb.Append(s[i]);
				}
			}

			return sb.ToString();
		}

		public Uri GetUri(PreferredOutput preferredOutput)
		{
			return new Uri(ToString(preferredOutput));
		}

		public override string ToString()
		{
			return ToString(PreferredOutput.DefaultMelbeNo);
		}

		public string ToString(PreferredOutput preferredOutput)
		{
			if (!IsValid)
			{
				return string.Empty;
			}

			return ToString(preferredOutput, Colon, Colon, true, true);
		}

		/// <summary>
		/// Decode the input string. Use it to decode strings present in Elteno link context.
		/// </summary>
		/// <returns>A decoded copy of the input string or String.Empty if the input is null or badly encoded.</returns>
		internal static string Decode(string s, bool urlDecodeColon)
		{
			// Don't allow "null" as result: use empty string instead, which is same for TS
			if (null == s)
			{
				return string.Empty;
			}

			// Check that there are no special characters
			if (s.IndexOfAny(DecodeSpecials) < 0)
			{
				return s;
			}

			// We have a special character
			var sb = new StringBuilder(s.Length);
			for (var i = 0; i < s.Length; i++)
			{
				if (s[i] == Backslash)
				{
					if (i + 1 >= s.Length)
					{
						// There is an escape character at the end - illegal syntax
						return String.Empty;
					}
					i++;
					switch (s[i])
					{
						case Colon:
							if (urlDecodeColon)
							{
								sb.Append("%3A");
							}
							else
							{
								sb.Append(Colon);
							}
							break;
						case Backslash:
							sb.Append(Backslash);
							break;
						case SingleQuote:
							sb.Append(Quote);
							break;
						default:
							return string.Empty;
					}
				}
				else
				{
					sb.Append(s[i]);
				}
			}
			return sb.ToString();
		}

		internal static bool IsValidType(LibraryEntry libraryEntry)
		{
			if (null == libraryEntry)
			{
				return false;
			}

			InternalLibraryItemType.KnownType type = libraryEntry.ItemType.Type;

			// We only handle analyses and information links, since these are the only documents we can open.
			if (type == InternalLibraryItemType.KnownType.AnalysisDxp || type == InternalLibraryItemType.KnownType.Query)
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Get public uri if available or the normal http address
		/// </summary>
		internal static Uri GetEltenoServerPublicUri(ConnectivityService connectivity)
		{
			var eltenoServer = connectivity.Server;
			if (null == eltenoServer)
			{
				return null;
			}
			return eltenoServer.PublicEndpointUriOrNull;
		}

		/// <summary>
		/// Converts 'melbeno:' links into 'http:' links for HTML rendering 
		/// </summary>
		internal static string RewriteMelbeNoLinks(PreferredOutput preferredOutput, string content)
		{
			return RewriteTextAreaLinks.Replace(content, delegate(Match match)
			{
				var link = new MelbeNoLink(match.Groups["href"].Value);
				if (!link.IsValid)
				{
					return match.Value;
				}
				var url = link.GetWebPlayerUrl(preferredOutput, true);
				if (url == null)
				{
					return match.Value;
				}
				var sb = new StringBuilder();
				sb.Append(@"<a href=""");
				if (url.IsAbsoluteUri)
				{
					sb.Append(url.AbsoluteUri);
				}
				else
				{
					sb.Append(url.ToString());
				}
				sb.Append('"');
				return sb.ToString();
			});
		}

		internal static bool TryCreateLink(DocumentLocation documentLocation, out MelbeNoLink link)
		{
			return TryCreateLink(documentLocation, Guid.Empty, out link);
		}

		internal static bool TryCreateLink(DocumentLocation documentLocation, Guid bookmarkId, out MelbeNoLink link)
		{
			// Only documents opened from the library can be linked, and only while the client is
			// online.
			if (documentLocation.OriginType != DocumentLocationType.LibraryAnalysis)
			{
				link = null;
				return false;
			}

			var connectivity = AnalysisServices.GetService<ConnectivityService>();
			if ((null == connectivity) || !connectivity.IsOnline)
			{
				link = null;
				return false;
			}

			link = new MelbeNoLink(
				LinkType.Analysis,
				documentLocation.Id,
				bookmarkId,
				documentLocation.Path,
				GetEltenoServerPublicUri(connectivity),
				GetWebPlayerBaseUriFromSettings(connectivity));
			return true;
		}

		internal static bool TryCreateLink(LibraryEntry libraryEntry, out MelbeNoLink link)
		{
			if (null == libraryEntry || !IsValidType(libraryEntry))
			{
				link = null;
				return false;
			}

			var connectivity = AnalysisServices.GetService<ConnectivityService>();
			if ((null == connectivity) || !connectivity.IsOnline)
			{
				link = null;
				return false;
			}

			// Only analyses and queries reach this point, because IsValidType filtered out every
			// other type.
			var t = libraryEntry.ItemType.Type == InternalLibraryItemType.KnownType.AnalysisDxp ? LinkType.Analysis : LinkType.InformationLink;
			string path = null;
			if (libraryEntry.HasField(LibraryEntry.Fields.Path))
			{
				path = libraryEntry.Path;
			}
			else if (t == LinkType.Analysis && !libraryEntry.HasField(LibraryEntry.Fields.Path))
			{
				try
				{
					path = AnalysisServices.GetService<InternalLibraryManager>().IdToPath(libraryEntry.Id);
				}
				catch (LibraryException e)
				{
					Log.Error("Failed to get path from id.", e);
				}
			}

			link = new MelbeNoLink(
				t,
				libraryEntry.Id,
				Guid.Empty,
				path,
				GetEltenoServerPublicUri(connectivity),
				GetWebPlayerBaseUriFromSettings(connectivity));
			return true;
		}
		

		/// <summary>
		/// Returns null unless the link has a server URL and is an analysis with an id; a link that
		/// carries only a path gets no download address. Because the path starts with '/', it
		/// replaces any path already present in the server URL.
		/// </summary>
		internal Uri GetDirectDownloadUrl()
		{
			if (eltenoServerUrl == null)
			{
				return null;
			}

			if (Type != LinkType.Analysis)
			{
				return null;
			}

			if (!HasId)
			{
				return null;
			}

			return new Uri(eltenoServerUrl, "/elteno/library?" + "guid=" + GuidConverter.Convert(Id));
		}

		/// <summary>
		/// An invalid link yields an empty string, not just "?".
		/// </summary>
		internal string GetRedirectQueryString(PreferredOutput preferredOutput)
		{
			if (!IsValid)
			{
				return string.Empty;
			}
			return "?" + ToString(preferredOutput, '=', '&', false, false);
		}

		/// <summary>
		/// The leading '/' makes the redirect path replace any path already present in the server
		/// URL. An invalid link still produces the bare redirect address without a query.
		/// </summary>
		internal Uri GetRedirectUrl(PreferredOutput preferredOutput)
		{
			if (eltenoServerUrl == null)
			{
				return null;
			}

			var sb = new StringBuilder();
			sb.Append("/elteno/redirect");
			sb.Append(GetRedirectQueryString(preferredOutput));

			return new Uri(eltenoServerUrl, sb.ToString());
		}

		internal Uri GetWebPlayerRedirectUrl(PreferredOutput preferredOutput)
		{
			return GetRedirectUrl(preferredOutput);
		}

		internal Uri GetWebPlayerUrl(PreferredOutput preferredOutput)
		{
			return GetWebPlayerUrl(preferredOutput, false);
		}

		/// <summary>
		/// With relative set, no web client base is needed, which lets text-area rewriting work
		/// without one. Only search and analysis links produce a URL; every other type returns
		/// null.
		/// </summary>
		internal Uri GetWebPlayerUrl(PreferredOutput preferredOutput, bool relative)
		{
			if (webClientUrl == null && !relative)
			{
				return null;
			}

			var sb = new StringBuilder();
			if (Type == LinkType.Search)
			{
				sb.Append(@"startPage?search=true&searchtext=");
				AppendSearch(preferredOutput, sb, '=', '&');
			}
			else if (Type == LinkType.Analysis)
			{
				if (!HasPath && !HasId)
				{
					return null;
				}

				sb.Append(@"OpenAnalysis?file=");
				var usePath = UsePath(preferredOutput);
				if (usePath != null && usePath.Value)
				{
					if ((preferredOutput & PreferredOutput.UrlEncode) == PreferredOutput.UrlEncode)
					{
						// Spaces are forced to "%20" in the path, whatever encoding
						// EncodeUrlParameter chose for them.
						sb.Append(WebLink.EncodeUrlParameter(Path).ReplaceOrdinal(" ", "%20"));
					}
					else
					{
						sb.Append(Path);
					}
				}
				else if (usePath != null)
				{
					sb.Append(IdAsString);
				}
				// As in ToString, a bookmark suppresses the configuration block.
				if (HasBookmark)
				{
					sb.Append(@"&bookmark=");
					sb.Append(BookmarkIdAsString);
				}
				else if (HasConfigurationBlock)
				{
					sb.Append(@"&configurationBlock=");
					sb.Append(WebLink.EncodeUrlParameter(ConfigurationBlock));
				}
			}
			else
			{
				return null;
			}

			return relative ? new Uri(sb.ToString(), UriKind.Relative) : new Uri(webClientUrl, sb.ToString());
		}

		private static Uri GetWebPlayerBaseUriFromSettings(ConnectivityService connectivity)
		{
			return connectivity.WebPlayerBaseUri;
		}

		private static string EncodeValue(PreferredOutput preferredOutput, string value)
		{
			if ((preferredOutput & PreferredOutput.UrlEncode) == PreferredOutput.UrlEncode)
			{
				return WebLink.EncodeUrlParameter(value).ReplaceOrdinal(" ", "%20");
			}
			else if ((preferredOutput & PreferredOutput.LinkEncode) == PreferredOutput.LinkEncode)
			{
				return EncodeValue(value);
			}
			return value;
		}

		/// <summary>
		/// The order of these checks decides the type when several type keys are present:
		/// InformationLink, then Analysis, then Search, then Server.
		/// </summary>
		private static LinkType GetLinkType(MelbeNoLinkFeatures features)
		{
			if ((features & MelbeNoLinkFeatures.InformationLink) == MelbeNoLinkFeatures.InformationLink)
			{
				return LinkType.InformationLink;
			}
			if ((features & MelbeNoLinkFeatures.Analysis) == MelbeNoLinkFeatures.Analysis)
			{
				return LinkType.Analysis;
			}
			if ((features & MelbeNoLinkFeatures.Search) == MelbeNoLinkFeatures.Search)
			{
				return LinkType.Search;
			}
			if ((features & MelbeNoLinkFeatures.Server) == MelbeNoLinkFeatures.Server)
			{
				return LinkType.Server;
			}
			return LinkType.Unknown;
		}

		private static string GetTypeAsString(LinkType linkType)
		{
			switch (linkType)
			{
				case LinkType.Analysis:
					return "analysis";
				case LinkType.InformationLink:
					return "informationlink";
				case LinkType.Search:
					return "search";
				case LinkType.Server:
					return "server";
				case LinkType.Unknown:
				default:
					return "unknown";
			}
		}

		/// <summary>
		/// None is rejected outright; every other combination is then checked against the
		/// validFeatures table.
		/// </summary>
		private static bool IsValidFeatures(MelbeNoLinkFeatures features)
		{
			if (features == MelbeNoLinkFeatures.None)
			{
				return false;
			}
			var validDetected = false;
			foreach (var feature in validFeatures)
			{
				if (feature == (features & ~MelbeNoLinkFeatures.Server) || features == MelbeNoLinkFeatures.Server)
				{
					validDetected = true;
				}
				if (validDetected)
				{
					break;
				}
			}

			return validDetected;
		}

		/// <summary>
		/// Handles a server URL whose own colons, such as "http:" or a port number, were decoded
		/// and now look like separators. The server value is taken to run up to the first known
		/// feature key found after "server:", or to the end of the text. Colons inside that span
		/// are re-encoded as "%3a". The method returns false when there is no "server:" key, or
		/// when the span has no colon.
		/// </summary>
		private static bool TryFixUrlDecodedServerValue(string uri, out string fixedUri)
		{
			// In some situations the server value may have been url decoded. This means that
			// the : in the server url will break the uri. We first check if server is available,
			// if this is the case we try to see if we can find where server should end. 
			// All other feature tags are possible indices of end of the server value.
			fixedUri = null;
			var pos = uri.IndexOf("server:", StringComparison.OrdinalIgnoreCase);
			if (pos < 0)
			{
				return false;
			}

			// Find next feature tag
			var unknownFeatures = new List<int>();
			// "None" and "Server" are excluded because they cannot end a server value.
			foreach (var feature in stringToFeatureMap.Keys)
			{
				if (feature.Equals("None", StringComparison.OrdinalIgnoreCase) || feature.Equals("Server", StringComparison.OrdinalIgnoreCase))
				{
					continue;
				}
				unknownFeatures.Add(uri.IndexOf(feature + ":", StringComparison.OrdinalIgnoreCase));
			}
			unknownFeatures.RemoveAll(value => value == -1);
			unknownFeatures.Sort();

			// Set end we can trust value
			var endIndex = uri.Length + 1;
			if (unknownFeatures.Count > 0)
			{
				foreach (var index in unknownFeatures)
				{
					if (index > pos)
					{
						endIndex = index;
						break;
					}
				}
			}

			var start = uri.Substring(0, pos + "server:".Length);
			var serverValue = uri.Substring(pos + "server:".Length, endIndex - pos - "server:".Length - 1);
			var end = uri.Substring(endIndex - 1, uri.Length - endIndex + 1);

			if (serverValue.IndexOfAny(new[] { ':' }) < 0)
			{
				// No need to fix, url is decoded already
				return false;
			}

			serverValue = serverValue.ReplaceOrdinal(":", "%3a");
			fixedUri = start + serverValue + end;
			return true;
		}

		/// <summary>
		/// The server URL must be both a well-formed absolute URI and pass WebLink.Validate.
		/// </summary>
		private static bool TryParseServerUrl(string serverUriString, out Uri serverUri)
		{
			if (Uri.IsWellFormedUriString(serverUriString, UriKind.Absolute) && WebLink.Validate(serverUriString))
			{
				serverUri = new Uri(serverUriString, UriKind.Absolute);
				return true;
			}
			serverUri = null;
			return false;
		}

		/// <summary>
		/// Values are appended in a fixed order: pattern, orderby, sortdirection, maxresult, then
		/// searchin. Search identifiers are joined with ','. The searchin key is written only when
		/// at least one identifier exists, even if the feature flag is set.
		/// </summary>
		private void AppendSearch(PreferredOutput preferredOutput, StringBuilder sb, char typeValueSeparator, char typesSeparator)
		{
			sb.Append(EncodeValue(preferredOutput, Search.SearchPattern));

			if ((Features & MelbeNoLinkFeatures.OrderBy) == MelbeNoLinkFeatures.OrderBy)
			{
				sb.Append(typesSeparator);
				sb.Append(@"orderby");
				sb.Append(typeValueSeparator);
				sb.Append(EncodeValue(preferredOutput, Search.OrderBy.ToString()));
			}

			if ((Features & MelbeNoLinkFeatures.SortDirection) == MelbeNoLinkFeatures.SortDirection)
			{
				sb.Append(typesSeparator);
				sb.Append(@"sortdirection");
				sb.Append(typeValueSeparator);
				sb.Append(EncodeValue(preferredOutput, Search.SortDirection.ToString()));
			}

			if ((Features & MelbeNoLinkFeatures.MaxResult) == MelbeNoLinkFeatures.MaxResult)
			{
				sb.Append(typesSeparator);
				sb.Append(@"maxresult");
				sb.Append(typeValueSeparator);
				sb.Append(EncodeValue(preferredOutput, Search.MaxResults.ToString(Localization.InvariantCulture)));
			}

			if ((Features & MelbeNoLinkFeatures.SearchIn) == MelbeNoLinkFeatures.SearchIn
				&& Search.EntryIds.Count > 0)
			{
				sb.Append(typesSeparator);
				sb.Append(@"searchin");
				sb.Append(typeValueSeparator);

				// EntryIds is double checked that it contains atleast one id.
				var useSeparator = false;
				foreach (var id in Search.EntryIds)
				{
					if (useSeparator)
					{
						sb.Append(',');
					}
					sb.Append(EncodeValue(preferredOutput, GuidConverter.Convert(id)));
					useSeparator = true;
				}
			}
		}

		/// <summary>
		/// Normalizes the raw link text and fills all parsed fields; any failure leaves the
		/// instance invalid, and most failures also go through Reset. The steps run in a fixed
		/// order: repair escapes, decode escapes, repair the server value, split, then validate.
		/// </summary>
		private void Init(string uri)
		{
			if (String.IsNullOrEmpty(uri))
			{
				Log.Debug("Empty uri");
				isValid = false;
				return;
			}

			// These three replacements turn percent-encoded backslash escapes back into literal
			// escapes so that Decode sees them. For example "%5C:" becomes "\:". They must run
			// before Decode, or the escape would pass through unchanged as ordinary text.
			uri = ChromeBackslashColonEscapeFix.Replace(uri, @"\" + Colon);
			uri = ChromeBackslashBackslashEscapeFix.Replace(uri, @"\\");
			uri = ChromeBackslashSingleQuoteEscapeFix.Replace(uri, @"\'");

			// Decode the uri string, this will replace all encoded special characters in the query parameters (value only!).
			// Since we have encoded the string in ToString we can assume that we should be able to decode the string here.
			// Also two of the encoded charaters we should preserve: : and \.
			uri = Decode(uri, true);
			// Decode returns an empty string for a trailing backslash or an unknown escape, so an
			// empty result here means the input was malformed.
			if (String.IsNullOrEmpty(uri))
			{
				// Input was incorrectly encoded
				Log.Debug("Incorrect encoded input.");
				isValid = false;
				return;
			}

			// Detect and repair url broken by url decoding of server value (: => %3a, absolute php url etc).
			string check;
			if (TryFixUrlDecodedServerValue(uri, out check))
			{
				if (Log.IsDebugEnabled)
				{
					Log.DebugFormat(Localization.InvariantCulture, "Fixed url decoded server value, resulting value {0}", check);
				}
				uri = check;
			}

			// Items alternate between a key and its value, so an odd count means there is a
			// dangling key. For example "analysis:/x:bookmark" splits into three items and is
			// rejected.
			var valueItems = uri.Split(Colon);
			if (valueItems.Length % 2 != 0)
			{
				Log.DebugFormat(Localization.InvariantCulture, "Not well formed Uri.");
				isValid = false;
				return;
			}

			// Check FeatureSet
			features = MelbeNoLinkFeatures.None;
			// Keys are matched case-insensitively against the enum names. One unknown key rejects
			// the whole link rather than just skipping that key.
			for (var i = 0; i < valueItems.Length; i += 2)
			{
				MelbeNoLinkFeatures feature;
				if (!stringToFeatureMap.TryGetValue(valueItems[i], out feature))
				{
					if (Log.IsDebugEnabled)
					{
						Log.DebugFormat(Localization.InvariantCulture, "Unknown feature : {0}", valueItems[i]);
					}
					Reset();
					return;
				}
				features |= feature;
				// This is where values are URL-decoded, after the split, so that the "%3A"
				// produced above turns back into ':' inside the value only.
				valueItems[i + 1] = WebLink.DecodeUrl(valueItems[i + 1]);
			}

			if (!IsValidFeatures(features))
			{
				if (Log.IsDebugEnabled)
				{
					Log.DebugFormat(Localization.InvariantCulture, "Invalid feature combination: {0}", features);
				}
				Reset();
				return;
			}

			// Get link type
			linkType = GetLinkType(features);
			if (linkType == LinkType.Unknown)
			{
				Log.DebugFormat(Localization.InvariantCulture, "No link type.");
				Reset();
				return;
			}

			var ok = true;

			if ((features & MelbeNoLinkFeatures.InformationLink) == MelbeNoLinkFeatures.InformationLink
				|| (features & MelbeNoLinkFeatures.Analysis) == MelbeNoLinkFeatures.Analysis)
			{
				// Get path and/or id
				for (var i = 0; i < valueItems.Length; i += 2)
				{
					if (StringComparer.InvariantCultureIgnoreCase.Equals("InformationLink", valueItems[i])
						|| StringComparer.InvariantCultureIgnoreCase.Equals("Analysis", valueItems[i]))
					{
						// A value that looks like "/seg/seg" counts as a path; anything else must
						// match a GUID. A duplicate key overwrites the earlier value, so the last
						// one wins.
						var match = PathRegex.Match(valueItems[i + 1].Trim());
						if (match.Success)
						{
							path = match.Groups["path"].Value;       // Value already decoded above
						}
						else
						{
							match = GuidConverter.GuidRegex.Match(valueItems[i + 1].Trim());
							if (match.Success)
							{
								ok &= GuidConverter.TryParseGuid(match.Groups["guid"].Value, out guid);
							}
							else
							{
								if (Log.IsDebugEnabled)
								{
									Log.DebugFormat(Localization.InvariantCulture, "Unable to match guid or path for '{0}'", valueItems[i + 1]);
								}
								ok = false;
							}
						}
					}
					else if (StringComparer.InvariantCultureIgnoreCase.Equals("ConfigurationBlock", valueItems[i]))
					{
						configurationBlock = valueItems[i + 1]; // Value already decoded above.
					}
					else if (StringComparer.InvariantCultureIgnoreCase.Equals("Bookmark", valueItems[i]))
					{
						if (!GuidConverter.TryParseGuid(valueItems[i + 1], out bookmark))
						{
							if (Log.IsDebugEnabled)
							{
								Log.DebugFormat(Localization.InvariantCulture, "Invalid bookmark identifier '{0}'", valueItems[i + 1]);
							}
							ok = false;
						}
					}
					else if (StringComparer.InvariantCultureIgnoreCase.Equals("Server", valueItems[i]))
					{
						if (!TryParseServerUrl(valueItems[i + 1], out eltenoServerUrl))
						{
							if (Log.IsDebugEnabled)
							{
								Log.DebugFormat(Localization.InvariantCulture, "Invalid server url '{0}'", valueItems[i + 1]);
							}
							ok = false;
						}
					}
				}
			}
			else if ((features & MelbeNoLinkFeatures.Search) == MelbeNoLinkFeatures.Search)
			{
				search = new SearchParameters();
				for (var i = 0; i < valueItems.Length; i += 2)
				{
					if (StringComparer.InvariantCultureIgnoreCase.Equals("OrderBy", valueItems[i]))
					{
						try
						{
							search.OrderBy = (SearchParameters.OrderByColumn)Enum.Parse(
								typeof(SearchParameters.OrderByColumn),
								valueItems[i + 1],
								true);
						}
						catch (ArgumentException)
						{
							if (Log.IsDebugEnabled)
							{
								Log.DebugFormat(Localization.InvariantCulture, "'{0}' is not a valid value for OrderBy", valueItems[i + 1]);
							}
							ok = false;
						}
					}
					else if (StringComparer.InvariantCultureIgnoreCase.Equals("SortDirection", valueItems[i]))
					{
						try
						{
							search.SortDirection = (SearchParameters.Direction)Enum.Parse(typeof(SearchParameters.Direction), valueItems[i + 1], true);
						}
						catch (ArgumentException)
						{
							if (Log.IsDebugEnabled)
							{
								Log.DebugFormat(Localization.InvariantCulture, "'{0}' is not a valid value for SortDirection", valueItems[i + 1]);
							}
							ok = false;
						}
					}
					else if (StringComparer.InvariantCultureIgnoreCase.Equals("MaxResult", valueItems[i]))
					{
						int m;
						// Negative or non-numeric counts make the whole link invalid.
						if (Int32.TryParse(valueItems[i + 1], out m) && m >= 0)
						{
							search.MaxResults = m;
						}
						else
						{
							if (Log.IsDebugEnabled)
							{
								Log.DebugFormat(Localization.InvariantCulture, "'{0}' is not a valid value for MaxResult", valueItems[i + 1]);
							}
							ok = false;
						}
					}
					else if (StringComparer.InvariantCultureIgnoreCase.Equals("Search", valueItems[i]))
					{
						// Value already decoded above.
						if (!String.IsNullOrEmpty(valueItems[i + 1]))
						{
							search.SearchPattern = valueItems[i + 1];
						}
						else
						{
							if (Log.IsDebugEnabled)
							{
								Log.DebugFormat(Localization.InvariantCulture, "Empty search string");
							}
							ok = false;
						}
					}
					else if (StringComparer.InvariantCultureIgnoreCase.Equals("Server", valueItems[i]))
					{
						if (!TryParseServerUrl(valueItems[i + 1], out eltenoServerUrl))
						{
							if (Log.IsDebugEnabled)
							{
								Log.DebugFormat(Localization.InvariantCulture, "Invalid server url '{0}'", valueItems[i + 1]);
							}
							ok = false;
						}
					}
					else if (StringComparer.InvariantCultureIgnoreCase.Equals("SearchIn", valueItems[i]))
					{
						// Empty entries such as those in "a,,b" are dropped. A single unparsable
						// identifier invalidates the whole link, even though the good ones were
						// already added.
						string[] guidStrings = valueItems[i + 1].Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
						if (guidStrings.Length == 0)
						{
							if (Log.IsDebugEnabled)
							{
								Log.DebugFormat(Localization.InvariantCulture, "Unable to parse SearchIn from '{0}'", valueItems[i + 1]);
							}
							ok = false;
						}
						else
						{
							for (var k = 0; k < guidStrings.Length; k++)
							{
								Guid id;
								if (GuidConverter.TryParseGuid(guidStrings[k], out id))
								{
									search.AddEntryId(id);
								}
								else
								{
									if (Log.IsDebugEnabled)
									{
										Log.DebugFormat(Localization.InvariantCulture, "Invalid search in identifier '{0}'", valueItems[i + 1]);
									}
									ok = false;
								}
							}
						}
					}
				}
			}
			else if ((features & MelbeNoLinkFeatures.Server) == MelbeNoLinkFeatures.Server)
			{
				for (var i = 0; i < valueItems.Length; i += 2)
				{
					if (StringComparer.InvariantCultureIgnoreCase.Equals("Server", valueItems[i])
						&& !TryParseServerUrl(valueItems[i + 1], out eltenoServerUrl))
					{
						if (Log.IsDebugEnabled)
						{
							Log.DebugFormat(Localization.InvariantCulture, "Invalid server url '{0}'", valueItems[i + 1]);
						}
						ok = false;
					}
				}
			}

			// Check if detected features are okay
			if (ok)
			{
				isValid = true;
			}
			else
			{
				Reset();
			}
		}

		/// <summary>
		/// Clears everything parsed from the link except eltenoServerUrl and webClientUrl, which
		/// keep any value already set.
		/// </summary>
		private void Reset()
		{
			isValid = false;
			features = MelbeNoLinkFeatures.None;
			linkType = LinkType.Unknown;
			guid = Guid.Empty;
			path = null;
			search = null;
			bookmark = Guid.Empty;
			configurationBlock = null;
		}

		/// <summary>
		/// Serializes the link with caller-chosen separators. With ':' and ':' it produces the form
		/// Init parses; with '=' and '&amp;' and no prefix it produces the query form handled by
		/// the '?' branch of the constructor.
		/// </summary>
		private string ToString(PreferredOutput preferredOutput, char typeValueSeparator, char typesSeparator, bool protocolPrefix, bool includeServer)
		{
			var sb = new StringBuilder();

			if (protocolPrefix)
			{
				sb.Append("elteno");
				sb.Append(typeValueSeparator);
			}

			if (includeServer && (Features & MelbeNoLinkFeatures.Server) == MelbeNoLinkFeatures.Server)
			{
				sb.Append(@"server");
				sb.Append(typeValueSeparator);
				sb.Append(EncodeValue(preferredOutput, ServerUrl.ToString()));

				// A server-only link has no type or value part, so it ends right after the server
				// URL.
				if (Type == LinkType.Server)
				{
					return sb.ToString();
				}
				else
				{
					sb.Append(typesSeparator);
				}
			}

			sb.Append(GetTypeAsString(linkType));
			sb.Append(typeValueSeparator);
			if (Type == LinkType.Search)
			{
				AppendSearch(preferredOutput, sb, typeValueSeparator, typesSeparator);
			}
			else
			{
				// When UsePath returns null, nothing follows the type separator. This gives text
				// such as "analysis:".
				var usePath = UsePath(preferredOutput);
				if (usePath != null && usePath.Value)
				{
					sb.Append(EncodeValue(preferredOutput, Path));
				}
				else if (usePath != null)
				{
					sb.Append(IdAsString);
				}
				// A bookmark takes precedence, so a link holding both a bookmark and a
				// configuration block serializes only the bookmark.
				if (HasBookmark)
				{
					sb.Append(typesSeparator);
					sb.Append(@"bookmark");
					sb.Append(typeValueSeparator);
					sb.Append(BookmarkIdAsString);
				}
				else if (HasConfigurationBlock)
				{
					sb.Append(typesSeparator);
					sb.Append(@"configurationblock");
					sb.Append(typeValueSeparator);
					sb.Append(EncodeValue(preferredOutput, ConfigurationBlock));
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Returns true for path, false for id, or null when the link has neither. An explicit Path
		/// preference wins over LibraryIdentifier. When the preferred form is missing, the method
		/// falls back to whichever of the two exists.
		/// </summary>
		private bool? UsePath(PreferredOutput preferredOutput)
		{
			if (HasPath && (preferredOutput & PreferredOutput.Path) == PreferredOutput.Path)
			{
				return true;
			}
			else if (HasId && (preferredOutput & PreferredOutput.LibraryIdentifier) == PreferredOutput.LibraryIdentifier)
			{
				return false;
			}
			else if (HasPath)
			{
				return true;
			}
			else if (HasId)
			{
				return false;
			}
			return null;
		}
	}
}
