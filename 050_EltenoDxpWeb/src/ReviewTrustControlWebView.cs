/*
 * Base for the child panels of trust review dialogs, holding the signed entity under review.
 * Modify calls do nothing unless a subclass overrides them, and GetResizeScript supplies no
 * script.
 */
using System;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Mods;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.SignatureTrust;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web
{
	internal abstract class ReviewTrustControlWebView<T> : NonDocumentWebView where T : ISignedEntity
	{
		private readonly T signedEntity;

		protected ReviewTrustControlWebView(IServiceProvider serviceProvider, T signedEntity)
			: base(serviceProvider)
		{
			this.signedEntity = signedEntity;
		}

		public T SignedEntity => this.signedEntity;
		protected override void InvokeModifyCore(string method, string args)
		{
		}

		protected override string GetResizeScript()
		{
			return null;
		}
	}
}
