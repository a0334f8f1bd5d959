/*
 * Carries a message's text, font and an error flag, built only through two factories: Styled keeps
 * the caller's font, while Error uses the default font and sets the flag. DrawPlotMessages lays a
 * list of messages out in two passes. The first pass measures each message with its own font, and
 * the second draws them stacked and centered inside the clip rectangle.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	internal class PlotMessage
	{
		private PlotMessage(string text, SfFont font, bool isError)
		{
			Text = text;
			Font = font;
			IsError = isError;
		}

		public string Text { get; private set; }

		public SfFont Font { get; private set; }

		public bool IsError { get; private set; }

		internal static PlotMessage Styled(string message, SfFont font)
		{
			return new PlotMessage(message, font, false);
		}

		internal static PlotMessage Error(string error)
		{
			return new PlotMessage(error, FontGlobals.DefaultFont, true);
		}

		internal static void DrawPlotMessages(IList<PlotMessage> plotMessages, RenderContext ctx, RectangleF clipRectangle, Box containerBox)
		{
			using (ctx.UseClip(clipRectangle))
			using (ctx.UseNewStringFormat(true))
			{
				ctx.StringFormat.Alignment = Elteno.Dxp.Drawing.Enums.SfStringAlignment.Center;
				ctx.StringFormat.LineAlignment = Elteno.Dxp.Drawing.Enums.SfStringAlignment.Center;
				// Each message is measured against the height left after the ones before it, so
				// later messages get less room.
				SizeF remainingSize = new SizeF(clipRectangle.Size);
				var sizes = new List<SizeF>();
				foreach (PlotMessage plotMessage in plotMessages)
				{
					using (ctx.UseFont(plotMessage.Font))
					{
						SizeF size = ctx.MeasureString(plotMessage.Text, remainingSize, 0f);
						remainingSize.Height -= size.Height;
						sizes.Add(size);
					}
				}

				// index pairs each message with its size from the first pass, since both loops
				// walk the list in the same order. With a clip from 0 to 100 and heights 20 and
				// 30, top starts at 25, so the block spans 25 to 75.
				int index = 0;
				// Shift so that the text is vertically centered.
				float top = (clipRectangle.Top + clipRectangle.Bottom) / 2 - sizes.Sum(size => size.Height) / 2;
				foreach (PlotMessage plotMessage in plotMessages)
				{
					using (ctx.UseFont(plotMessage.Font))
					{
						SizeF size = sizes[index];
						// The text takes the container box's color when a box is given, and the
						// default text color otherwise.
						ctx.DrawString(containerBox != null ? containerBox.Color : GlobalColors.DefaultTextColor, plotMessage.Text, new RectangleF(clipRectangle.Left, top, clipRectangle.Width, size.Height));
						top += size.Height;
						index++;
					}
				}
			}
		}
	}
}
