/*
 * Controller for a web view whose model is a custom visual. It keeps the model taken from the view
 * and, when asked for properties, opens the dialog registered for that visual, if there is one. It
 * holds the opened dialog until that dialog closes or the controller is disposed.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using System.Windows.Forms;


namespace Elteno.Dxp.Forms.WebView
{
    [Elteno.Dxp.Internal.DoNotUseOutsideAssemblyAttribute()]
    internal sealed class CustomVisualViewController : WebViewController, IPropertiesDialogProvider
    {
        /// <summary>
        /// Captured once from the view in the constructor and used to look up and open the
        /// properties dialog.
        /// </summary>
        private readonly Elteno.Dxp.Application.Extension.CustomVisual model;
        
        /// <summary>
        /// The currently open properties dialog, or null when none is open.
        /// </summary>
        private Form propertiesDialog;
        
        public CustomVisualViewController(Elteno.Dxp.Application.WebView.WebView<Elteno.Dxp.Application.Extension.CustomVisual> view)
                : 
                base(view)
        {
            this.model = view.Model;
        }
        
        public void ShowProperties(Elteno.Dxp.Forms.Visuals.PropertyContext context)
        {
            if (Elteno.Dxp.Forms.Visuals.CustomVisualFormsExtensions.HasRegisteredPropertiesDialog(this.model))
            {
                Form dialog = Elteno.Dxp.Forms.Visuals.CustomVisualFormsExtensions.ShowPropertiesDialog(this.model);
                // Clearing the field on close keeps Dispose from disposing a dialog that has
                // already closed.
                dialog.FormClosed += (o, args) => this.propertiesDialog = null; 
                
                this.propertiesDialog = dialog;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Only a dialog that is still open is disposed here, and only on the managed
                // disposing path.
                if (this.propertiesDialog != null)
                {
                    this.propertiesDialog.Dispose();
                    this.propertiesDialog = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
