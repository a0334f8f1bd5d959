using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace Elteno.Dxp.Forms
{
	/// <summary>
	/// Extension method class for the Control class.
	/// </summary>
	internal static class ControlExtensions
	{
		/// <summary>
		/// Begins an invoke of an action. Returns even if the control is not yet created.
		/// </summary>
		public static IAsyncResult BeginInvoke(this Control control, Action action)
		{
			// The action is wrapped in a new Action so the Delegate overload of BeginInvoke is
			// used.
			return control.BeginInvoke(new Action(action.Invoke));
		}

		/// <summary>
		/// Checks if the given control can paint its associated document model. When returning false,
		/// painting must yield to the application thread to allow its execution.
		/// </summary>
		public static bool CanPaintDocumentModel(this Control control)
		{
			// While the synchronization context is waiting, painting is always refused so the
			// application thread can run first.
			if (NoWMPaintSynchronizationContext.IsWaiting)
			{
				return false;
			}

			// Threads with no application thread have no document model to protect, so painting is
			// allowed.
			if (ApplicationThread.ApplicationThreadOfCurrentThread == null)
			{
				return true;
			}

			if (CommandHistory.IsExecuting)
			{
				// Do not reschedule repaints while prompting.
				ProgressService progressService = AnalysisServices.GetService<ProgressService>();
				// While a command runs, painting is refused unless the progress service is showing
				// a prompt, so the prompt itself can still repaint.
				if (progressService != null && progressService.IsPrompting)
				{
					return true;
				}

				return false;
			}

			return true;
		}

		/// <summary>
		/// Clears the contents of the control collection and calls Dispose on all the items.
		/// </summary>
		public static void ClearAndDispose(this Control.ControlCollection controlCollection)
		{
			// The controls are copied first because Clear empties the collection being enumerated.
			List<Control> controls = controlCollection.Cast<Control>().ToList();
			controlCollection.Clear();
			// Disposal runs after Clear, so no control is disposed while still parented to the
			// collection.
			controls.ForEach(c => c.Dispose());
		}

		/// <summary>
		/// Recursively gets all children of the provided type.
		/// </summary>
		public static IEnumerable<TControl> GetChildrenOfType<TControl>(this Control parent) where TControl : Control
		{
			foreach (Control control in parent.Controls)
			{
				if (control is TControl typedControl)
				{
					yield return typedControl;
				}

				// Recursion is depth first: a parent is yielded before its descendants, and
				// descendants of non-matching controls are still searched.
				foreach (TControl childControl in GetChildrenOfType<TControl>(control))
				{
					yield return childControl;
				}
			}
		}

		/// <summary>
		/// Invokes an action on the thread that the control is created on.
		/// </summary>
		public static object Invoke(this Control control, [InstantHandle] Action action)
		{
			// Invoke blocks until the action has run on the control's thread; the return value is
			// always null.
			control.Invoke(new Action(action.Invoke));

			return null;
		}

		/// <summary>
		/// Invokes an action on the thread that the control is created on if the control requires invocation.
		/// </summary>
		public static void InvokeIfRequired(this Control control, [InstantHandle] Action action)
		{
			if (control.InvokeRequired)
			{
				// The cast selects the Delegate overload of Invoke instead of this extension
				// method, which would recurse.
				control.Invoke((Delegate)action);
			}
			else
			{
				action();
			}
		}

		///<summary>
		///Returns true if the control's handle does not exist or is an invalid ptr.
		///</summary>
		public static bool IsDead(this Control control)
		{
			// A control that is not disposed but has no handle yet also counts as dead.
			return control.IsDisposed || !control.IsHandleCreated;
		}

		/// <summary>
		/// Checks if a control is hosted in a designer.
		/// This method alternates between checking the designtime flag of the current licenses usage mode
		/// and checks if the Component Site contains a designer which has the property DesignMode set to true.
		/// </summary>
		public static bool IsDesignerHosted(this Control control)
		{
			if (LicenseManager.UsageMode == LicenseUsageMode.Designtime)
			{
				return true;
			}

			// Walks up the parent chain, because a child control may have no site of its own while
			// an ancestor sits in the designer.
			while (control != null)
			{
				if (control.Site != null && control.Site.DesignMode)
				{
					return true;
				}
				control = control.Parent;
			}
			return false;
		}

		/// <summary>
		/// Sets the "check for illegal cross thread calls" flag until the returned disposable is disposed.
		/// </summary>
		public static IDisposable SetCheckForIllegalCrossThreadCalls(this bool value)
		{
			return new CheckForIllegalCrossThreadRestorer(value);
		}

		/// <summary>
		/// A disposable class that restores the check for illegal cross thread calls flag when disposed.
		/// </summary>
		private class CheckForIllegalCrossThreadRestorer : IDisposable
		{
			private readonly bool oldValue;

			public CheckForIllegalCrossThreadRestorer(bool value)
			{
				// The previous flag is captured before changing it so Dispose can put it back;
				// nested scopes must be disposed in reverse order.
				oldValue = Control.CheckForIllegalCrossThreadCalls;
				Control.CheckForIllegalCrossThreadCalls = value;
			}

			public void Dispose()
			{
				Control.CheckForIllegalCrossThreadCalls = oldValue;
			}
		}

		/// <summary>
		/// Will synchronize the bounds of the child form with the bounds of the parent form.
		/// </summary>
		/// <param name="childForm">The form to synchronize.</param>
		/// <param name="parentForm">The form to synchronize with.</param>
		public static void SynchronizeBoundsWith(this Form childForm, Form parentForm)
		{
			// Only the parent is checked; a null child fails on the first use of it.
			Robustness.ValidateArgumentNotNull("parentForm", parentForm);

			childForm.Bounds = GetBounds();

			parentForm.Move += OnParentFormMove_ResizeEvent;
			parentForm.Resize += OnParentFormMove_ResizeEvent;

			childForm.LocationChanged += OnChildFormLocationChanged;

			childForm.Disposed += OnChildFormDisposed;

			return;

			// The child covers the parent's client area in screen coordinates, e.g. client origin
			// at (108, 131) with size 800x600.
			Rectangle GetBounds() => new Rectangle(parentForm.PointToScreen(Point.Empty), parentForm.ClientSize);

			void OnParentFormMove_ResizeEvent(object sender, EventArgs eventArgs)
			{
				if (!childForm.IsHandleCreated)
				{
					return;
				}

				// The child's handler is detached while its bounds are set, otherwise the move
				// would feed back into moving the parent.
				childForm.LocationChanged -= OnChildFormLocationChanged;

				childForm.Bounds = GetBounds();

				childForm.LocationChanged += OnChildFormLocationChanged;
			}

			void OnChildFormLocationChanged(object sender, EventArgs eventArgs)
			{
				// Maximising or minimising the child is passed on to the parent, and the child
				// returns to normal state.
				if (childForm.WindowState != FormWindowState.Normal)
				{
					FormWindowState state = childForm.WindowState;
					childForm.WindowState = FormWindowState.Normal;
					parentForm.WindowState = state;
					return;
				}

				Rectangle currentBounds = GetBounds();
				// Offset of the client area from the parent's outer location, e.g. client at
				// (108,131) and form at (100,100) gives (8,31).
				var boundsPoint = new Point(currentBounds.Location.X - parentForm.Location.X, currentBounds.Location.Y - parentForm.Location.Y);
				// Subtracting that offset from the child's location gives the parent location that
				// puts its client area under the child.
				var loc = new Point(childForm.Location.X - boundsPoint.X, childForm.Location.Y - boundsPoint.Y);

				// The parent's Move handler is detached so setting its location does not resize
				// the child back in a loop.
				parentForm.Move -= OnParentFormMove_ResizeEvent;
				parentForm.Location = loc;
				parentForm.Move += OnParentFormMove_ResizeEvent;
			}

			// All four handlers are detached when the child goes away, so the parent no longer
			// keeps references to it.
			void OnChildFormDisposed(object sender, EventArgs eventArgs)
			{
				parentForm.Move -= OnParentFormMove_ResizeEvent;
				parentForm.Resize -= OnParentFormMove_ResizeEvent;

				childForm.LocationChanged -= OnChildFormLocationChanged;

				childForm.Disposed -= OnChildFormDisposed;
			}
		}
	}
}
