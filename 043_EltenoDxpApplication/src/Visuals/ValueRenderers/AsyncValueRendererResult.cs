/*
 * Holds the outcome of a value rendering that finishes later. Until Complete stores the real
 * ValueRendererResult, every getter answers with an "in progress" placeholder text or image;
 * Complete then calls the registered callback. The static GetResultImage chooses the image for a
 * result: the result's own image, else its text drawn into a bitmap, else a could-not-be-rendered
 * message. ImageSnapshot captures the result and its size at one moment so an image can be drawn
 * from it later. CreateMessageImage draws text onto a new bitmap of the given size, using the
 * box's colors when a box is given.
 */
using System;
using System.Drawing;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.ValueRenderers
{
	[DoNotUseOutsideAssembly]
	internal sealed class AsyncValueRendererResult
	{
		/// <summary>
		/// Default width and height for placeholder and message images, used whenever the result
		/// has no image of its own.
		/// </summary>
		private readonly int resultWidth;
		private readonly int resultHeight;
		/// <summary>
		/// Null until Complete is called; IsComplete and every getter branch on it.
		/// </summary>
		private ValueRendererResult result;

		public AsyncValueRendererResult(int width, int height)
		{
			resultHeight = height;
			resultWidth = width;
		}

		public ValueRendererResult Result
		{
			get
			{
				if (result != null)
					return result;
				// Before completion a new placeholder is built on each read, holding the
				// in-progress text and an image of it at the default size, drawn black on white
				// because no box is passed.
				ValueRendererResult pendingResult = new ValueRendererResult();
				pendingResult.SetText(Properties.Resources.RenderingValueInLabel);
				SfImage resultImage = CreateMessageImage(null, resultWidth, resultHeight, Properties.Resources.RenderingValueInLabel);
				pendingResult.SetImageInternal(resultImage);
				return pendingResult;
			}
		}

		public bool IsComplete
		{
			get { return result != null; }
		}

		public Action CompletedCallback { get; set; }

		public ImageSnapshot CreateImageSnapshot()
		{
			// The snapshot keeps the result as it is now; taken before Complete, it holds null and
			// later draws the in-progress message.
			return new ImageSnapshot(result, resultWidth, resultHeight);
		}

		public SfImage GetResultImage(Box box)
		{
			return GetResultImage(result, box, resultWidth, resultHeight);
		}

		/// <summary>
		/// The box only supplies colors for message images; a result's own image is returned
		/// unchanged and the box is ignored.
		/// </summary>
		public static SfImage GetResultImage(ValueRendererResult result, Box box, int defaultWidth, int defaultHeight)
		{
			if (result != null)
				if (result.HasImage)  //Rendering went well
					return result.GetImage();
				else if (result.HasText)  //Rendering went well but no image was produced, use text
					return CreateMessageImage(box, defaultWidth, defaultHeight, result.Text);
				else  //Rendering went well but no text or image was produced
					return CreateMessageImage(box, defaultWidth, defaultHeight, Properties.Resources.ValueCouldNotBeRendered);
			else  //Rendering has not completed
				return CreateMessageImage(box, defaultWidth, defaultHeight, Properties.Resources.RenderingValueInLabel);
		}

		/// <summary>
		/// Falls back from text to tooltip. A completed result with neither gives the
		/// renderer-missing message, not the could-not-be-rendered message that GetResultImage
		/// uses.
		/// </summary>
		public string GetResultText()
		{
			if (result != null)
				if (result.HasText)
					return result.Text;
				else if (result.HasToolTip)
					return result.ToolTip;
				else
					return Properties.Resources.RendererMissing;
			else
				return Properties.Resources.RenderingValueInLabel;
		}

		/// <summary>
		/// With onlyOnError true, a tooltip is returned only when the result reports an error.
		/// Otherwise any tooltip is returned, and an empty string when there is none or rendering
		/// is incomplete.
		/// </summary>
		public string GetTooltipText(bool onlyOnError)
		{
			if (result != null && result.HasToolTip)
				if (!onlyOnError || result.HasError)
					return result.ToolTip;
			return string.Empty;
		}

		public void Complete(ValueRendererResult result)
		{
			// A second call fails this validation before the stored result is replaced.
			Robustness.Validate(!IsComplete, Localization.FormatInvariant("AsyncValueRendererResult can only be completed once."));
			this.result = result;
			// Only a callback set by the time of completion runs; one assigned afterwards is never
			// invoked.
			Action onComplete = CompletedCallback;
			if (onComplete != null)
				onComplete();
		}

		private static SfImage CreateMessageImage(Box box, int width, int height, string text)
		{
			SfBitmap resultImage = new SfBitmap(width, height);
			using (SfGraphics g = SfGraphics.FromImage(resultImage))
			{
				// Without a box, the background is white and the text black; with a box, the
				// background is the box's inherited background color and the text uses the box's
				// color.
				g.Clear(box == null ? Color.White : box.GetBackgroundColorInHierarchy().ToColor());
				SizeF messageSize = g.MeasureString(text, FontGlobals.DefaultFont);
				// Centers text that fits. For example, width 200 and text 80 wide gives x = 60;
				// text 250 wide gives x = 0. Drawing always starts at the top.
				float x = width < messageSize.Width ? 0 : (width - messageSize.Width) / 2;
				using (SfSolidBrush brush = new SfSolidBrush(box == null ? Color.Black : box.Color.ToColor()))
				using (SfStringFormat format = new SfStringFormat(SfStringFormat.GenericDefault))
				{
					// Text too long for the rectangle is cut at a word boundary.
					format.Trimming = SfStringTrimming.Word;
					g.DrawString(text, FontGlobals.DefaultFont, brush, new RectangleF(x, 0, width, height), format);
				}
			}
			return resultImage;
		}

		internal class ImageSnapshot
		{
			private readonly ValueRendererResult result;
			
			/// <summary>
			/// Size is the result's image size when it has an image, else the defaults; a null
			/// result gets the defaults.
			/// </summary>
			public ImageSnapshot(ValueRendererResult result, int defaultWidth, int defaultHeight)
			{
				this.result = result;
				this.Size = result?.HasImage == true
					? result.ImageSize
					: new Size(defaultWidth, defaultHeight);
			}
			
			public Size Size { get; }

			/// <summary>
			/// This method can be run on any thread. It doesn't matter which thread it is run on.
			/// </summary>
			public SfImage CreateImage(Box box)
			{
				return AsyncValueRendererResult.GetResultImage(result, box, Size.Width, Size.Height);
			}
		}
	}
}
