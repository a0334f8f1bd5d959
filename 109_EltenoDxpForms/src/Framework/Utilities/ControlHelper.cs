/*
 * Walks up the Parent chain from a control's parent, never the control itself, and returns the
 * first ancestor of type T, or null when none matches. GetAncestor needs the exact type, while the
 * second method also accepts subclasses.
 */
using System.Windows.Forms;


namespace Elteno.Dxp.Forms.Framework.Utilities
{
	internal static class ControlHelper
	{
		public static T GetAncestor<T>(Control control) where T : Control
		{
			do
			{
				control = control.Parent;
			} while (control != null && control.GetType() != typeof(T));
			return (T) control;
		}

		public static T GetAncestorOfAssignableType<T>(Control control) where T : Control
		{
			do
			{
				control = control.Parent;
			} while (control != null && !typeof(T).IsAssignableFrom(control.GetType()));
			return (T) control;
		}
	}
}
