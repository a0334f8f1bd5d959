using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.HtmlControls;
using System;
using System.Drawing;
using System.Web;
using Elteno.Dxp.Shared;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	/// <summary>
	/// Web control implementation of visualization description.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class DescriptionWebControl : WebControlBase
	{
		/// <summary>
		/// Parent visualization.
		/// </summary>
		private readonly Visualization visualization;

		/// <summary>
		/// Constructs a new instance of <see cref="DescriptionWebControl"/>.
		/// </summary>
		/// <param name="visualization">Visualization.</param>
		public DescriptionWebControl(Visualization visualization)
		{
			this.visualization = visualization;
			// A change to the description triggers a rebuild of the content.
			EventManager.AddEventHandler(this.InvalidateContent, visualization.GetDescriptionTrigger());
		}

		/// <summary>
		/// Gets a value indicating whether the description is visible.
		/// </summary>
		public override bool Visible
		{
			// Visibility follows the visualization setting and cannot be set on this control.
			get { return this.visualization.IsDescriptionVisible; }
		}

		/// <summary>
		/// Gets the description's preferred size.
		/// </summary>
		/// <param name="proposedInnerSize">Proposed inner size.</param>
		/// <returns>Size.</returns>
		internal override Size GetPreferredInnerSize(Size proposedInnerSize)
		{
			if (!this.Visible)
			{
				return Size.Empty;
			}

			var preferredHeight = GetPreferredInnerHeight(this.visualization, proposedInnerSize, this.GetBox());

			return new Size(proposedInnerSize.Width, preferredHeight);
		}

		/// <summary>
		/// Creates the box.
		/// </summary>
		/// <param name="parentBox">Parent box.</param>
		/// <returns>Box.</returns>
		protected override Box CreateBoxCore(Box parentBox)
		{
			return new WebControlBox(ContainmentModel.VisualizationDescription, this, parentBox, null, null, this.visualization.DescriptionFontInfo);
		}

		/// <summary>
		/// Gets control contents.
		/// </summary>
		/// <returns>Content.</returns>
		protected override HtmlDiv GetContent()
		{
			var outerDiv = base.GetContent();

			// The box font size is set first; the description font info, when present, can
			// override it with its own CSS.
			outerDiv.Style[HtmlTextWriterStyle.FontSize] = Localization.FormatInvariant("{0}px", this.GetBox().FontSize);
			var fontInfo = this.visualization.DescriptionFontInfo;
			if (fontInfo != null)
			{
				foreach (var style in ((FontInfo)fontInfo).ToCss())
				{
					outerDiv.Style[style.Key] = style.Value;
				}
			}

			var contents = GetHtmlDescription(this.visualization);
			outerDiv.Controls.Add(new TextControl { Html = contents });

			return outerDiv;
		}

		/// <summary>
		/// Gets content initialization scripts.
		/// </summary>
		/// <param name="scripts">Script string collection.</param>
		protected override void GetContentInitializationScripts(ScriptChanges scripts)
		{
			base.GetContentInitializationScripts(scripts);
			scripts.Add(new ScriptChange("Elteno.Visuals.initializeDescription('{0}', '{1}');", Id, null));
		}

		/// <summary>
		/// Applies a client application action.
		/// </summary>
		/// <param name="callbackIdentifier">Callback identifier.</param>
		/// <param name="arguments">Arguments.</param>
		/// <returns>True if applied, false if not.</returns>
		protected override bool ApplyActionCore(string callbackIdentifier, string arguments)
		{
			if ("Description".Equals(callbackIdentifier, StringComparison.Ordinal))
			{
				// The "Description" callback writes the client's edited text straight back to the
				// model.
				this.visualization.Description = arguments;
				return true;
			}

			return base.ApplyActionCore(callbackIdentifier, arguments);
		}

		/// <summary>
		/// Gets HTML description.
		/// </summary>
		/// <param name="visualization">Visualization.</param>
		/// <returns>HTML.</returns>
		public static string GetHtmlDescription(Visualization visualization)
		{
			// The text is encoded before newlines become <br>, so those tags are the only markup
			// that reaches the page.
			return HttpUtility.HtmlEncode(visualization.Description).ReplaceOrdinal("\n", "<br>");
		}

		/// <summary>
		/// Gets the preferred height of the description.
		/// </summary>
		/// <param name="model">Model.</param>
		/// <param name="proposedInnerSize">Proposed size.</param>
		/// <param name="box">Box.</param>
		/// <returns>Preferred height.</returns>
		public static int GetPreferredInnerHeight(Visualization model, Size proposedInnerSize, Box box)
		{
			double textHeight;
			var text = model.Description;
			var font = box.CreateCachedFont();
			var lineSpacing = FontHeightCache.GetHeight(font);
			// The description may take at most a fixed share of the proposed height; if even one
			// line does not fit, the height is zero.
			var maxHeight = (int)(proposedInnerSize.Height * Styles.Visualization.MaxDescriptionHeightShare);
			if (maxHeight < lineSpacing)
			{
				textHeight = 0;
			}
			else
			{
				// A 1x1 bitmap only supplies a graphics context to measure text with.
				using (var bitmap = new SfBitmap(1, 1))
				using (var g = SfGraphics.FromImage(bitmap))
				{
					var strSize = g.MeasureString(text, font, proposedInnerSize);
					textHeight = strSize.Height;
				}

				// The measured height is scaled from the font's line spacing to the cached font
				// height; Roboto fonts get a further 10% so they match the browser rendering.
				if (font.FontFamily.Name.StartsWithOrdinal("Roboto"))
				{
					textHeight = textHeight * (lineSpacing * 1.1f / FontHeightCache.GetLineSpacing(font));
				}
				else
				{
					textHeight = textHeight * (lineSpacing / FontHeightCache.GetLineSpacing(font));
				}
			}

			var contentPlusLegendIsTall = model.HorizontalLegend.Dock == HorizontalLegendDock.Top;
			// With the description shown and a visible legend docked at the top, 14 pixels are
			// added for the legend.
			if (model.IsDescriptionVisible && model.HorizontalLegend.Visible && contentPlusLegendIsTall)
			{
				textHeight += 14;
			}

			// The height is rounded up and never exceeds the cap, e.g. 37.2 with a cap of 30 gives
			// 30.
			return (int)Math.Min(Math.Ceiling(textHeight), maxHeight);
		}
	}
}
