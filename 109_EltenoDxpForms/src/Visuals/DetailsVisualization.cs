/*
 * Defines event argument objects for a virtual list box: one carries a selection-change flag, one
 * an item index with a settable handled flag, and one an item index plus display properties that a
 * handler fills in. The third starts from fixed defaults set in its constructor, so a handler only
 * needs to change what differs.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Visuals;

namespace Elteno.Dxp.Forms.Visuals {

	[DoNotUseOutsideAssembly]
	internal class VirtualListBoxSelectedIndicesChangedEventArgs : EventArgs {
		private readonly bool isControlMarked;
		/// <summary>
		/// The flag is fixed at construction and read back through IsControlMark.
		/// </summary>
		internal VirtualListBoxSelectedIndicesChangedEventArgs(bool isControlMarked) {
			this.isControlMarked = isControlMarked;
		}
		public bool IsControlMark { get { return this.isControlMarked; } }
	}

	[DoNotUseOutsideAssembly]
	internal class VirtualListBoxItemEventArgs : EventArgs {
		private readonly int index;
		private bool handled;
		internal VirtualListBoxItemEventArgs(int index) {
			this.index = index;
			// Handled starts false and changes only through its setter, so it reads true only if a
			// handler sets it.
			this.handled = false;
		}
		public int Index { get { return index; } }
		public bool Handled { get { return handled; } set { handled = value; } }
	}

	[DoNotUseOutsideAssembly]
	internal class VirtualListBoxProviderVirtualItemEventArgs : EventArgs {
		private readonly int index;
		private string text;
		private int indentation;
		private bool hasCheckBox;
		private VirtualCheckState checkState;
		private Image leftImage;
		private Image rightImage;

		/// <summary>
		/// Defaults give an enabled plain row: empty text, no indentation, no checkbox, unchecked,
		/// no images, not a header, and WidthOffset 1; Shaded, bold, section-header and line flags
		/// stay false.
		/// </summary>
		internal VirtualListBoxProviderVirtualItemEventArgs(int index) {
			this.index = index;
			this.text = String.Empty;
			this.indentation = 0;
			this.hasCheckBox = false;
			this.checkState = VirtualCheckState.Unchecked;
			this.leftImage = null;
			this.rightImage = null;
			this.IsHeader = false;
			this.IsFirstHeader = false;
			this.DrawRightArrow = false;
			this.WidthOffset = 1;
			this.Enabled = true;
		}
		public int Index { get { return this.index; } }

		public bool Enabled { get; set; }
		public bool Shaded { get; set; }
		public Image LeftImage { 
			get { return this.leftImage; } 
			set { leftImage = value; }
		}
		public Image RightImage
		{
			get { return this.rightImage; }
			set { this.rightImage = value; }
		}
		public bool IsHeader { get; set; }
		public bool IsFirstHeader { get; set; }
		public bool IsBoldWithCheckMark { get; set; }
		public bool IsBold { get; set; }
		public bool IsSectionHeader { get; set; }
		public bool DrawRightArrow { get; set; }

		public string Text { 
			get { return text; } 
			// A null value is stored as an empty string, so Text never returns null.
			set { text = value ?? string.Empty; }
		}
		public int Indentation { 
			get { return indentation; } 
			set { indentation = value; }
		}
		public bool HasCheckBox { 
			get { return hasCheckBox; } 
			set { hasCheckBox = value; }
		}
		public VirtualCheckState CheckState { 
			get { return checkState; } 
			set { checkState = value; }
		}
		public bool DrawLineAfterText { get; set; }

		public int WidthOffset { get; set; }
	}
}
