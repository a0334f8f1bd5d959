using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Elteno.Dxp.Framework.Threading
{
	/// <summary>
	/// The Windows Forms implementation of <see cref="ISystem"/>: the objects handed in are
	/// <see cref="Control"/>s; anything else has no parents, is never visible and counts as disposed.
	/// </summary>
	internal sealed class SystemWindowsFormsImplementation : ISystem
	{
		/// <summary>
		/// Yields the control first, then each of its ancestors.
		/// </summary>
		public IEnumerable<object> EnumerateThisAndParents(object control)
		{
			for (Control c = control as Control; c != null; c = c.Parent)
			{
				yield return c;
			}
		}

		public void AttachVisibleChanged(object control, EventHandler onVisibleChangedEventHandler)
		{
			if (control is Control c)
			{
				c.VisibleChanged += onVisibleChangedEventHandler;
			}
		}

		public void DetachVisibleChanged(object obj, EventHandler onVisibleChangedEventHandler)
		{
			if (obj is Control c)
			{
				c.VisibleChanged -= onVisibleChangedEventHandler;
			}
		}

		public void AttachParentChangedHandler(object obj, EventHandler onParentChangedHandler)
		{
			if (obj is Control c)
			{
				c.ParentChanged += onParentChangedHandler;
			}
		}

		public void DetachParentChangedHandler(object obj, EventHandler onParentChangedHandler)
		{
			if (obj is Control c)
			{
				c.ParentChanged -= onParentChangedHandler;
			}
		}

		public bool IsVisible(object owner)
		{
			return owner is Control c && c.Visible;
		}

		public bool IsDisposed(object owner)
		{
			return !(owner is Control c) || c.IsDisposed;
		}
	}
}
