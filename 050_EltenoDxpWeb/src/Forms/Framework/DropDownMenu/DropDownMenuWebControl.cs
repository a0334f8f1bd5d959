/*
 * Renders a button that opens a client-side drop-down menu and sends the menu's click callbacks
 * back to the server-side items. Items are indexed by their generated identifier in two
 * dictionaries, either once at construction or on every ShowDropDown when a factory is supplied.
 * ShowDropDown serializes the root items, with their children nested, into an initialize script.
 * When the client reports a click, ApplyActionCore looks up the identifier and lets the item
 * handle it through OnClicked, raising DropDownMenuItemClicked only when the item declines.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Web.Forms.Framework.DropDownMenu
{
    /// <summary>
    /// A naive implementation of a native drop down menu system for web.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DropDownMenuWebControl : ButtonWebControl
    {
        /// <summary>
        /// Children of root items, keyed by Identifier. Only one level is indexed because
        /// DropDownMenuItem rejects children that have children of their own.
        /// </summary>
        private readonly Dictionary<string, DropDownMenuItem> childMenuItems;
        /// <summary>
        /// Null when the fixed-items constructor is used. When set, the item list is rebuilt from
        /// it each time the menu is shown, so both dictionaries are empty until the first
        /// ShowDropDown and any click callback before then throws.
        /// </summary>
        private readonly Func<IEnumerable<DropDownMenuItem>> itemsFactoryMethod;
        private readonly Dictionary<string, DropDownMenuItem> rootMenuItems;

        /// <summary>
        /// Creates a new DropDownMenu web control.
        /// </summary>
        /// <param name="size">The size.</param>
        /// <param name="tooltip">The tooltip text.</param>
        /// <param name="menuItems">The menu items.</param>
        public DropDownMenuWebControl(Size size, string tooltip, string imageUrl, string imageOnMouseOver, IEnumerable<DropDownMenuItem> menuItems)
            : base(size)
        {
            ImageUrl = imageUrl;
            ImageUrlOnMouseOver = imageOnMouseOver;
            Tooltip = tooltip;

            Click += DropDownMenuWebControlClick;

            rootMenuItems = new Dictionary<string, DropDownMenuItem>();
            childMenuItems = new Dictionary<string, DropDownMenuItem>();

            // Indexes the fixed items at once, so clicks can be resolved without the menu ever
            // being shown.
            Init(menuItems);
        }

        public DropDownMenuWebControl(string tooltip, string imageUrl, string imageOnMouseOver, Func<IEnumerable<DropDownMenuItem>> itemsFactoryMethod)
            : base("features-button")
        {
            ImageUrl = imageUrl;
            ImageUrlOnMouseOver = imageOnMouseOver;
            Tooltip = tooltip;

            Click += DropDownMenuWebControlClick;

            rootMenuItems = new Dictionary<string, DropDownMenuItem>();
            childMenuItems = new Dictionary<string, DropDownMenuItem>();
            this.itemsFactoryMethod = itemsFactoryMethod;
        }

        public event EventHandler<DropDownMenuEventArgs> DropDownMenuItemClicked;

        internal void ShowDropDown(string additionalParams = null, string scriptName = null, Action<StringBuilder> additionalScript = null)
        {
            if (itemsFactoryMethod != null)
            {
                Init(itemsFactoryMethod.Invoke());
            }

            EnqueueScript(Id,
                          delegate(StringBuilder sb)
                              {
                                  // The bundles carry each item's Identifier under "tag", and that
                                  // is what the client sends back as callback arguments.
                                  // additionalParams is appended directly after the array, so it
                                  // must supply its own leading comma: Id "m1" with ",true" gives
                                  // initialize('m1',[...],true);.
                                  sb.AppendFormat("Elteno.Controls.DropDownMenu.initialize('{0}',{1}{2});",
                                                  Id, DropDownMenuItem.ToJson(rootMenuItems.Values), additionalParams ?? string.Empty);
                              });

            // The extra script is queued only when both a name and a builder are given; either one
            // alone is ignored.
            if (scriptName != null && additionalScript != null)
            {
                EnqueueScript(scriptName, additionalScript);
            }
        }

        protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
        {
            if ("DropDownMenuItemClicked".Equals(callbackIdentifier, StringComparison.Ordinal))
            {
                DropDownMenuItem dropDownMenuItem;

                // Root items are searched first. An identifier found in neither dictionary throws
                // instead of being passed on to the base class.
                if (!rootMenuItems.TryGetValue(arguments, out dropDownMenuItem) && !childMenuItems.TryGetValue(arguments, out dropDownMenuItem))
                {
                    throw ExceptionHelper.Argument("The clicked item {0} does not exist.", arguments);
                }

                // The base OnClicked returns false, so plain items reach DropDownMenuItemClicked
                // subscribers with their Tag. Subclasses that return true handle the click
                // themselves, and no event is raised.
                if (!dropDownMenuItem.OnClicked())
                {
                    OnDropDownMenuItemClicked(dropDownMenuItem);
                }

                return true;
            }

            // Callbacks other than menu clicks are left to the button's own handling.
            return base.ApplyActionCore(callbackIdentifier, arguments);
        }

        protected void Init(IEnumerable<DropDownMenuItem> menuItems)
        {
            // Clearing first lets repeated calls from ShowDropDown replace the previous set.
            // Dictionary.Add throws if two items share an identifier.
            rootMenuItems.Clear();
            childMenuItems.Clear();

            foreach (DropDownMenuItem menuItem in menuItems)
            {
                rootMenuItems.Add(menuItem.Identifier, menuItem);
                if (menuItem.Children != null)
                {
                    foreach (DropDownMenuItem childMenuItem in menuItem.Children)
                    {
                        childMenuItems.Add(childMenuItem.Identifier, childMenuItem);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the relative path of the svg image file to use for this web control.
        /// </summary>
        /// <returns>The relative path.</returns>
        protected override string GetSvgUrl()
        {
            return @"Images/Buttons/Actions.svg";
        }

        private void DropDownMenuWebControlClick(object sender, EventArgs e)
        {
            // A plain button click shows the menu with no extra parameters or script.
            ShowDropDown();
        }

        private void OnDropDownMenuItemClicked(DropDownMenuItem clickedItem)
        {
            // With no subscribers the click is dropped silently.
            if (DropDownMenuItemClicked != null)
            {
                DropDownMenuItemClicked(this, new DropDownMenuEventArgs(clickedItem.Tag, clickedItem));
            }
        }
    }
}
