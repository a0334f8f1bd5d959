/*
 * Handles controls through plain objects. It walks a control and its parents, attaches and
 * detaches visible-changed and parent-changed handlers, and reports whether an object is visible
 * or disposed.
 */
using System.Collections.Generic;

namespace Elteno.Dxp.Framework.Threading
{
	internal interface ISystem
	{
		IEnumerable<object> EnumerateThisAndParents(object control);
		void AttachVisibleChanged(object control, System.EventHandler onVisibleChangedEventHandler);
		void DetachVisibleChanged(object obj, System.EventHandler onVisibleChangedEventHandler);
        void AttachParentChangedHandler(object obj, System.EventHandler onParentChangedHandler);
        void DetachParentChangedHandler(object obj, System.EventHandler onParentChangedHandler);
		bool IsVisible(object owner);
		bool IsDisposed(object owner);
	}
}
