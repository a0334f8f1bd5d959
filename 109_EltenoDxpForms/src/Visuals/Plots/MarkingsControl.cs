/*
 * A panel that lets the user choose which marking a visualization uses and which markings limit
 * its data. Init binds it to one Visualization and gets the DataManager service. It then registers
 * UpdateControls so the combo box and checked list are rebuilt whenever the plot's filterings, its
 * table or marking references, or the markings' items, colors or names change. User edits flow the
 * other way: the combo box sets MarkingReference, list checks add to or remove from Filterings,
 * and the add button creates a marking in a transaction. Init must run once before any update or
 * handler touches plot.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
		/// <summary>
		/// MarkingsControl
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal class MarkingsControl : UserControl
		{
		private Visualization plot;
		private DataManager dataManager;
		private ExternalEventManager eventManager;
		/// <summary>
		/// True while the control itself fills the combo box and list, so the selection and check
		/// handlers ignore the events that this raises.
		/// </summary>
		private bool updatingControls;

		#region Public Constructors

			/// <summary>
			/// Initializes a new instance of the <see cref="MarkingsControl"/> class.
			/// </summary>
		public MarkingsControl()
		{
			// Designer setup can raise SelectedIndexChanged or ItemCheck while plot is still null,
			// so the handlers are muted until it finishes.
			this.updatingControls = true;
			InitializeComponent();
			this.updatingControls = false;

			// Must follow InitializeComponent, because components is only assigned there.
			this.eventManager = new ExternalEventManager(components);
		}
		#endregion

		#region Public Methods
		internal void Init(Visualization plot)
		{
			Robustness.ValidateArgumentNotNull("plot", plot);

			// A second call throws, so the triggers below are registered at most once per control.
			if (this.plot != null)
			{
				throw new InvalidOperationException(Localization.Format("Init called twice."));
			}

			this.updatingControls = true;

			this.plot = plot;
			this.dataManager = this.plot.Context.GetService<DataManager>();

			// Any one of the four triggers runs UpdateControls: filtering items, the data's table
			// or marking reference, the marking collection's items, or a color or name change on
			// any marking in it.
			eventManager.AddEventHandler(
				UpdateControls,
				Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(
					this.plot.Data.Filterings, 
					VisualizationFilteringCollection.PropertyNames.Items),
				Trigger.CreatePropertyTrigger(
					this.plot.Data, 
					VisualizationData.PropertyNames.DataTableReference, VisualizationData.PropertyNames.MarkingReference),
				Trigger.CreatePropertyTrigger(
					this.dataManager.Markings, DataMarkingSelectionCollection.PropertyNames.Items),
				Trigger.CreateSubTreeTrigger(
					this.dataManager.Markings, 
					typeof(DataMarkingSelection), 
					DataMarkingSelection.PropertyNames.Color, DataMarkingSelection.PropertyNames.Name)
				));

			// Fills both controls for the current state, because the triggers only react to later
			// changes.
			UpdateControls();
		}

			#endregion

		#region protected methods

			/// <summary>
			/// Releases the unmanaged resources used by the <see cref="T:System.Windows.Forms.UserControl" />
			/// and its child controls and optionally releases the managed resources.
			/// </summary>
			/// <param name="disposing">
			/// <see langword="true" /> to release both managed and unmanaged resources;
			/// <see langword="false" /> to release only unmanaged resources.
			/// </param>
			protected override void Dispose(bool disposing)
			{
				if (disposing)
				{
					if (components != null)
					{
						components.Dispose();
					}
					this.plot = null;
					this.dataManager = null;
					this.eventManager = null;
				}
				base.Dispose(disposing);
			}

		#endregion

		#region event handlers

		/// <summary>
		/// Update controls.
		/// </summary>
		private void UpdateControls()
		{
			// While the plot is detached, the controls keep their last contents.
			if (!this.plot.IsAttached)
			{
				return;
			}
			this.updatingControls = true;

			// If marking is disabled, the markingComboBox should be disabled.
			if (IsMarkingEnabled(this.plot))
			{
				this.markingComboBox.Enabled = true;
				UpdateMarkingComboBox();
			}
			else
			{
				// With marking disabled, the combo box is emptied as well as disabled, so no stale
				// marking stays visible.
				this.markingComboBox.Items.Clear();
				this.markingComboBox.Enabled = false;
			}

			UpdateLimitingComboBox();

			this.updatingControls = false;
		}

			/// <summary>
			/// Whether marking is enabled or not.
			/// </summary>
			/// <param name="plot">The plot control.</param>
			/// <returns>Whether marking is enabled.</returns>
			private bool IsMarkingEnabled(Visualization plot)
			{
				// Marking counts as enabled only when the plot's marking legend item is among its
				// legend items.
				foreach (LegendItem item in plot.Legend.Items)
				{
					if (item == plot.Data.MarkingLegendItem)
					{
						return true;
					}
				}
				// Marking legend item not visible.
				return false;
			}

			/// <summary>
			/// Update the marking color combo box.
			/// </summary>
			private void UpdateMarkingComboBox()
			{
				this.markingComboBox.BeginUpdate();
				// Index 0 is the "None" entry with a null tag, so marking i of the collection
				// lands at index i + 1.
				this.markingComboBox.Items.Clear();

				// For "None"
				this.markingComboBox.Items.Add(new ColorAndTextItem(Color.Transparent, Resources.NoneString, null));

				foreach (DataMarkingSelection markingSelection in
					this.plot.Context.GetService<DataManager>().Markings)
				{
					string name = markingSelection.Name;
					markingComboBox.Items.Add(new ColorAndTextItem(markingSelection.Color, name, markingSelection));
				}

				if (this.plot.Data.MarkingReference != null)
				{
					// GetIndexByTag finds the entry whose tag is the current marking reference.
					markingComboBox.SelectedIndex =
						markingComboBox.GetIndexByTag(this.plot.Data.MarkingReference);
				}
				else
				{
					// No reference selects "None". The guard flag keeps this from writing back to
					// the plot.
					markingComboBox.SelectedIndex = 0;
				}

				this.markingComboBox.EndUpdate();
			}

			/// <summary>
			/// Update the limiting list view.
			/// </summary>
			private void UpdateLimitingComboBox()
			{
				this.limitingListView.CreateGraphics();
				this.limitingListView.BeginUpdate();

				this.limitingListView.Items.Clear();

				foreach (DataMarkingSelection markingSelection in
					this.dataManager.Markings)
				{
					// The marking object is the tag, and limitingListView_ItemCheck later reads
					// its name from there.
					ColorAndTextItem item = new ColorAndTextItem(
						markingSelection.Color, markingSelection.Name, markingSelection);
					// An item is checked when the plot's filterings already contain that marking.
					bool bChecked = this.plot.Data.Filterings.Contains(markingSelection);
					this.limitingListView.Items.Add(item);
					// Setting the check can raise ItemCheck; the guard flag set by UpdateControls
					// stops it from changing Filterings.
					this.limitingListView.SetItemChecked(item, bChecked);
				}

				this.limitingListView.EndUpdate();
			}

			private void addMarkingButton_Click(object sender, EventArgs e)
			{
				// Names of every selection, not just markings, are collected so the suggested
				// default name is unique across all of them.
				List<string> selectionNames = new List<string>();
				foreach (DataSelection dataSelection in this.dataManager.AllSelections)
				{
					selectionNames.Add(dataSelection.Name);
				}

				List<Color> existingMarkingColors = new List<Color>();
				foreach (DataMarkingSelection dataMarkingSelection in this.dataManager.Markings)
				{
					existingMarkingColors.Add(dataMarkingSelection.Color);
				}

				// The starting color is chosen from the marking palette, given the colors that
				// existing markings already use.
				Color initialColor = ColorPalette.SelectColor(
					ColorPalette.MarkingPaletteColors, existingMarkingColors);

				var dialog = new MarkingDialog(
					MarkingDialog.DialogMode.Add,
					initialColor,
					NameString.CreateUniqueName(
						DataSelectionHelper.MarkingTitleBasic, selectionNames), 
					ColorPalette.MarkingPaletteColors,
					selectionNames);

				if (DialogResult.OK == dialog.ShowDialog(this))
				{
					// Adding, naming, coloring and assigning the new marking run as one
					// transaction.
					this.dataManager.Transactions.ExecuteTransaction(delegate
					{
						// A new Guid string is passed to Add; the visible name is set separately
						// from the dialog.
						DataMarkingSelection markingSelection =
							this.dataManager.Markings.Add(Guid.NewGuid().ToString());
						markingSelection.Name = dialog.MarkingName;

						markingSelection.Color = dialog.MarkingColor;

						// The new marking becomes the plot's marking.
						this.plot.Data.MarkingReference = markingSelection;
					});

				}
			}

			private void markingComboBox_SelectedIndexChanged(object sender, EventArgs e)
			{
				if (updatingControls)
				{
					return;
				}

				// Selecting "None" gives a null tag, which clears the plot's marking reference.
				this.plot.Data.MarkingReference =
					markingComboBox.GetSelectedItemTag<DataMarkingSelection>();
			}

			private void limitingListView_ItemCheck(
				object sender, ItemCheckEventArgs e)
			{
				if (updatingControls)
				{
					return;
				}

				ColorAndTextItem item = limitingListView[e.Index];
				// The marking is fetched from the manager by the name stored on the item's tag.
				DataMarkingSelection selection =
					this.dataManager.Markings[((DataSelection)item.Tag).Name];

				// ItemCheck carries the state about to be applied, so NewValue decides between
				// adding and removing.
				if (e.NewValue == CheckState.Checked)
				{
					this.plot.Data.Filterings.Add(selection);
				}
				else
				{
					this.plot.Data.Filterings.Remove(selection);
				}
			}

		#endregion

		#region Code generated by Windows Form Designer
			/// <summary>
			/// Designer layout. It also connects the button, combo box and list view events to the
			/// handlers above.
			/// </summary>
			private void InitializeComponent()
			{ 
				this.components = new System.ComponentModel.Container();
				System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MarkingsControl));
				this.addMarkingButton = new System.Windows.Forms.Button();
				this.markingLabel = new System.Windows.Forms.Label();
				this.limitingLabel = new System.Windows.Forms.Label();
				this.markingComboBox = new Elteno.Dxp.Forms.Visuals.ColorAndTextComboBox();
				this.limitingListView = new Elteno.Dxp.Forms.Visuals.ColorAndTextListView();
				this.SuspendLayout();
				// 
				// addMarkingButton
				// 
				this.addMarkingButton.AccessibleDescription = null;
				this.addMarkingButton.AccessibleName = null;
				resources.ApplyResources(this.addMarkingButton, "addMarkingButton");
				this.addMarkingButton.BackgroundImage = null;
				this.addMarkingButton.Font = null;
				this.addMarkingButton.Name = "addMarkingButton";
				this.addMarkingButton.UseVisualStyleBackColor = true;
				this.addMarkingButton.Click += new System.EventHandler(this.addMarkingButton_Click);
				// 
				// markingLabel
				// 
				this.markingLabel.AccessibleDescription = null;
				this.markingLabel.AccessibleName = null;
				resources.ApplyResources(this.markingLabel, "markingLabel");
				this.markingLabel.Font = null;
				this.markingLabel.Name = "markingLabel";
				// 
				// limitingLabel
				// 
				this.limitingLabel.AccessibleDescription = null;
				this.limitingLabel.AccessibleName = null;
				resources.ApplyResources(this.limitingLabel, "limitingLabel");
				this.limitingLabel.Font = null;
				this.limitingLabel.Name = "limitingLabel";
				// 
				// markingComboBox
				// 
				this.markingComboBox.AccessibleDescription = null;
				this.markingComboBox.AccessibleName = null;
				resources.ApplyResources(this.markingComboBox, "markingComboBox");
				this.markingComboBox.BackgroundImage = null;
				this.markingComboBox.DisplayMember = "Name";
				this.markingComboBox.DrawMode = System.Windows.Forms.DrawMode.OwnerDrawFixed;
				this.markingComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
				this.markingComboBox.Font = null;
				this.markingComboBox.FormattingEnabled = true;
				this.markingComboBox.Name = "markingComboBox";
				this.markingComboBox.SelectedIndexChanged += new System.EventHandler(this.markingComboBox_SelectedIndexChanged);
				// 
				// limitingListView
				// 
				this.limitingListView.AccessibleDescription = null;
				this.limitingListView.AccessibleName = null;
				resources.ApplyResources(this.limitingListView, "limitingListView");
				this.limitingListView.BackgroundImage = null;
				this.limitingListView.Font = null;
				this.limitingListView.Name = "limitingListView";
				this.limitingListView.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.limitingListView_ItemCheck);
				// 
				// MarkingsControl
				// 
				this.AccessibleDescription = null;
				this.AccessibleName = null;
				resources.ApplyResources(this, "$this");
				this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
				this.BackgroundImage = null;
				this.Controls.Add(this.markingComboBox);
				this.Controls.Add(this.addMarkingButton);
				this.Controls.Add(this.limitingListView);
				this.Controls.Add(this.markingLabel);
				this.Controls.Add(this.limitingLabel);
				this.Font = null;
				this.Name = "MarkingsControl";
				this.ResumeLayout(false);
				this.PerformLayout();

			}
		#endregion

		#region Members

			/// <summary>
			/// Button used to add markings.
			/// </summary>
		private System.Windows.Forms.Button addMarkingButton;

			/// <summary>
			/// Components used by the designer.
			/// </summary>
			private System.ComponentModel.IContainer components;

			/// <summary>
			/// Label used to describe the usage of markingComboBox.
			/// </summary>
			private System.Windows.Forms.Label markingLabel;

			/// <summary>
			/// Label used to describe the usage of limitingListView.
			/// </summary>
			private System.Windows.Forms.Label limitingLabel;

			/// <summary>
			/// Combo box for the marking color.
			/// </summary>
			private ColorAndTextComboBox markingComboBox;

			/// <summary>
			/// List view for the check-boxes for limiting.
			/// </summary>
			private ColorAndTextListView limitingListView;

		#endregion
	}
}
