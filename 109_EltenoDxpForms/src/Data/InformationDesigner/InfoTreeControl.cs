/*
 * Wraps a multi-select virtual tree view and a search field into a control that browses a
 * SearchView root and edits it through a DesignerForm controller. Initiate must be called after
 * construction, because every menu handler goes through Controller, which stays null until then.
 * Each time the context menu opens, contextMenu_Opening first makes every item visible, then hides
 * items based on the current selection, the save-dialog flag and the licence. Click handlers read
 * SelectedNodes again and pass the work to the controller. The folder-permissions handler reads
 * access entries from the server, sorts them into four groups for a dialog, and writes the edited
 * groups back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Forms.Application.Administration;
using Elteno.Dxp.Forms.Application.Library;
using Elteno.Dxp.Forms.Application.Library.LibraryOpenSave;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Services;
using System.Text;
using Elteno.Dxp.Forms.Properties;
using IPrincipal = Elteno.Dxp.Forms.Application.Administration.IPrincipal;

namespace Elteno.Dxp.Forms.Data.InformationDesigner
{
	/// <summary>
	/// A user control with a search box above a virtual tree whose context menu is rebuilt for the
	/// current selection every time it opens.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class InfoTreeControl : UserControl
	{
		/// <summary>
		/// Set by Initiate and cleared in Dispose; the handlers dereference it without a null
		/// check, so they only work between those two calls.
		/// </summary>
		private DesignerForm controller;
		/// <summary>
		/// The search view that serves as the tree's root; this control disposes it in Dispose and
		/// sends search strings to it.
		/// </summary>
		private SearchView rootNode;

		/// <summary>
		/// Read on every menu opening; when true, the menu shrinks to at most a refresh-all item
		/// and a create-folder item.
		/// </summary>
		private bool isInSaveDialog;

		/// <summary>
		/// Mirrors the tree view's border; the setter keeps it in step with BorderStyle.
		/// </summary>
		private bool showInfoTreeBorder;

		private IContainer components;
		/// <summary>
		/// Holds the selection; SelectedNodes and every visibility rule in the menu read from it.
		/// </summary>
		private VirtualMultiSelectTreeView treeView;
		private SearchFieldControl searchFieldControl1;
		private ContextMenuStrip contextMenu;
		private ToolStripMenuItem openDataMenuItem;
		private ToolStripSeparator toolStripSeparator1;
		private ToolStripMenuItem createColumnElementsMenuItem;
		private ToolStripMenuItem createFolderMenuItem;
		private ToolStripMenuItem createMenuItem;
		private ToolStripMenuItem dataSourceMenuItem;
		private ToolStripMenuItem filterMenuItem;
		private ToolStripMenuItem folderMenuItem;
		private ToolStripMenuItem informationLinkMenuItem;
		private ToolStripMenuItem joinMenuItem;
		private ToolStripMenuItem procedureMenuItem;
		private ToolStripMenuItem createTableAliasMenuItem;
		private ToolStripMenuItem editMenuItem;
		private ToolStripSeparator toolStripSeparator2;
		private ToolStripMenuItem editPropertiesMenuItem;
		private ToolStripSeparator toolStripSeparator3;
		private ToolStripMenuItem deleteMenuItem;
		private ToolStripMenuItem refreshMenuItem;
		private ToolStripMenuItem refreshAllMenuItem;
		private ToolStripMenuItem dataSourcesDetailsToClipboardMenuItem;
		private ToolStripSeparator toolStripSeparator4;
		private ToolStripMenuItem findAllReferencesMenuItem;
		private ToolStripMenuItem copyIdMenuItem;
		private ToolStripMenuItem columnMenuItem;
		private ToolStripMenuItem validateMenuItem;
		private ToolStripMenuItem folderPermissionsMenuItem;
		private ToolStripSeparator toolStripSeparator5;
		private ToolStripSeparator toolStripSeparator6;
		private ToolStripSeparator toolStripSeparator7;
		private ToolStripMenuItem runMenuItem;
		private ToolStripMenuItem createDefaultModelMenuItem;
		private ToolStripMenuItem changeDataTypeMenuItem;
		
		#region Public members

		/// <summary>
		/// Uses multi-selection by default.
		/// </summary>
		public void Initiate(DesignerForm controller, SearchView searchView)
		{
			this.Initiate(controller, searchView, false);
		}

		public void Initiate(DesignerForm controller, SearchView searchView, bool singleSelect)
		{
			// Only controller is checked here; searchView is handed to the tree view as it is.
			Elteno.Dxp.Internal.Utilities.Robustness.ValidateArgumentNotNull("controller", controller);
			this.controller = controller;
			showInfoTreeBorder = false;

			rootNode = searchView;
			// The tree view gets the same root and controller this control keeps, so both work on
			// one model.
			treeView.Initialize(rootNode, controller, singleSelect);
		}

		public bool IsInSaveDialog
		{
			get { return isInSaveDialog; }
			set { isInSaveDialog = value; }
		}

		public bool ShowInfoTreeBorder
		{
			get
			{
				return showInfoTreeBorder;
			}

			// The border style changes only when the value actually changes; setting the same
			// value again does nothing.
			set
			{
				if (this.showInfoTreeBorder != value)
				{
					showInfoTreeBorder = value;
					if (value)
					{
						treeView.BorderStyle = BorderStyle.Fixed3D;
					}
					else
					{
						treeView.BorderStyle = BorderStyle.None;
					}
				}
			}
		}

		#region Menu

		/// <summary>
		/// Runs before each display. It resets every item to visible, then one branch hides items
		/// for the save-dialog case, the empty-selection case, the single-selection case or the
		/// multiple-selection case. Finally it tidies the separators. If a server query fails, it
		/// cancels the opening instead.
		/// </summary>
		private void contextMenu_Opening(object sender, CancelEventArgs e)
		{
			// Every exit path must call ResumeLayout, including the cancel returns further down.
			contextMenu.SuspendLayout();
			// The data-type submenu is filled only once, on the first opening. Each item's Tag
			// holds its enum value, which changeDataTypeMenuItem_Click reads back from the sender.
			if (!changeDataTypeMenuItem.HasDropDownItems)
			{
				foreach (ColumnElementDataType dataType in Enum.GetValues(typeof(ColumnElementDataType)))
				{
					ToolStripItem item =
						changeDataTypeMenuItem.DropDownItems.Add(Elteno.Dxp.Data.InformationModel.DataTypes.GetDisplayName(dataType),
						                                         ResourceMapperService.GetDataTypeIcon(dataType));
					item.Click += this.changeDataTypeMenuItem_Click;
					item.Tag = dataType;
				}
			}
			
			// Every item is made visible first, so each branch below only has to hide what does
			// not apply.
			Elteno.Dxp.Forms.Components.ContextMenuUtilities.MakeEverythingVisible(contextMenu);

			// These are reset here because the single-element branch can disable them while the
			// element is being edited, and that state would otherwise carry over to the next
			// opening.
			editMenuItem.Enabled = true;
			editPropertiesMenuItem.Enabled = true;
			
			if (isInSaveDialog)
			{
				// With exactly one node in the save dialog, only refresh-all is offered, plus
				// create-folder when that node is a folder.
				if (1 == SelectedNodes.Count)
				{
					openDataMenuItem.Visible = false;
					runMenuItem.Visible = false;
					editMenuItem.Visible = false;
					editPropertiesMenuItem.Visible = false;
					changeDataTypeMenuItem.Visible = false;
					createColumnElementsMenuItem.Visible = false;
					createDefaultModelMenuItem.Visible = false;
					createFolderMenuItem.Visible = SelectedNodes[0] is CachedFolderElement;
					createMenuItem.Visible = false;
					createTableAliasMenuItem.Visible = false;
					deleteMenuItem.Visible = false;
					refreshMenuItem.Visible = false;
					refreshAllMenuItem.Visible = true;
					dataSourcesDetailsToClipboardMenuItem.Visible = false;

					findAllReferencesMenuItem.Visible = false;
					validateMenuItem.Visible = false;
					copyIdMenuItem.Visible = false;
					folderPermissionsMenuItem.Visible = false;
					
				}
				else
				{
					// With zero nodes or several nodes in the save dialog, every entry is hidden,
					// separators included.
					foreach (ToolStripItem o in contextMenu.Items)
					{
						o.Visible = false;
					}
				}
			}
			else
			{
				// With nothing selected, the menu offers only global actions; create-folder is
				// hidden while a search is active.
				if (0 == SelectedNodes.Count)
				{
					openDataMenuItem.Visible = false;
					runMenuItem.Visible = false;
					editMenuItem.Visible = false;
					editPropertiesMenuItem.Visible = false;
					changeDataTypeMenuItem.Visible = false;
					createColumnElementsMenuItem.Visible = false;
					createDefaultModelMenuItem.Visible = false;
					createFolderMenuItem.Visible = !rootNode.IsInSearchMode;
					createMenuItem.Visible = false;
					createTableAliasMenuItem.Visible = false;
					deleteMenuItem.Visible = false;
					refreshMenuItem.Visible = false;
					refreshAllMenuItem.Visible = true;
					dataSourcesDetailsToClipboardMenuItem.Visible = true;

					findAllReferencesMenuItem.Visible = false;
					validateMenuItem.Visible = false;
					copyIdMenuItem.Visible = false;
					folderPermissionsMenuItem.Visible = false;
				}
				else if (1 == SelectedNodes.Count)
				{
					// A failed cast means the node is a data source item; the else branch casts it
					// directly, so the selection is expected to hold only these two kinds.
					CachedModelElement selectedNode = SelectedNodes[0] as CachedModelElement;
					Set<ElementType> creatableTypes = this.GetCreatableTypes();

					if (null != selectedNode)
					{
						// Without the modeller licence, only information links and folders can be
						// edited. For example, a join selected without a licence hides both edit
						// entries.
						bool hasGrants = this.Controller.HasInformationModelerLicense || selectedNode.ElementType == ElementType.InformationLink || selectedNode.ElementType == ElementType.Folder;

						openDataMenuItem.Visible = selectedNode.ElementType == ElementType.InformationLink;
						runMenuItem.Visible = selectedNode.ElementType == ElementType.Procedure;
						editMenuItem.Visible = hasGrants && selectedNode.ElementType != ElementType.Folder;
						// Editing stays visible but is disabled for an element that the controller
						// is already editing.
						editMenuItem.Enabled = !Controller.IsEditing(selectedNode);
						editPropertiesMenuItem.Visible = hasGrants;
						editPropertiesMenuItem.Enabled = !Controller.IsEditing(selectedNode);
						changeDataTypeMenuItem.Visible = selectedNode.ElementType == ElementType.Column;
						createColumnElementsMenuItem.Visible = false;
						createDefaultModelMenuItem.Visible = selectedNode.ElementType == ElementType.DataSource;
						createFolderMenuItem.Visible = false;

						//Create menu
						createMenuItem.Visible = creatableTypes.Count > 0;
						// Each create submenu entry matches membership in the set from
						// GetCreatableTypes, and the parent entry shows only when the set is not
						// empty.
						columnMenuItem.Visible = creatableTypes.Contains(ElementType.Column);
						dataSourceMenuItem.Visible = creatableTypes.Contains(ElementType.DataSource);
						filterMenuItem.Visible = creatableTypes.Contains(ElementType.Filter);
						folderMenuItem.Visible = creatableTypes.Contains(ElementType.Folder);
						informationLinkMenuItem.Visible = creatableTypes.Contains(ElementType.InformationLink);
						joinMenuItem.Visible = creatableTypes.Contains(ElementType.Join);
						procedureMenuItem.Visible = creatableTypes.Contains(ElementType.Procedure);
						
						folderPermissionsMenuItem.Visible = selectedNode.ElementType == ElementType.Folder;

						createTableAliasMenuItem.Visible = false;
						deleteMenuItem.Visible = true;
						refreshMenuItem.Visible = true;
						refreshAllMenuItem.Visible = true;
						dataSourcesDetailsToClipboardMenuItem.Visible = selectedNode.ElementType == ElementType.DataSource;

						// Every element except a folder can have its references searched.
						findAllReferencesMenuItem.Visible = !(selectedNode.ElementType == ElementType.Folder);
						validateMenuItem.Visible = true;
						copyIdMenuItem.Visible = true;
						
					}
					else
					{
						CachedDataSourceItem item = (CachedDataSourceItem)SelectedNodes[0];
						openDataMenuItem.Visible = false;
						runMenuItem.Visible = false;
						editMenuItem.Visible = false;
						editPropertiesMenuItem.Visible = false;
						changeDataTypeMenuItem.Visible = false;

						// call the server here to get out info - use separate method to allow re-use.
						// default model does not work for procedures that does not return data - so we care
						bool canCreateDefaultModel = true;
						// Only procedures need a server query, because a default model needs the
						// procedure to return data; every other item kind keeps the initial true.
						if(item.ItemType == DataSourceItemType.DataSourceProcedure)
						{
							if (!TryGetIsValidForDefaultModel((CachedDataSourceProcedure)item, out canCreateDefaultModel))
							{
								// TryGetIsValidForDefaultModel has already shown the error, so the
								// menu is cancelled. Layout is resumed here because the tidy-up at
								// the end is skipped.
								e.Cancel = true;
								contextMenu.ResumeLayout();
								return;
							}
						}

						// Column elements can be generated from tables or columns, and only with
						// the modeller licence.
						createColumnElementsMenuItem.Visible = (item.ItemType == DataSourceItemType.DataSourceTable || item.ItemType == DataSourceItemType.DataSourceColumn) && this.Controller.HasInformationModelerLicense;
						createDefaultModelMenuItem.Visible = canCreateDefaultModel;
						createFolderMenuItem.Visible = false;

						//Create menu
						createMenuItem.Visible = creatableTypes.Count > 0;
						columnMenuItem.Visible = creatableTypes.Contains(ElementType.Column);
						dataSourceMenuItem.Visible = creatableTypes.Contains(ElementType.DataSource);
						filterMenuItem.Visible = creatableTypes.Contains(ElementType.Filter);
						folderMenuItem.Visible = creatableTypes.Contains(ElementType.Folder);
						informationLinkMenuItem.Visible = creatableTypes.Contains(ElementType.InformationLink);
						joinMenuItem.Visible = creatableTypes.Contains(ElementType.Join);
						procedureMenuItem.Visible = creatableTypes.Contains(ElementType.Procedure);
						
						createTableAliasMenuItem.Visible = (item.ItemType == DataSourceItemType.DataSourceTable && this.Controller.HasInformationModelerLicense);
						// Among data source items, only columns can be deleted.
						deleteMenuItem.Visible = item.ItemType == DataSourceItemType.DataSourceColumn;
						refreshMenuItem.Visible = true;
						refreshAllMenuItem.Visible = true;
						findAllReferencesMenuItem.Visible = true;
						dataSourcesDetailsToClipboardMenuItem.Visible = true;
						validateMenuItem.Visible = false;
						copyIdMenuItem.Visible = false;
						folderPermissionsMenuItem.Visible = false;
					}
				}
				else
				{
					// For several nodes, flags are gathered across the whole selection, and the
					// items are then shown according to them.
					Boolean selectionHasElements = false;
					Boolean selectionHasColumns = false;
					Boolean selectionHasDataSourceItems = false;
					// Starts from the licence; any information link or folder in the selection
					// turns it on for the whole selection.
					Boolean hasGrants = this.Controller.HasInformationModelerLicense;
					
					Boolean selectionSupportsCreateDMM = false;
					Boolean selectionHasColumnElement = false;
					
					foreach (CachedItem o in SelectedNodes)
					{
						CachedModelElement element = o as CachedModelElement;
						if (null != element)
						{
							if(element.ElementType == ElementType.DataSource)
							{
								selectionSupportsCreateDMM = true;
							}
							else if(element.ElementType == ElementType.Column)
							{
								selectionHasColumnElement = true;
							}
							selectionHasElements = true;
							if(element.ElementType == ElementType.InformationLink || element.ElementType == ElementType.Folder)
							{
								hasGrants = true;
							}
						}
						else
						{
							CachedDataSourceItem item = (CachedDataSourceItem) o;
							if(item.ItemType == DataSourceItemType.DataSourceProcedure)
							{
								// call the server here to get out info - use separate method to allow re-use.
								// default model does not work for procedures that does not return data - so we care
								bool canCreateDefaultModel = true;
								// Once an earlier item has made a default model possible, the
								// server is not asked again. canCreateDefaultModel keeps its
								// initial true, so the flag stays set.
								if (!selectionSupportsCreateDMM)
								{
									if (!TryGetIsValidForDefaultModel((CachedDataSourceProcedure)item, out canCreateDefaultModel))
									{
										e.Cancel = true;
										contextMenu.ResumeLayout();
										return;
									}
								}
								selectionSupportsCreateDMM = canCreateDefaultModel;
							}
							else
							{
								// if there is anything else other than a procedure, then we are good!
								// as something in the selection will now work for default model creation.
								selectionSupportsCreateDMM = true;
							}

							// A column counts both as a column and as a data source item; tables
							// and aliases count only as data source items, and procedures count as
							// neither.
							if (item.ItemType == DataSourceItemType.DataSourceColumn)
							{
								selectionHasColumns = true;
								selectionHasDataSourceItems = true;
							}
							else if (item.ItemType == DataSourceItemType.DataSourceTable 
							         || item.ItemType == DataSourceItemType.DataSourceTableAlias)
							{
								selectionHasDataSourceItems = true;
							}
						}

						// When all five flags are true, later nodes cannot change any visibility
						// (delete already shows through selectionHasElements), so the loop ends
						// early.
						if (selectionHasElements && selectionHasDataSourceItems && selectionSupportsCreateDMM  && hasGrants && selectionHasColumnElement)
						{
							break;
						}
					}

					openDataMenuItem.Visible = false;
					runMenuItem.Visible = false;
					// Edit also needs the first selected node not to be a folder, whatever the
					// rest of the selection holds.
					editMenuItem.Visible = (selectionHasElements && hasGrants) && !(SelectedNodes[0] is CachedFolderElement);
					editPropertiesMenuItem.Visible = false;
					changeDataTypeMenuItem.Visible = selectionHasColumnElement;
					createColumnElementsMenuItem.Visible = selectionHasDataSourceItems && this.Controller.HasInformationModelerLicense;
					// A default model needs at least one supporting item and the grants computed
					// above.
					createDefaultModelMenuItem.Visible = selectionSupportsCreateDMM && hasGrants;
					createFolderMenuItem.Visible = false;

					//Create menu
					Set<ElementType> creatableTypes = this.GetCreatableTypes();

					createMenuItem.Visible = creatableTypes.Count > 0;
					columnMenuItem.Visible = creatableTypes.Contains(ElementType.Column);
					dataSourceMenuItem.Visible = creatableTypes.Contains(ElementType.DataSource);
					filterMenuItem.Visible = creatableTypes.Contains(ElementType.Filter);
					folderMenuItem.Visible = creatableTypes.Contains(ElementType.Folder);
					informationLinkMenuItem.Visible = creatableTypes.Contains(ElementType.InformationLink);
					joinMenuItem.Visible = creatableTypes.Contains(ElementType.Join);
					procedureMenuItem.Visible = creatableTypes.Contains(ElementType.Procedure);
					
					createTableAliasMenuItem.Visible = false;
					deleteMenuItem.Visible = selectionHasElements || selectionHasColumns;
					refreshMenuItem.Visible = true;
					refreshAllMenuItem.Visible = true;
					// The clipboard export uses the same condition as creating a default model.
					dataSourcesDetailsToClipboardMenuItem.Visible = selectionSupportsCreateDMM && hasGrants;

					findAllReferencesMenuItem.Visible = false;
					validateMenuItem.Visible = selectionHasElements;
					copyIdMenuItem.Visible = false;
					folderPermissionsMenuItem.Visible = false;
				}
			}

			// Hiding items can leave separators next to each other or at the ends, so they are
			// tidied before layout resumes.
			Elteno.Dxp.Forms.Components.ContextMenuUtilities.CleanupSeparators(contextMenu);
			contextMenu.ResumeLayout();
		}

		/// <summary>
		/// Reads ReturnsData, which may need the server. If an InformationModelException occurs, it
		/// shows a connection-lost or recoverable-error message and returns false, and isValid is
		/// false. Exceptions of other types are not caught here.
		/// </summary>
		private static bool TryGetIsValidForDefaultModel(CachedDataSourceProcedure item, out bool isValid)
		{
			try
			{
				isValid = item.ReturnsData;
				return true;
			}
			catch (InformationModelException ex)
			{
				if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
				{
					DesignerForm.ShowConnectionLostMessage(ex);
				}
				else
				{
					DesignerForm.ShowRecoverableExceptionMessage(ex, null, true, ex.Message);
				}
			}
			isValid = false;
			return false;
		}

		/// <summary>
		/// Builds the set of element kinds that the create submenu offers. Nothing selected gives
		/// an empty set. A single folder gives Folder and InformationLink, plus five more with the
		/// licence. Otherwise each node adds its own kinds, and the set merges duplicates. For
		/// example, a table and a column element with the licence give Column, Filter, Join and
		/// InformationLink.
		/// </summary>
		private Set<ElementType> GetCreatableTypes()
		{
			Set<ElementType> creatableTypes = new Set<ElementType>();

			if (SelectedNodes.Count == 0)
			{
				return creatableTypes;
			}

			// Only a single folder takes this early return; a single non-folder node goes through
			// the loop below like any selection.
			if (SelectedNodes.Count == 1)
			{
				CachedModelElement cachedSingleSelectedElement = SelectedNodes[0] as CachedModelElement;
				if (null != cachedSingleSelectedElement)
				{
					if (cachedSingleSelectedElement.ElementType == ElementType.Folder)
					{
						creatableTypes.Add(ElementType.Folder);
						creatableTypes.Add(ElementType.InformationLink);
						if (Controller.HasInformationModelerLicense)
						{
							creatableTypes.Add(ElementType.Column);
							creatableTypes.Add(ElementType.DataSource);
							creatableTypes.Add(ElementType.Filter);
							creatableTypes.Add(ElementType.Join);
							creatableTypes.Add(ElementType.Procedure);
						}

						return creatableTypes;
					}
				}
			}

			foreach (CachedItem o in SelectedNodes)
			{
				CachedDataSourceItem item = o as CachedDataSourceItem;
				if (null != item)
				{
					// Aliases, tables and columns each add Column, Filter and Join, and only with
					// the licence.
					if (item.ItemType == DataSourceItemType.DataSourceTableAlias)
					{
						if (Controller.HasInformationModelerLicense)
						{
							creatableTypes.Add(ElementType.Column);
							creatableTypes.Add(ElementType.Filter);
							creatableTypes.Add(ElementType.Join);
						}
					}
					else if (item.ItemType == DataSourceItemType.DataSourceTable || item.ItemType == DataSourceItemType.DataSourceColumn)
					{
						if (Controller.HasInformationModelerLicense)
						{
							creatableTypes.Add(ElementType.Column);
							creatableTypes.Add(ElementType.Filter);
							creatableTypes.Add(ElementType.Join);
						}
					}
					else if (item.ItemType == DataSourceItemType.DataSourceProcedure && Controller.HasInformationModelerLicense)
					{
						creatableTypes.Add(ElementType.Procedure);
					}
				}
				else
				{
					// Any node that is not a data source item is cast directly to a model element.
					CachedModelElement element = (CachedModelElement)o;
					if (element.ElementType == ElementType.Column
						|| element.ElementType == ElementType.Filter
						|| element.ElementType == ElementType.Join
						|| element.ElementType == ElementType.Procedure
						)
					{
						creatableTypes.Add(ElementType.InformationLink);
					}
				}
			}

			return creatableTypes;
		}

		#endregion Menu

		/// <summary>
		/// Disposes the designer components and the root search view, drops the controller, and
		/// detaches the selection handler that the constructor attached.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}

				if (rootNode != null)
				{
					((IDisposable)rootNode).Dispose();
					rootNode = null;
				}

				this.controller = null;

				this.treeView.SelectedItemsChanged -= this.treeView_SelectedItemsChanged;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Every selection check and click handler in this control reads through this property.
		/// </summary>
		public IList<CachedItem> SelectedNodes
		{
			get { return this.treeView.SelectedItems; }
		}

		/// <summary>
		/// Clears the search first, so the item can be shown in the full tree instead of a filtered
		/// result.
		/// </summary>
		public void ExpandTo(CachedItem item)
		{
			this.searchFieldControl1.ClearSearch();
			this.treeView.ExpandTo(item);
		}

		public bool FindItem(CachedItem item)
		{
			return this.treeView.FindItem(item);
		}

		#endregion Public members

		#region Properties

		public DesignerForm Controller
		{
			get { return this.controller; }
		}

		#endregion


		/// <summary>
		/// InitializeComponent sets DefaultSearchString to null, so the localised default text has
		/// to be set after it.
		/// </summary>
		internal InfoTreeControl()
		{
			InitializeComponent();
			this.searchFieldControl1.DefaultSearchString = Resources.IsSearchDefaultText;

			this.treeView.SelectedItemsChanged += this.treeView_SelectedItemsChanged;
		}

		#region Events

		public event EventHandler SelectedNodesChanged;
		/// <summary>
		/// Passes on the tree view's selection change with this control as the sender, so
		/// subscribers see the control and not the inner tree.
		/// </summary>
		private void treeView_SelectedItemsChanged(object sender, EventArgs e)
		{
			if (SelectedNodesChanged != null)
			{
				SelectedNodesChanged(this, EventArgs.Empty);
			}
		}

		#endregion Events

		#region Event routing for subcontrols within the tree view.

		/// <summary>
		/// Double-clicking a model element opens it for editing, with the same licence rule as the
		/// edit menu; data source items are ignored.
		/// </summary>
		private void TreeView_LeafItemDoubleClicked(object sender, EventArgs<CachedItem> e)
		{
			CachedModelElement element = e.Value as CachedModelElement;
			if (null != element)
			{
				if (this.Controller.HasInformationModelerLicense || element.ElementType == ElementType.InformationLink)
				{
					Controller.EditNode(element);
				}
			}
		}

		/// <summary>
		/// The search runs on the root node, which the tree view displays.
		/// </summary>
		private void searchFieldControl1_PerformSearch(object sender, PerformSearchEventArgs e)
		{
			this.rootNode.Search(e.SearchString);
		}

		/// <summary>
		/// The menu shows this item only for one selected information link, which makes the direct
		/// cast valid.
		/// </summary>
		private void openDataMenuItem_Click(object sender, EventArgs e)
		{
			this.Controller.ExecuteInformationLink(((CachedInformationLinkElement)this.SelectedNodes[0]));
		}

		/// <summary>
		/// Opens every selected model element for editing; data source items are skipped.
		/// </summary>
		private void editMenuItem_Click(object sender, EventArgs e)
		{
			foreach (CachedItem item in this.SelectedNodes)
			{
				CachedModelElement element = item as CachedModelElement;
				if (null != element)
				{
					this.Controller.EditNode(element);
				}
			}
		}

		/// <summary>
		/// Handles the edit-properties entry. It finds the folder (the node itself or its parent),
		/// reads that folder's library permissions, and passes on whether Modify is granted.
		/// </summary>
		private void renameMenuItem_Click(object sender, EventArgs e)
		{
			using (this.Controller.NotifyWork())
			{
				CachedFolderElement containingFolder = null;
				if (this.SelectedNodes[0] is CachedFolderElement)
				{
					containingFolder = (CachedFolderElement)this.SelectedNodes[0];
				}
				else
				{
					// A non-folder node's parent is cast directly to a folder.
					containingFolder = (CachedFolderElement)this.SelectedNodes[0].Parent;
				}

				bool isWriteable = false;
				Permissions permissions = 0;
				LibraryEntry entry = null;
				try
				{
					List<LibraryEntry> entries = this.Controller.Manager.GetEntries(new List<Guid> { containingFolder.Id });
					if (entries.Count != 0)
					{
						entry = entries[0];
					}
				}
				catch (InformationModelException ex)
				{
					if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
					{
						DesignerForm.ShowConnectionLostMessage(ex);
						return;
					}

					// Invalid-id and unauthorized faults fall through with entry left null, so
					// permissions stay 0 and the rename opens read-only; any other fault shows a
					// message and stops.
					if (ex.FaultCode != InformationModelExceptionFaultCode.InvalidElementId && ex.FaultCode != InformationModelExceptionFaultCode.Unauthorized)
					{
						DesignerForm.ShowRecoverableExceptionMessage(ex, null, true, ex.Message);
						return;
					}
				}

				if (null != entry)
				{
					permissions = entry.Permissions;
				}

				// For example, permissions of Read alone leave isWriteable false, while Read plus
				// Modify sets it true.
				if ((permissions & Permissions.Modify) != 0)
				{
					isWriteable = true;
				}

				this.Controller.Rename((CachedModelElement)this.SelectedNodes[0], isWriteable);
			}
		}

		private void createColumnElementsMenuItem_Click(object sender, EventArgs e)
		{
			// The always-true predicate passes every selected column to the controller.
			this.Controller.CreateMultipleColumnElements(this.Controller.GetSelectedColumns((c) => true));
		}

		/// <summary>
		/// Creates an element of the given kind. The parent is a folder only when that folder is
		/// the single selected node; otherwise it is null. After creation, the tree expands to the
		/// new element when it exists and is not marked new.
		/// </summary>
		private void CreateElement(ElementType elementType)
		{
			CachedFolderElement parent = null;
			CachedModelElement newElement = null;

			if (SelectedNodes.Count == 1)
			{
				parent = SelectedNodes[0] as CachedFolderElement;
			}

			switch (elementType)
			{
				case ElementType.Column:
					newElement = Controller.CreateColumnElement(Controller.GetSelectedColumns((a) => true), parent);
					break;
				case ElementType.Filter:
					newElement = Controller.CreateFilterElement(Controller.GetSelectedColumns((a) => true), parent);
					break;
				case ElementType.Join:
					newElement = this.Controller.CreateJoinElement(this.Controller.GetSelectedColumns((a) => true), parent);
					break;
				case ElementType.Procedure:
					// Creates one procedure element for each selected procedure source item;
					// newElement stays null, so nothing is expanded afterwards.
					foreach (CachedItem item in SelectedNodes)
					{
						CachedDataSourceProcedure procedureSourceItem = item as CachedDataSourceProcedure;
						if (null != procedureSourceItem)
						{
							Controller.CreateProcedureElement(procedureSourceItem, parent);
						}
					}
					break;
				// Sorts the selection into joins and other parts (columns, filters, procedures)
				// for a new information link.
				case ElementType.InformationLink:
					List<CachedJoinElement> joins = new List<CachedJoinElement>();
					List<CachedModelElement> other = new List<CachedModelElement>();

					foreach (CachedItem item in SelectedNodes)
					{
						CachedModelElement element = item as CachedModelElement;
						if (null != element)
						{
							if (element.ElementType == ElementType.Column
							    || element.ElementType == ElementType.Filter
							    || element.ElementType == ElementType.Procedure)
							{
								other.Add(element);
							}
							else if (element.ElementType == ElementType.Join)
							{
								// The element kind says Join, so the result of this cast is
								// expected to be a join element.
								joins.Add(element as CachedJoinElement);
							}
							else if (element.ElementType == ElementType.Folder && SelectedNodes.Count > 1)
							{
								//this is a way to find all elements in the folders. this is not a link type in any other way so I dont want to add it as a button.
								foreach (CachedItem sub in element.Children)
								{
									// Only the folder's direct children are collected, and only
									// when more than one node is selected; nested folders are not
									// opened.
									CachedModelElement subelement = sub as CachedModelElement;
									if (null != subelement)
									{
										if (subelement.ElementType == ElementType.Column
										    || subelement.ElementType == ElementType.Filter
										    || subelement.ElementType == ElementType.Procedure)
										{
											other.Add(subelement);
										}
										else if (subelement.ElementType == ElementType.Join)
										{
											joins.Add(subelement as CachedJoinElement);
										}
									}
								}
							}
						}
					}

					newElement = Controller.CreateInformationLink(other, joins, parent);
					break;
				default:
					// Folders and data sources go through the general creation call.
					newElement = Controller.CreateElement(elementType, parent);
					break;
			}

			// No expansion happens when creation produced nothing, or when the element is still
			// marked new.
			if (null != newElement)
			{
				if (!newElement.IsNew)
				{
					this.ExpandTo(newElement);
				}
			}
		}

		/// <summary>
		/// The top-level create-folder entry and the folder entry in the submenu take the same
		/// path.
		/// </summary>
		private void createFolderMenuItem_Click(object sender, EventArgs e)
		{
			CreateElement(ElementType.Folder);
		}

		private void columnMenuItem_Click(object sender, EventArgs e)
		{
			CreateElement(ElementType.Column);
		}

		private void dataSourceMenuItem_Click(object sender, EventArgs e)
		{
			CreateElement(ElementType.DataSource);
		}

		private void filterMenuItem_Click(object sender, EventArgs e)
		{
			CreateElement(ElementType.Filter);
		}

		private void folderMenuItem_Click(object sender, EventArgs e)
		{
			CreateElement(ElementType.Folder);
		}

		private void informationLinkMenuItem_Click(object sender, EventArgs e)
		{
			CreateElement(ElementType.InformationLink);
		}

		private void joinMenuItem_Click(object sender, EventArgs e)
		{
			CreateElement(ElementType.Join);
		}

		private void procedureMenuItem_Click(object sender, EventArgs e)
		{
			CreateElement(ElementType.Procedure);
		}

		private void createTableAliasMenuItem_Click(object sender, EventArgs e)
		{
			// The menu offers this only for one data source table.
			this.Controller.AddTableAlias((CachedDataSourceTable)this.SelectedNodes[0]);
		}

		private void deleteMenuItem_Click(object sender, EventArgs e)
		{
			this.Controller.Delete(this.SelectedNodes);
		}

		/// <summary>
		/// The sender is one of the data-type items built in contextMenu_Opening; its Tag holds the
		/// chosen data type. Non-column nodes are left out.
		/// </summary>
		private void changeDataTypeMenuItem_Click(object sender, EventArgs e)
		{
			List<CachedColumnElement> columns = new List<CachedColumnElement>();
			foreach (CachedItem i in this.SelectedNodes)
			{
				CachedColumnElement c = i as CachedColumnElement;
				if (null != c)
				{
					columns.Add(c);
				}
			}

			this.Controller.ChangeDataType(columns, (ColumnElementDataType) ((ToolStripItem) sender).Tag);
		}

		private void refreshMenuItem_Click(object sender, EventArgs e)
		{
			this.Controller.Refresh(this.SelectedNodes);
		}

		private void refreshAllMenuItem_Click(object sender, EventArgs e)
		{
			this.Controller.RefreshAll();
		}

		private void findAllReferencesMenuItem_Click(object sender, EventArgs e)
		{
			// Only the first selected node is used; the menu offers this only for single
			// selections.
			this.Controller.FindAllReferences(this.SelectedNodes[0]);
		}

		/// <summary>
		/// Validates only model elements; data source items are dropped.
		/// </summary>
		private void validateMenuItem_Click(object sender, EventArgs e)
		{
			List<CachedModelElement> selectedElements = new List<CachedModelElement>();
			foreach (CachedItem i in this.SelectedNodes)
			{
				CachedModelElement c = i as CachedModelElement;
				if (null != c)
				{
					selectedElements.Add(c);
				}
			}

			this.Controller.Validate(selectedElements);
		}

		private void copyIdMenuItem_Click(object sender, EventArgs e)
		{
			// The menu offers this only for one model element, so the cast matches.
			this.Controller.CopyGuid((CachedModelElement) this.SelectedNodes[0]);
		}

		/// <summary>
		/// Loads the folder's access entries and its library permissions, sorts the principals into
		/// four groups for the dialog, and then either clears explicit permissions (so they are
		/// inherited) or writes a new entry set built from the edited groups.
		/// </summary>
		private void folderPermissionsMenuItem_Click(object sender, EventArgs e)
		{
			using (this.Controller.NotifyWork())
			{
				CachedFolderElement selectedFolder = (CachedFolderElement)this.SelectedNodes[0];

				Boolean isWriteable = false;
				Boolean inheritPermissions = false;

				// The four groups hold, in order, principals with Execute only, with Read, with
				// Modify, and with Administer.
				Group deleteGroup = new Group("access");
				Group viewGroup = new Group("browse");
				Group modifyGroup = new Group("modify");
				Group fullGroup = new Group("full");

				List<AccessControlEntry> existingPermissions = null;
				try
				{
					UserDirectoryHandler handler = new UserDirectoryHandler(this.Controller.Manager);

					existingPermissions = this.Controller.Manager.GetFolderPermissions(selectedFolder.Id);

					LibraryEntry entry = null;
					try
					{
						List<LibraryEntry> entries = this.Controller.Manager.GetEntries(new List<Guid> { selectedFolder.Id });
						if (entries.Count != 0)
						{
							entry = entries[0];
						}
					}
					catch (InformationModelException ex)
					{
						if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
						{
							DesignerForm.ShowConnectionLostMessage(ex);
							return;
						}

						// Invalid-id and unauthorized faults leave entry null here, so the dialog
						// opens read-only instead of stopping.
						if (ex.FaultCode != InformationModelExceptionFaultCode.InvalidElementId && ex.FaultCode != InformationModelExceptionFaultCode.Unauthorized)
						{
							DesignerForm.ShowRecoverableExceptionMessage(ex, null, true, ex.Message);
							return;
						}
					}


					Permissions permissions = 0;
					if (null != entry)
					{
						permissions = entry.Permissions;
					}

					// Only Administer makes the dialog writable; Modify alone is not enough here.
					if ((permissions & Permissions.Administer) != 0)
					{
						isWriteable = true;
					}

					foreach (AccessControlEntry ace in existingPermissions)
					{
						// Any entry inherited from a different folder marks the folder as
						// inheriting.
						if (ace.InheritedFrom != selectedFolder.Id)
						{
							inheritPermissions = true;
						}

						IPrincipal principal;

						if (ace.Principal is global::Elteno.Dxp.Services.ZalviniaSoapServices.GroupPrincipal)
						{
							principal = new Group((global::Elteno.Dxp.Services.ZalviniaSoapServices.GroupPrincipal)ace.Principal);
						}
						else
						{
							principal = new User((global::Elteno.Dxp.Services.ZalviniaSoapServices.UserPrincipal)ace.Principal);
						}

						Permissions acePermission = ace.Permissions;
						
						// Each principal goes into the group of its highest bit only. For example,
						// Modify plus Read goes to the modify group, and an entry with none of the
						// four bits is dropped.
						if ((acePermission & Permissions.Administer) != 0)
						{
							fullGroup.Add(principal);
						}
						else if ((acePermission & Permissions.Modify) != 0)
						{
							modifyGroup.Add(principal);
						}
						else if ((acePermission & Permissions.Read) != 0)
						{
							viewGroup.Add(principal);
						}
						else if ((acePermission & Permissions.Execute) != 0)
						{
							deleteGroup.Add(principal);
						}
					}

					// The root flag compares object references with the cache root.
					SetFolderPermissionsDialog dialog = new SetFolderPermissionsDialog(selectedFolder.Name, 
						(object)selectedFolder == this.Controller.Cache.Root, inheritPermissions, 
						deleteGroup, viewGroup, modifyGroup, fullGroup, handler, isWriteable);
						
					// Cancelling the dialog returns with no server change.
					if (dialog.ShowDialog(MainForm.Current) != DialogResult.OK)
					{
						return;
					}

					if (dialog.InheritPermissions)
					{
						// Choosing inheritance clears the folder's permissions instead of writing
						// new ones.
						this.Controller.Manager.ClearAllPermissions(selectedFolder.Id, false);
					}
					else
					{
						inheritPermissions = dialog.InheritPermissions;

							deleteGroup = dialog.AccessMembers;
							viewGroup = dialog.BrowseMembers;
							modifyGroup = dialog.ModifyMembers;
							fullGroup = dialog.FullMembers;
							
							List<AccessControlEntry> newPermissions = new List<AccessControlEntry>();
							Set<string> alreadyAddedPrincipals = new Set<string>();

							// The order matters: full, then modify, then browse, then access. The
							// shared set makes a principal found in several groups keep only its
							// first and highest entry. For example, a user in both full and browse
							// gets one Administer|Execute|Modify|Read entry.
							newPermissions.AddRange(this.CreateAcls(selectedFolder, (Permissions.Administer | Permissions.Execute | Permissions.Modify | Permissions.Read), fullGroup, alreadyAddedPrincipals));
							newPermissions.AddRange(this.CreateAcls(selectedFolder, (Permissions.Modify | Permissions.Execute | Permissions.Read), modifyGroup, alreadyAddedPrincipals));
							newPermissions.AddRange(this.CreateAcls(selectedFolder, (Permissions.Execute | Permissions.Read), viewGroup, alreadyAddedPrincipals));
							newPermissions.AddRange(this.CreateAcls(selectedFolder, (Permissions.Execute), deleteGroup, alreadyAddedPrincipals));

							this.Controller.Manager.SetPermissions(selectedFolder.Id, newPermissions);							
					}
				}
				catch (InformationModelException ex)
				{
					// Faults from any server call above end up here. Invalid-id and unauthorized
					// faults also remove the folder from the cache, and then a generic
					// permissions-failed message is shown.
					if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
					{
						DesignerForm.ShowConnectionLostMessage(ex);
						return;
					}

					if (ex.FaultCode == InformationModelExceptionFaultCode.InvalidElementId || ex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
					{
						this.Controller.Cache.Remove(selectedFolder);
					}

					DesignerForm.ShowRecoverableExceptionMessage(ex, selectedFolder, true, Resources.IsPermissionsFailed);
					return;
				}
			}
		}

		/// <summary>
		/// Makes one entry per principal with permission p, using the folder's id as both target
		/// and inheritance source, so each entry is the folder's own and not inherited. Principals
		/// already in the shared set are skipped, and new ones are added to it.
		/// </summary>
		private List<AccessControlEntry> CreateAcls(CachedFolderElement folder, Permissions p, Group permissions, Set<string> alreadyAddedPrincipals)
		{
			List<AccessControlEntry> acls = new List<AccessControlEntry>();
			foreach (IPrincipal principal in permissions)
			{
				if (!alreadyAddedPrincipals.Contains(principal.Id))
				{
					global::Elteno.Dxp.Services.ZalviniaSoapServices.EltenoPrincipal sp = ConvertPrincipal(principal);
					AccessControlEntry ace = new AccessControlEntry(folder.Id, folder.Id, p, sp);

					acls.Add(ace);
					alreadyAddedPrincipals.Add(principal.Id);
				}
			}
			return acls;
		}

		/// <summary>
		/// Only the principal's id and name are carried into the service principal.
		/// </summary>
		private static global::Elteno.Dxp.Services.ZalviniaSoapServices.EltenoPrincipal ConvertPrincipal(IPrincipal principal)
		{
			return new global::Elteno.Dxp.Services.ZalviniaSoapServices.EltenoPrincipal { guid = principal.Id, name = principal.Name };
		}

		private void runMenuItem_Click(object sender, EventArgs e)
		{
			// The menu offers Run only when a single procedure element is selected.
			this.Controller.RunProcedure((CachedProcedureElement)SelectedNodes[0]);
		}

		private void createDefaultModelMenuItem_Click(object sender, EventArgs e)
		{
			// No selection is passed; the controller is called without arguments.
			this.Controller.CreateDefaultModel();
		}

		/// <summary>
		/// Copies all data sources in the cache, not just the selected ones, to the clipboard as
		/// comma-separated text, with a header row and one row per source.
		/// </summary>
		private void dataSourcesDetailsToClipboardMenuItem_Click(object sender, EventArgs e)
		{
			// Turns null into an empty field and wraps any value containing a comma in double
			// quotes. For example, Sales, EU becomes "Sales, EU", so the comma does not split the
			// field.
			string HandleComma(string inText)
			{
				if (inText == null)
				{
					return "";
				}

				if (!inText.Contains(","))
				{
					return inText;
				}

				// Replacing the single q in the quoted pattern puts the text between two double
				// quotes.
				return "\"q\"".Replace("q", inText);
			}

			StringBuilder stringToClipBoard = new StringBuilder();
			// The header has eleven columns, matching the eleven values appended for each row
			// below.
			stringToClipBoard
				.AppendLine("Name,path,Guid,Data Source Type,Data Source Template,ConnectionUrl,Database User,Allow Temp Tables,UserAuthentication,min connections,max connections");

			foreach (CachedDataSource ds in this.Controller.Cache.AllDataSources)
			{
				stringToClipBoard.Append(HandleComma(ds.Name));
				stringToClipBoard.Append(',');
				stringToClipBoard.Append(HandleComma(ds.Path));
				stringToClipBoard.Append(',');
				stringToClipBoard.Append(HandleComma(ds.Id.ToString()));
				stringToClipBoard.Append(',');
				stringToClipBoard.Append(HandleComma(ds.DataSourceType.TypeName));
				stringToClipBoard.Append(',');
				stringToClipBoard.Append(HandleComma(ds.DataSourceType.DisplayName));
				stringToClipBoard.Append(',');
				stringToClipBoard.Append(HandleComma(ds.ConnectionUrl));
				stringToClipBoard.Append(',');
				stringToClipBoard.Append(HandleComma(ds.UserName));
				stringToClipBoard.Append(',');
				stringToClipBoard.Append(HandleComma(ds.WriteAllowed.ToString()));
				stringToClipBoard.Append(',');
				stringToClipBoard.Append(HandleComma(ds.DataSourceAuthentication.ToString()));
				stringToClipBoard.Append(',');
				stringToClipBoard.Append(HandleComma(ds.MinConnections.ToString()));
				stringToClipBoard.Append(',');
				stringToClipBoard.Append(HandleComma(ds.MaxConnections.ToString()));
				stringToClipBoard.AppendLine();
			}

			string result = stringToClipBoard.ToString();
			Clipboard.SetData(DataFormats.Text, result);
		}

		#endregion Event routing for subcontrols within the tree view.

		#region Component Designer generated code

		/// <summary>
		/// Builds the menu and the controls. Edit-properties is wired to renameMenuItem_Click. The
		/// data-type parent gets no Click handler, because its children are created and wired in
		/// contextMenu_Opening. The tree view uses contextMenu as its context menu, so opening that
		/// menu on the tree runs contextMenu_Opening.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new Container();
			ComponentResourceManager resources = new ComponentResourceManager(typeof(InfoTreeControl));
			this.contextMenu = new ContextMenuStrip(this.components);
			this.openDataMenuItem = new ToolStripMenuItem();
			this.runMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator1 = new ToolStripSeparator();
			this.editMenuItem = new ToolStripMenuItem();
			this.editPropertiesMenuItem = new ToolStripMenuItem();
			this.changeDataTypeMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator2 = new ToolStripSeparator();
			this.createColumnElementsMenuItem = new ToolStripMenuItem();
			this.createDefaultModelMenuItem = new ToolStripMenuItem();
			this.createFolderMenuItem = new ToolStripMenuItem();
			this.createMenuItem = new ToolStripMenuItem();
			this.folderMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator7 = new ToolStripSeparator();
			this.informationLinkMenuItem = new ToolStripMenuItem();
			this.columnMenuItem = new ToolStripMenuItem();
			this.filterMenuItem = new ToolStripMenuItem();
			this.procedureMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator6 = new ToolStripSeparator();
			this.joinMenuItem = new ToolStripMenuItem();
			this.dataSourceMenuItem = new ToolStripMenuItem();
			this.createTableAliasMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator3 = new ToolStripSeparator();
			this.deleteMenuItem = new ToolStripMenuItem();
			this.refreshMenuItem = new ToolStripMenuItem();
			this.refreshAllMenuItem = new ToolStripMenuItem();
			this.dataSourcesDetailsToClipboardMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator5 = new ToolStripSeparator();
			this.findAllReferencesMenuItem = new ToolStripMenuItem();
			this.validateMenuItem = new ToolStripMenuItem();
			this.copyIdMenuItem = new ToolStripMenuItem();
			this.toolStripSeparator4 = new ToolStripSeparator();
			this.folderPermissionsMenuItem = new ToolStripMenuItem();
			this.treeView = new VirtualMultiSelectTreeView();
			this.searchFieldControl1 = new SearchFieldControl();
			this.contextMenu.SuspendLayout();
			this.SuspendLayout();
			// 
			// contextMenu
			// 
			this.contextMenu.Items.AddRange(new ToolStripItem[] {
				this.openDataMenuItem,
				this.runMenuItem,
				this.toolStripSeparator1,
				this.editMenuItem,
				this.editPropertiesMenuItem,
				this.changeDataTypeMenuItem,
				this.toolStripSeparator2,
				this.createColumnElementsMenuItem,
				this.createDefaultModelMenuItem,
				this.createFolderMenuItem,
				this.createMenuItem,
				this.createTableAliasMenuItem,
				this.toolStripSeparator3,
				this.deleteMenuItem,
				this.refreshMenuItem,
				this.refreshAllMenuItem,
				this.dataSourcesDetailsToClipboardMenuItem,
				this.toolStripSeparator5,
				this.findAllReferencesMenuItem,
				this.validateMenuItem,
				this.copyIdMenuItem,
				this.toolStripSeparator4,
				this.folderPermissionsMenuItem});
			this.contextMenu.Name = "contextMenu";
			resources.ApplyResources(this.contextMenu, "contextMenu");
			this.contextMenu.Opening += new CancelEventHandler(this.contextMenu_Opening);
			// 
			// openDataMenuItem
			// 
			this.openDataMenuItem.Name = "openDataMenuItem";
			resources.ApplyResources(this.openDataMenuItem, "openDataMenuItem");
			this.openDataMenuItem.Click += new EventHandler(this.openDataMenuItem_Click);
			// 
			// runMenuItem
			// 
			this.runMenuItem.Name = "runMenuItem";
			resources.ApplyResources(this.runMenuItem, "runMenuItem");
			this.runMenuItem.Click += new EventHandler(this.runMenuItem_Click);
			// 
			// toolStripSeparator1
			// 
			this.toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(this.toolStripSeparator1, "toolStripSeparator1");
			// 
			// editMenuItem
			// 
			this.editMenuItem.Name = "editMenuItem";
			resources.ApplyResources(this.editMenuItem, "editMenuItem");
			this.editMenuItem.Click += new EventHandler(this.editMenuItem_Click);
			// 
			// editPropertiesMenuItem
			// 
			this.editPropertiesMenuItem.Name = "editPropertiesMenuItem";
			resources.ApplyResources(this.editPropertiesMenuItem, "editPropertiesMenuItem");
			this.editPropertiesMenuItem.Click += new EventHandler(this.renameMenuItem_Click);
			// 
			// changeDataTypeMenuItem
			// 
			this.changeDataTypeMenuItem.Name = "changeDataTypeMenuItem";
			resources.ApplyResources(this.changeDataTypeMenuItem, "changeDataTypeMenuItem");
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			resources.ApplyResources(this.toolStripSeparator2, "toolStripSeparator2");
			// 
			// createColumnElementsMenuItem
			// 
			this.createColumnElementsMenuItem.Name = "createColumnElementsMenuItem";
			resources.ApplyResources(this.createColumnElementsMenuItem, "createColumnElementsMenuItem");
			this.createColumnElementsMenuItem.Click += new EventHandler(this.createColumnElementsMenuItem_Click);
			// 
			// createDefaultModelMenuItem
			// 
			this.createDefaultModelMenuItem.Name = "createDefaultModelMenuItem";
			resources.ApplyResources(this.createDefaultModelMenuItem, "createDefaultModelMenuItem");
			this.createDefaultModelMenuItem.Click += new EventHandler(this.createDefaultModelMenuItem_Click);
			// 
			// createFolderMenuItem
			// 
			this.createFolderMenuItem.Name = "createFolderMenuItem";
			resources.ApplyResources(this.createFolderMenuItem, "createFolderMenuItem");
			this.createFolderMenuItem.Click += new EventHandler(this.createFolderMenuItem_Click);
			// 
			// createMenuItem
			// 
			this.createMenuItem.DropDownItems.AddRange(new ToolStripItem[] {
				this.folderMenuItem,
				this.toolStripSeparator7,
				this.informationLinkMenuItem,
				this.columnMenuItem,
				this.filterMenuItem,
				this.procedureMenuItem,
				this.toolStripSeparator6,
				this.joinMenuItem,
				this.dataSourceMenuItem});
			this.createMenuItem.Name = "createMenuItem";
			resources.ApplyResources(this.createMenuItem, "createMenuItem");
			// 
			// folderMenuItem
			// 
			this.folderMenuItem.Name = "folderMenuItem";
			resources.ApplyResources(this.folderMenuItem, "folderMenuItem");
			this.folderMenuItem.Click += new EventHandler(this.folderMenuItem_Click);
			// 
			// toolStripSeparator7
			// 
			this.toolStripSeparator7.Name = "toolStripSeparator7";
			resources.ApplyResources(this.toolStripSeparator7, "toolStripSeparator7");
			// 
			// informationLinkMenuItem
			// 
			this.informationLinkMenuItem.Name = "informationLinkMenuItem";
			resources.ApplyResources(this.informationLinkMenuItem, "informationLinkMenuItem");
			this.informationLinkMenuItem.Click += new EventHandler(this.informationLinkMenuItem_Click);
			// 
			// columnMenuItem
			// 
			this.columnMenuItem.Name = "columnMenuItem";
			resources.ApplyResources(this.columnMenuItem, "columnMenuItem");
			this.columnMenuItem.Click += new EventHandler(this.columnMenuItem_Click);
			// 
			// filterMenuItem
			// 
			this.filterMenuItem.Name = "filterMenuItem";
			resources.ApplyResources(this.filterMenuItem, "filterMenuItem");
			this.filterMenuItem.Click += new EventHandler(this.filterMenuItem_Click);
			// 
			// procedureMenuItem
			// 
			this.procedureMenuItem.Name = "procedureMenuItem";
			resources.ApplyResources(this.procedureMenuItem, "procedureMenuItem");
			this.procedureMenuItem.Click += new EventHandler(this.procedureMenuItem_Click);
			// 
			// toolStripSeparator6
			// 
			this.toolStripSeparator6.Name = "toolStripSeparator6";
			resources.ApplyResources(this.toolStripSeparator6, "toolStripSeparator6");
			// 
			// joinMenuItem
			// 
			this.joinMenuItem.Name = "joinMenuItem";
			resources.ApplyResources(this.joinMenuItem, "joinMenuItem");
			this.joinMenuItem.Click += new EventHandler(this.joinMenuItem_Click);
			// 
			// dataSourceMenuItem
			// 
			this.dataSourceMenuItem.Name = "dataSourceMenuItem";
			resources.ApplyResources(this.dataSourceMenuItem, "dataSourceMenuItem");
			this.dataSourceMenuItem.Click += new EventHandler(this.dataSourceMenuItem_Click);
			// 
			// createTableAliasMenuItem
			// 
			this.createTableAliasMenuItem.Name = "createTableAliasMenuItem";
			resources.ApplyResources(this.createTableAliasMenuItem, "createTableAliasMenuItem");
			this.createTableAliasMenuItem.Click += new EventHandler(this.createTableAliasMenuItem_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			resources.ApplyResources(this.toolStripSeparator3, "toolStripSeparator3");
			// 
			// deleteMenuItem
			// 
			this.deleteMenuItem.Name = "deleteMenuItem";
			resources.ApplyResources(this.deleteMenuItem, "deleteMenuItem");
			this.deleteMenuItem.Click += new EventHandler(this.deleteMenuItem_Click);
			// 
			// refreshMenuItem
			// 
			this.refreshMenuItem.Name = "refreshMenuItem";
			resources.ApplyResources(this.refreshMenuItem, "refreshMenuItem");
			this.refreshMenuItem.Click += new EventHandler(this.refreshMenuItem_Click);
			// 
			// refreshAllMenuItem
			// 
			this.refreshAllMenuItem.Name = "refreshAllMenuItem";
			resources.ApplyResources(this.refreshAllMenuItem, "refreshAllMenuItem");
			this.refreshAllMenuItem.Click += new EventHandler(this.refreshAllMenuItem_Click);
			// 
			// dataSourcesDetailsToClipboardMenuItem
			// 
			this.dataSourcesDetailsToClipboardMenuItem.Name = "dataSourcesDetailsToClipboardMenuItem";
			resources.ApplyResources(this.dataSourcesDetailsToClipboardMenuItem, "dataSourcesDetailsToClipboardMenuItem");
			this.dataSourcesDetailsToClipboardMenuItem.Click += new EventHandler(this.dataSourcesDetailsToClipboardMenuItem_Click);
			// 
			// toolStripSeparator5
			// 
			this.toolStripSeparator5.Name = "toolStripSeparator5";
			resources.ApplyResources(this.toolStripSeparator5, "toolStripSeparator5");
			// 
			// findAllReferencesMenuItem
			// 
			this.findAllReferencesMenuItem.Name = "findAllReferencesMenuItem";
			resources.ApplyResources(this.findAllReferencesMenuItem, "findAllReferencesMenuItem");
			this.findAllReferencesMenuItem.Click += new EventHandler(this.findAllReferencesMenuItem_Click);
			// 
			// validateMenuItem
			// 
			this.validateMenuItem.Name = "validateMenuItem";
			resources.ApplyResources(this.validateMenuItem, "validateMenuItem");
			this.validateMenuItem.Click += new EventHandler(this.validateMenuItem_Click);
			// 
			// copyIdMenuItem
			// 
			this.copyIdMenuItem.Name = "copyIdMenuItem";
			resources.ApplyResources(this.copyIdMenuItem, "copyIdMenuItem");
			this.copyIdMenuItem.Click += new EventHandler(this.copyIdMenuItem_Click);
			// 
			// toolStripSeparator4
			// 
			this.toolStripSeparator4.Name = "toolStripSeparator4";
			resources.ApplyResources(this.toolStripSeparator4, "toolStripSeparator4");
			// 
			// folderPermissionsMenuItem
			// 
			this.folderPermissionsMenuItem.Name = "folderPermissionsMenuItem";
			resources.ApplyResources(this.folderPermissionsMenuItem, "folderPermissionsMenuItem");
			this.folderPermissionsMenuItem.Click += new EventHandler(this.folderPermissionsMenuItem_Click);
			// 
			// treeView
			// 
			this.treeView.AllowDrop = true;
			this.treeView.ContextMenuStrip = this.contextMenu;
			resources.ApplyResources(this.treeView, "treeView");
			this.treeView.Name = "treeView";
			this.treeView.LeafItemDoubleClicked += new EventHandler<EventArgs<CachedItem>>(this.TreeView_LeafItemDoubleClicked);
			// 
			// searchFieldControl1
			// 
			resources.ApplyResources(this.searchFieldControl1, "searchFieldControl1");
			this.searchFieldControl1.DefaultSearchString = null;
			this.searchFieldControl1.Name = "searchFieldControl1";
			this.searchFieldControl1.ShowClearLink = true;
			this.searchFieldControl1.PerformSearch += new EventHandler<PerformSearchEventArgs>(this.searchFieldControl1_PerformSearch);
			// 
			// InfoTreeControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.treeView);
			this.Controls.Add(this.searchFieldControl1);
			this.Name = "InfoTreeControl";
			this.contextMenu.ResumeLayout(false);
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion
	}
}
