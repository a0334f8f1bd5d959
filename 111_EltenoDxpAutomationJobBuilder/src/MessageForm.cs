/*
 * Shows a header and a growing details text while a job runs, then switches into a closeable done
 * state. Forms are built only through CreateForm, reached from Show (non-modal, returned so the
 * caller can keep updating it) or ShowModal (already done). CreateForm centres the form over its
 * owner and picks the remote or local button layout. The status methods may be called from worker
 * threads, so each control change goes through ThreadSafeInvoke. SetDone sets FinishedRunning and
 * swaps the remote buttons for an enabled Close button, and the cancel button raises Abort for a
 * subscriber to stop the job.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace Elteno.Dxp.Automation.JobBuilder {
    internal class MessageForm : Form {
        /// <summary>
        /// The body given at creation; SetStatusText rebuilds the details text from it, so it
        /// always stays the first line.
        /// </summary>
        private string firstBodyLine;
        private IContainer components;
        private TextBox detailsTextBox;
        private Button closeButton;
        private Label messageLabel;
        private Button runInBackgroundButton;
        private Button cancelJobButton;

        /// <summary>
        /// Private so every instance comes from CreateForm, which fills firstBodyLine and sets the
        /// button layout.
        /// </summary>
        private MessageForm() {
            FinishedRunning = false;
            InitializeComponent();
        }

        public event EventHandler Abort;

        /// <summary>
        /// Becomes true only in SetDone, either on a done status or when the job is cancelled.
        /// </summary>
        public bool FinishedRunning { get; private set; }

        /// <summary>
        /// Shows a non-modal message form.
        /// The Owner form can still be activated and the user can attempt to close the owner in the meantime.
        /// To avoid this it's recommended to at least disable the owner form, or better
        /// also show this form on top of the owner form (i.e. form attached to different thread)
        /// </summary>
        internal static MessageForm Show(Form owner, string title, string header, string body, bool remote) {
            var form = CreateForm(owner, title, header, body, remote);
            // Update paints the form at once, so it appears even if the caller's thread is busy
            // before it returns to the message loop.
            form.Show(owner);
            form.Update();
            return form;
        }

        /// <summary>
        /// Shows a modal message form that is already marked as done.
        /// </summary>
        internal static void ShowModal(Form owner, string title, string header, string body, bool remote) {
            var form = CreateForm(owner, title, header, body, remote);
            form.SetDone();
            form.ShowDialog(owner);
        }

        /// <summary>
        /// Replaces all text after the body: body "Starting" and text "50%" give "Starting" plus a
        /// newline plus "50%"; a null or empty text leaves just the body.
        /// </summary>
        internal void SetStatusText(string text, bool done) {
            var textToSet = firstBodyLine;
            if (!string.IsNullOrEmpty(text)) {
                textToSet = textToSet + Environment.NewLine + text;
            }

            ThreadSafeInvoke(detailsTextBox, () => { detailsTextBox.Text = textToSet; });

            if (done) {
                SetDone();
            }
        }

        /// <summary>
        /// Adds to the text already shown instead of rebuilding it; the repaint runs even when
        /// nothing was added.
        /// </summary>
        internal void AppendStatusText(string text, bool done) {
            if (!string.IsNullOrEmpty(text)) {
                ThreadSafeInvoke(detailsTextBox, () => { detailsTextBox.Text += Environment.NewLine + text; });
            }

            ThreadSafeInvoke(detailsTextBox, () => { detailsTextBox.Update(); });

            if (done) {
                SetDone();
            }
        }

        protected override void Dispose(bool disposing) {
            if (disposing && components != null) {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private static MessageForm CreateForm(Form owner, string title, string header, string body, bool remote) {
            var form = new MessageForm();
            // Example: an owner at X=100 and 600 wide, with a 400-wide form, gives
            // X=100+(600-400)/2=200; Manual keeps Windows from moving it.
            form.Location = new System.Drawing.Point(owner.Location.X + (owner.Width - form.Width) / 2,
                owner.Location.Y + (owner.Height - form.Height) / 2);
            form.StartPosition = FormStartPosition.Manual;
            // No title-bar close while running; the Close button is shown only for local runs and
            // stays disabled until SetDone.
            form.ControlBox = false;
            form.runInBackgroundButton.Visible = remote;
            form.cancelJobButton.Visible = remote;
            form.closeButton.Visible = !remote;
            form.closeButton.Enabled = false;
            // The run-in-background button is right-aligned with the Close button. The cancel
            // button sits one run-in-background width plus 10 pixels to its left.
            form.runInBackgroundButton.Left = form.closeButton.Right - form.runInBackgroundButton.Width;
            form.cancelJobButton.Left = form.runInBackgroundButton.Left - form.runInBackgroundButton.Width - 10;
            form.Text = title;
            form.messageLabel.Text = header;
            form.detailsTextBox.Text = body;
            form.firstBodyLine = body;
            return form;
        }

        /// <summary>
        /// Invoke blocks until the UI thread has run the action; with a null target the action runs
        /// on the current thread.
        /// </summary>
        private static void ThreadSafeInvoke(Control target, Action action) {
            if (target != null && target.InvokeRequired) {
                target.Invoke(action);
            } else {
                action();
            }
        }

        /// <summary>
        /// Cancel passes false because it has already appended its own cancelling text.
        /// </summary>
        private void SetDone(bool addDoneText = true) {
            if (addDoneText) {
                ThreadSafeInvoke(detailsTextBox, () => { detailsTextBox.Text += Environment.NewLine + Properties.Resources.Done; });
            }

            FinishedRunning = true;

            ThreadSafeInvoke(this, () => { ControlBox = true; });
            ThreadSafeInvoke(runInBackgroundButton, () => { runInBackgroundButton.Visible = false; });
            ThreadSafeInvoke(cancelJobButton, () => { cancelJobButton.Visible = false; });
            ThreadSafeInvoke(closeButton, () => { closeButton.Enabled = true; });
            ThreadSafeInvoke(closeButton, () => { closeButton.Visible = true; });
        }

        private void MessageForm_Load(object sender, EventArgs e) {
            detailsTextBox.Select(0, 0);
        }

        private void RunInBackgroundButton_Click(object sender, EventArgs e) {
            // Only hides the form, so it can be shown again later.
            Visible = false;
        }

        private void CloseButton_Click(object sender, EventArgs e) {
            Close();
        }

        /// <summary>
        /// Marks the form done and repaints it before raising Abort, so the user sees the change
        /// while subscribers run.
        /// </summary>
        private void CancelJobButton_Click(object sender, EventArgs e) {
            AppendStatusText(Properties.Resources.Cancelling, false);
            SetDone(false);
            Update();

            Cursor = Cursors.WaitCursor;
            Abort?.Invoke(this, EventArgs.Empty);
            Cursor = Cursors.Default;
        }

        private void InitializeComponent() {
            var resources = new ComponentResourceManager(typeof(MessageForm));
            detailsTextBox = new TextBox();
            closeButton = new Button();
            messageLabel = new Label();
            runInBackgroundButton = new Button();
            cancelJobButton = new Button();
            SuspendLayout();
            //
            // detailsTextBox
            //
            resources.ApplyResources(detailsTextBox, "detailsTextBox");
            detailsTextBox.Name = "detailsTextBox";
            detailsTextBox.ReadOnly = true;
            //
            // closeButton
            //
            resources.ApplyResources(closeButton, "closeButton");
            closeButton.DialogResult = DialogResult.OK;
            closeButton.Name = "closeButton";
            closeButton.UseVisualStyleBackColor = true;
            closeButton.Click += CloseButton_Click;
            //
            // messageLabel
            //
            resources.ApplyResources(messageLabel, "messageLabel");
            messageLabel.Name = "messageLabel";
            //
            // runInBackgroundButton
            //
            resources.ApplyResources(runInBackgroundButton, "runInBackgroundButton");
            runInBackgroundButton.Name = "runInBackgroundButton";
            runInBackgroundButton.UseVisualStyleBackColor = true;
            runInBackgroundButton.Click += RunInBackgroundButton_Click;
            //
            // cancelJobButton
            //
            resources.ApplyResources(cancelJobButton, "cancelJobButton");
            cancelJobButton.Name = "cancelJobButton";
            cancelJobButton.UseVisualStyleBackColor = true;
            cancelJobButton.Click += CancelJobButton_Click;
            //
            // MessageForm
            //
            AcceptButton = closeButton;
            resources.ApplyResources(this, "$this");
            AutoScaleMode = AutoScaleMode.Font;
            CancelButton = closeButton;
            Controls.Add(cancelJobButton);
            Controls.Add(runInBackgroundButton);
            Controls.Add(messageLabel);
            Controls.Add(closeButton);
            Controls.Add(detailsTextBox);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "MessageForm";
            ShowIcon = false;
            ShowInTaskbar = false;
            Load += MessageForm_Load;
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
