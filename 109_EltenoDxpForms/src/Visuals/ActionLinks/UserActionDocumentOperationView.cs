using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	/// <summary>
	/// Definition file for UserActionDocumentOperationView.
	/// </summary>
	/// <seealso cref="UserActionDocumentOperationView"/>
	[DoNotUseOutsideAssembly]
	internal sealed class UserActionDocumentOperationView : DocumentOperationView
	{
		private readonly RunUserActionDocumentOperation model;

		/// <summary>
		/// Initializes a new instance of the <see cref="UserActionDocumentOperationView"/> class.
		/// </summary>
		/// <param name="model">The model.</param>
		public UserActionDocumentOperationView(RunUserActionDocumentOperation model)
		{
			this.model = model;
		}

		/// <summary>
		/// Gets the image.
		/// </summary>
		/// <value>The image.</value>
		public override System.Drawing.Image Image
		{
			// The icon is fixed and never gets a broken overlay.
			get { return Resources.FunctionActionLink; }
		}

		/// <summary>
		/// Gets the display name.
		/// </summary>
		/// <value>The display name.</value>
		public override string DisplayName
		{
			// Unlike the other views, there is no placeholder text here, so UserAction must be
			// set.
			get { return this.model.UserAction.DisplayName; }
		}
	}
}
