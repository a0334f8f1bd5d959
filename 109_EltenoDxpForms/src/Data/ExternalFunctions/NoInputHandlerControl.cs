/*
 * Input handler with no visible UI of its own. When the input is applied, it removes the data
 * function's input for its parameter instead of mapping a value to it.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Data.ExternalFunctions
{
	/// <summary>
	/// A control for handling input set up on a data function. For internal use only.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class NoInputHandlerControl : BaseInputHandlerControl
    {
        private IContainer components;

        /// <summary>
        /// The base class keeps the data function, parameter and log context that SetInputCore
        /// later reads.
        /// </summary>
        public NoInputHandlerControl(DataFunction dataFunction, InputParameter inputParameter, DataFunctionActionLogContext logContext)  : base(dataFunction, inputParameter, logContext){
            this.InitializeComponent();
        }

        private NoInputHandlerControl()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Removes the parameter's entry from the data function's inputs instead of assigning one.
        /// </summary>
        protected override void SetInputCore()
        {
            this.DataFunction.Inputs.Remove(this.InputParameter);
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
            this.SuspendLayout();
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.Name = "NoInputHandlerControl";
            this.ResumeLayout(false);
        }
    }
}
