/*
 * Draws and drives one header-style button that a host control lays out, paints and feeds input
 * to. The button has a gradient background, an optional icon, a centered label, an optional
 * drop-down arrow and an optional slider strip that sets either a bin count or a hierarchy level.
 * Paint recomputes every sub-rectangle from Bounds through Layout. The drawing pass records the
 * slider thumb and hierarchy tick positions, so mouse hit tests use whatever was last painted.
 * Mouse and key handlers change the slider or raise events such as ShowDropMenu, BeginDrag and
 * SliderPositionChanged, and ask the host to repaint; a thumb drag takes mouse capture on
 * mouse-down and reports one position change on mouse-up.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;
using System.Windows.Forms;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// All geometry is in the host's coordinates; only DropDirection.Right lays the button out
	/// vertically, with the text rotated and the slider strip on the left.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DropDownButton
	{
		/// <summary>
		/// Picks the entry of the colors table to use; Highlighted is set while the mouse is over
		/// the button.
		/// </summary>
		internal enum ButtonState
		{
			Normal,
			Highlighted
		}

		/// <summary>
		/// Callback that paints the optional icon into the fixed 9 by 9 rectangle computed by
		/// DrawIcon.
		/// </summary>
		internal delegate void IconPainter(Graphics graphics, Rectangle clipBounds);

		/// <summary>
		/// Only Right is treated as vertical (see IsVertical); Down and Left both use the
		/// horizontal layout.
		/// </summary>
		internal enum DropDownDirection
		{
			Down,
			Right,
			Left
		}

		private static class Constants
		{
			/// <summary>
			/// Distance in percentage points on the 0 to 100 slider scale that one key press or
			/// track click moves the binning slider.
			/// </summary>
			public const float BinStep = 5f;
			public const int Margin = 2;
			public const int SeparatorMargin = 1;
			public const int SeparatorWidth = 1;
			/// <summary>
			/// SliderHeight is the thickness of the slider strip; Layout shifts the button by 3
			/// plus this plus SliderSeparatorHeight to make room for it.
			/// </summary>
			public const int SliderHeight = 4;
			public const int SliderSeparatorHeight = 1;
			public const int SliderThumbHeight = 3;
			public const int SliderThumbWidth = 4;
			public static readonly Color ColorSliderSelected = Color.FromArgb(102, 102, 102);
			public static readonly Color ColorSliderThumbLowerRight = Color.FromArgb(200, 200, 200);
			public static readonly Color ColorSliderThumbOutline = Color.FromArgb(130, 130, 130);
			public static readonly Color ColorSliderThumbUpperLeft = Color.FromArgb(255, 255, 255);
			public static readonly Color ColorSliderUnselected = Color.FromArgb(220, 220, 220);
			public static readonly Size IconSize = new Size(9, 9);
		}

		/// <summary>
		/// Records why the host has mouse capture, so OnMouseMove only drags the slider, and
		/// OnMouseUp only releases capture, after a thumb press.
		/// </summary>
		private enum CaptureReason
		{
			None,
			Slider
		}

		/// <summary>
		/// Shared contract for both slider kinds: each Handle method returns true only when the
		/// position changed, leaving repaint and events to the caller, and DrawSlider returns the
		/// thumb's bounds for later hit testing.
		/// </summary>
		private abstract class Slider
		{
			public abstract bool IsValid { get; }
			public abstract int Position { get; }
			public abstract string Tooltip { get; }

			public abstract RectangleF DrawSlider(Graphics g, Rectangle bounds, bool isVertical);

			public abstract bool HandleKeyLeft();

			public abstract bool HandleKeyRight();

			public abstract bool HandleLeftMouseDown(Point location, Rectangle bounds, bool isVertical);

			public abstract bool HandleLeftMouseMove(Point location, Rectangle bounds, bool isVertical);
		}

		/// <summary>
		/// Maps a bin count of 1 to 1000 onto a 0 to 100 percent track: the first 9 percent is
		/// linear for 1 to 10 bins and the rest is logarithmic up to 1000 bins.
		/// </summary>
		private class BinningSlider : Slider
		{
			private bool showNumberOfBins;
			/// <summary>
			/// A negative count makes the slider invalid, which hides it and disables its input
			/// through HasValidSlider.
			/// </summary>
			private int numberOfBins = -1;

			public BinningSlider(int numberOfBins, bool showNumberOfBins)
			{
				this.numberOfBins = numberOfBins;
				this.showNumberOfBins = showNumberOfBins;
			}

			public override bool IsValid => numberOfBins >= 0;
			public override int Position => numberOfBins;

			public override string Tooltip
			{
				get
				{
					if (showNumberOfBins)
					{
						return Localization.Format(Properties.Resources.AxisSelectorButtonAutobinTooltip, numberOfBins);
					}
					return string.Empty;
				}
			}

			public override RectangleF DrawSlider(Graphics g, Rectangle bounds, bool isVertical)
			{
				if (isVertical)
				{
					return DrawVerticalAutoBinSlider(g, bounds);
				}
				return DrawHorizontalAutoBinSlider(g, bounds);
			}

			public override bool HandleKeyLeft()
			{
				return StepBinningLevel(false);
			}

			public override bool HandleKeyRight()
			{
				return StepBinningLevel(true);
			}

			/// <summary>
			/// Steps one BinStep toward the click: up when the click lies beyond the thumb's
			/// percentage, otherwise down, including a click exactly at the thumb.
			/// </summary>
			public override bool HandleLeftMouseDown(Point location, Rectangle bounds, bool isVertical)
			{
				return StepBinningLevel(ConvertBinCountToPercentage(numberOfBins) <
				                        ConvertSliderPositionToPercentage(location, isVertical, bounds));
			}

			/// <summary>
			/// During a drag the count follows the pointer directly, so it can jump many bins at
			/// once; the conversion already clamps it to 1..1000.
			/// </summary>
			public override bool HandleLeftMouseMove(Point location, Rectangle bounds, bool isVertical)
			{
				int newBinCount = ConvertPercentageToBinCount(ConvertSliderPositionToPercentage(location, isVertical, bounds));
				if (numberOfBins != newBinCount)
				{
					numberOfBins = newBinCount;
					return true;
				}
				return false;
			}

			private static float ConvertBinCountToPercentage(int binCount)
			{
				float result;
				// For counts up to 10 this reduces to binCount - 1, so 1 bin is 0 percent and 10
				// bins is 9 percent.
				if (binCount <= 10)
				{
					result = (int) (9.0*(binCount - 1)/9.0);
				}
				else
				{
					// Above 10 the log scale applies: 100 bins gives (2 - 1) / 2 * 91 + 9 = 54.5,
					// truncated to 54, and 1000 bins gives 100.
					result = (int) ((Math.Log10(binCount) - 1)/2.0*91.0 + 9.0);
				}

				return Math.Max(0f, Math.Min(result, 100f));
			}

			private static int ConvertPercentageToBinCount(float percentage)
			{
				double result;
				// Inverse mapping: up to 9 percent this is percentage + 1, so 4 percent gives 5
				// bins.
				if (percentage <= 9.0)
				{
					result = 9.0*(percentage/9.0) + 1.0;
				}
				else
				{
					// The exponent runs from 1 at 9 percent to 3 at 100 percent; 14 percent gives
					// 10^(2 * 5 / 91 + 1), about 12.9, which the cast below truncates to 12.
					double exponent = 2.0*(percentage - 9.0)/91.0 + 1.0;
					result = Math.Pow(10.0, exponent);
				}

				// Clamps to 1..1000, then truncates toward zero.
				return (int) Math.Max(1.0, Math.Min(result, 1000.0));
			}

			private static float ConvertPercentageToSliderPosition(float percentage, bool isVertical, Rectangle bounds)
			{
				if (isVertical)
				{
					// Vertical tracks grow upward, so 0 percent sits at the bottom edge and 100
					// percent at the top.
					return bounds.Bottom - percentage*bounds.Height/100f;
				}
				return bounds.Left + percentage*bounds.Width/100f;
			}

			private static float ConvertSliderPositionToPercentage(Point point, bool isVertical, Rectangle bounds)
			{
				float percentage;
				if (isVertical)
				{
					// Measured from the bottom to match ConvertPercentageToSliderPosition; a click
					// at the top edge gives 100 percent.
					percentage = (float) (bounds.Bottom - point.Y)/(bounds.Bottom - bounds.Top);
				}
				else
				{
					percentage = (float) (point.X - bounds.Left)/(bounds.Right - bounds.Left);
				}

				return Math.Max(0f, Math.Min(percentage*100f, 100f));
			}

			private RectangleF DrawHorizontalAutoBinSlider(Graphics g, Rectangle rect)
			{
				using (Brush brush = new SolidBrush(Constants.ColorSliderSelected))
				{
					g.FillRectangle(brush, rect);
				}

				// The whole track is filled in one color; only the thumb position shows the count.
				float position =
					ConvertPercentageToSliderPosition(ConvertBinCountToPercentage(numberOfBins), false, rect);

				//Draw triangular cursor.
				return DrawSliderThumb(g, position, rect.Top + rect.Height/2, 0f);
			}

			private RectangleF DrawVerticalAutoBinSlider(Graphics g, Rectangle rect)
			{
				using (Brush brush = new SolidBrush(Constants.ColorSliderSelected))
				{
					g.FillRectangle(brush, rect);
				}

				// The thumb is centered across the strip and rotated by -90 degrees, which turns
				// its downward tip to point right.
				float position =
					ConvertPercentageToSliderPosition(ConvertBinCountToPercentage(numberOfBins), true, rect);

				//Draw triangular cursor.
				return DrawSliderThumb(g, rect.Left + rect.Width/2, position, -90f);
			}

			/// <summary>
			/// Steps in percentage space rather than in bins, so a step covers more bins at the
			/// high end: 10 bins stepped up gives 12, and stepped down (9 - 5 = 4 percent) gives 5.
			/// </summary>
			private bool StepBinningLevel(bool up)
			{
				float percentage = ConvertBinCountToPercentage(numberOfBins);

				if (up)
				{
					percentage += Constants.BinStep;
				}
				else
				{
					percentage -= Constants.BinStep;
				}

				percentage = Math.Max(0f, Math.Min(percentage, 100f));
				int newBinCount = ConvertPercentageToBinCount(percentage);
				// Returns false when the step lands on the same count, which happens at 1 and at
				// 1000 because of the clamping.
				if (numberOfBins != newBinCount)
				{
					numberOfBins = newBinCount;
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Shows one evenly spaced tick per hierarchy level, with the thumb at the current level;
		/// level 0 is at the left end, or at the bottom when vertical.
		/// </summary>
		private class HierarchySlider : Slider
		{
			private readonly IList<string> hierarchyLevelNames;
			/// <summary>
			/// Screen coordinate of each level (x, or y when vertical), written by the draw methods
			/// and read by the mouse handlers, so it holds all zeros until the slider has been
			/// painted.
			/// </summary>
			private readonly int[] hierarchyLevelPositions;
			private int hierarchyLevel;

			public HierarchySlider(int currentLevel, IList<string> hierarchyLevelNames)
			{
				this.hierarchyLevelNames = hierarchyLevelNames;

				// Clamps only from above; a negative level is kept and makes IsValid false.
				hierarchyLevel = Math.Min(this.hierarchyLevelNames.Count - 1, currentLevel);

				hierarchyLevelPositions = new int[this.hierarchyLevelNames.Count];
			}

			public override bool IsValid =>
				hierarchyLevelNames != null && HierarchyLevelCount > 0 && hierarchyLevel >= 0 &&
				hierarchyLevel < HierarchyLevelCount;

			public override int Position => hierarchyLevel;

			public override string Tooltip
			{
				get
				{
					// Builds a breadcrumb of the levels down to the current one; with levels Year,
					// Quarter, Month at level 1 it gives "Year »" and "Quarter" on two lines.
					string[] partialNames = new string[hierarchyLevel + 1];
					for (int i = 0; i <= hierarchyLevel; i++)
					{
						partialNames[i] = hierarchyLevelNames[i];
					}
					return string.Join(" »" + Environment.NewLine, partialNames);
				}
			}

			private int HierarchyLevelCount => hierarchyLevelNames.Count;

			public override RectangleF DrawSlider(Graphics g, Rectangle bounds, bool isVertical)
			{
				if (isVertical)
				{
					return DrawVerticalHierarchySlider(g, bounds);
				}
				return DrawHorizontalHierarchySlider(g, bounds);
			}

			/// <summary>
			/// Left always means one level down, toward level 0, in either orientation.
			/// </summary>
			public override bool HandleKeyLeft()
			{
				if (hierarchyLevel <= 0)
				{
					return false;
				}

				hierarchyLevel--;
				return true;
			}

			public override bool HandleKeyRight()
			{
				if (hierarchyLevel >= HierarchyLevelCount - 1)
				{
					return false;
				}

				hierarchyLevel++;
				return true;
			}

			/// <summary>
			/// A click moves one level toward the pointer, judged against the current level's
			/// painted coordinate; a click exactly on it changes nothing.
			/// </summary>
			public override bool HandleLeftMouseDown(Point location, Rectangle bounds, bool isVertical)
			{
				if (isVertical)
				{
					// Get the mouse position and hierarchy position (coordinates):
					int position = location.Y;

					// Vertically, higher levels are drawn higher up, so a smaller y means moving
					// up a level.
					if (position < hierarchyLevelPositions[hierarchyLevel])
					{
						return HandleKeyRight();
					}
					if (position > hierarchyLevelPositions[hierarchyLevel])
					{
						return HandleKeyLeft();
					}
				}
				else
				{
					// Get the mouse position and hierarchy position (coordinates):
					int position = location.X;

					if (position < hierarchyLevelPositions[hierarchyLevel])
					{
						return HandleKeyLeft();
					}
					if (position > hierarchyLevelPositions[hierarchyLevel])
					{
						return HandleKeyRight();
					}
				}

				return false;
			}

			/// <summary>
			/// A drag snaps to the nearest painted tick, so the level can change by several steps
			/// in one move.
			/// </summary>
			public override bool HandleLeftMouseMove(Point location, Rectangle bounds, bool isVertical)
			{
				int newHierarchyStep = GetClosestHierarchySliderPosition(location, isVertical);
				if (hierarchyLevel != newHierarchyStep)
				{
					hierarchyLevel = newHierarchyStep;
					return true;
				}

				return false;
			}

			private RectangleF DrawHorizontalHierarchySlider(Graphics g, Rectangle rect)
			{
				// Draw background.
				using (Brush brush = new SolidBrush(Constants.ColorSliderSelected))
				{
					g.FillRectangle(brush, rect);
				}

				float positionStep;
				if (HierarchyLevelCount > 1)
				{
					// With 3 levels on a 100 pixel track the step is 50, placing levels at Left,
					// Left + 50 and Left + 100; a single level only uses the left end.
					positionStep = rect.Width/(HierarchyLevelCount - 1f);
				}
				else
				{
					positionStep = rect.Width;
				}
				float position = rect.Left;

				RectangleF thumbArea = RectangleF.Empty;
				// Each pass records level i's coordinate, then draws either the lighter remainder
				// and the thumb for the current level or a white tick, with no tick at the first
				// level's end.
				for (int i = 0; i < HierarchyLevelCount; i++)
				{
					// Truncated to int for the mouse handlers; writing it in the same loop as the
					// drawing keeps the stored positions matching what is shown.
					hierarchyLevelPositions[i] = (int) position;
					if (i == hierarchyLevel)
					{
						// Draw "unselected" part of slider.
						if (i < HierarchyLevelCount - 1)
						{
							// Everything right of the current level is repainted in the lighter
							// color, so the levels already passed keep the darker background.
							using (Brush unselectedBrush = new SolidBrush(Constants.ColorSliderUnselected))
							{
								RectangleF r = new RectangleF(position, rect.Top, rect.Right - position, rect.Height);
								g.FillRectangle(unselectedBrush, r);
							}
						}

						//Draw triangular cursor.
						thumbArea = DrawSliderThumb(g, position, rect.Top + rect.Height/2, 0f);
					}
					else if (i != 0)
					{
						// Draw tick mark.
						g.DrawLine(Pens.White, position, rect.Top, position, rect.Bottom);
					}

					position += positionStep;
				}

				return thumbArea;
			}

			private RectangleF DrawVerticalHierarchySlider(Graphics g, Rectangle rect)
			{
				// Draw background.
				using (Brush brush = new SolidBrush(Constants.ColorSliderSelected))
				{
					g.FillRectangle(brush, rect);
				}

				float positionStep;
				if (HierarchyLevelCount > 1)
				{
					positionStep = rect.Height/(HierarchyLevelCount - 1f);
				}
				else
				{
					positionStep = rect.Height;
				}
				// Vertical levels start at the bottom edge and move up by positionStep, so level 0
				// is at the bottom.
				float position = rect.Bottom;

				RectangleF thumbArea = RectangleF.Empty;
				// Same pass as the horizontal form, but ticks skip the top end (the last level)
				// rather than the first.
				for (int i = 0; i < HierarchyLevelCount; i++)
				{
					hierarchyLevelPositions[i] = (int) position;
					if (i == hierarchyLevel)
					{
						// Draw "unselected" part of slider.
						if (i < HierarchyLevelCount - 1)
						{
							using (Brush unselectedBrush = new SolidBrush(Constants.ColorSliderUnselected))
							{
								// The unselected part is the region above the thumb, from the
								// strip's top down to the current level.
								RectangleF r = new RectangleF(rect.Left, rect.Top, rect.Width, position - rect.Top);
								g.FillRectangle(unselectedBrush, r);
							}
						}

						//Draw triangular cursor.
						thumbArea = DrawSliderThumb(g, rect.Left + rect.Width/2, position, -90f);
					}
					else if (i != HierarchyLevelCount - 1)
					{
						// Draw tick mark.
						g.DrawLine(Pens.White, rect.Left, position, rect.Right, position);
					}

					position -= positionStep;
				}

				return thumbArea;
			}

			/// <summary>
			/// Linear search for the recorded coordinate closest to the pointer; on a tie the lower
			/// level wins because only a strictly smaller distance replaces it, and an empty list
			/// returns -1.
			/// </summary>
			private int GetClosestHierarchySliderPosition(Point point, bool isVertical)
			{
				int position = isVertical ? point.Y : point.X;
				int newHierarchyStep = -1;
				float smallestDifference = float.MaxValue;
				for (int i = 0; i < hierarchyLevelPositions.Length; i++)
				{
					float d = Math.Abs(hierarchyLevelPositions[i] - position);
					if (newHierarchyStep == -1 || d < smallestDifference)
					{
						newHierarchyStep = i;
						smallestDifference = d;
					}
				}

				return newHierarchyStep;
			}
		}

		/// <summary>
		/// Per-state color sets; the constructor fills both keys, so lookups by state always find
		/// an entry.
		/// </summary>
		private readonly IDictionary<ButtonState, Colors> colors;
		private Rectangle arrowArea;
		private Rectangle buttonArea;
		private CaptureReason captureReason;
		private bool displaySlider;
		private IconPainter iconPainter;
		private Rectangle separatorArea;
		private Slider slider;
		private Rectangle sliderArea;
		/// <summary>
		/// Slider position when a thumb drag started, compared on mouse-up so one change event is
		/// raised per drag rather than per move.
		/// </summary>
		private int sliderDragStartPosition;
		/// <summary>
		/// Thumb bounds returned by the last DrawSlider call; empty until the slider has been
		/// painted.
		/// </summary>
		private RectangleF sliderThumbArea;
		private ButtonState state;
		private string text;
		private Rectangle textArea;
		private string tooltip;
		/// <summary>
		/// Text is what gets drawn; UntruncatedText, when set, is preferred for the default
		/// tooltip.
		/// </summary>
		private string untruncatedText;
		private bool arrowVisible = true;
		private bool draggable = true;

		public DropDownButton()
		{
			// Both states start with the same system colors, the light color 1.07 times the face
			// color, and an empty separator color, so hovering changes nothing visible until
			// SetColors is called.
			colors = new Dictionary<ButtonState, Colors>(2);
			colors[ButtonState.Normal] = new Colors(SystemColors.ButtonFace,
				ColorInfo.FromColor(SystemColors.ButtonFace).MakeLightColor(1.07f).ToColor(),
				SystemColors.ControlText, Color.Empty);
			colors[ButtonState.Highlighted] = new Colors(SystemColors.ButtonFace,
				ColorInfo.FromColor(SystemColors.ButtonFace).MakeLightColor(1.07f).ToColor(),
				SystemColors.ControlText, Color.Empty);
		}

		/// <summary>
		/// Each event is raised only when a handler is attached, so for an unsubscribed event the
		/// matching input does nothing.
		/// </summary>
		public event EventHandler BeginDrag;

		public event EventHandler SelectNextColumn;

		public event EventHandler SelectPreviousColumn;

		public event EventHandler ShowContextMenu;

		public event EventHandler ShowDropMenu;

		public event EventHandler SliderDoubleClicked;

		public event EventHandler SliderPositionChanged;

		public event EventHandler TooltipChanged;

		public bool ArrowVisible
		{
			get { return arrowVisible; }
			set { arrowVisible = value; }
		}

		public Rectangle Bounds { get; set; }

		/// <summary>
		/// Shows or hides the slider strip; the strip also needs a valid slider from
		/// DisplayBinningSlider or DisplayHierarchySlider, while Layout reserves its space whenever
		/// this is true.
		/// </summary>
		public bool DisplaySlider
		{
			get { return displaySlider; }
			set
			{
				displaySlider = value;
				Invalidate();
			}
		}

		public bool Draggable
		{
			get { return draggable; }
			set { draggable = value; }
		}

		public DropDownDirection DropDirection { get; set; }

		/// <summary>
		/// Comes from the host and is null without one; GetPreferredSize avoids that case by
		/// returning early when CreateGraphics yields null.
		/// </summary>
		public Font Font
		{
			get
			{
				if (Host == null)
				{
					return null;
				}
				return Host.Font;
			}
		}

		public bool HasFocus { get; private set; }

		public DropDownButtonHost Host { get; set; }

		/// <summary>
		/// Reads the current slider directly, so a slider must first be set up with
		/// DisplayBinningSlider or DisplayHierarchySlider.
		/// </summary>
		public int SliderPosition => slider.Position;

		public object Tag { get; set; }

		public string Text
		{
			get { return text; }
			set { text = value; }
		}

		public string Tooltip => tooltip;

		public string UntruncatedText
		{
			get { return untruncatedText; }
			set { untruncatedText = value; }
		}

		private Color ForegroundColor => colors[state].ForegroundColor;

		/// <summary>
		/// Gate for all slider drawing and input: the strip must be shown, set up and in range.
		/// </summary>
		private bool HasValidSlider => displaySlider && slider != null && slider.IsValid;

		private bool IsVertical => DropDirection == DropDownDirection.Right;

		public Graphics CreateGraphics()
		{
			if (Host != null)
			{
				return Host.CreateGraphics();
			}
			return null;
		}

		/// <summary>
		/// Replaces any previous slider; the strip still appears only while DisplaySlider is true.
		/// </summary>
		public void DisplayBinningSlider(int numberOfBins, bool showNumberOfBins)
		{
			slider = new BinningSlider(numberOfBins, showNumberOfBins);
			Invalidate();
		}

		/// <summary>
		/// Collects each level's display name in order, index 0 first, and passes them to the list
		/// overload.
		/// </summary>
		public void DisplayHierarchySlider(IDataHierarchyMetaData hierarchy, int currentLevel)
		{
			List<string> levelNames = new List<string>();
			for (int i = 0; i < hierarchy.LevelCount; i++)
			{
				levelNames.Add(hierarchy.GetLevelDisplayName(i));
			}
			DisplayHierarchySlider(levelNames, currentLevel);
		}

		public void DisplayHierarchySlider(IList<string> hierarchyLevelNames, int currentLevel)
		{
			slider = new HierarchySlider(currentLevel, hierarchyLevelNames);
			Invalidate();
		}

		/// <summary>
		/// Renders the button into a bitmap of its own size by shifting the origin to Bounds'
		/// top-left, then runs the host owner's drag-drop with that image attached and returns the
		/// resulting effect.
		/// </summary>
		public DragDropEffects DoDragDrop(object data, DragDropEffects allowedEffects)
		{
			Bitmap bitmap = new Bitmap(Bounds.Width, Bounds.Height);
			DragDropEffects result;
			using (Graphics graphics = Graphics.FromImage(bitmap))
			{
				graphics.TranslateTransform(-Bounds.Left, -Bounds.Top);
				Paint(graphics);
			}
			using (DragImage.InitDrag(Host.Owner, bitmap, -16, -16, 1.0, Color.White))
			{
				result = Host.Owner.DoDragDrop(data, allowedEffects);
			}
			return result;
		}

		/// <summary>
		/// Width is the icon (9 + 6 when present) + 8 padding + text width + 1 + text height for
		/// the square arrow, and height is text height + 10; 40 by 13 text with no icon gives 62 by
		/// 23, swapped to 23 by 62 when vertical.
		/// </summary>
		public Size GetPreferredSize(Size proposedSize)
		{
			Graphics graphics = CreateGraphics();
			if (graphics == null)
			{
				return Size.Empty;
			}
			SizeF textSize = graphics.MeasureString(text, Font);
			// An empty label measures with little height, so one full font line is reserved
			// instead.
			if (text.Length == 0)
			{
				textSize.Height = FontHeightCache.GetHeight(Font);
			}
			Size textSizeAsInt = new Size((int) (textSize.Width + 0.5), (int) (textSize.Height + 0.5));
			int width = ((iconPainter != null) ? Constants.IconSize.Width + 6 : 0) + (8 + textSizeAsInt.Width + 1 +
			                                                                          textSizeAsInt.Height);
			int height = 10 + textSizeAsInt.Height;

			if (!IsVertical)
			{
				return new Size(width, height);
			}
			return new Size(height, width);
		}

		public void GotFocus()
		{
			HasFocus = true;
			Invalidate();
		}

		public bool HitTest(Point point)
		{
			return Bounds.Contains(point);
		}

		public void Invalidate()
		{
			if (Host != null)
			{
				Host.Invalidate(this);
			}
		}

		public void LostFocus()
		{
			HasFocus = false;
			Invalidate();
		}

		/// <summary>
		/// Space opens the drop-down menu when a handler exists and marks the key handled.
		/// </summary>
		public bool OnKeyDown(KeyEventArgs e)
		{
			if (e.KeyCode == Keys.Space && ShowDropMenu != null)
			{
				ShowDropMenu(this, EventArgs.Empty);
				e.Handled = true;
				return true;
			}
			return false;
		}

		/// <summary>
		/// Checks regions in priority order: drop-down area, slider thumb, slider track, then drag
		/// area. Focus moves to this button first, and the method always returns false.
		/// </summary>
		public bool OnMouseDown(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				Host.SetFocusToItem(this);

				if (IsPointInDropDownArea(e.Location))
				{
					OnShowDropMenu(EventArgs.Empty);
				}
				else if (HasValidSlider && sliderThumbArea.Contains(e.Location))
				{
					// A double click on the thumb raises SliderDoubleClicked instead of starting a
					// drag.
					if (e.Clicks == 2)
					{
						SendSliderThumbDoubleClickEvent();
					}
					else
					{
						// Capture keeps mouse moves coming here while dragging outside the button;
						// OnMouseUp releases it.
						Host.SetCapture(this);
						captureReason = CaptureReason.Slider;
						sliderDragStartPosition = slider.Position;
						SetTooltip(slider.Tooltip);
					}
				}
				else if (HasValidSlider && sliderArea.Contains(e.Location))
				{
					// A click on the track away from the thumb steps once and reports the change
					// immediately.
					if (slider.HandleLeftMouseDown(e.Location, sliderArea, IsVertical))
					{
						Invalidate();
						SendSliderChangedEvent();
					}
				}
				else if (draggable && IsPointInDragArea(e.Location))
				{
					DoDrag(e);
				}
			}
			return false;
		}

		public void OnMouseEnter()
		{
			SetState(ButtonState.Highlighted);
			SetDefaultTooltip();
		}

		public void OnMouseLeave()
		{
			SetState(ButtonState.Normal);
			ClearTooltip();
		}

		public bool OnMouseMove(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// Only moves that follow a thumb press drag the slider; the tooltip tracks the
				// value, but the change event waits for mouse-up.
				if (HasValidSlider && captureReason == CaptureReason.Slider && slider.HandleLeftMouseMove(e.Location, sliderArea, IsVertical))
				{
					SetTooltip(slider.Tooltip);
					Invalidate();
				}
			}
			else if (e.Button == MouseButtons.None && IsPointInDragArea(e.Location) && draggable)
			{
				// Hovering over the drag area with no button pressed shows the move cursor.
				Cursor.Current = Cursors.SizeAll;
			}

			return true;
		}

		public bool OnMouseUp(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				// Capture is released and the reason reset before the change event is raised, so
				// capture is already gone when handlers run.
				if (captureReason == CaptureReason.Slider)
				{
					captureReason = CaptureReason.None;
					Host.SetCapture(null);

					// Send changed event.
					if (HasValidSlider && sliderDragStartPosition != slider.Position)
					{
						SendSliderChangedEvent();
					}
				}
			}
			else if (e.Button == MouseButtons.Right)
			{
				OnShowContextMenu(e);
			}

			// Any button release restores the label-based tooltip, replacing the value tooltip
			// shown during a drag.
			SetDefaultTooltip();
			return true;
		}

		public void Paint(Graphics g)
		{
			// A zero or negative size skips painting and leaves the layout rectangles and thumb
			// area from the last paint.
			if (Bounds.Width <= 0 || Bounds.Height <= 0)
			{
				return;
			}

			// Layout runs on every paint so the sub-rectangles follow Bounds, DropDirection and
			// the arrow, icon and slider settings.
			Layout(Bounds);

			DrawBackground(g);
			DrawIcon(g);
			DrawText(g);
			DrawArrow(g);
			// The slider is drawn last so its thumb sits on top and sliderThumbArea is refreshed
			// for hit tests.
			DrawSlider(g);
		}

		public bool ProcessCmdKey(Keys keyData)
		{
			// Left and Right step the slider but return false even when they change it.
			if (keyData == Keys.Left)
			{
				if (HasValidSlider && slider.HandleKeyLeft())
				{
					Invalidate();
					SendSliderChangedEvent();
				}
				return false;
			}
			if (keyData == Keys.Right)
			{
				if (HasValidSlider && slider.HandleKeyRight())
				{
					Invalidate();
					SendSliderChangedEvent();
				}
				return false;
			}
			// Up and Down move to the previous or next column, and report the key handled only
			// when a handler exists.
			if (keyData == Keys.Up)
			{
				if (SelectPreviousColumn != null)
				{
					SelectPreviousColumn(this, EventArgs.Empty);
					return true;
				}
			}
			else if (keyData == Keys.Down)
			{
				if (SelectNextColumn != null)
				{
					SelectNextColumn(this, EventArgs.Empty);
					return true;
				}
			}
			else if (keyData == Keys.Apps && ShowContextMenu != null)
			{
				ShowContextMenu(this, EventArgs.Empty);
				return true;
			}
			return false;
		}

		/// <summary>
		/// Tab moves focus through the host's items, and the host's result is returned.
		/// </summary>
		public bool ProcessTabKey(bool forward)
		{
			if (forward)
			{
				return Host.SetFocusToNextItem();
			}
			return Host.SetFocusToPreviousItem();
		}

		public void SetColors(ButtonState buttonState, Color backgroundColor, Color backgroundLightColor,
			Color foregroundColor,
			Color separatorColor)
		{
			// Replaces the whole color set for one state; the Highlighted set is also used while
			// the button has focus.
			colors[buttonState] = new Colors(backgroundColor, backgroundLightColor, foregroundColor, separatorColor);
		}

		public void SetIconPainter(IconPainter painter)
		{
			iconPainter = painter;
		}

		/// <summary>
		/// Rotates the thumb shape about its own origin and then moves it to the offset, because
		/// Matrix.Translate and Rotate prepend by default; the painted bounds it returns become the
		/// thumb hit area.
		/// </summary>
		private static RectangleF DrawSliderThumb(Graphics g, float offsetX, float offsetY, float angle)
		{
			using (GraphicsPath path = GetSliderThumb())
			{
				using (Matrix transform = new Matrix())
				{
					transform.Translate(offsetX, offsetY);
					transform.Rotate(angle);
					path.Transform(transform);

					//Draw triangular cursor.
					var pathBounds = path.GetBounds();
					using (LinearGradientBrush lgb = new LinearGradientBrush(pathBounds,
						Constants.ColorSliderThumbUpperLeft,
						Constants.ColorSliderThumbLowerRight, LinearGradientMode.ForwardDiagonal))
					using (Pen pen = new Pen(Constants.ColorSliderThumbOutline))
					{
						lgb.GammaCorrection = FeatureToggles.GammaCorrectColorInterpolation;

						g.FillPath(lgb, path);
						g.DrawPath(pen, path);

						return pathBounds;
					}
				}
			}
		}

		private static GraphicsPath GetArrow()
		{
			GraphicsPath path = new GraphicsPath();
			// Small downward triangle, 6 wide and 3 tall, around the origin; a -90 degree rotation
			// turns its tip to point right.
			path.AddLines(new[] {new PointF(-3, -1), new PointF(3, -1), new PointF(0, 2)});
			path.CloseFigure();
			return path;
		}

		private static GraphicsPath GetSliderThumb()
		{
			GraphicsPath path = new GraphicsPath();
			// Pentagon 8 wide and 11 tall with its tip pointing down at (0, 6), plus two short
			// vertical grip lines at x = -1 and x = 1, each closed as its own figure.
			path.AddLines(new[] {new PointF(-4, -5), new PointF(4, -5), new PointF(4, 2), new PointF(0, 6), new PointF(-4, 2)});
			path.CloseFigure();
			path.AddLine(-1, -2, -1, 2);
			path.CloseFigure();
			path.AddLine(1, -2, 1, 2);
			path.CloseFigure();
			return path;
		}

		private void ClearTooltip()
		{
			SetTooltip(string.Empty);
		}

		private void DoDrag(MouseEventArgs e)
		{
			OnBeginDrag(e);
		}

		private void DrawArrow(Graphics g)
		{
			if (!arrowVisible)
			{
				return;
			}

			// The arrow is centered in arrowArea and points right in the vertical layout, down
			// otherwise.
			if (IsVertical)
			{
				DrawVerticalArrow(g, arrowArea);
			}
			else
			{
				DrawHorizontalArrow(g, arrowArea);
			}
		}

		private void DrawArrow(Graphics g, float offsetX, float offsetY, float angle)
		{
			using (GraphicsPath path = GetArrow())
			{
				using (Matrix transform = new Matrix())
				{
					transform.Translate(offsetX, offsetY);
					transform.Rotate(angle);
					path.Transform(transform);

					// Filled and outlined in the current state's foreground color.
					using (Brush brush = new SolidBrush(ForegroundColor))
					{
						using (Pen pen = new Pen(ForegroundColor))
						{
							g.FillPath(brush, path);
							g.DrawPath(pen, path);
						}
					}
				}
			}
		}

		private void DrawBackground(Graphics g)
		{
			// The gradient runs across the button's short side: top to bottom for horizontal
			// buttons, left to right for vertical ones.
			LinearGradientMode mode = IsVertical ? LinearGradientMode.Horizontal : LinearGradientMode.Vertical;
			Color backgroundLightColor;
			Color backgroundColor;
			Color separatorColor;
			// Draw background highlight
			if (HasFocus || state == ButtonState.Highlighted)
			{
				// Focus alone is enough to use the highlighted colors.
				backgroundLightColor = colors[ButtonState.Highlighted].BackgroundLightColor;
				backgroundColor = colors[ButtonState.Highlighted].BackgroundColor;
				separatorColor = colors[ButtonState.Highlighted].SeparatorColor;
			}
			else
			{
				backgroundLightColor = colors[ButtonState.Normal].BackgroundLightColor;
				backgroundColor = colors[ButtonState.Normal].BackgroundColor;
				separatorColor = colors[ButtonState.Normal].SeparatorColor;
			}

			using (LinearGradientBrush bgBrush = new LinearGradientBrush(buttonArea, backgroundLightColor,
				backgroundColor, mode))
			{
				bgBrush.GammaCorrection = FeatureToggles.GammaCorrectColorInterpolation;
				g.FillRectangle(bgBrush, buttonArea);

				// Draw separator livespot.
				if (HasFocus || state == ButtonState.Highlighted)
				{
					// The separator line is painted only in the highlighted look.
					using (var separatorBrush = new SolidBrush(separatorColor))
					{
						g.FillRectangle(separatorBrush, separatorArea);
					}
				}
			}
		}

		private void DrawHorizontalArrow(Graphics g, Rectangle rectangle)
		{
			DrawArrow(g, (rectangle.Left + rectangle.Right)/2f, (rectangle.Top + rectangle.Bottom)/2f, 0f);
		}

		private void DrawIcon(Graphics g)
		{
			if (iconPainter == null)
			{
				return;
			}

			Point location;
			if (IsVertical)
			{
				// Vertical: centered across the width and lifted 6 pixels off the bottom, where
				// Layout reserves iconHeight below the text.
				location = new Point(buttonArea.Left, buttonArea.Bottom - Constants.IconSize.Height);
				location.Offset((buttonArea.Width - Constants.IconSize.Width)/2, -6);
			}
			else
			{
				location = buttonArea.Location;
				// Horizontal: 6 pixels in from the left and centered vertically.
				location.Offset(6, (buttonArea.Height - Constants.IconSize.Height)/2);
			}
			iconPainter(g, new Rectangle(location, Constants.IconSize));
		}

		private void DrawSlider(Graphics g)
		{
			if (HasValidSlider)
			{
				sliderThumbArea = slider.DrawSlider(g, sliderArea, IsVertical);
			}
		}

		private void DrawText(Graphics g)
		{
			using (StringFormat format = new StringFormat())
			using (Brush brush = new SolidBrush(ForegroundColor))
			using (Brush shadowBrush = new SolidBrush(Color.FromArgb(243, 243, 243)))
			{
				// One centered line, trimmed with an ellipsis when it does not fit.
				format.Trimming = StringTrimming.EllipsisCharacter;
				format.Alignment = StringAlignment.Center;
				format.LineAlignment = StringAlignment.Center;
				format.FormatFlags |= StringFormatFlags.NoWrap;

				if (IsVertical && textArea.Height > 0)
				{
					// Vertical labels get a near-white pass and then the foreground pass in the
					// same rectangle; horizontal labels are drawn once.
					DrawVerticalString(g, Text, Font, shadowBrush, textArea, format);
					DrawVerticalString(g, Text, Font, brush, textArea, format);
				}
				else if (!IsVertical && textArea.Width > 0)
				{
					g.DrawString(Text, Font, brush, textArea, format);
				}
			}
		}

		private static void DrawVerticalString(Graphics graphics, string text, Font font, Brush brush,
			RectangleF rectangle, StringFormat format)
		{
			// We pretty much want to turn off ClearType rendering here.
			// ClearType graphics are render character by character and then
			// flipped and overlayed on top of each other.
			// We want to flip the entire text and then render with ClearType.
			//
			// If we don't specifically turn off, the ClearType will be turned
			// off for short strings but great for long strings.  This looks a bit
			// bad when we mix the two rendering modes. 
			TextRenderingHint oldHint = graphics.TextRenderingHint;
			graphics.TextRenderingHint = TextRenderingHint.AntiAliasGridFit;

			// Width and height are swapped and the origin is set at the bottom-left, so after the
			// -90 degree rotation about that point the text box runs upward over the original
			// rectangle.
			RectangleF rect = new RectangleF(rectangle.Left, rectangle.Bottom, rectangle.Height, rectangle.Width);

			float angle = -90;

			// First, save the current matrix.  This will allow us to undo our transformations.
			Matrix oldMatrix = graphics.Transform;

			// Next, create a rotation.
			Matrix m = new Matrix();
			m.RotateAt(angle, rect.Location);

			// Finally, apply the rotation
			graphics.MultiplyTransform(m);
			graphics.DrawString(text, font, brush, rect, format);

			// Restores the saved transform and hint so later drawing on the same Graphics is
			// unaffected.
			graphics.Transform = oldMatrix;

			graphics.TextRenderingHint = oldHint;
		}

		private void DrawVerticalArrow(Graphics g, Rectangle rectangle)
		{
			DrawArrow(g, (rectangle.Left + rectangle.Right)/2f, (rectangle.Top + rectangle.Bottom)/2f, -90f);
		}

		/// <summary>
		/// The drag area is the button face minus the thumb and the drop-down area.
		/// </summary>
		private bool IsPointInDragArea(Point point)
		{
			return buttonArea.Contains(point) && !IsPointOnSliderThumb(point) && !IsPointInDropDownArea(point);
		}

		/// <summary>
		/// Without an arrow no point opens the menu; with an arrow on a non-draggable button every
		/// point counts, so any left click reaching this check opens the menu.
		/// </summary>
		private bool IsPointInDropDownArea(Point point)
		{
			if (!arrowVisible)
			{
				return false;
			}

			if (!draggable)
			{
				return true;
			}

			return arrowArea.Contains(point);
		}

		private bool IsPointOnSliderThumb(Point point)
		{
			return sliderThumbArea.Contains(point);
		}

		private void Layout(Rectangle layoutRectangle)
		{
			if (IsVertical)
			{
				if (displaySlider)
				{
					// With a slider the vertical button shifts right by 3 + SliderHeight +
					// SliderSeparatorHeight = 8 to leave room for the strip on its left.
					buttonArea = new Rectangle(layoutRectangle.Left + 3 + Constants.SliderHeight +
					                           Constants.SliderSeparatorHeight,
						layoutRectangle.Top, layoutRectangle.Width - 8, layoutRectangle.Height);
				}
				else
				{
					buttonArea = new Rectangle(layoutRectangle.Left + 4, layoutRectangle.Top,
						layoutRectangle.Width - 8, layoutRectangle.Height);
				}

				int iconHeight = iconPainter == null ? 0 : Constants.IconSize.Height + 6;
				if (arrowVisible)
				{
					// The arrow is a square at the top whose side is the button width minus 4. A 1
					// pixel separator follows, then the text, which leaves iconHeight free at the
					// bottom for the icon.
					arrowArea = new Rectangle(buttonArea.Left + 2, buttonArea.Top + 2, buttonArea.Width - 4,
						buttonArea.Width - 4);
					separatorArea = new Rectangle(buttonArea.Left + 1, arrowArea.Bottom + 2, buttonArea.Width - 2, 1);
					textArea = new Rectangle(buttonArea.Left + 2, separatorArea.Bottom + 2, buttonArea.Width - 4,
						buttonArea.Bottom - separatorArea.Bottom - 4 - iconHeight);
				}
				else
				{
					// Without an arrow, the arrow and separator collapse to zero height at the
					// top, so the text starts 2 pixels below the button's top.
					arrowArea = new Rectangle(buttonArea.Left + 2, buttonArea.Top, buttonArea.Width - 4, 0);
					separatorArea = new Rectangle(buttonArea.Left + 1, arrowArea.Bottom, buttonArea.Width - 2, 0);
					textArea = new Rectangle(buttonArea.Left + 2, buttonArea.Top + 2, buttonArea.Width - 4,
						buttonArea.Height - 4 - iconHeight);
				}
				if (displaySlider)
				{
					// The vertical slider strip is 4 wide and 3 pixels in from the left edge,
					// running from 4 below the separator to 5 above the button's bottom.
					sliderArea = new Rectangle(layoutRectangle.Left + 3, separatorArea.Bottom + 4,
						Constants.SliderHeight, buttonArea.Bottom - separatorArea.Bottom - 8 - 1);
				}
				else
				{
					sliderArea = Rectangle.Empty;
				}
			}
			else
			{
				if (displaySlider)
				{
					// With a slider the button starts 8 pixels down, under the strip. For 100 by
					// 30 Bounds at the origin with an arrow and no icon this gives buttonArea (0,
					// 8, 100, 22), an 18 pixel arrow square at x 80, the separator at x 77, a 75
					// wide textArea and sliderArea (4, 3, 69, 4).
					buttonArea = new Rectangle(layoutRectangle.Left,
						layoutRectangle.Top + 3 + Constants.SliderHeight + Constants.SliderSeparatorHeight,
						layoutRectangle.Width, layoutRectangle.Height - 8);
				}
				else
				{
					buttonArea = new Rectangle(layoutRectangle.Left, layoutRectangle.Top + 4,
						layoutRectangle.Width, layoutRectangle.Height - 8);
				}

				int iconWidth = iconPainter == null ? 0 : Constants.IconSize.Width + 4;
				if (arrowVisible)
				{
					arrowArea = new Rectangle(
						buttonArea.Right - 2 - (buttonArea.Height - 4),
						buttonArea.Top + 2, buttonArea.Height - 4, buttonArea.Height - 4);
					separatorArea = new Rectangle(arrowArea.Left - 2 - 1, buttonArea.Top + 1, 1, buttonArea.Height - 2);
					textArea = new Rectangle(buttonArea.Left + 2 + iconWidth, buttonArea.Top + 2,
						separatorArea.Left - buttonArea.Left - 2 - iconWidth, buttonArea.Height - 4);
				}
				else
				{
					// Without an arrow, the arrow and separator get zero width at the right edge
					// and the text spans the button minus 2 and the icon width.
					arrowArea = new Rectangle(
						buttonArea.Right, buttonArea.Top + 2, 0,
						buttonArea.Height - 4);
					separatorArea = new Rectangle(arrowArea.Left - 2 + 1, buttonArea.Top + 1, 0, buttonArea.Height - 2);
					textArea = new Rectangle(buttonArea.Left + 2 + iconWidth, buttonArea.Top + 2,
						buttonArea.Width - 2 - iconWidth, buttonArea.Height - 4);
				}

				if (displaySlider)
				{
					// The strip ends 8 pixels short of the separator so it does not run under the
					// arrow.
					sliderArea = new Rectangle(layoutRectangle.Left + Constants.Margin + 2,
						layoutRectangle.Top + 3, separatorArea.Left - buttonArea.Left - 8, Constants.SliderHeight);
				}
				else
				{
					sliderArea = Rectangle.Empty;
				}
			}
		}

		private void OnBeginDrag(EventArgs e)
		{
			if (BeginDrag != null)
			{
				BeginDrag(this, e);
			}
		}

		private void OnShowContextMenu(EventArgs e)
		{
			if (ShowContextMenu != null)
			{
				ShowContextMenu(this, e);
			}
		}

		private void OnShowDropMenu(EventArgs e)
		{
			if (ShowDropMenu != null)
			{
				ShowDropMenu(this, e);
			}
		}

		private void SendSliderChangedEvent()
		{
			if (SliderPositionChanged != null)
			{
				SliderPositionChanged(this, EventArgs.Empty);
			}
		}

		private void SendSliderThumbDoubleClickEvent()
		{
			if (SliderDoubleClicked != null)
			{
				SliderDoubleClicked(this, EventArgs.Empty);
			}
		}

		private void SetDefaultTooltip()
		{
			// Prefers the untruncated text so hovering over a trimmed label shows all of it.
			SetTooltip(string.IsNullOrEmpty(untruncatedText) ? text : untruncatedText);
		}

		private void SetState(ButtonState buttonState)
		{
			state = buttonState;
			Invalidate();
		}

		private void SetTooltip(string newTooltip)
		{
			// TooltipChanged is raised only when the value actually changes.
			if (newTooltip == tooltip)
			{
				return;
			}
			tooltip = newTooltip;

			if (TooltipChanged != null)
			{
				TooltipChanged(this, EventArgs.Empty);
			}
		}

		#region Nested type: Colors

		/// <summary>
		/// Immutable set of the four colors used for one ButtonState.
		/// </summary>
		private class Colors
		{
			private readonly Color backgroundColor;
			private readonly Color backgroundLightColor;
			private readonly Color foregroundColor;
			private readonly Color separatorColor;

			public Colors(Color backgroundColor, Color backgroundLightColor, Color foregroundColor, Color separatorColor)
			{
				this.backgroundColor = backgroundColor;
				this.backgroundLightColor = backgroundLightColor;
				this.foregroundColor = foregroundColor;
				this.separatorColor = separatorColor;
			}

			public Color BackgroundColor => backgroundColor;
			public Color BackgroundLightColor => backgroundLightColor;
			public Color ForegroundColor => foregroundColor;
			public Color SeparatorColor => separatorColor;
		}

		#endregion
	}
}
