/*
 * Computes the toolbar button state and the menu as JSON, caches the last strings, and pushes to
 * the client only the parts that changed. CreateButtonStateBundle and CreateMenuStateBundle build
 * the bundles, and ButtonState folds license checks into visibility. UpdateMenuAndButtonState
 * compares fresh JSON with the cached strings by ordinal equality. While a command transaction is
 * open, no new state is computed, and only a forced resend of the cached values can happen. The
 * cached menu string is also read through MenuStateJson and by client reads, and menu clicks from
 * the client run through ExecuteMenuItemHandler.
 */
using System.Text;
using System.Linq;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel;

using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.License;


using Elteno.Dxp.Json;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Services;

using Elteno.Dxp.Web.Menus;

namespace Elteno.Dxp.Web
{
	internal sealed partial class ApplicationWebView
	{
		private readonly MenuItemIdentifier bookmarkPanelMenuItemIdentifier;
		private readonly MenuItemIdentifier filterPanelMenuItemIdentifier;
		private readonly MenuItemRegistry menuItemRegistry;
		/// <summary>
		/// Last button state JSON sent; new JSON is compared with it to decide whether a script is
		/// needed.
		/// </summary>
		private string buttonStateJson;
		/// <summary>
		/// Volatile because MenuStateJson and the background-thread client reads read it outside
		/// the application thread.
		/// </summary>
		private volatile string menuStateJson;

		private JsonBundle CreateButtonStateBundle()
		{
			var customization = webAnalysis.Customization;
			
			// A missing filter panel setting counts as shown.
			bool showFilterPanel = customization.showFilterPanel ?? true;

			var analysis = Document;
			var documentLoaded = analysis != null;

			return new JsonBundle
			{
				["isAddingData"] = AddDataEngine.IsInProgress,
				["documentLoaded"] = documentLoaded,
				["dirty"] = documentLoaded && AnalysisApplication.DocumentManager.IsDirty,
				["author"] = webAnalysis.IsInAuthorMode,
				["dataCanvasVisible"] = IsDataCanvasVisible(),
				["anyLicensedVisualizations"] = visualizationsWebView.AnyLicensedVisualizations(),
				["fxPanelAvailable"] = fxPanelWebView.IsFxPanelAvailable(),

				// Author toolbar buttons
				["canAuthor"] = webAnalysis.CanEnterAuthorMode() && customization.showAuthor,
				["undo"] = ButtonState(customization.showUndoRedo, LicensedFeatures.UndoRedo, documentLoaded && analysis.CommandHistory.CanUndo()),
				["redo"] = ButtonState(customization.showUndoRedo, LicensedFeatures.UndoRedo, documentLoaded && analysis.CommandHistory.CanRedo()),
				["comments"] = ButtonState(customization.showCollaboration, LicensedFeatures.ViewCollaborationConversations, RequireHandler(MenuItemIdentifiers.ToggleCommentMode).IsEnabled()),
				["bookmarks"] = ButtonState(true, LicensedFeatures.BookmarkPanel, RequireHandler(bookmarkPanelMenuItemIdentifier).IsEnabled() && !IsDataCanvasVisible()),
				["filters"] = ButtonState(showFilterPanel, null, RequireHandler(filterPanelMenuItemIdentifier).IsEnabled() && !IsDataCanvasVisible()),
				["properties"] = ButtonState(true, LicensedFeatures.SimpleVisualizationProperties, webAnalysis.IsInAuthorMode && RequireHandler(MenuItemIdentifiers.EditVisualizationProperties).IsEnabled()),

				// Author toolbar controls
				["dataCanvas"] = ButtonState(true, LicensedFeatures.DataPanel, documentLoaded, IsDataCanvasVisible()),
				["find"] = ButtonState(true, LicensedFeatures.Find, documentLoaded),

				// Login display
				["isAnonymous"] = EltenoPrincipal.Current?.IsAnonymous,
				["showLogin"] = customization.showLogin
			};
		}
		private JsonBundle CreateMenuStateBundle()
		{
			return new JsonBundle
			{
				["items"] = menuItemRegistry.ToBundles(webAnalysis.IsInAuthorMode, Document != null)
			};
		}

		/// <summary>
		/// A button is visible only when requested visible and its license, if one is given, is
		/// enabled; a null license skips the check. Example: ButtonState(true, null, false) gives
		/// visible true, enabled false, toggled false.
		/// </summary>
		private JsonBundle ButtonState(bool visible, ILicensedFeature license, bool enabled, bool toggled = false)
		{
			return new JsonBundle()
			.Add("visible", visible && (license == null || licenseManager.IsEnabled(license)))
			.Add("enabled", enabled)
			.Add("toggled", toggled);
		}



		private bool IsDataCanvasVisible()
		{
			// False when no document view exists, for example while no document is loaded.
			return documentWebView?.IsDataCanvasVisible() ?? false;
		}

		private bool IsInsideTransaction()
		{
			ApplicationThread.ValidateOnApplicationThread();
			DocumentManager<Document> manager = this.AnalysisApplication.DocumentManager;
			if (manager == null)
			{
				return false;
			}

			// An open aggregated transaction and a command history that is not idle both count as
			// being inside a transaction.
			if (manager.CommandHistory.IsInsideAnAggregatedTransaction())
			{
				return true;
			}

			return !manager.CommandHistory.IsIdle;
		}

		private MenuItemHandler RequireHandler(MenuItemIdentifier id)
		{
			MenuItemHandler handler;
			if (menuItemRegistry.TryGetHandler(id, out handler))
			{
				return handler;
			}

			// A missing handler is replaced by one that does nothing and is never enabled, so the
			// button state code can call IsEnabled without null checks.
			return MenuItemHandler.CreateConsumerHandler(() => { }, () => false);
		}

		private void UpdateMenuAndButtonState(bool force = false)
		{
			string newMenuStateJson;
			string newButtonStateJson;
			bool mMenuChanged;
			bool mButtonsChanged;
			// Inside a transaction the cached JSON is reused; with force it is re-sent only when a
			// cache exists, otherwise nothing is sent.
			if (IsInsideTransaction())
			{
				newMenuStateJson = menuStateJson;
				newButtonStateJson = buttonStateJson;
				mMenuChanged = force && !string.IsNullOrEmpty(newMenuStateJson);
				mButtonsChanged = force && !string.IsNullOrEmpty(newButtonStateJson);
			}
			else
			{
				newMenuStateJson = CreateMenuStateBundle().ToJson();
				newButtonStateJson = CreateButtonStateBundle().ToJson();
				// Example: with force false and unchanged JSON, both flags are false and no script
				// is sent.
				mMenuChanged = force || !newMenuStateJson.EqualsOrdinal(menuStateJson);
				mButtonsChanged = force || !newButtonStateJson.EqualsOrdinal(buttonStateJson);
			}

			var updateScript = new StringBuilder();
			if (mButtonsChanged)
			{
				this.buttonStateJson = newButtonStateJson;
				updateScript.AppendFormat("Elteno.Application.updateState({0});", newButtonStateJson);
			}

			if (mMenuChanged)
			{
				this.menuStateJson = newMenuStateJson;
				// Only the button state is embedded in the script; the menu update carries no
				// data, and the new JSON is stored in menuStateJson, which the GetMenu read
				// returns.
				updateScript.Append("Elteno.Application.updateMenu();");
			}

			if (updateScript.Length > 0)
			{
				Update(updateScript.ToString());
			}
		}

		private void UpdateMenusAndToolbars(bool useView = false, bool force = false)
		{
			// With useView true the document view is in use for the whole block; otherwise the
			// using statement gets null and does nothing.
			using (useView ? DocumentView.BeginUse(this.DocumentView) : null)
			{
				this.UpdateMenuAndButtonState(force);
				// Toolbar tool state is skipped while a transaction is open, like the menu and
				// button state.
				if (!IsInsideTransaction())
				{
					this.toolbarWebView.UpdateToolState(this.menuItemRegistry, this.toolRegistry, this.panelRegistry, webAnalysis.IsInAuthorMode);
				}
			}
		}
		private void UpdateMenusAndToolbarsUsingView()
		{
			// Event handlers call this to defer the refresh to the application thread.
			ApplicationThread.InvokeAsynchronously(() => { UpdateMenusAndToolbars(useView: true);});
		}

		public string MenuStateJson
		{
			get { return this.menuStateJson; }
		}

		public void ExecuteMenuItemHandler(string args)
		{
			JsonBundle bundle = JsonBundle.Deserialize(args);
			string id = bundle.GetString("id");
			string origin = bundle.GetString("origin");
			MenuItemHandler handler;
			// Unknown ids and disabled handlers are ignored; an enabled handler logs the action
			// with its origin and runs through the platform view's asynchronous UI operation.
			if (menuItemRegistry.TryGetHandler(new MenuItemIdentifier(id, true), out handler) && handler.IsEnabled())
			{
				handler.LogUserAction(origin);
				implSpecificView.PerformAsynchronousUiOperation(handler.Execute);
			}
		}

	}
}
