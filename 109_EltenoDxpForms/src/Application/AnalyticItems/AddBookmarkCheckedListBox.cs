/*
 * A checked list box that reports each item as two pixels taller than the base control does, and
 * owns an empty component container that is disposed along with it.
 */
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.AnalyticItems
{
    [DoNotUseOutsideAssembly]
    internal class AddBookmarkCheckedListBox : CheckedListBox
    {
        private IContainer components;

        public AddBookmarkCheckedListBox()
        {
            InitializeComponent();
        }

        #region PublicProperties

        /// <summary>
        /// The height of item in Checkbox
        /// </summary>
        public override int ItemHeight
        {
            get
            {
                // Adds 2 to whatever height the base control computes; for example, a base height
                // of 16 gives 18. Only the getter is overridden, so a set still goes to the base
                // control.
                return base.ItemHeight + 2;
            }
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
        }
    }
}
