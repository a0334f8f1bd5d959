using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Internal.Utilities;
using StringExtensions = Elteno.Dxp.Internal.StringExtensions;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    /// <summary>
    /// A drop down menu item. If both tag and text is empty, this drop down
    /// menu item is treated as a separator item.
    /// </summary>
    internal class DropDownMenuItem
    {
        /// <summary>
        /// Null means the item has no sub-menu; an empty list renders the same way, because
        /// children are only serialized when there is at least one.
        /// </summary>
        private readonly List<DropDownMenuItem> children;
        private readonly string tag;
        private readonly string identifier;
        private readonly string text;
        private string javascriptClickHandler;
        private List<object> javascriptClickHandlerArgs;
        private string imageUrl;
        private bool itemChecked;
        private bool enabled;
        private string tooltip;

        /// <summary>
        /// Both tag and text must be non-empty, so items built here are never separators. Only
        /// CreateSeparator yields the empty tag that ToBundle treats as a separator.
        /// </summary>
        public DropDownMenuItem(string tag, string text, IEnumerable<DropDownMenuItem> children = null) : this()
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("tag", tag);
            Robustness.ValidateArgumentNotNullOrEmptyString("text", text);

            this.tag = tag;
            // Access-key markers are stripped so the text shown on the page and the tooltip
            // fallback carry no access-key markers.
            this.text = StringExtensions.StripAccessKeys(text);

            imageUrl = null;
            javascriptClickHandlerArgs = null;
            javascriptClickHandler = null;
            enabled = true;
            tooltip = string.Empty;

            // The children are copied into a new list, so later changes to the caller's sequence
            // do not alter this menu.
            this.children = children != null ? children.ToList() : null;
            // Menus are limited to two levels. A child that has its own children makes
            // construction throw.
            ValidateChildren();
        }

        /// <summary>
        /// Every item, separators included, gets a fresh identifier. The page reports clicks by
        /// this identifier, not by Tag.
        /// </summary>
        private DropDownMenuItem()
        {
            identifier = Web.Utilities.Identifier.NewIdentifier();
        }

        public string Tag
        {
            get { return tag; }
        }

        public string Identifier
        {
            get { return identifier; }
        }

        public bool Checked
        {
            get { return itemChecked; }
            set { itemChecked = value; }
        }

        public string ImageUrl
        {
            get { return imageUrl; }
            set { imageUrl = value; }
        }

        /// <summary>
        /// Gets or sets the javascript click handler to use when this node is clicked.
        /// The arguments in JavascriptClickHandlerArgs are passed along with it in the item bundle.
        /// </summary>
        public string JavascriptClickHandler
        {
            get { return javascriptClickHandler; }
            set { javascriptClickHandler = value; }
        }

        public List<object> JavascriptClickHandlerArgs
        {
            get { return javascriptClickHandlerArgs; }
            set { javascriptClickHandlerArgs = value; }
        }

        public List<DropDownMenuItem> Children
        {
            get { return children; }
        }


        /// <summary>
        /// Gets or sets whether this item should be enabled.
        /// </summary>
        public virtual bool Enabled
        {
            get { return enabled; }
            set { enabled = value; }
        }

        public virtual string Tooltip
        {
            get { return tooltip; }
            set { tooltip = value; }
        }

        public bool EditOnly { get; set; }

        public static DropDownMenuItem CreateSeparator()
        {
            return new DropDownMenuItem();
        }

        public static string ToJson(IEnumerable<DropDownMenuItem> items)
        {
            return Json.JsonSerializer.Serialize(ToBundles(items).ToArray());
        }

        public static IEnumerable<Json.JsonBundle> ToBundles(IEnumerable<DropDownMenuItem> items)
        {
            return items.Select(delegate(DropDownMenuItem item) { return item.ToBundle(); });
        }

        /// <summary>
        /// Called when this drop down menu item is clicked.
        /// </summary>
        /// <returns>true if the drop down menu item handled the event, otherwise false.</returns>
        public virtual bool OnClicked()
        {
            return false;
        }

        /// <summary>
        /// Tries to invoke a click action on this drop down menu item or if not succesful and this instance has sub items, 
        /// tries then to find a drop down menu item with a matching identifier.
        /// </summary>
        /// <param name="actionId">The identifier of the action</param>
        /// <returns>True if an action was found and successfully invoked, otherwise false.</returns>
        public bool TryClick(string actionId)
        {
            // On a match, OnClicked is called but its result is ignored, so a matched item always
            // counts as handled even when OnClicked returns false.
            if (identifier.Equals(actionId, StringComparison.Ordinal))
            {
                OnClicked();
                return true;
            }

            if (children != null)
            {
                // The search is depth-first in list order, and the first match wins.
                foreach (DropDownMenuItem child in children)
                {
                    if (child.TryClick(actionId))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        private void ValidateChildren()
        {
            if (children == null)
            {
                return;
            }

            foreach (DropDownMenuItem child in children)
            {
                if (child.Children != null && child.Children.Count > 0)
                {
                    throw ExceptionHelper.Argument("A child drop down menu item cannot have own children.");
                }
            }
        }

        private Json.JsonBundle ToBundle()
        {
            Json.JsonBundle bundle = new Json.JsonBundle();
            // The separator test uses Tag only. A separator bundle carries no text, identifier or
            // children.
            if (string.IsNullOrEmpty(Tag))
            {
                bundle["separator"] = true;
            }
            else
            {
                bundle["text"] = text;
                bundle["enabled"] = Enabled;
                // The page receives the generated Identifier under "tag", not Tag. The click
                // callback sends this value back for lookup.
                bundle["tag"] = Identifier;
                bundle["imageUrl"] = imageUrl;
                bundle["jsClickHandler"] = javascriptClickHandler;
                bundle["jsClickHandlerArgs"] = javascriptClickHandlerArgs;
                bundle["checked"] = itemChecked;
                // An empty tooltip falls back to the item text, so every non-separator shows some
                // tooltip.
                bundle["tooltip"] = string.IsNullOrEmpty(Tooltip) ? text : Tooltip;

                if (Children != null && Children.Count > 0)
                {
                    bundle["children"] = Children.Select(delegate(DropDownMenuItem item) { return item.ToBundle(); }).ToArray();
                }
            }

            return bundle;
        }
    }
}
