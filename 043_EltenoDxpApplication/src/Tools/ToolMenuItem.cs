/*
 * Leaf entry of the tool menu tree, ordered like any MenuItem and linked to the ToolGroup that
 * holds it.
 */
using System;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Tools {
	using System;

	using Elteno.Dxp.Drawing;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	internal sealed class ToolMenuItem : MenuItem, IComparable<ToolMenuItem> {

		#region Constructors

		public ToolMenuItem(String text, SfImage image, String toolTipText, UInt16 priority)
			: base(text, toolTipText, image, priority) {
			// Only the tooltip is checked here; text and image are passed to the base unchecked.
			Robustness.ValidateArgumentNotNull("toolTipText", toolTipText);
		}

		private ToolMenuItem(ToolMenuItem clone)
			: base(clone) {
			// A clone keeps the original's parent; ToolGroup.AddSubitem reassigns ParentGroup when
			// the clone is added.
			this.parentGroup = clone.parentGroup;
		}

		#endregion

		[DoNotUseOutsideAssembly]
		internal ToolMenuItem Clone()
			=> new ToolMenuItem(this);

		#region Internal Properties
		private ToolGroup parentGroup;
		internal ToolGroup ParentGroup {
			get { return this.parentGroup; }
			set { this.parentGroup = value; }
		}

		#endregion

		#region IComparable<ToolMenuItem> Members

		/// <summary>
		/// Uses MenuItem ordering: priority, then ordinal text.
		/// </summary>
		public Int32 CompareTo(ToolMenuItem other)
			=> base.CompareTo(other);

		#endregion
	}
}
