using Elteno.Dxp.Framework.DocumentModel;


namespace Elteno.Dxp.Forms.Components
{
	partial class BusyIndicator
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;

		#region Component Designer generated code

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.externalEventManager = new Elteno.Dxp.Framework.DocumentModel.ExternalEventManager(this.components);
		}

		#endregion

		private ExternalEventManager externalEventManager;
	}
}
