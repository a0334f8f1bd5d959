using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.WebView
{
	/// <summary>
	/// Provides webviews, image url generator, and render purpose.
	/// </summary>
	internal sealed class HtmlRenderContext
	{
		private readonly Dictionary<Guid, IDocumentNodeWebView> webViews;

		/// <summary>
		/// A null webViews map becomes an empty one, so lookups then just return false.
		/// </summary>
		public HtmlRenderContext(UrlGenerator urlGenerator, Dictionary<Guid, IDocumentNodeWebView> webViews = null, RenderPurpose renderPurpose = RenderPurpose.Display)
		{
			ImageUrlGenerator = urlGenerator;
			this.webViews = webViews ?? new Dictionary<Guid, IDocumentNodeWebView>();
			RenderPurpose = renderPurpose;
		}

		/// <summary>
		/// UrlGenerator instsance generated from this class's caller that is used to generate image urls.
		/// </summary>
		public UrlGenerator ImageUrlGenerator { get; private set; }

		/// <summary>
		/// The rendering purpose of this instance.
		/// </summary>
		public RenderPurpose RenderPurpose { get; private set; }


		/// <summary>
		/// Query an IDocumentNodeWebView object that matches the renderId.
		/// </summary>
		/// <param name="controlId">Unique Id of the webview to be queried.</param>
		/// <param name="result">the target webview</param>
		/// <returns>True if queried successfully, otherwise false.</returns>
		public bool TryGetWebView(Guid controlId, out IDocumentNodeWebView result)
		{
			// A key stored with a null value also counts as not found.
			if(!webViews.TryGetValue(controlId, out result))
			{
				result = null;
			}

			return result != null;
		}
	}
}
