using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
	/// <summary>
	/// A factory for creating FilterControls.
	/// </summary>
   [DoNotUseOutsideAssembly]
	internal sealed class FilterControlFactory : HtmlTextAreaControlFactory<FilterControl>
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="FilterControlFactory"/> class.
		/// </summary>
        public FilterControlFactory() : base(typeof(FilterControl), HtmlTextAreaControlTypeIdentifiers.FilterControl)
		{
		}

		/// <summary>
		/// Creates a new control.
		/// </summary>
		/// <param name="label">The label text; not used by this factory.</param>
		/// <returns>A new instance of <see cref="FilterControl"/>.</returns>
		public override FilterControl CreateControlCore(string label)
		{
            // The label is ignored; the filter reference is assigned after creation.
            return new FilterControl();
		}
	}
}
