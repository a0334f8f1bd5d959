/*
 * Lets a user build the ordered list of document operations held by an action link. On load, a
 * tree of available targets is built (user actions and two panels, bookmarks, then pages with
 * their visuals), and each node's Tag carries the object that decides which operation an add
 * produces. Adding, removing and moving change the link's Actions and then the list view, so each
 * list-view index stays equal to its Actions index. Button states are recomputed on every
 * Application.Idle tick, from the constructor's subscription until Dispose. ContentChanged follows
 * each edit, and SubscribeAccept and UnsubscribeAccept follow the tree gaining and losing focus.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Application.AnalyticItems;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	/// <summary>
	/// Provides a view of an action link.
	/// </summary>
	internal class ActionLinksControl : UserControl
	{
        /// <summary>
        /// Initializes a new instance of the <see cref="ActionLinksControl"/> class.
        /// </summary>
		public ActionLinksControl(DocumentNode documentNode) 
            : this()
		{
			// Chaining to the private constructor means designer setup, the fixed images and the
			// idle subscription are done before documentNode is stored; documentNode's context
			// later supplies the registries, document and bookmark manager.
			this.documentNode = documentNode;
		}

        /// <summary>
        /// Initializes a new instance of the <see cref="ActionLinksControl"/> class.
        /// </summary>
		private ActionLinksControl()
		{
			InitializeComponent();

			// Only these two images use constant keys; every other image added to either list gets
			// a fresh Guid string or a panel type name as its key.
			treeViewImageList.Images.Add(NoImageImageKey, Resources.NoIcon);
			treeViewImageList.Images.Add(FunctionFolderImageKey, Resources.ActionLinkFunctionFolder);

			// Application.Idle is a static event, so this handler keeps the control referenced
			// until Dispose removes it.
			System.Windows.Forms.Application.Idle += ApplicationIdle;
		}

        private const string FunctionFolderImageKey = "FUNCTIONFOLDER";
        private const string NoImageImageKey = "NOIMAGE";
        private readonly DocumentNode documentNode;
		/// <summary>
		/// The link being edited; its Actions list is the model the list view mirrors item by item,
		/// and it must be set before any add, move, remove or IsValid call, since those use it
		/// without a null check.
		/// </summary>
		private ActionLink actionLink;

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.TreeView availableActionsTreeView;
		private System.Windows.Forms.Label availableActionsLabel;
		private System.Windows.Forms.ListView selectedActionsListView;
		private System.Windows.Forms.Button removeButton;
		private System.Windows.Forms.Button addButton;
		private System.Windows.Forms.Button settingsButton;
		private System.Windows.Forms.Button moveUpButton;
		private System.Windows.Forms.Button moveDownButton;
		private System.Windows.Forms.ImageList treeViewImageList;
		private System.Windows.Forms.ImageList listViewImageList;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel;
		private System.Windows.Forms.Panel selectedLinksButtonPanel;
		private System.Windows.Forms.ColumnHeader columnHeader;
		private System.Windows.Forms.Panel addRemovePanel;
		private System.Windows.Forms.Panel selecteActionLinksPanel;
		private System.Windows.Forms.Label selectedActionsHeaderLabel;
        
		/// <summary>
		/// Notifies that the content has changed.
		/// </summary>
		public event EventHandler<EventArgs> ContentChanged;
		
		/// <summary>
		/// Notifies that the subscription was accepted.
		/// </summary>
		public event EventHandler<EventArgs> SubscribeAccept;

		/// <summary>
		/// Notifies that the unsubscription was accepted.
		/// </summary>
		public event EventHandler<EventArgs> UnsubscribeAccept;

		/// <summary>
        /// Gets or sets the action link displayed.
        /// </summary>
        [Browsable(false)]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public ActionLink ActionLink
		{
			get { return actionLink; }
			set { actionLink = value; }
		}

        /// <summary>
        /// Returns true if the control is valid.
        /// </summary>
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public bool IsValid
		{
			get
			{
				// An empty Actions list makes the control invalid; one or more operations make it
				// valid.
				return actionLink.Actions.Count > 0;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}

				// Unhooking the static Idle event stops UpdateUiState from running against this
				// control after it is disposed.
				System.Windows.Forms.Application.Idle -= ApplicationIdle;
			}
			base.Dispose( disposing );
		}

		/// <summary>
		/// Raises the <see cref="System.Windows.Forms.UserControl.Load"/> event.
		/// </summary>
		/// <param name="e">Empty event arguments.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);

            // Clearing first and then adding the function, bookmark and page roots in that order
            // fixes the top-level order of the tree.
            availableActionsTreeView.Nodes.Clear();
            this.PopulateFunctionTree();
            this.PopulateBookmarkTree();
            this.PopulatePageTree();
			
            // The list view is filled only if ActionLink was assigned before Load; setting the
            // property later does not refresh it.
            if (actionLink != null)
			{
				ReflectActionLink();
			}
		}

        /// <summary>
        /// Gets the prompt control for the supplied <see cref="ListViewItem"/>.
        /// </summary>
        private static PromptControl GetPromptControlForListViewItem(ListViewItem item)
        {
            // Builds a fresh view from the ViewRegistry of the operation's own context on every
            // call; a null item, a Tag that is not a DocumentOperation, a missing registry or a
            // missing view each yield null.
            if (item == null)
            {
                return null;
            }
            var subAction = item.Tag as DocumentOperation;
            if (subAction == null)
            {
                return null;
            }
            var registry = subAction.Context.GetService<ViewRegistry>();
            if (registry != null)
            {
                var view = registry.CreateView<DocumentOperationView>(subAction);
                if (view != null)
                {
                    return view.PromptControl;
                }
            }
            return null;
        }

		/// <summary>
		/// Returns true if the item supplied has a prompt control. Otherwise false.
		/// </summary>
		private static bool ListViewItemHasPromptControl(ListViewItem item)
		{
			// Follows the same lookup chain as GetPromptControlForListViewItem but returns false
			// wherever that method returns null.
			if( item == null )
			{
				return false;
			}
			var subAction = item.Tag as DocumentOperation;
			if( subAction == null )
			{
				return false;
			}
			var registry = subAction.Context.GetService<ViewRegistry>();
			if( registry != null )
			{
				var view = registry.CreateView<DocumentOperationView>(subAction);
				if( view != null )
				{
					return view.HasPromptControl;
				}
			}
			return false;
		}

		/// <summary>
		/// Populates the actionslist with sub action(s) represented by the node supplied.
		/// </summary>
		private void AddActionNodeToSelectedActions(TreeNode node)
		{
			if( node == null )
			{
				return;
			}

			// The Tag is tested against each known kind in order. A FunctionItemTag with Action
			// false, such as the tools folder, adds nothing, yet the list is still rebuilt and
			// ContentChanged is still raised.
			var page = node.Tag as Page;
			var visual = node.Tag as Visual;
			var function = node.Tag as FunctionItemTag;
			var panelFactory = node.Tag as PanelFactory;

			if (function != null && function.Action)
			{
                actionLink.Actions.Add(new RunUserActionDocumentOperation(function.Name));
			}
			else if(panelFactory != null)
			{
				actionLink.Actions.Add(new ShowHidePanelDocumentOperation(panelFactory.TypeId, true, true));
			}
			else if(page != null)
			{
				var gotoPageDocumentOperation = new GotoPageDocumentOperation(page);
				actionLink.Actions.Add(gotoPageDocumentOperation);
			}
			else if(visual != null)
			{
				var gotoVisualDocumentOperation = new GotoVisualDocumentOperation(visual);
				actionLink.Actions.Add(gotoVisualDocumentOperation);
			}
			else if(BookmarkActionLinkHelper.IsBookmarkTag(node.Tag))
			{
				actionLink.Actions.Add(BookmarkActionLinkHelper.CreateDocumentOperationFromTag(node.Tag));
			}

			// Rebuilds the whole list view from Actions instead of appending one item, so view and
			// model cannot drift apart after an add.
			ReflectActionLink();

			OnContentChanged();
		}

		private void AddButtonClick(object sender, EventArgs e)
		{
			AddSelectedActionToActionLink();
		}
		
        /// <summary>
		/// Adds the specified panel to the tree.
		/// </summary>
		private void AddPanel(Elteno.Dxp.Framework.DocumentModel.TypeIdentifier panel, TreeNode parent)
		{
			// The child node is tagged with the factory so that adding it produces a
			// ShowHidePanelDocumentOperation; its icon is stored under the factory's type name.
			var factory = documentNode.Context.GetService<PanelRegistry>().FindFactory(panel);
			var child = parent.Nodes.Add(factory.Title);
            var iconKey = factory.TypeId.Name;
            treeViewImageList.Images.Add(iconKey, factory.GetIcon());
            child.ImageKey = iconKey;
            child.SelectedImageKey = iconKey;
			child.Tag = factory;
		}

		private void AddSelectedActionToActionLink()
		{
			AddActionNodeToSelectedActions(availableActionsTreeView.SelectedNode);
		}

        /// <summary>
        /// Updates the UI state when the application is idle.
        /// </summary>
		private void ApplicationIdle(object sender, EventArgs e)
		{
			UpdateUiState();
		}

		private void AvailableActionsTreeViewEnter(object sender, EventArgs e)
		{
			OnSubscribeAccept();
		}

		private void AvailableActionsTreeViewKeyDown(object sender, KeyEventArgs e)
		{
			// Return in the tree adds the selected node, the same as a double-click or the Add
			// button.
			if (e.KeyCode == Keys.Return && availableActionsTreeView.SelectedNode != null)
			{
				AddActionNodeToSelectedActions(availableActionsTreeView.SelectedNode);
			}
		}

		private void AvailableActionsTreeViewLeave(object sender, EventArgs e)
		{
			OnUnsubscribeAccept();
		}

		private void AvailableActionsTreeViewNodeMouseDoubleClick(object sender, TreeNodeMouseClickEventArgs e)
		{
			// Only a left-button double-click adds the node; other buttons are ignored.
			if (e.Button == MouseButtons.Left)
			{
				AddActionNodeToSelectedActions(e.Node);
			}
		}

		private ListViewItem CreateListViewItemForSubAction(DocumentOperation subAction)
		{
			// Each item gets a Guid image key because ReflectActionLink clears and refills
			// listViewImageList; the Tag keeps the operation so moves, removals and settings can
			// map the item back to Actions.
			var view = documentNode.Context.GetService<ViewRegistry>().CreateView<DocumentOperationView>(subAction);
			var item = new ListViewItem(view.DisplayName); 

			var imageKey = Guid.NewGuid().ToString();
			listViewImageList.Images.Add(imageKey, view.Image);

			item.ImageKey = imageKey;
			item.Tag = subAction;
			return item;
		}

		private void MoveDownButtonClick(object sender, EventArgs e)
		{
			MoveSelectedSubActionDown();
		}

		private void MoveSelectedSubActionDown()
		{
			// Moves act on a single selected item only; the designer also sets MultiSelect to
			// false.
			if (selectedActionsListView.SelectedItems.Count != 1)
			{
				return;
			}
			var item = selectedActionsListView.SelectedItems[0];
			var subAction = item.Tag as DocumentOperation;
			var startIndex = selectedActionsListView.Items.IndexOf(item);
			var targetIndex = startIndex + 1;
			// With three items and index 2 selected, the target is 3, which is not below the
			// count, so nothing moves; with index 0, the target is 1.
			if (targetIndex >= selectedActionsListView.Items.Count)
			{
				return;
			}

            // Remove and insert run in one transaction so the model change is a single step; the
            // list view then repeats the same remove and insert with the same indices, keeping
            // positions aligned.
            actionLink.Transactions.ExecuteTransaction(() =>
            {
                ActionLink.Actions.RemoveAt(startIndex);
                ActionLink.Actions.Insert(targetIndex, subAction);
            });

			// The same ListViewItem is reinserted, so its text, image key and Tag carry over
			// unchanged.
			selectedActionsListView.Items.Remove(item);
			selectedActionsListView.Items.Insert(targetIndex, item);

			OnContentChanged();

			// Focus returns to the list view after a button click so the moved item's selection
			// stays visible.
			selectedActionsListView.Focus();
		}

		private void MoveSelectedSubActionUp()
		{
			if (selectedActionsListView.SelectedItems.Count != 1)
			{
				return;
			}
			var item = selectedActionsListView.SelectedItems[0];
			var subAction = item.Tag as DocumentOperation;
			var startIndex = selectedActionsListView.Items.IndexOf(item);
			// With index 0 selected, the target is -1 and the method returns; with index 2, the
			// operation moves to index 1.
			var targetIndex = startIndex - 1;
			if( targetIndex < 0 )
			{
				return;
			}

            actionLink.Transactions.ExecuteTransaction(() =>
            {
                ActionLink.Actions.RemoveAt(startIndex);
                ActionLink.Actions.Insert(targetIndex, subAction);
            });
			
			selectedActionsListView.Items.Remove(item);
			selectedActionsListView.Items.Insert(targetIndex, item);

			OnContentChanged();

			selectedActionsListView.Focus();
		}

		private void MoveUpButtonClick(object sender, EventArgs e)
		{
			MoveSelectedSubActionUp();
		}

		private void OnContentChanged()
		{
			// The event is raised with null arguments, so handlers must not read e; the same holds
			// for the two accept events below.
			if (ContentChanged != null)
			{
				ContentChanged(this, null);
			}
		}

		private void OnSubscribeAccept()
		{
			if (SubscribeAccept != null)
			{
				SubscribeAccept(this, null);
			}
		}

		private void OnUnsubscribeAccept()
		{
			if (UnsubscribeAccept != null)
			{
				UnsubscribeAccept(this, null);
			}
		}

		private void PopulateBookmarkTree()
		{
			// The helper fills the bookmark root from the BookmarkManager; the root's icon comes
			// from the bookmark panel's factory under a Guid key.
			var bookmarkNode = new TreeNode(Resources.BookmarkActionLinkNode);
            BookmarkActionLinkHelper.PopulateBookmarkNode(documentNode.Context.GetService<BookmarkManager>(), bookmarkNode, treeViewImageList);
			var bookmarkManager =documentNode.Context.GetService<PanelRegistry>().FindFactory(typeof(AnalysisBookmarkPanelNode));
            var iconKey = Guid.NewGuid().ToString();
            treeViewImageList.Images.Add(iconKey, bookmarkManager.GetIcon());
            bookmarkNode.ImageKey = iconKey;
            bookmarkNode.SelectedImageKey = iconKey;

            // Strips the ContextMenuStrip from every descendant node the helper created, recursing
            // through all levels.
            RemoveContextMenus(bookmarkNode.Nodes);
            availableActionsTreeView.Nodes.Add(bookmarkNode);
		}
		private void PopulateFunctionTree()
		{
            var rootFunctionTreeNode = new TreeNode(Resources.ActionLinkFunctions);
			var imageKey = Guid.NewGuid().ToString();
			treeViewImageList.Images.Add(imageKey, Resources.FunctionActionLink);
			rootFunctionTreeNode.ImageKey = imageKey;
			rootFunctionTreeNode.SelectedImageKey = imageKey;

		    availableActionsTreeView.Nodes.Add(rootFunctionTreeNode);

            foreach (var userAction in UserAction.GetAvailableUserActions())
            {
                var functionNode = rootFunctionTreeNode.Nodes.Add(userAction.DisplayName);
                // A FunctionItemTag with Action true marks a runnable user action, and adding it
                // creates a RunUserActionDocumentOperation by name.
                functionNode.Tag = new FunctionItemTag(userAction.Name, true);

            }

            var functionNodeToolsAndSettings = rootFunctionTreeNode.Nodes.Add(Resources.ActionLinksControlView);

            functionNodeToolsAndSettings.ImageKey = FunctionFolderImageKey;
            functionNodeToolsAndSettings.SelectedImageKey = FunctionFolderImageKey;
            // The folder's tag has Action false, so both the Add button and a double-click on the
            // folder itself do nothing.
            functionNodeToolsAndSettings.Tag = new FunctionItemTag(string.Empty, false);

		    AddPanel(PanelTypeIdentifiers.FilterPanel, functionNodeToolsAndSettings);
            AddPanel(PanelTypeIdentifiers.DetailsOnDemandPanel, functionNodeToolsAndSettings);
		}

		private void PopulatePageTree()
		{
            var root = new TreeNode(Resources.ActionLinkPagesAndVisuals);
            var imageKey = Guid.NewGuid().ToString();
			treeViewImageList.Images.Add(imageKey, Resources.ActionLinkPages);
            root.ImageKey = imageKey;
            root.SelectedImageKey = imageKey;
            availableActionsTreeView.Nodes.Add(root);

            // Initialize standard page image
            var pageImageKey = Guid.NewGuid().ToString();
            treeViewImageList.Images.Add(pageImageKey, Resources.ActionLinkSpecificPageImage);

            // Collect all mod visuals
            var modVisuals = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<ModDefinition, System.Action<byte[]>>>();
            
            // Each page node is tagged with its Page and each visual node with its Visual, so
            // adding them yields the goto-page or goto-visual operation. Mod visual pairs
            // collected here are handed to ModDefinitionIconCache.RenderModIconsAsync together
            // with the document and MainForm.Current after the loop.
            var document = documentNode.Context.GetService<Elteno.Dxp.Application.Document>();
            foreach (var page in document.Pages)
            {
                var pageNode = new TreeNode(page.Title) { Tag = page, ImageKey = pageImageKey, SelectedImageKey = pageImageKey };
                root.Nodes.Add(pageNode);
                foreach (var visual in page.Visuals)
                {
                    var visualNode = new TreeNode(visual.Title) { Tag = visual };
                    
                    // Check if it's a mod visual
                    var modDefinition = visual.As<ModVisualization>()?.ModReference?.ModDefinition;
                    // A mod visual's node is added without an image key; the icon is set only when
                    // the callback for its ModDefinition runs with the icon bytes.
                    if (modDefinition != null)
                    {
                        // This is a mod visual - add it to async collection
                        modVisuals.Add(new System.Collections.Generic.KeyValuePair<ModDefinition, System.Action<byte[]>>(
                            modDefinition,
                            iconBytes =>
                            {
                                // The callback can run after the control is disposed, and it then
                                // returns without touching the image list or the node.
                                if (IsDisposed)
                                {
                                    return;
                                }

                                // Image.FromStream needs its stream to stay open for the life of a
                                // GDI+ image, so the icon is copied into a bitmap of its own and
                                // the stream is disposed at once.
                                using (var ms = new System.IO.MemoryStream(iconBytes))
                                using (var decodedIcon = System.Drawing.Image.FromStream(ms))
                                {
                                    // The decoded icon is copied into a new Bitmap, which is what
                                    // the image list keeps once the stream and the decoded image
                                    // are disposed.
                                    var icon = new System.Drawing.Bitmap(decodedIcon);
                                    var iconKey = Guid.NewGuid().ToString();
                                    treeViewImageList.Images.Add(iconKey, icon ?? Resources.UnknownVisual);
                                    visualNode.ImageKey = iconKey;
                                    visualNode.SelectedImageKey = iconKey;
                                }
                            }));
                    }
                    else
                    {
                        // Regular visual - load immediately
                        var registry = visual.Context.GetService<VisualRegistry>();
                        // A missing factory or a null icon falls back to Resources.UnknownVisual,
                        // so every regular visual node gets an image.
                        var factory = registry.LookupFactory(visual.TypeId);
                        var icon = factory == null ? null : factory.GetIcon();
                        var iconKey = Guid.NewGuid().ToString();
                        treeViewImageList.Images.Add(iconKey, icon ?? Resources.UnknownVisual);
                        visualNode.ImageKey = iconKey;
                        visualNode.SelectedImageKey = iconKey;
                    }
                    
                    pageNode.Nodes.Add(visualNode);
                }
            }

            // Render all mod icons asynchronously
            Elteno.Dxp.Forms.WebView.ModDefinitionIconCache.RenderModIconsAsync(
                document,
                MainForm.Current,
                modVisuals);
		}

		private void ReflectActionLink()
		{
			// Clearing the image list together with the items stops the Guid-keyed images from
			// building up across rebuilds.
			selectedActionsListView.Items.Clear();
			listViewImageList.Images.Clear();
			foreach (var subAction in actionLink.Actions)
			{
				selectedActionsListView.Items.Add(CreateListViewItemForSubAction(subAction));
			}
		}

		private void RemoveButtonClick(object sender, EventArgs e)
		{
			RemoveSelectedActionFromActionLink();
		}

		private void RemoveContextMenus(TreeNodeCollection treeNodeCollection )
		{
			foreach( TreeNode node in treeNodeCollection )
			{
				node.ContextMenuStrip = null;
				RemoveContextMenus(node.Nodes);

			}
		}

		private void RemoveSelectedActionFromActionLink()
		{
			if (selectedActionsListView.SelectedItems.Count == 0)
			{
				return;
			}

            // The first selected index is saved before the rebuild. With three items and index 2
            // removed, two remain, so the index is clamped to 1 and item 1 is selected; removing
            // the only item leaves nothing to select.
            var selectedIndex = selectedActionsListView.SelectedIndices[0];
			foreach (ListViewItem item in selectedActionsListView.SelectedItems)
			{
				var action = item.Tag as DocumentOperation;
				if (action != null)
				{
                    // Each operation is removed by reference in its own transaction; items whose
                    // Tag is not a DocumentOperation are skipped.
                    actionLink.Transactions.ExecuteTransaction(() => actionLink.Actions.Remove(action));
				}
			}
            
			ReflectActionLink();
			OnContentChanged();

            // Try to keep same selection index if possible
			if (selectedIndex > (selectedActionsListView.Items.Count - 1))
			{
				selectedIndex = selectedActionsListView.Items.Count - 1;
			}
			if (selectedActionsListView.Items.Count > 0)
			{
				selectedActionsListView.Items[selectedIndex].Selected = true;
			}
		}

		private void SelectedActionsListViewMouseDoubleClick(object sender, MouseEventArgs e)
		{
			// A hit test at the mouse position picks the item; a double-click on empty space does
			// nothing.
			ListViewItem selectedListViewItem = selectedActionsListView.GetItemAt(e.X, e.Y);
			if (selectedListViewItem != null)
			{
				ShowSettingsForListViewItem(selectedListViewItem);
			}
		}

		private void SelectedActionsListViewKeyDown(object sender, KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Delete)
			{
				RemoveSelectedActionFromActionLink();
			}
		}

		private void SelectedActionsListViewSizeChanged(object sender, EventArgs e)
		{
			// Keeps the single headerless column as wide as the list's client area less one pixel.
			columnHeader.Width = selectedActionsListView.ClientRectangle.Width - 1;
		}
		
		/// <summary>
		/// Returns true if the selected sub action in the action link has settings.
		/// Otherwise false;
		/// </summary>
		private bool SelectedItemHasSettings()
		{
			// Settings need exactly one selected item; the prompt-control check then builds a view
			// on every idle tick.
			if( selectedActionsListView.SelectedItems.Count != 1 )
			{
				return false;
			}
			return ListViewItemHasPromptControl(selectedActionsListView.SelectedItems[0]);
			
		}

		/// <summary>
		/// Returns true if the selected sub action in the action link is not broken.
		/// Otherwise false.
		/// </summary>
		private bool SelectedItemIsNotBroken()
		{
			if( selectedActionsListView.SelectedItems.Count != 1 )
			{
				return false;
			}

		    // A selected item whose Tag is not a DocumentOperation counts as broken.
		    var subAction = selectedActionsListView.SelectedItems[0].Tag as DocumentOperation;
			if( subAction != null && !subAction.IsBroken)
			{
				return true;
			}
		    return false;
		}

		private void SettingsButtonClick(object sender, EventArgs e)
		{
			ShowSettingsForSelectedSubAction();
		}

		/// <summary>
		/// Shows the settings dialog for the selected list view item.
		/// </summary>
		private void ShowSettingsForListViewItem(ListViewItem item)
		{
			// With no prompt control the dialog is skipped, but ContentChanged is still raised
			// below.
			var promptControl = GetPromptControlForListViewItem(item);
			if( promptControl != null )	
			{
				var promptForm = new PromptForm(promptControl);
				promptForm.ShowDialog(this);
					
				// Update the name
				var subAction = selectedActionsListView.SelectedItems[0].Tag as DocumentOperation;
                // After the modal dialog closes, the display name is read from a newly created
                // view, since the settings may have changed it.
                var view = documentNode.Context.GetService<ViewRegistry>().CreateView<DocumentOperationView>(subAction);
                selectedActionsListView.SelectedItems[0].Text = view.DisplayName;
			}
			OnContentChanged();
		}

		/// <summary>
		/// Shows the settings form for the selected sub action in the action link.
		/// </summary>
		private void ShowSettingsForSelectedSubAction()
		{
			if (selectedActionsListView.SelectedItems.Count != 1)
			{
				return;
			}

			ShowSettingsForListViewItem(selectedActionsListView.SelectedItems[0]);
		}
		
		private void UpdateUiState()
		{
		    Page page = null;
		    Visual visual = null;
		    FunctionItemTag function = null;
            PanelFactory panelFactory = null;
            var isBookmark = false;

			// Settings are enabled only for one selected item that has a prompt control and is not
			// broken.
			settingsButton.Enabled = selectedActionsListView.SelectedItems.Count == 1 && SelectedItemHasSettings() && SelectedItemIsNotBroken();

		    if (availableActionsTreeView.SelectedNode != null)
		    {
                var tag = availableActionsTreeView.SelectedNode.Tag;
		        page = tag as Page;
		        visual = tag as Visual;
		        function = tag as FunctionItemTag;
		        panelFactory = tag as PanelFactory;
		        isBookmark = BookmarkActionLinkHelper.IsBookmarkTag(tag);
		    }

			// These are the same tag kinds AddActionNodeToSelectedActions turns into operations,
			// so Add is disabled for roots, page-tree folders and the tools folder.
			addButton.Enabled = page != null || visual != null || (function != null && function.Action) || (panelFactory != null) || isBookmark;

			removeButton.Enabled = selectedActionsListView.SelectedItems.Count == 1;

			// Up is disabled at index 0 and Down at the last index, matching the range checks in
			// the two move methods.
			moveUpButton.Enabled = selectedActionsListView.SelectedIndices.Count == 1 && selectedActionsListView.SelectedIndices[0] != 0;
			moveDownButton.Enabled = selectedActionsListView.SelectedIndices.Count == 1 && selectedActionsListView.SelectedIndices[0] < selectedActionsListView.Items.Count - 1;
		}

		/// <summary>
		/// Required method for Designer support.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			var resources = new System.ComponentModel.ComponentResourceManager(typeof(ActionLinksControl));
			this.treeViewImageList = new System.Windows.Forms.ImageList(this.components);
			this.availableActionsLabel = new System.Windows.Forms.Label();
			this.selectedActionsListView = new System.Windows.Forms.ListView();
			this.columnHeader = new System.Windows.Forms.ColumnHeader();
			this.listViewImageList = new System.Windows.Forms.ImageList(this.components);
			this.removeButton = new System.Windows.Forms.Button();
			this.addButton = new System.Windows.Forms.Button();
			this.settingsButton = new System.Windows.Forms.Button();
			this.moveUpButton = new System.Windows.Forms.Button();
			this.moveDownButton = new System.Windows.Forms.Button();
			this.tableLayoutPanel = new System.Windows.Forms.TableLayoutPanel();
			this.selecteActionLinksPanel = new System.Windows.Forms.Panel();
			this.selectedActionsHeaderLabel = new System.Windows.Forms.Label();
			this.selectedLinksButtonPanel = new System.Windows.Forms.Panel();
			this.availableActionsTreeView = new System.Windows.Forms.TreeView();
			this.addRemovePanel = new System.Windows.Forms.Panel();
			this.tableLayoutPanel.SuspendLayout();
			this.selecteActionLinksPanel.SuspendLayout();
			this.selectedLinksButtonPanel.SuspendLayout();
			this.addRemovePanel.SuspendLayout();
			this.SuspendLayout();
			// 
			// treeViewImageList
			// 
			this.treeViewImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.treeViewImageList, "treeViewImageList");
			this.treeViewImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// availableActionsLabel
			// 
			resources.ApplyResources(this.availableActionsLabel, "availableActionsLabel");
			this.availableActionsLabel.Name = "availableActionsLabel";
			// 
			// selectedActionsListView
			// 
			resources.ApplyResources(this.selectedActionsListView, "selectedActionsListView");
			this.selectedActionsListView.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
			this.columnHeader});
			this.selectedActionsListView.HeaderStyle = System.Windows.Forms.ColumnHeaderStyle.None;
			this.selectedActionsListView.HideSelection = false;
			this.selectedActionsListView.LargeImageList = this.listViewImageList;
			this.selectedActionsListView.MultiSelect = false;
			this.selectedActionsListView.Name = "selectedActionsListView";
			this.selectedActionsListView.SmallImageList = this.listViewImageList;
			this.selectedActionsListView.TileSize = new System.Drawing.Size(278, 20);
			this.selectedActionsListView.UseCompatibleStateImageBehavior = false;
			this.selectedActionsListView.View = System.Windows.Forms.View.Details;
			this.selectedActionsListView.SizeChanged += new System.EventHandler(this.SelectedActionsListViewSizeChanged);
			this.selectedActionsListView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.SelectedActionsListViewKeyDown);
			this.selectedActionsListView.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.SelectedActionsListViewMouseDoubleClick);
			// 
			// columnHeader
			// 
			resources.ApplyResources(this.columnHeader, "columnHeader");
			// 
			// listViewImageList
			// 
			this.listViewImageList.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
			resources.ApplyResources(this.listViewImageList, "listViewImageList");
			this.listViewImageList.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.RemoveButtonClick);
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.AddButtonClick);
			// 
			// settingsButton
			// 
			resources.ApplyResources(this.settingsButton, "settingsButton");
			this.settingsButton.Name = "settingsButton";
			this.settingsButton.UseVisualStyleBackColor = true;
			this.settingsButton.Click += new System.EventHandler(this.SettingsButtonClick);
			// 
			// moveUpButton
			// 
			resources.ApplyResources(this.moveUpButton, "moveUpButton");
			this.moveUpButton.Name = "moveUpButton";
			this.moveUpButton.UseVisualStyleBackColor = true;
			this.moveUpButton.Click += new System.EventHandler(this.MoveUpButtonClick);
			// 
			// moveDownButton
			// 
			resources.ApplyResources(this.moveDownButton, "moveDownButton");
			this.moveDownButton.Name = "moveDownButton";
			this.moveDownButton.UseVisualStyleBackColor = true;
			this.moveDownButton.Click += new System.EventHandler(this.MoveDownButtonClick);
			// 
			// tableLayoutPanel
			// 
			resources.ApplyResources(this.tableLayoutPanel, "tableLayoutPanel");
			this.tableLayoutPanel.Controls.Add(this.selecteActionLinksPanel, 0, 3);
			this.tableLayoutPanel.Controls.Add(this.selectedLinksButtonPanel, 1, 3);
			this.tableLayoutPanel.Controls.Add(this.availableActionsTreeView, 0, 1);
			this.tableLayoutPanel.Controls.Add(this.addRemovePanel, 0, 2);
			this.tableLayoutPanel.Controls.Add(this.availableActionsLabel, 0, 0);
			this.tableLayoutPanel.Name = "tableLayoutPanel";
			// 
			// selecteActionLinksPanel
			// 
			this.selecteActionLinksPanel.Controls.Add(this.selectedActionsListView);
			this.selecteActionLinksPanel.Controls.Add(this.selectedActionsHeaderLabel);
			resources.ApplyResources(this.selecteActionLinksPanel, "selecteActionLinksPanel");
			this.selecteActionLinksPanel.Name = "selecteActionLinksPanel";
			// 
			// selectedActionsHeaderLabel
			// 
			resources.ApplyResources(this.selectedActionsHeaderLabel, "selectedActionsHeaderLabel");
			this.selectedActionsHeaderLabel.Name = "selectedActionsHeaderLabel";
			// 
			// selectedLinksButtonPanel
			// 
			this.selectedLinksButtonPanel.Controls.Add(this.settingsButton);
			this.selectedLinksButtonPanel.Controls.Add(this.moveUpButton);
			this.selectedLinksButtonPanel.Controls.Add(this.moveDownButton);
			resources.ApplyResources(this.selectedLinksButtonPanel, "selectedLinksButtonPanel");
			this.selectedLinksButtonPanel.Name = "selectedLinksButtonPanel";
			// 
			// availableActionsTreeView
			// 
			this.tableLayoutPanel.SetColumnSpan(this.availableActionsTreeView, 2);
			resources.ApplyResources(this.availableActionsTreeView, "availableActionsTreeView");
			this.availableActionsTreeView.HideSelection = false;
			this.availableActionsTreeView.ImageList = this.treeViewImageList;
			this.availableActionsTreeView.Name = "availableActionsTreeView";
			this.availableActionsTreeView.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.AvailableActionsTreeViewNodeMouseDoubleClick);
			this.availableActionsTreeView.Enter += new System.EventHandler(this.AvailableActionsTreeViewEnter);
			this.availableActionsTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.AvailableActionsTreeViewKeyDown);
			this.availableActionsTreeView.Leave += new System.EventHandler(this.AvailableActionsTreeViewLeave);
			// 
			// addRemovePanel
			// 
			this.tableLayoutPanel.SetColumnSpan(this.addRemovePanel, 2);
			this.addRemovePanel.Controls.Add(this.removeButton);
			this.addRemovePanel.Controls.Add(this.addButton);
			resources.ApplyResources(this.addRemovePanel, "addRemovePanel");
			this.addRemovePanel.Name = "addRemovePanel";
			// 
			// ActionLinksControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.tableLayoutPanel);
			this.Name = "ActionLinksControl";
			this.tableLayoutPanel.ResumeLayout(false);
			this.tableLayoutPanel.PerformLayout();
			this.selecteActionLinksPanel.ResumeLayout(false);
			this.selecteActionLinksPanel.PerformLayout();
			this.selectedLinksButtonPanel.ResumeLayout(false);
			this.addRemovePanel.ResumeLayout(false);
			this.ResumeLayout(false);
		}
	}
}
