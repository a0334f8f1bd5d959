using System;
using System.Windows.Forms;
using Elteno.Dxp.Application.HtmlTextAreaControls;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.HtmlTextAreaSupport {
	/// <summary>
	/// An internal class, not to be used outside the assembly.
	/// </summary>
	[DoNotUseOutsideAssemblyAttribute]
	internal class SettingsControl : UserControl {
		/// <summary>
		/// Initializes a new instance of the <see cref="SettingsControl"/> class.
		/// </summary>
		protected SettingsControl() {

		}

		/// <summary>
		/// Event to indicate that the settings has changed.
		/// </summary>
		public event EventHandler SettingsChanged;

		/// <summary>
		/// Gets a value indicating whether this instance is valid.
		/// </summary>
		/// <value>
		///   <c>true</c> if this instance is valid; otherwise, <c>false</c>.
		/// </value>
		public virtual bool IsValid {
			// The base class always reports valid. Subclasses that can hold bad input override
			// this.
			get { return true; }
		}

		/// <summary>
		/// Internal method used to save selections made in the control.
		/// </summary>
		public virtual void Save() { }

		/// <summary>
		/// Internal method used to handle change rendering types.
		/// </summary>
		/// <param name="renderType"></param>
		public virtual void OnRenderTypeChanged(RenderType renderType) { }

		/// <summary>
		/// Raises the <see cref="E:SettingsChanged" /> event.
		/// </summary>
		protected void OnSettingsChanged() {
			// Sends this control as the sender with empty arguments. With no subscribers, nothing
			// happens.
			if (SettingsChanged != null) {
				SettingsChanged(this, EventArgs.Empty);
			}
		}
	}
}
