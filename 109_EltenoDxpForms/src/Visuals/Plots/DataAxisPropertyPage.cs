/*
 * Shows a data axis in an axis tray control beneath a caption label, and holds the axis until
 * disposal. The public constructor passes the topic id to the base page, builds the controls, then
 * initializes the tray with the axis.
 */
using System.ComponentModel;
using System.Windows.Forms;

using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	/// <summary>
	/// Property page for data axis.
	/// </summary>
	[DesignTimeVisible(false)]
	[DoNotUseOutsideAssembly]
	internal partial class DataAxisPropertyPage : PropertyPage {
		private IDataAxis axis;

		private DataAxisPropertyPage() {
			InitializeComponent();
		}

		public DataAxisPropertyPage(IDataAxis axis, string axisTitle, string topicId)
			: base(topicId) {
			this.axis = axis;

			InitializeComponent();
			// Turning AutoSize off keeps the tray at the size InitializeComponent gave it rather
			// than fitting its content.
			this.axisTrayControl.AutoSize = false;
			this.axisTrayControl.Init(axis);
			this.axisTitleLabel.Text = axisTitle;
		}

		private static void Connect() {
		}

		private static void Disconnect() {
		}

		protected override void OnUpdateControls() {
			base.OnUpdateControls();
		}

		protected override void Dispose(bool disposing) {
			if ( disposing ) {
				// Disconnect runs only when an axis is held, and clearing the field keeps a
				// repeated Dispose from calling it again.
				if ( this.axis != null ) {
					Disconnect();
					this.axis = null;
				}

				if ( this.components != null ) {
					this.components.Dispose();
					this.components = null;
				}
			}

			base.Dispose(disposing);
		}
	}
}
