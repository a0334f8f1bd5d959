using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Tools;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Keys = System.Windows.Forms.Keys;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Menus
{
	/// <summary>
	/// The menu item registry.
	/// </summary>
	internal sealed class MenuItemRegistry
	{
		/// <summary>
		/// The status.
		/// </summary>
		private class Status
		{
			public bool Enabled { get; set; }

			public bool Visible { get; set; }
		}

		/// <summary>
		/// Holds every sub-menu and leaf from the main menus and the context menus, keyed by
		/// identifier; separators are not stored.
		/// </summary>
		private readonly Dictionary<MenuItemIdentifier, MenuItem> menuItems = new Dictionary<MenuItemIdentifier, MenuItem>();

		/// <summary>
		/// Only items added through RegisterForPolling are tracked, each holding the last enabled
		/// and visible values that were reported.
		/// </summary>
		private readonly Dictionary<MenuItemIdentifier, MenuItemRegistry.Status> status = new Dictionary<MenuItemIdentifier, MenuItemRegistry.Status>();

		private Func<MenuItemIdentifier, MenuItemHandler> lookupHandlerFunc;

		private MenuItem[] menu;

		/// <summary>
		/// Occurs when [poll enabled changed].
		/// </summary>
		public event System.Action PollEnabledChanged;

		/// <summary>
		/// Assigns the handle lookup.
		/// </summary>
		/// <param name="lookup">The lookup.</param>
		/// <param name="allowReplace">if set to <c>true</c> [allow replace].</param>
		/// <exception cref="System.InvalidOperationException">Attempt to assign handler lookup twice</exception>
		public void AssignHandlerLookup(Func<MenuItemIdentifier, MenuItemHandler> lookup, bool allowReplace = false)
		{
			// A second lookup is rejected unless allowReplace is set; the null check runs after
			// this, so a null lookup never replaces an existing one.
			if (lookupHandlerFunc != null && !allowReplace)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to assign handler lookup twice");
			}

			Robustness.ValidateArgumentNotNull(nameof(lookup), lookup);
			this.lookupHandlerFunc = lookup;
		}

		/// <summary>
		/// Builds the menus.
		/// </summary>
		/// <param name="analysisApplication">The analysis application.</param>
		/// <exception cref="System.InvalidOperationException">Attempt to build menus twice</exception>
		/// <exception cref="System.InvalidOperationException">Attempt to add multiple sub menus with the same identifier: " + menuItem.Identifier.Identifier</exception>
		public void BuildMenus(AnalysisApplication analysisApplication)
		{
			if (menu != null)
			{
				throw ExceptionHelper.InvalidOperation("Attempt to build menus twice");
			}

			// Only the main menu is kept for ToBundles; context menus are used only to fill the
			// identifier dictionary.
			menu = MenuBuilder.Build(analysisApplication).ToArray();
			MenuItem[] contextMenus = MenuBuilder.BuildContextMenus(analysisApplication).ToArray();
			foreach (var m in menu)
			{
				PopulateMenuItemsDictionary(m);
			}

			foreach (var m in contextMenus)
			{
				PopulateMenuItemsDictionary(m);
			}

			void PopulateMenuItemsDictionary(MenuItem item)
			{
				if (item.IsSeparator)
				{
					return;
				}

				if (item.IsSubMenu)
				{
					// A duplicate sub-menu identifier throws, but for leaves the first one
					// registered wins silently, so a shared leaf keeps the shortcut and licence
					// feature of its first occurrence.
					if (menuItems.ContainsKey(item.Identifier))
					{
						throw ExceptionHelper.InvalidOperation("Attempt to add multiple sub menus with the same identifier: " + item.Identifier.Identifier);
					}

					menuItems.Add(item.Identifier, item);
					foreach (var subItem in item.Children)
					{
						PopulateMenuItemsDictionary(subItem);
					}
				}
				else
				{
					if (!menuItems.ContainsKey(item.Identifier))
					{
						menuItems.Add(item.Identifier, item);
					}
				}
			}
		}

		/// <summary>
		/// Determines whether [is item enabled] [the specified identifier].
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="isAuthor">if set to <c>true</c> [is author].</param>
		/// <returns></returns>
		public bool IsItemEnabled(MenuItemIdentifier id, bool isAuthor)
		{
			MenuItemHandler menuItemHandler;
			return this.TryGetHandler(id, out menuItemHandler) && menuItemHandler.IsEnabled() && !(menuItemHandler.RequiresAuthor && !isAuthor);
		}

		/// <summary>
		/// Determines whether [is item licensed] [the specified identifier].
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <returns></returns>
		public bool IsItemLicensed(MenuItemIdentifier id)
		{
			MenuItemHandler menuItemHandler;
			return this.TryGetHandler(id, out menuItemHandler) && menuItemHandler.IsLicensed();
		}

		/// <summary>
		/// Determines whether [is item visible] [the specified identifier].
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="isAuthor">if set to <c>true</c> [is author].</param>
		/// <returns></returns>
		public bool IsItemVisible(MenuItemIdentifier id, bool isAuthor)
		{
			MenuItemHandler menuItemHandler;
			// The author flag is ignored, so visibility depends only on the licence and the
			// handler's visible delegate.
			return this.TryGetHandler(id, out menuItemHandler) && menuItemHandler.IsVisible();
		}

		/// <summary>
		/// Polls this instance.
		/// </summary>
		public void Poll()
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			var changed = false;
			// The keys are copied first so that a change to status during the loop, such as
			// through a handler, does not invalidate the enumeration.
			foreach (var id in this.status.Keys.ToArray())
			{
				MenuItemHandler menuItemHandler;
				if (TryGetHandler(id, out menuItemHandler))
				{
					var enabled = menuItemHandler.IsEnabled();
					var visible = menuItemHandler.IsVisible();
					var itemStatus = this.status[id];
					// The event fires at most once per poll, however many items changed, and an
					// item with no handler keeps its old state.
					if (enabled != itemStatus.Enabled || visible != itemStatus.Visible)
					{
						itemStatus.Enabled = enabled;
						itemStatus.Visible = visible;
						changed = true;
					}
				}
			}

			if (changed)
			{
				this.PollEnabledChanged?.Invoke();
			}
		}

		/// <summary>
		/// Processes the key down.
		/// </summary>
		/// <param name="keyData">The key data.</param>
		/// <param name="browserEval">The browser eval.</param>
		/// <returns></returns>
		public bool ProcessKeyDown(int keyData, Func<string, object> browserEval)
		{
			var keys = (Keys)keyData;
			if (Keyboard.IsInputKey(keys))
			{
				// Input keys are left to the browser while focus is in a text field or a frame, so
				// typing is not taken over by shortcuts.
				var tag = (browserEval("Elteno.DomUtilities.getActiveElementTag();") as string ?? string.Empty).ToUpperInvariant();
				if (tag == "INPUT" || tag == "TEXTAREA" || tag == "IFRAME")
				{
					return false;
				}
			}

			// When several items share a shortcut, the first in dictionary order is the one run.
			var menuItem = this.menuItems.Values.FirstOrDefault(i => i.ShortcutKeys == keys);
			MenuItemHandler menuItemHandler;
			if (menuItem != null && this.TryGetHandler(menuItem.Identifier, out menuItemHandler) && menuItemHandler.IsVisible() && menuItemHandler.IsEnabled())
			{
				if (menuItemHandler.IsClientHandled)
				{
					browserEval($"Elteno.Application.ClientHandlers.invoke('{menuItem.Identifier.Identifier}');");
				}
				else
				{
					menuItemHandler.Execute();
				}

				// The action is logged only after it succeeds, since an exception from Execute
				// leaves this method first.
				menuItemHandler.LogUserAction(menuItem.Origin);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Registers for polling.
		/// </summary>
		/// <param name="menuItemIdentifier">The item identifier.</param>
		public void RegisterForPolling(MenuItemIdentifier menuItemIdentifier)
		{
			ApplicationThread.ValidateCurrentThreadIsApplicationThread();
			var itemStatus = new Status();
			MenuItemHandler menuItemHandler;
			if (TryGetHandler(menuItemIdentifier, out menuItemHandler))
			{
				itemStatus.Enabled = menuItemHandler.IsEnabled();
				itemStatus.Visible = menuItemHandler.IsVisible();
			}

			// Registering again replaces the stored state; with no handler the item is stored as
			// disabled and hidden until a poll finds one.
			this.status[menuItemIdentifier] = itemStatus;
		}

		/// <summary>
		/// To the bundles.
		/// </summary>
		/// <param name="isInAuthorMode">if set to <c>true</c> [is in author mode].</param>
		/// <param name="hasDocumentLoaded">if set to <c>true</c> [has document loaded].</param>
		/// <returns></returns>
		/// <exception cref="System.InvalidOperationException">The menu has not been built</exception>
		public JsonBundle[] ToBundles(bool isInAuthorMode, bool hasDocumentLoaded)
		{
			if (this.menu == null)
			{
				throw ExceptionHelper.InvalidOperation("The menu has not been built");
			}

			return this.menu.Select(m => m.ToBundle(this, isInAuthorMode, hasDocumentLoaded)).Where(b => b != null).ToArray();
		}

		/// <summary>
		/// Tries the menu item handler.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="menuItemHandler">The menu item handler.</param>
		/// <returns></returns>
		public bool TryGetHandler(MenuItemIdentifier id, out MenuItemHandler menuItemHandler)
		{
			menuItemHandler = null;
			if (this.lookupHandlerFunc != null)
			{
				menuItemHandler = this.lookupHandlerFunc(id);
			}

			// Returns false both before a lookup is assigned and when the lookup returns null for
			// the identifier.
			return menuItemHandler != null;
		}

		/// <summary>
		/// Tries the menu item.
		/// </summary>
		/// <param name="id">The identifier.</param>
		/// <param name="menuItem">The menu item.</param>
		/// <returns></returns>
		public bool TryGetItem(MenuItemIdentifier id, out MenuItem menuItem)
		{
			return this.menuItems.TryGetValue(id, out menuItem);
		}

		/// <summary>
		/// Updates the licenses.
		/// </summary>
		/// <param name="analysisApplication">The analysis application.</param>
		public void UpdateLicenses(AnalysisApplication analysisApplication)
		{
			LicenseManager licenseManager = analysisApplication.GetService<LicenseManager>();
			foreach (KeyValuePair<MenuItemIdentifier, MenuItem> keyValuePair in this.menuItems)
			{
				MenuItemHandler menuItemHandler;
				if (this.TryGetHandler(keyValuePair.Key, out menuItemHandler))
				{
					// Every stored item is passed its own feature, and a sub-menu with a handler
					// is updated the same way.
					menuItemHandler.UpdateLicenseStatus(licenseManager, keyValuePair.Value.LicensedFeature);
				}
			}
		}
	}
}
