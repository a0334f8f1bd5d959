/*
 * Presents a show/hide-panel operation as the panel name followed by the Show or Hide resource
 * text, using the panel factory's icon, and offers a prompt control for editing the operation's
 * argument.
 */
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Application.ActionLinks;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Extension;
using System.Drawing;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Forms.Properties;

namespace Elteno.Dxp.Forms.Visuals.ActionLinks
{
	[DoNotUseOutsideAssembly]
	internal class ShowHidePanelDocumentOperationView : DocumentOperationView
	{
		private ShowHidePanelDocumentOperation operation;

		public ShowHidePanelDocumentOperationView(ShowHidePanelDocumentOperation operation)
		{
			this.operation = operation;
		}

		public override System.Drawing.Image Image
		{
			get 
			{
				// The factory can be null, and so can its icon; either case returns the generic
				// Unknown image.
				var panelFactory = this.operation.Factory;
				var image = panelFactory?.GetIcon();
				if (image == null)
				{
					return Elteno.Dxp.Forms.Properties.Resources.Unknown ;
				}
				return image;
			}
		}

		public override string DisplayName
		{
			get 
			{
				string show = string.Empty;
				if (this.operation.Argument.ShowPanel)
				{
					show = Elteno.Dxp.Forms.Properties.Resources.Show;
				}
				else
				{
					show = Elteno.Dxp.Forms.Properties.Resources.Hide;
				}

				// For example, panel "Filters" with ShowPanel true gives "Filters (Show)", where
				// "Show" is whatever the Show resource holds.
				return Elteno.Dxp.Internal.Utilities.Localization.Format("{0} ({1})", this.operation.PanelDisplayName, show);
			}
		}

		public override bool HasPromptControl
		{
			get
			{
				return true;
			}
		}

		/// <summary>
		/// Each read creates a new prompt control bound to the operation's Argument, so its Ok
		/// writes the chosen visibility and apply-to-all setting straight into that argument.
		/// </summary>
		public override PromptControl PromptControl
		{
			get
			{
				return new ShowHidePanelDocumentOperationPromptControl(this.operation.Argument);
			}
		}
	}
}
