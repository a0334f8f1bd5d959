using System.Drawing;
using System.Windows.Forms;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.WebView.Plots
{
	/// <summary>
	/// The editor of a text area's content as the reader sees it: the text is edited in place and
	/// saved to the text area with the Save button (or Ctrl+S); closing with unsaved changes asks
	/// whether to save them.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class HtmlTextAreaWysiwygEditor : HtmlTextAreaEditor
	{
		private readonly TextBox contentTextBox;

		/// <summary>
		/// Creates the editor of <paramref name="model"/>, owned by <paramref name="owner"/>.
		/// </summary>
		public HtmlTextAreaWysiwygEditor(Form owner, HtmlTextArea model)
			: base(owner, model)
		{
			Text = model.Visual.Title;
			ClientSize = new Size(480, 360);

			contentTextBox = new TextBox
			{
				Multiline = true,
				AcceptsReturn = true,
				AcceptsTab = true,
				ScrollBars = ScrollBars.Vertical,
				WordWrap = true,
				Dock = DockStyle.Fill,
				Text = model.HtmlContent ?? string.Empty
			};
			contentTextBox.KeyDown += (sender, e) =>
			{
				if (e.Control && e.KeyCode == Keys.S)
				{
					SaveModel();
				}
			};

			var saveButton = new Button { Text = "Save", Dock = DockStyle.Bottom };
			saveButton.Click += (sender, e) => SaveModel();

			Controls.Add(contentTextBox);
			Controls.Add(saveButton);
		}

		protected override bool IsModified()
		{
			return !IsEqualNullNormalized(contentTextBox.Text, Model.HtmlContent);
		}

		protected override void SaveModel()
		{
			Model.HtmlContent = contentTextBox.Text;
		}
	}
}
