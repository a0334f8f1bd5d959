/*
 * Shows all virtual columns of a plot's producers in a list box and lets the user add a producer,
 * edit or remove the selected column's producer, and rename the selected column. The add menu
 * offers only factories whose required license is enabled. Add and edit run inside an aggregated
 * transaction that is committed on success and rolled back if the user cancels. Edits go to the
 * plot's document model, and a composite trigger then rebuilds the list. Selection changes decide
 * whether the text box and the edit and remove buttons are enabled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// The page where the virtual columns of a plot is managed.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class TablePlotVirtualColumnPage : PropertyPage
	{
		/// <summary>
		/// Owns the producers this page reads and changes; every add, edit and remove goes through
		/// it.
		/// </summary>
		private readonly TablePlotBase plot;
		private ExternalEventManager eventManager;
		private System.ComponentModel.IContainer components;
		private ToolTipListBox virtualColumnsListBox;
		private Button addButton;
		private ContextMenuStrip addContextMenu;
		private Label availableVirtualColumnsLabel;
		private Button editButton;
		private Button removeButton;
		private Label displayNameLabel;
		private TextBox nameTextBox;

		/// <summary>
		/// Builds the controls only; plot stays null.
		/// </summary>
		private TablePlotVirtualColumnPage()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Creates an instance of TablePlotVirtualColumnPage.
		/// </summary>
		/// <param name="plot">The plot that owns the virtual column producers.</param>
		/// <param name="topicId">The help file topic id.</param>
		public TablePlotVirtualColumnPage(TablePlotBase plot, string topicId) : base(topicId)
		{
			InitializeComponent();

			this.plot = plot;
			// Makes the list show each column's Name property.
			virtualColumnsListBox.DisplayMember = "Name";

			foreach (var virtualColumn in plot.VirtualColumnProducers.GetVirtualColums())
			{
				virtualColumnsListBox.Items.Add(virtualColumn);
			}

			// Factories whose license is not enabled get no menu item.
			var registry = plot.Context.GetService<VirtualColumnRegistry>();
			var licenseManager = plot.Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>();
			foreach (var factory in registry)
			{
				if (licenseManager.IsEnabled(factory.RequiredLicense))
				{
					addContextMenu.Items.Add(CreateAddMenuItem(factory));
				}
			}

			// Fires when producers are added or removed, when any column collection under them
			// changes, and when a column's properties change, so renames also refresh the list.
			eventManager = new ExternalEventManager(components);
			eventManager.AddEventHandler(VirtualColumnsChanged,
										 Trigger.CreateCompositeTrigger(
											Trigger.CreatePropertyTrigger(plot.VirtualColumnProducers,
																		  VirtualColumnProducerCollection.PropertyNames.Items),
											Trigger.CreateSubTreeTrigger(plot.VirtualColumnProducers,
																		 typeof(VirtualColumnCollection),
																		 VirtualColumnCollection.PropertyNames.Items),
											Trigger.CreateSubTreeTrigger(plot.VirtualColumnProducers,
																		 typeof(VirtualColumn),
																		 VirtualColumn.PropertyNames.Properties)));

			// Stays disabled until exactly one column is selected.
			nameTextBox.Enabled = false;
		}

		/// <summary>
		/// Returns false when no factory is registered for the type id. The &amp;&amp;
		/// short-circuits, so a null factory is never read.
		/// </summary>
		private bool IsFactoryTypeIdLicensed(TypeIdentifier typeId)
		{
			var licenseManager = plot.Context.GetService<Elteno.Dxp.Framework.License.LicenseManager>();
			var registry = plot.Context.GetService<VirtualColumnRegistry>();
			VirtualColumnProducerFactory factory = null;
			return registry.TryGetFactory(typeId, out factory) && licenseManager.IsEnabled(factory.RequiredLicense);
		}

		private ToolStripMenuItem CreateAddMenuItem(VirtualColumnProducerFactory inputFactory)
		{
			return new ToolStripMenuItem(inputFactory.TypeIdentifier.DisplayName,
										 null,
										 (sender, args) =>
										 {
											 // Reads the factory from the clicked item's Tag,
											 // which is set to inputFactory below.
											 var factory = (VirtualColumnProducerFactory)((ToolStripMenuItem)sender).Tag;
											 plot.Context.GetService<ProgressService>().ExecuteWithProgress(
												 Properties.Resources.VirtualColumnsProgressTitleAdd,
												 Internal.Utilities.Localization.Format(
													 Properties.Resources.VirtualColumnsProgressDescriptionAdd, factory.TypeIdentifier.DisplayName),
												 () =>
												 {
													 // One aggregated transaction covers AddNew and both
													 // prompts, so cancelling either prompt rolls back
													 // the newly added producer.
													 var handle = plot.Transactions.BeginAggregatedTransaction();
													 try
													 {
														 VirtualColumnProducer vcp = plot.VirtualColumnProducers.AddNew(factory.TypeIdentifier);
														 vcp.PromptCredentials(PromptMode.Allowed);
														 vcp.Prompt(PromptMode.Allowed);
														 handle.Commit();
													 }
													 catch (CanceledException)
													 {
														 handle.Rollback();
													 }
												 });
										 })
			{
				Tag = inputFactory
			};
		}

		private void VirtualColumnsChanged()
		{
			// Keeps the old index to restore after the rebuild. For example, if index 3 was
			// selected and 3 items remain, 3 is not less than 3, so the selection moves to 0. If 5
			// items remain, it stays at 3.
			int lastIndex = virtualColumnsListBox.SelectedIndex;
			virtualColumnsListBox.Items.Clear();
			foreach (var virtualColumn in plot.VirtualColumnProducers.GetVirtualColums())
			{
				virtualColumnsListBox.Items.Add(virtualColumn);
			}
			if (virtualColumnsListBox.Items.Count > 0)
			{
				virtualColumnsListBox.SelectedIndex = lastIndex < virtualColumnsListBox.Items.Count ? lastIndex : 0;
			}
			else
			{
				// With an empty list, the handler is called directly so the text box and buttons
				// get disabled.
				virtualColumnsListBox.SelectedIndex = -1;
				SelectedIndexChanged();
			}
		}

		private void addButton_Click(object sender, EventArgs e)
		{
			// The Y offset of the button height opens the menu just below the button.
			addContextMenu.Show(addButton, 0, addButton.Size.Height);
		}

		private void editButton_Click(object sender, EventArgs e)
		{
			// PromptMode.Always forces the dialog. The using statement disposes the handle after a
			// commit or a rollback.
			using (var handle = plot.Transactions.BeginAggregatedTransaction())
			{
				try
				{
					VirtualColumn virtualColumn = (VirtualColumn)virtualColumnsListBox.SelectedItem;
					VirtualColumnProducer vcp = virtualColumn.Producer;
					vcp.Prompt(PromptMode.Always);
					handle.Commit();
				}
				catch (CanceledException)
				{
					handle.Rollback();
				}
			}
		}

		private void SelectedIndexChanged()
		{
			// Multiple or no selection counts as no selection.
			bool hasSelection = virtualColumnsListBox.SelectedIndices.Count == 1;
			nameTextBox.Enabled = hasSelection;
			if (hasSelection)
			{
				// Removing and then adding the handler leaves exactly one subscription while the
				// selected name is loaded.
				nameTextBox.Validating -= nameTextBox_Validating;
				nameTextBox.Text = ((VirtualColumn)virtualColumnsListBox.SelectedItem).Name;
				nameTextBox.Validating += nameTextBox_Validating;
			}
			else
			{
				nameTextBox.Text = String.Empty;
			}

			editButton.Enabled = false;
			bool typeLicensed = false;
			bool canEdit = false;
			if (hasSelection)
			{
				VirtualColumn virtualColumn = (VirtualColumn)virtualColumnsListBox.SelectedItem;
				// Remove needs only a licensed type. Edit also needs the prompt service to be able
				// to prompt for the producer's type.
				typeLicensed = IsFactoryTypeIdLicensed(virtualColumn.Producer.TypeId);
				var promptService = AnalysisServices.GetService<IPromptUserService>();
				canEdit = promptService.CanPrompt(virtualColumn.Producer.GetType());
			}
			editButton.Enabled = hasSelection && canEdit && typeLicensed;
			removeButton.Enabled = hasSelection && typeLicensed;
		}

		private void virtualColumnsListBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			SelectedIndexChanged();
		}

		private void removeButton_Click(object sender, EventArgs e)
		{
			VirtualColumn virtualColumn = (VirtualColumn)virtualColumnsListBox.SelectedItem;
			// Changes the producer's column collection; the subtree trigger then rebuilds the
			// list.
			virtualColumn.Producer.Columns.Remove(virtualColumn);
		}

		/// <summary>
		/// An empty or all-whitespace entry leaves the name unchanged. e.Cancel is never set, so
		/// focus can always leave the box.
		/// </summary>
		private void nameTextBox_Validating(object sender, CancelEventArgs e)
		{
			VirtualColumn virtualColumn = (VirtualColumn)virtualColumnsListBox.SelectedItem;
			if (virtualColumn == null)
				return;
			string newName;
			if (string.IsNullOrEmpty(nameTextBox.Text))
			{
				return;
			}
			newName = nameTextBox.Text.Trim();
			if (newName.Length > 0)
			{
				var parent = virtualColumn.Context.GetAncestor<VirtualColumnProducer>();
				// The names of the producer's other columns are fed through the generator first,
				// so the name returned for newName does not clash with them.
				UniqueNameGenerator generator = new UniqueNameGenerator(parent.ColumnNames, null);
				foreach(var v in parent.Columns.Where(v => !v.Equals(virtualColumn)))
				{
					generator.CreateUniqueName(v.Name);
				}
				virtualColumn.Name = generator.CreateUniqueName(newName);
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// The designer container, including the add context menu, is disposed together with
			// the page.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Positions and texts come from the page's resource file through ApplyResources.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TablePlotVirtualColumnPage));
			this.virtualColumnsListBox = new Dxp.Forms.Data.Transformations.Common.ToolTipListBox();
			this.addButton = new System.Windows.Forms.Button();
			this.addContextMenu = new System.Windows.Forms.ContextMenuStrip(this.components);
			this.availableVirtualColumnsLabel = new System.Windows.Forms.Label();
			this.editButton = new System.Windows.Forms.Button();
			this.removeButton = new System.Windows.Forms.Button();
			this.displayNameLabel = new System.Windows.Forms.Label();
			this.nameTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// virtualColumnsListBox
			// 
			resources.ApplyResources(this.virtualColumnsListBox, "virtualColumnsListBox");
			this.virtualColumnsListBox.FormattingEnabled = true;
			this.virtualColumnsListBox.Name = "virtualColumnsListBox";
			this.virtualColumnsListBox.SelectedIndexChanged += new System.EventHandler(this.virtualColumnsListBox_SelectedIndexChanged);
			// 
			// addButton
			// 
			resources.ApplyResources(this.addButton, "addButton");
			this.addButton.ContextMenuStrip = this.addContextMenu;
			this.addButton.Image = global::Elteno.Dxp.Forms.Properties.Resources.ArrowDown;
			this.addButton.Name = "addButton";
			this.addButton.UseVisualStyleBackColor = true;
			this.addButton.Click += new System.EventHandler(this.addButton_Click);
			// 
			// addContextMenu
			// 
			this.addContextMenu.Name = "addContextMenu";
			resources.ApplyResources(this.addContextMenu, "addContextMenu");
			// 
			// availableVirtualColumnsLabel
			// 
			resources.ApplyResources(this.availableVirtualColumnsLabel, "availableVirtualColumnsLabel");
			this.availableVirtualColumnsLabel.Name = "availableVirtualColumnsLabel";
			// 
			// editButton
			// 
			resources.ApplyResources(this.editButton, "editButton");
			this.editButton.Name = "editButton";
			this.editButton.UseVisualStyleBackColor = true;
			this.editButton.Click += new System.EventHandler(this.editButton_Click);
			// 
			// removeButton
			// 
			resources.ApplyResources(this.removeButton, "removeButton");
			this.removeButton.Name = "removeButton";
			this.removeButton.UseVisualStyleBackColor = true;
			this.removeButton.Click += new System.EventHandler(this.removeButton_Click);
			// 
			// displayNameLabel
			// 
			resources.ApplyResources(this.displayNameLabel, "displayNameLabel");
			this.displayNameLabel.Name = "displayNameLabel";
			// 
			// nameTextBox
			// 
			resources.ApplyResources(this.nameTextBox, "nameTextBox");
			this.nameTextBox.Name = "nameTextBox";
			this.nameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.nameTextBox_Validating);
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.nameTextBox);
			this.Controls.Add(this.availableVirtualColumnsLabel);
			this.Controls.Add(this.displayNameLabel);
			this.Controls.Add(this.virtualColumnsListBox);
			this.Controls.Add(this.removeButton);
			this.Controls.Add(this.editButton);
			this.Controls.Add(this.addButton);
			this.Name = "TablePlotVirtualColumnPage";
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion
	}
}
