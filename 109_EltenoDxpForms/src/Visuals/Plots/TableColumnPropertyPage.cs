/*
 * A property page that edits which columns a table plot shows, in what order, whether new columns
 * are added automatically, and which value renderer each column uses. The constructor registers
 * UpdateControls against a composite trigger and then runs it once. The trigger covers the plot's
 * table columns, the referenced data table's columns, virtual column producers and
 * AutoAddNewColumns. Each selector event handler writes its change to the plot inside a
 * transaction, under a SupressUpdate scope. While that scope is open, OnUpdateControls does not
 * re-initialise the selector. The nested wrapper supplies the renderer panel: it maps the
 * selector's selected items to table columns and applies renderer choices to them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Forms.Visuals.Plots;

using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;
using SelectColumns = Elteno.Dxp.Application.Visuals.SelectColumns;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	#region TableColumnPropertyPage
	/// <summary>
	/// Represents a property page for the <see cref="TablePlot"/>.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal class TableColumnPropertyPage : PropertyPage
	{
		/// <summary>
		/// Reference to the <see cref="TablePlotBase"/> object for this page.
		/// </summary>
		private TablePlotBase tablePlot;
		/// <summary>
		/// True while a handler is pushing a selector edit into the plot; OnUpdateControls then
		/// skips selectColumns.Init, so the selector is not rebuilt in the middle of its own edit.
		/// Only SupressUpdate sets and restores it.
		/// </summary>
		private bool suppressUpdateFlag = false;
		private RendererSelectionControlWrapper rendererSelectionControlWrapper;
		private System.ComponentModel.IContainer components;
		private SelectColumnsControl selectColumns;
		private CheckBox automaticAddNewColumns;

		/// <summary>
		/// Initializes a new instance of the <see cref="TableColumnPropertyPage"/> class.
		/// </summary>
		private TableColumnPropertyPage()
		{
			// Builds the child controls only; tablePlot and the renderer wrapper stay null and no
			// listeners are registered.
			InitializeComponent();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="TableColumnPropertyPage"/> class.
		/// </summary>
		/// <param name="plot">The <see cref="TablePlotBase"/> object for this page.</param>
		/// <param name="topicId">Identifier string for help system.</param>
		[SuppressMessage("Microsoft.Usage", "CA2214:DoNotCallOverridableMethodsInConstructors")]
		public TableColumnPropertyPage(TablePlotBase plot, string topicId)
			: base(topicId)
		{
			InitializeComponent();

			// With a null plot the page keeps its controls but registers no listeners and never
			// runs the initial UpdateControls.
			if (plot == null) return;

			tablePlot = plot;
			// Must exist before the first UpdateControls, because OnUpdateControls hands it to
			// selectColumns.Init.
			rendererSelectionControlWrapper = new RendererSelectionControlWrapper(plot);

			//add listeners
			EventManager.AddEventHandler(UpdateControls, 
				Trigger.CreateCompositeTrigger(
					Trigger.CreatePropertyTrigger(tablePlot.TableColumns, TableColumnCollection.PropertyNames.Items),
					Trigger.CreateMutablePropertyTrigger<DataTable>(this.tablePlot.Data, VisualizationData.PropertyNames.DataTableReference, delegate(DataTable dataTable)
																														{
																															// Rebuilt whenever DataTableReference changes, so
																															// the page follows whichever table is current. It
																															// fires on a rename of any of that table's columns
																															// or on columns being added or removed.
																															return Trigger.CreateCompositeTrigger(
																																Trigger.CreateSubTreeTrigger(dataTable.Columns, typeof(DataColumn), DataColumn.PropertyNames.Name),
																																Trigger.CreatePropertyTrigger(dataTable.Columns, DataColumnCollection.PropertyNames.Items));
																														}
																					),
					Trigger.CreatePropertyTrigger(tablePlot.VirtualColumnProducers, VirtualColumnProducerCollection.PropertyNames.Items),
					Trigger.CreateSubTreeTrigger(tablePlot.VirtualColumnProducers, typeof(VirtualColumnCollection), VirtualColumnCollection.PropertyNames.Items),
					Trigger.CreateSubTreeTrigger(tablePlot.VirtualColumnProducers, typeof(VirtualColumn), VirtualColumn.PropertyNames.Properties),
					Trigger.CreatePropertyTrigger(tablePlot, TablePlotBase.PropertyNames.AutoAddNewColumns)                
				)
			);

			// Fills the selector and checkbox from the plot's current state.
			UpdateControls();
		}

		#region protected methods

		/// <summary>
		/// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.Form"/> and optionally releases the managed resources.
		/// </summary>
		/// <param name="disposing">True to release both managed and unmanaged resources; false to release only unmanaged resources.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
				// Drops the plot reference so a disposed page no longer holds the plot.
				tablePlot = null;
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Updates the controls.
		/// </summary>
		protected override void OnUpdateControls()
		{
			// With no data table referenced, the selector is disabled but still initialised from
			// the plot.
			var dataTableReference = this.tablePlot.Data.DataTableReference;
			this.selectColumns.Enabled = dataTableReference != null;

			if (!this.suppressUpdateFlag)
			{
				this.selectColumns.Init(this.tablePlot, this.rendererSelectionControlWrapper);
			}

			// Runs even when suppressed, so the checkbox always mirrors the plot's
			// AutoAddNewColumns value.
			this.automaticAddNewColumns.Checked = this.tablePlot.AutoAddNewColumns;
		}

		/// <summary>
		/// Tries to navigate to the specified object. For example, navigation to
		/// a <see cref="DataColumn"/> makes the page highlight that column.
		/// </summary>
		/// <param name="context">Specifies the object to navigate to.</param>
		protected override void NavigateToCore(PropertyContext context)
		{
			if (context.Target != null)
			{
				// Only DataColumn and VirtualColumn targets yield a name; any other target goes
				// straight to the base implementation.
				string columnName = null;
				var dataColumn = context.Target as DataColumn;
				if (dataColumn != null)
				{
					columnName = dataColumn.Name;
				}
				else
				{
					var virtualColumn = context.Target as VirtualColumn;
					if (virtualColumn != null)
					{
						columnName = virtualColumn.Name;
					}
				}

				if (columnName != null)
				{
					// The match is ordinal and so case-sensitive, against the first column name of
					// each expression. Navigating to "Sales" selects an expression starting with
					// "Sales" but not one starting with "sales".
					selectColumns.SetSelectedAxisExpression(e => columnName.Equals(e.FirstColumnNameQualified.Name, StringComparison.Ordinal));
				}
			}

			// Call base, to allow base implementation to process the given context.
			base.NavigateToCore(context);
		}

		#endregion

		#region private event handlers

		/// <summary>
		/// Handles a wholesale change of the selection by clearing TableColumns and rebuilding it
		/// in the selector's order, all inside one transaction.
		/// </summary>
		private void selectColumns_ExpressionsChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;

			using (new SupressUpdate(this))
			{
				this.tablePlot.Transactions.ExecuteTransaction(() =>
				{
					//Replace the current list of columns with the new selection
					var selectedColumns = new List<DataColumn>();
					var registry = this.tablePlot.Context.GetService<ValueRendererRegistry>();
					var preferenceManager = this.tablePlot.Context.GetService<PreferenceManager>();
					// Cleared before the loop, so the rebuilt list contains exactly the selector's
					// columns and no earlier settings survive for data columns.
					tablePlot.TableColumns.Clear();
					// Rebuilds the whole column list from the selector's current order; a name found
					// neither in the data table nor among the virtual columns makes the indexer throw
					// and the transaction body fails.
					foreach (QualifiedName qn in this.selectColumns.Expressions.ColumnNamesQualified)
					{
						DataColumn column;
						// A name is looked up in the data table first; only names missing there
						// are searched among the virtual columns.
						if (!this.tablePlot.Data.DataTableReference.Columns.TryGetValue(qn.Name, out column))
						{
							VirtualColumn virtualColumn = null;
							foreach (VirtualColumn vc in this.tablePlot.VirtualColumnProducers.GetVirtualColums())
							{
								if (vc.Name == qn.Name)
								{
									virtualColumn = vc;
									break;
								}
							}

							if (virtualColumn != null)
							{
								// Data columns gathered so far are added first to keep the order.
								tablePlot.TableColumns.AddRangeInternal(selectedColumns);
								selectedColumns = new List<DataColumn>();
								// Unlike the data columns batched here, a virtual column goes
								// through AddAndConfigureColumn and gets its renderer and
								// preference-based settings.
								this.tablePlot.AddAndConfigureColumn(registry, preferenceManager, virtualColumn);
								continue;
							}
						}

						//Let it throw exception if not found
						selectedColumns.Add(this.tablePlot.Data.DataTableReference.Columns[qn.Name]);
					}

					// Flushes any data columns that follow the last virtual column.
					tablePlot.TableColumns.AddRangeInternal(selectedColumns);
				});
			}
		}

		/// <summary>
		/// Appends only the newly added expressions, leaving existing table columns and their
		/// settings untouched.
		/// </summary>
		private void selectColumns_ExpressionsAdded(object sender, SelectColumnsControl.ExpressionListEventArgs e)
		{
			if (IsUpdating) return;

			using (new SupressUpdate(this))
			{
				var registry = this.tablePlot.Context.GetService<ValueRendererRegistry>();
				var preferenceManager = this.tablePlot.Context.GetService<PreferenceManager>();
				this.tablePlot.Transactions.ExecuteTransaction(() =>
				{
					// Columns are added inside an internal transaction group that is flagged for
					// commit only after the loop; an exception inside the loop leaves it
					// unflagged.
					using (var group = this.tablePlot.BeginInternalTransaction())
					{
						//Add each newly selected column
						foreach (QualifiedName qn in e.Expressions.ColumnNamesQualified)
						{
							DataColumn column;

							// Both data and virtual columns are configured via
							// AddAndConfigureColumn. A name found in neither is skipped silently
							// here, whereas the rebuild path throws.
							if (this.tablePlot.Data.DataTableReference.Columns.TryGetValue(qn.Name, out column))
							{
								//Add the column with appropriate settings.
								this.tablePlot.AddAndConfigureColumn(registry, preferenceManager, column);
							}
							else
							{
								foreach (VirtualColumn vc in this.tablePlot.VirtualColumnProducers.GetVirtualColums())
								{
									if (vc.Name == qn.Name)
									{
										this.tablePlot.AddAndConfigureColumn(registry, preferenceManager, vc);
										break;
									}
								}
							}
						}

						//Finish group read and commit
						group.FlagForCommit();
					}
				});

				// Runs after the transaction, so item lookups can find the newly created table
				// columns when the renderer panel is refreshed.
				this.rendererSelectionControlWrapper.SelectedColumnsRefresh();                
			}
		}

		private void selectColumns_ExpressionsAllRemoved(object sender, EventArgs e)
		{
			if (IsUpdating) return;

			using (new SupressUpdate(this))
			{
				this.tablePlot.Transactions.ExecuteTransaction(() =>
				{
					this.tablePlot.TableColumns.Clear();
				});
			}
		}

		/// <summary>
		/// The move and remove handlers pass the selector's row indices straight to TableColumns.
		/// They rely on both lists being in the same order, which the rebuild and append paths
		/// keep.
		/// </summary>
		private void selectColumns_ExpressionsMovedDown(object sender, SelectColumnsControl.IndexListEventArgs e)
		{
			if (IsUpdating) return;

			using (new SupressUpdate(this))
			{
				this.tablePlot.Transactions.ExecuteTransaction(() =>
				{
					this.tablePlot.TableColumns.MoveDown(e.Indices);
				});
			}
		}

		private void selectColumns_ExpressionsMovedUp(object sender, SelectColumnsControl.IndexListEventArgs e)
		{
			if (IsUpdating) return;

			using (new SupressUpdate(this))
			{
				this.tablePlot.Transactions.ExecuteTransaction(() =>
				{
					this.tablePlot.TableColumns.MoveUp(e.Indices);
				});
			}
		}

		private void selectColumns_ExpressionsRemoved(object sender, SelectColumnsControl.IndexListEventArgs e)
		{
			if (IsUpdating) return;

			using (new SupressUpdate(this))
			{
				this.tablePlot.Transactions.ExecuteTransaction(() =>
				{
					this.tablePlot.TableColumns.RemoveAt(e.Indices);
				});
			}
		}

		private void automaticAddNewColumns_CheckedChanged(object sender, EventArgs e)
		{
			if (IsUpdating) return;

			using (new SupressUpdate(this))
			{
				this.tablePlot.Transactions.ExecuteTransaction(() =>
				{
					tablePlot.AutoAddNewColumns = automaticAddNewColumns.Checked;
				});
			}
		}

		#endregion

		#region component designer code

		/// <summary>
		/// Designer-style setup. The page and the selector share a 350 by 280 minimum size; the
		/// remaining layout comes from the resource file.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(TableColumnPropertyPage));
			this.selectColumns = new SelectColumnsControl();
			this.automaticAddNewColumns = new CheckBox();
			this.SuspendLayout();
			// 
			// selectColumns
			// 
			resources.ApplyResources(this.selectColumns, "selectColumns");
			this.selectColumns.ColumnIncludePredicate = null;
			this.selectColumns.MinimumSize = new Size(350, 280);
			this.selectColumns.Name = "selectColumns";
			this.selectColumns.ShowDateParts = false;
			this.selectColumns.ShowHierarchies = false;
			this.selectColumns.ShowMoveUpDown = true;
			this.selectColumns.ShowVirtualColumns = true;
			this.selectColumns.UseFilter = true;
			this.selectColumns.ExpressionsChanged += new EventHandler<SelectColumnsControl.UseHeuristicsEventArgs>(this.selectColumns_ExpressionsChanged);
			this.selectColumns.ExpressionsMovedUp += new EventHandler<SelectColumnsControl.IndexListEventArgs>(this.selectColumns_ExpressionsMovedUp);
			this.selectColumns.ExpressionsMovedDown += new EventHandler<SelectColumnsControl.IndexListEventArgs>(this.selectColumns_ExpressionsMovedDown);
			this.selectColumns.ExpressionsRemoved += new EventHandler<SelectColumnsControl.IndexListEventArgs>(this.selectColumns_ExpressionsRemoved);
			this.selectColumns.ExpressionsAllRemoved += new EventHandler(this.selectColumns_ExpressionsAllRemoved);
			this.selectColumns.ExpressionsAdded += new EventHandler<SelectColumnsControl.ExpressionListEventArgs>(this.selectColumns_ExpressionsAdded);
			// 
			// automaticAddNewColumns
			// 
			resources.ApplyResources(this.automaticAddNewColumns, "automaticAddNewColumns");
			this.automaticAddNewColumns.Name = "automaticAddNewColumns";
			this.automaticAddNewColumns.UseVisualStyleBackColor = true;
			this.automaticAddNewColumns.CheckedChanged += new EventHandler(this.automaticAddNewColumns_CheckedChanged);
			// 
			// TableColumnPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this.automaticAddNewColumns);
			this.Controls.Add(this.selectColumns);
			this.MinimumSize = new Size(350, 280);
			this.Name = "TableColumnPropertyPage";
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

		#region private class SupressUpdate

		/// <summary>
		/// Saves the flag's previous value, sets it, and restores it on Dispose, so nested scopes
		/// unwind correctly. If an outer scope saves false and an inner one saves true, the flag
		/// stays true after the inner Dispose and returns to false after the outer one.
		/// </summary>
		private class SupressUpdate : IDisposable
		{
			TableColumnPropertyPage page;
			bool previousSuppressValue;

			public SupressUpdate(TableColumnPropertyPage page)
			{
				this.page = page;
				previousSuppressValue = this.page.suppressUpdateFlag;
				this.page.suppressUpdateFlag = true;
			}

			public void Dispose()
			{
				page.suppressUpdateFlag = previousSuppressValue;
			}
		}
		#endregion

		#region private class RendererSelectionControlWrapper

		/// <summary>
		/// The selector's additional settings panel. The renderer control reports a chosen factory
		/// to SelectedRendererChanged and a settings-button click to RendererSettingsButtonClicked;
		/// the button's bool argument is ignored.
		/// </summary>
		private class RendererSelectionControlWrapper : IAdditionalColumnSettingsPanel
		{
			/// <summary>
			/// Set only by SelectedColumnsChanged; every other member reads it as the current
			/// selection.
			/// </summary>
			IList<SelectColumns.DataTableItem> selectedColumns;
			TableValueRendererSelectionControl rendererSelectionControl;
			TablePlotBase plot;
			
			public RendererSelectionControlWrapper(TablePlotBase plot)
			{
				this.plot = plot;
				rendererSelectionControl = new TableValueRendererSelectionControl(
					delegate(ValueRendererFactory factory) { SelectedRendererChanged(factory); },
					delegate(bool b) { RendererSettingsButtonClicked(); });
			}

			public UserControl GetUserControl()
			{
				return rendererSelectionControl;
			}

			/// <summary>
			/// Maps a data column or virtual column item to the plot's TableColumn for it.
			/// Hierarchy items, time-hierarchy items, other item types and columns not in the plot
			/// all give null.
			/// </summary>
			private TableColumn LookupTableColumnFromDataTableItem(SelectColumns.DataTableItem item)
			{
				TableColumn tableColumn = null;
				bool gotIt = false;

				var colItem = item as SelectColumns.DataColumnDataTableItem;
				var virtualColItem = item as SelectColumns.VirtualColumnDataTableItem;

				if (colItem != null)
				{
					var actualColumn = colItem.Column as DataColumn;
					gotIt = plot.TableColumns.TryGetTableColumn(actualColumn, out tableColumn);
				}
				else if (virtualColItem != null)
				{
					gotIt = plot.TableColumns.TryGetTableColumn(virtualColItem.Column, out tableColumn);
				}
				else if (item is SelectColumns.HierarchyDataTableItem || item is SelectColumns.TimeHierarchyDataViewItem)
				{
					gotIt = false;
				}

				if (!gotIt) return null;
				return tableColumn;
			}

			/// <summary>
			/// Acts only when exactly one item is selected and it maps to a table column.
			/// </summary>
			private void RendererSettingsButtonClicked()
			{
				if (selectedColumns.Count != 1) return;
				var item = selectedColumns[0];

				TableColumn tableColumn = LookupTableColumnFromDataTableItem(item);
				if (tableColumn == null) return;

				// Editing happens inside an aggregated transaction that is committed only when the
				// prompt returns Ok.
				using (var group = plot.BeginAggregatedTransaction("RendererSettingsButtonClicked"))
				{
					PromptResult promptResult = plot.Context.GetService<PromptService>().Prompt(tableColumn.ValueRendererSettings);
					if (promptResult == PromptResult.Ok)
						group.Commit();
				}
			}

			public void SelectedColumnsChanged(IList<SelectColumns.DataTableItem> selectedItems)
			{
				selectedColumns = selectedItems;
				SelectedColumnsRefresh();
			}

			/// <summary>
			/// Resets the renderer list, offers the licensed renderers suited to the selected
			/// columns' value properties, and preselects the renderer they share.
			/// </summary>
			internal void SelectedColumnsRefresh()
			{
				rendererSelectionControl.ResetAvailableRenderers();

				// With an empty selection the panel stays reset and the settings button keeps its
				// previous state.
				if (selectedColumns.Count == 0)
					return;

				var registry = plot.Context.GetService<ValueRendererRegistry>();
				IList<ValueRendererFactory> availableRenderers = null;
				
				// Set available renderers
				if (registry != null)
				{
					List<DataValueProperties> valueTypesList = new List<DataValueProperties>();
					foreach (SelectColumns.DataTableItem item in selectedColumns)
					{
						TableColumn tableColumn = LookupTableColumnFromDataTableItem(item);
						if (tableColumn != null)
						{
							if (tableColumn.DataColumn != null)
								valueTypesList.Add(new DataValueProperties(tableColumn.DataColumn.Properties));
							else if (tableColumn.VirtualColumn != null)
								valueTypesList.Add(new DataValueProperties(tableColumn.VirtualColumn.Properties));
						}
					}

					// One DataValueProperties entry is built per selected item that maps to a
					// column. FindFactories receives them all, and the result is then filtered by
					// license.
					availableRenderers = registry.FindFactories(valueTypesList, plot);
					var lm = plot.Context.GetService<LicenseManager>();
					List<ValueRendererFactory> licensedRenderers = new List<ValueRendererFactory>();
					foreach (ValueRendererFactory rendererFactory in availableRenderers)
					{
						if (rendererFactory.IsLicensed(lm))
						{
							licensedRenderers.Add(rendererFactory);
						}
					}
					rendererSelectionControl.SetAvailableRenderers(licensedRenderers);
				}


				// Set current renderer for the currently selected renderers
				TypeIdentifier rendererSettingsTypeIdentifier = null;
				// The first column found only records its renderer type id; any later column whose
				// id differs by != clears allHasSameTypeIdentifier. For ids X, X, Y the third
				// column makes the selection mixed. A column with no settings does not overwrite
				// the recorded id.
				bool settingsTypeIdentifierSet = false;
				bool allHasSameTypeIdentifier = true;
				foreach (SelectColumns.DataTableItem item in selectedColumns)
				{
					TableColumn tableColumn = LookupTableColumnFromDataTableItem(item);
					if (tableColumn != null)
					{
						TypeIdentifier columnRendererSettingsTypeIdentifier = tableColumn.ValueRendererSettings == null ? null : tableColumn.ValueRendererSettings.TypeId;
						if (settingsTypeIdentifierSet == false || rendererSettingsTypeIdentifier != columnRendererSettingsTypeIdentifier)
						{
							if (settingsTypeIdentifierSet)
							{
								allHasSameTypeIdentifier = false;
							}
							settingsTypeIdentifierSet = true;
							if (tableColumn.ValueRendererSettings != null)
								rendererSettingsTypeIdentifier = tableColumn.ValueRendererSettings.TypeId;
						}
					}
				}

				if (allHasSameTypeIdentifier == false || VisualTypeIdentifiers.VisualStandIn.Equals(rendererSettingsTypeIdentifier))
				{
					rendererSelectionControl.SetSelectedRendererToEmpty();
				}
				else if (rendererSettingsTypeIdentifier == null || availableRenderers == null)
				{
					// Reached when the selected columns have no renderer settings, none of them
					// map to a column, or there is no registry; the default renderer is shown.
					rendererSelectionControl.SetSelectedRenderer(registry.FindFactory(ValueRendererTypeIdentifiers.DefaultRenderer));
				}
				else
				{
					// Each available factory is matched by creating its settings and comparing
					// their TypeId. If none matches, the selection stays as left by the reset.
					foreach (ValueRendererFactory renderer in availableRenderers)
					{
						if (renderer.CreateRendererSettings().TypeId == rendererSettingsTypeIdentifier)
						{
							rendererSelectionControl.SetSelectedRenderer(renderer);
							break;
						}
					}
				}

				UpdateRendererSettingsButton();
			}

			/// <summary>
			/// Applies the chosen factory's type id to every selected item that maps to a table
			/// column; unmapped items are skipped.
			/// </summary>
			private void SelectedRendererChanged(ValueRendererFactory selectedFactory)
			{
				List<TableColumn> selectedTableColumns = new List<TableColumn>();
				foreach (SelectColumns.DataTableItem item in selectedColumns)
				{
					TableColumn tableColumn = LookupTableColumnFromDataTableItem(item);
					if (tableColumn != null)
						selectedTableColumns.Add(tableColumn);
				}

				plot.TableColumns.SetValueRenderers(selectedTableColumns, selectedFactory.TypeId, true);

				UpdateRendererSettingsButton();
			}

			/// <summary>
			/// Enables the settings button only for a single selected column whose renderer
			/// settings exist and whose settings type the prompt service reports it can prompt for.
			/// </summary>
			private void UpdateRendererSettingsButton()
			{
				if (selectedColumns.Count == 1)
				{
					var item = selectedColumns[0];
					TableColumn tableColumn = LookupTableColumnFromDataTableItem(item);
					if (tableColumn != null && tableColumn.ValueRendererSettings != null && plot.Context.GetService<IPromptUserService>().CanPrompt(tableColumn.ValueRendererSettings.GetType()))
					{
						rendererSelectionControl.RendererSettingsButtonEnabled = true;
						return;
					}
				}
				rendererSelectionControl.RendererSettingsButtonEnabled = false;
			}
		}
		#endregion
	}
	#endregion
}
