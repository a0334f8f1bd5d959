using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using System.Drawing;

namespace Elteno.Dxp.Forms.Visuals.Plots.Miniatures
{
	/// <summary>
	/// Manages the properties of <see cref="PlotActions"/>.
	/// This component is used on sheets to visualize and adjust the properties.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ActionsPropertyPage : PropertyPage
	{
		/// <summary>
		/// The PlotActions instance whose single-click action this page edits; assigned once in the
		/// public constructor.
		/// </summary>
		private readonly PlotActions model;
		private System.ComponentModel.IContainer components = null;
		private ErrorProvider errorProvider;
		private Button actionSettingsButton;
		private CheckBox performActionCheckBox;

		/// <summary>
		/// Initializes a new instance of the ActionsPropertyPage class.
		/// </summary>
		/// <param name="model">Instance of <see cref="PlotActions"/> to manage.</param>
		/// <param name="topicId">The topic id for the help file.</param>
		public ActionsPropertyPage(PlotActions model, string topicId)
			: base(topicId)
		{
			this.model = model;
			this.Init();
		}

		/// <summary>
		/// Initializes a new instance of the ActionsPropertyPage class.
		/// </summary>
		private ActionsPropertyPage()
		{
			// Used only by the designer; model stays null, so Init and the event subscription are
			// skipped.
			this.InitializeComponent();
		}

		/// <summary>
		/// Please use Dispose(bool disposing) to free your own resources
		/// For unexpected behavior debug the Dispose(bool disposing)
		/// functions in the custom PropertyPages
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Synchronizes the user interface with the settings.
		/// </summary>
		protected override void OnUpdateControls()
		{
			// The button follows the same flag as the check box, so the action can only be
			// configured while it is enabled.
			performActionCheckBox.Checked = model.SingleClickAction.Enabled;
			actionSettingsButton.Enabled = model.SingleClickAction.Enabled;
			base.OnUpdateControls();
		}

		private void Init()
		{
			InitializeComponent();
			// Only changes to Enabled refresh the page; other action properties are edited in the
			// dialog and not mirrored here.
			Trigger trigger = Trigger.CreatePropertyTrigger(model.SingleClickAction, new PropertyName[] { PlotAction.PropertyNames.Enabled });
			EventManager.AddEventHandler(new ExternalEventHandler(UpdateControls), trigger);
			// Run once so the controls show the current state before the first trigger fires.
			UpdateControls();
		}

		private void PerformActionCheckBox_CheckedChanged(object sender, EventArgs e)
		{
			// Also runs when OnUpdateControls sets Checked; assigning the value the model already
			// holds is expected to cause no change.
			model.SingleClickAction.Enabled = performActionCheckBox.Checked;
		}

		private void ActionSettingsButton_Click(object sender, EventArgs e)
		{
			// The dialog edits the same action object, so changes apply without copying back;
			// using disposes it after the modal close.
			using (PlotActionDialog dialog = new PlotActionDialog(model.SingleClickAction))
			{
				dialog.ShowDialog(this);
			}
		}

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ActionsPropertyPage));
			this.errorProvider = new System.Windows.Forms.ErrorProvider(this.components);
			this.performActionCheckBox = new System.Windows.Forms.CheckBox();
			this.actionSettingsButton = new System.Windows.Forms.Button();
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).BeginInit();
			this.SuspendLayout();
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = System.Windows.Forms.ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// performActionCheckBox
			// 
			resources.ApplyResources(this.performActionCheckBox, "performActionCheckBox");
			this.performActionCheckBox.Name = "performActionCheckBox";
			this.performActionCheckBox.UseVisualStyleBackColor = true;
			this.performActionCheckBox.CheckedChanged += new System.EventHandler(this.PerformActionCheckBox_CheckedChanged);
			// 
			// actionSettingsButton
			// 
			resources.ApplyResources(this.actionSettingsButton, "actionSettingsButton");
			this.actionSettingsButton.Name = "actionSettingsButton";
			this.actionSettingsButton.UseVisualStyleBackColor = true;
			this.actionSettingsButton.Click += new System.EventHandler(this.ActionSettingsButton_Click);
			// 
			// ActionsPropertyPage
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Controls.Add(this.actionSettingsButton);
			this.Controls.Add(this.performActionCheckBox);
			this.Name = "ActionsPropertyPage";
			((System.ComponentModel.ISupportInitialize)(this.errorProvider)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		#endregion

	}
}
