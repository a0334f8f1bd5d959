/*
 * Serves the external library browser panel: it lists the visible adapter libraries and answers
 * client calls to browse, search, show details, open items, show errors and sign in. Client calls
 * arrive as a method name plus JSON arguments and are routed through two dictionaries. Read calls
 * return a bundle, and any library failure becomes an error bundle instead of an exception. Modify
 * calls report success back to the client through the callback built in InvokeModifyCore. Every
 * library call runs in an execution context built from per-library transient credentials held in
 * CredentialsService. One cancellation source, cancelled on dispose, is shared by every call.
 */
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Access.AddData;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Authentication;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;

namespace Elteno.Dxp.Web
{
	// Top level web view for the External Library content browsing tree. The corresponding
	// EltenoWeb class is ExternalLibraryContent.js.
	//
	// The interaction between the client side and the external library objects
	// is bundle (json) based. The items are converted to bundles to be passed
	// to Elteno.Application.ExternalLibrary.ExternalLibraryService.
	//
	// A SVGIcon is usually retrieved from a resource url. For other icons
	// it's also possible to use content as string without the containing url.
	internal class ExternalLibraryWebView : NonDocumentWebView
	{
		private static readonly ILog Logger = LogManager.GetLogger(typeof(ExternalLibraryWebView));

		private readonly AddDataEngine addDataEngine;
		private readonly AddDataController addDataController;
		private readonly AdapterLibraryRegistry registry;
		private readonly ProgressService progressService;
		private readonly CredentialsService credentialsService;
		/// <summary>
		/// Read handlers run on a background thread and return their bundle directly; the keys are
		/// the method names the client sends.
		/// </summary>
		private readonly IReadOnlyDictionary<string, Func<string, IReadResult>> readHandlers;
		/// <summary>
		/// Modify handlers take the parsed argument bundle and a completion callback that each
		/// handler invokes with its success flag.
		/// </summary>
		private readonly IReadOnlyDictionary<string, Action<JsonBundle, Action<bool>>> modifyHandlers;
		/// <summary>
		/// The single token source for every library call made by this view; Dispose cancels it so
		/// in-flight Search, GetIndex and GetDetails calls stop through their
		/// OperationCanceledException handlers.
		/// </summary>
		private readonly CancellationTokenSource cts = new CancellationTokenSource();

		public ExternalLibraryWebView(
			AnalysisApplication analysisApplication,
			AddDataEngine addDataEngine,
			AddDataController addDataController) : base(analysisApplication)
		{
			this.addDataEngine = addDataEngine;
			this.addDataController = addDataController;
			this.registry = analysisApplication.RequireService<AdapterLibraryRegistry>();
			this.progressService = analysisApplication.RequireService<ProgressService>();
			this.credentialsService = analysisApplication.RequireService<CredentialsService>();

			readHandlers = new Dictionary<string, Func<string, IReadResult>>
			{
				{ "GetIndex", GetIndex },
				{ "GetDetails", GetDetails }
			};

			modifyHandlers = new Dictionary<string, Action<JsonBundle, Action<bool>>>
			{
				{ "Authenticate", Authenticate },
				{ "OpenItem", OpenItem },
				{ "ShowErrorDialog", ShowErrorDialog }
			};
		}

		// Indicates if there are any libraries. The idea is for the host to only show
		// the external libraries tab if this is true.
		public bool HasLibraries => EnumerateLibraries().Any();

		private CancellationToken CancellationToken => this.cts.Token;

		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);
			if (disposing)
			{
				// Cancel before Dispose so work still holding the token sees the cancellation.
				this.cts.Cancel();
				this.cts.Dispose();
			}
		}

		protected override void InitializeCore(StringBuilder scriptBuilder)
		{
			scriptBuilder.AppendFormat(
				"Elteno.Application.ExternalLibraryContent.initialize('{0}', {1});",
				this.Id,
				JsonSerializer.Serialize(this.GetLibraries()));
		}

		protected override void InvokeModifyCore(string method, string args)
		{
			// Method names with no handler are ignored, and the client gets no callback for them.
			if (modifyHandlers.TryGetValue(method, out Action<JsonBundle, Action<bool>> handler))
			{
				var bundle = JsonBundle.Deserialize(args);
				// Read before the handler runs so the completion callback can echo the client's
				// own action id back to onActionPerformed, letting the client match the result to
				// its request.
				var actionId = bundle.GetString("actionId");
				handler(
					bundle,
					success => this.Update(
						"Elteno.Application.ExternalLibrary.ExternalLibraryService.onActionPerformed({0}, {1});",
						JsonSerializer.Serialize(actionId),
						JsonSerializer.Serialize(success)));
			}
		}

		protected override IReadResult InvokeReadOnBackgroundThreadCore(string method, string args)
		{
			if (readHandlers.TryGetValue(method, out Func<string, IReadResult> handler))
			{
				// Unknown read methods fall through and yield null rather than an error bundle.
				return handler(args);
			}

			return null;
		}

		// Searches all visible external libraries for an expression
		public IEnumerable<JsonBundle> Search(string expression)
		{
			// Parsed once and reused for every library.
			var parsedExpression = ParseSearchExpression(expression);
			var ct = this.CancellationToken;

			foreach (var library in this.EnumerateLibraries())
			{
				IReadOnlyList<AdapterLibraryItem> items;
				try
				{
					// Libraries that would need a sign-in prompt are skipped silently, because a
					// search must not open credential dialogs.
					if (this.NeedsToPromptForCredentials(library, ct))
					{
						continue;
					}

					using (var context = this.CreateContext(library))
					{
						// Results are gathered inside the try because C# forbids yield return in a
						// try block that has a catch clause. Only cancellation is caught here: it
						// ends the whole enumeration, including libraries not yet searched.
						items = library.Search(context, parsedExpression);
					}
				}
				catch (OperationCanceledException)
				{
					yield break;
				}

				foreach (var item in items)
				{
					// Results from one library are streamed before the next library is queried.
					yield return ToJson(library.Id, item);
				}
			}
		}

		private IReadResult GetIndex(string args)
		{
			var arguments = JsonBundle.Deserialize(args);
			var libraryId = Guid.Parse(arguments.GetString("externalLibraryId"));
			var library = this.registry.GetLibrary(libraryId);

			var displayName = library.DisplayName;
			try
			{
				// Instead of items, a sign-in required error bundle with Info severity is
				// returned. Its button action "Authenticate" matches a modify handler key, so
				// pressing it routes back through InvokeModifyCore to Authenticate.
				if (this.NeedsToPromptForCredentials(library, this.CancellationToken))
				{
					var lrs = library.LibraryResources;
					return new JsonBundle
					{
						["displayName"] = displayName,
						["error"] = new JsonBundle
						{
							["shortMessage"] = lrs[AdapterLibraryResources.SignInRequiredMessage],
							["shortDescription"] = lrs[AdapterLibraryResources.SignInRequiredDescription],
							["helpLink"] = lrs[AdapterLibraryResources.SignInRequiredHelpLink],
							["helpLinkText"] = lrs[AdapterLibraryResources.SignInRequiredHelpLinkText],
							["severity"] = AdapterLibraryErrorSeverity.Info,
							["button"] = new JsonBundle
							{
								["text"] = lrs[AdapterLibraryResources.SignInButtonText],
								["action"] = "Authenticate"
							}
						}
					}.AsReadResult();
				}

				// A missing parent, or one without attributes, makes GetItem return null, and null
				// is passed to Browse as the parent.
				var parent = GetItem(arguments.GetBundle("parent"));
				using (var context = CreateContext(library))
				{
					var folder = library.Browse(context, parent);
					return new JsonBundle
					{
						["displayName"] = displayName,
						["items"] = folder.Items.Select(i => ToJson(libraryId, i)),
						["ancestors"] = folder.Ancestors.Reverse().Select(i => ToJson(libraryId, i))
					}.AsReadResult();
				}
			}
			catch (AdapterLibraryException ex)
			{
				// Library failures, including credential errors thrown by CreateContext, become an
				// error bundle, so the client shows the message inside the library view.
				Logger.Debug($"Failed to execute GetIndex for library '{displayName}'.");
				return new JsonBundle
				{
					["displayName"] = displayName,
					["error"] = this.ToJson(ex)
				}.AsReadResult();
			}
			catch (OperationCanceledException)
			{
				// Cancellation is reported as a plain error with only a short message, without
				// severity or details.
				return new JsonBundle
				{
					["displayName"] = displayName,
					["error"] = new JsonBundle()
					{
						["shortMessage"] = "Canceled"
					}
				}.AsReadResult();
			}
		}

		private List<JsonBundle> GetLibraries()
		{
			var bundles = new List<JsonBundle>();
			// Without the add-data license the client receives an empty list and shows no
			// libraries.
			if (!this.addDataEngine.HasAddDataLicense)
			{
				return bundles;
			}

			// Make sure multiple libraries with same name are disambiguated.
			var uniqueNameGenerator = new UniqueNameGenerator(null);

			// Enumerate all libraries - signing in to protected libraries is the responsibility of
			// the user interface! The user interface will, once they receive data from these, for
			// each library do some other operation that allows for new user prompts to be issued.
			foreach (var library in EnumerateLibraries())
			{
				var bundle = new JsonBundle
				{
					["id"] = library.Id.ToString(),
					["svgIcon"] = GetSvgIcon(library.Icon),
					["displayName"] = uniqueNameGenerator.CreateUniqueName(library.DisplayName),
					["capabilities"] = ToJson(library.Capabilities),
					["resources"] = ToJson(library.LibraryResources),
					["types"] = ToJson(library.ItemTypes)
				};

				bundles.Add(bundle);
			}

			return bundles;
		}

		/// <summary>
		/// The sequence is lazy, so IsVisible is evaluated again on every enumeration. HasLibraries
		/// stops at the first visible library.
		/// </summary>
		private IEnumerable<AdapterLibrary> EnumerateLibraries()
		{
			// Intentionally filtering on a per library basis to keep the loop going even if
			// there is an exception for one library. This way only the misbehaving library will
			// be removed from the list.
			return this.registry.Libraries.Where(l =>
			{
				try
				{
					return l.IsVisible;
				}
				catch (AdapterLibraryException ex)
				{
					Logger.Error("Could not determine external library visibility.", ex);
					return false;
				}
			});
		}

		private void OpenItem(JsonBundle bundle, Action<bool> done)
		{
			var libraryId = Guid.Parse(bundle.GetString("externalLibraryId"));
			var item = GetItem(bundle.GetBundle("item"));
			var library = this.registry.GetLibrary(libraryId);
			try
			{
				// The open runs inside a progress operation titled with the library name, and
				// completion is reported from inside the callback only after library.OpenItem
				// returns.
				var addDataContext = new AdapterLibraryAddDataContext(this.addDataEngine);
				var scenarioDescription = library.LibraryResources[AdapterLibraryResources.OpenLibraryItemDescriptionFormat];
				progressService.ExecuteWithProgress(
					library.DisplayName,
					Internal.Utilities.Localization.Format(scenarioDescription, library.DisplayName),
					() =>
					{
						using (var context = this.CreateContext(library))
						{
							library.OpenItem(context, addDataContext, item);
							done(true);
						}
					});
			}
			catch (Exception ex)
			{
				// Exceptions that reach this method are shown through the add-data error handling,
				// and the client is told the action failed.
				this.addDataController.HandleAddDataException(ex, library.DisplayName, null, true);
				done(false);
			}
		}

		private IReadResult GetDetails(string args)
		{
			var arguments = JsonBundle.Deserialize(args);
			var libraryId = Guid.Parse(arguments.GetString("externalLibraryId"));
			var item = GetItem(arguments.GetBundle("item"));
			var library = this.registry.GetLibrary(libraryId);
			try
			{
				using (var context = this.CreateContext(library))
				{
					// Each detail pair becomes a key/value bundle, keeping the order the library
					// returns.
					var details = library.GetDetails(context, item);
					return new JsonBundle
					{
						["additionalDetails"] = details.Select(kvp => new JsonBundle { ["key"] = kvp.Key, ["value"] = kvp.Value }).ToList()
					}.AsReadResult();
				}
			}
			catch (AdapterLibraryException ex)
			{
				// Credential and library errors become an error bundle with no additionalDetails
				// key.
				Logger.Debug($"Failed to execute GetDetails for library item '{item.Id}'.");
				return new JsonBundle
				{
					["error"] = this.ToJson(ex)
				}.AsReadResult();
			}
			catch (OperationCanceledException)
			{
				// Unlike GetIndex, cancellation yields an empty detail list rather than an error.
				return new JsonBundle
				{
					["additionalDetails"] = Array.Empty<object>()
				}.AsReadResult();
			}
		}

		private void ShowErrorDialog(JsonBundle bundle, Action<bool> done)
		{
			var libraryId = Guid.Parse(bundle.GetString("externalLibraryId"));
			var library = this.registry.GetLibrary(libraryId);
			var message = bundle.GetString("message");
			var details = bundle.GetString("details");
			// The client sends the severity as an integer, which is cast straight to the enum.
			var severity = (AdapterLibraryErrorSeverity)bundle.GetInt("severity");

			ErrorDialogPromptModel.Severity messageSeverity;
			switch (severity)
			{
				case AdapterLibraryErrorSeverity.Error:
					messageSeverity = ErrorDialogPromptModel.Severity.Error;
					break;
				case AdapterLibraryErrorSeverity.Warning:
					messageSeverity = ErrorDialogPromptModel.Severity.Warning;
					break;
				// Only Error and Warning map to dialog severities. Info, the severity GetIndex
				// uses for the sign-in message, and any other value throw here before done is
				// called.
				default:
					throw new EnumNotImplementedException<AdapterLibraryErrorSeverity>(severity);
			}

			this.addDataController.ShowErrorDialog(library.DisplayName, message, details, messageSeverity);
			done(true);
		}

		private void Authenticate(JsonBundle bundle, Action<bool> done)
		{
			var libraryId = Guid.Parse(bundle.GetString("externalLibraryId"));
			var library = this.registry.GetLibrary(libraryId);
			var handler = this.GetAuthenticationHandler(library);

			// A local iterator: the first yield hands the credentials prompt to the controller,
			// and the code after it runs only when the controller resumes the enumeration once the
			// prompt has filled in the model.
			IEnumerable<PromptRequest> PromptingOperation()
			{
				var credentialsPromptModel = library.Authentication.CreateCredentialsPromptModel(
					new DataAdapterExecutionContext(this));
				yield return new PromptRequest(credentialsPromptModel);

				Robustness.Validate(credentialsPromptModel.Credentials != null, "Credentials should not be null here.");
				// The handler may return null, for example when no credentials come out of the
				// prompt; nothing is stored then, and later calls still see that a prompt is
				// needed.
				var credentials = handler.HandleCredentialsPromptResult(credentialsPromptModel.Credentials);
				if (credentials != null)
				{
					this.StoreTransientCredentials(libraryId, credentials);
				}
			}

			void OnDone(Exception ex)
			{
				if (ex != null)
				{
					this.addDataController.HandleAddDataException(ex, library.DisplayName, null, true);
					done(false);
				}
				else
				{
					// On success the client's content browser is told to refresh this library, so
					// the newly stored credentials are used when its contents are fetched again.
					this.Update(
						"Elteno.Application.ContentBrowser.refreshExternalLibrary('{0}');", libraryId);
					done(true);
				}
			}

			// The controller runs the prompting iterator and then calls OnDone with the exception,
			// or with null on success.
			this.addDataController.InvokePromptingOperation(library.DisplayName, WebControlResources.DataAccessExternalLibrary_Authenticating, PromptingOperation, OnDone);
		}

		// Gets a somewhat complicated chain of objects that can prompt the user for
		// credentials and authenticate using them.
		private IAuthenticationHandler GetAuthenticationHandler(AdapterLibrary library)
		{
			// A new handler is built on each call. NeedsToPromptForCredentials, CreateContext and
			// Authenticate each obtain their own.
			var context = new DataAdapterExecutionContext(this);
			var service = this.RequireService<AuthenticationHandlerService>();
			var auth = library.Authentication;
			return service.GetHandler(context, auth.CredentialSource, auth.GetTokenSettingsProvider);
		}

		private bool NeedsToPromptForCredentials(AdapterLibrary library, CancellationToken cancellationToken)
		{
			// Transient credentials stored by Authenticate short-circuit the check, so no further
			// prompt decisions are made for that library.
			if (GetTransientCredentials(library.Id) != null)
			{
				return false;
			}

			var needsToPrompt = this.GetAuthenticationHandler(library).NeedsToPromptForCredentials(cancellationToken);
			// The result is either-shaped, and only its left side carries the prompt flags. Cases:
			// Left{NeedsToPrompt=true, Consent=false} returns true, so the caller shows sign-in;
			// Left{true, true} falls through to token registration and returns false; a right
			// value returns false.
			var willPrompt = needsToPrompt.IsLeft && needsToPrompt.Left.NeedsToPrompt && needsToPrompt.Left.Consent;

			if (!willPrompt)
			{
				return needsToPrompt.IsLeft ? needsToPrompt.Left.NeedsToPrompt : false;
			}

			var context = new DataAdapterExecutionContext(this);
			var settingsService = this.RequireService<TokenAuthenticationService>();
			var provider = library.Authentication.GetTokenSettingsProvider(context);
			// With consent given, the library's token settings are computed and added to the token
			// service, and no prompt is reported; this may call out and observes the shared
			// cancellation token.
			var settings = provider.ComputeSettings(context, cancellationToken);
			settingsService.AddResourceToToken(settings);
			return false;
		}

		// Creates a context to use when calling library methods for the given library.
		// The host is responsible for handling errors if one is thrown.
		private AdapterLibraryExecutionContext CreateContext(AdapterLibrary library)
		{
			var ct = this.CancellationToken;
			// When a prompt would be needed, a context without credentials or credential info is
			// returned instead of failing. Search and GetIndex check this first, so that path is
			// reached from OpenItem and GetDetails.
			if (this.NeedsToPromptForCredentials(library, ct))
			{
				return new AdapterLibraryExecutionContext(null, null, ct);
			}

			var handler = GetAuthenticationHandler(library);
			var credentials = GetTransientCredentials(library.Id);
			// A credential error is turned into an AdapterLibraryException with Error severity,
			// which GetIndex and GetDetails convert into error bundles.
			var error = handler.GetCredentialsInfo(credentials, ct, out var info);
			if (error != null)
			{
				throw (AdapterLibraryException)AdapterLibraryError.Create(error.GetErrorDetails())
					.Severity(AdapterLibraryErrorSeverity.Error)
					.LocalizedShortMessage(error.GetShortDisplayMessage());
			}

			return new AdapterLibraryExecutionContext(
				AdapterCredentialsValue.Create(info.Credentials),
				info,
				ct);
		}

		private void StoreTransientCredentials(Guid libraryId, AdapterCredentials credentials)
		{
			this.credentialsService.SetCredentials(new LibraryCredentialsKey(libraryId), credentials);
		}

		private AdapterCredentials GetTransientCredentials(Guid libraryId)
		{
			this.credentialsService.TryGetCredentials(new LibraryCredentialsKey(libraryId), out AdapterCredentials creds);
			return creds;
		}

		/// <summary>
		/// Value-equality key built fresh on every lookup. Equals matches only other keys of this
		/// private type with the same library id, so entries for one library are found again, and
		/// keys of any other type never match them.
		/// </summary>
		private sealed class LibraryCredentialsKey
		{
			private readonly Guid libraryId;

			public LibraryCredentialsKey(Guid libraryId)
			{
				this.libraryId = libraryId;
			}

			public override bool Equals(object obj)
			{
				return obj is LibraryCredentialsKey lck && lck.libraryId == this.libraryId;
			}

			public override int GetHashCode()
			{
				return this.libraryId.GetHashCode();
			}
		}

		private static AdapterLibraryItemInfo GetItem(JsonBundle bundle)
		{
			// A null bundle, or one without attributes, yields null instead of an item.
			var attributes = bundle?.GetBundles("attributes");
			if (attributes == null)
			{
				return null;
			}

			var attributesDictionary = attributes.ToDictionary(b => b.GetString("key"), b => b.GetString("value"));
			// Expects the "libraryId|itemId" form made by ToJson. Splitting at the first bar only
			// keeps any bars inside the item id: "g|a|b" gives "a|b".
			return new AdapterLibraryItemInfo(
				bundle.GetString("id").Split(new[] { '|' }, 2)[1],
				bundle.GetString("title"),
				bundle.GetString("typeName"),
				bundle.GetBool("isFolder"),
				attributesDictionary);
		}

		private static JsonBundle ToJson(Guid libraryId, AdapterLibraryItem item)
		{
			// The display string uses local time and the current culture's short date and time
			// formats, and it is null when no modified time is known.
			var d = item.Modified?.ToLocalTime();

			return new JsonBundle
			{
				["id"] = libraryId.ToString() + "|" + item.Id,
				["libraryId"] = libraryId,
				["title"] = item.Title,
				["description"] = item.Description,
				["parentPath"] = item.ParentPath,
				["attributes"] = item.Attributes.Select(a => new JsonBundle { ["key"] = a.Key, ["value"] = a.Value }),
				["lastModified"] = !d.HasValue ? null : (d.Value.ToShortDateString() + " " + d.Value.ToShortTimeString()),
				["lastModifiedMs"] = !item.Modified.HasValue ? 0.0 : (item.Modified.Value.ToUniversalTime() - new DateTime(1970, 01, 01)).TotalMilliseconds,
				["typeName"] = item.ItemType.Name,
				["isFolder"] = item.ItemType.IsFolder,
				["isEnabled"] = item.IsEnabled,
				["warningDescription"] = item.WarningDescription
			};
		}

		private JsonBundle ToJson(AdapterLibraryException ex)
		{
			// Full exception text is included only when the controller allows error details;
			// otherwise details is null.
			string details = this.addDataController.CanShowErrorDetails()
				? ExceptionHelper.GetErrorDialogStyleExceptionText(ex)
				: null;

			return new JsonBundle
			{
				["shortMessage"] = ex.Error.LocalizedShortMessage,
				["shortDescription"] = ex.Error.LocalizedShortDescription,
				["helpLink"] = ex.Error.HelpLinkUrl,
				["helpLinkText"] = ex.Error.LocalizedHelpLinkText,
				["severity"] = ex.Error.Severity,
				["details"] = details
			};
		}

		private static JsonBundle ToJson(AdapterLibraryCapabilities capabilities)
		{
			return new JsonBundle
			{
				["supportsMultipleTypes"] = capabilities.SupportsMultipleTypes,
				["supportsModifiedAttribute"] = capabilities.SupportsModifiedAttribute,
				["supportsTypeSorting"] = capabilities.SupportsTypeSorting
			};
		}

		private static JsonBundle ToJson(AdapterLibraryResources resources)
		{
			return new JsonBundle
			{
				["emptyLibraryDescription"] = resources[AdapterLibraryResources.EmptyLibraryDescription],
				["emptyLibraryLink"] = resources[AdapterLibraryResources.EmptyLibraryLink],
				["emptyLibraryLinkText"] = resources[AdapterLibraryResources.EmptyLibraryLinkText],
				["emptyLibrarySvg"] = resources[AdapterLibraryResources.EmptyLibrarySvg],
				["emptyDetailsMessage"] = resources[AdapterLibraryResources.EmptyDetailsMessage]
			};
		}

		private static JsonBundle ToJson(AdapterLibraryItemTypes itemTypes)
		{
			var bundle = new JsonBundle();
			// The result is keyed by type name, so the client looks up an item's type through its
			// typeName field.
			foreach (var type in itemTypes.Values)
			{
				bundle[type.Name] = new JsonBundle
				{
					["name"] = type.Name,
					["displayName"] = type.DisplayName,
					["svgIcon"] = GetSvgIcon(type.Icon),
					["svgIconDisabled"] = type.IconDisabled == null ? null : GetSvgIcon(type.IconDisabled),
					["isFolder"] = type.IsFolder
				};
			}

			return bundle;
		}

		private static JsonBundle GetSvgIcon(AdapterLibraryIcon icon)
		{
			// Icons that are not known ones carry their SVG text inline instead of a resource URL.
			if (!icon.KnownIcon.HasValue)
			{
				return new JsonBundle { ["content"] = icon.SvgContent };
			}

			string url;
			switch (icon.KnownIcon.Value)
			{
				case AdapterLibraryIcon.Known.Default:
					url = @"Images/Application/LibraryMain16x16.svg";
					break;
				case AdapterLibraryIcon.Known.DataStreams:
					url = @"Images/Data/Streaming16x16.svg";
					break;
				default:
					// Known values with no URL mapping throw rather than sending the client an
					// icon without a source.
					throw new EnumNotImplementedException<AdapterLibraryIcon.Known>(icon.KnownIcon.Value);
			}

			return new JsonBundle { ["url"] = url };
		}

		private static JsonBundle GetSvgIcon(AdapterLibraryItemIcon icon)
		{
			if (!icon.KnownIcon.HasValue)
			{
				return new JsonBundle { ["content"] = icon.SvgContent };
			}

			// Every known item icon gets a background except the disabled data table and the
			// folder.
			bool addBackground = true;
			string url;
			switch (icon.KnownIcon.Value)
			{
				case AdapterLibraryItemIcon.Known.DataConnection:
					url = @"Images/Application/DataConnection32x32.svg";
					break;
				case AdapterLibraryItemIcon.Known.DataTable:
					url = @"Images/Application/DataFilesIcon32x32.svg";
					break;
				case AdapterLibraryItemIcon.Known.DisabledDataTable:
					addBackground = false;
					url = @"Images/Application/DataFilesIconDisabled32x32.svg";
					break;
				case AdapterLibraryItemIcon.Known.EnabledStreamingTable:
					url = @"Images/Data/Streaming32x32.svg";
					break;
				case AdapterLibraryItemIcon.Known.DisabledStreamingTable:
					url = @"Images/Data/StreamingDisabled32x32.svg";
					break;
				case AdapterLibraryItemIcon.Known.Folder:
					url = @"Images/Application/folder32x32.svg";
					addBackground = false;
					break;
				default:
					throw new EnumNotImplementedException<AdapterLibraryItemIcon.Known>(icon.KnownIcon.Value);
			}

			return new JsonBundle { ["url"] = url, ["addBackground"] = addBackground };
		}

		private static AdapterLibrarySearchExpression ParseSearchExpression(string expression)
		{
			var searchExpression = new SearchExpression<AdapterLibraryItem>(
				expression,
				(AdapterLibraryItem item, string propertyName, out object value) =>
				{
					// Only the "Name" property is resolvable, and it matches against the item
					// title. Any other property name reports no value.
					if (propertyName == "Name")
					{
						value = item.Title;
						return true;
					}

					value = null;
					return false;
				});

			// The raw text travels with the match delegate, so a library can either use the text
			// itself or filter items with the delegate.
			return new AdapterLibrarySearchExpression(expression, searchExpression.Match);
		}
	}
}
