using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Components
{
    /// <summary>
    /// Event arguments for the PopulateTitleBar event in the DocumentWindow class.
    /// </summary>
    [ApiVersion("3.0.0")]
    public sealed class PopulateTitleBarEventArgs : EventArgs
    {
        /// <summary>
        /// Buttons are kept in the order they were added. Duplicates are not rejected.
        /// </summary>
        private List<ToolStripButton> items;

        /// <summary>
        /// Only this assembly creates instances, so the internal list is always initialised.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal PopulateTitleBarEventArgs()
        {
            this.items = new List<ToolStripButton>();
        }

        /// <summary>
        /// Adds a button to the view titlebar.
        /// </summary>
        /// <param name="item">A toolstrip button item object.</param>
        /// <exception cref="ArgumentNullException"><paramref name="item"/> is a null reference.</exception>
        [ApiVersion("3.0.0")]
        public void AddButton(ToolStripButton item)
        {
            Robustness.ValidateArgumentNotNull("item", item);
            items.Add(item);
        }

        /// <summary>
        /// Adds a set of buttons to the view titlebar.
        /// </summary>
        /// <param name="items">The toolstrip buttons (cannot be <c>null</c> since that would be <c>null</c> item).</param>
        /// <exception cref="ArgumentNullException"><paramref name="items"/> is a null reference.</exception>
        [ApiVersion("3.0.0")]
        public void AddButtons(IEnumerable<ToolStripButton> items)
        {
            Robustness.ValidateArgumentNotNull("items", items);
            // The sequence is enumerated once, right away, and its buttons are appended in order.
            this.items.AddRange(items);
        }

        /// <summary>
        /// Returns the live list, so the raiser reads everything the handlers added.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal List<ToolStripButton> Items
        {
            get { return items; }
        }
    }
}
