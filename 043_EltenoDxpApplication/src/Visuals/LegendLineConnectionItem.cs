/*
 * Describes a line chart's connection as legend text. When exporting, it writes a title, a
 * "connect by" axis and an "order by" axis as lines of text, and reports a matching height for
 * layout. For any other purpose it reports zero height and draws nothing. The line connection is
 * set through Init after construction and is not persisted, so Init must run before rendering,
 * measuring or any HasContent query, because those read its axes directly. HasContent is true when
 * either axis has a plot expression, and it is recomputed when either axis's PlotExpression
 * changes.
 */
using System;
using Elteno.Dxp.Internal;
using System.Drawing;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Legend item for line connections.
	/// </summary>
	[PersistenceVersion(2, 0)]
	[Serializable]
	[ApiVersion("2.0")]
	public sealed class LegendLineConnectionItem : LegendItem
	{
		/// <summary>
		/// Not serialized, so after deserialization this stays null until Init is called again.
		/// </summary>
		[NonSerialized]
		private LineConnection lineConnection;

		/// <summary>
		/// Used by chart viewer when setting up a legend from persistence.
		/// </summary>
		internal LegendLineConnectionItem(bool visible)
			: base(visible)
		{
		}

		/// <summary>
		/// Sets a chart-viewer-specific line connection instance for this item.
		/// </summary>
		/// <param name="lineConnection">Line connection instance.</param>
		internal void Init(LineConnection lineConnection)
		{
			this.lineConnection = lineConnection;
		}

		/// <summary>
		/// Title of this legend item.
		/// </summary>
		public override string Title
		{
			get
			{
				return Properties.Resources.LegendLineConnectionTitle;
			}
		}

		/// <summary>
		/// Legend item for line connections.
		/// </summary>
		internal LineConnection LineConnection
		{
			get
			{
                return this.lineConnection;
			}
		}

		#region Render

		/// <summary>
		/// Width comes from proposedSize unchanged and only the height is computed; for example, a
		/// proposed 200x400 outside export gives 200x0.
		/// </summary>
		internal override Size OnGetPreferredSize(LegendViewContext viewContext, SfGraphics graphics, Size proposedSize, RenderPurpose purpose, Box itemBox)
		{
			int height = 0;

			if (purpose == RenderPurpose.Export)
			{
				height = GetHeight(this, graphics);
			}

			Size size = proposedSize;
			size.Height = height;
			return size;
		}

		internal override void OnRender(LegendViewContext viewContext, SfGraphics graphics, Rectangle bounds, RenderPurpose purpose, Box itemBox)
		{
			if (purpose == RenderPurpose.Export)
			{
				LegendLineConnectionItem legendLineConnectionItem = this;
				DataTable dataTable = legendLineConnectionItem.Context.GetService<VisualizationData>().DataTableReference;
				SfFont font = legendLineConnectionItem.GetFontInternal();

				int yOffset = bounds.Top;
				using (SfBrush textBrush = new SfSolidBrush(itemBox.Color.ToColor()))
				{
					// Shrinks the bounds by one pixel on the left and on the right, so every line
					// of text is drawn slightly inside the item's border.
					bounds.Inflate(-1, 0);

					CategoricalAxisBase connectionAxis = legendLineConnectionItem.lineConnection.ConnectionAxis;
					ContinuousAxisBase orderAxis = legendLineConnectionItem.lineConnection.OrderAxis;

					// The connection axis is skipped when its expression is empty or is just the
					// single default column-names level.
					bool renderConnectionAxis = !connectionAxis.PlotExpression.IsEmpty
						&& !connectionAxis.PlotExpression.IsSingleDefaultColumnNamesLevel;

					bool renderOrderAxis = !orderAxis.PlotExpression.IsEmpty;

					// The title is drawn only when ShowTitle is set and at least one axis line
					// follows it.
					if ((renderConnectionAxis || renderOrderAxis) && ShowTitle)
					{
						string caption = Properties.Resources.LegendLineConnectionTitle;
						SizeF titleSize = graphics.MeasureString(caption, font);
						graphics.DrawString(caption, font, textBrush, new RectangleF(bounds.Left, yOffset, bounds.Width, titleSize.Height));
						yOffset += ((int)(titleSize.Height + 0.5f));
					}

					if (renderConnectionAxis)
					{
						string caption = Properties.Resources.LegendLineConnectionConnectByTitle;
						// RenderAxis draws the caption and then the axis display string, and
						// returns the y position below both, so the order axis starts where this
						// one ends.
						yOffset = RenderAxis(connectionAxis, dataTable, caption, graphics, font, textBrush, bounds, yOffset);
					}

					if (renderOrderAxis)
					{
						string caption = Properties.Resources.LegendLineConnectionOrderByTitle;
						// The returned offset is not kept, because nothing is drawn after the
						// order axis.
						RenderAxis(orderAxis, dataTable, caption, graphics, font, textBrush, bounds, yOffset);
					}
				}
			}
		}

		#endregion
		#region Service members

		/// <summary>
		/// Returns an object that implements the requested service, or <code>null</code> if
		/// this document node does not implement the requested service.
		/// </summary>
		/// <param name="serviceType">The service requested.</param>
		/// <returns>
		/// An object that implements the requested service, or <code>null</code> if
		/// this document node does not implement the requested service.
		/// </returns>
		protected override object GetService(Type serviceType)
		{
			// Answers LineConnection service requests with the stored connection, which is null
			// until Init has been called.
			if (serviceType == typeof(LineConnection))
			{
                return this.lineConnection;
			}

			return base.GetService(serviceType);
		}
		#endregion

		/// <summary>
		/// Adds the height of the title line only when at least one axis contributes height, so an
		/// item with no axis expressions measures zero.
		/// </summary>
		private static int GetHeight(LegendLineConnectionItem legendLineConnectionItem, SfGraphics graphics)
		{
			int height = 0;

			SfFont font = legendLineConnectionItem.GetFontInternal();

			// Each text line is rounded to the nearest pixel by adding 0.5 and truncating; for
			// example, a measured height of 13.6 becomes 14 and 13.4 becomes 13.
			height += GetConnectionAxisHeight(legendLineConnectionItem, graphics, font);
			height += GetOrderAxisHeight(legendLineConnectionItem, graphics, font);

			if (height > 0)
			{
				string caption = Properties.Resources.LegendLineConnectionTitle;
				SizeF titleSize = graphics.MeasureString(caption, font);
				height += ((int)(titleSize.Height + 0.5f));
			}

			return height;
		}

		private static int GetConnectionAxisHeight(LegendLineConnectionItem legendLineConnectionItem, SfGraphics graphics, SfFont font)
		{
			int height = 0;

			CategoricalAxisBase connectionAxis = legendLineConnectionItem.lineConnection.ConnectionAxis;
			if (!connectionAxis.PlotExpression.IsEmpty && !connectionAxis.PlotExpression.IsSingleDefaultColumnNamesLevel)
			{
				// Measures the caption line and then the axis display string, matching the two
				// lines that RenderAxis draws for this axis.
				string caption = Localization.Format(Properties.Resources.LegendLineConnectionConnectByTitle, legendLineConnectionItem.Title);
				SizeF captionSize = graphics.MeasureString(caption, font);
				height += ((int)(captionSize.Height + 0.5f));

				DataTable dataTable = legendLineConnectionItem.Context.GetService<VisualizationData>().DataTableReference;
				caption = connectionAxis.PlotExpression.GetDisplayString(dataTable);
				captionSize = graphics.MeasureString(caption, font);
				height += ((int)(captionSize.Height + 0.5f));
			}

			return height;
		}

		private static int GetOrderAxisHeight(LegendLineConnectionItem legendLineConnectionItem, SfGraphics graphics, SfFont font)
		{
			int height = 0;

			ContinuousAxisBase orderAxis = legendLineConnectionItem.lineConnection.OrderAxis;
			if (!orderAxis.PlotExpression.IsEmpty)
			{
				// Same two-line measurement as for the connection axis, but it applies whenever
				// the order expression is non-empty.
				string caption = Localization.Format(Properties.Resources.LegendLineConnectionOrderByTitle, legendLineConnectionItem.Title);
				SizeF captionSize = graphics.MeasureString(caption, font);
				height += ((int)(captionSize.Height + 0.5f));

				DataTable dataTable = legendLineConnectionItem.Context.GetService<VisualizationData>().DataTableReference;
				caption = orderAxis.PlotExpression.GetDisplayString(dataTable);
				captionSize = graphics.MeasureString(caption, font);
				height += ((int)(captionSize.Height + 0.5f));
			}

			return height;
		}

		#region Persistence

		LegendLineConnectionItem(SerializationInfo info, StreamingContext context) : base(info, context)
		{


		}

		/// <summary>
		/// Used to preserve the user options in persistent storage.
		/// </summary>
		/// <param name="info">SerializationInfo to populate with data.</param>
		/// <param name="context">Context for the serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
		}

		#endregion

		internal override bool GetHasContentCore()
		{
			// True when either axis has a non-empty plot expression; the trigger below keeps this
			// value current.
			return !this.lineConnection.ConnectionAxis.PlotExpression.IsEmpty || !this.lineConnection.OrderAxis.PlotExpression.IsEmpty;
		}

		internal override Trigger GetHasContentTriggerCore()
		{
			// Fires when the PlotExpression of either axis changes, so the runtime HasContent
			// property is recomputed from GetHasContentCore.
			return Trigger.CreateCompositeTrigger(
				Trigger.CreatePropertyTrigger(this.lineConnection.ConnectionAxis, Axis.PropertyNames.PlotExpression),
				Trigger.CreatePropertyTrigger(this.lineConnection.OrderAxis, Axis.PropertyNames.PlotExpression)
					  );
		}
	}
}
