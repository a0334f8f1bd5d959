using System;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.AnalyticItems
{
	using BookmarkManager = Elteno.Dxp.Application.AnalyticItems.BookmarkManager;

	/// <summary>
	/// Adds a bookmark that captures only the parts of the analysis the user ticks (active page,
	/// filter settings, ...), under the name the user gives; an empty name lets the bookmark manager
	/// pick one. Written from its callers, without a designer file.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class AddBookmarkSpecialDialog : Form
	{
		private readonly BookmarkManager bookmarkManager;
		private readonly TextBox nameTextBox;
		private readonly AddBookmarkCheckedListBox componentsListBox;
		private readonly Button okButton;

		/// <param name="bookmarkManager">Adds the bookmark.</param>
		/// <param name="preferenceManager">The preferences of the user; not read by this dialog.</param>
		public AddBookmarkSpecialDialog(BookmarkManager bookmarkManager, PreferenceManager preferenceManager)
		{
			this.bookmarkManager = bookmarkManager;

			Text = "Add Bookmark";
			StartPosition = FormStartPosition.CenterParent;
			ShowInTaskbar = false;
			MinimizeBox = false;
			MaximizeBox = false;
			ClientSize = new System.Drawing.Size(320, 320);

			nameTextBox = new TextBox { Dock = DockStyle.Top };
			componentsListBox = new AddBookmarkCheckedListBox { Dock = DockStyle.Fill, CheckOnClick = true };
			BookmarkManager.ForEachBookmarkComponentInOfficialOrder(component =>
			{
				int index = componentsListBox.Items.Add(new ComponentItem(component));
				componentsListBox.SetItemChecked(index, true);
			});
			componentsListBox.ItemCheck += (sender, e) => BeginInvoke(new Action(UpdateOkButton));

			okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
			okButton.Click += OkButtonClick;
			var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
			var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			buttonPanel.Controls.Add(cancelButton);
			buttonPanel.Controls.Add(okButton);

			Controls.Add(componentsListBox);
			Controls.Add(nameTextBox);
			Controls.Add(buttonPanel);
			AcceptButton = okButton;
			CancelButton = cancelButton;
		}

		private void UpdateOkButton()
		{
			// A bookmark that captures nothing cannot be added.
			okButton.Enabled = componentsListBox.CheckedItems.Count > 0;
		}

		private void OkButtonClick(object sender, EventArgs e)
		{
			BookmarkComponentFlags components = BookmarkComponentFlags.None;
			foreach (ComponentItem item in componentsListBox.CheckedItems)
			{
				components |= item.Component;
			}
			string name = nameTextBox.Text.Trim();
			bookmarkManager.AddNew(name.Length == 0 ? null : name, components);
		}

		/// <summary>One row of the list: a bookmark component shown by its display name.</summary>
		private sealed class ComponentItem
		{
			public ComponentItem(BookmarkComponentFlags component)
			{
				Component = component;
			}

			public BookmarkComponentFlags Component { get; }

			public override string ToString()
			{
				return BookmarkManager.GetDisplayName(Component, true);
			}
		}
	}
}
