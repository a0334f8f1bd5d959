using System;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    /// <summary>
    /// A tab page of the information designer that hosts one <see cref="DesignerPanelControl"/>,
    /// filling the page. The tab shows the panel's display name, with an asterisk while the panel
    /// is modified, and the panel's icon.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class DesignerTabPageControl : TabPage
    {
        private DesignerPanelControl contentPanel;

        /// <summary>
        /// The panel shown on the page.
        /// </summary>
        public DesignerPanelControl ContentPanel
        {
            get { return this.contentPanel; }
            set
            {
                if (this.contentPanel != null)
                {
                    this.contentPanel.DisplayNameChanged -= this.OnContentPanelDisplayNameChanged;
                    this.Controls.Remove(this.contentPanel);
                }

                this.contentPanel = value;
                if (value != null)
                {
                    value.Dock = DockStyle.Fill;
                    this.Controls.Add(value);
                    value.DisplayNameChanged += this.OnContentPanelDisplayNameChanged;
                }

                this.UpdateTitle();
            }
        }

        /// <summary>
        /// Finds the designer tab page the control stands on, or null when it stands on none.
        /// </summary>
        public static DesignerTabPageControl GetParentTabPage(Control control)
        {
            for (Control parent = control == null ? null : control.Parent; parent != null; parent = parent.Parent)
            {
                DesignerTabPageControl page = parent as DesignerTabPageControl;
                if (page != null)
                {
                    return page;
                }
            }

            return null;
        }

        private void OnContentPanelDisplayNameChanged(object sender, EventArgs e)
        {
            this.UpdateTitle();
        }

        private void UpdateTitle()
        {
            if (this.contentPanel == null)
            {
                this.Text = string.Empty;
                return;
            }

            this.Text = this.contentPanel.IsModified ? this.contentPanel.DisplayName + "*" : this.contentPanel.DisplayName;
            this.ImageKey = this.contentPanel.IconKey;
        }
    }
}
