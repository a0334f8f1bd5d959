using System.Collections.Generic;
using Newtonsoft.Json;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web.Forms;

namespace Elteno.Dxp.Web
{
	/// <summary>
	/// A change for removal of a control or e.g. a webpage.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RemoveControlChange : WebControlChange
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="RemoveControlChange"/> class.
		/// </summary>
		/// <param name="control">The control to remove.</param>
		public RemoveControlChange(WebControlBase control) : base(WebControlChangedAction.Remove)
		{
			// Checked first because the id is read right after; a null control fails here instead
			// of with a null reference.
			Robustness.ValidateArgumentNotNull("control", control);
			// Only the id is kept, so the change can still be serialized after the control itself
			// is gone.
			ControlId = control.Id;
		}

		/// <summary>
		/// Gets the id of the removed control.
		/// </summary>
		public string ControlId { get; private set; }

		/// <summary>The method to override to serialize own data.</summary>
		/// <param name="bundle">The bundle to write to.</param>
		protected override void ToBundleCore(JsonBundle bundle)
		{
			// The browser locates the control to remove by this key alone.
			bundle["ControlId"] = ControlId;
		}
	}
}
