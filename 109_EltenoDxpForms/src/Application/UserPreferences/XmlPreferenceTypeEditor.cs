using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Design;
using System.Windows.Forms;
using System.Windows.Forms.Design;
using Elteno.Dxp.Application.UserPreferences;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Application.UserPreferences
{
	/// <summary>
	/// Edits an <see cref="XmlPreference"/> as text: a dialog shows the XML in a multiline text
	/// box, and OK gives a new preference with the edited text.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class XmlPreferenceTypeEditor : UITypeEditor
	{
		/// <summary>
		/// Creates an XML preference type editor.
		/// </summary>
		public XmlPreferenceTypeEditor()
		{
		}

		/// <summary>
		/// Only needed for registration with the view registry; always throws.
		/// </summary>
		/// <param name="preference">Never used.</param>
		public XmlPreferenceTypeEditor(XmlPreference preference)
		{
			throw new NotSupportedException("This constructor is only needed in order to register with the ViewRegistry.");
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			if (context != null && !context.PropertyDescriptor.IsReadOnly)
			{
				return UITypeEditorEditStyle.Modal;
			}
			return base.GetEditStyle(context);
		}

		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			var preference = value as XmlPreference;
			if ((value != null && preference == null) || provider == null)
			{
				return value;
			}

			using (var dialog = new Form())
			using (var textBox = new TextBox())
			{
				dialog.Text = context?.PropertyDescriptor?.DisplayName ?? string.Empty;
				dialog.ClientSize = new Size(480, 360);
				dialog.StartPosition = FormStartPosition.CenterParent;
				dialog.ShowInTaskbar = false;
				textBox.Multiline = true;
				textBox.ScrollBars = ScrollBars.Both;
				textBox.WordWrap = false;
				textBox.Dock = DockStyle.Fill;
				textBox.Text = preference?.Xml ?? string.Empty;
				var buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 32 };
				var okButton = new Button { Text = "OK", DialogResult = DialogResult.OK };
				var cancelButton = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
				buttonPanel.Controls.Add(cancelButton);
				buttonPanel.Controls.Add(okButton);
				dialog.Controls.Add(textBox);
				dialog.Controls.Add(buttonPanel);
				dialog.CancelButton = cancelButton;

				if (provider.GetService<IWindowsFormsEditorService>().ShowDialog(dialog) == DialogResult.OK)
				{
					return new XmlPreference(textBox.Text);
				}
			}
			return value;
		}
	}
}
