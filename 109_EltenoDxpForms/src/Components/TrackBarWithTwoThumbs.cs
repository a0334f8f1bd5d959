/*
 * Implements a horizontal range slider whose two thumbs pick a low and a high value between
 * Minimum and Maximum. thumb1 carries the low value and thumb2 the high one. Keyboard keys,
 * clicks, drags and the mouse wheel compute a target value and pass it to SetValueClamped, which
 * keeps each thumb between its limit and the other thumb before SetValue stores it and raises
 * ValueChanged. GetTrackBarBounds and GetThumbBounds turn values into pixels, and both hit testing
 * and OnPaint rely on them. Painting uses TrackBarRenderer when visual styles are supported and
 * otherwise draws the track, ticks and thumbs by hand.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;
using System.Windows.Forms.VisualStyles;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Forms.Components
{
	[DefaultEvent(nameof(ValueChanged))]
	[DoNotUseOutsideAssembly]
	internal sealed class TrackBarWithTwoThumbs : UserControl
	{
		/// <summary>
		/// thumb1 backs ValueLow and thumb2 backs ValueHigh; every move that goes through
		/// SetValueClamped keeps thumb1.Value no greater than thumb2.Value.
		/// </summary>
		private readonly Thumb thumb1;
		private readonly Thumb thumb2;
		/// <summary>
		/// Horizontal inset of the track on each side, so a thumb centred on either end of the
		/// track still lies inside the control.
		/// </summary>
		private readonly int margin;

		private System.Drawing.Size thumbSize;
		private int minimum;
		private int maximum = 10;
		private int smallChange = 1;
		private int largeChange = 5;
		/// <summary>
		/// Keyboard and wheel moves act on this thumb, and OnPaint draws it last so it stays on top
		/// when the two thumbs overlap.
		/// </summary>
		private Thumb activeThumb;

		#region Designer variables
		private System.ComponentModel.IContainer components;
		#endregion

		public TrackBarWithTwoThumbs()
		{
			// OnPaint draws the whole control, so these styles stop flicker, and ResizeRedraw
			// repaints on resize because every position is derived from Width and Height.
			SetStyle(ControlStyles.DoubleBuffer, true);
			SetStyle(ControlStyles.UserPaint, true);
			SetStyle(ControlStyles.AllPaintingInWmPaint, true);
			SetStyle(ControlStyles.ResizeRedraw, true);

			this.InitializeComponent();

			// The field defaults apply here, so the thumbs start at 0 and 10, spanning the whole
			// default range.
			this.thumb1 = new Thumb(minimum);
			this.thumb2 = new Thumb(maximum);
			this.activeThumb = this.thumb1;

			// The thumb size is measured only once, in the constructor.
			if (TrackBarRenderer.IsSupported)
			{
				using (Graphics graphics = this.CreateGraphics())
				{
					this.thumbSize = TrackBarRenderer.GetBottomPointingThumbSize(graphics, TrackBarThumbState.Normal);
					// Half the thumb width, rounded; for example a width of 11 gives
					// Math.Round(5.5) = 6.
					this.margin = (int)Math.Round(this.thumbSize.Width / 2.0);
				}
			}
			else
			{
				this.thumbSize = new Size(10, 19);
				this.margin = 6;
			}
		}

		public event EventHandler ValueChanged;

		[DefaultValue(0)]
		public int Minimum
		{
			get => this.minimum;
			set
			{
				// Pushing Maximum up keeps Minimum no greater than Maximum; thumb values are not
				// touched here, and SetValueClamped clamps them on the next move.
				if (value != this.minimum)
				{
					if (value > this.maximum)
					{
						this.maximum = value;
					}

					this.minimum = value;
					this.Invalidate();
				}
			}
		}

		[DefaultValue(10)]
		public int Maximum
		{
			get => this.maximum;
			set
			{
				if (value != this.maximum)
				{
					if (value < this.minimum)
					{
						this.minimum = value;
					}

					this.maximum = value;
					this.Invalidate();
				}
			}
		}

		[DefaultValue(1)]
		public int SmallChange { get => this.smallChange; set => this.smallChange = value; }

		[DefaultValue(5)]
		public int LargeChange { get => this.largeChange; set => this.largeChange = value; }

		[DefaultValue(0)]
		public int ValueLow
		{
			get => this.thumb1.Value;
			set
			{
				// Unlike the mouse and key paths, this setter throws on an out-of-range value
				// instead of clamping it, then stores the value through SetValue.
				if (value < this.Minimum || value > this.Maximum)
				{
					throw new ArgumentOutOfRangeException("ValueLow should be between Minimum and Maximum.".FormatInvariant());
				}

				if (value > this.thumb2.Value)
				{
					throw new ArgumentOutOfRangeException("ValueLow should be less than or equal to ValueHigh.".FormatInvariant());
				}

				this.SetValue(this.thumb1, value);
			}
		}

		[DefaultValue(10)]
		public int ValueHigh
		{
			get => this.thumb2.Value;
			set
			{
				if (value < this.Minimum || value > this.Maximum)
				{
					throw new ArgumentOutOfRangeException("ValueHigh should be between Minimum and Maximum.".FormatInvariant());
				}

				if (value < this.thumb1.Value)
				{
					throw new ArgumentOutOfRangeException("ValueHigh should be greater than or equal to ValueLow.".FormatInvariant());
				}

				this.SetValue(this.thumb2, value);
			}
		}

		public override bool AutoSize
		{
			get => base.AutoSize;
			set
			{
				// Setting true throws; setting false is ignored, so base.AutoSize never changes.
				if (value)
				{
					throw ExceptionHelper.NotImplemented("AutoSize is not supported.");
				}
			}
		}

		protected override Size DefaultSize => new Size(100, 45);

		public override bool PreProcessMessage(ref Message msg)
		{
			// Only messages with code 256 are handled here; every other message goes to the base
			// implementation unchanged.
			if (msg.Msg != 256)
			{
				return base.PreProcessMessage(ref msg);
			}

			// Masking with KeyCode drops modifier bits, so Shift or Ctrl combinations act like the
			// plain key, and handled keys return true so no further processing sees them.
			switch ((Keys)(int)msg.WParam & Keys.KeyCode)
			{
				case Keys.Space:
					this.activeThumb = this.Other(this.activeThumb);
					this.Invalidate();
					return true;
				case Keys.End:
					// Full magnitude adds the whole range and the clamp does the rest, so End
					// moves the low thumb only up to the high one: with range 0..10, low 3 and
					// high 7, the target 13 is clamped to 7.
					this.MoveThumb(this.activeThumb, MoveDirection.More, MoveMagnitude.Full);
					return true;
				case Keys.Down:
				case Keys.Left:
					this.MoveThumb(this.activeThumb, MoveDirection.Less, MoveMagnitude.Small);
					return true;
				case Keys.Right:
				case Keys.Up:
					this.MoveThumb(this.activeThumb, MoveDirection.More, MoveMagnitude.Small);
					return true;
				case Keys.Home:
					this.MoveThumb(this.activeThumb, MoveDirection.Less, MoveMagnitude.Full);
					return true;
				// Keys.Next (Page Down) moves down by LargeChange and Keys.Prior (Page Up) moves
				// up by it.
				case Keys.Next:
					this.MoveThumb(this.activeThumb, MoveDirection.Less, MoveMagnitude.Large);
					return true;
				case Keys.Prior:
					this.MoveThumb(this.activeThumb, MoveDirection.More, MoveMagnitude.Large);
					return true;
				default:
					return base.PreProcessMessage(ref msg);
			}
		}

		protected override void OnGotFocus(EventArgs e)
		{
			base.OnGotFocus(e);
			this.Invalidate();
		}

		protected override void OnLostFocus(EventArgs e)
		{
			base.OnLostFocus(e);
			this.Invalidate();
		}

		/// <summary>
		/// A press on the nearest thumb starts a drag; a press elsewhere pages that thumb by
		/// LargeChange toward the pointer. Select gives the control focus so keys work afterwards.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			base.OnMouseDown(e);
			this.Select();

			Tuple<Thumb, MoveDirection> res = this.PickThumbAndDirection(e.Location);

			if (this.GetThumbBounds(res.Item1).Contains(e.Location))
			{
				res.Item1.Dragged = true;
			}
			else
			{
				this.MoveThumb(res.Item1, res.Item2, MoveMagnitude.Large);
			}

			this.activeThumb = res.Item1;
			this.Invalidate();
		}

		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			this.thumb1.MouseOver = false;
			this.thumb2.MouseOver = false;

			if (this.thumb1.Dragged || this.thumb2.Dragged)
			{
				Rectangle trackBarBounds = this.GetTrackBarBounds();
				// Pointer X is mapped linearly onto the range and rounded: with a track at left 6
				// and width 88, range 0..10 and X 50, percent is 0.5, so the value is 5. Points
				// past either end are clamped.
				double percent = (double)(e.Location.X - trackBarBounds.Left) / trackBarBounds.Width;
				int totalMovement = this.Maximum - this.Minimum;
				int movement = (int)Math.Round(percent * totalMovement);
				int value = this.Minimum + movement;

				this.SetValueClamped(this.thumb1.Dragged ? this.thumb1 : this.thumb2, value);
			}
			else
			{
				// The active thumb is tested first, so when the thumbs overlap only the one drawn
				// on top becomes hot.
				if (this.GetThumbBounds(this.activeThumb).Contains(e.Location))
				{
					this.activeThumb.MouseOver = true;
				}
				else if (this.GetThumbBounds(this.Other(this.activeThumb)).Contains(e.Location))
				{
					this.Other(this.activeThumb).MouseOver = true;
				}
			}

			this.Invalidate();
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			base.OnMouseUp(e);

			// Releasing ends every drag; hover is kept only for a thumb still under the pointer.
			this.thumb1.Dragged = false;
			this.thumb2.Dragged = false;

			if (!this.GetThumbBounds(this.thumb1).Contains(e.Location))
			{
				this.thumb1.MouseOver = false;
			}

			if (!this.GetThumbBounds(this.thumb2).Contains(e.Location))
			{
				this.thumb2.MouseOver = false;
			}

			this.Invalidate();
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			base.OnMouseLeave(e);

			this.thumb1.MouseOver = false;
			this.thumb2.MouseOver = false;
			this.Invalidate();
		}

		protected override void OnMouseWheel(MouseEventArgs e)
		{
			base.OnMouseWheel(e);

			if (e.Delta == 0)
			{
				return;
			}

			// The sign is flipped, so a positive wheel delta moves More and a negative one Less,
			// always by exactly one SmallChange per event whatever the delta's size.
			MoveDirection direction = TrackBarWithTwoThumbs.GetDirection(-e.Delta);
			this.MoveThumb(this.activeThumb, direction, MoveMagnitude.Small);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (!this.CanPaintDocumentModel())
			{
				return;
			}

			Rectangle trackBarBounds = this.GetTrackBarBounds();
			Rectangle tickBounds = trackBarBounds;
			// One tick per integer value, for example 11 ticks for 0..10.
			int tickCount = this.Maximum - this.Minimum + 1;
			Thumb other = this.Other(this.activeThumb);

			if (TrackBarRenderer.IsSupported)
			{
				tickBounds.Inflate(1, 0);
				// Ticks sit 15 pixels below the track; in this path the rectangle is also widened
				// by 1 pixel each side and moved 1 pixel left.
				tickBounds.Offset(-1, 15);

				TrackBarRenderer.DrawVerticalTrack(e.Graphics, trackBarBounds);
				TrackBarRenderer.DrawHorizontalTicks(e.Graphics, tickBounds, tickCount, EdgeStyle.Etched);
				// The inactive thumb is drawn first so that the active thumb covers it.
				TrackBarRenderer.DrawBottomPointingThumb(e.Graphics, this.GetThumbBounds(other), other.Appearance);
				TrackBarRenderer.DrawBottomPointingThumb(e.Graphics, this.GetThumbBounds(this.activeThumb), this.activeThumb.Appearance);
			}
			else
			{
				tickBounds.Offset(0, 15);

				DrawVerticalTrack(e.Graphics, trackBarBounds);
				// Each tick's x position comes from the bounds of a temporary thumb, which puts
				// ticks at thumb centres.
				DrawHorizontalTicks(e.Graphics, this.GetThumbBounds, tickBounds, tickCount, this.ForeColor);
				DrawBottomPointingThumb(e.Graphics, this.GetThumbBounds(other), this.BackColor, this.ForeColor, other.Appearance == TrackBarThumbState.Pressed);
				DrawBottomPointingThumb(e.Graphics, this.GetThumbBounds(this.activeThumb), this.BackColor, this.ForeColor, this.activeThumb.Appearance == TrackBarThumbState.Pressed);
			}

			if (this.Focused && this.ShowFocusCues)
			{
				ControlPaint.DrawFocusRectangle(e.Graphics, this.ClientRectangle);
			}
		}

		private static void DrawVerticalTrack(Graphics graphics, Rectangle bounds)
		{
			ControlPaint.DrawBorder3D(graphics, bounds, Border3DStyle.Sunken);
		}

		private static void DrawHorizontalTicks(Graphics graphics, Func<Thumb, Rectangle> thumbBoundsCalculator, Rectangle bounds, int tickCount, Color tickColor)
		{
			using (Pen pen = new Pen(tickColor))
			{
				for (int tickNumber = 0; tickNumber < tickCount; tickNumber++)
				{
					// The loop index is used directly as the temporary thumb's value.
					Rectangle thumbBounds = thumbBoundsCalculator.Invoke(new Thumb(tickNumber));

					int x = thumbBounds.X + (int)(thumbBounds.Width / 2f);
					graphics.DrawLine(pen, x, bounds.Top, x, bounds.Bottom);
				}
			}
		}

		private static void DrawBottomPointingThumb(Graphics graphics, Rectangle bounds, Color fillColor, Color borderColor, bool isPressed)
		{
			// A pressed thumb is filled with a 70 percent white hatch over the fill colour;
			// otherwise the fill is solid.
			using (Brush brush = isPressed ? (Brush)new HatchBrush(HatchStyle.Percent70, Color.White, fillColor) : new SolidBrush(fillColor))
			using (Pen pen = new Pen(borderColor))
			using (GraphicsPath graphicsPath = new GraphicsPath())
			{
				// The outline is a rectangle whose bottom tapers to a point: with bounds 10×19 the
				// sides run 14 pixels down, then slant 5 pixels to a tip at the bottom centre.
				int roundedCornerHeight = (int)(bounds.Width / 2.0);
				int squareCornerHeight = bounds.Height - roundedCornerHeight;

				graphicsPath.AddLines(new[]
				{
					bounds.Location,
					new Point(bounds.Left, bounds.Y + squareCornerHeight),
					new Point(bounds.Left + roundedCornerHeight, bounds.Bottom),
					new Point(bounds.Right, bounds.Y + squareCornerHeight),
					new Point(bounds.Right, bounds.Top),
				});
				graphicsPath.CloseFigure();

				graphics.FillPath(brush, graphicsPath);
				graphics.DrawPath(pen, graphicsPath);
			}
		}

		private static MoveDirection GetDirection(int deltaValue)
		{
			// A positive delta, such as a thumb centre to the right of the click, means Less.
			return deltaValue > 0 ? MoveDirection.Less : MoveDirection.More;
		}

		/// <summary>
		/// Reports whether a one-unit step would change the value, given that thumb1 is bounded by
		/// Minimum and thumb2, and thumb2 by thumb1 and Maximum.
		/// </summary>
		private bool CanMoveInDirection(Thumb thumb, MoveDirection direction)
		{
			if (thumb == this.thumb1)
			{
				int value = direction == MoveDirection.Less ? Math.Max(this.thumb1.Value - 1, this.Minimum) : Math.Min(this.thumb1.Value + 1, this.thumb2.Value);

				return value != this.thumb1.Value;
			}

			int value2 = direction == MoveDirection.Less ? Math.Max(this.thumb2.Value - 1, this.thumb1.Value) : Math.Min(this.thumb2.Value + 1, this.Maximum);

			return value2 != this.thumb2.Value;
		}

		private int GetDeltaValue(MoveMagnitude moveMagnitude)
		{
			switch (moveMagnitude)
			{
				case MoveMagnitude.Small:
					return this.smallChange;
				case MoveMagnitude.Large:
					return this.largeChange;
				case MoveMagnitude.Full:
					// The full range is large enough that, after clamping, the thumb always
					// reaches its limit.
					return this.maximum - this.minimum;
				default:
					throw new EnumNotImplementedException<MoveMagnitude>(moveMagnitude);
			}
		}

		private double GetNormalizedValue(Thumb thumb)
		{
			int totalRange = this.Maximum - this.Minimum;

			// An empty range returns 0, which avoids division by zero and puts both thumbs at the
			// left end.
			if (totalRange == 0)
			{
				return 0.0;
			}

			return (double)(thumb.Value - this.Minimum) / totalRange;
		}

		private Rectangle GetThumbBounds(Thumb thumb)
		{
			Rectangle trackBarBounds = this.GetTrackBarBounds();
			double normalizedValue = this.GetNormalizedValue(thumb);
			// Centres the thumb on its value's position: with track left 6, width 88, value
			// fraction 0.5 and thumb width 10, x = 6 + 44 − 5 = 45.
			int x = (int)Math.Round(trackBarBounds.Left + (normalizedValue * trackBarBounds.Width) - (this.thumbSize.Width / 2.0));
			int y = (int)Math.Round((this.Height - this.thumbSize.Height) / 2.0);

			return new Rectangle(new Point(x, y), this.thumbSize);
		}

		private Rectangle GetTrackBarBounds()
		{
			// A 4-pixel-high strip inset by margin on both sides; for Height 45 the top is
			// Math.Round(22.5) − 3 = 22 − 3 = 19.
			return new Rectangle(this.margin, (int)Math.Round(this.Height / 2.0) - 3, this.Width - (2 * this.margin), 4);
		}

		private void InvokeValueChanged()
		{
			this.ValueChanged?.Invoke(this, EventArgs.Empty);
		}

		/// <summary>
		/// Builds an unclamped target from the magnitude and direction, then lets SetValueClamped
		/// bound it.
		/// </summary>
		private void MoveThumb(Thumb thumb, MoveDirection direction, MoveMagnitude moveMagnitude)
		{
			int deltaValue = this.GetDeltaValue(moveMagnitude);

			int value;
			switch (direction)
			{
				case MoveDirection.Less:
					value = thumb.Value - deltaValue;
					break;
				case MoveDirection.More:
					value = thumb.Value + deltaValue;
					break;
				default:
					throw new EnumNotImplementedException<MoveDirection>(direction);
			}

			this.SetValueClamped(thumb, value);
		}

		private Thumb Other(Thumb thumb)
		{
			return thumb == this.thumb1 ? this.thumb2 : this.thumb1;
		}

		/// <summary>
		/// Picks the thumb whose centre is horizontally nearest the point, and the direction from
		/// the point toward it. On a tie the active thumb wins, except when both thumbs share a
		/// value, the point is off thumb1 and the active thumb cannot step that way: with both at
		/// 5, low active and a click to the right, low cannot pass high, so high is picked instead.
		/// </summary>
		private Tuple<Thumb, MoveDirection> PickThumbAndDirection(Point point)
		{
			Rectangle bounds1 = this.GetThumbBounds(this.thumb1);
			Rectangle bounds2 = this.GetThumbBounds(this.thumb2);
			int centerOfThumb1 = (int)Math.Round(bounds1.Left + (bounds1.Width / 2.0));
			int centerOfThumb2 = (int)Math.Round(bounds2.Left + (bounds2.Width / 2.0));
			int distanceToThumb1 = centerOfThumb1 - point.X;
			int distanceToThumb2 = centerOfThumb2 - point.X;
			MoveDirection direction;

			if (Math.Abs(distanceToThumb1) < Math.Abs(distanceToThumb2))
			{
				direction = TrackBarWithTwoThumbs.GetDirection(distanceToThumb1);
				return new Tuple<Thumb, MoveDirection>(this.thumb1, direction);
			}

			if (Math.Abs(distanceToThumb1) > Math.Abs(distanceToThumb2))
			{
				direction = TrackBarWithTwoThumbs.GetDirection(distanceToThumb2);
				return new Tuple<Thumb, MoveDirection>(this.thumb2, direction);
			}
			else
			{
				Thumb thumb = this.activeThumb;
				direction = TrackBarWithTwoThumbs.GetDirection(distanceToThumb1);

				if (this.thumb1.Value == this.thumb2.Value && !bounds1.Contains(point) && !this.CanMoveInDirection(thumb, direction))
				{
					thumb = this.Other(thumb);
				}

				return new Tuple<Thumb, MoveDirection>(thumb, direction);
			}
		}

		private void SetValue(Thumb thumb, int value)
		{
			// ValueChanged fires only on a real change, but the control repaints either way.
			if (value != thumb.Value)
			{
				thumb.Value = value;
				this.InvokeValueChanged();
			}

			this.Invalidate();
		}

		private void SetValueClamped(Thumb thumb, int value)
		{
			// The low thumb is clamped to Minimum..high and the high thumb to low..Maximum: with
			// range 0..10, low 2 and high 6, a target of 8 for the low thumb becomes 6.
			if (thumb == this.thumb1)
			{
				value = Math.Max(value, this.Minimum);
				value = Math.Min(value, this.thumb2.Value);
				this.SetValue(this.thumb1, value);
			}
			else
			{
				value = Math.Max(value, this.thumb1.Value);
				value = Math.Min(value, this.Maximum);
				this.SetValue(this.thumb2, value);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrackBarWithTwoThumbs));
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.SuspendLayout();
			this.Name = "TrackBarWithTwoThumbs";
			resources.ApplyResources(this, "$this");
			this.ResumeLayout(false);
		}

		private enum MoveDirection
		{
			Less,
			More,
		}

		private enum MoveMagnitude
		{
			Small,
			Large,
			Full,
		}

		/// <summary>
		/// Per-thumb value and pointer state; Appearance gives Dragged priority over MouseOver when
		/// choosing Pressed, Hot or Normal.
		/// </summary>
		private class Thumb
		{
			public Thumb(int value)
			{
				this.Value = value;
			}

			public bool Dragged { get; set; }

			public bool MouseOver { get; set; }

			public int Value { get; set; }

			public TrackBarThumbState Appearance
			{
				get
				{
					if (this.Dragged)
					{
						return TrackBarThumbState.Pressed;
					}

					if (this.MouseOver)
					{
						return TrackBarThumbState.Hot;
					}

					return TrackBarThumbState.Normal;
				}
			}
		}
	}
}
