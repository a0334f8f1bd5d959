/*
 * Asks whether to hide or delete a data column. After closing, the caller reads Result, which
 * stays Cancel unless the hide or delete button was clicked.
 */
using System.Windows.Forms;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Forms.Menu {
	internal partial class HideDataColumnDialog : Form { 
		/// <summary>
		/// Cancel is DialogResult.Cancel's value, 2, so Delete is 3 and Hide is 4.
		/// </summary>
		public enum HideResult {
			Cancel = (int)DialogResult.Cancel,
			Delete,
			Hide,
		}
		
		public HideDataColumnDialog() {
			InitializeComponent();
			label1.Text = WebControlResources.DataPanel_DeleteDialog_HideOrDelete;
			Result = HideResult.Cancel;
		}

		public HideResult Result { get; private set; }

		void HideButtonClick(object sender, System.EventArgs e) {
			Result = HideResult.Hide;
		}

		void DeleteButtonClick(object sender, System.EventArgs e) {
			Result = HideResult.Delete;
		}
	}
}
