using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using ApplyBookmarkDocumentOperation = Elteno.Dxp.Application.AnalyticItems.ApplyBookmarkDocumentOperation;

namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	/// <summary>
	/// Shows an operation that applies a bookmark: the bookmark's name and icon, with the broken
	/// overlay when the bookmark no longer exists.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class ApplyBookmarkDocumentOperationView : DocumentOperationView
	{
		private readonly ApplyBookmarkDocumentOperation operation;

		/// <summary>
		/// Initializes a new instance of the <see cref="ApplyBookmarkDocumentOperationView"/> class.
		/// </summary>
		public ApplyBookmarkDocumentOperationView(ApplyBookmarkDocumentOperation operation)
		{
			this.operation = operation;
		}

		/// <summary>
		/// Gets the name of the bookmark, or placeholder text when it is not available.
		/// </summary>
		public override string DisplayName
		{
			get
			{
				return this.operation.IsBroken || this.operation.BookmarkReference == null
					? Resources.ApplyBookmarkNotAvailable
					: this.operation.BookmarkReference.Name;
			}
		}

		/// <summary>
		/// Gets the bookmark icon, with the broken overlay for a missing bookmark.
		/// </summary>
		public override System.Drawing.Image Image
		{
			get
			{
				if (this.operation.IsBroken)
				{
					return ImageUtility.OverlayImage(Resources.Bookmark, Resources.BrokenOverlay_16x16, System.Drawing.ContentAlignment.BottomRight);
				}

				return Resources.Bookmark;
			}
		}
	}
}
