/*
 * Renders a custom visual to a server-side bitmap and shows it in an img element whose source the
 * client replaces. A render trigger on the snapshot property, a change in legend visibility or a
 * resize each raise the seed and enqueue a script with a new image URL. The URL from the analysis
 * service carries this control's id and the seed. GetImage draws the visual at the size captured
 * when that script was built. The img id is assigned in ServicesAvailable, and content built
 * before that would carry the placeholder id.
 */
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms.Framework;
using Elteno.Dxp.Web.Forms.Framework.Buttons;
using Elteno.Dxp.Web.Forms.Visuals.Plots;
using Elteno.Dxp.Web.HtmlControls;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;

namespace Elteno.Dxp.Web.Forms.Visuals
{
	/// <summary>
	/// Custom image WebView.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class CustomImageWebView : WebControlBase, IImageSource, IPanelViewHeaderButtonProvider
	{
		/// <summary>
		/// The parent visual.
		/// </summary>
		private readonly CustomVisual visual;

		/// <summary>
		/// Dynamically updated image.
		/// </summary>
		private long imageSeed;

		/// <summary>
		/// Calls UpdateImage when the visual's render trigger fires, and is disposed together with
		/// the control.
		/// </summary>
		private SnapshotProperty snapshotProperty;

		/// <summary>
		/// Image ID.
		/// </summary>
		private string imageTagIdentifier = "NotYetSet";

		/// <summary>
		/// Current size of image.
		/// </summary>
		private Size currentSize = Size.Empty;

		/// <summary>
		/// Constructs a new instance of <see cref="CustomImageWebView"/>.
		/// </summary>
		/// <param name="visual">Visual.</param>
		public CustomImageWebView(CustomVisual visual)
		{
			Robustness.ValidateArgumentNotNull("visual", visual);
			this.visual = visual;
			this.snapshotProperty = new SnapshotProperty(this.visual, this.visual.GetRenderTrigger(), UpdateImage);

			var legendOwner = visual as ILegendOwner;
			if (legendOwner != null)
			{
				// A null legend trigger is replaced by the never trigger so registration still
				// gets a valid trigger.
				EventManager.AddEventHandler(UpdateImage, legendOwner.LegendVisibleTrigger ?? Trigger.NeverTrigger);
			}
		}

		public bool IsAttached
		{
			get { return this.visual.IsAttached; }
		}

		public RichImage GetImage(string arguments, long seed)
		{
			// Change notifications are re-enabled each time an image is requested.
			this.snapshotProperty.EnableNotifications();
			var sz = this.currentSize;
			// A zero or negative size, such as before any script has copied ClientSize, yields an
			// empty image instead of a zero-sized bitmap.
			if ((sz.Width <= 0) || (sz.Height <= 0))
			{
				return new RichImage();
			}

			using (var snapshot = Snapshot<CustomVisual>.Create(this.visual))
			{
				// A null snapshot also yields an empty image.
				if (snapshot == null)
				{
					return new RichImage();
				}

				RichImage result = null;
				snapshot.Read(customVisual =>
				{
					// The bitmap is cleared to white before the visual renders into the full
					// rectangle.
					var actualSize = new Rectangle(Point.Empty, this.currentSize);
					var output = new SfBitmap(actualSize.Width, actualSize.Height, SfPixelFormat.Format32bppArgb);
					using (var g = SfGraphics.FromImage((SfImage)output))
					{
						g.Clear(Color.White);
						customVisual.RenderObsoleteDoNotUse(g, actualSize);
					}

					result = new RichImage(output);
				});

				return result;
			}
		}

		public IList<ButtonWebControl> GetPanelViewHeaderButtons()
		{
			// Professional mode gets no header buttons; otherwise a legend button is added only
			// for visuals that own a legend.
			if (this.IsProfessional)
			{
				return new ButtonWebControl[0];
			}

			var buttons = new List<ButtonWebControl>();

			var legendOwner = this.visual as ILegendOwner;
			if (legendOwner != null)
			{
				buttons.Add(new CustomVisualizationLegendButtonWebControl(legendOwner));
			}

			return buttons;
		}

		public IEnumerable<ButtonSpecification> GetPanelViewHeaderNotificationButtons(WebControlBase invalidationTarget)
		{
			yield break;
		}

		protected override void Dispose(bool disposing)
		{
			// Clearing the field after disposing makes a second Dispose call skip it.
			if (disposing && this.snapshotProperty != null)
			{
				this.snapshotProperty.Dispose();
				this.snapshotProperty = null;
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Gets the visual content.
		/// </summary>
		/// <returns>Visual content.</returns>
		protected override HtmlDiv GetContent()
		{
			var outerDiv = base.GetContent();
			var img = new HtmlImage { Id = this.imageTagIdentifier, ImageUrl = Styles.GetImage.EmptyImage };
			outerDiv.Controls.Add(img);
			return outerDiv;
		}

		/// <summary>
		/// Gets the content initialization scripts.
		/// </summary>
		/// <param name="scripts">Scripts.</param>
		protected override void GetContentInitializationScripts(ScriptChanges scripts)
		{
			base.GetContentInitializationScripts(scripts);
			scripts.Add(new ScriptChange(GetImageScript()));
		}

		/// <summary>
		/// Invokes on resize.
		/// </summary>
		/// <param name="availableArea">Available area.</param>
		protected override void OnResize(Rectangle availableArea)
		{
			base.OnResize(availableArea);
			this.UpdateImage();
		}

		/// <summary>
		/// Sets up the ID tag.
		/// </summary>
		protected override void ServicesAvailable()
		{
			// The identifier is created before base setup, and GetContent uses it as the img id.
			this.imageTagIdentifier = Web.Utilities.Identifier.NewIdentifier(this);
			base.ServicesAvailable();
		}

		/// <summary>
		/// Gets the image script.
		/// </summary>
		/// <returns>Image script.</returns>
		private string GetImageScript()
		{
			// Storing the client size here makes a later GetImage render at the size this script's
			// URL was built for.
			this.currentSize = this.ClientSize;
			var seed = this.imageSeed.ToString(CultureInfo.InvariantCulture);
			// The seed is part of the URL, so each increment produces a distinct URL and the
			// browser loads a new image instead of reusing the old one.
			var imgUrl = this.GetService<IWebAnalysis>().CreateImageUrl(this.Id, string.Empty, seed);
			var script = Localization.FormatInvariant("Elteno.Framework.Image.addSrc($('#{0}'), '{1}');", this.imageTagIdentifier, imgUrl);
			return script;
		}

		/// <summary>
		/// Gets the image size.
		/// </summary>
		/// <returns>Image size.</returns>
		Size IImageSource.GetImageSize()
		{
			return this.currentSize;
		}

		/// <summary>
		/// Updates the image.
		/// </summary>
		private void UpdateImage()
		{
			// Raising the seed first gives the enqueued script a new URL; for example, seed 3
			// becomes 4.
			this.imageSeed++;
			this.EnqueueScript("ReplaceImage", sb => sb.Append(this.GetImageScript()));
		}
	}
}
