/*
 * Shows two tree views in tabs: one for several kinds of model element and one for data source
 * tables. After construction, Initialize must be called with the designer form. It builds search
 * views over the form's cache and passes them to the trees. Without the information modeler
 * license, the data sources tab is removed and data source tables are left out of the element
 * list. Selection changes in either tree, and tab switches, are raised as one SelectedNodesChanged
 * event, and SelectedNodes reads from whichever tab is showing.
 */
namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
    using System;
    using System.ComponentModel;
    using System.Windows.Forms;
    using System.Collections.Generic;
    using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
    using Elteno.Dxp.Data.InformationModel;
    using Elteno.Dxp.Internal;

    [DoNotUseOutsideAssembly]
    internal class NavigatorControl : UserControl
    {
        private IContainer components;
        private Panel contentPanel;
        private TabControl treeTabControl;
        private TabPage elementsTabPage;
        private TabPage dataSourcesTabPage;
        private InfoTreeControl elementsInfoTreeControl;
        private InfoTreeControl dataSourcesInfoTreeControl;

        public NavigatorControl()
        {
            InitializeComponent();
        }

        public void Initialize(DesignerForm controller)
        {
            List<ElementType> elementTypes = new List<ElementType>();
            
            elementTypes.Add(ElementType.Element);
            // This license check and the one below must agree, so that data source tables appear
            // in the elements tree only when their own tab exists too.
            if (controller.HasInformationModelerLicense)
            {
                elementTypes.Add(ElementType.DataSourceTable);
            }
            elementTypes.Add(ElementType.Relation);
            elementTypes.Add(ElementType.Key);
            elementTypes.Add(ElementType.Path);
            elementTypes.Add(ElementType.Property);
            elementTypes.Add(ElementType.View);

            SearchView elementsView = new SearchView(controller.Cache,
                elementTypes,
                true, false);

            elementsInfoTreeControl.Initiate(controller, elementsView);

            if (!controller.HasInformationModelerLicense)
            {
                treeTabControl.TabPages.Remove(dataSourcesTabPage);
            }
            else
            {
                SearchView dataSourcesView = new SearchView(controller.Cache,
                    new ElementType[] { ElementType.DataSourceTable }, false);

                // Subscribing the view to DataSourceAdded lets tables added to the cache later
                // appear in this tree; the elements view gets no such subscription here.
                controller.Cache.DataSourceAdded += new EventHandler<CachedItemChangedEventArgs>(dataSourcesView.NodeAdded);

                dataSourcesInfoTreeControl.Initiate(controller, dataSourcesView);
            }
        }

        public void SelectElementsTab()
        {
            if(treeTabControl.SelectedTab != elementsTabPage)
            {
                treeTabControl.SelectedTab = elementsTabPage;
            }
        }
        
        public void SelectDataSourcesTab()
        {
            if (treeTabControl.SelectedTab != dataSourcesTabPage)
            {
                treeTabControl.SelectedTab = dataSourcesTabPage;
            }
        }

        public void ExpandTo(CachedItem item)
        {
            // The elements tab is selected first so the node expanded in that tree is visible;
            // only the elements tree is searched.
            SelectElementsTab();
            elementsInfoTreeControl.ExpandTo(item);
        }

        public IList<CachedItem> SelectedNodes
        {
            get
            {
                // Any selected tab other than the elements tab, including none, reads from the
                // data sources tree.
                if(treeTabControl.SelectedTab == elementsTabPage)
                {
                    return elementsInfoTreeControl.SelectedNodes;
                }
                return dataSourcesInfoTreeControl.SelectedNodes;
            }
        }

        public event EventHandler SelectedNodesChanged;

        private void elementsInfoTreeControl_SelectedNodesChanged(object sender, EventArgs e)
        {
            OnSelectedNodesChanged();
        }

        private void dataSourcesInfoTreeControl_SelectedNodesChanged(object sender, EventArgs e)
        {
            OnSelectedNodesChanged();
        }

        private void OnSelectedNodesChanged()
        {
            if (SelectedNodesChanged != null)
            {
                SelectedNodesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A tab switch changes which tree SelectedNodes reads from, so listeners are told even
        /// though neither tree's selection changed.
        /// </summary>
        private void treeTabControl_SelectedIndexChanged(object sender, EventArgs e)
        {
            OnSelectedNodesChanged();
        }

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
            ComponentResourceManager resources = new ComponentResourceManager(typeof(NavigatorControl));
            this.contentPanel = new Panel();
            this.treeTabControl = new TabControl();
            this.elementsTabPage = new TabPage();
            this.dataSourcesTabPage = new TabPage();
            this.elementsInfoTreeControl = new InfoTreeControl();
            this.dataSourcesInfoTreeControl = new InfoTreeControl();
            this.contentPanel.SuspendLayout();
            this.treeTabControl.SuspendLayout();
            this.elementsTabPage.SuspendLayout();
            this.dataSourcesTabPage.SuspendLayout();
            this.SuspendLayout();
            // 
            // contentPanel
            // 
            this.contentPanel.Controls.Add(this.treeTabControl);
            resources.ApplyResources(this.contentPanel, "contentPanel");
            this.contentPanel.Name = "contentPanel";
            // 
            // treeTabControl
            // 
            this.treeTabControl.Controls.Add(this.elementsTabPage);
            this.treeTabControl.Controls.Add(this.dataSourcesTabPage);
            resources.ApplyResources(this.treeTabControl, "treeTabControl");
            this.treeTabControl.Name = "treeTabControl";
            this.treeTabControl.SelectedIndex = 0;
            this.treeTabControl.SelectedIndexChanged += new EventHandler(this.treeTabControl_SelectedIndexChanged);
            // 
            // elementsTabPage
            // 
            this.elementsTabPage.Controls.Add(this.elementsInfoTreeControl);
            resources.ApplyResources(this.elementsTabPage, "elementsTabPage");
            this.elementsTabPage.Name = "elementsTabPage";
            this.elementsTabPage.UseVisualStyleBackColor = true;
            // 
            // elementsInfoTreeControl
            // 
            resources.ApplyResources(this.elementsInfoTreeControl, "elementsInfoTreeControl");
            this.elementsInfoTreeControl.Name = "elementsInfoTreeControl";
            this.elementsInfoTreeControl.SelectedNodesChanged += new EventHandler(this.elementsInfoTreeControl_SelectedNodesChanged);
            // 
            // dataSourcesTabPage
            // 
            this.dataSourcesTabPage.Controls.Add(this.dataSourcesInfoTreeControl);
            resources.ApplyResources(this.dataSourcesTabPage, "dataSourcesTabPage");
            this.dataSourcesTabPage.Name = "dataSourcesTabPage";
            this.dataSourcesTabPage.UseVisualStyleBackColor = true;
            // 
            // dataSourcesInfoTreeControl
            // 
            resources.ApplyResources(this.dataSourcesInfoTreeControl, "dataSourcesInfoTreeControl");
            this.dataSourcesInfoTreeControl.Name = "dataSourcesInfoTreeControl";
            this.dataSourcesInfoTreeControl.SelectedNodesChanged += new EventHandler(this.dataSourcesInfoTreeControl_SelectedNodesChanged);
            // 
            // NavigatorControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Controls.Add(this.contentPanel);
            this.Name = "NavigatorControl";
            this.contentPanel.ResumeLayout(false);
            this.treeTabControl.ResumeLayout(false);
            this.elementsTabPage.ResumeLayout(false);
            this.dataSourcesTabPage.ResumeLayout(false);
            this.ResumeLayout(false);
        }
    }
}
