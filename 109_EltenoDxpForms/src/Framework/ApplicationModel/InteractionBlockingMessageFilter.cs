using System;
using System.Windows.Forms;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Forms.Framework.ApplicationModel
{
	/// <summary>Utility class to block user input in certain situations.</summary>
	/// <example>
	/// <para>The following code demonstrates how to block keypresses in the <see cref="TextBox"/> 
	/// named myTextBox.</para>
	/// <code source="InteractionBlockingMessageFilter-example-01.cs"/>
	/// <para>The following code demonstrates how to block keypress events that goes to any 
	/// <see cref="Control">Control</see> named myControl. This way, every <see cref="Control">Control</see> can be blocked, 
	/// without any dependence on the focus.</para>
	/// <code source="InteractionBlockingMessageFilter-example-02.cs"/>
	/// </example>
	internal sealed class InteractionBlockingMessageFilter : IMessageFilter
	{
		private readonly Predicate<Control> condition;
		private readonly Control conditionArgument;

		/// <summary>Constructs an instance of the <see cref="InteractionBlockingMessageFilter"/> class.</summary>
		/// <param name="blockCondition">The condition for the filter class to block user interactions.</param>
		/// <param name="conditionArgument">The <see cref="Control"/> to evaluate the condition for. If this parameter is <c>null</c>, the 
		/// control that the windows messages are sent to is used.</param>
		/// <example>
		/// Example how code using this API is usually written:
		/// <code source="InteractionBlockingMessageFilter-example-03.cs"/>
		/// </example>
		/// <exception cref="ArgumentNullException">Thrown if blockCondition is null.</exception>
		public InteractionBlockingMessageFilter(Predicate<Control> blockCondition, Control conditionArgument)
		{
			// Only the condition is required. A null control means each message's own target
			// control is tested.
			Robustness.ValidateArgumentNotNull("blockCondition", blockCondition);
			this.condition = blockCondition;
			this.conditionArgument = conditionArgument;
		}

		#region IMessageFilter Members

		/// <summary>Filters out a message before it is dispatched.</summary>
		/// <param name="m"> The message to be dispatched. You cannot modify this message. </param>
		/// <returns>
		/// true to filter the message and stop it from being dispatched; false to allow the message to continue to be
		/// dispatched.
		/// </returns>
		/// <remarks>Consider carefully which messages to block. Blocking repaint events
		/// can cause the application to stop rendering on the screen.</remarks>
		public bool PreFilterMessage(ref Message m)
		{
			// Control.FromHandle returns null for windows that are not Windows Forms controls, so
			// messages to those windows are never blocked.
			var arg = this.conditionArgument ?? Control.FromHandle(m.HWnd);
			// The condition runs for every message the loop pre-filters, not only input messages,
			// so it should stay cheap. Whatever it returns, messages outside the ranges below
			// always pass, including paint.
			if (arg != null && this.condition(arg))
			{
				// Keep these up to date with: http://msdn.microsoft.com/en-us/library/ms644958.aspx
				switch (m.Msg)
				{
					// Keyboard
					case 0x0100: // WM_KEYDOWN
					case 0x0101: // WM_KEYUP
					case 0x0102: // WM_CHAR
					case 0x0103: // WM_DEADCHAR
					case 0x0104: // WM_SYSKEYDOWN
					case 0x0105: // WM_SYSKEYUP
					case 0x0106: // WM_SYSCHAR
					case 0x0107: // WM_SYSDEADCHAR
					// The filter blocks these ranges: keyboard 0x0100–0x0109 plus 0x0118, client
					// mouse 0x0200–0x020D plus hover/leave, and non-client buttons 0x00A1–0x00AD.
					case 0x0108:
					case 0x0109: // WM_UNICHAR
					case 0x0118:
						// Mouse
					case 0x0200: // WM_MOUSEMOVE
					case 0x0201: // WM_LBUTTONDOWN
					case 0x0202: // WM_LBUTTONUP
					case 0x0203: // WM_LBUTTONDBLCLK
					case 0x0204: // WM_RBUTTONDOWN
					case 0x0205: // WM_RBUTTONUP
					case 0x0206: // WM_RBUTTONDBLCLK
					case 0x0207: // WM_MBUTTONDOWN
					case 0x0208: // WM_MBUTTONUP
					case 0x0209: // WM_MBUTTONDBLCLK
					case 0x020A: // WM_MOUSEWHEEL
					case 0x020B: // WM_XBUTTONDOWN
					case 0x020C: // WM_XBUTTONUP
					case 0x020D: // WM_XBUTTONDBLCLK
					case 0x02A0: // WM_NCMOUSEHOVER
					case 0x02A1: // WM_MOUSEHOVER
					case 0x02A2: // WM_NCMOUSELEAVE
						// Non-client mouse
					case 0x00A1: // WM_NCLBUTTONDOWN
					case 0x00A2: // WM_NCLBUTTONUP
					case 0x00A3: // WM_NCLBUTTONDBLCLK
					case 0x00A4: // WM_NCRBUTTONDOWN
					case 0x00A5: // WM_NCRBUTTONUP
					case 0x00A6: // WM_NCRBUTTONDBLCLK
					case 0x00A7: // WM_NCMBUTTONDOWN
					case 0x00A8: // WM_NCMBUTTONUP
					case 0x00A9: // WM_NCMBUTTONDBLCLK
					case 0x00AA:
					case 0x00AB: // WM_NCXBUTTONDOWN
					case 0x00AC: // WM_NCXBUTTONUP
					case 0x00AD: // WM_NCXBUTTONDBLCLK
						// Returning true discards the message before dispatch, so the target
						// control never sees it.
						return true;
				}
			}
			// Returning false lets the message dispatch normally.
			return false;
		}

		#endregion
	}
}
