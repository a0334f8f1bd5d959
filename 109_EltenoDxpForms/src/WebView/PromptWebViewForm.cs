/*
 * Hosts a PromptControl2 in a dialog whose top row shows the web content and whose bottom row
 * holds native WinForms buttons and a footer label. The constructor wires callbacks on
 * PromptControlWebView. Through them the web side can close the dialog, resize it, replace the
 * buttons and set the footer text, and its application thread runs work on this form through
 * BeginInvoke. Button clicks go back through browser.OnButtonClick, except the help button, which
 * opens help locally. The resizeDueToServer flag is shared by ResizeHandler and OnSizeChanged to
 * tell programmatic resizes apart from user resizes, which are stored in prompt.UserSetSize.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Forms.Framework;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;
using Elteno.Dxp.Web;

namespace Elteno.Dxp.Forms.WebView
{
	/// <summary>
	/// This form takes a PromptControl and shows the content of the control in a CEF window, dynamically
	/// generating buttons, resizing to the desired size and sending events back to the control.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed partial class PromptWebViewForm : Form
	{
		private readonly PromptWebViewControl browser;
		private readonly Button helpButton;
		/// <summary>
		/// Set to true before each programmatic size change and cleared after every size change in
		/// OnSizeChanged, so only a change made while it is false is recorded as the user's size.
		/// </summary>
		private bool resizeDueToServer;
		private readonly PromptControl2 prompt;

		/// <summary>
		/// Creates a new prompt dialog.
		/// </summary>
		/// <param name="prompt">The prompt instance to show.</param>
		public PromptWebViewForm(PromptControl2 prompt) : this()
		{
			this.prompt = prompt;
			this.prompt.ShowError += (_, args) =>
			{
				ShowError(args.Value);
			};
			var application = MainForm.Current.AnalysisApplication;
			var promptControlWebView = new PromptControlWebView(prompt, application);
			browser = new PromptWebViewControl(promptControlWebView)
			{
				Dock = DockStyle.Fill
			};

			Text = prompt.Title;
			if (prompt.InitialSize.HasValue)
			{
				this.Width = prompt.InitialSize.Value.Width;
				this.Height = prompt.InitialSize.Value.Height;
			}
			if (prompt.MinSize.HasValue)
			{
				this.MinimumSize = prompt.MinSize.Value;
			}

			if (!string.IsNullOrWhiteSpace(prompt.HelpTopicId))
			{
				helpProvider.SetHelpKeyword(this, prompt.HelpTopicId);
			}
			promptControlWebView.ImageUrlGeneratorFactory = WebServer.UrlGeneratorFactory;
			// BeginInvoke queues each invocation onto this form's UI thread instead of running it
			// on the caller's thread.
			promptControlWebView.ApplicationThread.SetAsyncInvoker(invocation =>
			{
				#pragma warning disable SF_STA_03 // BeginInvoke is pluggable.
				BeginInvoke(invocation);
				#pragma warning restore SF_STA_03
			});
			this.prompt.SetApplicationThread(promptControlWebView.ApplicationThread);
			// The result string is parsed as a DialogResult name, so "OK" becomes DialogResult.OK
			// and closes the form; a string that does not parse leaves the dialog open.
			promptControlWebView.DialogCloser = result =>
			{
				if (Enum.TryParse(result, out DialogResult dialogResult))
				{
					DialogResult = dialogResult;
					Close();
				}
			};
			promptControlWebView.ResizeHandler = jsonBundle =>
			{
				if (jsonBundle.TryGet("width", out int width))
				{
					// Adds the non-client width to the requested client width, e.g. content 400
					// with 16 pixels of border gives Width 416.
					int widthDelta = width + (Width - ClientRectangle.Width);
					resizeDueToServer = true;
					// Once the user has resized the window, their stored size wins over the web
					// side's request.
					if (!this.prompt.UserSetSize.HasValue)
					{
						Width = widthDelta;
					}
					else
					{
						Width = this.prompt.UserSetSize.Value.Width;
					}
				}
				if (jsonBundle.TryGet("height", out int height))
				{
					int formBorderThickness = Height - ClientRectangle.Height;
					// The web content fills only the top row, so the button row's height is added
					// too, e.g. 300 + 40 + 39 gives Height 379.
					int heightDelta = height + buttonsPanel.Height + formBorderThickness;
					resizeDueToServer = true;
					if (!this.prompt.UserSetSize.HasValue)
					{
						Height = heightDelta;
					}
					else
					{
						Height = this.prompt.UserSetSize.Value.Height;
					}
				}
			};
			promptControlWebView.ButtonsSetter = UpdateButtons;
			promptControlWebView.FooterTextSetter = text =>
			{
				footerLabel.Text = text;
			};

			if (prompt.PromptDialogTheme == PromptDialogTheme.Modern)
			{
				BackColor = System.Drawing.Color.White;
				tableLayoutPanel.BackColor = System.Drawing.Color.White;
				buttonsPanel.BackColor = System.Drawing.Color.White;
				webViewPanel.BackColor = System.Drawing.Color.White;
				webViewPanel.Margin = new Padding(12, 22, 12, 11);
			}

			webViewPanel.Controls.Add(browser);

			// The help button sits on the form itself rather than in buttonsPanel, so
			// EnsureButtonCount never removes it; child index 0 puts it in front of
			// tableLayoutPanel.
			helpButton = CreateButton();
			helpButton.Anchor = AnchorStyles.Left | AnchorStyles.Bottom;
			helpButton.Visible = false;
			Controls.Add(helpButton);
			Controls.SetChildIndex(helpButton, 0);

			// Discards any size already stored on the prompt so that requested sizes apply, and
			// flags the next size change as not made by the user.
			this.prompt.UserSetSize = null;
			resizeDueToServer = true;
		}

		/// <summary>
		/// INTERNAL - DO NOT USE - Only exists to silence e.g. CA1812 about the
		/// internal unconstructed class.
		/// </summary>
		public PromptWebViewForm()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Keeps the user-set size when the window is resized by the user.
		/// </summary>
		protected override void OnSizeChanged(EventArgs e)
		{
			// prompt is null when the form comes from the parameterless constructor.
			if (!resizeDueToServer && prompt != null)
			{
				prompt.UserSetSize = new System.Drawing.Size(Width, Height);
			}
			base.OnSizeChanged(e);
			buttonsPanel.Refresh();
			resizeDueToServer = false;
		}

		private Button CreateButton()
		{
			var button = new Button
			{
				FlatStyle = FlatStyle.System
			};
			button.Click += HandleButtonClick;
			return button;
		}

		/// <summary>
		/// New buttons are appended and surplus ones are taken from the front, e.g. 3 existing and
		/// count 1 removes the first two; UpdateButtons rewrites every remaining button, so which
		/// ones survive does not matter.
		/// </summary>
		private void EnsureButtonCount(int count)
		{
			while (buttonsPanel.Controls.Count < count)
			{
				var button = CreateButton();
				buttonsPanel.Controls.Add(button);
			}
			while (buttonsPanel.Controls.Count > count)
			{
				buttonsPanel.Controls.RemoveAt(0);
			}
		}

		private void HandleButtonClick(object sender, EventArgs e)
		{
			// reset
			DialogResult = DialogResult.None;

			var button = (PromptControlButton)((Button)sender).Tag;
			if (button.IsHelp)
			{
				ShowHelp(prompt.HelpTopicId);
				return;
			}
			browser.OnButtonClick(button);
		}

		private void UpdateButtons(System.Collections.Generic.IReadOnlyList<PromptControlButton> buttons)
		{
			this.buttonsPanel.SuspendLayout();
			// Only the first help entry is used; any further help entries are dropped.
			PromptControlButton help = buttons.FirstOrDefault(b => b.IsHelp);
			PromptControlButton[] actualButtons = buttons.Where(b => !b.IsHelp).ToArray();
			EnsureButtonCount(actualButtons.Length);
			var view = browser.View;
			// Cleared first so a default or cancel action from the previous button set does not
			// linger; if several buttons are default, the last one wins, and a button that is both
			// default and cancel becomes only the accept action.
			view.AcceptHandler = null;
			view.CancelHandler = null;
			for (int i = 0; i < actualButtons.Length; i++)
			{
				var button = actualButtons[i];
				var formButton = (Button)buttonsPanel.Controls[i];
				formButton.Text = button.Text;
				formButton.Tag = button;
				formButton.Enabled = !button.IsDisabled;
				// The outer edges get 12 and inner gaps 3, e.g. three buttons get (12,3), (3,3),
				// (3,12), and a single button gets 12 on both sides.
				int marginLeft = i == 0 ? 12 : 3;
				int marginRight = i == actualButtons.Length - 1 ? 12 : 3;
				formButton.Margin = new Padding(marginLeft, 12, marginRight, 12);
				if (button.IsDefault)
				{
					view.AcceptHandler = () =>
					{
						// IsDisabled is read when Enter or Escape fires, not when the handler is
						// built.
						if (!button.IsDisabled)
						{
							browser.OnButtonClick(button);
						}
					};
				}
				else if (button.IsCancel)
				{
					view.CancelHandler = () =>
					{
						if (!button.IsDisabled)
						{
							browser.OnButtonClick(button);
						}
					};
				}
			}
			buttonsPanel.ResumeLayout();
			// Placed only when at least one other button exists, because the position is taken
			// from the last button in buttonsPanel.
			if (help != null && actualButtons.Length > 0)
			{
				helpButton.Text = help.Text;
				helpButton.Tag = help;
				Control lastButton = buttonsPanel.Controls[buttonsPanel.Controls.Count - 1];
				System.Drawing.Point buttonTopRight = PointToClient(lastButton.PointToScreen(new System.Drawing.Point(lastButton.Width, 0)));
				// Mirrors the last button's right edge from the client's right side, e.g. client
				// width 500 and right edge 488 put the help button at x 12, level with that
				// button's top.
				int helpXpos = ClientSize.Width - buttonTopRight.X;
				int helpYpos = buttonTopRight.Y;
				helpButton.Location = new System.Drawing.Point(helpXpos, helpYpos);
				helpButton.Visible = true;
			}
		}

		private void ShowHelp(string topicId)
		{
			// A null topic falls back to a fixed topic string.
			System.Windows.Forms.Help.ShowHelp(this, helpProvider.HelpNamespace, helpProvider.GetHelpNavigator(this), topicId ?? "9999999");
		}

		private void ShowError(ErrorDialogPromptModel error)
		{
			// The error dialog is shown with the browser control as its owner.
			ErrorDialogBase.ShowErrorDialog(browser, error.Title, error.Message, error.Description);
		}
	}
}
