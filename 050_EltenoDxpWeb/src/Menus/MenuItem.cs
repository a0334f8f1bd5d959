using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application;
using static Elteno.Dxp.Application.Extension.HelpRegistry;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Keys = System.Windows.Forms.Keys;

namespace Elteno.Dxp.Web.Menus
{
	/// <summary>
	/// The menu item.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class MenuItem
	{
		/// <summary>
		/// Gets the children.
		/// </summary>
		/// <value>
		/// The children.
		/// </value>
		public MenuItem[] Children { get; private set; }

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>
		/// The display name.
		/// </value>
		public string DisplayName { get; private set; }

		/// <summary>
		/// Gets the identifier.
		/// </summary>
		/// <value>
		/// The identifier.
		/// </value>
		public MenuItemIdentifier Identifier { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance is separator.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is separator; otherwise, <c>false</c>.
		/// </value>
		public bool IsSeparator { get; private set; }

		/// <summary>
		/// Gets a value indicating whether this instance is sub menu.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is sub menu; otherwise, <c>false</c>.
		/// </value>
		public bool IsSubMenu { get; private set; }

		/// <summary>
		/// Gets the license feature.
		/// </summary>
		/// <value>
		/// The license feature.
		/// </value>
		public ILicensedFeature LicensedFeature { get; private set; }

		/// <summary>
		/// Gets the origin.
		/// </summary>
		/// <value>
		/// The origin.
		/// </value>
		public string Origin { get; private set; }

		/// <summary>
		/// Gets the shortcut keys.
		/// </summary>
		/// <value>
		/// The shortcut keys.
		/// </value>
		public Keys ShortcutKeys { get; private set; }

		/// <summary>
		/// Gets the tool tip.
		/// </summary>
		/// <value>
		/// The tool tip.
		/// </value>
		public string Tooltip { get; private set; }

		/// <summary>
		/// Creates the specified identifier.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <param name="displayName">The display name.</param>
		/// <returns></returns>
		public static MenuItem Create(MenuItemIdentifier identifier, string displayName)
		{
			// An item made this way has no tooltip, no licence feature and no shortcut, so it is
			// never matched by keyboard dispatch.
			return Create(identifier, displayName, null, null, Keys.None);
		}

		/// <summary>
		/// Creates the specified identifier.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="shortcutKeys">The shortcut keys.</param>
		/// <returns></returns>
		public static MenuItem Create(MenuItemIdentifier identifier, string displayName, Keys shortcutKeys)
		{
			return Create(identifier, displayName, null, null, shortcutKeys);
		}

		/// <summary>
		/// Creates the specified identifier.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="licensedFeature">The licensed feature.</param>
		/// <param name="shortcutKeys">The shortcut keys.</param>
		/// <returns></returns>
		public static MenuItem Create(MenuItemIdentifier identifier, string displayName, ILicensedFeature licensedFeature, Keys shortcutKeys = Keys.None)
		{
			// The tooltip is null here; passing the feature through this overload keeps it
			// distinct from the string overload below.
			return Create(identifier, displayName, null, licensedFeature, shortcutKeys);
		}

		/// <summary>
		/// Creates the specified identifier.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="tooltip">The tooltip.</param>
		/// <param name="licensedFeature">The licensed feature.</param>
		/// <param name="shortcutKeys">The shortcut keys.</param>
		/// <returns></returns>
		public static MenuItem Create(MenuItemIdentifier identifier, string displayName, string tooltip, ILicensedFeature licensedFeature = null, Keys shortcutKeys = Keys.None)
		{
			// The Origin is set only when a shortcut is given, and it is the value later handed to
			// LogUserAction after a shortcut runs the item.
			return new MenuItem
			{
				Identifier = identifier,
				DisplayName = (displayName ?? string.Empty).StripAccessKeys(),
				Tooltip = tooltip,
				ShortcutKeys = shortcutKeys,
				LicensedFeature = licensedFeature,
				Origin = shortcutKeys != Keys.None ? "KeyboardShortcut" : null,
			};
		}

		/// <summary>
		/// Creates the custom help menu item.
		/// </summary>
		/// <param name="item">The item.</param>
		/// <returns></returns>
		public static MenuItem CreateCustomHelpMenuItem(HelpItem item)
		{
			// The help text fills both the display name and the tooltip, so the tooltip always
			// repeats the caption.
			return Create(new MenuItemIdentifier(item), item.MenuText, item.MenuText);
		}

		/// <summary>
		/// Creates the separator.
		/// </summary>
		/// <returns></returns>
		public static MenuItem CreateSeparator()
		{
			// A separator has no identifier, display name or children; the registry skips it and
			// ToBundle emits only the separator flag.
			return new MenuItem { IsSeparator = true };
		}


		/// <summary>
		/// Creates the sub menu.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="children">The children.</param>
		/// <returns></returns>
		public static MenuItem CreateSubMenu(MenuItemIdentifier identifier, string displayName, IEnumerable<MenuItem> children)
		{
			return CreateSubMenu(identifier, displayName, null, children);
		}

		/// <summary>
		/// Creates the sub menu.
		/// </summary>
		/// <param name="identifier">The identifier.</param>
		/// <param name="displayName">The display name.</param>
		/// <param name="tooltip">The tooltip.</param>
		/// <param name="children">The children.</param>
		/// <returns></returns>
		public static MenuItem CreateSubMenu(MenuItemIdentifier identifier, string displayName, string tooltip, IEnumerable<MenuItem> children)
		{
			// Children is never null for a sub-menu made here: a null sequence becomes an empty
			// array, and the sequence is copied so later changes to the source do not reach the
			// menu.
			return new MenuItem
			{
				Identifier = identifier,
				DisplayName = (displayName ?? string.Empty).StripAccessKeys(),
				Tooltip = tooltip,
				IsSubMenu = true,
				Children = children != null ? children.ToArray() : new MenuItem[0],
			};
		}

		/// <summary>
		/// Creates the tool menu item.
		/// </summary>
		/// <param name="tool">The tool.</param>
		/// <returns></returns>
		public static MenuItem CreateToolMenuItem(Tool tool)
		{
			// The tool's shortcut value is cast straight to Keys, so it must already use the same
			// flag layout as Keys.
			return Create(new MenuItemIdentifier(tool), tool.MenuText, tool.MenuTooltipText, null, (Keys)tool.ShortcutKey);
		}

		/// <summary>
		/// Converts this instance into bundle.
		/// </summary>
		/// <param name="registry">The registry.</param>
		/// <param name="isInAuthorMode">if set to <c>true</c> [is in author mode].</param>
		/// <param name="hasDocumentLoaded">if set to <c>true</c> [has document loaded].</param>
		/// <returns></returns>
		/// <exception cref="System.InvalidOperationException">Expected children for sub-menu</exception>
		public JsonBundle ToBundle(MenuItemRegistry registry, bool isInAuthorMode, bool hasDocumentLoaded)
		{
			// Returns null when nothing should be shown: an empty sub-menu, a hidden item, or an
			// item with no handler.
			var bundle = new JsonBundle();
			if (IsSeparator)
			{
				return bundle.Add("IsSeparator", true);
			}

			if (IsSubMenu)
			{
				// Only a sub-menu built outside CreateSubMenu can reach this check.
				if (Children == null)
				{
					throw ExceptionHelper.InvalidOperation("Expected children for sub-menu");
				}

				bundle["DisplayName"] = DisplayName;
				if (!string.IsNullOrEmpty(Tooltip))
				{
					bundle["Tooltip"] = Tooltip;
				}

				// Starting as true drops any separator that would lead the list, and each later
				// separator is dropped when the kept bundle before it was also a separator. For
				// example, [sep, A, sep, sep, B, sep] becomes [A, sep, B, sep] here, then [A, sep,
				// B] after the trailing trim.
				var previousIsSeparator = true;
				var childBundles = Children
					.Select(c => c.ToBundle(registry, isInAuthorMode, hasDocumentLoaded))
					.Where(
						b =>
						{
							// Hidden children, handlerless children and empty nested sub-menus
							// come back as null and are dropped before the separator rule, so a
							// separator next to them still counts as adjacent.
							if (b == null)
							{
								return false;
							}

							var isSeparator = b.GetBool("IsSeparator", false);
							var retVal = !isSeparator || !previousIsSeparator;
							// The flag is updated only for bundles that reach here, so dropped
							// nulls do not reset it.
							previousIsSeparator = isSeparator;
							return retVal;
						})
					.ToArray();
				// At most one trailing separator can remain after the filter above, so a single
				// trim is enough.
				if (childBundles.Length != 0 && childBundles.Last().GetBool("IsSeparator", false))
				{
					childBundles = childBundles.Take(childBundles.Length - 1).ToArray();
				}

				// A sub-menu whose children all vanished is itself dropped, which lets empty
				// nesting collapse upward.
				if (childBundles.Length == 0 || childBundles.All(b => b.GetBool("IsSeparator", false)))
				{
					return null;
				}

				return bundle.Add("Children", childBundles);
			}

			MenuItemHandler menuItemHandler;
			// A leaf without a registered handler is never shown, even if it is in the menu tree.
			if (registry.TryGetHandler(Identifier, out menuItemHandler))
			{
				// IsVisible also returns false for an unlicensed handler, so unlicensed items are
				// removed instead of disabled.
				if (!menuItemHandler.IsVisible())
				{
					return null;
				}

				bundle["Id"] = Identifier.Identifier;
				// The override delegates are called on every bundle build, so the caption and
				// tooltip can follow current state.
				bundle["DisplayName"] = (menuItemHandler.OverrideDisplayName ?? (() => DisplayName))();
				if (ShortcutKeys != Keys.None)
				{
					bundle["Shortcut"] = ShortcutKeys.ToString();
				}

				var tooltip = (menuItemHandler.OverrideTooltip ?? (() => Tooltip))();
				if (!string.IsNullOrEmpty(tooltip))
				{
					bundle["Tooltip"] = tooltip;
				}

				// Items needing author mode stay listed but disabled outside it, and carry a
				// RequiresAuthor flag the client can show.
				var isActionAllowed = !menuItemHandler.RequiresAuthor || isInAuthorMode;
				bundle["Enabled"] = menuItemHandler.IsEnabled() && isActionAllowed;
				if (!isActionAllowed)
				{
					bundle["RequiresAuthor"] = true;
				}

				bundle["Checked"] = menuItemHandler.IsActive();
				return bundle;
			}

			return null;
		}
	}
}
