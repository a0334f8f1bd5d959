/*
 * Holds the tick values of a continuous scale, turns them into positioned and labelled ticks, and
 * draws them. The GetRenderableScale overloads pick a font and a string measurer, then pass to the
 * overload that takes a Func. That overload maps each tick to device coordinates, skips ticks
 * outside the range widened by the margins, and formats labels for ticks that are not preset. It
 * then sorts the ticks by position and fits their labels into slots that do not overlap.
 * RenderScale draws the result: tick marks and label rectangles built from the stored width and
 * offset. Label text is written onto the shared Tick objects, so GetRenderableScale must run
 * before RenderScale or ToString can show labels.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Drawing.Enums;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Framework.Utilities;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.Components
{
	/// <summary>
	/// Encapsulates a list of ticks for a scale. Responsible for calculating output for a scale.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class ContinuousTickList
	{
		/// <summary>
		/// Holds a tick value, an optional display value and a label. Only the constructor that
		/// takes a label marks the tick as preset, and that locks Label against later assignment.
		/// </summary>
		public class Tick // can't be internal since it's used in public methods in a public class
		{
			private readonly bool preset;
			private readonly double value;
			/// <summary>
			/// Set only by the value/displayValue constructor. When it is null, DisplayValue falls
			/// back to value.
			/// </summary>
			private readonly double? displayValue;
			private string label;

			public Tick(double value)
			{
				this.value = value;
			}

			public Tick(double value, string label)
			{
				this.value = value;
				this.label = label;
				this.preset = true;
			}

			public Tick(double value, double displayValue)
			{
				this.value = value;
				this.displayValue = displayValue;
			}

			public double Value
			{
				get
				{
					return this.value;
				}
			}

			public double DisplayValue
			{
				get
				{
					return this.displayValue.HasValue ? this.displayValue.Value : this.value;
				}
			}

			/// <summary>
			/// Stays null for ticks that are not preset until GetRenderableScale formats them.
			/// Setting it on a preset tick throws InvalidOperationException, which is why
			/// GetRenderableScale only assigns labels to ticks that are not preset.
			/// </summary>
			public string Label
			{
				get
				{
					return this.label;
				}
				set
				{
					if (this.preset)
					{
						throw new InvalidOperationException();
					}
					this.label = value;
				}
			}

			public bool IsPreset
			{
				get
				{
					return this.preset;
				}
			}
		}

		/// <summary>
		/// Flags are combined with |=, so a single tick can carry both LabelOffCenter and
		/// LabelTruncated.
		/// </summary>
		[Flags]
		internal enum TickBenchmarkInfo
		{
			None = 0,
			LabelOffCenter = 0x0001,
			LabelTruncated = 0x0002,
		}

		/// <summary>
		/// Layout state for one tick during label placement. Sizes are kept as parallel (along the
		/// axis) and orthogonal (across the axis) rather than as width and height.
		/// </summary>
		internal class RenderableTick
		{
			private Tick tick;
			private float position;
			private TickBenchmarkInfo benchmarkInformation;
			private bool labelPlaced;
			private float orthogonalWidth;
			private float parallelWidth;
			private bool parallel;
			private RangeF range;
			private float labelWidth;
			private float labelOffset;
			private bool marked;

			/// <summary>
			/// With parallel labels the measured width runs along the axis; otherwise the height
			/// does. For example, a 40x12 label gives parallel 40 and orthogonal 12 when parallel,
			/// and parallel 12 and orthogonal 40 when not.
			/// </summary>
			internal RenderableTick(Tick tick, float position, SizeF labelSize, bool parallel)
			{
				this.tick = tick;
				this.position = position;
				this.labelPlaced = false;
				if (parallel)
				{
					this.parallelWidth = labelSize.Width;
					this.orthogonalWidth = labelSize.Height;
				}
				else
				{
					this.parallelWidth = labelSize.Height;
					this.orthogonalWidth = labelSize.Width;
				}
				this.parallel = parallel;
			}


			public override string ToString()
			{
				return Localization.FormatInvariant("Position: {0}, Label: {1}", this.position, this.tick.Label);
			}

			/// <summary>
			/// The slot along the axis that the label may occupy. It is first bounded by the
			/// midpoints to the neighbouring ticks, then narrowed or widened while labels are
			/// placed.
			/// </summary>
			public RangeF Range
			{
				get
				{
					return this.range;
				}
				set
				{
					this.range = value;
				}
			}

			public float ParallelWidth
			{
				get { return this.parallelWidth; }
			}

			public float OrthogonalWidth
			{
				get { return this.orthogonalWidth; }
				set { this.orthogonalWidth = value; }
			}

			public bool ParallelLabel
			{
				get { return this.parallel; }
			}

			public Tick Tick
			{
				get { return this.tick; }
			}

			public float Position
			{
				get { return this.position; }
			}

			public bool Marked
			{
				get
				{
					return this.marked;
				}
				set
				{
					this.marked = value;
				}
			}

			/// <summary>
			/// Overwrites parallelWidth with the granted width, so ParallelWidth reports the placed
			/// width from then on. The offset is the tick position minus the slot midpoint; any
			/// nonzero offset sets LabelOffCenter.
			/// </summary>
			public void PlaceLabel(float width, float offset)
			{
				this.labelWidth = width;
				this.parallelWidth = width;
				this.labelOffset = offset;
				this.labelPlaced = true;
				if (!FloatingPoint.AlmostEqual(offset, 0))
				{
					this.BenchmarkInformation |= TickBenchmarkInfo.LabelOffCenter;
				}
			}

			public float LabelWidth
			{
				get { return this.labelWidth; }
			}

			public float LabelOffset
			{
				get { return this.labelOffset; }
			}

			public bool LabelPlaced
			{
				get { return this.labelPlaced; }
			}

			internal TickBenchmarkInfo BenchmarkInformation
			{
				get
				{
					return this.benchmarkInformation;
				}
				set
				{
					this.benchmarkInformation = value;
				}
			}
		}

		/// <summary>
		/// Couples the placed ticks with the scale settings and the orthogonal span that
		/// RenderScale uses to position tick marks and labels.
		/// </summary>
		public class RenderableScale // can't be internal since it's used in public methods in a public class
		{
			private IList<RenderableTick> scaleTicks;
			private IScale scale;
			private float span;

			internal RenderableScale(float span, List<RenderableTick> scaleTicks, IScale scale)
			{
				// The read-only wrapper stops the list from being changed, but the RenderableTick
				// objects in it can still be modified.
				this.scaleTicks = scaleTicks.AsReadOnly();
				this.scale = scale;
				this.span = span;
			}

			internal IList<RenderableTick> Ticks
			{
				get
				{
					return this.scaleTicks;
				}
			}

			/// <summary>
			/// Maps each tick value to a device coordinate, producing the list that the static
			/// RenderGridlines overload accepts.
			/// </summary>
			internal List<float> GetTickList(DeviceMapper deviceMapper)
			{
				List<float> tickListData = new List<float>();
				foreach (RenderableTick renderableTick in scaleTicks)
				{
					tickListData.Add(deviceMapper.MapToDevice(renderableTick.Tick.Value));
				}
				return tickListData;
			}

			/// <summary>
			/// Draws tick marks and placed labels, and returns the rectangle and text of each label
			/// that was actually drawn.
			/// </summary>
			internal IList<RenderedLabel> RenderScale(RenderContext ctx, Box box, DeviceMapper deviceMapper, PointF offset)
			{
				bool showLabels = this.scale.ShowLabels;
				bool horizontal = this.scale.IsHorizontal;
				Alignment alignment = this.scale.Alignment;
				LabelOrientation orientation = this.scale.LabelOrientation;

				IList<RenderedLabel> renderedLabelData = new List<RenderedLabel>(showLabels ? Ticks.Count : 0);
				// The scale's own font is used when there is no box or when the scale has a
				// non-null FontInfo; otherwise the box's cached font is used.
				var font = box == null || (scale.FontInfo.HasValue && !scale.FontInfo.Value.IsNull) ? scale.Font : box.CreateCachedFont();
				using (ctx.UseFont(font))
				{
					float minScreenPos = Math.Min(deviceMapper.DeviceRange.Low, deviceMapper.DeviceRange.High), maxScreenPos = Math.Max(deviceMapper.DeviceRange.Low, deviceMapper.DeviceRange.High) - 1;
					float posForTicks = 0;
					float posForLabels = 0;
					float tickSize = this.scale.TickMarkSize;
					// For Bottom and Right, ticks start at the offset and labels start beyond the
					// tick mark. For Left and Top, ticks end at offset plus span, and labels grow
					// outward from the tick start. For example, Left with offset.X 10, span 60 and
					// tick size 5 draws ticks from 65 to 70, and each label's right edge sits at
					// 65.
					switch (alignment)
					{
						case Alignment.Bottom:
							posForTicks = offset.Y;
							posForLabels = offset.Y + tickSize;
							break;
						case Alignment.Left:
							posForTicks = offset.X + span - this.scale.TickMarkSize;
							posForLabels = posForTicks;
							break;
						case Alignment.Top:
							posForTicks = offset.Y + span - this.scale.TickMarkSize;
							posForLabels = posForTicks;
							break;
						case Alignment.Right:
							posForTicks = offset.X;
							posForLabels = offset.X + tickSize;
							break;
					}

					// Computed once before the loop. When any tick is marked, the labels of
					// unmarked ticks are drawn with reduced alpha.
					bool aMarkExists = scaleTicks.Any(tick => tick.Marked);
					var shape = box != null && box.Name.Equals("scale-area") ? new Styles.Shape(ContainmentModel.ScaleTick, box) : null; //Scale-area roles have same name as the tick roles
					ColorInfo color = box != null ? box.Color : ColorInfo.Black;
					// When tickPen is null, tick marks and the outlines of marked labels are
					// skipped, but labels are still drawn.
					using (var tickPen = shape != null ? shape.CreateStrokePen() : new SfPen(color.ToColor()))
					{
						foreach (RenderableTick tick in scaleTicks)
						{
							float pos = deviceMapper.MapToDevice(tick.Tick.Value);
							if (tickPen != null)
							{
								if (horizontal)
								{
									ctx.DrawLine(tickPen, pos, posForTicks, pos, posForTicks + tickSize);
								}
								else
								{
									ctx.DrawLine(tickPen, posForTicks, pos, posForTicks + tickSize, pos);
								}
							}
							minScreenPos = Math.Min(minScreenPos, pos);
							maxScreenPos = Math.Max(maxScreenPos, pos);
							// A label is drawn only if it is non-empty and was given a width
							// during placement; unplaced labels keep LabelWidth 0.
							if (showLabels && tick.Tick.Label.Length != 0 && tick.LabelWidth != 0)
							{
								RectangleF label = RectangleF.Empty;
								// The rectangle is centred on pos and then shifted by LabelOffset.
								// For example, pos 100, LabelWidth 30 and offset 5 give x = 100 -
								// 15 - 5 = 80, spanning 80 to 110, which puts the slot midpoint at
								// 95.
								if (alignment == Alignment.Bottom)
								{
									label = new RectangleF(pos - tick.LabelWidth / 2 - tick.LabelOffset, posForLabels, tick.ParallelWidth, tick.OrthogonalWidth);
								}
								else if (alignment == Alignment.Left)
								{
									label = new RectangleF(posForLabels - tick.OrthogonalWidth, pos - tick.LabelWidth / 2 - tick.LabelOffset, tick.OrthogonalWidth, tick.ParallelWidth);
								}
								else if (alignment == Alignment.Top)
								{
									label = new RectangleF(pos - tick.LabelWidth / 2 - tick.LabelOffset, posForLabels - tick.OrthogonalWidth, tick.ParallelWidth, tick.OrthogonalWidth);
								}
								else if (alignment == Alignment.Right)
								{
									label = new RectangleF(posForLabels, pos - tick.LabelWidth / 2 - tick.LabelOffset, tick.OrthogonalWidth, tick.ParallelWidth);
								}

								ColorInfo tickColor = color;
								// A marked label gets a filled background, with the colour
								// interpolated between the tick colour and the background colour
								// by 241/255. It is later outlined with the tick pen.
								if (tick.Marked)
								{
									var backgroundColor = box == null ? ColorInfo.White : box.GetBackgroundColorInHierarchy();
									ctx.FillRectangle(ColorInfo.Interpolate(tickColor, backgroundColor, 241 / 255.0), label);
								}
								else if (aMarkExists)
								{
									tickColor = new ColorInfo(tickColor.R, tickColor.G, tickColor.B, 217 / 255f);
								}

								// Vertical orientation draws the label with DrawVerticalString in
								// the same rectangle.
								if (orientation == LabelOrientation.Horizontal)
								{
									ctx.DrawString(tickColor, tick.Tick.Label, label);
								}
								else
								{
									ctx.DrawVerticalString(tickColor, tick.Tick.Label, label, true);
								}

								if (tickPen != null && tick.Marked)
								{
									ctx.DrawRectangle(tickPen, label);
								}

								renderedLabelData.Add(new RenderedLabel(label, tick.Tick.Label));
							}
						}
					}
				}
				return renderedLabelData;
			}
		}

		/// <summary>
		/// The Tick objects here are shared with the RenderableTicks built from them, so the labels
		/// set during layout persist on this list.
		/// </summary>
		private readonly List<Tick> ticks;

		public ContinuousTickList()
		{
			this.ticks = new List<Tick>();
		}

		public ContinuousTickList(double tick)
			: this()
		{
			this.ticks.Add(new Tick(tick));
		}

		public ContinuousTickList(Tick tick)
			: this()
		{
			this.ticks.Add(tick);
		}

		/// <summary>
		/// Produces count evenly spaced ticks; a count of zero or less gives an empty list. For
		/// example, start 0, step 2.5 and count 3 give 0, 2.5 and 5.
		/// </summary>
		public ContinuousTickList(double start, double step, int count)
			: this()
		{
			for (int i = 0; i < count; i++)
			{
				this.ticks.Add(new Tick(start + (i * step)));
			}
		}


		/// <summary>
		/// i * step is computed in long arithmetic before the sum becomes a double tick value. For
		/// example, start 10, step 5 and count 3 give 10, 15 and 20.
		/// </summary>
		public ContinuousTickList(long start, long step, int count)
			: this()
		{
			for (int i = 0; i < count; i++)
			{
				this.ticks.Add(new Tick(start + (i * step)));
			}
		}

		/// <summary>
		/// Copies the references into a new list, so the Tick objects stay shared with the caller.
		/// </summary>
		public ContinuousTickList(List<Tick> ticks)
			: this()
		{
			this.ticks.AddRange(ticks);
		}

		internal IList<Tick> Ticks
		{
			get
			{
				return this.ticks;
			}
		}

		/// <summary>
		/// Joins the labels and removes the trailing separator; for example, labels "0" and "5"
		/// give "{ 0, 5 }". A null label adds nothing before its comma.
		/// </summary>
		public override string ToString()
		{
			if (this.Ticks.Count <= 0)
			{
				return "{ Empty }";
			}
			else
			{
				System.Text.StringBuilder sb = new System.Text.StringBuilder();
				sb.Append("{ ");
				foreach (Tick t in this.Ticks)
				{
					sb.Append(t.Label);
					sb.Append(", ");
				}
				sb.Remove(sb.Length - 2, 2);
				sb.Append(" }");
				return sb.ToString();
			}
		}

		/// <summary>
		/// Nulls sort before any tick; otherwise the order is ascending device position.
		/// </summary>
		private static int CompareRenderableTicksByPosition(RenderableTick x, RenderableTick y)
		{
			if (x == null && y == null)
			{
				return 0;
			}
			if (x == null)
			{
				return -1;
			}
			if (y == null)
			{
				return 1;
			}
			return x.Position.CompareTo(y.Position);
		}

		/// <summary>
		/// Estimates the space a scale needs across its axis. It is 0 when labels are hidden. With
		/// parallel labels it is font height + tick size + 2 (for example, 12 + 5 + 2 = 19).
		/// Otherwise it is the measured width of the sample string "50000.00" + tick size + 4.
		/// </summary>
		internal static float GetPreferredSpan(RenderContext ctx, IScale scale)
		{
			if (!scale.ShowLabels)
			{
				return 0;
			}

			var extent = ctx.FontHeight;
			float desiredSpan;
			if (scale.ParallelLabels)
			{
				desiredSpan = extent + scale.TickMarkSize + 2.0f;
			}
			else
			{
				desiredSpan = ctx.MeasureString("50000.00", 0).Width + scale.TickMarkSize + 4.0f;
			}

			return desiredSpan;
		}

		/// <summary>
		/// Unpacks the settings and passes them on, handing the same object in as the IScale as
		/// well.
		/// </summary>
		internal RenderableScale GetRenderableScale(RenderContext ctx, INumericValueFormatter valueFormatter, DeviceMapper deviceMapper, ScaleRenderSettings scaleRenderSettings, CategoryKey key, DrawArea drawArea)
		{
			var scaleIsHorizontal = scaleRenderSettings.IsHorizontal;
			var scaleModel = scaleRenderSettings.Model;
			var scaleParallelLabels = scaleRenderSettings.ParallelLabels;
			return GetRenderableScale(ctx, valueFormatter, deviceMapper, (IScale)scaleRenderSettings, scaleIsHorizontal, scaleModel, scaleParallelLabels, key, drawArea);
		}

		/// <summary>
		/// Measures with the caller's context while the chosen font is active; the font scope ends
		/// once layout returns.
		/// </summary>
		internal RenderableScale GetRenderableScale(RenderContext ctx, INumericValueFormatter valueFormatter, DeviceMapper deviceMapper, IScale scale, bool scaleIsHorizontal, ScaleModel scaleModel, bool scaleParallelLabels, CategoryKey key, DrawArea drawArea)
		{
			var font = drawArea.Box == null || (scale.FontInfo.HasValue && !scale.FontInfo.Value.IsNull) ? scale.Font : drawArea.Box.CreateCachedFont();
			using (ctx.UseFont(font))
			{
				return GetRenderableScale(s => ctx.MeasureString(s, 0), valueFormatter, deviceMapper, scale, scaleIsHorizontal, scaleModel, scaleParallelLabels, key, drawArea);
			}
		}

		/// <summary>
		/// With no context available, builds a 1x1 bitmap and graphics only to measure strings, and
		/// disposes of them after layout.
		/// </summary>
		internal RenderableScale GetRenderableScale(INumericValueFormatter valueFormatter, DeviceMapper deviceMapper, IScale scale, bool scaleIsHorizontal, ScaleModel scaleModel, bool scaleParallelLabels, CategoryKey key, DrawArea drawArea)
		{
			var font = drawArea.Box == null || (scale.FontInfo.HasValue && !scale.FontInfo.Value.IsNull) ? scale.Font : drawArea.Box.CreateCachedFont();
			using (Elteno.Dxp.Drawing.SfBitmap image = new Elteno.Dxp.Drawing.SfBitmap(1, 1))
			using (Elteno.Dxp.Drawing.SfGraphics graphics = Elteno.Dxp.Drawing.SfGraphics.FromImage(image))
			using (var renderContext = new RenderContext(graphics, false, RectangleF.Empty, font, RenderPurpose.Display))
			{
				return GetRenderableScale(s => renderContext.MeasureString(s, 0), valueFormatter, deviceMapper, scale, scaleIsHorizontal, scaleModel, scaleParallelLabels, key, drawArea);
			}
		}

		internal RenderableScale GetRenderableScale(Func<string, SizeF> measureString, INumericValueFormatter valueFormatter, DeviceMapper deviceMapper, IScale scale, bool scaleIsHorizontal, ScaleModel scaleModel, bool scaleParallelLabels, CategoryKey key, DrawArea drawArea)
		{
			var margins						= drawArea.Margins;
			var extendedMargins				= drawArea.ExtendedMargins;
			var orthogonalScale				= scaleIsHorizontal ? drawArea.OuterBounds.Size.Height : drawArea.OuterBounds.Size.Width;
			var deviceRange					= deviceMapper.DeviceRange;
			var invertedDeviceRange			= deviceRange.Low > deviceRange.High;
			// Widens the device range by the margins at both ends, respecting direction. For
			// example, horizontal Low 0, High 200, Left 10 and Right 20 give -10 to 220. Ticks
			// mapped outside this range are dropped entirely, not just their labels.
			var totalDeviceRange			= !scaleIsHorizontal ? invertedDeviceRange ? new RangeF(deviceRange.High - margins.Top, deviceRange.Low + margins.Bottom) 
																						: new RangeF(deviceRange.High + margins.Top,	deviceRange.Low - margins.Bottom)
																  : invertedDeviceRange ? new RangeF(deviceRange.Low + margins.Left,  deviceRange.High - margins.Right)
																						: new RangeF(deviceRange.Low - margins.Left,  deviceRange.High + margins.Right); 
			var renderableTicks				= new List<RenderableTick>();

			// The formatter is null for Percent scales and for any value formatter that is not a
			// ContinuousRowMapper; GetFormattedValue then receives null.
			IDataFormatter scaleFormatter = null;
			if (scaleModel != ScaleModel.Percent)
			{
				var continuousRowMapper = valueFormatter as ContinuousRowMapper;
				if(continuousRowMapper != null)
					scaleFormatter = scale.Formatting.GetFormatter(continuousRowMapper.DataType, key);
			}
			
			foreach (Tick tick in ticks)
			{
				var position = deviceMapper.MapToDevice(tick.Value);

				if (!totalDeviceRange.Contains(position))
					continue;

				// Labels of ticks that are not preset are rebuilt on every call, overwriting any
				// earlier text.
				if (!tick.IsPreset)
				{
					// Percent scales format the raw Value (not DisplayValue) as a percentage with
					// zero decimals.
					if(scaleModel == ScaleModel.Percent)
					{
						var percentFormatter = (NumberFormatter) DataType.Real.CreateLocalizedFormatter();
						percentFormatter.Category = NumberFormatCategory.Percentage;
						percentFormatter.DecimalDigits = 0;
						tick.Label = percentFormatter.Format(tick.Value);
					}
					else
						tick.Label = valueFormatter.GetFormattedValue(tick.DisplayValue, scaleFormatter, scale.DefaultFormatting);
				}

				// The label is measured unrotated; RenderableTick decides which dimension lies
				// along the axis.
				renderableTicks.Add(new RenderableTick(tick, position, measureString(tick.Label), scaleParallelLabels));
			}

			// Sorting is required because each tick's slot is computed from its neighbour's
			// position.
			renderableTicks.Sort(CompareRenderableTicksByPosition);

			if (scale.ShowLabels)
			{
				var minDevicePos      = Math.Min(deviceRange.Low,  deviceRange.High);
				var maxDevicePos      = Math.Max(deviceRange.Low,  deviceRange.High);
				// The label area extends past the device range by both the margins and the
				// extended margins on each side.
				var labelRangeMinimum = scaleIsHorizontal ? minDevicePos - margins.Left - extendedMargins.Left  : minDevicePos - margins.Top   - extendedMargins.Top;
				var labelRangeMaximum = scaleIsHorizontal ? maxDevicePos + margins.Right + extendedMargins.Right : maxDevicePos + margins.Bottom + extendedMargins.Bottom;

				// Each slot runs from the previous boundary to the midpoint with the next tick.
				// For example, positions 10, 50 and 90 with limits 0 and 100 give slots 0-30,
				// 30-70 and 70-100.
				for (int i = 0; i < renderableTicks.Count; i++)
				{
					float maxBoundary = i + 1 < renderableTicks.Count ? ((renderableTicks[i].Position + renderableTicks[i + 1].Position) / 2f) : labelRangeMaximum;
					renderableTicks[i].Range = new RangeF(labelRangeMinimum, maxBoundary);
					labelRangeMinimum = maxBoundary;
				}

				// A label fits across the axis only within the span left over after the tick mark.
				float allowedOrthogonalWidth = orthogonalScale - scale.TickMarkSize;
				bool hasReducedSpaceTicks;
				// Repeats passes until one places nothing. Placing a label moves unplaced
				// neighbours' slot edges to the edges of the placed label, which can widen those
				// slots. For example, slot 30-70 holding a width-20 label at 40-60 widens the slot
				// before it from 0-30 to 0-40, so that neighbour may fit in the next pass. Each
				// tick is placed at most once, so the loop ends.
				do
				{
					hasReducedSpaceTicks = false;

					for (int i = 0; i < renderableTicks.Count; i++)
					{
						RenderableTick tick = renderableTicks[i];
						if (!tick.LabelPlaced && FloatingPoint.GreaterOrEqual(allowedOrthogonalWidth, tick.OrthogonalWidth))
						{
							// A label is placed in this phase only if its whole parallel width
							// fits in its slot.
							if (FloatingPoint.GreaterOrEqual(Math.Abs(tick.Range.Width), tick.ParallelWidth))
							{
								RangeF newRange = OptimalPlacement(tick.Range, tick.Position, tick.ParallelWidth);
								tick.Range = newRange;
								tick.PlaceLabel(Math.Abs(newRange.Width), tick.Position - newRange.Midpoint);
								hasReducedSpaceTicks = true;
								if (i - 1 >= 0 && !renderableTicks[i - 1].LabelPlaced)
								{
									renderableTicks[i - 1].Range = new RangeF(renderableTicks[i - 1].Range.Low, newRange.Low);
								}
								if (i + 1 < renderableTicks.Count && !renderableTicks[i + 1].LabelPlaced)
								{
									renderableTicks[i + 1].Range = new RangeF(newRange.High, renderableTicks[i + 1].Range.High);
								}
							}
						}
					}
				} while (hasReducedSpaceTicks);

				// Fallback for labels still unplaced: each gets its slot's width and is flagged as
				// truncated when its first character fits.
				foreach (RenderableTick tick in renderableTicks.Where(r => !r.LabelPlaced && r.Tick.Label.Length != 0))
				{
					// OptimalPlacement returns the slot unchanged when the label is wider than it,
					// so here the label receives the full slot width.
					if (scaleParallelLabels && FloatingPoint.GreaterOrEqual(allowedOrthogonalWidth, tick.OrthogonalWidth))
					{
						var labelLength		= measureString(tick.Tick.Label[0].ToString()).Width;
						var canFitLabelInRange = FloatingPoint.GreaterOrEqual(Math.Abs(tick.Range.Width), labelLength);
						if (canFitLabelInRange)
						{
							RangeF newRange = OptimalPlacement(tick.Range, tick.Position, tick.ParallelWidth);
							tick.PlaceLabel(newRange.Width, tick.Position - newRange.Midpoint);
							tick.BenchmarkInformation |= TickBenchmarkInfo.LabelTruncated;
						}
					}

					// try harder.
					if (!scaleParallelLabels)
					{
						var hasDefinedRange				= FloatingPoint.GreaterOrEqual(Math.Abs(tick.Range.Width), tick.ParallelWidth);
						if (hasDefinedRange)
						{
							var labelLength				= measureString(tick.Tick.Label[0].ToString()).Width;
							var canFitLabelInOrthogonal	= FloatingPoint.GreaterOrEqual(allowedOrthogonalWidth, labelLength);
							if 	(canFitLabelInOrthogonal)
							{
								RangeF newRange				= OptimalPlacement(tick.Range, tick.Position, tick.ParallelWidth);
								tick.PlaceLabel(Math.Abs(newRange.Width), tick.Position - newRange.Midpoint);
								tick.OrthogonalWidth		= allowedOrthogonalWidth;
								tick.BenchmarkInformation  |= TickBenchmarkInfo.LabelTruncated;
							}
						}
					}
				}
			}

			// The span handed to RenderableScale is the outer bounds' extent across the axis.
			return new RenderableScale(orthogonalScale, renderableTicks, scale);
		}

		/// <summary>
		/// Draws a dotted line at each tick's mapped position with anti-aliasing off, starting one
		/// pixel before the top or left edge.
		/// </summary>
		internal void RenderGridlines(RenderContext ctx, DeviceMapper deviceMapper, RectangleF bounds, bool isHorizontal)
		{
			//can be applied to ticks (bottom axis) or label chains
			using (var pen = new SfPen(GlobalColors.DarkBackground.ToColor()))
			using (ctx.UseAntiAlias(false))
			{
				pen.DashStyle = SfDashStyle.Dot;
				foreach (Tick tick in Ticks)
				{
					float pos = deviceMapper.MapToDevice(tick.Value);
					if (isHorizontal)
					{
						ctx.DrawLine(pen, pos, bounds.Top - 1F, pos, bounds.Bottom);
					}
					else
					{
						ctx.DrawLine(pen, bounds.Left - 1F, pos, bounds.Right, pos);
					}
				}
			}
		}

		/// <summary>
		/// Takes device positions that are already mapped, for example from GetTickList. Lines
		/// start exactly at the bounds edge, and the context's anti-alias setting is left as it is.
		/// </summary>
		internal static void RenderGridlines(RenderContext ctx, List<float> tickList, RectangleF bounds, bool isHorizontal)
		{
			//can be applied to ticks (bottom axis) or label chains
			using (var pen = new SfPen(GlobalColors.DarkBackground.ToColor()))
			{
				pen.DashStyle = SfDashStyle.Dot;
				if (isHorizontal)
				{
					foreach (float t in tickList)
					{
						ctx.DrawLine(pen, t, bounds.Top, t, bounds.Bottom);
					}
				}
				else
				{
					foreach (float t in tickList)
					{
						ctx.DrawLine(pen, bounds.Left, t, bounds.Right, t);
					}
				}
			}
		}

		/// <summary>
		/// Uses only the first two ticks; for example, values 10 and 15 give 5. With fewer than two
		/// ticks it returns 0.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal static double GetStepLength(IList<Tick> ticks)
		{
			if (ticks.Count <= 1)
			{
				return 0;
			}
			return Math.Abs(ticks[0].Value - ticks[1].Value);
		}

		/// <summary>
		/// Centres a label of the given width on the position, shifting it to stay inside the slot,
		/// or returns the slot unchanged when the label is wider. For example, ascending slot 10-50
		/// with position 12 and width 10 gives 10-20. A descending slot gives a descending result;
		/// for example, slot 50-10 with position 48 gives 50-40.
		/// </summary>
		private static RangeF OptimalPlacement(RangeF range, float position, float width)
		{
			if (FloatingPoint.Greater(width, Math.Abs(range.Width)))
			{
				return range;
			}

			if (FloatingPoint.Greater(range.High, range.Low))
			{
				if (FloatingPoint.Less(position - width / 2, range.Low))
				{
					return new RangeF(range.Low, range.Low + width);
				}
				else if (FloatingPoint.Greater(position + width / 2, range.High))
				{
					return new RangeF(range.High - width, range.High);
				}
				else
				{
					return new RangeF(position - width / 2, position + width / 2);
				}
			}
			else
			{
				if (FloatingPoint.Greater(position + width / 2, range.Low))
				{
					return new RangeF(range.Low, range.Low - width);
				}
				else if (FloatingPoint.Less(position - width / 2, range.High))
				{
					return new RangeF(range.High + width, range.High);
				}
				else
				{
					return new RangeF(position + width / 2, position - width / 2);
				}
			}
		}
	}
}
