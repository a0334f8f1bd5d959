/*
 * Shows a list of named items in a topmost popout and closes itself as soon as the list reports a
 * changed selection, keeping that choice in SelectedItem. The constructor fills the list and
 * applies the initial index before it subscribes to the change event, so the preselection does not
 * close the window straight away.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Forms.Application;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Components
{
    [DoNotUseOutsideAssembly]
    internal partial class VirtualComboBoxPopout : PopoutForm
    {
        public VirtualComboBoxPopout(Form owner, IEnumerable<INamable> items, int selectIndex) : base(owner)
        {
            InitializeComponent();
            this.TopMost = true;
            this.listBox.SetColors(new ControlColorSet
                {
                    SelectedBackgroundColor = SystemColors.Highlight
                });
            this.listBox.Invalidate(items);
            if (selectIndex >= 0)
                this.listBox.SelectIndex(selectIndex);
            this.listBox.SelectedItemChanged += SelectedItemChanged;
        }

        private VirtualComboBoxPopout()
        {
            InitializeComponent();
        }

        public INamable SelectedItem { get; private set; }

        private void SelectedItemChanged(object sender, EventArgs e)
        {
            this.SelectedItem = listBox.SelectedItem;
            this.TopMost = false;
            this.Close();
        }
    }
}
