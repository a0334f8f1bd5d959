/*
 * Output handler for functions with no output, created with output type None. Applying it removes
 * any existing mapping for its output parameter from the output collection, and it reports success
 * each time.
 */
using System.ComponentModel;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// A control for handling output setup in function types that do not have any output. For internal use only.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class NoOutputHandlerControl : BaseOutputHandlerControl
    {
        private IContainer components;

        public NoOutputHandlerControl(OutputParameter outputParameter, DataFunctionActionLogContext logContext)
            : base(DataFunctionOutputType.None, outputParameter, logContext)
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Passes null for both the parameter and the log context; InitializeComponent here creates
        /// only the component container and sets the scaling mode.
        /// </summary>
        private NoOutputHandlerControl() : this(null, null)        
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Removal, logged through LogContext, is the whole mapping step, so it returns true
        /// without any check that could fail.
        /// </summary>
        internal override bool TryCreateOrReplaceDataFunctionOutputMapping(DataFunctionOutputCollection outputCollection)
        {
            outputCollection.Remove(OutputParameter, LogContext);
            return true;
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
