/*
 * Shows the results of a search as a grouped, numbered list and keeps that list current while the
 * cached items change. The constructor wraps the searched item in a reference and the results in a
 * collection that is given the two trigger methods to hook each result's Refreshed and PathChanged
 * events. Any change to the collection rebuilds both the heading and the list. Activating a row
 * maps its index back into the collection, then opens either an element editor or a library file.
 * When the searched item's reference turns null the control closes itself, and Dispose removes
 * every subscription made here.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// A contol displaying the search results.
	/// </summary>
	[System.ComponentModel.DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class SearchResultsControl : DesignerPanelControl
	{
        /// <summary>
        /// Holds the results in display order. UpdateListView adds rows in this same order, which
        /// is what lets listView_ItemActivate use a row index directly as an index into this
        /// collection.
        /// </summary>
        private readonly CachedItemCollection<CachedItem> items;
        private readonly CachedItemReference<CachedItem> searchItem;
			private System.ComponentModel.IContainer components;
			private Label searchItemLabel;
			private ListView listView;
			private ColumnHeader No;
			private ColumnHeader Path;


			private SearchResultsControl()
		{
			InitializeComponent();
		}

        public SearchResultsControl(DesignerForm controller, IEnumerable<CachedItem> items, CachedItem searchItem)
			: base(controller)
		{
			InitializeComponent();

            listView.SmallImageList = controller.ResourceMapper.Images;
					
            this.searchItem = new CachedItemReference<CachedItem>(searchItem);
            this.searchItem.ItemChanged += this.searchItem_ItemChanged;
						this.searchItem.Value.NameChanged += Value_NameChanged;

            // The collection is built before the heading is set because UpdateNameHeader reads
            // items.Count. The list is filled before the change events are hooked, so the first
            // fill happens only once, here.
            this.items = new CachedItemCollection<CachedItem>(items, RegisterTriggersItem, DeRegisterTriggersItem);
            this.UpdateNameHeader();

            this.UpdateListView();
            this.items.ItemsChanged += this.items_ItemsChanged;
            this.items.ItemChanged += this.items_ItemsChanged;
        }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				if (this.items != null)
				{
                    items.ItemChanged -= this.items_ItemsChanged;
                    items.ItemsChanged -= this.items_ItemsChanged;
                    items.Dispose();
				}

				if (this.searchItem != null)
				{
					searchItem.ItemChanged -= this.searchItem_ItemChanged;
					// The value can already be null at this point, after searchItem_ItemChanged
					// closed the control; that handler has then already removed NameChanged.
					if (this.searchItem.Value != null)
					{
						this.searchItem.Value.NameChanged -= Value_NameChanged;
					}
					this.searchItem.Dispose();
				}
			}

			base.Dispose(disposing);
		}

        /// <summary>
        /// Hooks the two per-result events on the handler that the collection supplies for each
        /// item; DeRegisterTriggersItem removes the same pair.
        /// </summary>
        private static void RegisterTriggersItem(CachedItem item, EventHandler handler)
        {
					item.Refreshed += handler;
					item.PathChanged += handler;
        }

        private static void DeRegisterTriggersItem(CachedItem item, EventHandler handler)
        {
					item.Refreshed -= handler;
					item.PathChanged -= handler;
        }

		/// <summary>
		/// Updates the heading when the name changed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void Value_NameChanged(object sender, EventArgs e)
		{
			UpdateNameHeader();
		}

		/// <summary>
		/// Since this reference holds the search, a null value is an indication of that the search failed.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void searchItem_ItemChanged(object sender, CachedItemChangedEventArgs e)
		{
			if (searchItem.Value == null)
			{
                // Unregister so that we don't close this control twice.
                searchItem.ItemChanged -= this.searchItem_ItemChanged;

				// Value is already null at this point, so the item to unhook is taken from the
				// event arguments.
				e.OldValue.NameChanged -= Value_NameChanged;
				Close();
			}
		}

        private void items_ItemsChanged(object sender, EventArgs e)
        {
            UpdateNameHeader();
            UpdateListView();
        }

		/// <summary>
		/// Updates the contents of textbox that contains the heading.
		/// </summary>
		private void UpdateNameHeader()
		{
			searchItemLabel.Text = global::Elteno.Dxp.Internal.Utilities.Localization.Format(Resources.IsSearchResultsControlHeading, searchItem.Value.Name, items.Count);
		}

		/// <summary>
		/// Updates the list of search results.
		/// </summary>
		private void UpdateListView()
		{
			listView.Items.Clear();
			// Each group is numbered on its own. For results [element, file, element] the rows get
			// 1, 1, 2, and the file is number 1 in the files group.
			int nodeCounter = 1;
			int fileCounter = 1;

			foreach (CachedItem cachedItem in items)
			{
            bool isNode = true;
						ListViewGroup groupToUse = listView.Groups["elements"];
						// Anything that is not a CachedDxpFile goes to the elements group, while
						// listView_ItemActivate treats every row that is not a CachedModelElement
						// as a file.
						if (cachedItem is CachedDxpFile)
						{
							groupToUse = listView.Groups["files"];
							isNode = false;
						}
						listView.Items.Add(new ListViewItem(new string[] { isNode ? nodeCounter.ToString(global::Elteno.Dxp.Internal.Utilities.Localization.InvariantCulture) : fileCounter.ToString(global::Elteno.Dxp.Internal.Utilities.Localization.InvariantCulture), cachedItem.Path }, Controller.ResourceMapper.GetImageKey(cachedItem), groupToUse));

				if (isNode)
				{
					nodeCounter++;
				}
				else
				{
					fileCounter++;
				}
			}

			// Column 1 is the Path column; it is resized to fit its longest path after each
			// rebuild.
			listView.AutoResizeColumn(1, ColumnHeaderAutoResizeStyle.ColumnContent);
		}

		/// <summary>
		/// Opens an element editor for the associated node.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void listView_ItemActivate(object sender, EventArgs e)
		{
			if (listView.SelectedItems.Count > 0)
			{
				// SelectedIndices gives the position in listView.Items. That position matches the
				// position in items, because rows are added in collection order whatever their
				// group.
				int selectedIndex = listView.SelectedIndices[0];
                var selectedElement = items[selectedIndex] as CachedModelElement;
				if (selectedElement != null)
				{
					Controller.EditNode(selectedElement);
				}
				else
				{
                    var selectedDxpFile = (CachedDxpFile)items[selectedIndex];
					Controller.OpenFileFromLibrary(selectedDxpFile.LibraryEntry);
				}
			}
		}

		#region Windows Form Designer generated code

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SearchResultsControl));
			this.searchItemLabel = new System.Windows.Forms.Label();
			this.listView = new System.Windows.Forms.ListView();
			this.No = new System.Windows.Forms.ColumnHeader();
			this.Path = new System.Windows.Forms.ColumnHeader();
			((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// searchItemLabel
			// 
			resources.ApplyResources(this.searchItemLabel, "searchItemLabel");
			this.searchItemLabel.Name = "searchItemLabel";
			// 
			// listView
			// 
			resources.ApplyResources(this.listView, "listView");
			this.listView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.No,
            this.Path});
			this.listView.FullRowSelect = true;
			// The groups are made from their names and the headers in the resources: Mono deserializes
			// a ListViewGroup without items with a null Items collection, on which AddRange throws.
			this.listView.Groups.AddRange(new System.Windows.Forms.ListViewGroup[] {
            new System.Windows.Forms.ListViewGroup("elements", resources.GetString("listView.Groups.Header")),
            new System.Windows.Forms.ListViewGroup("files", resources.GetString("listView.Groups1.Header"))});
			this.listView.MultiSelect = false;
			this.listView.Name = "listView";
			this.listView.UseCompatibleStateImageBehavior = false;
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.ItemActivate += new System.EventHandler(this.listView_ItemActivate);
			// 
			// No
			// 
			resources.ApplyResources(this.No, "No");
			// 
			// Path
			// 
			resources.ApplyResources(this.Path, "Path");
			// 
			// SearchResultsControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.listView);
			this.Controls.Add(this.searchItemLabel);
			this.Name = "SearchResultsControl";
			this.Controls.SetChildIndex(this.searchItemLabel, 0);
			this.Controls.SetChildIndex(this.listView, 0);
			((System.ComponentModel.ISupportInitialize)(this.generalErrorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
