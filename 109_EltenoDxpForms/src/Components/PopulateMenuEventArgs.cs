using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// Event arguments for the PopulateMenu event in the DocumentWindow class.
    /// </summary>
    [ApiVersion("3.0.0")]
    public sealed class PopulateMenuEventArgs : EventArgs
    {
        /// <summary>
        /// Items are kept in the order they were added. Duplicates are not rejected.
        /// </summary>
        private List<ToolStripMenuItem> items;

        /// <summary>
        /// Only this assembly creates instances, so the internal list is always initialised.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal PopulateMenuEventArgs()
        {
            this.items = new List<ToolStripMenuItem>();
        }

        /// <summary>
        /// Adds a menu item to the view menu.
        /// </summary>
        /// <param name="item">A menu item object.</param>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is a null reference.</exception>
        [ApiVersion("3.0.0")]
        public void AddMenuItem(ToolStripMenuItem item)
        {
            Robustness.ValidateArgumentNotNull("item", item);

            items.Add(item);
        }

        /// <summary>
        /// Adds a set of menu items to the view menu.
        /// </summary>
        /// <param name="items">The menu items (cannot be <c>null</c> since that would be <c>null</c> item).</param>
        /// <exception cref="ArgumentNullException"><paramref name="items"/> is a null reference.</exception>
        [ApiVersion("3.0.0")]
        public void AddMenuItems(IEnumerable<ToolStripMenuItem> items)
        {
            Robustness.ValidateArgumentNotNull("items", items);

            // The sequence is enumerated once, right away, and its items are appended in order.
            this.items.AddRange(items);
        }

        /// <summary>
        /// Returns the live list, so the raiser reads everything the handlers added.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal List<ToolStripMenuItem> Items
        {
            get { return items; }
        }
	}
}
