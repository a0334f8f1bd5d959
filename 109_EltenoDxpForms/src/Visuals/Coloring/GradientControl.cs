/*
 * Implements an editor for a continuous color rule: a vertical gradient bar with one pointer per
 * breakpoint, each paired with a color swatch and a value picker placed beside it. Breakpoints
 * whose value can be placed on the bar live in gradientPointers, and the rest live in
 * invalidGradientPointers, stacked at the top. The owning ColoringPropertyPage computes a document
 * snapshot. OnNewResult then rebuilds both lists from it through BuildLayout, and OnPaint draws
 * from the same snapshot. Mouse, keyboard and context-menu input goes the other way and edits the
 * live rule inside transactions. Initialize must run after the control has a ColoringPropertyPage
 * ancestor, and Dispose removes the application-wide message filter added in the constructor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.ConditionalColoring;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Rules;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Framework.Utilities;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Drawing;
using Elteno.Dxp.Framework.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Forms.Visuals.Coloring
{
	using Coloring = global::Elteno.Dxp.Application.Visuals.ConditionalColoring.Coloring;
	using Range = global::Elteno.Dxp.Data.Range;
	/// <summary>
	/// Layout constants are in pixels. PointerHeight is the vertical slot given to each invalid
	/// pointer, and the same 24 appears as a literal spacing elsewhere in the class.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class GradientControl : UserControl, IMessageFilter, ColoringPropertyControl.IStreamingSnapshotComputer
	{
		/// <summary>
		/// Left x of the gradient bar. Pointer arrows start at 41, and value pickers start at 55.
		/// </summary>
		private const int GradientXPosition = 27;
		private const int GradientWidth = 15;
		/// <summary>
		/// Segments shorter than this are drawn as a plain ellipse, because two 10-pixel end caps
		/// would not fit.
		/// </summary>
		private const int GradientEllipseThreshold = 16;
		/// <summary>
		/// Height of each rounded end cap of a segment. It is also the minimum distance from the
		/// control's top edge that a drag can reach.
		/// </summary>
		private const int GradientRoundelHeight = 10;
		private const int PointerHeight = 24;
		/// <summary>
		/// Y of the first invalid pointer. SetPositions and ValueToScreenPosition use the literal 9
		/// for the same offset.
		/// </summary>
		private const int TopPadding = 9;
		private const int ErrorProviderPadding = 2;

		private const float GradientLineWidth = 1f;
		private static readonly Color gradientLineColor = Color.FromArgb(51, 51, 51);
		private readonly Disposables disposables = new Disposables();
		/// <summary>
		/// Identifies one press-drag-release gesture. Every move within a press passes it to
		/// ExecuteStickyTransaction. It is replaced on each mouse down and cleared on mouse up.
		/// </summary>
		private Guid stickyGuid;
		/// <summary>
		/// Pointers that have a numeric position. The list is kept in the rule's ordered-breakpoint
		/// order, so index 0 has the largest Y (lowest on screen) and the last index sits highest.
		/// </summary>
		private List<GradientPointer> gradientPointers;
		/// <summary>
		/// Pointers for breakpoints the rule reports as invalid for the current result key. They
		/// carry NaN as their numeric value and are stacked at the top of the control.
		/// </summary>
		private List<GradientPointer> invalidGradientPointers;
		private Coloring ruleCollection;
		private GradientPointer dragged;
		/// <summary>
		/// Set by OnMouseMove once a drag has actually moved a pointer. OnMouseClick reads it so
		/// that releasing a drag does not also pick a color.
		/// </summary>
		private bool dragging;
		private GradientPointer marked;
		/// <summary>
		/// Y of the last right mouse press. The Add context-menu item uses it when no pointer is
		/// marked.
		/// </summary>
		private int rightClickY;

		// Positions used when moving pointers
		private int startVerticalPosition;
		/// <summary>
		/// True while a snapshot is being applied. Pointer and picker event handlers check it so
		/// that changes made by the rebuild are not written back to the document.
		/// </summary>
		private bool isUpdating;

		private ColoringPropertyPage propertyPage;
		/// <summary>
		/// False until the first result after Initialize or OnEnterProgress has been applied.
		/// OnNewResult treats that first result as a full rebuild and later ones as streaming
		/// updates.
		/// </summary>
		private bool isReady;

		private IContainer components;
		private ContextMenuStrip gradientContextMenuStrip;
		private ToolStripMenuItem addPointToolStripMenuItem;
		private ToolStripMenuItem deletePointToolStripMenuItem;
		private ToolStripMenuItem resetToolStripMenuItem;
		private ErrorProvider errorProvider;
		private BusyIndicator busyIndicator1;

		public GradientControl()
		{
			this.InitializeComponent();
			this.gradientPointers = new List<GradientPointer>();
			this.invalidGradientPointers = new List<GradientPointer>();

			this.DoubleBuffered = true;
			this.SetStyle(ControlStyles.ResizeRedraw, true);
			// The filter is application-wide, so PreFilterMessage sees keys for every window;
			// Dispose must remove it again.
			System.Windows.Forms.Application.AddMessageFilter(this);
		}

		public event EventHandler MarkingChanged;

		internal bool IsUpdating
		{
			get { return this.isUpdating; }
		}

		private GradientPointer Dragged
		{
			get { return this.dragged; }
			set { this.dragged = value; }
		}

		private ContinuousColorRule RuleLive
		{
			get
			{
				return this.ruleCollection == null ? null : this.ruleCollection.GetContinuousColorRule();
			}
		}

		/// <summary>
		/// Every assignment raises MarkingChanged, even when the same pointer is assigned again.
		/// </summary>
		private GradientPointer Marked
		{
			get { return this.marked; }
			set
			{
				this.marked = value;
				this.OnMarkingChanged(EventArgs.Empty);
			}
		}

		/// <summary>
		/// Spans from the numeric value of the first pointer to that of the last. With no pointers
		/// it is invalid, and ValueToScreenPosition, MovePointer and AddGradientBreakPoint all
		/// treat an invalid or zero-width range as having no usable scale.
		/// </summary>
		private Range Range
		{
			get
			{
				if (this.gradientPointers.Count == 0)
				{
					return Range.InvalidRange;
				}
				double high = this.gradientPointers[0].NumericValue;
				double low = this.gradientPointers[this.gradientPointers.Count - 1].NumericValue;
				return new Range(high, low);
			}
		}

		public void AddGradientBreakPoint()
		{
			this.AddGradientBreakPoint(this.FindFreeScreenLocation(), this.RuleLive);
		}

		public void RemoveMarkedGradientBreakpoint()
		{
			this.RemoveGradientBreakpoint(this.Marked, this.RuleLive);
		}

		/// <summary>
		/// Mirrors RemoveGradientBreakpoint. A marked valid pointer can be deleted only while more
		/// than two valid pointers exist, which keeps the two ends; a marked invalid pointer can
		/// always be deleted.
		/// </summary>
		public bool HasDeletableBreakPoints()
		{
			bool moreBreakpoints = this.Marked != null;
			bool hasBreakPoints = this.gradientPointers.Count > 2 && this.gradientPointers.Contains(this.Marked);
			bool isMarkedInvalid = this.invalidGradientPointers.Contains(this.Marked);
			return moreBreakpoints && (hasBreakPoints || isMarkedInvalid);
		}

		bool IMessageFilter.PreFilterMessage(ref Message m)
		{
			// Only messages with code 256 are handled. The key is read from WParam masked to the
			// key code, and returning true swallows the message.
			if (!this.IsHandleCreated || this.IsDisposed || m.Msg != 256)
			{
				return false;
			}
			Keys keyData = ((Keys) unchecked((int) ((long) m.WParam))) & Keys.KeyCode;
			switch (keyData)
			{
				// Enter is forwarded to whichever pointer's value picker has focus, valid pointers
				// first, so that it commits the typed value.
				case Keys.Enter:
					for (int i = 0; i < this.gradientPointers.Count; i++)
					{
						ValuePickerControl valuePickerControl = this.gradientPointers[i].ValuePicker;
						if (valuePickerControl.IsFocused)
						{
							valuePickerControl.OnReturnPressed();
							return true;
						}
					}
					for (int i = 0; i < this.invalidGradientPointers.Count; i++)
					{
						ValuePickerControl valuePickerControl = this.invalidGradientPointers[i].ValuePicker;
						if (valuePickerControl.IsFocused)
						{
							valuePickerControl.OnReturnPressed();
							return true;
						}
					}
					return false;

				// Delete removes the marked pointer only when its own picker is unfocused, so
				// Delete inside the text box still edits text. It also requires this control's
				// form to contain focus, because the filter sees keys for all windows.
				case Keys.Delete:
					if (this.Marked != null)
					{
						if (!this.Marked.ValuePicker.IsFocused)
						{
							Form form = this.FindForm();
							if (form != null && form.ContainsFocus)
							{
								this.RemoveMarkedGradientBreakpoint();
								return true;
							}
						}
					}
					return false;

				default:
					return false;
			}
		}

		/// <summary>
		/// ruleCollection is assigned before Uninitialize, which only detaches the previous page
		/// and busy indicator. isReady is reset so the next OnNewResult does a full build, and
		/// InvokeViewStateChanged asks the page to raise ViewStateChanged, which invalidates this
		/// control.
		/// </summary>
		internal void Initialize(Coloring coloring)
		{
			this.ruleCollection = coloring;
			this.Uninitialize();

			this.propertyPage = ControlHelper.GetAncestor<ColoringPropertyPage>(this);
			this.busyIndicator1 = new BusyIndicator(this.components);
			this.busyIndicator1.InternalInitialize(this, () => this.Parent, coloring);

			this.propertyPage.ViewStateChanged += this.PropertyPage_ViewStateChanged;

			this.isReady = false;
			this.propertyPage.InvokeViewStateChanged(this);
		}

		internal void Uninitialize()
		{
			if (this.propertyPage != null)
			{
				this.propertyPage.ViewStateChanged -= this.PropertyPage_ViewStateChanged;
				this.propertyPage = null;
			}
			if (this.busyIndicator1 != null)
			{
				this.busyIndicator1.Dispose();
				this.busyIndicator1 = null;
			}
		}

		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				// Stops any pending display-name jobs that OnMouseMove scheduled with these
				// disposables.
				this.disposables.Dispose();
				if (this.components != null)
				{
					this.components.Dispose();
				}
				// Pointers own their color swatch and value picker, so both lists must be disposed
				// here.
				foreach (GradientPointer item in this.gradientPointers.Concat(this.invalidGradientPointers))
				{
					item.Dispose();
				}

				System.Windows.Forms.Application.RemoveMessageFilter(this);
				this.Uninitialize();
			}
			base.Dispose(disposing);
		}

		private static ContinuousColorRule GetContinuousColorRule(DocumentNode snapshotNode)
		{
			return ColoringComputerResult.GetContinuousColorRule(snapshotNode);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			if (!this.CanPaintDocumentModel())
			{
				return;
			}

			// Without a computed snapshot nothing is painted. Pointer pickers stay hidden until
			// GradientPointer.Draw makes them visible.
			if (this.propertyPage.ComputedResult?.Value == null)
			{
				return;
			}

			// Drawing also places each value picker, because GradientPointer.Draw moves and shows
			// it. The bar is drawn last, over the pointers.
			this.propertyPage.ComputedResult.Read(snapshotNode =>
			{
				ContinuousColorRule snapshotRule = GetContinuousColorRule(snapshotNode);
				if (snapshotRule == null)
				{
					return;
				}
				Graphics g = e.Graphics;
				g.SmoothingMode = SmoothingMode.AntiAlias;
				foreach (GradientPointer gradientPointer in this.invalidGradientPointers)
				{
					gradientPointer.Draw(g, gradientPointer.Equals(this.Marked), snapshotRule);
				}
				foreach (GradientPointer gradientPointer in this.gradientPointers)
				{
					gradientPointer.Draw(g, gradientPointer.Equals(this.Marked), snapshotRule);
				}
				this.Draw(g, snapshotRule.IntervalMode);
			});
		}

		protected override void OnMouseUp(MouseEventArgs e)
		{
			this.Dragged = null;
			// Clearing the Guid ends the sticky gesture, so the next drag starts a new one.
			this.stickyGuid = Guid.Empty;
			this.propertyPage.InvokeViewStateChanged(this);
			base.OnMouseUp(e);
		}

		protected override void OnMouseClick(MouseEventArgs e)
		{
			if (this.RuleLive != null)
			{
				if (e.Button == MouseButtons.Left)
				{
					if (!this.dragging)
					{
						// Each pointer's ColorPointer.Pick gets the click location. Picking is
						// skipped right after a drag, and the flag is reset whatever the button.
						int max = this.gradientPointers.Count;
						// In segments mode Draw shows a color pointer only for the top of each
						// segment, so the last pointer has none to pick.
						max -= this.RuleLive.IntervalMode == IntervalMode.Segments ? 1 : 0;
						for (int i = 0; i < max; i++)
						{
							this.gradientPointers[i].ColorPointer.Pick(e.Location);
						}
						foreach (GradientPointer gradientPointer in this.invalidGradientPointers)
						{
							gradientPointer.ColorPointer.Pick(e.Location);
						}
					}
				}
			}
			this.dragging = false;
		}

		/// <summary>
		/// Any picker that still has focus is committed first, so that typed but unconfirmed text
		/// is not lost when the mouse takes over.
		/// </summary>
		protected override void OnMouseDown(MouseEventArgs e)
		{
			foreach (GradientPointer gradientPointer in this.gradientPointers)
			{
				if (gradientPointer.ValuePicker.IsFocused)
				{
					gradientPointer.ValidateValuePickerREFACTOR_CURRENTLYMODIFIES();

					break;
				}
			}

			foreach (GradientPointer gradientPointer in this.invalidGradientPointers)
			{
				if (gradientPointer.ValuePicker.IsFocused)
				{
					gradientPointer.ValidateValuePickerREFACTOR_CURRENTLYMODIFIES();
					break;
				}
			}

			// Both buttons mark the pointer whose 18-pixel band (Area) contains the point and
			// focus its picker. A right press also records its Y for the context menu.
			if (e.Button == MouseButtons.Left || e.Button == MouseButtons.Right)
			{
				if (e.Button == MouseButtons.Right)
				{
					this.rightClickY = e.Y;
				}

				this.stickyGuid = Guid.NewGuid();

				this.Dragged = null;
				this.Marked = null;
				for (int i = 0; i < this.gradientPointers.Count; i++)
				{
					if (this.gradientPointers[i].Area.Contains(e.Location))
					{
						this.Marked = this.gradientPointers[i];
						this.gradientPointers[i].ValuePicker.Focus();
						if (e.Button == MouseButtons.Left)
						{
							// Allow first and last point to be marked, but not dragged.
							if (i != 0 && i != this.gradientPointers.Count - 1)
							{
								this.Dragged = this.gradientPointers[i];
								this.startVerticalPosition = e.Y;
								this.gradientPointers[i].PlaceElementsFirst();
							}
						}
						break;
					}
				}

				// Invalid pointers are checked after valid ones, so an invalid pointer hit by the
				// same press replaces the mark.
				for (int i = 0; i < this.invalidGradientPointers.Count; i++)
				{
					if (this.invalidGradientPointers[i].Area.Contains(e.Location))
					{
						this.Marked = this.invalidGradientPointers[i];
						this.invalidGradientPointers[i].ValuePicker.Focus();
						break;
					}
				}
			}
			this.dragging = false;
			base.OnMouseDown(e);
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e)
		{
			if (e.Button == MouseButtons.Left)
			{
				this.AddGradientBreakPoint(e.Y, this.RuleLive);
			}
		}

		/// <summary>
		/// Only an inner pointer is dragged. The target Y is clamped between the roundel height and
		/// the bottom of the area the invalid slots leave free. For example, with Height 300 and
		/// two invalid pointers it is clamped to 10..242, and moves of one pixel or less are
		/// ignored.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			if (this.Dragged != null && this.gradientPointers.IndexOf(this.Dragged) != 0 && this.gradientPointers.IndexOf(this.Dragged) != this.gradientPointers.Count - 1)
			{
				int maxPosition = this.Height - this.invalidGradientPointers.Count * 24 - GradientRoundelHeight;
				int minPosition = GradientRoundelHeight;
				int newPosition = Math.Min(Math.Max(e.Y, minPosition), maxPosition);
				if (Math.Abs(newPosition - this.startVerticalPosition) > 1)
				{
					ValuePickerControlValueHolder valuePickerControlValueHolder = null;
					// All moves of one press share stickyGuid. The lambda updates
					// startVerticalPosition, so each later move is measured from the last applied
					// one.
					this.ruleCollection.Transactions.ExecuteStickyTransaction(this.stickyGuid, () =>
					{
						valuePickerControlValueHolder = this.MovePointer(newPosition - this.startVerticalPosition);
						this.startVerticalPosition = newPosition;
						this.dragging = true;
					});

					// The display text for the dragged value is computed by a job. Its result is
					// set on the picker on the application thread unless the job was canceled or
					// the picker was disposed, and the sink is disposed on every path.
					if (valuePickerControlValueHolder != null)
					{
						ValuePickerControl valuePickerControl = valuePickerControlValueHolder.ValuePickerControl;
						if (valuePickerControl != null)
						{
							IJobSink<string> jobSink = JobSinkFactory.CreateDataSink(this.Dragged.ColorBreakpoint, Trigger.CreatePropertyTrigger(this.Dragged.ColorBreakpoint.ValueKeeper, ConditionValueKeeper.PropertyNames.ConditionValue, ConditionValueKeeper.PropertyNames.ManualDisplayName), breakPoint => breakPoint.ValueKeeper.AutomaticDisplayName, () =>
							{
								// Do nothing.
							});
							jobSink.Enqueue(container =>
							{
								if (container.IsCanceled)
								{
									container.Dispose();
									jobSink.Dispose();
									return;
								}

								try
								{
									container.InvokeAsynchronouslyOnApplicationThread(this.disposables, () =>
									{
										try
										{
											using (container)
											{
												if (!container.IsCanceled && !valuePickerControl.IsDisposed)
												{
													string content = container.Result;
													valuePickerControl.SetContent(valuePickerControlValueHolder.ConditionValue.Type, content);
												}
											}
										}
										finally
										{
											jobSink.Dispose();
										}
									});
								}
								catch (TargetInvocationException)
								{
									jobSink.Dispose();
								}
							});
						}
					}
				}
			}
			// Refresh repaints on every mouse move, with or without a drag.
			this.Refresh();
			base.OnMouseMove(e);
		}

		protected override void OnMouseLeave(EventArgs e)
		{
			this.Dragged = null;
			base.OnMouseLeave(e);
		}

		protected override void OnResize(EventArgs e)
		{
			if (this.propertyPage == null)
			{
				return;
			}
			// Positions are recomputed from the snapshot on resize, except during a drag, so the
			// dragged pointer stays under the mouse.
			StreamingSnapshotResult<DocumentNode, ColoringComputerResult> computedResult = this.propertyPage.ComputedResult;
			if (this.gradientPointers != null && this.Dragged == null && computedResult != null)
			{
				computedResult.Read(node =>
				{
					ContinuousColorRule snapshotRule = GetContinuousColorRule(node);
					this.SetPositions(snapshotRule);
				});
			}
			base.OnResize(e);
		}

		/// <summary>
		/// The snapshot is recomputed when the rule's appearance subtree, the plot's rule result,
		/// the coloring's default color or the plot's values change. A null coloring never
		/// triggers.
		/// </summary>
		public static Trigger GetComputerTrigger(Coloring ruleCollection)
		{
			if (ruleCollection == null)
			{
				return Trigger.NeverTrigger;
			}
			Trigger appearanceTrigger = ContinuousColorRule.CreateAppearanceSubTreeTrigger(ruleCollection);
			Trigger ruleResultTrigger = Trigger.CreatePropertyTrigger(ruleCollection.Context.GetAncestor<Visualization>().PlotDataModel, PlotDataModel.PropertyNames.RuleResult);
			Trigger colorTrigger = Trigger.CreatePropertyTrigger(ruleCollection, Coloring.PropertyNames.DefaultColor);
			Trigger valuesTrigger = ruleCollection.Context.GetAncestor<Visualization>().PlotDataModel.ValuesTrigger;

			return Trigger.CreateCompositeTrigger(appearanceTrigger, ruleResultTrigger, colorTrigger, valuesTrigger);
		}

		/// <summary>
		/// Evaluates the plot's views before the snapshot is read, and records whether streaming
		/// data is still awaited.
		/// </summary>
		public static void OnCompute(DocumentNode node, ColoringComputerResult result)
		{
			PlotDataModel plot = node.Context.GetAncestor<Visualization>().PlotDataModel;
			plot.EvaluateViews();
			result.IsAwaitingStreamingData = plot.IsAwaitingStreamingData();
		}

		/// <summary>
		/// Applies a finished snapshot. isReady before the call decides whether this is a full
		/// build (false) or a streaming refresh (true), and only a full build raises
		/// MarkingChanged. The resetter holds isUpdating for the whole rebuild, so pointer and
		/// picker events raised by it are ignored.
		/// </summary>
		public void OnNewResult()
		{
			if (this.ruleCollection == null || this.propertyPage == null)
			{
				return;
			}

			using (new IsUpdatingResetter(this, true))
			{
				if (this.propertyPage.ComputedResult?.Value == null)
				{
					return;
				}
				bool isStreaming = this.isReady;
				this.isReady = true;
				this.propertyPage.ComputedResult.Read(node =>
				{
					ContinuousColorRule snapshotRule = GetContinuousColorRule(node);
					if (snapshotRule != null)
					{
						this.BuildLayout(snapshotRule, isStreaming);
					}
				});
				if (!isStreaming)
				{
					this.OnMarkingChanged(EventArgs.Empty);
				}
				if (this.busyIndicator1 != null)
				{
					this.busyIndicator1.Busy = false;
				}
			}
			this.Invalidate();
		}

		/// <summary>
		/// Marks the next result as a full build and shows the busy indicator until OnNewResult
		/// clears it.
		/// </summary>
		public void OnEnterProgress()
		{
			this.isReady = false;
			if (this.busyIndicator1 != null)
			{
				this.busyIndicator1.Busy = true;
			}
		}

		/// <summary>
		/// Fills one bar segment with a vertical gradient. The brush angle of 90 runs topColor at
		/// the rectangle's top edge down to bottomColor at its bottom edge. A zero-size rectangle
		/// returns early, because LinearGradientBrush rejects empty bounds.
		/// </summary>
		private static void DrawGradientSegment(Graphics graphics, Color topColor, Color bottomColor, Rectangle bounds)
		{
			if (bounds.Width == 0 || bounds.Height == 0)
			{
				return;
			}
			using (GraphicsPath path = new GraphicsPath())
			{
				if (bounds.Height < GradientEllipseThreshold)
				{
					path.AddEllipse(bounds);
				}
				else
				{
					// For tall segments a capsule is built: the upper half of a 15x10 ellipse at
					// the top and the lower half of one at the bottom, joined by two vertical
					// lines.
					Rectangle topEllipse = new Rectangle(bounds.Left, bounds.Top, GradientWidth, GradientRoundelHeight);
					Rectangle bottomEllipse = new Rectangle(bounds.Left, bounds.Bottom - GradientRoundelHeight, GradientWidth,
															GradientRoundelHeight);

					path.AddArc(topEllipse, 180, 180);
					path.AddLine(new Point(topEllipse.Right, topEllipse.Bottom), new Point(bottomEllipse.Right, bottomEllipse.Top));
					path.AddArc(bottomEllipse, 360, 180);
					path.AddLine(new Point(bottomEllipse.Left, bottomEllipse.Top), new Point(topEllipse.Left, topEllipse.Bottom));
					path.CloseFigure();
				}

				using (LinearGradientBrush brush = new LinearGradientBrush(bounds, topColor, bottomColor, 90))
				{
					brush.GammaCorrection = FeatureToggles.GammaCorrectColorInterpolation;
					graphics.FillPath(brush, path);
				}
				using (Pen pen = new Pen(gradientLineColor, GradientLineWidth))
				{
					graphics.DrawPath(pen, path);
				}
			}
		}

		/// <summary>
		/// Walks consecutive pointer pairs. The earlier pointer in the list is the lower one on
		/// screen. For example, Y values of 200 and 100 give a segment at Y 102 with height 96,
		/// leaving 2 pixels free at each pointer.
		/// </summary>
		private void Draw(Graphics graphics, IntervalMode mode)
		{
			GradientPointer top = null;

			foreach (GradientPointer gradientPointer in this.gradientPointers)
			{
				if (top == null)
				{
					top = gradientPointer;
				}
				else
				{
					GradientPointer bottom = gradientPointer;
					Rectangle area = new Rectangle(GradientXPosition, bottom.VerticalPosition + 2, GradientWidth,
												   top.VerticalPosition - bottom.VerticalPosition - 4);
					// Segments mode fills each segment with one color and draws that segment's
					// color pointer at its midpoint.
					if (mode == IntervalMode.Segments)
					{
						// In segments mode the whole segment takes the lower pointer's color, and
						// its swatch is drawn at 96 / 2 + 102 = 150 in the example above.
						DrawGradientSegment(graphics, top.Color, top.Color, area);
						top.ColorPointer.Draw(graphics, area.Height / 2 + area.Top, false);
					}
					else
					{
						// In gradient mode the upper pointer's color is passed as topColor, so the
						// fill blends from the upper pointer's color to the lower one's.
						DrawGradientSegment(graphics, bottom.Color, top.Color, area);
					}
					top = bottom;
				}
			}
		}

		/// <summary>
		/// Invalid pointers get Y values 9, 33, 57 and so on. Valid pointers are placed by value,
		/// or spread evenly when all values are equal; RecalculatePositions then separates inner
		/// pointers that are too close.
		/// </summary>
		private void SetPositions(ContinuousColorRule snapshotRule)
		{
			if (snapshotRule == null)
			{
				return;
			}

			int invalidValueArea = 0;
			foreach (GradientPointer gradientPointer in this.invalidGradientPointers)
			{
				gradientPointer.VerticalPosition = invalidValueArea + 9;
				invalidValueArea += PointerHeight;
			}
			if (this.Range.IsValidRange)
			{
				// With a zero-width range values give no scale, so points are spread evenly. For
				// example, Height 300 with no invalid pointers and three points gives an available
				// space of 276 and a step of 138, which places indices 0, 1 and 2 at 285, 147 and
				// 9.
				if (this.Range.Width == 0)
				{
					int numberOfPoints = this.gradientPointers.Count;
					int availableSpace = this.Height - invalidValueArea - 24;
					if (numberOfPoints == 1)
					{
						this.gradientPointers[0].VerticalPosition = TopPadding + invalidValueArea + availableSpace / 2;
					}
					else
					{
						for (int i = 0; i < numberOfPoints; i++)
						{
							GradientPointer currentPoint = this.gradientPointers[i];
							int sectionDifference = numberOfPoints - 1 - i;
							currentPoint.VerticalPosition = TopPadding + invalidValueArea +
															(int) (availableSpace / (double) (numberOfPoints - 1)) * sectionDifference;
						}
					}
				}
				else
				{
					foreach (GradientPointer gradientPointer in this.gradientPointers)
					{
						int screenPosition;
						// Pointers whose value cannot be mapped keep their current Y.
						bool valid = this.ValueToScreenPosition(gradientPointer.NumericValue, this.invalidGradientPointers.Count, out screenPosition);
						if (valid)
						{
							gradientPointer.VerticalPosition = screenPosition;
						}
					}
				}
			}

			this.RecalculatePositions();
		}

		/// <summary>
		/// A key is returned only when the rule's result has additional values for the current
		/// category. A null key makes BuildLayout treat every breakpoint as invalid.
		/// </summary>
		private RuleResultKey GetRuleResultKey(ContinuousColorRule rule)
		{
			RuleResult ruleResult = rule.GetResult();
			bool hasVars = ruleResult != null;
			if (hasVars)
			{
				RuleResultKey resultKey = new RuleResultKey(this.GetCurrentPropertyPageKey());
				if (ruleResult.HasAdditionalValues(resultKey))
				{
					return resultKey;
				}
			}
			return null;
		}

		/// <summary>
		/// With exactly two pointers both are ends and never move. Otherwise inner pointers are
		/// pushed apart until neighbours are at least 24 pixels apart, with the first and last
		/// pointers fixed. Each pass is capped at one pixel short of the opposite neighbour, so a
		/// crowded list may run all 50 iterations.
		/// </summary>
		private void RecalculatePositions()
		{
			if (this.gradientPointers.Count == 2)
			{
				return;
			}
			bool changed = true;
			for (int iteration = 0; changed && iteration < 50; iteration++)
			{
				changed = false;
				// The downward pass puts each inner pointer at least 24 pixels below its upper
				// neighbour, but not past the pointer under it.
				for (int i = this.gradientPointers.Count - 2; i > 0; i--)
				{
					if (this.gradientPointers[i].VerticalPosition - this.gradientPointers[i + 1].VerticalPosition < 24)
					{
						int maxVerticalPosition = this.gradientPointers[i - 1].VerticalPosition - 1;
						this.gradientPointers[i].VerticalPosition = Math.Min(this.gradientPointers[i + 1].VerticalPosition + 24,
																			 maxVerticalPosition);
						changed = true;
					}
				}
				// The upward pass puts each inner pointer at least 24 pixels above its lower
				// neighbour, but not past the pointer over it.
				for (int i = 1; i < this.gradientPointers.Count - 1; i++)
				{
					if (this.gradientPointers[i - 1].VerticalPosition - this.gradientPointers[i].VerticalPosition < 24)
					{
						int minVerticalPosition = this.gradientPointers[i + 1].VerticalPosition + 1;
						this.gradientPointers[i].VerticalPosition = Math.Max(this.gradientPointers[i - 1].VerticalPosition - 24,
																			 minVerticalPosition);
						changed = true;
					}
				}
			}
		}

		/// <summary>
		/// The new pointer is placed by value when the range allows, otherwise in the middle of the
		/// widest gap. It is appended, and BuildLayout then replaces the list with its sorted copy.
		/// </summary>
		private GradientPointer AddGradientPointer(ColorBreakpoint breakpoint, double numericValue)
		{
			GradientPointer gradientPointer = new GradientPointer(this, breakpoint, numericValue);
			bool validScreenPosition = false;
			int screenPosition;
			if (this.ValueToScreenPosition(numericValue, this.invalidGradientPointers.Count, out screenPosition))
			{
				gradientPointer.VerticalPosition = screenPosition;
				validScreenPosition = true;
			}
			if (!validScreenPosition)
			{
				gradientPointer.VerticalPosition = this.FindFreeScreenLocation();
			}
			this.gradientPointers.Add(gradientPointer);
			return gradientPointer;
		}

		/// <summary>
		/// Adds a breakpoint at a screen height inside one transaction. Without a usable range, or
		/// for a coloring with no rule type, a Min breakpoint is added instead and the list is re-sorted. If the
		/// conversion to the rule's type fails, nothing is added.
		/// </summary>
		private void AddGradientBreakPoint(int screenLocation, ContinuousColorRule liveRule)
		{
			liveRule.Transactions.ExecuteTransaction(() =>
			{
				Range colorRange = this.Range;
				if (!colorRange.IsValidRange || colorRange.Width == 0 || this.ruleCollection.RuleType == ColorRuleType.None)
				{
					// Without a scale no value can be derived from the screen height, so a Min
					// breakpoint is added instead.
					liveRule.Breakpoints.Add(ConditionValue.MinValue, this.GetNewColor());
					liveRule.Breakpoints.SortBreakpointsByBreakpointType();
					return;
				}

				double value;
				// The control adds no pointer here. The new breakpoint appears as a pointer when
				// the next snapshot is applied in BuildLayout.
				if (this.ScreenPositionToValue(screenLocation, out value))
				{
					if (this.ruleCollection.RuleType == ColorRuleType.Numeric)
					{
						liveRule.Breakpoints.Add(ConditionValue.CreateLiteral(value), this.GetNewColor());
					}
					else if (this.ruleCollection.RuleType == ColorRuleType.TimeSpan)
					{
						object valueAsSpecifiedType;
						if (DataType.TryConvertFromNumeric(value, out valueAsSpecifiedType, DataType.TimeSpan))
						{
							liveRule.Breakpoints.Add(ConditionValue.CreateLiteral(valueAsSpecifiedType, DataType.TimeSpan), this.GetNewColor());
						}
					}
					else if (this.ruleCollection.RuleType == ColorRuleType.Date)
					{
						object valueAsSpecifiedType;
						if (DataType.TryConvertFromNumeric(value, out valueAsSpecifiedType, DataType.Date))
						{
							DateTime dateTime = (DateTime) valueAsSpecifiedType;
							// Dates keep only year, month and day, so the time of day from the
							// interpolated value is dropped.
							liveRule.Breakpoints.Add(ConditionValue.CreateLiteral(new DateTime(dateTime.Year, dateTime.Month, dateTime.Day),
																				  DataType.Date), this.GetNewColor());
						}
					}
					else if (this.ruleCollection.RuleType == ColorRuleType.Time)
					{
						object valueAsSpecifiedType;
						if (DataType.TryConvertFromNumeric(value, out valueAsSpecifiedType, DataType.Time))
						{
							liveRule.Breakpoints.Add(ConditionValue.CreateLiteral(valueAsSpecifiedType, DataType.Time), this.GetNewColor());
						}
					}
					else if (this.ruleCollection.RuleType == ColorRuleType.DateTime)
					{
						object valueAsSpecifiedType;
						if (DataType.TryConvertFromNumeric(value, out valueAsSpecifiedType, DataType.DateTime))
						{
							liveRule.Breakpoints.Add(ConditionValue.CreateLiteral(valueAsSpecifiedType, DataType.DateTime), this.GetNewColor());
						}
					}
					this.Invalidate();
				}
			});
		}

		private CategoryKey GetCurrentPropertyPageKey()
		{
			return this.propertyPage.CategoryKey ?? new CategoryKey("Color");
		}

		/// <summary>
		/// Gathers every color in use by the coloring's continuous breakpoints and conditional
		/// rules. The last eight palette entries are tried in order first, and only when all of
		/// them are used, or the palette has eight or fewer entries, does ColorPalette.SelectColor
		/// choose.
		/// </summary>
		private Color GetNewColor()
		{
			List<Color> usedColors = new List<Color>();
			if (this.ruleCollection != null)
			{
				foreach (ColorRule colorRule in this.ruleCollection)
				{
					if (colorRule is ContinuousColorRule)
					{
						foreach (ColorBreakpoint colorPoint in ((ContinuousColorRule) colorRule).Breakpoints)
						{
							usedColors.Add(colorPoint.Color);
						}
					}
					else if (colorRule is ConditionalColorRule)
					{
						usedColors.Add(((ConditionalColorRule) colorRule).Color);
					}
				}
			}
			if (ColorPalette.PaletteColors.Length > 8)
			{
				for (int i = ColorPalette.PaletteColors.Length - 8; i < ColorPalette.PaletteColors.Length; i++)
				{
					if (!usedColors.Contains(ColorPalette.PaletteColors[i]))
					{
						return ColorPalette.PaletteColors[i];
					}
				}
			}

			return ColorPalette.SelectColor(ColorPalette.PaletteColors, usedColors);
		}

		/// <summary>
		/// Moves the dragged pointer by the given distance and converts its new position to a value
		/// of the rule's type. Returns null when no move is possible: while updating, without a
		/// usable range, or when the picker holds an expression rather than a
		/// literal.
		/// </summary>
		private ValuePickerControlValueHolder MovePointer(int distance)
		{
			if (this.IsUpdating)
			{
				return null;
			}
			if (!this.Range.IsValidRange || this.Range.Width == 0)
			{
				return null;
			}
			ValuePickerControl dragValuePicker = this.Dragged.ValuePicker;
			if (dragValuePicker.PickerMode == PickerMode.Expression)
			{
				return null;
			}

			ConditionValue newValue = ConditionValue.Empty;
			this.ruleCollection.Transactions.ExecuteTransaction(() =>
			{
				// Clamps the dragged Y to one pixel beyond the outer pointers. For example, with
				// the first pointer at 300, the last at 20 and a proposed Y of 10, Max(10, 19)
				// gives 19 and Min(19, 301) keeps 19.
				int maxVerticalPosition = this.gradientPointers[this.gradientPointers.Count - 1].VerticalPosition - 1;
				int limVerticalPosition = this.gradientPointers[0].VerticalPosition + 1;
				this.Dragged.VerticalPosition = Math.Min(Math.Max(this.Dragged.VerticalPosition + distance,
																  maxVerticalPosition), limVerticalPosition);

				double value;
				// The dragged pointer is excluded from the neighbour search, so its value is
				// interpolated between the pointers around its new Y.
				if (this.ScreenPositionToValue(this.Dragged.VerticalPosition, this.Dragged, out value))
				{
					object valueInSpecifiedType;
					// The picker mode is switched to match the rule type before the value is
					// converted.
					if (this.ruleCollection.RuleType == ColorRuleType.Date)
					{
						dragValuePicker.PickerMode = PickerMode.Date;
						if (DataType.TryConvertFromNumeric(value, out valueInSpecifiedType, DataType.Date))
						{
							newValue = ConditionValue.CreateLiteral(valueInSpecifiedType, DataType.Date);
						}
					}
					else if (this.ruleCollection.RuleType == ColorRuleType.Time)
					{
						dragValuePicker.PickerMode = PickerMode.Time;
						if (DataType.TryConvertFromNumeric(value, out valueInSpecifiedType, DataType.Time))
						{
							newValue = ConditionValue.CreateLiteral(valueInSpecifiedType, DataType.Time);
						}
					}
					else if (this.ruleCollection.RuleType == ColorRuleType.DateTime)
					{
						dragValuePicker.PickerMode = PickerMode.DateTime;
						if (DataType.TryConvertFromNumeric(value, out valueInSpecifiedType, DataType.DateTime))
						{
							newValue = ConditionValue.CreateLiteral(valueInSpecifiedType, DataType.DateTime);
						}
					}
					else if (this.ruleCollection.RuleType == ColorRuleType.TimeSpan)
					{
						dragValuePicker.PickerMode = PickerMode.TimeSpan;
						if (DataType.TryConvertFromNumeric(value, out valueInSpecifiedType, DataType.TimeSpan))
						{
							newValue = ConditionValue.CreateLiteral(valueInSpecifiedType, DataType.TimeSpan);
						}
					}
					else
					{
						dragValuePicker.PickerMode = PickerMode.Numeric;
						valueInSpecifiedType = value;
						newValue = ConditionValue.CreateLiteral(valueInSpecifiedType);
					}
					this.Dragged.ColorBreakpoint.Value = newValue;
				}
			});
			return new ValuePickerControlValueHolder(dragValuePicker, newValue);
		}

		private bool ScreenPositionToValue(int screenPosition, out double value)
		{
			return this.ScreenPositionToValue(screenPosition, null, out value);
		}

		/// <summary>
		/// Linear interpolation between the nearest pointers above and below position. For example,
		/// with the upper neighbour at Y 20 holding 100 and the lower one at Y 120 holding 0, Y 70
		/// gives percentInterval = 1 - 50/100 = 0.5 and value 50.
		/// </summary>
		private bool ScreenPositionToValue(int position, GradientPointer dragged, out double value)
		{
			value = 0;

			// A single pointer yields 0, and no pointers yields failure.
			if (this.gradientPointers.Count == 1)
			{
				return true;
			}
			if (this.gradientPointers.Count == 0)
			{
				return false;
			}
			GradientPointer topPointer = this.gradientPointers[0];
			GradientPointer bottomPointer = this.gradientPointers[this.gradientPointers.Count - 1];
			// topPointer ends as the closest pointer below position (larger Y), and bottomPointer
			// as the closest pointer above it.
			foreach (GradientPointer gradientPointer in this.gradientPointers)
			{
				if (gradientPointer.Equals(dragged))
				{
					continue;
				}
				int screenPosition = gradientPointer.VerticalPosition;
				if (screenPosition < topPointer.VerticalPosition && screenPosition > position)
				{
					topPointer = gradientPointer;
				}
				else if (screenPosition > bottomPointer.VerticalPosition && screenPosition < position)
				{
					bottomPointer = gradientPointer;
				}
			}
			// Neighbours at the same Y would divide by zero, so no value is produced.
			if (topPointer.VerticalPosition == bottomPointer.VerticalPosition)
			{
				return false;
			}
			double newHigh = bottomPointer.NumericValue;
			double newLow = topPointer.NumericValue;
			float percentInterval = 1 - (float) (position - bottomPointer.VerticalPosition) /
									(float) (topPointer.VerticalPosition - bottomPointer.VerticalPosition);
			value = percentInterval * (newHigh - newLow) + newLow;
			return true;
		}

		/// <summary>
		/// Maps a value onto the area below the invalid slots: the range's high value lands at Y 9
		/// plus that area, and its low value near the bottom. For example, Height 300, no invalid
		/// pointers and a range of 0..100 map 25 to 276 * 0.75 + 9 = 216.
		/// </summary>
		private bool ValueToScreenPosition(double value, int invalidPoints, out int screenPosition)
		{
			Range colorRange = this.Range;
			if (colorRange.IsValidRange && colorRange.Width > 0)
			{
				int invalidPointsArea = invalidPoints * PointerHeight;
				double position = (value - colorRange.Low) / (colorRange.High - colorRange.Low);
				screenPosition = (int) Math.Round((this.Height - PointerHeight - invalidPointsArea) * (1 - position) + 9 + invalidPointsArea);
				return true;
			}
			screenPosition = 0;
			return false;
		}

		/// <summary>
		/// Rebuilds pointers from the snapshot rule, reusing pointers whose breakpoint still exists
		/// so that pickers and focus survive. The Min/Max flags limit the quick-pick menus to one
		/// Min and one Max breakpoint.
		/// </summary>
		private void BuildLayout(ContinuousColorRule rule, bool isStreaming)
		{
			this.SuspendLayout();
			bool hasMinRule = false, hasMaxRule = false;
			foreach (ColorBreakpoint colorBreakpoint in rule.Breakpoints)
			{
				if (colorBreakpoint.Value.Type == ConditionValueType.MaxValue)
				{
					hasMaxRule = true;
				}
				if (colorBreakpoint.Value.Type == ConditionValueType.MinValue)
				{
					hasMinRule = true;
				}
			}
			RuleResultKey ruleResultKey = this.GetRuleResultKey(rule);

			// Without a result key nothing can be placed on the bar. All valid pointers are
			// dropped, and every breakpoint is shown as an invalid pointer.
			if (ruleResultKey == null)
			{
				foreach (GradientPointer gradientPointer in this.gradientPointers)
				{
					gradientPointer.Dispose();
					this.Controls.Remove(gradientPointer.ValuePicker);
				}

				this.Marked = null;
				this.Dragged = null;
				this.gradientPointers.Clear();
				List<ColorBreakpoint> invalidBreakpoints = new List<ColorBreakpoint>(rule.Breakpoints);
				this.UpdateControl_InvalidPoints(invalidBreakpoints, isStreaming, hasMinRule, hasMaxRule);
			}
			else
			{
				List<ColorBreakpoint> invalidColorBreakpoints = rule.GetInvalidBreakpoints(ruleResultKey);
				this.UpdateControl_InvalidPoints(invalidColorBreakpoints, isStreaming, hasMinRule, hasMaxRule);

				List<Pair<ColorBreakpoint, double>> orderedBreakpoints = rule.GetOrderedBreakpoints(ruleResultKey);

				// Iterating backwards keeps the indices of the remaining items valid when RemoveAt
				// removes one.
				int i = this.gradientPointers.Count - 1;
				while (i >= 0)
				{
					Pair<ColorBreakpoint, double> orderedPoint = orderedBreakpoints.Find(entry => entry.First == this.gradientPointers[i].ColorBreakpoint);
					if (orderedPoint == null)
					{
						if (this.gradientPointers[i].Equals(this.Marked))
						{
							this.Marked = null;
						}
						if (this.gradientPointers[i].Equals(this.Dragged))
						{
							this.Dragged = null;
						}
						this.gradientPointers[i].Dispose();
						this.Controls.Remove(this.gradientPointers[i].ValuePicker);
						this.gradientPointers.RemoveAt(i);
					}
					else
					{
						this.gradientPointers[i].NumericValue = orderedPoint.Second;
						this.gradientPointers[i].UpdateColor();
					}
					i--;
				}

				List<GradientPointer> sortedPointers = new List<GradientPointer>(orderedBreakpoints.Count);
				// Tab indexes count down from the breakpoint count, so tabbing runs through the
				// invalid pointers (0, 1, ...) and then down the bar from its top. For example,
				// five breakpoints with two invalid give valid tab indexes of 4, 3 and 2.
				int tabIndex = rule.Breakpoints.Count;
				foreach (Pair<ColorBreakpoint, double> orderedPoint in orderedBreakpoints)
				{
					GradientPointer gradientPointer = this.gradientPointers.Find(pointer => pointer.ColorBreakpoint == orderedPoint.First);
					if (gradientPointer != null)
					{
						sortedPointers.Add(gradientPointer);
						gradientPointer.UpdateValuePicker(isStreaming, hasMinRule, hasMaxRule);
					}
					else
					{
						GradientPointer newPointer = this.AddGradientPointer(orderedPoint.First, orderedPoint.Second);
						newPointer.ValuePicker.Initialize(rule.Context.GetAncestor<Coloring>());
						sortedPointers.Add(newPointer);
						// A newly created picker always gets full content, whether or not this is
						// a streaming update.
						newPointer.UpdateValuePicker(hasMinRule, hasMaxRule);
					}
					GradientPointer addedPointer = sortedPointers[sortedPointers.Count - 1];
					addedPointer.Invalid = false;
					this.errorProvider.SetError(addedPointer.ValuePicker, string.Empty);
					addedPointer.ValuePicker.TabIndex = --tabIndex;
				}

				this.gradientPointers = sortedPointers;
			}
			// Positions are kept during a drag, so the pointer under the mouse does not jump to
			// its computed Y.
			if (this.Dragged == null)
			{
				this.SetPositions(rule);
			}
			this.ResumeLayout();
		}

		/// <summary>
		/// Reconciles invalid pointers the same way as the valid ones. Stale pointers are disposed,
		/// kept ones are refreshed, and new ones are created with a NaN value and an error icon;
		/// tab indexes follow list order from 0.
		/// </summary>
		private void UpdateControl_InvalidPoints(List<ColorBreakpoint> invalidBreakpoints, bool isStreaming, bool hasMinRule, bool hasMaxRule)
		{
			int i = this.invalidGradientPointers.Count - 1;
			while (i >= 0)
			{
				if (!invalidBreakpoints.Exists(point => point == this.invalidGradientPointers[i].ColorBreakpoint))
				{
					if (this.invalidGradientPointers[i].Equals(this.Marked))
					{
						this.Marked = null;
					}
					this.invalidGradientPointers[i].Dispose();
					this.Controls.Remove(this.invalidGradientPointers[i].ValuePicker);
					this.invalidGradientPointers.RemoveAt(i);
				}
				i--;
			}

			List<GradientPointer> currentInvalidPointers = new List<GradientPointer>(invalidBreakpoints.Count);
			int tabIndex = 0;
			foreach (ColorBreakpoint invalidpoint in invalidBreakpoints)
			{
				GradientPointer gradientPointer = this.invalidGradientPointers.Find(pointer => pointer.ColorBreakpoint == invalidpoint);
				if (gradientPointer != null)
				{
					currentInvalidPointers.Add(gradientPointer);
					gradientPointer.UpdateColor();
					gradientPointer.UpdateValuePicker(isStreaming, hasMinRule, hasMaxRule);
				}
				else
				{
					GradientPointer invalidPointer = new GradientPointer(this, invalidpoint, double.NaN);
					invalidPointer.ValuePicker.Initialize(invalidpoint.Context.GetAncestor<Coloring>());
					invalidPointer.Invalid = true;
					this.errorProvider.SetError(invalidPointer.ValuePicker, Resources.ColorValueCreationError);
					invalidPointer.UpdateValuePicker(hasMinRule, hasMaxRule);
					currentInvalidPointers.Add(invalidPointer);
				}
				currentInvalidPointers[currentInvalidPointers.Count - 1].ValuePicker.TabIndex = tabIndex++;
			}
			this.invalidGradientPointers = currentInvalidPointers;
		}

		/// <summary>
		/// Valid pointers can be removed only while more than two exist, but invalid ones always
		/// can. When a pointer is found, its picker leaves the control, its breakpoint leaves the
		/// rule, the mark is cleared and the pointer is disposed.
		/// </summary>
		private void RemoveGradientBreakpoint(GradientPointer gradientPointer, ContinuousColorRule rule)
		{
			if (gradientPointer != null)
			{
				bool containsPointer = false;
				if (this.gradientPointers.Count > 2)
				{
					containsPointer = this.gradientPointers.Remove(gradientPointer);
				}
				if (!containsPointer)
				{
					containsPointer = this.invalidGradientPointers.Remove(gradientPointer);
				}
				if (containsPointer)
				{
					this.Controls.Remove(gradientPointer.ValuePicker);
					rule.Breakpoints.RemoveBreakpoint(gradientPointer.ColorBreakpoint);
					if (this.Marked != null && this.Marked.Equals(gradientPointer))
					{
						this.Marked = null;
					}
					gradientPointer.Dispose();
					this.Invalidate();
				}
			}
		}

		/// <summary>
		/// Returns the midpoint of the widest gap between neighbours. For example, Y values 200,
		/// 150 and 40 give gaps of 50 and 110, so the result is (40 + 150) / 2 = 95. With fewer
		/// than two pointers the result is 0.
		/// </summary>
		private int FindFreeScreenLocation()
		{
			int maxDistance = 0;
			int location = 0;
			for (int i = 1; i < this.gradientPointers.Count; i++)
			{
				int distance = this.gradientPointers[i - 1].VerticalPosition - this.gradientPointers[i].VerticalPosition;
				if (distance > maxDistance)
				{
					maxDistance = distance;
					location = (this.gradientPointers[i].VerticalPosition + this.gradientPointers[i - 1].VerticalPosition) / 2;
				}
			}
			return location;
		}

		private void PropertyPage_ViewStateChanged(object sender, EventArgs e)
		{
			this.Invalidate();
		}

		private void OnMarkingChanged(EventArgs eventArgs)
		{
			if (this.MarkingChanged != null)
			{
				this.MarkingChanged(this, eventArgs);
			}
		}

		/// <summary>
		/// A marked pointer's Y takes precedence over the right-click Y. The add then runs inside
		/// this transaction and the one AddGradientBreakPoint opens itself.
		/// </summary>
		private void AddPointToolStripMenuItem_Click(object sender, EventArgs e)
		{
			if (this.Marked != null)
			{
				this.rightClickY = this.Marked.VerticalPosition;
			}
			this.ruleCollection.Transactions.ExecuteTransaction(() => this.AddGradientBreakPoint(this.rightClickY, this.RuleLive));
		}

		private void DeletePointToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.ruleCollection.Transactions.ExecuteTransaction(() => this.RemoveGradientBreakpoint(this.Marked, this.RuleLive));
		}

		/// <summary>
		/// Resetting is left to the IColoringHost service from the coloring's context.
		/// </summary>
		private void ResetToolStripMenuItem_Click(object sender, EventArgs e)
		{
			this.ruleCollection.Context.GetService<IColoringHost>().ResetColoring(this.ruleCollection, true);
		}

		/// <summary>
		/// Delete is enabled under the same rule that RemoveGradientBreakpoint applies.
		/// </summary>
		private void GradientContextMenuStrip_Opening(object sender, CancelEventArgs e)
		{
			this.deletePointToolStripMenuItem.Enabled = this.HasDeletableBreakPoints();
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			ToolStripSeparator toolStripSeparator1;
			ComponentResourceManager resources = new ComponentResourceManager(typeof(GradientControl));
			this.gradientContextMenuStrip = new ContextMenuStrip(this.components);
			this.addPointToolStripMenuItem = new ToolStripMenuItem();
			this.deletePointToolStripMenuItem = new ToolStripMenuItem();
			this.resetToolStripMenuItem = new ToolStripMenuItem();
			this.errorProvider = new ErrorProvider(this.components);
			this.busyIndicator1 = new BusyIndicator(this.components);
			toolStripSeparator1 = new ToolStripSeparator();
			this.gradientContextMenuStrip.SuspendLayout();
			((ISupportInitialize) this.errorProvider).BeginInit();
			this.SuspendLayout();
			// 
			// toolStripSeparator1
			// 
			toolStripSeparator1.Name = "toolStripSeparator1";
			resources.ApplyResources(toolStripSeparator1, "toolStripSeparator1");
			// 
			// gradientContextMenuStrip
			// 
			this.gradientContextMenuStrip.Items.AddRange(new ToolStripItem[]
			{
				this.addPointToolStripMenuItem,
				this.deletePointToolStripMenuItem,
				toolStripSeparator1,
				this.resetToolStripMenuItem
			});
			this.gradientContextMenuStrip.Name = "gradientContextMenuStrip";
			resources.ApplyResources(this.gradientContextMenuStrip, "gradientContextMenuStrip");
			this.gradientContextMenuStrip.Opening += this.GradientContextMenuStrip_Opening;
			// 
			// addPointToolStripMenuItem
			// 
			this.addPointToolStripMenuItem.Name = "addPointToolStripMenuItem";
			resources.ApplyResources(this.addPointToolStripMenuItem, "addPointToolStripMenuItem");
			this.addPointToolStripMenuItem.Click += this.AddPointToolStripMenuItem_Click;
			// 
			// deletePointToolStripMenuItem
			// 
			this.deletePointToolStripMenuItem.Name = "deletePointToolStripMenuItem";
			resources.ApplyResources(this.deletePointToolStripMenuItem, "deletePointToolStripMenuItem");
			this.deletePointToolStripMenuItem.Click += this.DeletePointToolStripMenuItem_Click;
			// 
			// resetToolStripMenuItem
			// 
			this.resetToolStripMenuItem.Name = "resetToolStripMenuItem";
			resources.ApplyResources(this.resetToolStripMenuItem, "resetToolStripMenuItem");
			this.resetToolStripMenuItem.Click += this.ResetToolStripMenuItem_Click;
			// 
			// errorProvider
			// 
			this.errorProvider.BlinkStyle = ErrorBlinkStyle.NeverBlink;
			this.errorProvider.ContainerControl = this;
			// 
			// GradientControl
			// 
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.BackColor = SystemColors.Window;
			this.ContextMenuStrip = this.gradientContextMenuStrip;
			this.Name = "GradientControl";
			this.gradientContextMenuStrip.ResumeLayout(false);
			((ISupportInitialize) this.errorProvider).EndInit();
			this.ResumeLayout(false);
		}

		#region GradientPointer

		/// <summary>
		/// Represents one breakpoint on the control: its arrow on the bar, its ColorPointer swatch
		/// and a ValuePicker child control added to the owning GradientControl. It reaches the
		/// breakpoint through a document-node handle, turns picker and swatch edits into breakpoint
		/// changes unless the owner is updating, and must be disposed to release the swatch and
		/// picker and their event handlers.
		/// </summary>
		[DoNotUseOutsideAssembly]
		internal sealed class GradientPointer : IDisposable
		{
			#region Private Fields

			private const int XPosition = 41;
			private const int ValuePickerXPosition = 55;
			private const int HalfHeight = 8;
			private const int PointerWidth = 10;
			private const int ArrowWidth = 7;
			private const float LineWidth = 1;

			private static readonly Color lineColor = Color.FromArgb(175, 175, 175);
			private static readonly Color fillColor = Color.FromArgb(223, 223, 223);
			private static readonly Color markedLineColor = Color.FromArgb(102, 102, 102);
			private static readonly Color markedFillColor = Color.FromArgb(175, 175, 175);

			private readonly GradientControl controller;
			private readonly DocumentNodeHandle<ColorBreakpoint> breakpointHandle;
			private ColorPointer colorPointer;
			private ValuePickerControl valuePicker;

			private int verticalPosition;
			private double numericValue;
			private bool invalid;

			#endregion

			internal GradientPointer(GradientControl controller, ColorBreakpoint breakpoint, double numericValue)
			{
				this.controller = controller;
				this.breakpointHandle = new DocumentNodeHandle<ColorBreakpoint>(breakpoint);
				this.numericValue = numericValue;
				this.colorPointer = new ColorPointer(controller, breakpoint.Color);
				this.colorPointer.ColorChanged += this.ColorChanged;

				this.SetupValuePicker();
			}

			internal double NumericValue
			{
				get { return this.numericValue; }
				set { this.numericValue = value; }
			}

			internal int VerticalPosition
			{
				get { return this.verticalPosition; }
				set { this.verticalPosition = value; }
			}

			internal bool Invalid
			{
				get { return this.invalid; }
				set { this.invalid = value; }
			}

			internal Color Color
			{
				get
				{
					if (this.colorPointer != null)
					{
						return this.colorPointer.Color;
					}
					return Color.Empty;
				}
				set { this.colorPointer.Color = value; }
			}

			internal ValuePickerControl ValuePicker
			{
				get { return this.valuePicker; }
			}

			internal ColorBreakpoint ColorBreakpoint
			{
				get { return this.breakpointHandle.Node; }
			}

			internal ColorPointer ColorPointer
			{
				get { return this.colorPointer; }
			}

			/// <summary>
			/// An 18-pixel band centred on the pointer across the full control width, used for
			/// mouse hit tests.
			/// </summary>
			internal Rectangle Area
			{
				get { return new Rectangle(0, this.verticalPosition - 9, this.controller.Width, 18); }
			}

			public void Dispose()
			{
				this.Dispose(true);
				GC.SuppressFinalize(this);
			}

			internal void UpdateColor()
			{
				this.Color = this.ColorBreakpoint.Color;
			}

			/// <summary>
			/// A streaming update only refreshes the picker from the value keeper, while a full
			/// update also rebuilds its menu.
			/// </summary>
			internal void UpdateValuePicker(bool isStreaming, bool hasMinRule, bool hasMaxRule)
			{
				if (isStreaming)
				{
					this.ValuePicker.UpdateDueToStreaming(this.ColorBreakpoint.ValueKeeper, this.controller.GetCurrentPropertyPageKey());
				}
				else
				{
					this.UpdateValuePicker(hasMinRule, hasMaxRule);
				}
			}

			internal void UpdateValuePicker(bool hasMinRule, bool hasMaxRule)
			{
				this.ValuePicker.SetContent(this.ColorBreakpoint.ValueKeeper, this.controller.GetCurrentPropertyPageKey());
				List<QuickPickItem> items = new List<QuickPickItem>
				{
					QuickPickItem.CustomExpression,
					QuickPickItem.Min,
					QuickPickItem.Max,
					QuickPickItem.Value
				};

				// Only one Min and one Max breakpoint may exist, so those quick picks stay only on
				// the breakpoint that already holds them.
				if (hasMinRule && this.ColorBreakpoint.Value.Type != ConditionValueType.MinValue)
				{
					items.Remove(QuickPickItem.Min);
				}
				if (hasMaxRule && this.ColorBreakpoint.Value.Type != ConditionValueType.MaxValue)
				{
					items.Remove(QuickPickItem.Max);
				}
				this.ValuePicker.InitMenuItems(items);
			}

			internal void PlaceElementsFirst()
			{
				this.controller.Controls.SetChildIndex(this.valuePicker, 0);
			}

			/// <summary>
			/// The swatch is drawn here only in gradient mode; in segments mode
			/// GradientControl.Draw places it at the segment midpoint. Invalid pointers get no
			/// arrow and a swatch that is not pointer-shaped, and the picker is shown and moved to
			/// sit centred on this pointer's Y.
			/// </summary>
			internal void Draw(Graphics graphics, bool marked, ContinuousColorRule snapshotRule)
			{
				graphics.SmoothingMode = SmoothingMode.AntiAlias;
				if (this.colorPointer != null && snapshotRule.IntervalMode == IntervalMode.Gradient)
				{
					this.ColorPointer.PointerShaped = !this.invalid;
					this.colorPointer.Draw(graphics, this.VerticalPosition, marked);
				}
				if (!this.invalid)
				{
					this.DrawPointer(graphics, marked);
				}

				if (!this.valuePicker.Visible)
				{
					this.ValuePicker.Visible = true;
				}
				this.valuePicker.Location = new Point(ValuePickerXPosition, this.verticalPosition - HalfHeight);
			}

			/// <summary>
			/// Parses the picker's text into a condition value. A new Max breakpoint is moved to
			/// the end of the breakpoint list and a new Min to the front, then the value and manual
			/// display name are stored. If parsing fails an error icon is shown instead, and
			/// nothing is done while the owner is updating.
			/// </summary>
			internal bool ValidateValuePickerREFACTOR_CURRENTLYMODIFIES()
			{
				if (this.controller.IsUpdating)
				{
					return false;
				}
				ConditionValue conditionValue;
				string alternativeDisplayName;
				ColorBreakpoint colorBreakpoint = this.ColorBreakpoint;
				const bool valueIsMandatory = false;
				if (this.valuePicker.GetValue(valueIsMandatory, colorBreakpoint.Context.GetService<IRuleFormatter>()?.Formatter, out conditionValue, out alternativeDisplayName))
				{
					if (conditionValue.Type == ConditionValueType.MaxValue)
					{
						if (colorBreakpoint.Value.Type != ConditionValueType.MaxValue)
						{
							this.controller.RuleLive?.Breakpoints.Move(this.controller.RuleLive.Breakpoints.IndexOf(colorBreakpoint), this.controller.RuleLive.Breakpoints.Count - 1);
						}
					}
					if (conditionValue.Type == ConditionValueType.MinValue)
					{
						if (colorBreakpoint.Value.Type != ConditionValueType.MinValue)
						{
							this.controller.RuleLive?.Breakpoints.Move(this.controller.RuleLive.Breakpoints.IndexOf(colorBreakpoint), 0);
						}
					}

					colorBreakpoint.Value = conditionValue;
					colorBreakpoint.ManualDisplayName = alternativeDisplayName;
					return true;
				}
				this.controller.errorProvider.SetError(this.valuePicker, Resources.ColorValueCreationError);
				this.controller.errorProvider.SetIconPadding(this.valuePicker, ErrorProviderPadding);
				return false;
			}

			private void Dispose(bool disposing)
			{
				// Handlers are detached before disposal, and the fields are nulled so a second
				// Dispose does nothing.
				if (disposing)
				{
					if (this.colorPointer != null)
					{
						this.colorPointer.ColorChanged -= this.ColorChanged;
						this.colorPointer.Dispose();
						this.colorPointer = null;
					}
					if (this.valuePicker != null)
					{
						this.valuePicker.Updated -= this.ValuePicker_Updated;
						this.valuePicker.Entered -= this.ValuePicker_Entered;
						this.valuePicker.ValueSelected -= this.ValuePicker_ValueSelected;
						this.valuePicker.Dispose();
						this.valuePicker = null;
					}
				}
			}

			private void SetupValuePicker()
			{
				this.valuePicker = new ValuePickerControl {GradientParent = true, Visible = false};
				this.valuePicker.Updated += this.ValuePicker_Updated;
				this.valuePicker.Entered += this.ValuePicker_Entered;
				this.valuePicker.ValueSelected += this.ValuePicker_ValueSelected;
				this.controller.Controls.Add(this.valuePicker);
			}

			private void DrawPointer(Graphics graphics, bool marked)
			{
				using (GraphicsPath graphicsPath = new GraphicsPath())
				{
					// The arrow tip is at x 41, the body runs to x 51 and the shape is 16 pixels
					// tall. For example, Y 100 gives (48,92), (51,92), (51,108), (48,108) and the
					// tip at (41,100).
					graphicsPath.AddPolygon(new[]
					{
						new Point(XPosition + ArrowWidth, this.verticalPosition - HalfHeight),
						new Point(XPosition + PointerWidth, this.verticalPosition - HalfHeight),
						new Point(XPosition + PointerWidth, this.verticalPosition + HalfHeight),
						new Point(XPosition + ArrowWidth, this.verticalPosition + HalfHeight),
						new Point(XPosition, this.verticalPosition)
					});

					Color fill = marked ? markedFillColor : fillColor;
					Color line = marked ? markedLineColor : lineColor;
					using (SolidBrush solidBrush = new SolidBrush(fill))
					{
						graphics.FillPath(solidBrush, graphicsPath);
					}
					using (Pen pen = new Pen(line, LineWidth))
					{
						graphics.DrawPath(pen, graphicsPath);
					}
				}
			}

			/// <summary>
			/// Writes the swatch color to the breakpoint, except while the owner applies a
			/// snapshot.
			/// </summary>
			private void ColorChanged(object sender, EventArgs e)
			{
				if (this.controller.IsUpdating)
				{
					return;
				}
				this.ColorBreakpoint.Color = this.Color;
			}

			/// <summary>
			/// Breakpoints already removed from the document are ignored. On a successful parse the
			/// breakpoints are re-sorted by type in the same transaction.
			/// </summary>
			private void ValuePicker_Updated(object sender, EventArgs e)
			{
				if (this.controller.IsUpdating)
				{
					return;
				}
				if (!this.ColorBreakpoint.IsAttached)
				{
					return;
				}
				this.ColorBreakpoint.Transactions.ExecuteTransaction(() =>
				{
					if (this.ValidateValuePickerREFACTOR_CURRENTLYMODIFIES())
					{
						this.controller.RuleLive.Breakpoints.SortBreakpointsByBreakpointType();
					}

				});
			}

			private void ValuePicker_Entered(object sender, EventArgs e)
			{
				this.controller.Marked = this;
				this.controller.Invalidate();
			}

			/// <summary>
			/// A picked expression is shown as its expression text rather than
			/// as a literal value.
			/// </summary>
			private void ValuePicker_ValueSelected(object sender, EventArgs e)
			{
				if (this.ValuePicker.PickerMode == PickerMode.Expression)
				{
					this.valuePicker.SetContent(ConditionValueType.Expression, this.ColorBreakpoint.ValueKeeper.GetValueAsString(this.controller.GetCurrentPropertyPageKey()));
				}
			}
		}

		#endregion

		/// <summary>
		/// Hands the current isUpdating value, the new value and a setter for the field to
		/// Resetter, so one using block governs the flag.
		/// </summary>
		private class IsUpdatingResetter : Resetter<GradientControl, bool>
		{
			public IsUpdatingResetter(GradientControl gradientControl, bool newValue)
				: base(gradientControl, gradientControl.isUpdating, newValue, (dummy, value) => gradientControl.isUpdating = value)
			{
			}
		}

		/// <summary>
		/// Carries the picker and the value written by MovePointer out of the transaction lambda,
		/// so OnMouseMove can fill in the picker's display text asynchronously.
		/// </summary>
		private class ValuePickerControlValueHolder
		{
			private readonly ValuePickerControl valuePickerControl;
			private readonly ConditionValue conditionValue;

			public ValuePickerControlValueHolder(ValuePickerControl valuePickerControl, ConditionValue conditionValue)
			{
				this.valuePickerControl = valuePickerControl;
				this.conditionValue = conditionValue;
			}

			public ConditionValue ConditionValue
			{
				get { return this.conditionValue; }
			}

			public ValuePickerControl ValuePickerControl
			{
				get { return this.valuePickerControl; }
			}
		}
	}
}
