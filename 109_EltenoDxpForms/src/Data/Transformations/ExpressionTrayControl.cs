/*
 * Shows a list of column expressions as a strip of drop-down buttons backed by an
 * ExpressionTrayControlModel, and lets the user change that list through drop-down menus, context
 * menus, dialogs and drag and drop. RebuildButtons turns the model's expressions into buttons
 * whose Tag holds the expression index. The Tag is -2 for the single grouped button used when
 * there are more than nine expressions, and -1 for the placeholder, None and '+' buttons. Menu
 * handlers read an ItemTag stored on each menu item, change the model and then call UpdateAll to
 * refresh the tray. Drag and drop runs through AcceptsDropCore, which chooses a drop index and
 * action, and then PerformDrop, which builds the new expression list and removes moved expressions
 * from the source model. Init, or the constructor that takes a model, must run before any handler
 * that reads the model.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.AggregationMethods;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Forms;
using Elteno.Dxp.Forms.Components;
using Elteno.Dxp.Forms.Data.Ncfe;
using Elteno.Dxp.Forms.Data.Transformations.Common;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Forms.Visuals;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
namespace Elteno.Dxp.Forms.Data.Transformations
{
    /// <summary>
    /// Allows displaying column expressions in a tray control. Expressions are placed
    /// in buttons that can be used for selecting expression methods and for removing
    /// expressions using its menu. Call the Init method to setup to make use of the
    /// control.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ExpressionTrayControl : TrayControl
    {
        #region Data members
        /// <summary>
        /// Set by Init and replaced by ReplaceExpressionTrayControlModel. It is null before
        /// initialization and after Dispose. RebuildButtons handles null by drawing a placeholder
        /// button, but the menu and drag handlers read it without a null check.
        /// </summary>
        ExpressionTrayControlModel model;
        /// <summary>
        /// Container created in InitializeComponent that owns the tooltip; Dispose disposes it
        /// together with everything it holds.
        /// </summary>
        private System.ComponentModel.IContainer components;
        #endregion

        /// <summary>
        /// Basic constructor.
        /// </summary>
        public ExpressionTrayControl()
            : base(false)
        {
            // Only builds the tooltip and layout; the model is still null, so Init has to be
            // called before the tray shows expressions.
            InitializeComponent();
        }

        /// <summary>
        /// Convenience constructor that calls <see cref="Init"/>
        /// </summary>
        /// <param name="model">Model to be used by the tray control.</param>
        public ExpressionTrayControl(ExpressionTrayControlModel model)
            : this()
        {
            // Init throws if a model is already set, so each instance gets its model here exactly
            // once.
            this.Init(model);
            // Only this constructor enables the inherited context menu; an instance built with the
            // parameterless constructor and then Init leaves it as the base class set it.
            this.contextMenu.Enabled = true;
            UpdateAll();
        }

        /// <summary>
        /// Sets the model ti be used by this tray control.
        /// </summary>
        /// <param name="model">Model to be used by the tray control.</param>
        public void Init(ExpressionTrayControlModel model)
        {
            /// To make it reusable one would need to remove all menu items and event handlers 
            /// from existing contextMenu and dropDownMenu.

            if (this.model != null)
            {
                // A second Init is rejected because menu items and handlers are attached to the
                // inherited menus. Callers swap models through ReplaceExpressionTrayControlModel
                // instead.
                throw new InvalidOperationException("Already initialized.");
            }

            this.ReplaceExpressionTrayControlModel(model);
        }

        /// <summary>
        /// To make it possible to reuse the ExpressionTrayControl without reinitializing everything,
        /// we're providing this method so the model can be replaced.
        /// </summary>
        /// <param name="model"></param>
        public void ReplaceExpressionTrayControlModel(ExpressionTrayControlModel model)
        {
            // A null model throws before the field is touched, so the previous model stays in
            // place.
            Robustness.ValidateArgumentNotNull("model", model);
            this.model = model;
            // Each call adds a handler to the new model, so any NeedsRefresh it raises rebuilds
            // this tray.
            this.model.NeedsRefresh += (sender, args) => this.UpdateAll();
            // Refreshes immediately so the buttons match the new model without waiting for the
            // model to raise an event.
            this.UpdateAll();
        }

        /// <summary>
        /// Gets/sets (default false) whether drag operations are served.
        /// </summary>
        public bool PreventDrag
        {
            get
            {
                // Drag is also refused whenever IsLocked is true, whatever the stored flag says.
                // Locked expressions therefore cannot be dragged out even when PreventDrag was set
                // to false.
                return this.preventDrag || IsLocked();
            }
            set
            {
                this.preventDrag = value;
            }
        }

        #region Drag and drop in host
        void button_BeginDrag(object sender, EventArgs e)
        {
            // Only draggable buttons raise this. Their Tag is an expression index, or -2 for the
            // grouped button, which GetDragExpressions expands to every expression.
            DropDownButton button = (DropDownButton)sender;
            int dragedButtonIndex = (int)button.Tag;

            // The data object carries a reference to this tray's model, which lets a drop target
            // in the same tray recognize a reorder.
            ExpressionDragDropData dragDropData = new ExpressionDragDropData(this.model, dragedButtonIndex);

            // DoDragDrop blocks until the drop ends. Removal from this model happens inside that
            // call, through SetOperationCompleted on the drop target.
            button.DoDragDrop(dragDropData, DragDropEffects.Copy | DragDropEffects.Move);

            // Drops the model reference held by the data object and sets its index to -1.
            // GetDragExpressions returns an empty list for data whose model is null.
            dragDropData.Clear();
        }

        /// <summary>
        /// Called in host when the user performs a drag and drop operation that drags over the host.
        /// Tests QueryDropCore
        /// </summary>
        protected override bool AcceptsDropCore(DragEventArgs dragEvent)
        {
            // Reset before evaluation. If no candidate below is accepted, Effect stays None,
            // dropIndex stays -1 and the method returns false.
            dragEvent.Effect = DragDropEffects.None;
            this.dropIndex = -1;

            // An empty tray has one candidate: insert at 0. ValidateArgs turns it into a merge at
            // -1, which replaces the whole empty list.
            if (!this.model.HasExpressions)
            {
                if (QueryDrop(dragEvent, 0, DropAction.Insert))
                {
                    this.dropIndex = 0;
                    this.dropAction = DropAction.Insert;
                }
                Invalidate();

                return dragEvent.Effect != DragDropEffects.None;
            }

            // Drag coordinates arrive in screen space; DragHitTest expects client coordinates.
            Point clientLocation = PointToClient(new Point(dragEvent.X, dragEvent.Y));

            DragHitTestResult hitTest = DragHitTest(clientLocation);

            // The pointer is not over any button. Effect is still None from the reset above, so
            // the drop is refused.
            if (hitTest.index == -1)
            {
                /// do nothing; we're not on a button
                ClearDropHighlight();
                return dragEvent.Effect != DragDropEffects.None;
            }

            // Over the centre of a button the preference is insert before it, then merge into it,
            // then insert after it. The add button only ever takes an insert at its own index,
            // which appends, because it holds no expression to merge into or to insert after.
            if (hitTest.status == DragDropHighlightStatus.OnCenter)
            {
                if (QueryDrop(dragEvent, hitTest.index, DropAction.Insert))
                {
                    this.dropIndex = hitTest.index;
                    this.dropAction = DropAction.Insert;
                }
                else if (!IsAddButton(hitTest.index) && QueryDrop(dragEvent, hitTest.index, DropAction.Merge))
                {
                    this.dropIndex = hitTest.index;
                    this.dropAction = DropAction.Merge;
                }
                else if (!IsAddButton(hitTest.index) && QueryDrop(dragEvent, hitTest.index + 1, DropAction.Insert))
                {
                    this.dropIndex = hitTest.index + 1;
                    this.dropAction = DropAction.Insert;
                }
            }
            else if (hitTest.status == DragDropHighlightStatus.OnBefore)
            {
                // Near the leading edge, merge is tried first, then insert before the button, then
                // insert after it.
                if (!IsAddButton(hitTest.index) && QueryDrop(dragEvent, hitTest.index, DropAction.Merge))
                {
                    this.dropIndex = hitTest.index;
                    this.dropAction = DropAction.Merge;
                }
                else if (QueryDrop(dragEvent, hitTest.index, DropAction.Insert))
                {
                    this.dropIndex = hitTest.index;
                    this.dropAction = DropAction.Insert;
                }
                else if (!IsAddButton(hitTest.index) && QueryDrop(dragEvent, hitTest.index + 1, DropAction.Insert))
                {
                    this.dropIndex = hitTest.index + 1;
                    this.dropAction = DropAction.Insert;
                }
            }
            else if (hitTest.status == DragDropHighlightStatus.OnAfter)
            {
                // In the OnAfter zone, merge is tried first, then insert after the button, then
                // insert before it as a last resort.
                if (!IsAddButton(hitTest.index) && QueryDrop(dragEvent, hitTest.index, DropAction.Merge))
                {
                    this.dropIndex = hitTest.index;
                    this.dropAction = DropAction.Merge;
                }
                else if (!IsAddButton(hitTest.index) && QueryDrop(dragEvent, hitTest.index + 1, DropAction.Insert))
                {
                    this.dropIndex = hitTest.index + 1;
                    this.dropAction = DropAction.Insert;
                }
                else if (QueryDrop(dragEvent, hitTest.index, DropAction.Insert))
                {
                    this.dropIndex = hitTest.index;
                    this.dropAction = DropAction.Insert;
                }
            }
            /// mouse pointer is positioned more than halfway from the center of the button
            else if (hitTest.status == DragDropHighlightStatus.After)
            {
                // More than halfway past the centre, insert after the button is preferred, then
                // merge, then insert before.
                if (!IsAddButton(hitTest.index) && QueryDrop(dragEvent, hitTest.index + 1, DropAction.Insert))
                {
                    this.dropIndex = hitTest.index + 1;
                    this.dropAction = DropAction.Insert;
                }
                else if (!IsAddButton(hitTest.index) && QueryDrop(dragEvent, hitTest.index, DropAction.Merge))
                {
                    this.dropIndex = hitTest.index;
                    this.dropAction = DropAction.Merge;
                }
                else if (QueryDrop(dragEvent, hitTest.index, DropAction.Insert))
                {
                    this.dropIndex = hitTest.index;
                    this.dropAction = DropAction.Insert;
                }
            }

            // Repaints so the highlight drawn from dropIndex and dropAction follows the pointer.
            Invalidate();

            // Every QueryDropCore call resets Effect to None, and each chain stops at the first
            // success. Move here therefore means one candidate was accepted, and dropIndex and
            // dropAction describe it.
            return dragEvent.Effect != DragDropEffects.None;
        }

        bool QueryDrop(DragEventArgs drgevent, int dropIndex, DropAction dropAction)
        {
            // Binds the static drop test to this tray's model so the same rules serve other
            // callers of QueryDropCore.
            return QueryDropCore(model, dropIndex, dropAction, drgevent);
        }

        /// <summary>
        /// Get the expressions available for this drag event.
        /// </summary>
        public static IList<ColumnExpressionParsed> GetDragExpressions(DragEventArgs drgevent)
        {
            // Always returns a list. It is empty when the data is not ExpressionDragDropData or
            // when its model was cleared.
            List<ColumnExpressionParsed> dragExpressions = new List<ColumnExpressionParsed>();

            if (DragDropHelper.SafeGetDataPresent(drgevent.Data, typeof(ExpressionDragDropData)))
            {
                ExpressionDragDropData data = (ExpressionDragDropData)
                    drgevent.Data.GetData(typeof(ExpressionDragDropData));

                if (data.Model != null)
                {
                    // -2 comes from the grouped button and means every expression of the source
                    // model, in source order.
                    if (data.ExpressionIndex == -2)
                    {
                        dragExpressions.AddRange(data.Model.Expressions);
                    }
                    else
                    {
                        // Otherwise the single expression at the recorded index is dragged.
                        dragExpressions.Add(data.Model.Expressions[data.ExpressionIndex]);
                    }
                }
            }

            return dragExpressions;
        }

        /// <summary>
        /// Test whether a drop operation is permittted.
        /// </summary>
        public static bool QueryDropCore(
            ExpressionTrayControlModel model,
            int dropIndex, DropAction dropAction,
            DragEventArgs drgevent)
        {
            try
            {
                // Reset first so a rejected query leaves no Move effect from an earlier call.
                drgevent.Effect = DragDropEffects.None;

                // May rewrite the local dropIndex and dropAction copies. An index out of range for
                // the action throws.
                ValidateArgs(model, ref dropIndex, ref dropAction);

                IList<ColumnExpressionParsed> dragExpressions = GetDragExpressions(drgevent);
                // Nothing usable to drag, so the drop is refused.
                if (dragExpressions.Count == 0)
                {
                    return false;
                }

                ExpressionDragDropData dragDropData = (ExpressionDragDropData)
                    drgevent.Data.GetData(typeof(ExpressionDragDropData));

                bool expressionChanged = false;
                // Same source and target model means the user is rearranging this tray.
                if (model == dragDropData.Model)
                {
                    // Within one tray, only a single-expression insert can change anything. A
                    // merge, or dragging the grouped button back into its own tray, leaves
                    // expressionChanged false and is refused.
                    if (dropAction == DropAction.Insert && dragExpressions.Count == 1)
                    {
                        /// expressions rearrangement; if this is a no-op, allowDrag becomes false
                        int dragIndex = model.Expressions.IndexOf(dragExpressions[0]);
                        // With [A,B,C] and B dragged (index 1), drop index 1 or 2 leaves the order
                        // unchanged and is refused, while 0 or 3 moves B and is accepted.
                        expressionChanged = dropIndex < dragIndex || dropIndex > dragIndex + 1;
                    }
                }
                else
                {
                    /// target accepts drag from any other sources
                    expressionChanged = true;
                }

                // Sets Move when accepted and returns the same decision to the caller.
                return UpdateDragEffect(drgevent, expressionChanged);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Checks dropIndex against the current expression count for the given action and
        /// normalizes both ref arguments so QueryDropCore and PerformDrop see the same index and
        /// action.
        /// </summary>
        static void ValidateArgs(ExpressionTrayControlModel model, ref int dropIndex, ref DropAction dropAction)
        {
            Robustness.ValidateArgumentNotNull("model", model);

            int linkedColumnCount = model.Expressions.Count;

            switch (dropAction)
            {
                case DropAction.Merge:
                    {
                        // Merge accepts -1 through count-1. -1 means replacing every expression,
                        // as PerformDrop shows.
                        Robustness.ValidateArgumentRange("dropIndex", -1, linkedColumnCount - 1, dropIndex);

                        // With one expression, index 0 is routed to the -1 path, which also leaves
                        // an empty list before the dragged expressions are inserted.
                        if (linkedColumnCount == 1)
                        {
                            dropIndex = -1; /// Disregard drop index for a single axis control.
                        }
                        break;
                    }
                case DropAction.Insert:
                    {
                        // Insert accepts 0 through count, where count appends after the last
                        // expression.
                        Robustness.ValidateArgumentRange("dropIndex", 0, linkedColumnCount, dropIndex);

                        // An empty tray has nothing to insert between, so insert at 0 becomes
                        // merge at -1.
                        if (linkedColumnCount == 0)
                        {
                            dropAction = DropAction.Merge; /// Only "merge" action is allowed in this case
                            dropIndex = -1; /// Disregard drop index in this case.
                        }
                        break;
                    }
                default:
                    {
                        // Any other action value makes ValidateEnum reject the argument.
                        Robustness.ValidateEnum("dropAction", typeof(DropAction), dropAction);
                        break;
                    }
            }
        }

        /// <summary>
        /// Sets Move only when allowed and leaves Effect untouched otherwise, so it relies on the
        /// caller having reset Effect to None.
        /// </summary>
        static bool UpdateDragEffect(DragEventArgs drgevent, bool dragAllowed)
        {
            // Move is the only effect this tray grants. Copy is never set, even though drag
            // sources offer it.
            if (dragAllowed)
            {
                drgevent.Effect = DragDropEffects.Move;
            }

            return dragAllowed;
        }

        /// <summary>
        /// Performs the drop operation.
        /// </summary>
        public static void PerformDrop(
            ExpressionTrayControlModel model,
            int dropIndex, DropAction dropAction,
            DragEventArgs drgevent)
        {
            try
            {
                // Same normalization as QueryDropCore, so the drop performed matches the action
                // that was accepted during drag-over.
                ValidateArgs(model, ref dropIndex, ref dropAction);

                IList<ColumnExpressionParsed> dragExpressions = GetDragExpressions(drgevent);
                if (dragExpressions.Count == 0)
                {
                    return;
                }

                if (!DragDropHelper.SafeGetDataPresent(drgevent.Data, typeof(ExpressionDragDropData)))
                {
                    return;
                }

                ExpressionDragDropData dragDropData = (ExpressionDragDropData)
                    drgevent.Data.GetData(typeof(ExpressionDragDropData));

                IList<ColumnExpressionParsed> newExpressions = null;

                // Reorder inside the same tray. Only a single dragged expression reaches this
                // branch, because QueryDropCore refuses the other same-tray cases.
                if (model == dragDropData.Model && dropAction == DropAction.Insert)
                {
                    int dragIndex = model.Expressions.IndexOf(dragExpressions[0]);
                    // With [A,B,C], dragging A (index 0) to dropIndex 3 gives 2, because removing
                    // A first shifts later positions left. [B,C] then becomes [B,C,A].
                    if (dropIndex > dragIndex)
                    {
                        dropIndex--;
                    }

                    List<ColumnExpressionParsed> tempList = new List<ColumnExpressionParsed>(model.Expressions);
                    tempList.RemoveAt(dragIndex);
                    // Inserting from the last dragged expression to the first, always at the same
                    // index, keeps the dragged expressions in their original order.
                    for (int counter = 0; counter < dragExpressions.Count; counter++)
                    {
                        tempList.Insert(dropIndex, dragExpressions[dragExpressions.Count - 1 - counter]);
                    }

                    newExpressions = tempList;

                    // true tells SetOperationCompleted not to remove anything, since the
                    // expression was already moved within this same list.
                    SetOperationCompleted(drgevent, true);
                }
                else
                {
                    // A merge, or an insert from a different tray, starts from a copy of the
                    // target's current expressions.
                    IList<ColumnExpressionParsed> tempList = new List<ColumnExpressionParsed>(model.Expressions);

                    if (dropAction == DropAction.Merge)
                    {
                        // Merge at -1 drops all target expressions. For example, a target [A,B]
                        // merged with [X] becomes [X].
                        if (dropIndex < 0)
                        {
                            tempList = new List<ColumnExpressionParsed>();
                            dropIndex = 0;
                        }
                        else
                        {
                            // Merge at an index replaces that expression. [A,B,C] merged with
                            // [X,Y] at 1 removes B, giving [A,C], and then [A,X,Y,C].
                            tempList.RemoveAt(dropIndex);
                        }
                    }

                    // Same reverse-order insertion at one index, so a dragged [X,Y] inserted at 1
                    // into [A,C] gives [A,X,Y,C].
                    for (int counter = 0; counter < dragExpressions.Count; counter++)
                    {
                        tempList.Insert(dropIndex, dragExpressions[dragExpressions.Count - 1 - counter]);
                    }

                    newExpressions = tempList;

                    // false lets SetOperationCompleted remove the dragged expressions from the
                    // source tray when the effect is Move.
                    SetOperationCompleted(drgevent, false);
                }

                // The whole new list goes to the model in one call, through its heuristics path,
                // rather than as separate edits.
                model.SetExpressionWithHeuristics(newExpressions);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Broadcast to the Source drag and drop host used in this operation 
        /// that the drop operation was completed
        /// </summary>
        public static void SetOperationCompleted(DragEventArgs drgevent, bool value)
        {
            // Only drags that carry ExpressionDragDropData have a source model to update.
            if (DragDropHelper.SafeGetDataPresent(drgevent.Data, typeof(ExpressionDragDropData)))
            {
                ExpressionDragDropData dragDropData = (ExpressionDragDropData)
                    drgevent.Data.GetData(typeof(ExpressionDragDropData));

                // The source loses expressions only on a Move from another place. A same-tray
                // reorder passes true and skips this.
                if (drgevent.Effect == DragDropEffects.Move && value == false)
                {
                    // The grouped button (-2) dragged everything, so the source is emptied.
                    // Otherwise only the dragged index is removed.
                    if (dragDropData.ExpressionIndex == -2)
                    {
                        dragDropData.Model.Clear();
                    }
                    else
                    {
                        dragDropData.Model.RemoveExpression(dragDropData.ExpressionIndex);
                    }
                }
            }
        }

        /// <summary>
        /// Calls the perform drop on the model.
        /// </summary>
        /// <param name="dragEvent">Data for the event.</param>
        /// <param name="dropIndex">The index to drop in.</param>
        protected override void PerformDropCore(DragEventArgs dragEvent, int dropIndex)
        {
            // dropAction comes from the last AcceptsDropCore during drag-over, while the base
            // class supplies dropIndex. The tray is then refreshed.
            PerformDrop(this.model, dropIndex, this.dropAction, dragEvent);
            UpdateAll();
        }
        #endregion

        #region Destructor
        /// <summary>
        /// Releases all resources hold by the control and its children.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Managed members are released only on an explicit dispose. Clearing the model makes a
            // later rebuild draw the placeholder button.
            if (disposing)
            {
                if (this.components != null)
                {
                    this.components.Dispose();
                    this.components = null;
                }
                this.model = null;
            }
            base.Dispose(disposing);
        }
        #endregion

        #region Utility helpers
        /// <summary>
        /// A collapsed tray has no per-expression buttons, so selections target index Count, one
        /// past the last expression. For example, with 12 expressions the index is 12. Otherwise
        /// the button index is the expression index.
        /// </summary>
        int GetExpressionIndex(int buttonIndex)
        {
            return IsCollapsed ? this.model.Expressions.Count : buttonIndex;
        }

        bool IsCollapsed
        {
            get
            {
                // More than nine expressions collapse into one grouped button: 9 expressions show
                // nine buttons plus '+', while 10 show one grouped button.
                return this.model.Expressions.Count > 9;
            }
        }

        /// <summary>
        /// In a collapsed tray, button 0 is the grouped button and button 1 follows it. Otherwise
        /// the add button sits at position Count; with three expressions, buttons 0 to 2 are
        /// expressions and 3 is the add button.
        /// </summary>
        bool IsAddButton(int index)
        {
            if (IsCollapsed)
            {
                if (index == 1)
                {
                    /// there are two buttons: method name button and 
                    /// the button representing all the expressions
                    return true;
                }
            }
            else if (index == this.model.Expressions.Count)
            {
                /// The last item is the '+' button
                return true;
            }
            return false;
        }
        #endregion

        /// <summary>
        /// Refreshes all buttons.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void Refresh()
        {
            // Exposes UpdateAll to the rest of the assembly.
            this.UpdateAll();
        }

        bool IsLocked()
        {
            // Any expression that uses preprocessor entities or carries comments locks the tray. A
            // locked tray hides dropdown arrows, suppresses the drop menus and refuses drags.
            return model.Expressions.Any(e => e.IsPreprocessorEntitiesUsed || e.Comments.Any());
        }

        /// <summary>
        /// Clears current buttons and adds new added buttons corresponding to the expressions.
        /// </summary>
        protected override void RebuildButtons(bool setTooltip)
        {
            using (Timing.BeginBlock("ExpressionTrayControl.RebuildButtons"))
            {
                // Previous buttons are removed first, so every rebuild starts from an empty strip.
                this.host.ClearItems();

                // With no model, a single non-draggable title button is shown with Tag -1, and
                // nothing else is built.
                if (this.model == null)
                {
                    DropDownButton button = new DropDownButton();
                    button.Text = Resources.AxisTrayTitle;
                    button.Tag = -1;
                    button.Draggable = false;
                    button.ArrowVisible = false;
                    this.SetButtonColor(button, true);
                    AddButton(button, this.button_BeginDrag);

                    return;
                }
                var errorMessage = model.ErrorMessage;
                // The model's error message becomes the tray tooltip only when the caller asks for
                // it.
                if (setTooltip)
                {
                    this.toolTip.SetToolTip(this, errorMessage);
                }

                if (IsCollapsed)
                {
                    // anyInvalid is true when the model has no error message. It is passed to
                    // SetButtonColor in the same position as the per-button valid flag below.
                    bool anyInvalid = errorMessage == null;
                    DropDownButton button = new DropDownButton();

                    // The caption is formatted with the expression count, since the individual
                    // expressions are not shown.
                    button.Text = Localization.Format(Resources.AxisSelectorButtonMultipleColumns, new object[] { model.Expressions.Count });
                    // -2 marks the grouped button, so dragging it carries every expression.
                    button.Tag = -2;
                    button.Draggable = true;
                    button.DropDirection = this.Vertical ? DropDownButton.DropDownDirection.Right : DropDownButton.DropDownDirection.Down;
                    button.ArrowVisible = !this.IsLocked();

                    this.SetButtonColor(button, anyInvalid);

                    // The grouped button gets its own drop-menu and context-menu handlers instead
                    // of the per-expression ones.
                    this.AddButton(button, this.groupedButton_ShowDropMenu, this.groupedButton_ShowContextMenu, this.button_BeginDrag);

                    // UntruncatedText lists each expression on its own line, so three expressions
                    // produce three lines.
                    StringBuilder sb = new StringBuilder();
                    bool first = true;

                    foreach (ColumnExpressionParsed expression in this.model.Expressions)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            sb.Append(Environment.NewLine);
                        }
                        sb.Append(expression.ToString());
                    }

                    button.UntruncatedText = sb.ToString();

                    // Checked after the button is added, so the final Draggable value follows
                    // PreventDrag, including the lock state.
                    if (this.PreventDrag)
                    {
                        button.Draggable = false;
                    }
                }
                else
                {
                    for (int buttonIndex = 0; buttonIndex < this.model.Expressions.Count; ++buttonIndex)
                    {
                        ColumnExpressionParsed expression = this.model.Expressions[buttonIndex];

                        // Validity is asked per index, so a single broken expression gets its own
                        // colour.
                        bool valid = this.model.IsValid(buttonIndex);

                        DropDownButton button = new DropDownButton();

                        // Without the methods menu only the first column name is shown. Otherwise
                        // the display name comes from the data table and includes the method.
                        if (!this.model.ShowMethodsMenu)
                        {
                            button.Text = expression.FirstColumnName;
                        }
                        else
                        {
                            string text = expression.GetDisplayName(model.DataTable, true);
                            button.Text = text;
                        }
                        // The Tag is the expression index read by drag, next and previous column
                        // handling, and menu building.
                        button.Tag = buttonIndex;
                        button.Draggable = true;
                        button.DropDirection = this.Vertical ? DropDownButton.DropDownDirection.Right : DropDownButton.DropDownDirection.Down;
                        button.ArrowVisible = !this.IsLocked();

                        this.SetButtonColor(button, valid);

                        // Next and previous column events let the user step through the column
                        // list without opening the menu.
                        button.SelectNextColumn += this.button_SelectNextColumn;
                        button.SelectPreviousColumn += this.button_SelectPreviousColumn;

                        this.AddButton(button, this.button_BeginDrag);
                        if (this.PreventDrag)
                        {
                            button.Draggable = false;
                        }
                    }
                }

                // An empty model shows a None button with Tag -1. IsAddButton treats its position
                // 0 as the add button, so its drop menu adds the first expression.
                if (!this.model.HasExpressions)
                {
                    DropDownButton button = new DropDownButton();
                    button.Text = Resources.AxisSelectorMenuNone;
                    button.Tag = -1;
                    button.Draggable = false;
                    button.DropDirection = this.Vertical ? DropDownButton.DropDownDirection.Right : DropDownButton.DropDownDirection.Down;
                    button.ArrowVisible = true;

                    this.SetButtonColor(button, true);

                    this.AddButton(button, this.button_BeginDrag);
                }
                else if (model.SupportsMultiple)
                {
                    /// "+" button is displayed for the multi selected controls.
                    DropDownButton button = new DropDownButton();
                    // The '+' button appears only when the model accepts several expressions, and
                    // it sits at position Count.
                    button.Text = "+";
                    button.Tag = -1;
                    button.Draggable = false;
                    button.DropDirection = this.Vertical ? DropDownButton.DropDownDirection.Right : DropDownButton.DropDownDirection.Down;
                    button.ArrowVisible = true;

                    this.SetButtonColor(button, true);

                    this.AddButton(button, this.button_BeginDrag);
                }
            }
        }

        #region Button events

        void groupedButton_ShowDropMenu(object sender, EventArgs e)
        {
            // A locked tray shows no menu from the grouped button.
            if (this.IsLocked())
            {
                return;
            }
            DropDownButton button = (DropDownButton)sender;

            // The menu is rebuilt on every open, holding only the Select columns item.
            ClearContextMenu(this.contextMenu);

            this.contextMenu.SuspendLayout();
            AddSelectColumnsMenuItem(this.contextMenu.Items);
            this.contextMenu.ResumeLayout();

            // The menu opens to the right of the button in a vertical tray and below it in a
            // horizontal tray.
            if (this.Vertical)
            {
                this.contextMenu.Show(this, new Point(button.Bounds.Right, button.Bounds.Top), ToolStripDropDownDirection.Right);
            }
            else
            {
                this.contextMenu.Show(this, new Point(button.Bounds.Left, button.Bounds.Bottom), ToolStripDropDownDirection.BelowRight);
            }
        }

        /// <summary>
        /// Right-clicking the grouped button offers only Remove all, shown at the mouse position.
        /// </summary>
        void groupedButton_ShowContextMenu(object sender, EventArgs e)
        {
            ClearContextMenu(this.contextMenu);

            this.contextMenu.SuspendLayout();
            AddRemoveAllMenuItem(this.contextMenu.Items);
            this.contextMenu.ResumeLayout();

            this.contextMenu.Show(Control.MousePosition);
        }

        void button_SelectPreviousColumn(object sender, EventArgs e)
        {
            int index = (int)(sender as DropDownButton).Tag;

            // Negative tags belong to placeholder, None and '+' buttons, which have no expression
            // to change.
            if (index < 0)
            {
                return;
            }

            ColumnExpressionParsed currentExpression = this.model.Expressions[index];

            // The ordered list of columns and hierarchies from the model defines what previous and
            // next mean.
            IList<DropDownMenuItem> ddmis = GetColumnsAndHierarchyList();

            int currentIndex = GetSelectedItem(ddmis, currentExpression);
            // A previous column exists only when currentIndex is above 0. The -1 returned for a
            // non-simple or unmatched expression also stops here.
            if (currentIndex > 0)
            {
                // The neighbouring column's escaped name is turned into an expression by the model
                // for this index, and then replaces the current one.
                ColumnExpressionParsed newExpression = this.model.GetColumnExpressionParsed(ddmis[currentIndex - 1].Expression.Expression, index);
                this.model.ReplaceOrAddExpression(index, newExpression);
                this.UpdateAll();
            }
        }

        void button_SelectNextColumn(object sender, EventArgs e)
        {
            int index = (int)(sender as DropDownButton).Tag;

            if (index < 0)
            {
                return;
            }

            ColumnExpressionParsed currentExpression = this.model.Expressions[index];

            IList<DropDownMenuItem> ddmis = GetColumnsAndHierarchyList();

            int currentIndex = GetSelectedItem(ddmis, currentExpression);
            // The next column requires a match that is not already the last item in the list.
            if (currentIndex >= 0 && currentIndex < ddmis.Count - 1)
            {
                ColumnExpressionParsed newExpression = this.model.GetColumnExpressionParsed(ddmis[currentIndex + 1].Expression.Expression, index);

                this.model.ReplaceOrAddExpression(index, newExpression);
                this.UpdateAll();
            }
        }

        /// <summary>
        /// Finds the list position of the expression's first column by exact name, returning the
        /// first match. Expressions that are not simple never match and return -1.
        /// </summary>
        static int GetSelectedItem(IList<DropDownMenuItem> items, ColumnExpressionParsed currentExpression)
        {
            string firstColumnName = string.Empty;

            if (currentExpression.IsSimple)
            {
                firstColumnName = currentExpression.FirstColumnName;
            }
            else
            {
                /// no simple columns, no match
                return -1;
            }

            for (int i = 0; i < items.Count; ++i)
            {
                if (items[i].Column.Properties.Name == firstColumnName)
                {
                    return i; /// match
                }
            }

            return -1; /// no match
        }

        /// <summary>
        /// Wraps each model column so its escaped expression can be built on demand.
        /// </summary>
        IList<DropDownMenuItem> GetColumnsAndHierarchyList()
        {
            List<DropDownMenuItem> ddmis = new List<DropDownMenuItem>();
            foreach (IDataColumn col in model.GetColumnsAndHierarchyList())
            {
                ddmis.Add(new DropDownMenuItem(col));
            }
            return ddmis;
        }

        /// <summary>
        /// The item tag.
        /// Needed to apply operators.
        /// </summary>
        class ItemTag
        {
            /// <summary>
            /// Index is the button index the menu was built for. Expression holds an escaped column
            /// name, a method name, an empty string for the None method item, or null for the
            /// remove, move and custom-expression items.
            /// </summary>
            private int index;
            private string expression;

            public ItemTag(int index, string expression)
            {
                this.index = index;
                this.expression = expression;
            }

            public int Index
            {
                get { return this.index; }
            }

            public string Expression
            {
                get { return this.expression; }
            }

        }

        #endregion

        #region Dropdown and context menu creation

        /// <summary>
        /// Shared by all instances. It starts false, which selects the searchable column selector;
        /// true switches to plain cascading column menu items with a check margin.
        /// </summary>
        static bool disableSearchableColumnSelector = false;
        /// <summary>
        /// Target index recorded when the drop-down is built, so a later selector click knows which
        /// expression to replace, or Count to append.
        /// </summary>
        private int dropDownExpressionIndex;
        /// <summary>
        /// The menu that hosts the selector; it is closed after a column is picked.
        /// </summary>
        private ContextMenuStrip currentContextMenu;
        /// <summary>
        /// The most recently built selector. OnContextMenuShown hands it the SwitchTab callback.
        /// </summary>
        private SimpleColumnSelector contextMenuSelector;
        /// <summary>
        /// The last Select columns item created, focused by SwitchTab.
        /// </summary>
        private ToolStripMenuItem selectColumns;
        /// <summary>
        /// Set by BuildMethodMenu when a method submenu was added. OnContextMenuShown reads it to
        /// decide how to move keyboard focus.
        /// </summary>
        bool hasMethodMenu;
        /// <summary>
        /// Backing field for PreventDrag; the getter also folds in the lock state.
        /// </summary>
        private bool preventDrag;

        /// <summary>
        /// Builds the menu with columns to select.
        /// </summary>
        protected override void BuildDropDownMenu(ContextMenuStrip contextMenu, int buttonIndex)
        {
            #region Create searchable menu

            // Item count before building, used at the end to detect that nothing was added.
            int menuItemCountBefore = contextMenu.Items.Count;

            // Same mapping as GetExpressionIndex: a collapsed tray appends, otherwise the button's
            // own expression is replaced.
            this.dropDownExpressionIndex = IsCollapsed ? this.model.Expressions.Count : buttonIndex;
            this.currentContextMenu = contextMenu;

            if (disableSearchableColumnSelector)
            {
                // Only the cascading menu marks the current column with a check, so only it needs
                // the check margin.
                contextMenu.ShowCheckMargin = true;
            }
            else
            {
                contextMenu.ShowCheckMargin = false;
            }

            contextMenu.ShowImageMargin = false;

            // AddSeparator does nothing on an empty collection or after another separator, so the
            // separator calls below can be made freely.
            AddSeparator(contextMenu.Items);

            // Reset on each build so a previous menu's method submenu does not affect focus
            // handling.
            hasMethodMenu = false;

            // A real expression button gets the method menu. The add button of a single-expression
            // tray without the dialog instead shows the method caption as a disabled, checked
            // item.
            if (!IsAddButton(buttonIndex))
            {
                BuildMethodMenu(contextMenu, buttonIndex);
            }
            else
            {
                if (!this.model.SupportsMultiple)
                {
                    if (!model.UseSelectColumnsDialog)
                    {
                        ToolStripMenuItem menuItem = new ToolStripMenuItem(this.model.MethodMenuString);
                        menuItem.Checked = true;
                        menuItem.Enabled = false;
                        // Uses the renderer that skips backgrounds of disabled items, so the
                        // disabled caption is drawn without a highlight.
                        contextMenu.Renderer = new NoBorderWhenDisabledToolStripMenuRenderer();

                        // The empty child gives the caption item a drop-down, so it is laid out
                        // like the method menu on expression buttons.
                        ToolStripMenuItem spacer = new ToolStripMenuItem(string.Empty);
                        menuItem.DropDownItems.Add(spacer);

                        contextMenu.Items.Add(menuItem);

                        AddSeparator(contextMenu.Items);
                    }
                }
            }

            AddSeparator(contextMenu.Items);

            if (!disableSearchableColumnSelector)
            {
                // The selector is single-selection, does not select on mouse-over, and is filtered
                // by the model's column predicate.
                SimpleColumnSelector scs = new SimpleColumnSelector();
                scs.ColumnIncludePredicate = model.ColumnIncludePredicate;
                contextMenuSelector = scs;
                scs.DataTable = this.model.DataTable;
                scs.MultiSelection = false;
                scs.SelectWithMouseOver = false;

                // The width is the longest name among at most the first 100 columns, clamped to
                // 150 through 500. A longest name of 40 gives 150, 320 gives 320 and 900 gives
                // 500.
                int columnsToCheck = Math.Min(100, this.model.DataTable.ColumnCount);
                int maxColumnLength = 0;

                for (int i = 0; i < columnsToCheck; ++i)
                {
                    string name = this.model.DataTable[i].Properties.Name;
                    maxColumnLength = Math.Max(maxColumnLength, name.Length);
                }

                maxColumnLength = Math.Max(150, maxColumnLength);
                maxColumnLength = Math.Min(500, maxColumnLength);

                // The current first column is preselected when the menu belongs to an existing
                // expression.
                if (!IsAddButton(buttonIndex))
                {
                    string firstColumnName = model.Expressions[buttonIndex].FirstColumnName;

                    scs.Select(firstColumnName);
                }

                scs.Width = maxColumnLength;
                scs.Height = 300;
                // Setting the minimum size equal to the size keeps the host from shrinking the
                // selector.
                scs.MinimumSize = new Size(scs.Width, scs.Height);
                scs.ColumnSelectionClick += new EventHandler<EventArgs>(scs_ColumnSelectionClick);

                // The selector is embedded as a menu item through a control host so it lives
                // inside the drop-down.
                ToolStripControlHost host = new ToolStripControlHost(scs);
                host.Margin = new Padding(0, 5, 14, 0);
                host.Dock = DockStyle.Fill;
                contextMenu.Height = 600;

                contextMenu.Items.Add(host);
            }
            else
            {
                // The cascading menu is only built for fewer than 100 columns. With 100 or more,
                // no column items are added.
                IList<DropDownMenuItem> ddmis = GetColumnsAndHierarchyList();
                if (ddmis.Count < 100)
                {
                    int rootCount = 0;
                    // The first 15 columns go at the root, then each "More" submenu holds 30. With
                    // 50 columns: 15 at the root, columns 16 to 45 in the first More, and 46 to 50
                    // in a nested More.
                    int maxCountAtThisLevel = 15;
                    ToolStripItemCollection items = contextMenu.Items;
                    foreach (DropDownMenuItem ddmi in ddmis)
                    {
                        IDataColumn col = ddmi.Column;
                        ToolStripMenuItem newMenuItem = MenuHelper.CreateMenuItemFromDataString(col.Properties.Name);
                        newMenuItem.Tag = new ItemTag(buttonIndex, ExpressionUtilities.EscapeIdentifier(col.Properties.Name));

                        // The current column is checked and gets no click handler, so picking it
                        // again changes nothing.
                        if (!IsAddButton(buttonIndex) && col.Properties.Name.Equals(model.Expressions[buttonIndex].FirstColumnName))
                        {
                            newMenuItem.Checked = true;
                        }
                        else
                        {
                            newMenuItem.Click += new EventHandler(menuItem_click);
                        }

                        items.Add(newMenuItem);

                        rootCount++;
                        if (rootCount == maxCountAtThisLevel && rootCount < ddmis.Count)
                        {
                            /// create subcollection
                            ToolStripMenuItem moreMenuItem = new ToolStripMenuItem(Resources.AxisSelectorMenuMore);
                            moreMenuItem.ToolTipText = "";
                            items.Add(moreMenuItem);
                            items = moreMenuItem.DropDownItems;
                            rootCount = 0;
                            maxCountAtThisLevel = 30;
                        }
                    }
                    // Clears the tooltip of the last item at the deepest level that was filled.
                    if (items.Count > 0)
                    {
                        items[items.Count - 1].ToolTipText = "";
                    }
                }
            }

            AddSeparator(contextMenu.Items);

            if (model.UseSelectColumnsDialog)
            {
                AddSelectColumnsMenuItem(contextMenu.Items);
                AddSeparator(contextMenu.Items);
            }

            if (this.model.SupportsMultiple)
            {
                if (!IsAddButton(buttonIndex))
                {
                    ToolStripMenuItem menuItem = new ToolStripMenuItem(Resources.AxisSelectorMenuRemove);
                    menuItem.Tag = new ItemTag(buttonIndex, null);
                    menuItem.Click += new EventHandler(this.menuRemoveItem_Click);
                    contextMenu.Items.Add(menuItem);
                }

                AddSeparator(contextMenu.Items);
            }

            // Nothing was added, so a disabled "no columns" entry tells the user why the menu is
            // empty.
            if (contextMenu.Items.Count == menuItemCountBefore)
            {
                // None available.
                contextMenu.Items.Add(Resources.AxisSelectorMenuNoColumns).Enabled = false;
            }
            // Removes a trailing separator left by the optional sections.
            RemoveLastItemIfSeparator(contextMenu.Items);

            #endregion
        }

        void menuItem_click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            ItemTag tag = (ItemTag)menuItem.Tag;
            // Maps the button index so a collapsed tray appends instead of replacing an
            // expression.
            int index = this.GetExpressionIndex(tag.Index);
            ColumnExpressionParsed newExpression = this.model.GetColumnExpressionParsed(tag.Expression, index);
            this.model.ReplaceOrAddExpression(index, newExpression);
            this.UpdateAll();
        }

        /// <summary>
        /// Called before the drop menu is shown.
        /// Prevents megamenus to be shown on non configurable marks.
        /// </summary>
        /// <param name="button">Button on which the menu was pressed.</param>
        /// <param name="index">Index of the item on which the menu was pressed.</param>
        protected override void OnShowDropMenu(DropDownButton button, int index)
        {
            // Locked trays never open the drop menu on any button.
            if (this.IsLocked())
            {
                return;
            }
            base.OnShowDropMenu(button, index);
        }
        /// <summary>
        /// Sets up drop down menu embedded user control before being shown.
        /// </summary>
        /// <param name="contextMenu">Context menu on the tray.</param>
        protected override void OnContextMenuShown(ContextMenuStrip contextMenu)
        {
            base.OnContextMenuShown(contextMenu);
            if (!disableSearchableColumnSelector)
            {
                // The selector gets a way to hand keyboard focus back to the menu.
                contextMenuSelector.SwitchTab = new SwitchTab(this.SwitchTab);
                contextMenu.Focus();
                // With a method submenu at the top, two Down keys move the selection past it, so
                // typing or Enter does not pick a method by accident. Otherwise Tab moves focus
                // into the selector.
                if (hasMethodMenu)
                {
                    /// Make sure that aggregation method is not selected.
                    /// Users accidentally wrongly select method instead of columns.
                    SendKeys.Send("{DOWN}");
                    SendKeys.Send("{DOWN}");
                }
                else
                {
                    SendKeys.Send("\t");
                }
            }
        }

        /// <summary>
        /// Called by the selector to return focus to the menu and to the Select columns item when
        /// one exists.
        /// </summary>
        private void SwitchTab()
        {
            contextMenu.Focus();
            if (selectColumns != null)
                selectColumns.Select();
        }

        void scs_ColumnSelectionClick(object sender, EventArgs e)
        {
            // Only the first selected column is used; the selector was built single-select.
            SimpleColumnSelector scs = sender as SimpleColumnSelector;
            string selection = null;

            foreach (string newSelection in scs.GetColumnSelection())
            {
                selection = newSelection;
                break;
            }

            // No selection means nothing to apply.
            if (selection == null)
            {
                return;
            }

            /// Do not "heuristify".
            ColumnExpressionParsed newExpression = this.model.GetColumnExpressionParsed(selection, this.dropDownExpressionIndex);

            // Uses the index recorded when the menu was built, since the click arrives after the
            // menu was created.
            this.model.ReplaceOrAddExpression(this.dropDownExpressionIndex, newExpression);
            this.UpdateAll();

            // Closes the menu that hosts the selector once the selection is applied.
            this.currentContextMenu.Close();
        }

        #region Drop down context menu creation
        /// <summary>
        /// Builds the right-click menu: custom expression at the top when enabled, then for
        /// multi-expression models remove, remove all and move items for the clicked index.
        /// </summary>
        protected override void BuildContextMenu(ContextMenuStrip contextMenu, int index)
        {
            if (this.model.ShowCustomExpressionDialogOnRightClick)
            {
                // Index 0 is passed whatever was clicked; the custom expression handler also
                // writes to index 0.
                AddCustomExpressionMenu(contextMenu.Items, 0); /// "Index = 0" is used when we are outside of an expression container borders
            }

            // Single-expression trays offer no remove or move actions.
            if (!this.model.SupportsMultiple)
            {
                return;
            }

            // Remove is offered only when the click was on a real expression, not on the '+' or
            // None button.
            if (index >= 0 && index < this.model.Expressions.Count)
            {
                ToolStripMenuItem menuItem = new ToolStripMenuItem(Resources.AxisSelectorMenuRemove);
                menuItem.Tag = new ItemTag(index, null);
                menuItem.Click += new EventHandler(this.menuRemoveItem_Click);
                contextMenu.Items.Add(menuItem);
            }

            AddRemoveAllMenuItem(contextMenu.Items);

            AddSeparator(contextMenu.Items);

            // With three expressions, index 0 has the first move item disabled, and index 2 has
            // the second one disabled.
            if (index >= 0 && index < this.model.Expressions.Count)
            {
                ToolStripMenuItem menuItemUp = new ToolStripMenuItem();
                // The label depends on orientation, while the handler always moves toward the
                // previous index.
                menuItemUp.Text = Vertical ? Resources.AxisSelectorMenuMoveDown : Resources.AxisSelectorMenuMoveLeft;
                menuItemUp.Tag = new ItemTag(index, null);
                menuItemUp.Click += new EventHandler(this.menuMoveItemUpInHierarchy_Click);
                menuItemUp.Enabled = index > 0;
                contextMenu.Items.Add(menuItemUp);

                ToolStripMenuItem menuItemDown = new ToolStripMenuItem();
                menuItemDown.Text = Vertical ? Resources.AxisSelectorMenuMoveUp : Resources.AxisSelectorMenuMoveRight;
                menuItemDown.Tag = new ItemTag(index, null);
                menuItemDown.Click += new EventHandler(this.menuMoveItemDownInHierarchy_Click);
                menuItemDown.Enabled = index < this.model.Expressions.Count - 1;
                contextMenu.Items.Add(menuItemDown);

                AddSeparator(contextMenu.Items);
            }

            AddSeparator(contextMenu.Items);

            // Cleans up the trailing separators added above.
            RemoveLastItemIfSeparator(contextMenu.Items);
        }

        private void AddSelectColumnsMenuItem(ToolStripItemCollection items)
        {
            ToolStripMenuItem selectColumnsMenuItem = new ToolStripMenuItem(Resources.AxisSelectorMenuSelectColumns);
            // Stored so SwitchTab can focus this item later.
            selectColumns = selectColumnsMenuItem;
            selectColumnsMenuItem.Tag = null;
            selectColumnsMenuItem.Click += new EventHandler(this.menuSelectColumns_Click);
            items.Add(selectColumnsMenuItem);
        }

        private void AddCustomExpressionMenu(ToolStripItemCollection items, int index)
        {
            // The custom expression entry appears only when the license manager enables the
            // feature.
            if (!this.model.ServiceProvider.GetService<LicenseManager>().IsEnabled(LicensedFeatures.CustomExpressions))
            {
                return;
            }

            ToolStripMenuItem customExpressionMenuItem = new ToolStripMenuItem(Resources.AxisSelectorMenuCustomExpression);
            customExpressionMenuItem.Tag = new ItemTag(index, null);
            customExpressionMenuItem.Click += new EventHandler(this.MenuCustomExpressionClick);
            items.Add(customExpressionMenuItem);
        }

        private void MenuCustomExpressionClick(object sender, EventArgs e)
        {
            ExpressionBase expressionBase = this.model.CreateExpressionBaseForCustomExpressionUI();
            // A concrete DataTable opens the dialog scoped to that single table. Otherwise the
            // dialog works through the data manager service.
            var dataTable = model.DataTable as DataTable;
            if (dataTable != null)
            {
                var tables = new[] { dataTable }.AsEnumerable();
                using (var dialog = new ExpressionDialog(Resources.DynamicExpressionCaption, expressionBase, dataTable, "201004", tables, false))
                {
                    dialog.SampleValueChanged(
                        new ExpressionSample("N/A", DataType.Undefined, null),
                        expressionBase.IsPreprocessorEntitiesUsed());
                    dialog.ColumnIncludePredicate = this.model.ColumnIncludePredicate;
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        // On OK the edited expression goes to index 0.
                        this.model.ReplaceOrAddExpression(0, expressionBase.Expression);
                    }
                }
            }
            else
            {
                using (var dialog = new ExpressionDialog(Resources.DynamicExpressionCaption, expressionBase, this.model.ServiceProvider.GetService<DataManager>(), "201004"))
                {
                    dialog.SampleValueChanged(
                        new ExpressionSample("N/A", DataType.Undefined, null),
                        expressionBase.IsPreprocessorEntitiesUsed());
                    dialog.ColumnIncludePredicate = this.model.ColumnIncludePredicate;
                    if (dialog.ShowDialog(this) == DialogResult.OK)
                    {
                        this.model.ReplaceOrAddExpression(0, expressionBase.Expression);
                    }
                }
            }

        }


        private void AddRemoveAllMenuItem(ToolStripItemCollection items)
        {
            // Remove all is only offered when there is something to remove.
            if (this.model.Expressions.Count > 0)
            {
                ToolStripMenuItem removeAllMenuItem = new ToolStripMenuItem(Resources.AxisSelectorMenuRemoveAll);
                removeAllMenuItem.Tag = null;
                removeAllMenuItem.Click += new EventHandler(menuRemoveAllItem_Click);
                items.Add(removeAllMenuItem);
            }
        }


        private void BuildMethodMenu(ContextMenuStrip contextMenu, int index)
        {
            /// The index and the index in the model are coincident in the weighted axis 
            /// for the case in which there is more that one dimension in the node.

            ColumnExpressionParsed expression = this.model.Expressions[index];

            // The expression is read before this check, so index must still be a valid expression
            // index even when no menu is built.
            if (!this.model.ShowMethodsMenu)
            {
                return;
            }

            AddSeparator(contextMenu.Items);

            // Lets the menu take keyboard focus, which the key sending in OnContextMenuShown
            // relies on.
            contextMenu.TabStop = true;

            ToolStripMenuItem methodMenuItems = new ToolStripMenuItem(this.model.MethodMenuString);

            methodMenuItems.Checked = true;
            methodMenuItems.Enabled = true;

            contextMenu.Items.Add(methodMenuItems);

            AddSeparator(contextMenu.Items);

            if (!methodMenuItems.Enabled)
            {
                return;
            }

            // The None item carries an empty method name and is checked when the expression is a
            // plain column.
            if (expression.FirstColumnName != null)
            {
                ToolStripMenuItem menuItem = new ToolStripMenuItem(Resources.AxisSelectorMenuNone);
                menuItem.Tag = new ItemTag(index, string.Empty);
                menuItem.Checked = expression.IsSimpleColumn;
                menuItem.Click += new EventHandler(this.MenuMethodClick);

                methodMenuItems.DropDownItems.Add(menuItem);
            }

            ToolStripMenuItem moreMethodsMenuItem = null;
            int count = 1;

            // Standard names are upper-cased so method names match them without regard to case.
            Set<string> standardMethodNames = new Set<string>();

            foreach (string name in this.model.GetStandardMethods())
            {
                standardMethodNames.Add(name.ToUpperInvariant());
            }
            // Methods are listed only for a simple expression whose first column exists in the
            // data table.
            if (expression.IsSimple && model.DataTable.Contains(expression.FirstColumnName))
            {
                string selectedMethodName = expression.MethodNames.FirstOrDefault();
                List<ToolStripItem> otherItems = new List<ToolStripItem>();
                foreach (IPublicMethod method in this.model.GetMethods(expression.FirstColumnName))
                {
                    ToolStripMenuItem menuItem = CreateMethodMenuItem(index, method);
                    // Marks the method already applied, compared case-insensitively with the
                    // expression's first method name.
                    menuItem.Checked = method.Name.Equals(selectedMethodName, StringComparison.OrdinalIgnoreCase);
                    menuItem.Click += new EventHandler(MenuMethodClick);
                    count++;

                    // Standard methods go to the top level in the order the model returns them.
                    // All others go into the More methods submenu.
                    if (standardMethodNames.Contains(method.Name.ToUpperInvariant()))
                    {
                        otherItems.Add(menuItem);

                        // Count gets a second entry ending in "()". MenuMethodClick recognizes the
                        // suffix and builds a standalone expression instead of applying a method.
                        if (method.GetType().Equals(typeof(CountAggregation)))
                        {
                            menuItem = CreateMethodMenuItem(index, method);
                            menuItem.Text = menuItem.Text + "()";
                            menuItem.Checked = false;
                            menuItem.Click += new EventHandler(MenuMethodClick);
                            count++;
                            otherItems.Add(menuItem);
                        }
                    }
                    else
                    {
                        if (moreMethodsMenuItem == null)
                        {
                            moreMethodsMenuItem = new ToolStripMenuItem(Resources.ExpressionTrayControlMoreMethods);
                        }
                        moreMethodsMenuItem.DropDownItems.Add(menuItem);
                        // More methods is checked when it contains the applied method, so the
                        // selection stays visible.
                        if (menuItem.Checked)
                        {
                            moreMethodsMenuItem.Checked = true;
                        }
                    }
                }
                methodMenuItems.DropDownItems.AddRange(otherItems.ToArray());
                if (moreMethodsMenuItem != null)
                {
                    methodMenuItems.DropDownItems.Add(moreMethodsMenuItem);
                }
            }

            // An empty method submenu is disabled. Otherwise the flag for focus handling is set
            // and the last item's tooltip is cleared.
            if (methodMenuItems.DropDownItems.Count == 0)
            {
                methodMenuItems.Enabled = false;
            }
            else
            {
                hasMethodMenu = true;
                methodMenuItems.DropDownItems[methodMenuItems.DropDownItems.Count - 1].ToolTipText = "";
            }
        }

        private static ToolStripMenuItem CreateMethodMenuItem(int index, IPublicMethod method)
        {
            // The label comes from the display name, while the Tag carries the method name that is
            // applied.
            ToolStripMenuItem menuItem = MenuHelper.CreateMenuItemFromDataString(method.GetDisplayName());
            menuItem.Tag = new ItemTag(index, method.Name);
            return menuItem;
        }

        private static void AddSeparator(ToolStripItemCollection toolStripItems)
        {
            // Adds a separator only after a non-separator item, which prevents leading and doubled
            // separators.
            if (toolStripItems.Count > 0 && !(toolStripItems[toolStripItems.Count - 1] is ToolStripSeparator))
            {
                toolStripItems.Add(new ToolStripSeparator());
            }
        }

        private static void RemoveLastItemIfSeparator(ToolStripItemCollection toolStripItems)
        {
            // Drops at most one trailing separator.
            if (toolStripItems.Count > 0 && toolStripItems[toolStripItems.Count - 1] is ToolStripSeparator)
            {
                toolStripItems.RemoveAt(toolStripItems.Count - 1);
            }
        }

        private void MenuMethodClick(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            ItemTag tag = (ItemTag)menuItem.Tag;

            // A "()" item replaces the whole expression with a column expression built from the
            // method name. Any other item applies the method, with an empty name for None.
            if (menuItem.Text.EndsWith("()", StringComparison.OrdinalIgnoreCase))
            {
                this.model.ReplaceOrAddExpression(
                    tag.Index,
                    ExpressionParser.BuildColumnExpression(tag.Expression));
            }
            else
            {
                this.model.ApplyMethod(tag.Index, tag.Expression);
            }
            this.UpdateAll();
        }

        #region Menu button pressed
        private void menuRemoveItem_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            ItemTag tag = (ItemTag)menuItem.Tag;

            // Removes by the index captured when the menu was built.
            this.model.RemoveExpression(tag.Index);
            this.UpdateAll();
        }

        private void menuRemoveAllItem_Click(object sender, EventArgs e)
        {
            this.model.Clear();
            this.UpdateAll();
        }

        private void menuMoveItemUpInHierarchy_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            ItemTag tag = (ItemTag)menuItem.Tag;

            // Moves toward the previous index, so an expression at index 2 moves to 1.
            this.model.MoveExpression(tag.Index, tag.Index - 1);
            this.UpdateAll();
        }

        private void menuMoveItemDownInHierarchy_Click(object sender, EventArgs e)
        {
            ToolStripMenuItem menuItem = (ToolStripMenuItem)sender;
            ItemTag tag = (ItemTag)menuItem.Tag;

            // Moves toward the next index, so an expression at index 1 moves to 2.
            this.model.MoveExpression(tag.Index, tag.Index + 1);
            this.UpdateAll();
        }
        private void menuSelectColumns_Click(Object sender, EventArgs e)
        {
            // A new dialog is created on every click.
            SimpleSelectColumnsDialog dialog = new SimpleSelectColumnsDialog();
            this.InitializeDialog(dialog);
        }

        private void InitializeDialog(SimpleSelectColumnsDialog dialog)
        {
            // The dialog gets the table, the current expressions, the auto-apply setting and a
            // heuristics computer that asks the model for suggested aggregation methods.
            dialog.Init(this.model.DataTable, this.model.Expressions, this.model.AutoApplyMethods, new AggregationHeuristicsComputer(model.GetSuggestedAggregationMethod));
            if (dialog.ShowDialog(this) == DialogResult.OK)
            {
                // On OK the dialog's list replaces every expression at once.
                this.model.SetExpressions(dialog.Expressions);
                this.UpdateAll();
            }
        }
        #endregion

        private class DropDownMenuItem
        {
            private IDataColumn column;

            public DropDownMenuItem(IDataColumn column)
            {
                this.column = column;
            }

            private DropDownMenuItem()
            {

            }

            public IDataColumn Column
            {
                get { return this.column; }
            }

            public ColumnExpressionParsed Expression
            {
                get
                {
                    // Builds a new parsed expression from the escaped column name on every access.
                    return ColumnExpressionParsed.Create(ExpressionUtilities.EscapeIdentifier(column.Properties.Name));
                }
            }
        }
        #endregion
        #endregion

        #region ExpressionDragDropData
        /// <summary>
        /// The tooltip is owned by components, so disposing the container releases it.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.toolTip = new System.Windows.Forms.ToolTip(this.components);
            SuspendLayout();
            // 
            // ExpressionTrayControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ExpressionTrayControl";
            this.Size = new System.Drawing.Size(200, 185);
            this.ResumeLayout(false);
        }

        /// <summary>
        /// Drag and drop data holded by drag and drop host.
        /// Defines the source of the drag and drop operation.
        /// </summary>
        [Serializable]
        [DoNotUseOutsideAssembly]
        internal sealed class ExpressionDragDropData
        {
            /// <summary>
            /// Both fields are excluded from serialization, so a serialized copy would carry
            /// neither the model nor the index.
            /// </summary>
            [NonSerialized]
            private ExpressionTrayControlModel model;

            [NonSerialized]
            private int expressionIndex;

            /// <summary>
            /// expressionIndex is a position in model.Expressions, or -2 for all expressions.
            /// </summary>
            public ExpressionDragDropData(ExpressionTrayControlModel model, int expressionIndex)
            {
                this.model = model;
                this.expressionIndex = expressionIndex;
            }

            public int ExpressionIndex
            {
                get
                {
                    return this.expressionIndex;
                }
            }

            internal ExpressionTrayControlModel Model
            {
                get
                {
                    return model;
                }
            }

            /// <summary>
            /// Break any references.
            /// </summary>
            public void Clear()
            {
                // After Clear, GetDragExpressions sees a null model and yields no expressions.
                model = null;
                expressionIndex = -1;
            }
        }
        /// <summary>
        /// Created in InitializeComponent; RebuildButtons sets its text from the model's error
        /// message.
        /// </summary>
        private System.Windows.Forms.ToolTip toolTip;


        #endregion ExpressionDragDropButton
        #region NoBorderWhenDisabledToolStripMenuRender
        /// <summary>
        /// Skips background painting for disabled items, so the disabled method caption shows no
        /// highlight or border.
        /// </summary>
        private class NoBorderWhenDisabledToolStripMenuRenderer : ToolStripProfessionalRenderer
        {
            protected override void OnRenderMenuItemBackground(ToolStripItemRenderEventArgs e)
            {
                if (e.Item.Enabled)
                {
                    base.OnRenderMenuItemBackground(e);
                }
            }
            // Its important to override the OnRenderButtonBackground method also otherwise the menu item will have sunken border effect
            // because the container menu is set to visible and will have the a dark border.

            protected override void OnRenderButtonBackground(ToolStripItemRenderEventArgs e)
            {
                // Disabled items get no background from this override either.
                if (e.Item.Enabled)
                {
                    base.OnRenderMenuItemBackground(e);
                }
            }
        }
        #endregion
    }
}
