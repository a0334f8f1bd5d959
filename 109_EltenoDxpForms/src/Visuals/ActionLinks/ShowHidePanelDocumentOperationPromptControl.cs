using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;
using System;

namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	/// <summary>
	/// Definition file for ShowHidePanelDocumentOperationPromptControl. It is used in the prompt when editing actionlinks.
	/// </summary>
	/// <seealso cref="ShowHidePanelDocumentOperationPromptControl"/>
	[DoNotUseOutsideAssembly]
	internal partial class ShowHidePanelDocumentOperationPromptControl : PromptControl
	{
		private ShowHidePanelDocumentOperationArgument argument;
		private bool showPanel;

		/// <summary>
		/// Initializes a new instance of the <see cref="ShowHidePanelDocumentOperationPromptControl"/> class.
		/// </summary>
		public ShowHidePanelDocumentOperationPromptControl() : base()
		{
			InitializeComponent();
			this.Title = Resources.ShowHidePanelSettings;
			this.TopicId = "306006";
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="ShowHidePanelDocumentOperationPromptControl"/> class.
		/// </summary>
		/// <param name="argument">The argument.</param>
		/// <exception cref="ArgumentNullException"><paramref name="argument"/> is <see langword="null"/>.</exception>
		public ShowHidePanelDocumentOperationPromptControl(ShowHidePanelDocumentOperationArgument argument)
			: this()
		{
			// This throws before any field is set, so a failed construction leaves nothing
			// half-bound.
			Robustness.ValidateArgumentNotNull("argument", argument);

			this.argument = argument;
			// Edits are held in showPanel and written to the argument only in Ok, so the argument
			// stays unchanged unless Ok is called.
			this.showPanel = argument.ShowPanel;
			// When no enclosing ShowHidePanelDocumentOperation is found, the title shows an empty
			// panel name.
			ShowHidePanelDocumentOperation operation = this.argument.Context.GetAncestor<ShowHidePanelDocumentOperation>();
			string panelDisplayName = string.Empty;
			if (operation != null)
			{
				panelDisplayName = operation.PanelDisplayName;
			}
			this.titleLabel.Text = Localization.Format(Resources.PanelVisibility, panelDisplayName);
			// This is always valid because one of the two radio buttons is always checked.
			this.IsValid = true;
            this.applyToAllCheckBox.Checked = this.argument.ApplyToAllPages;
		}

		/// <summary>
		/// Raises the <see cref="E:System.Windows.Forms.UserControl.Load"></see> event.
		/// </summary>
		/// <param name="e">An <see cref="T:System.EventArgs"></see> that contains the event data.</param>
		protected override void OnLoad(EventArgs e)
		{
			base.OnLoad(e);
			// showPanel must already hold the final value here. Toggling the buttons raises
			// showRadioButton_CheckedChanged, which writes back the same value.
			this.showRadioButton.Checked = this.showPanel;
			this.hideRadioButton.Checked = !this.showPanel;
		}

		/// <summary>
		/// Called when user click the Ok button.
		/// </summary>
		/// <returns><c>true</c> if success, otherwise <c>false</c>.</returns>
		public override bool Ok()
		{
			this.argument.ShowPanel = this.showPanel;
		    // The apply-to-all choice has no field and is read from the check box at the moment Ok
		    // is called.
		    this.argument.ApplyToAllPages = this.applyToAllCheckBox.Checked;
			return true;
		}

		/// <summary>
		/// Handles the CheckedChanged event of the showRadioButton control.
		/// </summary>
		/// <param name="sender">The source of the event.</param>
		/// <param name="e">The <see cref="System.EventArgs"/> instance containing the event data.</param>
		private void showRadioButton_CheckedChanged(object sender, EventArgs e)
		{
			// Both radio buttons share panel1, so checking hide unchecks show. This single handler
			// therefore tracks both buttons.
			this.showPanel = this.showRadioButton.Checked;
		}
	}
}
