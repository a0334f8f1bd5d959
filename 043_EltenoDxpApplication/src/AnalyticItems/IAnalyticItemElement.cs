namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// A part of a bookmark's analytic item tree that an <see cref="AnalyticItemVisitor"/> can visit.
	/// </summary>
	internal interface IAnalyticItemElement {
		/// <summary>
		/// Lets the visitor visit this element and the elements it holds.
		/// </summary>
		void Accept(AnalyticItemVisitor visitor);
	}
}
