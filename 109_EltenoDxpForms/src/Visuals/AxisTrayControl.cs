/*
 * Shows the expressions of one axis as a row or column of drop-down buttons and lets the user
 * change them by dragging, dropping, moving sliders, opening menus and stepping between columns.
 * Init or ReplaceExpressionAdapter wraps an expression adapter in a view controller and subscribes
 * to the adapter's modification trigger, so each change calls UpdateAll. Each button's Tag holds
 * the index of the axis expression it stands for, -1 for the "None" or "+" button and -2 for the
 * single collapsed button. Handlers read that tag to find the expression to replace. Every edit
 * runs through DoCommand as one transaction on the adapter's node. AcceptsDropCore picks a drop
 * target into dropIndex and dropAction, and PerformDropCore then uses them.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application.ExpressionAdapter;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Hierarchies;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Framework.Services;
using LicenseManager = Elteno.Dxp.Framework.License.LicenseManager;
using BinByTimeSpanParameters = Elteno.Dxp.Data.Methods.BinningMethods.BinByTimeSpanParameters;
using BinByTimeSpanMethod = Elteno.Dxp.Data.Methods.BinningMethods.BinByTimeSpanMethod;
using TimeSpanHierarchyLevel = Elteno.Dxp.Data.Methods.BinningMethods.TimeSpanHierarchyLevel;

namespace Elteno.Dxp.Forms.Visuals
{
	/// <summary>
	/// Tray Control for axes. <seealso cref="TrayControl"/> 
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class AxisTrayControl : TrayControl
	{
		/// <summary>
		/// View controller around the current adapter. It is null before Init and after Reset, so
		/// most members check it first; the ExpressionAdapter property throws while it is null.
		/// </summary>
		private AxisTrayViewController controller;
		/// <summary>
		/// When true, every expression button shows the adapter's whole expression text instead of
		/// that expression's own display name.
		/// </summary>
		private bool displayExpression = false;
		/// <summary>
		/// Created in InitializeComponent and owns the tooltip. It is also handed to each new
		/// ExternalEventManager and disposed in Dispose.
		/// </summary>
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Holds the subscription to the current adapter's modification trigger; it is disposed and
		/// recreated whenever the adapter is replaced.
		/// </summary>
		private ExternalEventManager eventManager;
		/// <summary>
		/// Cleared and refilled with the per-expression buttons on every non-collapsed rebuild of
		/// valid expressions.
		/// </summary>
		private readonly List<DropDownButton> handleButtonIconButtons = new List<DropDownButton>();
		/// <summary>
		/// Only the explicitly set part of PreventDrag; the getter also ORs in the axis lock.
		/// </summary>
		private bool preventDrag;
		/// <summary>
		/// Shows the adapter's error message for the control as a whole; a null message leaves no
		/// tooltip text.
		/// </summary>
		private ToolTip toolTip;

        /// <summary>
        /// Construct a new instance of the axis tray control with no expression adapter.
        /// </summary>
		public AxisTrayControl()
			: this(true)
		{
		}

		/// <summary>
		/// The public constructor always passes true here; the flag goes straight to the base tray
		/// control before the designer members are created.
		/// </summary>
		private AxisTrayControl(bool useControlStyle)
			: base(useControlStyle)
		{
			InitializeComponent();
		}

        /// <summary>
        /// A value indicating that the expression should be displayed in the tray control instead of the axis title.
        /// </summary>
        public bool DisplayExpression {
			get {
				return displayExpression;
			}
			set {
				displayExpression = value;
			}
		}

        /// <summary>
        /// A value indicating whether the expression alias should be excluded if not needed.
        /// </summary>
        public bool ExcludeExpressionAlias { get; set; }

        /// <summary>
        /// A value indicating whether the graphical element has expression handles, i.e., support for interactive histogram and element splitting.
        /// </summary>
        public bool HasSliders { get; private set; }


        /// <summary>
        /// Gets and sets a value that tells if the control should be prevented from draging.
		/// </summary>
        [EditorBrowsable(EditorBrowsableState.Never)]
        [Browsable(false)]
        [DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
		public bool PreventDrag
		{
			get
			{
				// A bound or parameterized axis blocks dragging no matter what was set, so setting
				// false cannot make a locked axis draggable.
				return this.preventDrag || this.IsAxisLocked();
			}
			set
			{
				this.preventDrag = value;
			}
		}

        /// <summary>
        /// A value indicating whether the label should show the cumulative sum of the measure selected in the popup menu.
        /// </summary>
        public bool ShowCumulativeSum { get; set; }

		private bool AcceptsInput
		{
			get
			{
				// Input needs both an initialized controller and a data table from the adapter;
				// drops, drags and menus all check this first.
				return this.controller != null && this.controller.GetMainDataTable() != null;
			}
		}

		private IExpressionAdapter ExpressionAdapter
		{
			get
			{
				// Fails when no controller is set, so code that can run before Init or after Reset
				// must test the controller itself.
				if (this.controller == null)
				{
					throw ExceptionHelper.InvalidOperation("Attempt to access ExpressionAdapter when Control has not been initialized.");
				}

				return this.controller.ExpressionAdapter;
			}
		}

		private bool IsCollapsed
		{
			get
			{
				// An uninitialized tray counts as expanded.
				return this.controller != null && this.controller.IsCollapsed;
			}
		}
		/// <summary>
		///	Initializes the tray control with an axis
		/// </summary>
		/// <param name="axis">The axis</param>
		public void Init(IDataAxis axis)
		{
			// Wraps the axis in a plot-axis adapter, so the once-only rule of the adapter overload
			// applies here too.
			Init(new PlotAxisExpressionAdapter(axis));
		}

        /// <summary>
        /// Initializes the tray control with an adapter
        /// </summary>
        /// <param name="adapter">The adapter for the expression to display</param>
        public void Init(IExpressionAdapter adapter)
		{
			// Init may run only once; ReplaceExpressionAdapter is the way to swap adapters later.
			if (this.controller != null)
			{
				throw new InvalidOperationException("Already initialized.");
			}

			ReplaceExpressionAdapter(adapter);
        }


        /// <summary>
        /// Replaces the expression adapter
        /// </summary>
        /// <param name="adapter">The adapter for the expression to display</param>
        [DoNotUseOutsideAssembly]
		internal void ReplaceExpressionAdapter(IExpressionAdapter adapter)
		{
			// Checked before anything is disposed, so a null adapter leaves the current controller
			// and subscription in place.
			Robustness.ValidateArgumentNotNull("adapter", adapter);

			if (this.controller != null)
			{
				this.controller.Dispose();
			}
			// The orientation is copied only at this moment; later changes to Vertical are not
			// passed on by this method.
			this.controller = new AxisTrayViewController(adapter, this)
			{
				Vertical = this.Vertical,
				ShowPropertiesOption = false
			};

			if (this.eventManager != null)
			{
				this.eventManager.Dispose();
			}

			// The new manager reuses the control's components container.
			this.eventManager = new ExternalEventManager(this.components);

			// Runs on each adapter modification. It returns early for a disposed control or one
			// with no window handle, then refreshes the buttons without setting the tooltip.
			ExternalEventHandler eventHandler = delegate
			{
				if (IsDisposed || !IsHandleCreated)
				{
					return;
				}
				UpdateAll(false);

				// The controller can be null by now after a Reset; ExpressionAdapter would throw
				// without this check.
				if (this.controller == null)
				{
					return;
				}
				// The tooltip is updated only through the adapter's ApplicationThread service;
				// when the adapter offers none, the tooltip keeps its old text.
				ApplicationThread at = this.ExpressionAdapter.GetService<ApplicationThread>();
				if (at != null)
				{
					at.InvokeAsynchronously(delegate
					{
						// Checked again because the control can be disposed between posting this
						// work and running it.
						if (this.IsDisposed || !this.IsHandleCreated)
						{
							return;
						}
						// The closure uses the adapter passed to this call, not whatever adapter
						// is current when it runs.
						toolTip.SetToolTip(this, adapter.ErrorMessage);
					});
				}
			};

			// From here on, every modification of the adapter's expression calls eventHandler.
			eventManager.AddEventHandler(eventHandler, ExpressionAdapter.ModificationTrigger);

			var detachedColumnExpressionAdapter = ExpressionAdapter as DetachedColumnExpressionAdapter;
			if (detachedColumnExpressionAdapter != null)
			{
				// Detached column adapters also raise their own expression-changed event, which is
				// routed to the same handler.
				detachedColumnExpressionAdapter.OnExpressionChanged += (sender, args) => { eventHandler(); };
			}

			// Builds the initial buttons for the new adapter.
			UpdateAll();
		}

        /// <summary>
        /// Resets the expression to default.
        /// </summary>
        [DoNotUseOutsideAssembly]
		internal void Reset()
		{
			// With the controller null, the next rebuild shows the lone "None" button, and Init
			// may be called again.
			if (this.controller != null)
			{
				this.controller.Dispose();
				this.controller = null;
			}

			if (this.eventManager != null)
			{
				// Stops listening to the old adapter's modification trigger.
				this.eventManager.Dispose();
			}

			UpdateAll();
		}

		/// <summary>
		/// Returns true if the control accepts a drop operation from the drag event specified.
		/// </summary>
        /// <param name="dragEvent">The DragDropEventArges associated with this drag-and-drop event.  This cannot be a null reference.</param>
		/// <returns>True if the drag event drop can be accepted, false otherwise.</returns>
		protected override bool AcceptsDropCore(DragEventArgs dragEvent)
		{
			// && binds tighter than ||. The drop is refused when there is no input, when neither
			// the expression nor the column-selector license is on, or when the axis is locked.
			if (!AcceptsInput || !IsLicensedToChangeExpression() && !IsLicensedToChangeColumnSelector() ||
				IsAxisLocked())
			{
				return false;
			}

			//Force the dropping event on the add button to insert instead of merge.
			dragEvent.Effect = DragDropEffects.None;
			// -1 means no drop target. The branches below set dropIndex and dropAction together
			// only when a QueryDrop succeeds.
			dropIndex = -1;
			// An empty axis has no buttons to hit-test, so the only candidate is an insert at
			// position 0.
			if (ExpressionAdapter.InternalExpressions.IsEmpty)
			{
				if (QueryDrop(dragEvent, 0, DropAction.Insert))
				{
					dropIndex = 0;
					dropAction = DropAction.Insert;
				}

				Invalidate();

				// The answer is read back from dragEvent.Effect, which was reset to None above and
				// is handed to each QueryDrop call.
				return dragEvent.Effect != DragDropEffects.None;
			}

			// Drag coordinates arrive in screen space and are converted to client space for the
			// hit test.
			Point lp = PointToClient(new Point(dragEvent.X, dragEvent.Y));
			DragHitTestResult t = DragHitTest(lp);

			// Nothing under the pointer. No QueryDrop has run since Effect was reset to None, so
			// this returns false.
			if (t.index == -1)
			{
				ClearDropHighlight();
				return dragEvent.Effect != DragDropEffects.None;
			}

			// Over the centre of a button the order is: insert before it, merge into it, then
			// insert after it. For example, over the centre of button 2 this tries an insert at 2,
			// a merge into 2, then an insert at 3. The merge and after-insert are skipped on the
			// add button, which has no expression of its own.
			if (t.status == DragDropHighlightStatus.OnCenter)
			{
				// First check for drop before
				if (QueryDrop(dragEvent, t.index, DropAction.Insert))
				{
					dropIndex = t.index;
					dropAction = DropAction.Insert;
				}
					//Check for merging over the add button fails.
				else if (!IsAddButton(t.index) && QueryDrop(dragEvent, t.index, DropAction.Merge))
				{
					dropIndex = t.index;
					dropAction = DropAction.Merge;
				}
					// After this is before the next... So check for that
				else if (!IsAddButton(t.index) && QueryDrop(dragEvent, t.index + 1, DropAction.Insert))
				{
					dropIndex = t.index + 1;
					dropAction = DropAction.Insert;
				}
			}
			else if (t.status == DragDropHighlightStatus.OnBefore)
			{
				//Check for merging over the add button fails.
				if (!IsAddButton(t.index) && QueryDrop(dragEvent, t.index, DropAction.Merge))
				{
					dropIndex = t.index;
					dropAction = DropAction.Merge;
				}
				else if (QueryDrop(dragEvent, t.index, DropAction.Insert))
				{
					dropIndex = t.index;
					dropAction = DropAction.Insert;
				}
				// After this is before the next... So check for that
				else if (!IsAddButton(t.index) && QueryDrop(dragEvent, t.index + 1, DropAction.Insert))
				{
					dropIndex = t.index + 1;
					dropAction = DropAction.Insert;
				}
			}
			else if (t.status == DragDropHighlightStatus.OnAfter)
			{
				//Check for merging over the add button fails.
				if (!IsAddButton(t.index) && QueryDrop(dragEvent, t.index, DropAction.Merge))
				{
					dropIndex = t.index;
					dropAction = DropAction.Merge;
				}
				else if (!IsAddButton(t.index) && QueryDrop(dragEvent, t.index + 1, DropAction.Insert))
				{
					dropIndex = t.index + 1;
					dropAction = DropAction.Insert;
				}
				else if (QueryDrop(dragEvent, t.index, DropAction.Insert))
				{
					dropIndex = t.index;
					dropAction = DropAction.Insert;
				}
			}
			else if (t.status == DragDropHighlightStatus.After)
			{
				//Check for merging over the add button fails.
				if (!IsAddButton(t.index) && QueryDrop(dragEvent, t.index + 1, DropAction.Insert))
				{
					dropIndex = t.index + 1;
					dropAction = DropAction.Insert;
				}
				else if (!IsAddButton(t.index) && QueryDrop(dragEvent, t.index, DropAction.Merge))
				{
					//Check for merging over the add button fails.
					dropIndex = t.index;
					dropAction = DropAction.Merge;
				}
				else if (QueryDrop(dragEvent, t.index, DropAction.Insert))
				{
					dropIndex = t.index;
					dropAction = DropAction.Insert;
				}
			}

			// Repaints so the drop highlight follows the new dropIndex and dropAction.
			Invalidate();

			return dragEvent.Effect != DragDropEffects.None;
		}

        /// <summary>
        /// Builds a context menu for the control.
        /// </summary>
        /// <param name="contextMenuStrip">The context menu to build.</param>
        /// <param name="index">context menu index to work with where -1 specifies the control background.</param>
        protected override void BuildContextMenu(ContextMenuStrip contextMenuStrip, int index)
		{
			// With no controller the menu is left as the base built it.
			if (controller == null)
			{
				return;
			}
			controller.BuildContextMenu(contextMenuStrip, index);
		}

        /// <summary>
        /// Builds the drop-down context menu for the control.
        /// </summary>
        /// <param name="contextMenuStrip">The menu to build.</param>
        /// <param name="buttonIndex">The index of the button for which the drop menu will be built.</param>
        protected override void BuildDropDownMenu(ContextMenuStrip contextMenuStrip, int buttonIndex)
		{
		}

		/// <summary>
		/// Releases the container (and with it the tooltip), the event subscription and the
		/// controller before the base control.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
					components = null;
				}

				if (eventManager != null)
				{
					eventManager.Dispose();
					eventManager = null;
				}

				if (this.controller != null)
				{
					this.controller.Dispose();
					this.controller = null;
				}
			}

			base.Dispose(disposing);
		}

		/// <summary>
		/// Runs the executor as one transaction on the adapter's node under a wait cursor. The
		/// finally block puts the cursor back even when the executor throws.
		/// </summary>
		protected override void DoCommand(Executor executor)
		{
			var cursor = Cursor.Current;
			Cursor.Current = Cursors.WaitCursor;
			try
			{
				this.ExpressionAdapter.Node.Transactions.ExecuteTransaction(executor);
			}
			finally
			{
				Cursor.Current = cursor;
			}
		}

		protected override void OnShowDropMenu(DropDownButton button, int index)
		{
			if (!this.AcceptsInput)
			{
				return;
			}

            Point point;
			var parentForm = this.FindForm();
			// A collapsed tray opens the popout at the append position, for example 3 when there
			// are 3 expressions; otherwise it opens at the clicked button's index.
			var popout = new AxisExpressionPopout(parentForm, this.ExpressionAdapter, this.IsCollapsed ? ExpressionAdapter.InternalExpressions.AxisExpressions.Count : index);

			// Compute the position of the menu
			if (this.Vertical)
			{
				point = new Point(button.Bounds.Right, button.Bounds.Top);
			}
			else
			{
				point = new Point(button.Bounds.Left, button.Bounds.Bottom);
			}

			// Button bounds are in client coordinates, so the anchor point is converted to screen
			// space for the popout.
			popout.ShowAt(this.PointToScreen(point));
		}

		protected override void PerformDropCore(DragEventArgs dragEvent, int index)
		{
			DoCommand(
				delegate
				{
					// In a collapsed tray the grouped button is position 0 and the add button is
					// position 1. An insert at 1 or -1 becomes an append: with 4 expressions, a
					// drop at 1 inserts at 4.
					if (this.IsCollapsed && this.dropAction == DropAction.Insert)
					{
						if (index == 1 || index == -1)
						{
							index = ExpressionAdapter.InternalExpressions.AxisExpressions.Count;
						}
					}

					// Uses the dropAction chosen earlier in AcceptsDropCore.
					DataDragDropHelper.PerformDrop(this.ExpressionAdapter, index, this.dropAction, dragEvent);
				});
		}

		protected override void RebuildButtons(bool setTooltip)
		{
			using (Timing.BeginBlock("AxisTrayControl.RebuildButtons"))
			{
				// Every path below starts from an empty tray and adds its buttons from scratch.
				host.ClearItems();
				// Without a controller, the only button is a fixed "None" button that cannot be
				// dragged.
				if (this.controller == null)
				{
					var b = new DropDownButton
					{
						Text = Resources.NoneString,
						Tag = -1,
						Draggable = false,
						ArrowVisible = false
					};

					this.SetButtonColor(b, true);
					AddButton(b, this.ButtonBeginDrag);

					return;
				}
				// A node that is not attached leaves the tray with no buttons at all.
				if (!ExpressionAdapter.Node.IsAttached)
				{
					return;
				}

				var theDataTable = GetMainDataTable();

				// A null error message means the expressions are valid; this flag drives the
				// button colours.
				var message = ExpressionAdapter.ErrorMessage;
				bool isValid = message == null;

				// When setTooltip is false, the tooltip keeps its current text.
				if (setTooltip)
				{
					toolTip.SetToolTip(this, message);
				}

				// Reset on each rebuild; any branch that adds a slider sets it again.
				HasSliders = false;

				if (IsCollapsed)
				{
					// A collapsed tray shows one draggable button tagged -2 that stands for all
					// the expressions. It uses the grouped drop and context menus, and its
					// untruncated text lists every expression on its own line.
					var b = new DropDownButton
					{
						Text = Localization.Format(Resources.AxisSelectorButtonMultipleColumns, ExpressionAdapter.InternalExpressions.AxisExpressions.Count),
						Tag = -2,
						Draggable = true,
						DropDirection = Vertical ? DropDownButton.DropDownDirection.Right : DropDownButton.DropDownDirection.Down,
						ArrowVisible = IsLicensedToChangeColumnSelector() && !IsAxisLocked()
					};

					this.SetButtonColor(b, isValid);
					this.AddButton(b, this.GroupedButtonShowDropMenu, this.GroupedButtonShowContextMenu, this.ButtonBeginDrag);

					b.UntruncatedText = ExpressionAdapter.InternalExpressions.GetDisplayString(theDataTable, Environment.NewLine, null);
					if (this.PreventDrag)
					{
						// Prevent the control from user drag in a non-selected, but also in selected state
						b.Draggable = false;
					}
				}
				else
				{
					handleButtonIconButtons.Clear();

					// Invalid expressions get no per-expression buttons; the "None" button below
					// stands in for them.
					if (ExpressionAdapter.InternalExpressions.IsValid)
					{
						// Computed once; when it is not null, it becomes the untruncated text of
						// every expression button.
						string parameterizedTooltip = ExpressionAdapterExtensions.GetParameterizedTooltip(ExpressionAdapter);

						for (int i = 0; i < ExpressionAdapter.InternalExpressions.AxisExpressions.Count; i++)
						{
							AxisExpressionParsed expression = ExpressionAdapter.InternalExpressions.AxisExpressions[i];

							var b = new DropDownButton();

							string displayString;
							if (DisplayExpression)
							{
								displayString = ExpressionAdapter.Expression;
							}
							else
							{
								// The axis name map is passed only when the adapter has a
								// visualization; otherwise it is null.
								IDictionary<string, string> axisZoomNames = null;
								if (this.ExpressionAdapter.Visualization != null)
								{
									axisZoomNames = this.ExpressionAdapter.Visualization.GetAxisNameMap();
								}

								displayString = expression.GetDisplayName(theDataTable, this.ExcludeExpressionAlias, false, axisZoomNames);
							}

							b.Text = displayString;
							// The expression index in the tag is what the slider, drag and
							// column-step handlers use to find the expression.
							b.Tag = i;
							b.Draggable = true;
							b.DropDirection = Vertical ? DropDownButton.DropDownDirection.Right : DropDownButton.DropDownDirection.Down;
							b.ArrowVisible = this.IsLicensedToChangeColumnSelector() && !this.IsAxisLocked();

							this.SetButtonColor(b, isValid);
							handleButtonIconButtons.Add(b);

							// Only the first matching slider kind is used, in this order:
							// hierarchy level, time span, date-time, simple binning. A hierarchy
							// slider needs the hierarchy to exist as a hierarchy column in the
							// main data table, and it starts at the expression's prune level.
							DataColumn column;
							if (isValid && expression.IsSimplePrunedHierarchyLevel && theDataTable != null && theDataTable.Columns.TryGetValue(expression.DataTableHierarchyNames.First().Name, out column) && column.IsHierarchyColumn)
							{
								var hierarchy = column.GetMetadataHierarchy();
								b.DisplayHierarchySlider(hierarchy, expression.PruneLevel);
								b.SliderPositionChanged += ButtonHierarchyLevelChanged;
								HasSliders = true;
							}
							else if (isValid && expression.IsBinByTimeSpan)
							{
								BinByTimeSpanParameters parameters = expression.BinByTimeSpanParameters;

								// A time span expression with only one level gets no slider.
								// Because of the else-if chain, it gets no other slider either.
								if (parameters.Levels.Count > 1)
								{
									var labels = new List<string>();
									foreach (TimeSpanHierarchyLevel level in parameters.Levels)
									{
										labels.Add(BinByTimeSpanMethod.GetDisplayName(level));
									}

									b.DisplayHierarchySlider(labels, parameters.PruneLevel);
									b.SliderPositionChanged += ButtonBinByTimeSpanLevelChanged;
									HasSliders = true;
								}
							}
							else if (isValid && expression.IsBinByDateTime && expression.BinByDateTimeParameters != null && expression.BinByDateTimeParameters.Levels.IsValid)
							{
								BinByDateTimeParameters binByDateTime = expression.BinByDateTimeParameters;
								// Fiscal date-time binnings take their level labels from the
								// fiscal names; a single level gets no slider.
								if (binByDateTime.Levels.IsValid && binByDateTime.Levels.Levels.Count > 1)
								{
									var labels = new List<string>();
									bool fiscal = binByDateTime.IsFiscalBinByDateTime;
									foreach (TimeHierarchyLevel level in binByDateTime.Levels.Levels)
									{
										labels.Add(fiscal ? TimeHierarchy.GetFiscalDisplayName(level) : TimeHierarchy.GetDisplayName(level));
									}

									b.DisplayHierarchySlider(labels, binByDateTime.PruneLevel);
									b.SliderPositionChanged += this.ButtonBinByDateTimeLevelChanged;
									HasSliders = true;
								}
							}
							else if (isValid && expression.IsSimpleBinning)
							{
								// The function name is null when the syntax tree is not a function
								// call. The slider's second argument is false only for
								// AutoBinNumeric.
								ParsedFunctionCall fc = expression.SyntaxTree.As<ParsedFunctionCall>();
								string functionName = (fc == null) ? null : fc.FunctionName;

								b.DisplayBinningSlider(expression.BinCount, functionName != "AutoBinNumeric");
								b.SliderPositionChanged += ButtonNumberOfBinsChanged;
								b.SliderDoubleClicked += ButtonBinSliderDoubleClicked;
								HasSliders = true;
							}

							// Every expression button, with or without a slider, can step to the
							// next or previous column.
							b.SelectNextColumn += ButtonSelectNextColumn;
							b.SelectPreviousColumn += ButtonSelectPreviousColumn;

							AddButton(b, ButtonBeginDrag);

							if (parameterizedTooltip != null)
							{
								b.UntruncatedText = parameterizedTooltip;
							}

							if (this.PreventDrag)
							{
								// Prevent the control from user drag in a non-selected, but also in selected state
								b.Draggable = false;
							}
						}
					}
				}

				// Invalid or empty expressions end with a non-draggable "None" button. Otherwise a
				// "+" button is added only when the adapter asks for one, the column-selector
				// license is on and the axis is not locked.
				if (!ExpressionAdapter.InternalExpressions.IsValid || ExpressionAdapter.InternalExpressions.IsEmpty)
				{
					var b = new DropDownButton
					{
						Text = Resources.AxisSelectorMenuNone,
						Tag = -1,
						Draggable = false,
						DropDirection = Vertical ? DropDownButton.DropDownDirection.Right : DropDownButton.DropDownDirection.Down,
						ArrowVisible = this.IsLicensedToChangeColumnSelector() && !this.IsAxisLocked()
					};

					this.SetButtonColor(b, isValid);
					AddButton(b, ButtonBeginDrag);
				}
				else if (ExpressionAdapter.ShowAddButton && IsLicensedToChangeColumnSelector() && !IsAxisLocked())
				{
					var b = new DropDownButton
					{
						Text = "+",
						Tag = -1,
						Draggable = false,
						DropDirection = Vertical ? DropDownButton.DropDownDirection.Right : DropDownButton.DropDownDirection.Down,
						ArrowVisible = this.IsLicensedToChangeColumnSelector() && !this.IsAxisBound()
					};

					this.SetButtonColor(b, isValid);
					AddButton(b, ButtonBeginDrag);
				}

				// Sliders are switched on for every button in the tray, the "+" button included,
				// but only when at least one expression has a slider and the adapter is not
				// parameterized.
				if (HasSliders && !ExpressionAdapter.IsParameterized)
				{
					foreach (DropDownButton b in host.Items)
					{
						b.DisplaySlider = true;
					}
				}
			}
		}


		/// <summary>
		/// Turns the current expression into a column name or a special kind, then returns the
		/// index of the first matching list item. It returns -1 for other kinds of expression or
		/// when nothing matches. For example, a binned column "Sales" matches the first column or
		/// hierarchy item named "Sales", whatever its table.
		/// </summary>
		private static int GetSelectedItem(IList<DropDownMenuItem> items, AxisExpressionParsed currentExpression)
		{
			string columnName = String.Empty;
			bool isColumnNames = false;
			bool isRowNumber = false;
			bool isSelections = false;

			// Plain, simply binned and time-level expressions are keyed by their first column; a
			// pruned hierarchy level is keyed by its hierarchy name.
			if (currentExpression.IsSimple || currentExpression.IsSimpleBinning || currentExpression.IsSimpleTimeLevel)
			{
				columnName = currentExpression.FirstColumnNameQualified.Name;
			}
			else if (currentExpression.IsSimplePrunedHierarchyLevel)
			{
				columnName = currentExpression.DataTableHierarchyNames.First().Name;
			}
			else if (currentExpression.IsColumnNamesLevel)
			{
				isColumnNames = true;
			}
			else if (currentExpression.IsRowNumber)
			{
				isRowNumber = true;
			}
			else if (currentExpression.IsSubsetsName)
			{
				isSelections = true;
			}
			else
			{
				return -1;
			}

			// The special items have IsColumn and IsHierarchy false, so they can match only
			// through their own flags.
			for (int i = 0; i < items.Count; i++)
			{
				if (items[i].IsColumn && items[i].ColumnName == columnName)
				{
					return i;
				}
				if (items[i].IsHierarchy && items[i].ColumnName == columnName)
				{
					return i;
				}
				if ((items[i].IsColumnNames) && isColumnNames)
				{
					return i;
				}
				if ((items[i].IsSelections) && isSelections)
				{
					return i;
				}
				if ((items[i].IsRowNumber) && isRowNumber)
				{
					return i;
				}
			}

			return -1;
		}

		/// <summary>
		/// Buttons tagged -1 are created non-draggable. Tag -2 drags all expressions, and any other
		/// tag drags the one expression at that index.
		/// </summary>
		private void ButtonBeginDrag(object sender, EventArgs e)
		{
			if (!AcceptsInput || IsAxisLocked())
			{
				return;
			}

			var b = (DropDownButton) sender;
			var dataObject = new DataObject();
			int tag = (int) b.Tag;
			// The drag state carries the adapter and tag for drops on other trays; it is cleared
			// once DoDragDrop returns.
			var state = new AxisDragDropData(this.ExpressionAdapter, tag);

			dataObject.SetData(state);
			var parsedExpressions = new List<AxisExpressionParsed>();
			var expeses = new List<string>();

			if (tag == -2)
			{
				foreach (AxisExpressionParsed axisExpressionParsed in ExpressionAdapter.InternalExpressions.AxisExpressions)
				{
					parsedExpressions.Add(axisExpressionParsed);
					expeses.Add(axisExpressionParsed.PrettyPrint());
				}
			}
			else
			{
				parsedExpressions.Add(ExpressionAdapter.InternalExpressions.AxisExpressions[tag]);
				expeses.Add(ExpressionAdapter.InternalExpressions.AxisExpressions[tag].PrettyPrint());

			}
			dataObject.SetExpressions(expeses);

			// Column references are resolved only when the adapter has a data table; without one,
			// the drag carries only the expression texts.
			if (ExpressionAdapter.DataTable != null)
			{
				var listOfColumns = new Set<DataColumn>();
				foreach (var parsedExpression in parsedExpressions)
				{
					var columns = new ImmutableSetBuilder<QualifiedName>();
					// Names without a table are qualified with the adapter's table. For example,
					// "Sales" becomes Sales in that table, while names that already have a table
					// keep it.
					var cols = parsedExpression.ColumnNamesQualified.Select(qn => qn.HasTableName ? qn : new QualifiedName(qn.Name, ExpressionAdapter.DataTable.Name));
					var hrs = parsedExpression.DataTableHierarchyNames.Select(qn => qn.HasTableName ? qn : new QualifiedName(qn.Name, ExpressionAdapter.DataTable.Name));
					columns.AddRange(cols);
					columns.AddRange(hrs);
					var dataManager = ExpressionAdapter.DataTable.Context.GetAncestor<DataManager>();

					foreach (var column in columns.Build())
					{
						DataTable table;
						DataColumn realColumn;
						// Names whose table or column the data manager cannot find are skipped
						// without error.
						if (dataManager.Tables.TryGetValue(column.TableName, out table))
						{
							if (table.Columns.TryGetValue(column.Name, out realColumn))
							{
								listOfColumns.Add(realColumn);
							}
						}
					}
				}

				// Columns are attached only when at least one name was resolved.
				if (listOfColumns.Count > 0)
				{
					DragDropHelper.SetDataColumns(dataObject, listOfColumns);
				}

			}
			// Control.DoDragDrop blocks until the drag ends, so the state is cleared only after
			// the drop target has read it.
			b.DoDragDrop(dataObject, DragDropEffects.Copy | DragDropEffects.Move);
			state.Clear();
		}

		/// <summary>
		/// Ignores negative tags and expressions without time-span parameters. Otherwise it swaps
		/// in the same expression with the slider's level as its prune level, without heuristics.
		/// </summary>
		private void ButtonBinByTimeSpanLevelChanged(object sender, EventArgs e)
		{
			var button = (DropDownButton) sender;
			int index = (int) button.Tag;
			if (index < 0)
			{
				return;
			}

			AxisExpressionParsed oldExpression = ExpressionAdapter.InternalExpressions.AxisExpressions[index];
			if (oldExpression.BinByTimeSpanParameters == null)
			{
				return;
			}

			// The position is read here and captured, so the transaction uses the value from when
			// the slider moved.
			var sliderPosition = button.SliderPosition;

			DoCommand(
				delegate
				{
					ExpressionAdapter.SetExpressionWithoutHeuristics(oldExpression.WithNewPruneLevel(sliderPosition), index);
				});
		}

		/// <summary>
		/// Same flow as the time-span handler, but for date-time binning parameters.
		/// </summary>
		private void ButtonBinByDateTimeLevelChanged(object sender, EventArgs e)
		{
			var button = (DropDownButton)sender;
			int index = (int) button.Tag;
			if (index < 0)
			{
				return;
			}

			AxisExpressionParsed oldExpression = ExpressionAdapter.InternalExpressions.AxisExpressions[index];
			if (oldExpression.BinByDateTimeParameters == null)
			{
				return;
			}

			var sliderPosition = button.SliderPosition;

			DoCommand(delegate {
				ExpressionAdapter.SetExpressionWithoutHeuristics(oldExpression.WithNewPruneLevel(sliderPosition), index);
			});
		}

		/// <summary>
		/// The tag is passed through unchecked; OpenNumberOfBinsDialog ignores negative indexes
		/// only after the user confirms.
		/// </summary>
		private void ButtonBinSliderDoubleClicked(object sender, EventArgs e)
		{
			var b = (DropDownButton) sender;
			int buttonIndex = (int) b.Tag;

			OpenNumberOfBinsDialog(b.SliderPosition, buttonIndex);
		}

		/// <summary>
		/// Unlike the binning handlers, a hierarchy level change goes through the heuristic setter.
		/// </summary>
		private void ButtonHierarchyLevelChanged(object sender, EventArgs e)
		{
			var button = (DropDownButton) sender;
			int index = (int) button.Tag;
			if (index < 0)
			{
				return;
			}

			AxisExpressionParsed oldExpression = ExpressionAdapter.InternalExpressions.AxisExpressions[index];

			int sliderPosition = button.SliderPosition;

			DoCommand(delegate
			{
				ExpressionAdapter.SetExpressionWithHeuristics(oldExpression.WithNewPruneLevel(sliderPosition), index);
			});
		}

		/// <summary>
		/// Passing null as the method keeps the binning function and changes only the bin count.
		/// </summary>
		private void ButtonNumberOfBinsChanged(object sender, EventArgs e)
		{
			var button = (DropDownButton) sender;
			int index = (int) button.Tag;
			if (index < 0)
			{
				return;
			}

			AxisExpressionParsed oldExpression = ExpressionAdapter.InternalExpressions.AxisExpressions[index];

			int sliderPosition = button.SliderPosition;

			DoCommand(
				delegate
				{
					ExpressionAdapter.SetExpressionWithoutHeuristics(oldExpression.WithNewBinCount(sliderPosition, null), index);
				});
		}

		/// <summary>
		/// Steps the expression to the next entry of the column list. For example, with the list
		/// [RowNumber, A, B] and the current column A at 1, it moves to B. Nothing happens on B, on
		/// negative tags, or when the current expression is not in the list.
		/// </summary>
		private void ButtonSelectNextColumn(object sender, EventArgs e)
		{
			if (!IsLicensedToChangeColumnSelector())
			{
				return;
			}

			var button = (DropDownButton) sender;
			int index = (int) button.Tag;
			if (index < 0)
			{
				return;
			}

			AxisExpressionParsed current = ExpressionAdapter.InternalExpressions.AxisExpressions[index];
			IList<DropDownMenuItem> items = GetColumnsAndHierarchyList();
			int selectedIndex = GetSelectedItem(items, current);

			// Must not be the last in the list
			if (selectedIndex < 0 || selectedIndex >= items.Count - 1)
			{
				return;
			}

			DoCommand(delegate {
				// Takes the first axis expression of the next item's plot expression and puts it
				// in place of the expression at this index; then it applies only the range
				// index..index with heuristics.
				AxisExpressionParsed nextAxisExpressionParsed = items[selectedIndex + 1].Expression.AxisExpressions[0];
				PlotExpressionParsed plotExpressionParsed = ExpressionAdapter.InternalExpressions.ReplaceAxisExpression(nextAxisExpressionParsed, index);
				ExpressionAdapter.SetExpressionsWithHeuristics(plotExpressionParsed, index, index);
			});
		}

		/// <summary>
		/// Mirrors the next-column handler. For example, with [RowNumber, A, B] and the current
		/// column A at 1, it moves to RowNumber; at index 0 nothing happens.
		/// </summary>
		private void ButtonSelectPreviousColumn(object sender, EventArgs e)
		{
			if (!IsLicensedToChangeColumnSelector())
			{
				return;
			}

			var button = (DropDownButton) sender;
			int index = (int) button.Tag;
			if (index < 0)
			{
				return;
			}

			AxisExpressionParsed current = ExpressionAdapter.InternalExpressions.AxisExpressions[index];
			IList<DropDownMenuItem> items = GetColumnsAndHierarchyList();
			int selectedIndex = GetSelectedItem(items, current);

			// Must not be the first in the list
			if (selectedIndex <= 0)
			{
				return;
			}

			DoCommand(delegate
			{
				AxisExpressionParsed previous = items[selectedIndex - 1].Expression.AxisExpressions[0];
				var plotExpressionParsed = ExpressionAdapter.InternalExpressions.ReplaceAxisExpression(previous, index);
				ExpressionAdapter.SetExpressionsWithHeuristics(plotExpressionParsed, index, index);
			});
		}

		private Axis GetAxis()
		{
			// Null when the adapter's node is not an Axis, for example with a detached-column
			// adapter.
			return this.ExpressionAdapter.Node as Axis;
		}

		/// <summary>
		/// Returns a list of columns from the main data table in this axis expression's visualization.
		/// </summary>
		/// <returns>The list of columns</returns>
		private IList<DropDownMenuItem> GetColumnsAndHierarchyList()
		{
			// Order matters, because next and previous step through it. Categorical adapters get
			// column names, selections and row number first, then hierarchy columns. Non-hierarchy
			// columns of a supported data type come last.
			var committedItems = new List<DropDownMenuItem>();
			DataTable committedDataTable = GetMainDataTable();
			if (committedDataTable == null)
			{
				return committedItems;
			}
			if (ExpressionAdapter.AllowCategorical)
			{
				Axis axis = GetAxis();
				if (axis != null)
				{
					// Inside a cross table, column names are always offered. Otherwise only the
					// first continuous axis that supports several expressions is looked at. It
					// adds column names when that axis is a different axis, and nothing when it is
					// this one.
					CrossTablePlot crosstable = axis.Context.GetAncestor<CrossTablePlot>();
					if (crosstable != null)
					{
						committedItems.Add(DropDownMenuItem.CreateColumnNames());
					}
					else
					{
						foreach (IDataAxis axis2 in axis.GetAncestor<Visualization>().GetAxes())
						{
							if (axis2.Continuous != null && axis2.Configuration.SupportsMultipleExpressions)
							{
								if (axis2 == axis)
								{
									break;
								}
								committedItems.Add(DropDownMenuItem.CreateColumnNames());
								break;
							}
						}
					}

					// Selections need an Axis node, but row number is added for any categorical
					// adapter.
					committedItems.Add(DropDownMenuItem.CreateSelections());
				}

				committedItems.Add(DropDownMenuItem.CreateRowNumber());

				foreach (DataColumn column in committedDataTable.Columns.FindAll(column => column.IsHierarchyColumn))
				{
					committedItems.Add(DropDownMenuItem.Create(committedDataTable, column));
				}
			}

			// Hierarchy columns are listed above without a data-type check; here only
			// non-hierarchy columns whose data type the adapter supports are kept.
			foreach (DataColumn column in committedDataTable.Columns.FindAll(
				column => !column.IsHierarchyColumn && this.ExpressionAdapter.SupportsDataType(column.Properties.DataType)))
			{
				committedItems.Add(DropDownMenuItem.Create(committedDataTable, column));
			}

			return committedItems;
		}

		private DataTable GetMainDataTable()
		{
			return ExpressionAdapter.DataTable;
		}

		private void GroupedButtonShowContextMenu(object sender, EventArgs e)
		{
			if (!AcceptsInput || this.controller == null)
			{
				return;
			}
			// The shared context menu is cleared before the grouped entries are added, then shown
			// at the mouse.
			ClearContextMenu(contextMenu);
			controller.BuildGroupedButtonShowContextMenu(contextMenu);
			contextMenu.Show(MousePosition);
		}

		private void GroupedButtonShowDropMenu(object sender, EventArgs e)
		{
			if (!AcceptsInput || this.controller == null)
			{
				return;
			}
			var button = (DropDownButton)sender;
			ClearContextMenu(contextMenu);
			controller.BuildGroupedButtonShowDropMenu(contextMenu);

			// The menu is anchored at the button edge in control coordinates: to the right for
			// vertical trays, below for horizontal ones.
			if (Vertical)
			{
				contextMenu.Show(this, new Point(button.Bounds.Right, button.Bounds.Top), ToolStripDropDownDirection.Right);
			}
			else
			{
				contextMenu.Show(this, new Point(button.Bounds.Left, button.Bounds.Bottom), ToolStripDropDownDirection.BelowRight);
			}
		}

		/// <summary>
		///  Adds the draw function for the colored icons that show up in the corner of the buttons and shows the axis expressions color.
		///  <remarks>
		///		Depending on the tray control orientation, different icons are used.
		///  </remarks>
		/// </summary>
		/// <param name="button">The button to decorate with an icon.</param>
		/// <param name="index">The index of the axis expression that the button represents.</param>
		private void HandleButtonIcon(DropDownButton button, int index)
		{
			// A parameterized axis that is not bound gets no icon. A bound axis always gets one,
			// and otherwise an icon appears only when the adapter has colours.
			if (ExpressionAdapter.IsParameterized && !IsAxisBound())
			{
				return;
			}

			if (IsAxisBound() || ExpressionAdapter.HasColor)
			{
				// The painter captures the expression index and draws through OnPaintIcon.
				button.SetIconPainter(delegate(Graphics graphics, Rectangle bounds) { this.OnPaintIcon(graphics, bounds, index); });
			}

		}

		private bool IsAddButton(int index)
		{
			// In a collapsed tray the add button is position 1, after the grouped button;
			// otherwise it comes after the last expression, for example at 3 when there are 3
			// expressions.
			if (IsCollapsed)
			{
				if (index == 1)
				{
					return true;
				}
			}
			else
			{
				if (index == ExpressionAdapter.InternalExpressions.AxisExpressions.Count)
				{
					return true;
				}
			}

			return false;
		}

		private bool IsAxisBound()
		{
			// Anything that is not an Axis node counts as unbound.
			Axis axis = GetAxis();
			if (axis == null)
			{
				return false;
			}

			return axis.IsBound;
		}

		private bool IsAxisLocked()
		{
			// Locked means bound or parameterized; locked axes refuse drags and drops and hide the
			// drop arrows.
			return this.IsAxisBound() || ExpressionAdapter.IsParameterized;
		}

		private bool IsLicensedToChangeColumnSelector()
		{
			return ExpressionAdapter.GetService<LicenseManager>().IsEnabled(LicensedFeatures.ChangeColumnSelector);
		}

		private bool IsLicensedToChangeExpression()
		{
			LicenseManager licenseManager = ExpressionAdapter.GetService<LicenseManager>();
			// Either the advanced or the simple visualization-properties license allows changing
			// the expression.
			return licenseManager.IsEnabled(LicensedFeatures.AdvancedVisualizationProperties) ||
				licenseManager.IsEnabled(LicensedFeatures.SimpleVisualizationProperties);
		}


		/// <summary>
		/// Draws the axis icon in the AxisTrayControl.
		/// </summary>
		/// <param name="graphics">The <see cref="Graphics"/> drawing surface.</param>
		/// <param name="bounds">The <see cref="Rectangle"/> that defines the outer limit of the icon.</param>
		/// <param name="index">The index of the axis expression in which the icon is drawn.</param>
		private void OnPaintIcon(Graphics graphics, Rectangle bounds, int index)
		{
			if (!this.CanPaintDocumentModel())
			{
				return;
			}

			// The binding icon wins over the parameter icon, and either replaces the colour
			// swatch.
			if (IsAxisBound())
			{
				Bitmap image = this.Vertical ? Resources.AxisBindingTrayIconVertical : Resources.AxisBindingTrayIconHorizontal;
				graphics.DrawImage(image, bounds);
				return;
			}

			if (ExpressionAdapter.IsParameterized)
			{
				Bitmap image = this.Vertical ? Resources.AxisParameterizationIconVertical : Resources.AxisParameterizationIconHorizontal;
				graphics.DrawImage(image, bounds);
				return;
			}

			// An empty colour draws nothing.
			Color color = this.ExpressionAdapter.GetColor(index);
			if (!color.IsEmpty)
			{
				// For bounds (0,0,16,16), the outline is drawn at (1,1,14,14) and the fill at
				// (2,2,13,13), leaving a one-pixel darker edge on the top and left.
				Rectangle innerBounds = bounds;
				innerBounds.Inflate(-1, -1);
				var shadowBounds = new Rectangle(innerBounds.X + 1, innerBounds.Y + 1, innerBounds.Width - 1, innerBounds.Height - 1);

				// The outline darkens each channel to three quarters, for example (200,100,40)
				// becomes (150,75,30), with full alpha.
				using (var pen = new Pen(Color.FromArgb(color.R * 3 / 4, color.G * 3 / 4, color.B * 3 / 4)))
				using (var brush = new SolidBrush(color))
				{
					graphics.DrawRectangle(pen, innerBounds);
					graphics.FillRectangle(brush, shadowBounds);
				}
			}
		}

		/// <summary>
		/// Opens the number of bins dialog.
		/// </summary>
		/// <param name="sliderPosition">The initial slider position</param>
		/// <param name="index">The index of the expression.</param>
		private void OpenNumberOfBinsDialog(int sliderPosition, int index)
		{
			// The dialog is disposed on every path. The index is checked only after OK, and the
			// new count forces the BinByEvenIntervals method.
			using (var vis = new NumberOfBinsDialog(sliderPosition))
			{
				if (vis.ShowDialog(this) == DialogResult.OK)
				{
					if (index < 0)
					{
						return;
					}

					AxisExpressionParsed oldExpression = ExpressionAdapter.InternalExpressions.AxisExpressions[index];

					int binCount = vis.NumberOfBins;
					DoCommand(
						delegate
						{
							ExpressionAdapter.SetExpressionWithoutHeuristics(oldExpression.WithNewBinCount(binCount, "BinByEvenIntervals"), index);
						});
				}
			}
		}

		private bool QueryDrop(DragEventArgs drgevent, int index, DropAction action)
		{
			// Asks the shared drag-drop helper whether the adapter can take this drop at the given
			// index and with the given action.
			return DataDragDropHelper.QueryDrop(this.ExpressionAdapter, index, action, drgevent);
		}

		/// <summary>
		/// Runs from the constructor before any adapter exists, so the tooltip and container are
		/// ready for the first Init.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.toolTip = new System.Windows.Forms.ToolTip(this.components);
			this.SuspendLayout();
			// 
			// AxisTrayControl
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.Margin = new System.Windows.Forms.Padding(4);
			this.Name = "AxisTrayControl";
			this.Size = new System.Drawing.Size(200, 185);
			this.ResumeLayout(false);

		}
		/// <summary>
		/// Helper class to keep track of columns
		/// </summary>
		private class DropDownMenuItem
		{
			/// <summary>
			/// Null for the column-names, selections and row-number items, which then report an
			/// empty ColumnName.
			/// </summary>
			private readonly QualifiedName qualifiedName;

			private DropDownMenuItem(QualifiedName qualifiedName, DataColumnType columnType)
			{
				this.qualifiedName = qualifiedName;
				// A column item is exactly one of hierarchy or column, depending on its column
				// type.
				this.IsHierarchy = columnType == DataColumnType.Hierarchy;
				this.IsColumn = !(columnType == DataColumnType.Hierarchy);
			}


			/// <summary>
			/// Used by the special-item factories, which each set one flag; with no flag set,
			/// Expression returns null.
			/// </summary>
			private DropDownMenuItem()
			{
			}

			public string ColumnName
			{
				get
				{
					if (qualifiedName == null)
					{
						return String.Empty;
					}
					return qualifiedName.Name;
				}
			}

			/// <summary>
			/// Builds the expression that the item would put on the axis. Hierarchies start at
			/// prune level 0, and the column-step handlers use the first axis expression of the
			/// result.
			/// </summary>
			public PlotExpressionParsed Expression
			{
				get
				{
					if (this.IsColumn && qualifiedName != null)
					{
						return PlotExpressionParsed.ColumnContinuous(qualifiedName);
					}
					if (this.IsHierarchy && qualifiedName != null)
					{
						return PlotExpressionParsed.PrunedHierarchyLevelCategorical(qualifiedName.Name, 0, null);
					}
					if (this.IsColumnNames)
					{
						return PlotExpressionParsed.ColumnNamesCategorical;
					}
					if (this.IsSelections)
					{
						return PlotExpressionParsed.SelectionsCategorical;
					}
					if (this.IsRowNumber)
					{
						return PlotExpressionParsed.RowNumberContinuous;
					}

					return null;
				}
			}

			public bool IsColumn { get; private set; }

			public bool IsColumnNames { get; private set; }

			public bool IsHierarchy { get; private set; }

			public bool IsRowNumber { get; private set; }

			public bool IsSelections { get; private set; }

			public static DropDownMenuItem Create(DataTable dataTable, DataColumn column)
			{
				// The name is qualified with the table, but GetSelectedItem compares only the bare
				// name.
				return new DropDownMenuItem(new Elteno.Dxp.Data.Expressions.QualifiedName(column.Properties.Name, dataTable.Name), column.Properties.ColumnType);
			}

			public static DropDownMenuItem CreateColumnNames()
			{
				return new DropDownMenuItem
				{
					IsColumnNames = true
				};
			}

			public static DropDownMenuItem CreateRowNumber()
			{
				return new DropDownMenuItem
				{
					IsRowNumber = true
				};
			}

			public static DropDownMenuItem CreateSelections()
			{
				return new DropDownMenuItem
				{
					IsSelections = true
				};
			}

		}
	}
}
