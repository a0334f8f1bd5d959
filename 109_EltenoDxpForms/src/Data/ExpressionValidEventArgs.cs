using System;

namespace Elteno.Dxp.Forms.Data {
	/// <summary>
	/// Provides information on the event whether the current expression is valid or not.
	/// </summary>
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal sealed class ExpressionValidEventArgs : EventArgs {
		/// <summary>
		/// Initializes a new instance of the <see cref="ExpressionValidEventArgs"/> class.
		/// </summary>
		/// <param name="isValid">if set to <c>true</c> [is valid].</param>
		public ExpressionValidEventArgs(bool isValid) {
			// The setter is private, so every handler sees the value fixed when the event was
			// raised.
			IsValid = isValid;
		}

		/// <summary>
		/// Gets a value indicating whether this instance is valid.
		/// </summary>
		/// <value><c>true</c> if this instance is valid; otherwise, <c>false</c>.</value>
		public bool IsValid { get; private set; }
	}
}
