/*
 * Lets the user pick a label transform and a value renderer and set the label image size, reading
 * and writing every value through a ValueRendererSettingsAdapter. Init stores the adapter,
 * subscribes UpdateControls to the adapter's renderer-settings-changed trigger and runs it once.
 * UpdateControls rebuilds both combo boxes, the button states and the track bar from the adapter
 * while the updatingControls flag is set. Because of that flag, selection-change handlers raised
 * by the rebuild return early instead of writing back. User edits go to adapter setters or into
 * aggregated or sticky transactions, and the resulting change triggers refresh the control through
 * the same path.
 */
using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots
{
	/// <summary>
	/// UI control for the <see cref="ValueRendererSettings"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class ValueRendererSettingsControl : UserControl
	{
		/// <summary>
		/// Sentinel first item of the transform combo box, compared by reference; choosing it sets
		/// the adapter's transform to DefaultRenderer.
		/// </summary>
		private static readonly TypeIdentifier NoTransform = new TypeIdentifier("none", Resources.SelectedColumnString, "No transform");
		private bool isTransformVisible;
		private ExternalEventManager eventManager;
		/// <summary>
		/// True only while OnUpdateControls runs; the combo and track bar handlers check it so
		/// programmatic changes are not written back to the adapter.
		/// </summary>
		private bool updatingControls;
		private ValueRendererSettingsAdapter settingsAdapter;
		/// <summary>
		/// Key for the sticky transaction of the size track bar, renewed each time the track bar
		/// gains focus.
		/// </summary>
		private Guid stickyGuid;
		private System.Windows.Forms.TableLayoutPanel tableLayoutPanel1;
		private Panel TransformPanel;
		private Panel panel2;
		private Panel sizePanel;

		/// <summary>
		/// Creates a new ValueRendererSettingsControl.
		/// </summary>
		public ValueRendererSettingsControl()
		{
			// If InitializeComponent creates no container, one is made here, so the event manager
			// always gets a container that Dispose later disposes.
			components = null;
			InitializeComponent();
			// Stays hidden until PopulateTransformComboBox finds at least one transform besides
			// NoTransform.
			TransformPanel.Visible = false;
			if (components == null)
			{
				components = new System.ComponentModel.Container();
			}
			eventManager = new ExternalEventManager(components);
		}

		/// <summary>
		/// Determines whether or not the transform combo box is visible.
		/// </summary>
		public bool IsTransformVisible { get { return isTransformVisible; } }

		/// <summary>
		/// Write-only; sets the caption of the size label.
		/// </summary>
		public string SizeLabelText
		{
			set { this.SizeLabel.Text = value; }
		}

		#region Convenience methods

		private bool IsUpdating
		{
			get { return updatingControls; }
		}

		private ExternalEventManager EventManager
		{
			get { return eventManager; }
		}

		/// <summary>
		/// Initializes the control with the provided settings.
		/// </summary>
		public void Init(ValueRendererSettingsAdapter settings, bool showSizePanel = true)
		{
			settingsAdapter = settings;
		    sizePanel.Visible = showSizePanel;
			// Init must run before UpdateControls, which dereferences settingsAdapter.
			EventManager.AddEventHandler(UpdateControls, settingsAdapter.CreateRendererSettingsChangedTrigger());
			UpdateControls();
		}

		public void UpdateControls()
		{
			// A call that arrives while a rebuild is running is ignored, and finally clears the
			// flag even if the rebuild throws.
			if (!updatingControls)
			{
				try
				{
					updatingControls = true;
					OnUpdateControls();
				}
				finally
				{
					updatingControls = false;
				}
			}
		}

		#endregion

		#region IDisposable

		/// <summary>
		/// Disposes this instance and all its resources.
		/// </summary>
		/// <param name="disposing">True to release managed resources.</param>
		protected override void Dispose(bool disposing)
		{
			// Disposing the container also disposes what was registered with it, including the
			// container handed to the event manager.
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
					components = null;
				}
				eventManager = null;
			}
			base.Dispose(disposing);
		}

		#endregion

		#region Update control methods

        /// <summary>
        /// Resets all the shown values.
        /// </summary>
        private void OnUpdateControls()
        {
            // Both combo boxes are filled first, because the button and track bar updates read
            // their Items.Count and SelectedItem.
            PopulateTransformComboBox();
			PopulateRendererComboBox();
			UpdateTransformSettingsButton();
			UpdateRendererSettingsButton();
			UpdateLabelImageSizeTrackBar();
      }

        private void UpdateRendererSettingsButton()
        {
            // Disabled when the renderer list is empty, even if the adapter reports promptable
            // settings.
            rendererConfigButton.Enabled = settingsAdapter.IsSelectedSettingsPromptable && rendererComboBox.Items.Count > 0;
        }

        private void UpdateLabelImageSizeTrackBar()
        {
            var selectedType = settingsAdapter.SelectedValueRenderer;
            // Track bar and label are disabled for the default and link renderers or when no
            // renderers exist, but their range and value are still refreshed.
            var enable = selectedType != ValueRendererTypeIdentifiers.DefaultRenderer &&
                         selectedType != ValueRendererTypeIdentifiers.LinkRenderer;
            enable &= rendererComboBox.Items.Count > 0;
            labelSizeTrackBar.Enabled = enable;
            SizeLabel.Enabled = enable;
            int min = settingsAdapter.LabelImageSizeMinimum;
            int max = settingsAdapter.LabelImageSizeMaximum;
            float relativeSize = settingsAdapter.LabelImageSize;
            // Minimum and Maximum are set before Value, since TrackBar rejects a Value outside its
            // current range.
            labelSizeTrackBar.Minimum = min;
            labelSizeTrackBar.Maximum = max;
            // The adapter's size is converted on the relative or absolute scale, as chosen by
            // IsLabelImageSizeRelative; the local named relativeSize holds either kind.
            labelSizeTrackBar.Value = settingsAdapter.IsLabelImageSizeRelative
                               ? SizeUtilities.RelativeSizeToTrackBarValue(relativeSize, min, max)
                               : SizeUtilities.AbsoluteSizeToTrackBarValue(relativeSize, min, max);
        }

        private void UpdateTransformSettingsButton()
		{
			// Also disabled while NoTransform is selected.
			transformSettingsButton.Enabled = settingsAdapter.IsSelectedTransformSettingsPromptable && (TypeIdentifier)transformComboBox.SelectedItem != NoTransform;
		}

		private void PopulateTransformComboBox()
		{
			// Rebuilt from scratch on each update, with NoTransform always at index 0.
			transformComboBox.Items.Clear();
			transformComboBox.DisplayMember = "DisplayName";
			transformComboBox.SelectedItem = null;
			transformComboBox.Items.Add(NoTransform);
			foreach (var transformType in settingsAdapter.AvailableTransforms)
			{
				transformComboBox.Items.Add(transformType);
			}

			var columnProperties = settingsAdapter.LabelColumnProperties;

			// Without label column properties the selection is forced to NoTransform; otherwise it
			// follows the adapter.
			if (columnProperties != null)
			{
				transformComboBox.SelectedItem = settingsAdapter.SelectedTransform;
			}
			else
			{
				transformComboBox.SelectedItem = NoTransform;
			}

			// Shown only when at least one real transform exists; a null selection falls back to
			// NoTransform, and the combo and its label are disabled without label column
			// properties.
			if (transformComboBox.Items.Count > 1)
			{
				TransformPanel.Visible = true;
				isTransformVisible = true;
				transformComboBox.Enabled = true;
				if (transformComboBox.SelectedItem == null)
				{
					transformComboBox.SelectedIndex = 0;
				}
				if (columnProperties == null)
				{
					transformUsingLabel.Enabled = false;
					transformComboBox.Enabled = false;
				}
				else
				{
					transformUsingLabel.Enabled = true;
					transformComboBox.Enabled = true;
				}
			}
			else
			{
				TransformPanel.Visible = false;
				isTransformVisible = false;
			}
		}

		private void PopulateRendererComboBox()
		{
			rendererComboBox.Items.Clear();
			rendererComboBox.DisplayMember = "DisplayName";
			rendererComboBox.SelectedItem = null;
			foreach (TypeIdentifier typeId in settingsAdapter.AvailableValueRenderers)
			{
				rendererComboBox.Items.Add(typeId);
			}
			rendererComboBox.SelectedItem = settingsAdapter.SelectedValueRenderer;
			// With no renderers the combo and its label are disabled.
			if (rendererComboBox.Items.Count > 0)
			{
				rendererComboBox.Enabled = true;
                showAsLabel.Enabled = true;
			}
			else
			{
				rendererComboBox.Enabled = false;
			    showAsLabel.Enabled = false;
			}
		}

		private void TransformSettingsButton_Click(object sender, EventArgs e)
		{
			// Acts only on virtual renderer settings. Cancelling the prompt raises
			// CanceledException and rolls back; otherwise the renderer is re-selected for the
			// changed transform before commit.
			var virtualSettings = settingsAdapter.ValueRenderer as VirtualValueRendererSettings;
			if (virtualSettings != null)
			{
				VirtualColumnProducer virtualColumnProducer = virtualSettings.VirtualColumnProducer;
				using (AggregatedTransactionHandle transaction = virtualSettings.Transactions.BeginAggregatedTransaction())
				{
					try
					{
						virtualColumnProducer.Prompt(PromptMode.Always);
						settingsAdapter.SelectValueRendererAfterTransformChange(null);
						transaction.Commit();
					}
					catch (CanceledException)
					{
						transaction.Rollback();
					}
				}
			}
		}

		private void RendererConfigButton_Click(object sender, EventArgs e)
		{
			ValueRendererSettings rendererSettings = settingsAdapter.ValueRenderer;
			// Virtual settings are unwrapped so the prompt edits the inner renderer.
			var virtualRenderingSetting = rendererSettings as VirtualValueRendererSettings;
			if (virtualRenderingSetting != null)
			{
				rendererSettings = virtualRenderingSetting.ValueRenderer;
			}
			using (AggregatedTransactionHandle transaction = rendererSettings.Transactions.BeginAggregatedTransaction())
			{
				PromptResult result = rendererSettings.Context.GetService<PromptService>().Prompt(rendererSettings);
				// Any result other than Ok leaves the transaction uncommitted when it is disposed.
				if (result == PromptResult.Ok)
				{
					transaction.Commit();
				}
			}
		}

		private void TransformComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			// NoTransform maps to DefaultRenderer and skips the credential prompt.
			if ((TypeIdentifier)transformComboBox.SelectedItem == NoTransform)
			{
				settingsAdapter.SelectedTransform = ValueRendererTypeIdentifiers.DefaultRenderer;
				return;
			}

			settingsAdapter.SelectedTransform = transformComboBox.SelectedItem as TypeIdentifier;
            // The direct cast relies on the adapter's ValueRenderer being
            // VirtualValueRendererSettings once a real transform is selected.
            VirtualColumnProducer virtualColumnProducer = ((VirtualValueRendererSettings)settingsAdapter.ValueRenderer).VirtualColumnProducer;
			using (AggregatedTransactionHandle transaction = settingsAdapter.ValueRenderer.Transactions.BeginAggregatedTransaction())
			{
				try
				{
					// Credentials are prompted only if needed; cancelling rolls the transaction
					// back.
					virtualColumnProducer.PromptCredentials(PromptMode.Allowed);
					transaction.Commit();
				}
				catch (CanceledException)
				{
					transaction.Rollback();
				}
			}
		}

		private void RendererComboBox_SelectedIndexChanged(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			// Becomes null when nothing is selected.
			settingsAdapter.SelectedValueRenderer = rendererComboBox.SelectedItem as TypeIdentifier;
		}

		private void LabelSizeTrackBar_Scroll(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			// All Scroll events during one focus share stickyGuid and are merged into one sticky
			// transaction.
			settingsAdapter.Transactions.ExecuteStickyTransaction(
				stickyGuid,
				() =>
				{
					int minimum = labelSizeTrackBar.Minimum;
					int maximum = labelSizeTrackBar.Maximum;
					int tpos = labelSizeTrackBar.Value;
					settingsAdapter.LabelImageSize = settingsAdapter.IsLabelImageSizeRelative
														   ? (float)SizeUtilities.TrackBarValueToRelativeSize(minimum, maximum, tpos)
														   : SizeUtilities.TrackBarValueToAbsoluteSize(minimum, maximum, tpos);
				});
		}

		private void LabelSizeTrackBar_Enter(object sender, EventArgs e)
		{
			if (IsUpdating)
			{
				return;
			}
			// A fresh key on focus starts a new undoable step for the next drag.
			stickyGuid = Guid.NewGuid();
		}

		#endregion

		#region Component Designer generated code

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ValueRendererSettingsControl));
            this.transformUsingLabel = new System.Windows.Forms.Label();
            this.showAsLabel = new System.Windows.Forms.Label();
            this.transformComboBox = new System.Windows.Forms.ComboBox();
            this.rendererComboBox = new System.Windows.Forms.ComboBox();
            this.transformSettingsButton = new System.Windows.Forms.Button();
            this.rendererConfigButton = new System.Windows.Forms.Button();
            this.SizeLabel = new System.Windows.Forms.Label();
            this.labelSizeTrackBar = new System.Windows.Forms.TrackBar();
            this.tableLayoutPanel1 = new System.Windows.Forms.TableLayoutPanel();
            this.TransformPanel = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.sizePanel = new System.Windows.Forms.Panel();
            ((System.ComponentModel.ISupportInitialize)(this.labelSizeTrackBar)).BeginInit();
            this.tableLayoutPanel1.SuspendLayout();
            this.TransformPanel.SuspendLayout();
            this.panel2.SuspendLayout();
            this.sizePanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // transformUsingLabel
            // 
            resources.ApplyResources(this.transformUsingLabel, "transformUsingLabel");
            this.transformUsingLabel.Name = "transformUsingLabel";
            // 
            // showAsLabel
            // 
            resources.ApplyResources(this.showAsLabel, "showAsLabel");
            this.showAsLabel.Name = "showAsLabel";
            // 
            // transformComboBox
            // 
            resources.ApplyResources(this.transformComboBox, "transformComboBox");
            this.transformComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.transformComboBox.FormattingEnabled = true;
            this.transformComboBox.Name = "transformComboBox";
            this.transformComboBox.SelectedIndexChanged += new System.EventHandler(this.TransformComboBox_SelectedIndexChanged);
            // 
            // rendererComboBox
            // 
            resources.ApplyResources(this.rendererComboBox, "rendererComboBox");
            this.rendererComboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.rendererComboBox.FormattingEnabled = true;
            this.rendererComboBox.Name = "rendererComboBox";
            this.rendererComboBox.SelectedIndexChanged += new System.EventHandler(this.RendererComboBox_SelectedIndexChanged);
            // 
            // transformSettingsButton
            // 
            resources.ApplyResources(this.transformSettingsButton, "transformSettingsButton");
            this.transformSettingsButton.Name = "transformSettingsButton";
            this.transformSettingsButton.UseVisualStyleBackColor = true;
            this.transformSettingsButton.Click += new System.EventHandler(this.TransformSettingsButton_Click);
            // 
            // rendererConfigButton
            // 
            resources.ApplyResources(this.rendererConfigButton, "rendererConfigButton");
            this.rendererConfigButton.Name = "rendererConfigButton";
            this.rendererConfigButton.UseVisualStyleBackColor = true;
            this.rendererConfigButton.Click += new System.EventHandler(this.RendererConfigButton_Click);
            // 
            // SizeLabel
            // 
            resources.ApplyResources(this.SizeLabel, "SizeLabel");
            this.SizeLabel.Name = "SizeLabel";
            // 
            // labelSizeTrackBar
            // 
            resources.ApplyResources(this.labelSizeTrackBar, "labelSizeTrackBar");
            this.labelSizeTrackBar.Maximum = 100;
            this.labelSizeTrackBar.Minimum = 1;
            this.labelSizeTrackBar.Name = "labelSizeTrackBar";
            this.labelSizeTrackBar.TickStyle = System.Windows.Forms.TickStyle.None;
            this.labelSizeTrackBar.Value = 50;
            this.labelSizeTrackBar.Scroll += new System.EventHandler(this.LabelSizeTrackBar_Scroll);
            this.labelSizeTrackBar.Enter += new System.EventHandler(this.LabelSizeTrackBar_Enter);
            // 
            // tableLayoutPanel1
            // 
            resources.ApplyResources(this.tableLayoutPanel1, "tableLayoutPanel1");
            this.tableLayoutPanel1.Controls.Add(this.TransformPanel, 0, 0);
            this.tableLayoutPanel1.Controls.Add(this.panel2, 0, 1);
            this.tableLayoutPanel1.Controls.Add(this.sizePanel, 0, 2);
            this.tableLayoutPanel1.Name = "tableLayoutPanel1";
            // 
            // TransformPanel
            // 
            resources.ApplyResources(this.TransformPanel, "TransformPanel");
            this.TransformPanel.Controls.Add(this.transformComboBox);
            this.TransformPanel.Controls.Add(this.transformSettingsButton);
            this.TransformPanel.Controls.Add(this.transformUsingLabel);
            this.TransformPanel.Name = "TransformPanel";
            // 
            // panel2
            // 
            resources.ApplyResources(this.panel2, "panel2");
            this.panel2.Controls.Add(this.showAsLabel);
            this.panel2.Controls.Add(this.rendererComboBox);
            this.panel2.Controls.Add(this.rendererConfigButton);
            this.panel2.Name = "panel2";
            // 
            // sizePanel
            // 
            resources.ApplyResources(this.sizePanel, "sizePanel");
            this.sizePanel.Controls.Add(this.labelSizeTrackBar);
            this.sizePanel.Controls.Add(this.SizeLabel);
            this.sizePanel.Name = "sizePanel";
            // 
            // ValueRendererSettingsControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tableLayoutPanel1);
            this.Name = "ValueRendererSettingsControl";
            ((System.ComponentModel.ISupportInitialize)(this.labelSizeTrackBar)).EndInit();
            this.tableLayoutPanel1.ResumeLayout(false);
            this.TransformPanel.ResumeLayout(false);
            this.TransformPanel.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.sizePanel.ResumeLayout(false);
            this.sizePanel.PerformLayout();
            this.ResumeLayout(false);

		}

		/// <summary>
		/// Designer-created child controls, assigned in InitializeComponent.
		/// </summary>
		private System.Windows.Forms.Label transformUsingLabel;
		private System.Windows.Forms.Label showAsLabel;
		private System.Windows.Forms.ComboBox transformComboBox;
		private System.Windows.Forms.ComboBox rendererComboBox;
		private System.Windows.Forms.Button transformSettingsButton;
		private System.Windows.Forms.Button rendererConfigButton;
		private System.Windows.Forms.Label SizeLabel;
		/// <summary>
		/// The designer range of 1 to 100 is replaced by the adapter's minimum and maximum on each
		/// update.
		/// </summary>
		private System.Windows.Forms.TrackBar labelSizeTrackBar;

		#endregion
	}
}
