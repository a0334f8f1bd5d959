/*
 * Bridges the bookmark panel's client script and the server-side bookmark manager. Once services
 * are available, it subscribes to bookmark changes, registers a permissions trigger and collects
 * licensed, visible share tools under generated ids. Until then the manager field is null, so
 * every other member depends on that step. Client calls arrive as service methods carrying a
 * bookmark id or a JSON bundle, find the bookmark through one lookup helper and act on it. Results
 * and the current list flow back as queued script calls, and the set last sent to the client
 * decides whether to alert the user about changes.
 */
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Bookmarks;
using Bookmark = Elteno.Dxp.Application.AnalyticItems.Bookmark;
using BookmarkManager = Elteno.Dxp.Application.AnalyticItems.BookmarkManager;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;
using Elteno.Dxp.Web.Forms.Application;
using Elteno.Dxp.Web.Forms.Visuals;
using log4net;
using System;
using System.Collections.Generic;
using System.Text;
using Elteno.Dxp.Framework.Services;

namespace Elteno.Dxp.Web.Forms.Application {
	/// <summary>
	/// A serivce node for the bookmark panel.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class BookmarkService : ServiceNode {
		private static readonly ILog logger = LogManager.GetLogger(typeof(BookmarkService));

		private BookmarkManager bookmarkManager;
		/// <summary>
		/// Holds the bookmarks as of the last GetBookmarks call; compared against the manager's
		/// list to detect additions and deletions.
		/// </summary>
		private readonly HashSet<Bookmark> clientBookmarks = new HashSet<Bookmark>();
		/// <summary>
		/// Share tools keyed by a random GUID string created in ServicesAvailable; the same keys go
		/// to the client as ToolId and come back in InvokeShareTool.
		/// </summary>
		private readonly Dictionary<string, IShareTool> shareTools = new Dictionary<string, IShareTool>();

		/// <summary>
		/// Builds a JavaScript object literal that maps each component flag's name to its integer
		/// value, plus a parallel array of display names in the same official order; for two flags
		/// A=1 and B=2 the call receives {A:1,B:2} and the two display names in that order.
		/// </summary>
		private static ScriptChange CreateInitializeComponentsScript() {
			List<string> displayNames = new List<string>();

			StringBuilder jsonEnum = new StringBuilder();
			jsonEnum.Append('{');
			BookmarkManager.ForEachBookmarkComponentInOfficialOrder(flag => {
				// displayNames doubles as the item counter, so a comma goes before every entry
				// except the first.
				if (displayNames.Count > 0) {
					jsonEnum.Append(',');
				}

				jsonEnum.AppendFormat("{0}:{1}", flag, (int) flag);
				displayNames.Add(BookmarkManager.GetDisplayName(flag, true));
			});
			jsonEnum.Append('}');

			return new ScriptChange("Elteno.BookmarkPanel.initializeComponents({0},{1});",
				jsonEnum.ToString(), JsonSerializer.Serialize(displayNames.ToArray()));
		}

		#region Public methods

		/// <summary>
		/// Constructs a bookmark service named BookmarkService
		/// </summary>
		public BookmarkService() : base("BookmarkService") { }

		/// <summary>
		/// Adds a new bookmark with the arguments specified, if the current user may add bookmarks.
		/// </summary>
		[ServiceNodeMethodAttribute]
		public void CaptureBookmark(String arguments) {
			if (bookmarkManager.IsAddNewAvailableForCurrentUser()) {
				bookmarkManager.AddNew(arguments);
			}
		}

		[ServiceNodeMethodAttribute]
		public void InvokeShareTool(string arguments) {
			JsonBundle bundle = JsonBundle.Deserialize(arguments);
			IToolHandler toolHandler = this.GetService<IToolHandler>();

			IShareTool sharetool;
			// An unknown ToolId does nothing; ids are valid only for the tool set built in this
			// instance's ServicesAvailable.
			if (! shareTools.TryGetValue(bundle.GetString("ToolId", null), out sharetool))
				return;

			InteractWithBookmark(bundle.GetString("BookmarkId", null), b => {
				BookmarkContext ctx = new BookmarkContext(b, bookmarkManager);
				// The tool is checked against the specific bookmark before it runs, since whether
				// it is enabled is decided per bookmark context.
				if (! sharetool.IsEnabled(ctx))
					return;

				toolHandler.TryExecute(sharetool, ctx);
			});
		}

		/// <summary>
		/// Asks the server to apply the bookmark with the id specified.
		/// </summary>
		[ServiceNodeMethod]
		public void ApplyBookmark(String arguments) {
			JsonBundle bundle = JsonBundle.Deserialize(arguments);
			String uuid = bundle.GetString("BookmarkId", null);
			// A missing "value" reads as 0, which is greater than -1, so the bookmark is applied
			// with flags 0; only a negative value keeps 127. The key is lowercase, unlike "Value"
			// in EditBookmark.
			BookmarkComponentFlags componentFlags = (BookmarkComponentFlags)127;
			int stateInt = bundle.GetInt("value", 0);
			if (stateInt > -1) {
				componentFlags = (BookmarkComponentFlags)stateInt;
			}
			InteractWithBookmark(uuid, bookmark => bookmarkManager.Apply(bookmark, componentFlags, default(FilterBookmarkApplyMethod)));
		}

		/// <summary>
		/// Asks the server to change the name of a bookmark.
		/// </summary>
		[ServiceNodeMethodAttribute]
		public void EditBookmark(String arguments) {
			JsonBundle bundle = JsonBundle.Deserialize(arguments);
			String uuid = bundle.GetString("BookmarkId", null);
			String name = bundle.GetString("Value", null);
			InteractWithBookmark(uuid, bookmark => bookmarkManager.SetName(bookmark, name));
		}

		/// <summary>
		/// Send information about the visible bookmarks to the client in a JSON string.
		/// </summary>
		[ServiceNodeMethodAttribute]
		public void GetBookmarks() {
			// An alert is needed if any server bookmark is new to the client or any client
			// bookmark has vanished; only set membership is compared.
			bool changesToBeAlerted = false;

			// Enumerate all bookmarks rather than comparing counts and guids one by one since the
			// response time is expected to be within a millisecond in all circumstances.
			// Store all bookmarks and compare to the current bookmarks.

			HashSet<Bookmark> bookmarks = new HashSet<Bookmark>();

			JsonBundle settingsBundle = new JsonBundle();

			bool isSaved = false;
			var webAnalysis = bookmarkManager.GetService<IWebAnalysis>();
			if (webAnalysis != null)
				isSaved = !String.IsNullOrEmpty(webAnalysis.AnalysisPath);
			// isSaved is false both when no web analysis service exists and when its path is null
			// or empty.
			settingsBundle["isSaved"] = isSaved;

			foreach (Bookmark bookmark in bookmarkManager.GetBookmarks()) {
				bookmarks.Add(bookmark);

				if (!changesToBeAlerted && !clientBookmarks.Contains(bookmark)) {
					changesToBeAlerted = true;
				}
			}

			// The second pass runs only when the first found nothing new: for example, client
			// {A,B} and server {A} pass the first loop, and this loop finds B missing.
			if (!changesToBeAlerted) {
				// Enumerate all current bookmarks to make sure no bookmarks were deleted.
				foreach (Bookmark clientBookmark in clientBookmarks) {
					if (!bookmarks.Contains(clientBookmark)) {
						changesToBeAlerted = true;
						break;
					}
				}
			}

			// The set is replaced only after the comparison, so the next call compares against
			// what is about to be sent. On the first call the set is empty, so any existing
			// bookmark causes an alert; with no bookmarks at all, none does.
			clientBookmarks.Clear();
			clientBookmarks.AddRange(bookmarks);

			// The full list is always sent, changed or not; the alert is a separate script queued
			// only when something changed.
			EnqueueScript("Update", sb => sb.AppendFormat(
				"Elteno.BookmarkPanel.update({0}, {1});",
				SerializeJson(bookmarks),
				settingsBundle.ToJson()));

			if (changesToBeAlerted) {
				EnqueueScript("AlertChanges", sb => sb.Append("Elteno.BookmarkPanel.alertChanges();"));
			}
		}

		/// <summary>
		/// Asks the client to show a dialog with the bookmark URL to copy
		/// </summary>
		[ServiceNodeMethodAttribute]
		public void CopyBookmarkUrl(String arguments) {
			// Unlike ApplyBookmark and EditBookmark, the argument here is the raw bookmark id, not
			// a JSON bundle.
			InteractWithBookmark(arguments, bookmark => {
				MelbeNoLink link;
				// If no link is available, no dialog is shown at all.
				if (!bookmarkManager.TryGetMelbeNoLink(bookmark, out link)) {
					return;
				}

				// A null URL gives the dialog an empty string.
				Uri url = link.GetWebPlayerUrl((MelbeNoLink.PreferredOutput)10);

				EnqueueScript("ShowCopyDialog", sb => sb.AppendFormat(
					"Elteno.BookmarkPanel.showCopyBookmarkUrlDialog('{0}');", url != null ? url.AbsoluteUri : string.Empty));
			});
		}

		/// <summary>
		/// Asks the server to delete a bookmark
		/// </summary>
		[ServiceNodeMethodAttribute]
		public void DeleteBookmark(String arguments) {
			InteractWithBookmark(arguments, bookmark => bookmarkManager.Remove(bookmark));
		}

		/// <summary>
		/// Asks the server to update a bookmark to the current state of the analyis.
		/// </summary>
		[ServiceNodeMethodAttribute]
		public void UpdateBookmark(String arguments) {
			InteractWithBookmark(arguments, bookmark => bookmarkManager.Update(bookmark));
		}

		/// <summary>
		/// Asks the server to set a bookmark's visibility to public
		/// </summary>
		[ServiceNodeMethodAttribute]
		public void SetBookmarkPublic(String arguments) {
			InteractWithBookmark(arguments, bookmark => bookmarkManager.SetPublicVisibility(bookmark, true));
		}

		/// <summary>
		/// Asks the server to set a bookmark's visibility to private
		/// </summary>
		[ServiceNodeMethodAttribute]
		public void SetBookmarkPrivate(String arguments) {
			InteractWithBookmark(arguments, bookmark => bookmarkManager.SetPublicVisibility(bookmark, false));
		}

		/// <summary>
		/// Asks the server to save a private copy of a public bookmark
		/// </summary>
		[ServiceNodeMethodAttribute]
		public void SavePrivateCopy(String arguments) {
			InteractWithBookmark(arguments, bookmark=> bookmarkManager.SavePrivateCopy(bookmark));
		}

		#endregion Public methods

		protected override void Dispose(Boolean disposing) {
			// Unsubscribing and clearing the field stop BookmarksChanged from calling GetBookmarks
			// on a disposed service; the null check covers disposal before ServicesAvailable ran.
			if (disposing && bookmarkManager != null) {
				bookmarkManager.BookmarksChanged -= BookmarksChanged;
				bookmarkManager = null;
			}
			base.Dispose(disposing);
		}

		protected override void GetContentInitializationScripts(ScriptChanges scripts) {
			base.GetContentInitializationScripts(scripts);

			Boolean addNewAvailable = bookmarkManager.IsAddNewAvailableForCurrentUser();
			Boolean publishAvailable = bookmarkManager.IsPublishAvailableForCurrentUser();
			// The booleans are written by hand as the JavaScript literals true and false, while
			// the permissions handler in ServicesAvailable serializes the same values with
			// JsonSerializer.
			ScriptChange accessRightsScripts = new ScriptChange("Elteno.BookmarkPanel.initializeAccessRights({0},{1});", addNewAvailable ? "true" : "false", publishAvailable ? "true" : "false");
			if(logger.IsDebugEnabled) {
				logger.DebugFormat("BookmarkPanel.initializeAccessRights: AddNewAvailable={0}, PublishAvailable={1}", addNewAvailable, publishAvailable);
			}
			scripts.Add(accessRightsScripts);

			// Access rights are queued before the component map.
			scripts.Add(CreateInitializeComponentsScript());
		}

		protected override void ServicesAvailable() {
			base.ServicesAvailable();

			// Must run before any service method or initialization script, since all of them
			// dereference bookmarkManager.
			bookmarkManager = this.GetService<BookmarkManager>();
			bookmarkManager.BookmarksChanged += BookmarksChanged;

			// Register an event handler to listen to changes in bookmark permissions.
			Trigger permissionsChangedTrigger = bookmarkManager.GetPermissionsChangedTrigger();
			// Each time the trigger fires, both permissions are read again and pushed to the
			// client, so the panel's buttons follow permission changes made after initialization.
			EventManager.AddEventHandler(() => {
				Boolean addNewAvailable = bookmarkManager.IsAddNewAvailableForCurrentUser();
				Boolean publishAvailable = bookmarkManager.IsPublishAvailableForCurrentUser();
				Action<StringBuilder> updateAccessRightsAction = sb => sb.AppendFormat("Elteno.BookmarkPanel.updateAccessRights({0}, {1});", JsonSerializer.Serialize(addNewAvailable), JsonSerializer.Serialize(publishAvailable));
				EnqueueScript("UpdateAccessRights", updateAccessRightsAction);
			}, permissionsChangedTrigger);

			ToolRegistry toolRegistry = this.RequireService<ToolRegistry>();
			LicenseManager licenseManager = this.RequireService<LicenseManager>();

			// Only licensed tools for a bookmark context in the Share menu category are
			// considered; of those, tools that are not IShareTool or are not visible to this
			// service are skipped.
			foreach (Tool tool in toolRegistry.GetLicensedTools(licenseManager, typeof (BookmarkContext), new[] {MenuCategory.Share})) {
				IShareTool providerTool = tool as IShareTool; 
				if (providerTool == null)
					continue;

				if (!tool.InternalIsVisible(this))
					continue;

				// Keys are fresh GUIDs, so tool ids differ between service instances.
				shareTools[Guid.NewGuid().ToString()] = providerTool;
			}
		}

		/// <summary>
		/// Any change the manager reports re-sends the whole list through GetBookmarks.
		/// </summary>
		private void BookmarksChanged(Object sender, EventArgs e) {
			GetBookmarks();
		}

		/// <summary>
		/// Attempts to find the bookmark with the specfied id. If successful the action with the
		/// bookmark as argument is executed. If unsuccessful an error dialog is shown.
		/// </summary>
		private void InteractWithBookmark(String bookmarkId, Action<Bookmark> interaction) {
			Bookmark bookmark;
			// bookmarkId must parse as a Guid; the error dialog covers ids that parse but match no
			// bookmark.
			if (bookmarkManager.TryGetBookmark(new Guid(bookmarkId), out bookmark)) {
				interaction(bookmark);
			} else {
				EnqueueScript("ShowErrorDialog", sb => sb.AppendFormat("Elteno.BookmarkPanel.showErrorDialog('{0}','{1}');", WebControlResources.BookmarkErrorDialogTitle, WebControlResources.BookmarkErrorDialogMessage));
			}
		}

		private string SerializeJson(IEnumerable<Bookmark> bookmarks) {
			List<JsonBundle> toolsMenu = new List<JsonBundle>();
			// The tool menu is built once, and the same array is attached to every bookmark; a
			// null or empty MenuText is passed through without stripping.
			foreach (var kvp in shareTools) {
				JsonBundle bundle = new JsonBundle();

				string displayName = kvp.Value.MenuText;
				if (!String.IsNullOrEmpty(displayName))
					displayName = displayName.StripAccessKeys ();

				bundle["ToolId"] = kvp.Key;
				bundle["DisplayName"] = displayName;

				toolsMenu.Add(bundle);
			}
			JsonBundle[] tools = toolsMenu.ToArray ();

			// Author is included only when the web analysis configuration allows showing user
			// names.
			bool showUserName = this.GetService<IWebAnalysis>().Configuration.ShowUserName;

			List<JsonBundle> bundles = new List<JsonBundle>();
			foreach (Bookmark bookmark in bookmarks) {
				JsonBundle bundle = new JsonBundle();

				if (showUserName) {
					bundle["Author"] = bookmark.AuthorDisplayName;
				}

				bundle["Modified"] = BookmarkManager.FormatDate(bookmark.Modified);

				bundle["Id"] = bookmark.Id.ToString();
				bundle["IsPublic"] = bookmark.IsPublic;
				bundle["Name"] = bookmark.Name;
				bundle["Components"] = (int) bookmark.Components;
				// Modifiable tells the client whether the current user is the author or an
				// administrator of this bookmark.
				bundle["Modifiable"] = bookmarkManager.IsCurrentUserAuthorOrAdministrator(bookmark);
				bundle["Tools"] = tools;
				bundles.Add(bundle);
			}

			// The list is wrapped together with PendingSync, the manager's flag for an initial
			// synchronization that has not finished.
			var jsonBundle = new JsonBundle() {
				["Bookmarks"] = bundles.ToArray(),
				["PendingSync"] = bookmarkManager.PendingInitialSynchronization
			};
			return JsonSerializer.Serialize(jsonBundle);
		}
	}
}
