using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application {
    /// <summary>
    /// Defines the set of available tool menu categories.
    /// This API is still work in progress and may change significantly in any future release.
    /// Stability is not currently guaranteed.
    /// </summary>
    [ApiVersion("3.2.0")]
    public abstract class MenuCategory {
        /// <summary>
        /// The category used for the main menu. Tools placed in this category will be placed in the topmost "Tools"
        /// menu.
        /// </summary>
        [ApiVersion("3.2.0")]
        public static readonly MenuCategory Default = new DefaultMenuCategory();

        /// <summary>
        /// The category used for the "Export" column of the menu. Tools placed in this category will be placed in the
        /// "Export" menu.
        /// </summary>
        [ApiVersion("3.2.0")]
        public static readonly MenuCategory Export = new ExportMenuCategory();

        /// <summary>
        /// The category used for the "Open" section in the file menu.
        /// </summary>
        [ApiVersion("3.2.0")]
        public static readonly MenuCategory FileOpen = new FileOpenMenuCategory();

        /// <summary>
        /// The category used for the "Save" section in the file menu.
        /// </summary>
        [ApiVersion("3.2.0")]
        public static readonly MenuCategory FileSave = new FileSaveMenuCategory();

        /// <summary>
        /// Internal so that only categories defined in this assembly can exist.
        /// </summary>
        internal MenuCategory() {
        }

        /// <summary>
        /// Creates a category with the given list of menu categories. This can be used to create new menu section
        /// categories in the hierarchy. These categories will only be visible in File menu and in
        /// the menu that is displayed when right clicking on the visualization. For them to appear in the share menu
        /// the category needs to start from the "Share" (Share.Default) category.
        /// </summary>
        /// <returns>a CustomCategory</returns>
        [ApiVersion("10.10.0")]
        public static MenuCategory CreateCustom(params string[] path) {
            return new CustomCategory(path);
        }

        /// <summary>
        /// Checks whether this category contains the given category.
        /// </summary>
        /// <param name="menuCategory">the menu category to check.</param>
        /// <returns>True if a category contains other, false otherwise.</returns>
        internal bool Contains(MenuCategory menuCategory) {
            if (menuCategory == null)
                return false;

            // Containment follows the class hierarchy, so Default contains EngineeringInternal and
            // FileReplace because they derive from DefaultMenuCategory; a category never contains
            // its base.
            return ReferenceEquals(this, menuCategory) || menuCategory.GetType().IsSubclassOf(this.GetType());
        }

        /// <summary>
        /// Creates a menu category from backward compatibility 2.0 tool category.
        /// </summary>
        /// <param name="toolCategory">the tool category to create a menu category for.</param>
        /// <returns>the MenuCategory for the given category.</returns>
        /// <exception cref="NotSupportedException">on unsupported tool categories.</exception>
        internal static MenuCategory CreateBackwardCompatibility2_0_3MenuCategory(ToolCategory toolCategory) {
            // Only General and Export have a mapping; any other tool category throws.
            switch (toolCategory) {
                case ToolCategory.General:
                    return Default;
                case ToolCategory.Export:
                    return Export;
                default:
                    throw new NotSupportedException(Localization.FormatInvariant("The tool category {0} is not supported from a compatibility perspective.", toolCategory));
            }
        }

        /// <summary>
        /// Gets the path that a menu item would be placed on.
        /// </summary>
        /// <param name="menuCategory">The menu category.</param>
        /// <returns>The path, as a string array.</returns>
        /// <exception cref="InvalidOperationException">If category is not custom.</exception>
        internal static string[] GetPath(MenuCategory menuCategory) {
            if (menuCategory is CustomCategory customMenuCategory)
                return customMenuCategory.Path;

            throw ExceptionHelper.InvalidOperation("Attempt to get the menu path from a non-custom category");
        }

        /// <summary>
        /// Custom categories all share one class, so Contains matches them only by reference, never
        /// by path.
        /// </summary>
        internal sealed class CustomCategory : MenuCategory {
            public string[] Path { get; }

            public CustomCategory(string[] path) {
                Path = path;
            }
        }

        private class DefaultMenuCategory : MenuCategory {
        }

        private class ExportMenuCategory : MenuCategory {
        }

        private class FileOpenMenuCategory : MenuCategory {
        }

        internal static readonly MenuCategory Share = new ShareMenuCategory();

        internal static readonly MenuCategory EngineeringInternal = new EngineeringInternalMenuCategory();

        /// <summary>
        /// Derives from DefaultMenuCategory so that Default.Contains accepts it, while the override
        /// marks it engineering internal.
        /// </summary>
        private class EngineeringInternalMenuCategory : DefaultMenuCategory {
            internal override bool IsEngineeringInternal => true;
        }

        internal static readonly MenuCategory FileReplace = new FileReplaceMenuCategory();

        private class FileReplaceMenuCategory : DefaultMenuCategory {
        }

        private class FileSaveMenuCategory : MenuCategory {
        }

        internal static readonly MenuCategory MarkedRows = new MarkedRowsMenuCategory();

        private class MarkedRowsMenuCategory : MenuCategory {
        }

        internal static readonly MenuCategory Print = new PrintMenuCategory();

        private class PrintMenuCategory : MenuCategory {
        }

        private class ShareMenuCategory : MenuCategory {
        }

        /// <summary>
        /// Indicates whether this is an engineering internal category.
        /// </summary>
        internal virtual bool IsEngineeringInternal => false;
    }
}
