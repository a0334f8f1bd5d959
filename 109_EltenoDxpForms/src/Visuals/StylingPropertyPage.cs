/*
 * Edits one visual's styling: its user-defined classes, shown beside the combined class list, and
 * its style sheet text in a highlighted editor. A trigger on the visual's Classes and StyleSheet
 * override properties calls UpdateControls, and OnUpdateControls reloads all three boxes from the
 * model. Class edits are written back on each text change in a sticky transaction. Style sheet
 * edits are only parsed for the status label until Apply or Ctrl+Enter stores them in a
 * transaction and refreshes the lexer context.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Forms;
using Elteno.Dxp.Forms.Scintilla;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals
{
	[DoNotUseOutsideAssembly]
	[DesignTimeVisible(false)]
	partial class StylingPropertyPage : PropertyPage
	{
		private readonly Visual visual;
		private Guid stickyGuid;

		private StylingPropertyPage()
		{
			InitializeComponent();
		}

		public StylingPropertyPage(Visual visual, string topicId)
			: base(topicId)
		{
			this.visual = visual;

			InitializeComponent();

			this.userDefinedClassesTextBox.GotFocus += this.UserDefinedClassesTextBoxGotFocus;

			var trigger = Trigger.CreatePropertyTrigger(this.visual.StyleOverrides, StyleOverrides.PropertyNames.Classes, StyleOverrides.PropertyNames.StyleSheet);
			EventManager.AddEventHandler(this.UpdateControls, trigger);

			// The cast throws if the visual is not a DocumentNode; the document is used only for
			// the initial editor text.
			var document = ((DocumentNode)this.visual).Context.GetAncestor<Document>();

			this.styleTextBox.SyntaxHighlightLanguage = ScintillaTextBox.Language.StyleSheet;
			Elteno.Dxp.Forms.Scintilla.StyleSheetLexer lexer = this.styleTextBox.StyleSheetLexer;
			if (lexer != null)
			{
				lexer.SetContext(visual.StyleOverrides.StyleSheet, ContainmentModel.Visual);
			}

			var visualStyleSheet = document.StyleManager.StyleSheetText;
			this.styleTextBox.Text = visualStyleSheet;
			this.styleTextBox.ScrollBars = ScrollBars.Both;
			this.styleTextBox.SelectionBackColor = Color.LightSteelBlue;
			this.styleTextBox.SelectionForeColor = Color.Black;
			this.styleTextBox.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
			this.styleTextBox.ShowLineNumbers = true;
			this.styleTextBox.KeyDown += this.StyleTextBox_KeyDown;
			this.styleTextBox.TextChanged += this.StyleTextBox_TextChanged;

			this.UpdateControls();
		}

		protected override void OnUpdateControls()
		{
			base.OnUpdateControls();

			var content = this.visual.InternalContent;
			// Override classes come first, then content classes, space-separated: overrides "a b"
			// and content "c" give "a b c".
			this.resultingClassesTextBox.Text = string.Join(" ", this.visual.StyleOverrides.EnumerateClasses().Concat(content.EnumerateClasses()));
			this.userDefinedClassesTextBox.Text = this.visual.StyleOverrides.Classes;
			// Any unapplied edits in the editor are replaced by the stored sheet text on each
			// refresh.
			this.styleTextBox.Text = this.visual.StyleOverrides.StyleSheetText;
		}

		private void StyleTextBox_KeyDown(object sender, KeyEventArgs e)
		{

			if (e.Control && e.KeyCode == Keys.Return)
			{
				e.Handled = true;
				this.ApplyStyleSheet();
			}
		}

		private void StyleTextBox_TextChanged(object sender, EventArgs e)
		{
			this.UpdateStatus();
		}

		private void ApplyButtonClick(object sender, EventArgs e)
		{
			this.ApplyStyleSheet();
		}

		private void ApplyStyleSheet()
		{
			((DocumentNode)this.visual).Transactions.ExecuteTransaction(
				delegate
				{
					this.visual.StyleOverrides.StyleSheetText = this.styleTextBox.Text;
				});

			Elteno.Dxp.Forms.Scintilla.StyleSheetLexer lexer = this.styleTextBox.StyleSheetLexer;
			if (lexer != null)
			{
				// Runs after the transaction so highlighting uses the sheet now stored on the
				// visual; skipped when there is no lexer.
				lexer.SetContext(this.visual.StyleOverrides.StyleSheet, ContainmentModel.Visual);
			}
		}

		private void UserDefinedClassesTextBoxTextChanged(object sender, EventArgs e)
		{
			// Text set while IsUpdating is true is not written back to the model.
			if (this.IsUpdating)
			{
				return;
			}

			((DocumentNode)this.visual).Transactions.ExecuteStickyTransaction(this.stickyGuid,
				delegate
				{
					this.visual.StyleOverrides.Classes = this.userDefinedClassesTextBox.Text;
				});
		}

		private void UserDefinedClassesTextBoxGotFocus(object sender, EventArgs e)
		{
			this.stickyGuid = Guid.Empty;
		}

		private void UpdateStatus()
		{
			// Runs on every editor change and only reports: an invalid sheet shows the parse
			// exception message, and a valid one clears the label.
			var result = StyleSheet.Parse(this.styleTextBox.Text);
			if (result.IsValid)
			{
				this.statusLabel.Text = string.Empty;
			}
			else
			{
				this.statusLabel.Text = result.Exception.Message;
			}
		}
	}
}
