using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal;


namespace Elteno.Dxp.Forms.Data.Access.Olap
{

	/// <summary>
	/// Text box used for search text input.
	/// </summary>
	[DoNotUseOutsideAssembly]
	class SearchTextBox : TextBox
	{

		/// <summary>
		/// Subscribers are also kept here so they can be detached while the control itself writes
		/// placeholder text. SearchTextChanged then fires only for user edits.
		/// </summary>
		private readonly List<EventHandler> searchTextChangedHandlers = new List<EventHandler>();
		private bool isUserTyping;

		/// <summary>
		/// Occurs when search text is changed by the user.
		/// </summary>
		public event EventHandler SearchTextChanged
		{
			add
			{
				TextChanged += value;
				searchTextChangedHandlers.Add(value);
			}
			remove
			{
				TextChanged -= value;
				searchTextChangedHandlers.Remove(value);
			}
		}


		/// <summary>
		/// Gets whether the user is currently typing in the textbox.
		/// Will be true even if the text box is empty, as long as it has input focus.
		/// </summary>
		/// <value>True if the user is typing in the textbox.</value>
		public bool IsUserTyping
		{
			get { return isUserTyping; }
		}


		/// <summary>
		/// Raises the KeyDown event.
		/// We need to set Handled true for Enter key, to prevent the Ding sound when Enter is pressed.
		/// </summary>
		/// <param name="e">An KeyEventArgs that contains the event data.</param>
		protected override void OnKeyDown(KeyEventArgs e)
		{
			base.OnKeyDown(e);

			if (e.KeyCode == Keys.Return)
			{
				e.Handled = true;
			}
		}


		/// <summary>
		/// Raises the PreviewKeyDown event.
		/// We need to set IsInputKey true for Enter key, to make the OnKeyDown handler above receive the event.
		/// </summary>
		/// <param name="e">A PreviewKeyDownEventArgs that contains the event data.</param>
		protected override void OnPreviewKeyDown(PreviewKeyDownEventArgs e)
		{
			base.OnPreviewKeyDown(e);

			if (e.KeyCode == Keys.Return)
			{
				e.IsInputKey = true;
			}
		}


		/// <summary>
		/// Raises the Enter event.
		/// Clears the text when user first enters the textbox, as if it was a watermark.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnEnter(EventArgs e)
		{
			base.OnEnter(e);

			if (!isUserTyping)
			{
				// The handlers are detached before changing Text, or clearing the placeholder
				// would raise SearchTextChanged.
				ClearSearchTextHandlers();
				Text = string.Empty;
				ForeColor = SystemColors.WindowText;
				isUserTyping = true;
				AddSearchTextHandlers();
			}
		}


		/// <summary>
		/// Raises the Leave event.
		/// Inserts watermark text if the user leaves the textbox without having typed anything.
		/// </summary>
		/// <param name="e">An EventArgs that contains the event data.</param>
		protected override void OnLeave(EventArgs e)
		{
			base.OnLeave(e);

			// Typed text is kept and isUserTyping stays true, so entering again does not clear it.
			if (string.IsNullOrEmpty(Text))
			{
				ClearSearchTextHandlers();
				// The placeholder is gray and isUserTyping becomes false, so the next Enter clears
				// it.
				Text = Resources.CubeVirtualJoinViewsDialog_SearchHierarchy_TypeToSearch;
				ForeColor = SystemColors.GrayText;
				isUserTyping = false;
				AddSearchTextHandlers();
			}
		}


		private void AddSearchTextHandlers()
		{
			foreach (EventHandler handler in searchTextChangedHandlers)
			{
				TextChanged += handler;
			}
		}


		private void ClearSearchTextHandlers()
		{
			foreach (EventHandler handler in searchTextChangedHandlers)
			{
				TextChanged -= handler;
			}
		}
	}
}
