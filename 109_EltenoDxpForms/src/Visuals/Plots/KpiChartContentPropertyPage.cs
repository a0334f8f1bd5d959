using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// Property page for the content.
	/// </summary>
	internal partial class KpiChartContentPropertyPage : PropertyPage
	{
		private readonly KpiChart model;

		/// <summary>
		/// Do not remove this constructor, it is needed for the
		/// designer to find the correct at design time.
		/// </summary>
		private KpiChartContentPropertyPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Constructs a KpiChartContentPropertyPage
		/// </summary>
		/// <param name="model">The KpiChart model</param>
		/// <param name="topicId">The associated help topic id. The topicId is
		/// mapped to an URL in the helpfile using the Help.txt manifest file.
		/// </param>
		public KpiChartContentPropertyPage(KpiChart model, string topicId) : base(topicId)
		{
			InitializeComponent();

			// The designer code never assigns components, so it is null here. The event manager
			// gets a container that Dispose releases with the page.
			if (components == null)
				components = new Container();

			this.model = model;

			ExternalEventManager eventManager = new ExternalEventManager(components);
			// There is no initial UpdateControls here; OnLoad does it.
			eventManager.AddEventHandler(UpdateControls, UpdateControlsTrigger());
		}

		#region Event handling methods

		/// <summary>
		/// This is the container the page itself is sited in, not components. Nested KPI dialogs
		/// are kept here, so the page must be sited before they are opened or the controls are
		/// refreshed.
		/// </summary>
		private IContainer NestedPropertyDialogContainer
		{
			get { return Container; }
		}

		/// <summary>
		/// Called when the property dialog is loaded.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			UpdateControls();
		}

		/// <summary>
		/// Called when the property dialog should update its controls.
		/// </summary>
		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			//Remove any modal dialogs
			foreach (object component in NestedPropertyDialogContainer.Components)
			{
				var propertyDialog = component as PropertyDialog;
				if (propertyDialog != null)
				{
					//If the model has been detached, we should remove the dialog
					if (!propertyDialog.Model.IsAttached)
						propertyDialog.Dispose();
				}
			}

			// Read before Clear, which drops the selection. It is restored below by matching the
			// same KpiContent instance.
			KpiContent selectedKpi = GetSelectedKpi();

			kpiListView.Items.Clear();
			foreach (KpiContent kpi in model.KpiCollection)
			{
				var kpiItem = new ListViewItem(new[] { kpi.Title});
				kpiItem.Tag = kpi;
				kpiListView.Items.Add(kpiItem);

				if (kpi == selectedKpi)
				{
					kpiListView.SelectedIndices.Add(kpiItem.Index);
					kpiItem.EnsureVisible();
				}
			}
			// If the old selection is gone, for example after a remove, the first KPI is selected.
			if (kpiListView.Items.Count > 0 && kpiListView.SelectedIndices.Count == 0)
				kpiListView.SelectedIndices.Add(0);

			UpdateButtonControls();
		}

		/// <summary>
		/// Called when the layout to get the controls on screen.
		/// </summary>
		/// <param name="e"></param>
		protected override void OnLayout(LayoutEventArgs e)
		{
			base.OnLayout(e);


			//Maximize the title column. 
			MaximizeColumnHeader();
		}

		/// <summary>
		/// If the listview is too large, the last column will get large, it should still
		/// cover the entire width of the ListView.
		/// </summary>
		private void MaximizeColumnHeader()
		{
			if (!ConsistencyChecker.AssertAndReturnAssertValue(kpiListView.Columns.Count == 1, 
				"Expected one column in the kpi list."))
				return;

			// The single column fills the client width, with a floor of 60: a 40-pixel-wide list
			// still gets a 60-pixel column.
			int width = Math.Max(60, kpiListView.ClientSize.Width);

			kpiListView.Columns[0].Width = width;
		}

		/// <summary>
		/// Adds a new item after the selected kpi, or last if no kpi is selected.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void AddButtonClick(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			KpiContent selectedKpi = GetSelectedKpi();

			// Insert after the selection, or at the end. With five KPIs and the third selected,
			// index is 3; with none selected, it is 5.
			int index = model.KpiCollection.Count;
			if (selectedKpi != null)
				index = model.KpiCollection.IndexOf(selectedKpi) + 1;

			model.KpiCollection.InsertNew(index);

			// The list must already hold a row at this index, so the rebuild from the Items
			// trigger has to have run by now. SettingsButtonClicked then opens the dialog for this
			// row.
			kpiListView.SelectedIndices.Add(index);

			//Show the settings dialog.
			SettingsButtonClicked(this, EventArgs.Empty);
		}

		/// <summary>
		/// Gets or creates the property dialog for a specific kpi.
		/// </summary>
		/// <param name="kpi"></param>
		/// <returns></returns>
		private PropertyDialog GetPropertyDialog(KpiContent kpi)
		{

			PropertyDialog existingPropertyDialog = null;
			foreach (object component in NestedPropertyDialogContainer.Components)
			{
				var propertyDialog = component as PropertyDialog;

				// There is one dialog per KPI, matched by reference and reused.
				if (propertyDialog != null && propertyDialog.Model == kpi)
				{
					existingPropertyDialog = propertyDialog;
					break;
				}
			}
			

			if (existingPropertyDialog == null)
			{
				existingPropertyDialog = new PropertyDialog(kpi);
				// Kept in the container so OnUpdateControls can dispose it once the KPI is
				// detached.
				NestedPropertyDialogContainer.Add(existingPropertyDialog);

				DocumentNode kpiNode = kpi;
				ViewRegistry factory = kpiNode.Context.GetService<ViewRegistry>();
				factory.CreateView<IPropertyDialogPopulator>(kpi).AddPagesTo(existingPropertyDialog);
			}

			// Set on every call, since the KPI title may have changed since the dialog was made.
			existingPropertyDialog.Title = Localization.Format(
				Properties.Resources.NestedPropertyPageTitleFormat,
				kpi.Visualization.TypeId.DisplayName,
				kpi.Title);

			return existingPropertyDialog;
		}


		/// <summary>
		/// Gets the selected kpi, null if no kpi is selected.
		/// </summary>
		/// <returns></returns>
		private KpiContent GetSelectedKpi()
		{
			if (kpiListView.SelectedIndices.Count > 0)
			{
				// MultiSelect is off, so there is at most one selected item. Its Tag is the
				// KpiContent set in OnUpdateControls.
				var content = (KpiContent)kpiListView.SelectedItems[0].Tag;
				return content;
			}

			return null;
		}

		/// <summary>
		/// Event handler for clicks on the move down button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MoveDownButtonClick(object sender, EventArgs e)
		{
			var selectedItem = GetSelectedKpi();
			if (selectedItem != null)
			{
				KpiChart plot = this.model;
				int index = plot.KpiCollection.IndexOf(selectedItem);
				if (index < plot.KpiCollection.Count - 1)
				{
					// The move and the ActiveKpi change run in one transaction. After the move,
					// index + 1 holds the moved KPI.
					model.Transactions.ExecuteTransaction(() =>
                    {
                        plot.KpiCollection.Move(index, index + 1);
                        plot.ActiveKpi = plot.KpiCollection[index + 1].Visualization;
                    });
				}
			}
		}

		/// <summary>
		/// Event handler for clicks on the move up button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void MoveUpButtonClick(object sender, EventArgs e)
		{
			var selectedItem = GetSelectedKpi();
			if (selectedItem != null)
			{
				KpiChart plot = this.model;
				int index = plot.KpiCollection.IndexOf(selectedItem);
				if (index > 0)
				{
					model.Transactions.ExecuteTransaction(() =>
                    {
                        plot.KpiCollection.Move(index, index - 1);
                        plot.ActiveKpi = plot.KpiCollection[index - 1].Visualization;
                    });
				}
			}
		}

		/// <summary>
		/// Event handler for clicks on the remove button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void RemoveButtonClick(object sender, EventArgs e)
		{
			var plot = this.model;
			var removeItem = GetSelectedKpi();

			if (removeItem != null)
			{
				var index = plot.KpiCollection.IndexOf(removeItem);
				plot.KpiCollection.Remove(removeItem);
				if (plot.KpiCollection.Count > 0)
				{
					// Select whatever took the removed KPI's place, or the new last one: removing
					// index 4 of 5 selects 3. Math.Max covers an IndexOf result of -1.
					index = Math.Min(Math.Max(0, index), plot.KpiCollection.Count - 1);
					kpiListView.SelectedIndices.Add(index);
				}
			}
		}

		/// <summary>
		/// Event handler for clicks on the settings button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SettingsButtonClick(object sender, EventArgs e)
		{
			SettingsButtonClicked(sender, e);
		}

		/// <summary>
		/// Event handler for clicks on the settings button
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void SettingsButtonClicked(object sender, EventArgs e)
		{
			KpiContent selectedItem = GetSelectedKpi();
			if (selectedItem == null)
				return;

			PropertyDialog dialog = GetPropertyDialog(selectedItem);

			PropertyContext context = null;
			// Only ShowPropertiesEventArgs carry a context; the buttons, double-click, and the add
			// and duplicate paths pass null.
			var showPropertiesEventArgs = e as ShowPropertiesEventArgs;
			if (showPropertiesEventArgs != null)
			{
				context = showPropertiesEventArgs.Context;
			}
			dialog.ShowPage(Resources.KpiVisualizationValuesPropertyDialogTitle, context, FindForm(), new Point(40, 50));
		}

		/// <summary>
		/// Updates the enabled/disabled state of all button controls based on the
		/// curently selected kpi.
		/// </summary>
		private void UpdateButtonControls()
		{
			KpiContent selectedKpi = GetSelectedKpi();
			int index = -1;
			if (selectedKpi != null)
				index = model.KpiCollection.IndexOf(selectedKpi);

			removeButton.Enabled = selectedKpi != null;
			duplicateButton.Enabled = selectedKpi != null;
			moveUpButton.Enabled = index > 0;
			// index is -1 with no selection, which keeps both move buttons off.
			moveDownButton.Enabled = index > -1 && index < model.KpiCollection.Count - 1;
			propertiesButton.Enabled = selectedKpi != null;
		}

		/// <summary>
		/// Creates the triggers to update controls
		/// </summary>
		/// <returns></returns>
		private Trigger UpdateControlsTrigger()
		{
			KpiChart plot = model;
			Trigger listTrigger = Trigger.CreatePropertyTrigger(plot.KpiCollection,
				KpiCollection.PropertyNames.Items);

			Trigger subtreeTrigger = Trigger.CreateSubTreeTrigger(plot.KpiCollection, 
				typeof(KpiContent), KpiContent.PropertyNames.Title);

            // The list shows kpi.Title, so title changes under either the collection or the plot
            // rebuild it.
            var titleTrigger = Trigger.CreateSubTreeTrigger(plot,
                typeof(Visual), Visual.PropertyNames.Title);

            return Trigger.CreateCompositeTrigger(listTrigger, subtreeTrigger, titleTrigger);
		}

		/// <summary>
		/// Called when the selection of the list view containing the kpis changes.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void VisualizationsListBoxSelectedIndexChanged(object sender, EventArgs e)
		{
			UpdateButtonControls();
		}

		/// <summary>
		/// Adds a duplicate of the selected kpi.
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="e"></param>
		private void DuplicateButtonClick(object sender, EventArgs e)
		{
			if (IsUpdating)
				return;

			KpiChart plot = model;
			KpiContent selectedKpi = GetSelectedKpi();
			if (selectedKpi != null)
			{
				// Taken before the copy is added; the selection expects the copy to land directly
				// after the source.
				int index = model.KpiCollection.IndexOf(selectedKpi) + 1;

				//Create a duplicate of the selected kpi
				plot.KpiCollection.AddDuplicate(selectedKpi);
				kpiListView.SelectedIndices.Add(index);

				//Show the settings dialog.
				SettingsButtonClicked(this, EventArgs.Empty);
			}
		}
		#endregion
	}
}
