using System;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.DataFunctions;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
    /// <summary>
    /// Base class for external functions authoring 
    /// </summary>
    [Elteno.Dxp.Internal.EltenoInternal(Justification = "Elteno-internal data function API")]
    public class BaseRegisterFunctionControl : System.Windows.Forms.UserControl
    {
        /// <summary>
        /// Only the protected constructor that takes a model assigns this field, so controls built
        /// through the designer constructor expose a null FunctionDefinitionModel.
        /// </summary>
        private readonly FunctionDefinitionModel functionDefinitionModel;

        private System.ComponentModel.IContainer components;

        /// <summary>
        /// Creates a new Base Function Authoring Control.
        /// </summary>
        /// <param name="functionDefinitionModel">Internal copy of the Function Definition being authored.</param>
        protected BaseRegisterFunctionControl(FunctionDefinitionModel functionDefinitionModel): this()
        {
            this.functionDefinitionModel = functionDefinitionModel;
        }

        /// <summary>
        /// Creates a Base Function Authoring Control for use with the designer only.
        /// </summary>
        protected BaseRegisterFunctionControl()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Event that is raised when there are changes in the UI that need to be reflected on the Function Definition
        /// </summary>
        public event EventHandler UIChanged;
        /// <summary>
        /// Internal copy of the Function Definition being authored.
        /// </summary>
        public FunctionDefinitionModel FunctionDefinitionModel
        {
            get { return functionDefinitionModel; }
        }

        /// <summary>
        /// Notifies attached dialogs that there is a change in the UI that needs to be reflected on the
        /// Function Definition
        /// </summary>
        protected void NotifyChange()
        {
            // With no subscriber attached, the change is simply not reported.
            if (UIChanged != null)
                UIChanged(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            // Managed components are released only on explicit disposal, not on the finalizer
            // path.
            if (disposing && components != null)
                components.Dispose();
            base.Dispose(disposing);
        }

        /// <summary>
        /// Layout and text come from the resources for this type.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BaseRegisterFunctionControl));
            this.SuspendLayout();
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "BaseRegisterFunctionControl";
            this.ResumeLayout(false);
        }
    }
}
