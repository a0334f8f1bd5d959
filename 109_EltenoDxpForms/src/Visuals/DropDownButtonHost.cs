using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
    /// <summary>
    /// Helper class that facilitates implementing a container for <see cref="DropDownButton"/> controls.
    /// </summary>
    /// <remarks>This class is intended for internal use of the Elteno API.</remarks>
    /// <seealso cref="Elteno.Dxp.Forms.Visuals.DropDownButton"/>
    [DoNotUseOutsideAssembly]
    internal sealed class DropDownButtonHost
    {
        /// <summary>
        /// The owner supplies BackColor, Font, drawing surface, invalidation and mouse capture. It
        /// is assumed non-null, since nearly every member dereferences it.
        /// </summary>
        private readonly Control owner;
        private readonly List<DropDownButton> items = new List<DropDownButton>();
        /// <summary>
        /// A read-only view over items, so callers can enumerate the buttons but only AddItem,
        /// RemoveItem and ClearItems change the list and keep Host in step.
        /// </summary>
        private readonly IList<DropDownButton> readOnlyItems;
        private DropDownButton captureItem;
        private Color backColor = Color.Empty;
        private DropDownButton focusItem;
        private Font font;
        private DropDownButton mouseOverItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="DropDownButtonHost"/> class.
        /// </summary>
        /// <param name="owner">The owner of this <see cref="DropDownButtonHost"/>.</param>
        public DropDownButtonHost(Control owner)
        {
            this.owner = owner;
            readOnlyItems = items.AsReadOnly();
        }

        /// <summary>
        /// Gets or sets the background color of this <see cref="DropDownButtonHost"/>.
        /// </summary>
        /// <value>The background <see cref="Color"/>.</value>
        public Color BackColor
        {
            get
            {
                // Color.Empty means "not set", so the owner's color is used until a color is
                // assigned. Assigning Color.Empty restores that fallback.
                if (backColor != Color.Empty)
                {
                    return backColor;
                }

                return owner.BackColor;
            }

            set
            {
                backColor = value;
            }
        }

        /// <summary>
        /// Gets or sets the font to use when drawing text.
        /// </summary>
        /// <value>The <see cref="System.Drawing.Font"/> to use.</value>
        public Font Font
        {
            get
            {
                // A null font falls back to the owner's font on every read, so later changes to
                // the owner's font show through.
                if (font != null)
                {
                    return font;
                }

                return owner.Font;
            }

            set
            {
                font = value;
            }
        }

        /// <summary>
        /// Gets a read-only collection of <see cref="DropDownButton"/> controls.
        /// </summary>
        /// <value>An <see cref="IList{T}"/> of <see cref="DropDownButton"/> controls.</value>
        public IList<DropDownButton> Items
        {
            get
            {
                return readOnlyItems;
            }
        }

        /// <summary>
        /// Gets the owner of this <see cref="DropDownButtonHost"/>.
        /// </summary>
        /// <value>The owner <see cref="Control"/>.</value>
        public Control Owner
        {
            get
            {
                return owner;
            }
        }

        /// <summary>
        /// Adds the specified <see cref="DropDownButton"/> control to the <see cref="Items"/> collection.
        /// </summary>
        /// <param name="item">The <see cref="DropDownButton"/> control to add.</param>
        public void AddItem(DropDownButton item)
        {
            items.Add(item);
            // Host is set after the add, so the button is already in Items when it learns its
            // host.
            item.Host = this;

            // Only the first button added while the owner has focus takes focus. Later additions
            // leave the focused button as it is.
            if (owner.ContainsFocus && focusItem == null)
            {
                SetFocusItem(item);
            }
        }

        /// <summary>
        /// Removes all <see cref="DropDownButton"/> controls from the <see cref="Items"/> collection.
        /// </summary>
        public void ClearItems()
        {
            // Mouse-over is cleared through the setter so the hovered button still gets
            // OnMouseLeave. Capture and focus are dropped without LostFocus being called, and the
            // owner's Capture is left unchanged.
            SetMouseOverItem(null);
            captureItem = null;
            focusItem = null;

            // Detaches every button before the list is cleared, so none keeps a Host that no
            // longer lists it.
            foreach (DropDownButton b in items)
            {
                b.Host = null;
            }

            items.Clear();
        }

        /// <summary>
        /// Creates a new Graphics object that can be used for drawing.
        /// </summary>
        /// <returns>The <see cref="Graphics"/> object that can be used for drawing.</returns>
        public Graphics CreateGraphics()
        {
            return owner.CreateGraphics();
        }

        /// <summary>
        /// Retrieves the <see cref="DropDownButton"/> control at a specified location.
        /// </summary>
        /// <param name="p">The <see cref="Point"/> to search for control at.</param>
        /// <returns>A <see cref="DropDownButton"/> control if found; otherwise null.</returns>
        public DropDownButton GetItemAtPoint(Point p)
        {
            // The first match in insertion order wins where button bounds overlap. The result is
            // null when the list is empty or nothing is hit.
            foreach (DropDownButton b in items)
            {
                if (b.HitTest(p))
                {
                    return b;
                }
            }

            return null;
        }

        /// <summary>
        /// Called when this <see cref="DropDownButtonHost"/> got focus.
        /// </summary>
        /// <remarks>Control should be in sync with <see cref="DropDownButtonHost"/>.</remarks>
        public void GotFocus()
        {
            // On regaining focus, the button that had it before is told again. Only when none was
            // focused does focus go to the first button. With no buttons nothing happens.
            if (focusItem != null)
            {
                focusItem.GotFocus();
                return;
            }

            if (items.Count > 0)
            {
                SetFocusItem(items[0]);
            }
        }

        /// <summary>
        /// Invalidates the area of the specified <see cref="DropDownButton"/> control.
        /// </summary>
        /// <param name="item">The <see cref="DropDownButton"/> control to invalidate.</param>
        public void Invalidate(DropDownButton item)
        {
            Invalidate(item.Bounds);
        }

        /// <summary>
        /// Invalidates the specified region of the host control.
        /// </summary>
        /// <param name="rectangle">The <see cref="Rectangle"/> to invalidate.</param>
        public void Invalidate(Rectangle rectangle)
        {
            owner.Invalidate(rectangle);
        }

        /// <summary>
        /// Invalidates the entire client area of the host control.
        /// </summary>
        public void Invalidate()
        {
            owner.Invalidate();
        }

        /// <summary>
        /// Called when this <see cref="DropDownButtonHost"/> lost focus.
        /// </summary>
        public void LostFocus()
        {
            // focusItem is kept after this call, so the same button is refocused by the next
            // GotFocus.
            if (focusItem != null)
            {
                focusItem.LostFocus();
            }
        }

        /// <summary>
        /// Called when the user presses a keyboard key. This method delegates to the <see cref="DropDownButton"/> contol that has focus.
        /// </summary>
        /// <param name="e">A <see cref="KeyEventArgs"/> that contains the event data.</param>
        /// <returns>True if the key was handled; otherwise false.</returns>
        public bool OnKeyDown(KeyEventArgs e)
        {
            return focusItem != null ? focusItem.OnKeyDown(e) : false;
        }

        /// <summary>
        /// Called when the user presses down a mouse button. This method delegates to the <see cref="DropDownButton"/> control at the specified location.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        /// <returns>True if the mouse button press was handled; otherwise false.</returns>
        public bool OnMouseDown(MouseEventArgs e)
        {
            DropDownButton mouseTarget = GetMouseMessageTarget(e.Location);
            // Hover is updated before dispatch, so OnMouseEnter/OnMouseLeave run ahead of the
            // button's OnMouseDown. With capture set, the captured button counts as hovered even
            // when the pointer is outside it.
            SetMouseOverItem(mouseTarget);

            // mouseOverItem equals mouseTarget after the line above, so this tests whether any
            // button was targeted.
            return mouseOverItem != null ? mouseTarget.OnMouseDown(e) : false;
        }

        /// <summary>
        /// Called when the mouse leaves this control. 
        /// </summary>
        /// <returns>True if the mouse left this control; otherwise false.</returns>
        public bool OnMouseLeave()
        {
            // Returns true only when a button was hovered, so the caller can tell whether anything
            // changed.
            if (mouseOverItem != null)
            {
                SetMouseOverItem(null);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called when the user moves the mouse within the host control.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        /// <returns>True if the mouse move was handled; otherwise false.</returns>
        public bool OnMouseMove(MouseEventArgs e)
        {
            DropDownButton mouseTarget = GetMouseMessageTarget(e.Location);
            SetMouseOverItem(mouseTarget);

            if (mouseOverItem != null)
            {
                // A handled move always reports true, whatever the button does with it.
                mouseTarget.OnMouseMove(e);
                return true;
            }

            return false;
        }

        /// <summary>
        /// Called when the user releases a mouse button. This method delegates to the <see cref="DropDownButton"/> control at the specified location.
        /// </summary>
        /// <param name="e">A <see cref="MouseEventArgs"/> that contains the event data.</param>
        /// <returns>True if the mouse button release was handled; otherwise false.</returns>
        public bool OnMouseUp(MouseEventArgs e)
        {
            // Unlike down and move, a release does not update hover. The captured button, if any,
            // still gets the release even off its bounds.
            DropDownButton mouseTarget = GetMouseMessageTarget(e.Location);

            return mouseTarget != null ? mouseTarget.OnMouseUp(e) : false;
        }

        /// <summary>
        /// Paints all <see cref="DropDownButton"/> controls.
        /// </summary>
        /// <param name="g">The <see cref="Graphics"/> object to paint to.</param>
        public void Paint(Graphics g)
        {
            // Buttons paint in list order, so later buttons draw over earlier ones where they
            // overlap. Hit testing goes the other way: the first button wins.
            foreach (DropDownButton b in items)
            {
                b.Paint(g);
            }
        }


        /// <summary>
        /// Processes a command key. This method delegates to the <see cref="DropDownButton"/> contol that has focus.
        /// </summary>
        /// <param name="keyData">The command key that was pressed.</param>
        /// <returns>True if the command key was handled; otherwise false.</returns>
        public bool ProcessCmdKey(Keys keyData)
        {
            return focusItem != null ? focusItem.ProcessCmdKey(keyData) : false;
        }

        /// <summary>
        /// Processes a tab key. This method delegates to the <see cref="DropDownButton"/> contol that has focus.
        /// </summary>
        /// <param name="forward">True if this is a forward tab.</param>
        /// <returns>True if the tab key was handled; otherwise false.</returns>
        public bool ProcessTabKey(bool forward)
        {
            return focusItem != null ? focusItem.ProcessTabKey(forward) : false;
        }

        /// <summary>
        /// Removes the specified <see cref="DropDownButton"/> control from the <see cref="Items"/> collection.
        /// </summary>
        /// <param name="item">The <see cref="DropDownButton"/> control to remove.</param>
        public void RemoveItem(DropDownButton item)
        {
            // Host is cleared even if the button was not in the list. If the removed button held
            // focus, capture or hover, those are released before it is detached.
            if (Object.ReferenceEquals(item, mouseOverItem))
            {
                SetMouseOverItem(null);
            }

            if (Object.ReferenceEquals(item, captureItem))
            {
                SetCapture(null);
            }

            if (Object.ReferenceEquals(item, focusItem))
            {
                SetFocusItem(null);
            }

            items.Remove(item);
            item.Host = null;
        }

        /// <summary>
        /// Captures all cursor and keyboard input to the specified <paramref name="item"/> even if the mouse pointer is not over it.
        /// </summary>
        /// <param name="item">The <see cref="DropDownButton"/> control that captures the cursor and keyboard input.</param>
        public void SetCapture(DropDownButton item)
        {
            // Passing null releases capture. The owner's Capture flag mirrors this so the owner
            // keeps receiving mouse messages outside its bounds while a button holds capture.
            captureItem = item;
            owner.Capture = captureItem != null;
        }

        /// <summary>
        /// Gives the keyboard focus to the specified <paramref name="item"/>.
        /// </summary>
        /// <param name="item">The <see cref="DropDownButton"/> control to set focus on.</param>
        public void SetFocusToItem(DropDownButton item)
        {
            SetFocusItem(item);
        }

        /// <summary>
        /// Gives the keyboard focus to the next <see cref="DropDownButton"/> control.
        /// </summary>
        /// <returns>True if the next control was focused; otherwise false.</returns>
        public bool SetFocusToNextItem()
        {
            // With nothing focused, forward navigation starts at the first button. It returns
            // false at the last button, so the caller can move focus out of the owner.
            if (focusItem == null && items.Count > 0)
            {
                SetFocusItem(items[0]);
                return true;
            }

            if (focusItem != null)
            {
                for (int i = 0; i < items.Count; i++)
                {
                    // If the focused button is no longer in the list, the loop finds no match and
                    // the method returns false.
                    if (items[i].Equals(focusItem))
                    {
                        if (i + 1 < items.Count)
                        {
                            SetFocusItem(items[i + 1]);
                            return true;
                        }

                        return false;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Gives the keyboard focus to the previous <see cref="DropDownButton"/> control.
        /// </summary>
        /// <returns>True if the previous control was focused; otherwise false.</returns>
        public bool SetFocusToPreviousItem()
        {
            // Mirror of SetFocusToNextItem: it starts at the last button and returns false at the
            // first one.
            if (focusItem == null && items.Count > 0)
            {
                SetFocusItem(items[items.Count - 1]);
                return true;
            }

            if (focusItem != null)
            {
                for (int i = items.Count - 1; i >= 0; i--)
                {
                    if (items[i].Equals(focusItem))
                    {
                        if (i - 1 >= 0)
                        {
                            SetFocusItem(items[i - 1]);
                            return true;
                        }

                        return false;
                    }
                }
            }

            return false;
        }

        #region Private methods

        private DropDownButton GetMouseMessageTarget(Point p)
        {
            // Capture overrides hit testing, so drags keep going to the button that started them.
            if (captureItem != null)
            {
                return captureItem;
            }

            return GetItemAtPoint(p);
        }

        private void SetFocusItem(DropDownButton item)
        {
            // The old button loses focus before the new one gains it, so two buttons never report
            // focus at once. Passing the same button calls LostFocus and then GotFocus on it.
            if (focusItem != null)
            {
                focusItem.LostFocus();
            }

            focusItem = item;

            if (focusItem != null)
            {
                focusItem.GotFocus();
            }
        }

        private void SetMouseOverItem(DropDownButton item)
        {
            // Compares by reference, so repeated moves over the same button do not repeat
            // enter/leave calls.
            if (!Object.ReferenceEquals(item, mouseOverItem))
            {
                if (mouseOverItem != null)
                {
                    mouseOverItem.OnMouseLeave();
                }
                
                mouseOverItem = item;

                if (mouseOverItem != null)
                {
                    mouseOverItem.OnMouseEnter();
                }
            }
        }

        #endregion Private methods
    }
}
