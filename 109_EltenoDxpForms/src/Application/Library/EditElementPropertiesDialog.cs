/*
 * A modal Windows Forms dialog for editing the title, description and keywords of a cached model
 * element. The constructor seeds the embedded properties control from the parent and edited
 * element, and disables it when the user lacks modify rights. Each text change in that control
 * enables or disables OK according to field validity. On OK the element is loaded if needed,
 * updated from the control's entry and saved through DesignerForm.SaveSafely.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Forms.Data.InformationDesigner;
using Elteno.Dxp.Forms.Data.InformationDesigner.Cache;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.Library
{
	[DoNotUseOutsideAssembly]
	internal class EditElementPropertiesDialog : Form
	{
		private readonly CachedModelElement editedElement;
		private readonly bool hasModifyRights;
		private IContainer components;
		private EntryPropertiesControl entryPropertiesControl1;
		private Button cancelButton;
		private Button okButton;
		private Button helpButton;
		private DxpHelpProvider helpProvider;

		/// <summary>
		/// Builds the designer layout and attaches the OK handler; the public constructor chains
		/// here so the controls exist before Init runs.
		/// </summary>
		private EditElementPropertiesDialog()
		{
			InitializeComponent();
			okButton.Click += OkButton_Click;
		}

		public EditElementPropertiesDialog(CachedModelElement parentElement, CachedModelElement editElement,
			bool hasModifyRights) : this()
		{
			this.hasModifyRights = hasModifyRights;
			this.editedElement = editElement;
			entryPropertiesControl1.Enabled = hasModifyRights;
			entryPropertiesControl1.Init(parentElement, editElement);
		}

		public EntryCreationData Entry
		{
			get { return entryPropertiesControl1.Entry; }
		}

		private void EntryPropertiesControl1_TextFieldChanged(object sender, EventArgs e)
		{
			okButton.Enabled = entryPropertiesControl1.ValidFields;
		}


        private void HelpButton_Click(object sender, EventArgs e)
        {
            Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this),
                helpProvider.GetHelpKeyword(this));
        }

        private void OkButton_Click(object sender, EventArgs e)
		{
			// Invalid fields or missing modify rights close the dialog as Cancel without touching
			// the element.
			if (!entryPropertiesControl1.ValidFields)
			{
				this.DialogResult = DialogResult.Cancel;
				return;
			}

			if (!hasModifyRights)
			{
				this.DialogResult = DialogResult.Cancel;
				return;
			}

			try
			{
				// The element must be loaded before the new values are set; on a load failure a
				// message matching the fault code is shown and the dialog closes as Cancel.
				editedElement.LoadIfNecessary();
			}
			catch (InformationModelException ex)
			{
				if (ex.FaultCode == InformationModelExceptionFaultCode.Unauthorized)
				{
					MessageBoxUtilities.ShowLocalizedError(this,
						Resources.IsExUnauthorizedError);
				}
				else if (ex.FaultCode == InformationModelExceptionFaultCode.ClientOffline)
				{
					DesignerForm.ShowConnectionLostMessage(ex);
				}
				else
				{
					DesignerForm.ShowRecoverableExceptionMessage(ex, editedElement, true,
						Resources.IsFailedToLoadElement);
				}

				this.DialogResult = DialogResult.Cancel;
				return;
			}

			EntryCreationData entryCreationData = Entry;
			editedElement.SetName(entryCreationData.Title);
			editedElement.Description = entryCreationData.Description;
			editedElement.Keywords = entryCreationData.Keywords;
			bool saved = DesignerForm.SaveSafely(delegate { editedElement.Save(true); }, editedElement, this);
			// okButton's own DialogResult has already set OK before this handler ran; None
			// overrides it so a failed save keeps the dialog open.
			DialogResult = saved ? DialogResult.OK : DialogResult.None;
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}

			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(EditElementPropertiesDialog));
			cancelButton = new Button();
			okButton = new Button();
			helpButton = new Button();
			entryPropertiesControl1 = new EntryPropertiesControl();
			helpProvider = new DxpHelpProvider();
			this.SuspendLayout();
			resources.ApplyResources(cancelButton, "cancelButton");
			cancelButton.DialogResult = DialogResult.Cancel;
			cancelButton.Name = "cancelButton";
			cancelButton.UseVisualStyleBackColor = true;
			resources.ApplyResources(okButton, "okButton");
			okButton.DialogResult = DialogResult.OK;
			okButton.Name = "okButton";
			okButton.UseVisualStyleBackColor = true;
			resources.ApplyResources(helpButton, "helpButton");
			helpButton.Name = "helpButton";
			helpButton.UseVisualStyleBackColor = true;
			helpButton.Click += HelpButton_Click;
			resources.ApplyResources(entryPropertiesControl1, "entryPropertiesControl1");
			entryPropertiesControl1.MinimumSize = new Size(165, 122);
			entryPropertiesControl1.Name = "entryPropertiesControl1";
			entryPropertiesControl1.TextFieldChanged += EntryPropertiesControl1_TextFieldChanged;
			resources.ApplyResources(helpProvider, "helpProvider");
			this.AcceptButton = okButton;
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.CancelButton = cancelButton;
			this.Controls.Add(cancelButton);
			this.Controls.Add(okButton);
			this.Controls.Add(helpButton);
			this.Controls.Add(entryPropertiesControl1);
			helpProvider.SetHelpKeyword(this, resources.GetString("$this.HelpKeyword"));
			helpProvider.SetHelpNavigator(this, (HelpNavigator)resources.GetObject("$this.HelpNavigator"));
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "EditElementPropertiesDialog";
			this.ShowIcon = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = SizeGripStyle.Hide;
			this.ResumeLayout(false);
		}
	}
}
