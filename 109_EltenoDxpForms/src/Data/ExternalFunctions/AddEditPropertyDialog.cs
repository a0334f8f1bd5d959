using System;
using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Exceptions;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// Add/Edit a new property
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal partial class AddEditPropertyDialog : Form
	{
		#region Constructors

		/// <summary>
		/// Create a new instance of a dialog with which to add a property
		/// </summary>
		internal AddEditPropertyDialog(string propertyName)
			: this()
		{
			// A null or empty name opens the dialog in add mode with an empty box. Any other name
			// opens it in edit mode with the box prefilled.
			if (string.IsNullOrEmpty(propertyName))
			{
				//it is a new property
				this.Text = Properties.Resources.NewPropertyTitle;
				OkButton.Enabled = false;
			}
			else
			{
				this.Text = Properties.Resources.EditPropertyTitle;
				// Setting Text raises TextChanged, so a prefilled name is validated at once.
				this.NameTextBox.Text = propertyName;
			}
		}
		
		private AddEditPropertyDialog()
		{
			InitializeComponent();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Get the name of the selected property
		/// </summary>
		internal string PropertyName
		{
			get { return NameTextBox.Text; }
		}

		#endregion
		
		#region Implementation 
		private void NameTextBox_TextChanged(object sender, EventArgs e)
		{
			// Clear the previous error first, so that a name which becomes valid loses its icon.
			this.errorProvider.Clear();

			try
			{
				NameString.ValidateCustomPropertyName(this.NameTextBox.Text);
				OkButton.Enabled = true;
			}
			catch (NameArgumentException ex)
			{
				// Negative padding draws the icon inside the right edge of the text box.
				this.errorProvider.SetIconPadding(this.NameTextBox, -16);
				this.errorProvider.SetError(this.NameTextBox, ExceptionHelper.GetUserMessageOrMessage(ex));
				OkButton.Enabled = false;
			}
		}
		#endregion
	}
}
