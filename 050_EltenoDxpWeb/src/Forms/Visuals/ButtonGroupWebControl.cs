/*
 * Lays out buttons side by side and starts the client-side button group with the auto-hide flag
 * and the background color found in the box hierarchy. Content is invalidated whenever the
 * document's styles change, so the initialization script is rebuilt with a fresh color.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Framework;
using System;
using System.Drawing;
using System.Linq;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	/// <summary>
	/// Implementation of buttons that are grouped together to be spaced correctly.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ButtonGroupWebControl : WebControlBase
	{
		public ButtonGroupWebControl(Document document)
		{
			EventManager.AddEventHandler(InvalidateContent, Trigger.CreatePropertyTrigger(document, Document.PropertyNames.Styles));
		}

		public bool AutoHide { get; set; }

		internal override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			// Widths of visible children add up and the height is the tallest one. For example,
			// children of 40x20 and 60x24 give 100x24, and no visible children give Size.Empty.
			var size = Size.Empty;
			foreach (var c in this.Controls.Where(c => c.Visible))
			{
				var preferredSize = c.GetPreferredOuterSize(proposedInnerSize);
				size.Width += preferredSize.Width;
				size.Height = Math.Max(size.Height, preferredSize.Height);
			}

			return size;
		}

		protected override void GetContentInitializationScripts(ScriptChanges scripts)
		{
			base.GetContentInitializationScripts(scripts);

			var bgColor = this.GetBox().GetBackgroundColorInHierarchy().ToCssColor();

			// The flag is written as a lowercase JavaScript literal, because bool.ToString would
			// give "True".
			scripts.Add(new ScriptChange("Elteno.Controls.ButtonGroup.initialize('#{0}', {1}, '{2}');", Id, AutoHide ? "true" : "false", bgColor));
		}

		protected override Box CreateBoxCore(Box parentBox)
		{
			return new WebControlBox(ContainmentModel.ButtonGroup[parentBox.StyleNode], this, parentBox, null, null, null);
		}
	}
}
