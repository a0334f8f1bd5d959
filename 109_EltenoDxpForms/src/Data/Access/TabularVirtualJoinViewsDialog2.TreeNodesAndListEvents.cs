/*
 * Builds and manages the tree of virtual join views and the column and parameter lists beside it.
 * BuildVirtualTreeNode turns each builder's relation paths into a tree of CustomizedTreeNode,
 * storing a VirtualTableTag on every node. The editing, removal, repair and relation predicates
 * read that tag to decide what is allowed, and the selection handler refreshes buttons and columns
 * from the selected node. The columns list is owner-drawn, and its context menus offer primary
 * key, rename and data-type changes. ShowChangeDataTypeMenu and ColumnListViewDrawSubItem share
 * activeDataTypeRowIndex, so the row whose data-type menu is open is drawn with a border until the
 * menu closes.
 */
namespace Elteno.Dxp.Forms.Data.Access
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Drawing;
	using System.Linq;
	using System.Windows.Forms;
	using Elteno.Dxp.Data;
	using Elteno.Dxp.Data.Access;
	using Elteno.Dxp.Data.Access.Adapters;
	using Elteno.Dxp.Data.Access.Modeling;
	using Elteno.Dxp.Forms.Components;
	using Elteno.Dxp.Forms.Properties;
	using Elteno.Dxp.Internal;

	partial class TabularVirtualJoinViewsDialog2 : Form
	{
		/// <summary>
		/// Recursive: the root call passes an empty path, and each child call appends one relation
		/// name and reuses the same extendedSchema so the schema is built only once per tree.
		/// </summary>
		CustomizedTreeNode BuildVirtualTreeNode(VirtualJoinViewBuilder builder, VirtualJoinViewRelationPath relationPath, bool enabled, DataSchema extendedSchema = null)
		{
			extendedSchema = extendedSchema ?? model.BuildExtendedSchema();
			DataTableSchema schema;

			string previousTableName = null;
			// previousTableName is the table the last relation should start from: the base table
			// for a one-step path, otherwise the left table of the second-to-last relation.
			var sizeOfRelationPath = relationPath.RelationNames.Count();
			if (sizeOfRelationPath == 1)
			{
				previousTableName = builder.BaseTableName;
			}
			else if (sizeOfRelationPath > 1)
			{
				// For a path [A, B], Skip(0).First() yields A, and A's left table is the table
				// reached one level up.
				previousTableName = extendedSchema.Relations[relationPath.RelationNames.Skip(sizeOfRelationPath - 2).First()].LeftTable.Name;
			}

			var node = new CustomizedTreeNode()
			{
				IsEnabled = enabled
			};

			if (sizeOfRelationPath == 0)
			{
				// A missing base table leaves schema null, so the node is drawn in missingColor
				// and gets no children.
				schema = extendedSchema.Tables.SingleOrDefault(t => t.Name == builder.BaseTableName);
				node.Text = builder.Name;
				node.Tag = new VirtualTableTag(schema, builder, new List<MutableVirtualJoinViewRelationPath>() { relationPath.AsMutable() });

				if (schema == null)
				{
					node.ForeColor = missingColor;
				}
				else if (schema.IsCustomQuery)
				{
					node.ImageIndex = 2;
				}
				else
				{
					node.ImageIndex = schema.SupportsCustomDefinition ? 5 : 1;
				}
			}
			else if (extendedSchema.Relations.TryGet(relationPath.RelationNames.Last(), out var parentRelation) && parentRelation.RightTable.Name == previousTableName)
			{
				// The last relation resolves and its right table matches the previous level, so
				// the node shows the relation's left table. Modelled relations get image 3 or 4
				// instead of 1 or 2.
				schema = parentRelation.LeftTable;
				node.Text = VirtualJoinViewsModel.GetUnambiguousTableName(parentRelation, false, extendedSchema);
				node.Tag = new VirtualTableTag(schema, builder, new List<MutableVirtualJoinViewRelationPath>() { relationPath.AsMutable() });
				node.NodeFont = regularFont;

				if (model.ModellingBuilder.RelationBuilders.Any(b => b.Name == parentRelation.Name))
				{
					node.ImageIndex = schema.IsCustomQuery ? 4 : 3;
				}
				else
				{
					node.ImageIndex = schema.IsCustomQuery ? 2 : 1;
				}
			}
			else
			{
				// The relation is unknown or does not connect to the previous table. The node is
				// shown italic in missingColor and its tag collects every builder path equal to or
				// below this one, since no child nodes are built for it.
				schema = null;
				node.Text = relationPath.RelationNames.Last();
				var childBuilders = builder.RelationPaths.Where(p => p.AsImmutable().IsEqualToOrDescendantFrom(relationPath)).ToList();
				node.Tag = new VirtualTableTag(null, builder, childBuilders);
				node.NodeFont = italicFont;
				node.ForeColor = missingColor;
			}

			if (schema != null)
			{
				// Only paths exactly one relation deeper become children. They are sorted by text,
				// ignoring case in the current culture.
				var children = builder.RelationPaths.Where(rp => rp.AsImmutable().IsChildOf(relationPath))
					.Select(rp => rp.AsImmutable().RelationNames.Last());

				var childNodes = new List<TreeNode>();
				foreach (var name in children)
				{
					var path = new VirtualJoinViewRelationPath(relationPath.RelationNames.Concat(new string[] { name }));
					childNodes.Add(BuildVirtualTreeNode(builder, path, enabled, extendedSchema));
				}
				node.Nodes.AddRange(childNodes.OrderBy(n => n.Text, StringComparer.CurrentCultureIgnoreCase).ToArray());
			}

			UpdateVirtualTableTooltip(node);
			node.ContextMenuStrip = viewsContextMenu;

			return node;
		}

		void VirtualTablesTreeViewKeyDown(object sender, KeyEventArgs e)
		{
			// F2 starts a rename only when the selected table passes TableCanBeEdited.
			if (e.KeyCode == Keys.F2 && IsCurrentTableEditable())
			{
				virtualTablesTreeView.SelectedNode.BeginEdit();
			}
		}
		void VirtualTablesTreeViewBeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			// Only top-level nodes (Level 0) can be renamed, and only when their table is
			// editable.
			if (e.Node.Level > 0 || !TableCanBeEdited(e.Node))
			{
				e.CancelEdit = true;
			}
		}

		bool IsCurrentTableEditable()
		{
			// A null selection casts to null, which TableCanBeEdited rejects.
			var virtualTableNode = (CustomizedTreeNode) virtualTablesTreeView.SelectedNode;
			return TableCanBeEdited(virtualTableNode);
		}

		bool IsCurrentTableDefinePromptingEditable()
		{
			var virtualTableNode = (CustomizedTreeNode) virtualTablesTreeView.SelectedNode;
			if (!TableCanBeEdited(virtualTableNode))
			{
				return false;
			}

			var tag = (VirtualTableTag)virtualTableNode.Tag;

			// Prompting stays editable unless a prompt definition exists for the base table and
			// reports that it cannot prompt.
			return tag.BaseTableSchema == null || !model.AvailablePromptDefinitions.ContainsKey(tag.BaseTableSchema.Name) || model.AvailablePromptDefinitions[tag.BaseTableSchema.Name].IsPossibleToPrompt;
		}

		bool IsCurrentTablePrimaryKeyEditable()
		{
			var virtualTableNode = (CustomizedTreeNode)virtualTablesTreeView.SelectedNode;
			if (!TableCanBeEdited(virtualTableNode))
			{
				return false;
			}

			// Primary keys can only be edited when the capabilities support in-database use.
			if (!Capabilities.SupportsInDb)
			{
				return false;
			}
			var tag = (VirtualTableTag)virtualTableNode.Tag;
			// The base table must allow in-database import, support primary keys and have columns.
			// It must also have no unique constraint, which is true when it has no constraints at
			// all.
			return tag.BaseTableSchema != null
				&& tag.BaseTableSchema.AllowedImportModes.HasFlag(AllowedImportModes.InDatabase)
				&& tag.BaseTableSchema.SupportsPrimaryKey
				&& tag.BaseTableSchema.Columns.Any()
				&& tag.BaseTableSchema.Constraints.All(c => c.ConstraintType != DataTableConstraintType.Unique);
		}

		bool TableCanBeEdited(TreeNode virtualTableNode)
		{
			if (virtualTableNode == null || virtualTableNode.Tag == null)
			{
				return false;
			}

			var tag = (VirtualTableTag)virtualTableNode.Tag;
			// Editable means the node's table schema resolved and its builder is not read-only.
			return tag.BaseTableSchema != null && !IsReadOnly(tag.VirtualJoinViewBuilder.Id);
		}

		bool TableCanBeRepaired(TreeNode virtualTableNode)
		{
			if (virtualTableNode == null)
			{
				return false;
			}

			var tag = (VirtualTableTag)virtualTableNode.Tag;
			// Only root nodes can be repaired.
			if (tag == null || !tag.IsRootNode)
			{
				return false;
			}

			if (tag.BaseTableSchema == null)
			{
				return true; // Definitely not found since no schema exists.
			}

			// A root with a schema is repairable when its base table name is absent from
			// tableIdentifiers.
			return !tableIdentifiers.Contains(tag.VirtualJoinViewBuilder.BaseTableName);
		}

		bool NodeCanBeRemoved(TreeNode virtualTableNode)
		{
			if (virtualTableNode == null || virtualTableNode.Tag == null)
			{
				return false;
			}

			var tag = (VirtualTableTag)virtualTableNode.Tag;
			// In single-view edit mode the root node cannot be removed, though its child nodes
			// still can.
			if (tag.IsRootNode && IsEditSingleViewMode)
			{
				return false;
			}

			return !IsReadOnly(tag.VirtualJoinViewBuilder.Id);
		}

		bool CanCreateNewRelationAtNode(TreeNode virtualTableNode)
		{
			var capabilities = Capabilities;
			// Adding relations is blocked while source tables are busy (sourceTablesBusyCount >
			// 0).
			if (!TableCanBeEdited(virtualTableNode) || !capabilities.SupportsCustomRelations || sourceTablesBusyCount > 0)
			{
				return false;
			}

			var tag = (VirtualTableTag)virtualTableNode.Tag;
			return tag.BaseTableSchema != null && tag.BaseTableSchema.SupportsRelations;
		}

		bool CanEditRelationAtNode(TreeNode virtualTableNode)
		{
			if (!TableCanBeEdited(virtualTableNode) || sourceTablesBusyCount > 0)
			{
				return false;
			}

			var tag = (VirtualTableTag)virtualTableNode.Tag;
			if (tag.IsRootNode || tag.BaseTableSchema == null)
			{
				return false;
			}

			// Non-root nodes with a schema are built with exactly one relation path, so Single()
			// holds here. Broken nodes with several paths have no schema and return above.
			var relationName = tag.RelationPaths.Single().RelationNames.Last();
			return model.ModellingBuilder.RelationBuilders.Any(rb => rb.Name == relationName);
		}

		bool CanAddRelatedTables(DataTableSchema schemaAtNode)
		{
			// Related tables cannot be added while either source tables or views are busy.
			if (sourceTablesBusyCount > 0 || viewsBusyCount > 0)
			{
				return false;
			}

			var capabilities = Capabilities;
			return schemaAtNode.SupportsRelations && capabilities.SupportsNativeRelations && !schemaAtNode.IsCustomQuery;
		}

		void TreeViewAfterExpand(object sender, TreeViewEventArgs e)
		{
			// Expanding one node expands its whole subtree and scrolls it into view.
			e.Node.ExpandAll();
			e.Node.EnsureVisible();
		}

		void VirtualTablesTreeViewSelectedNodeChanged(object sender, TreeViewEventArgs e)
		{
			UpdateButtonStates();
			UpdateColumnsList(false);
		}

		void VirtualTablesProvideToolTip(object sender, ProvideToolTipEventArgs e)
		{
			// The tooltip comes from whichever node is under the mouse. If there is none, the
			// tooltip is left unchanged.
			var info = virtualTablesTreeView.HitTest(e.MousePosition);
			if (info.Node != null)
			{
				e.Tooltip = info.Node.ToolTipText;
			}
		}

		bool CanChangeDataType(DataValueType originalType)
		{
			// A type can be changed when at least one cast from it is supported.
			return Typecasts.GetSupportedCasts(originalType).Any();
		}

		void ColumnListViewDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
		{
			// The first column uses default drawing; the other columns are painted here.
			if (e.ColumnIndex == 0)
			{
				e.DrawDefault = true;
			}
			else
			{
				var columnTag = (VirtualColumnTag)e.Item.Tag;
				if (e.ColumnIndex == columnTypesColumnIndex) // Types column
				{
					// A type differing from the source column's type means a cast has been
					// applied.
					var changed = columnTag.SourceColumn.ValueType != columnTag.CurrentDataType;
					Color color;
					// The colour checks run in order: light grey when type changes are
					// unsupported, border with dark or strong blue for the row whose menu is open,
					// light blue when changed, mid grey when changeable, otherwise light grey.
					if (!SupportsChangeDataType(columnTag.VirtualJoinViewBuilder.Id))
					{
						color = System.Drawing.Color.FromArgb(185, 185, 185);
					}
					else if (e.ItemIndex == activeDataTypeRowIndex)
					{
						// The border width comes from the measured text width of the current type.
						// The -1 keeps the rectangle inside the cell.
						var borderWidth = dataTypeTextWidths[columnTag.CurrentDataType];
						var boxRectangle = new Rectangle(e.Bounds.Left, e.Bounds.Top, borderWidth - 1, e.Bounds.Height - 1);
						e.Graphics.DrawRectangle(SystemPens.ControlDarkDark, boxRectangle);
						color = changed ? System.Drawing.Color.FromArgb(38, 162, 237) : System.Drawing.Color.FromArgb(60, 60, 60);
					}
					else if (changed)
					{
						color = System.Drawing.Color.FromArgb(115, 194, 241);
					}
					else if (CanChangeDataType(columnTag.SourceColumn.ValueType))
					{
						color = System.Drawing.Color.FromArgb(135, 135, 135);
					}
					else
					{
						color = System.Drawing.Color.FromArgb(185, 185, 185);
					}
					TextRenderer.DrawText(e.Graphics, e.SubItem.Text, columnsListView.Font, e.Bounds, color, TextFormatFlags.VerticalCenter);
				}
				else
				{
					// Icons are 16 px and laid out right to left. For bounds Right 100 and Width
					// 40, 40 % 16 = 8, so the key is drawn at X 76 and the next icon at X 60.
					var pkLocation = new Point(e.Bounds.Right - 16 - (e.Bounds.Width % 16), e.Bounds.Top);
					switch (columnTag.PrimaryKeyStatus)
					{
						case PrimaryKeyStatus.AdapterPrimaryKey:
						case PrimaryKeyStatus.CustomPrimaryKey:
						// A hidden key column still draws the enabled key icon; only a missing
						// column draws the broken one.
						case PrimaryKeyStatus.ColumnHidden:
							e.Graphics.DrawImage(primaryKeyBitmapEnabled, pkLocation);
							pkLocation.X -= 16;
							break;
						case PrimaryKeyStatus.ColumnMissing:
							e.Graphics.DrawImage(primaryKeyBitmapBroken, pkLocation);
							pkLocation.X -= 16;
							break;
					}

					if (columnTag.PromptDefinition != null)
					{
						// The prompt icon reflects whether the column's item is checked.
						e.Graphics.DrawImage(e.Item.Checked ? promptDefinedBitmap : promptDefinedRemovedBitmap, pkLocation);
						pkLocation.X -= 16;
					}
				}
			}
		}

		void ParametersListViewDrawSubItem(object sender, DrawListViewSubItemEventArgs e)
		{
			// Column 1 shows only a prompt icon, drawn when the parameter has a prompt. All other
			// columns draw by default.
			if (e.ColumnIndex == 1)
			{
				var tag = (ParameterTag)e.Item.Tag;
				if (tag.HasPrompt)
				{
					e.Graphics.DrawImage(promptDefinedBitmap, e.Bounds.Location);
				}
			}
			else
			{
				e.DrawDefault = true;
			}
		}

		void ColumnListViewLayout(object sender, LayoutEventArgs e)
		{
			// The name column takes whatever width the icon and type columns leave.
			columnNameColumnHeader.Width = columnsListView.ClientSize.Width - columnIconColumnHeader.Width - columnTypeColumnHeader.Width;
		}

		void ParametersListViewLayout(object sender, LayoutEventArgs e)
		{
			parameterNameColumnHeader.Width = parametersListView.ClientSize.Width - parameterIconColumnHeader.Width;
		}

		void ColumnsContextMenuOpening(object sender, CancelEventArgs e)
		{
			var virtualTableNode = virtualTablesTreeView.SelectedNode;
			// The menu is suppressed when the list is empty or the selected table is not editable.
			if (columnsListView.Items.Count == 0 || !TableCanBeEdited(virtualTableNode))
			{
				e.Cancel = true;
				return;
			}

			// With nothing selected, a click on a type cell opens the data-type menu instead of
			// this menu.
			if (columnsListView.SelectedItems.Count == 0 && ShowChangeDataTypeMenu())
			{
				e.Cancel = true;
				return;
			}

			SelectAllColumnsToolStripMenuItem.Visible = columnsListView.Items.Cast<ListViewItem>().Any(c => !c.Checked);
			DeselectAllColumnsToolStripMenuItem.Visible = columnsListView.Items.Cast<ListViewItem>().Any(c => c.Checked);

			var somethingEnabled = false;

			// The builder is read from the first item's tag.
			var builder = ((VirtualColumnTag)columnsListView.Items[0].Tag).VirtualJoinViewBuilder;
			var selectedVirtualColumns = GetSelectedVirtualColumnTags();
			if (IsCurrentTablePrimaryKeyEditable() && columnsListView.Items.Count > 0)
			{
				var setPrimaryEnabled = CanSetPrimaryKey(selectedVirtualColumns);
				// Remove is offered whenever the builder has any primary key columns, regardless
				// of the selection.
				var removePrimaryEnabled = builder.PrimaryKeyColumns.Any();
				SetPrimaryKeyMenuItem.Visible = setPrimaryEnabled;
				RemovePrimaryKeyMenuItem.Visible = removePrimaryEnabled;
				somethingEnabled |= setPrimaryEnabled;
			}
			else
			{
				SetPrimaryKeyMenuItem.Visible = false;
				RemovePrimaryKeyMenuItem.Visible = false;
			}

			var renameEnabled = columnsListView.SelectedItems.Count == 1;
			somethingEnabled |= renameEnabled;

			var changeDataTypeEnabled = false;
			if (selectedVirtualColumns.Any() && SupportsChangeDataType(builder.Id))
			{
				changeDataTypeEnabled = true;
				DataTypeToolStripMenuItem.DropDownItems.Clear();
				// Distinct source types of the selected columns decide whether any cast is
				// possible.
				var sourceColumnTypes = new HashSet<DataValueType>(selectedVirtualColumns.Select(t => t.SourceColumn.ValueType).Distinct());
				if (sourceColumnTypes.Any(CanChangeDataType))
				{
					var items = GetChangeDataTypeMenuItems(sourceColumnTypes, selectedVirtualColumns).ToArray();
					DataTypeToolStripMenuItem.Enabled = true;
					DataTypeToolStripMenuItem.ToolTipText = null;
					DataTypeToolStripMenuItem.DropDownItems.AddRange(items);
				}
				else
				{
					DataTypeToolStripMenuItem.Enabled = false;
					// When no type can be changed, the item is disabled, its submenu holds only a
					// separator, and the tooltip uses the singular or plural message depending on
					// how many types are involved.
					DataTypeToolStripMenuItem.DropDownItems.Add(new ToolStripSeparator());
					DataTypeToolStripMenuItem.ToolTipText = sourceColumnTypes.Count == 1
						? Resources.VjvColumnChangeDataTypeNotSupported
						: Resources.VjvColumnChangeDataTypesNotSupported;
				}
			}
			somethingEnabled |= changeDataTypeEnabled;

			RenameToolStripMenuItem.Visible = renameEnabled;
			DataTypeToolStripMenuItem.Visible = changeDataTypeEnabled;
			// The separator shows only if set-primary-key, rename or data-type is offered.
			ColumnsContextMenuToolStripSeparator.Visible = somethingEnabled;
		}

		void ColumnsListViewMouseUp(object sender, MouseEventArgs e)
		{
			// A click that leaves no selection may open the data-type menu for the cell under the
			// mouse.
			if (columnsListView.SelectedIndices.Count == 0)
			{
				ShowChangeDataTypeMenu();
			}
		}

		void ColumnsListViewMouseDown(object sender, MouseEventArgs e)
		{
			// A double-click also opens the data-type menu.
			if (e.Clicks == 2)
			{
				ShowChangeDataTypeMenu();
			}
		}

		/// <summary>
		/// Returns true whenever the mouse is over a type cell of a builder that supports type
		/// changes, even if no menu opens. ColumnsContextMenuOpening relies on this to cancel
		/// itself.
		/// </summary>
		bool ShowChangeDataTypeMenu()
		{
			var mousePosition = columnsListView.PointToClient(Control.MousePosition);
			var hitInfo = columnsListView.HitTest(mousePosition);
			if (hitInfo.Item != null && hitInfo.Item.SubItems.IndexOf(hitInfo.SubItem) == this.columnTypesColumnIndex)
			{
				var columnTag = (VirtualColumnTag)hitInfo.Item.Tag;
				var virtualJoinViewBuilder = columnTag.VirtualJoinViewBuilder;
				if (!SupportsChangeDataType(virtualJoinViewBuilder.Id))
				{
					return false;
				}
				var selectedTags = new[] { columnTag };
				var items = GetChangeDataTypeMenuItems(new HashSet<DataValueType>(new[] { columnTag.SourceColumn.ValueType }), selectedTags).ToArray();
				// The menu opens only when it would have more than one item.
				if (items.Length > 1)
				{
					Action redraw = () =>
					{
						columnsListView.RedrawItems(hitInfo.Item.Index, hitInfo.Item.Index, false);
					};

					// The handler is declared null first so the lambda can unsubscribe itself on
					// the first close. Without this, handlers would accumulate on
					// dataTypeContextMenu over repeated opens.
					ToolStripDropDownClosingEventHandler closing = null;
					closing = new ToolStripDropDownClosingEventHandler((object o, ToolStripDropDownClosingEventArgs e) =>
					{
						activeDataTypeRowIndex = -1;
						redraw();
						dataTypeContextMenu.Closing -= closing;
					});
					dataTypeContextMenu.Closing += closing;

					// Set before the redraw so the draw handler outlines this row. The closing
					// handler resets it to -1 and redraws without the outline.
					activeDataTypeRowIndex = hitInfo.Item.Index;

					dataTypeContextMenu.Items.Clear();
					dataTypeContextMenu.Items.AddRange(items);
					// The menu opens just below the type cell's left edge, converted to screen
					// coordinates.
					var point = new Point(hitInfo.SubItem.Bounds.Left, hitInfo.SubItem.Bounds.Bottom - 1);
					dataTypeContextMenu.Show(columnsListView.PointToScreen(point));

					redraw();
				}
				return true;
			}
			return false;
		}
	}
}
