/*
 * A borderless window that runs an installation delegate on a thread-pool thread once it is shown,
 * and closes itself when that delegate returns. The IProgressable methods move each progress
 * update onto the UI thread with Invoke. Two panels hold the screen: one has the progress bar and
 * label, and the other shows either processes that lock files or a missing .NET Framework 4.8
 * message. A thread can block on WaitForUserAction, which either button releases after setting
 * RightButtonPressed. Cobranding images found in the source folder replace the default splash and
 * sidebar images while the form is built.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Security.Permissions;
using System.Threading;
using System.Windows.Forms;
using Elteno.Dxp.Forms.SharedComponents;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.SetupLauncher.Properties;

namespace Elteno.Dxp.SetupLauncher
{
    /// <summary>
    /// A form to use to display installation progress and finishing with an
    /// error message.
    /// </summary>
    [PermissionSetAttribute(SecurityAction.Demand, Name = "FullTrust")]
    internal class InstallationProgressForm : Form, IProgressable
    {
        /// <summary>
        /// Starts true, so the FormClosing handler cancels every close request. Only the worker
        /// started in the Shown handler clears it, just before it asks the form to close.
        /// </summary>
        private bool preventClosure = true;
        private readonly InvokeDelegate executionDelegate;
        private int totalTaskCount;
        /// <summary>
        /// Set by ShowErrorMessageNet48Missing so that a button click leaves the .NET message panel
        /// in place instead of switching back to the progress panel.
        /// </summary>
        private bool hideInstallationProgress = false;

        private IContainer components;
        private PictureBox splashImage;
        private PictureBox sideBarImage;
        private Label headlineLabel;
        private Label progressLabel;
        private Panel installationPanel;
        private PictureBox warningIcon;
        private Panel lockingProcessesPanel;
        private FlowLayoutPanel buttonsFlowLayoutPanel;
        private RoundedButton rightButton;
        private RoundedButton leftButton;
        private CustomColorSmoothGradientProgressBar installationProgressBar;
        private TextBox errorTextBox;
        private Label infoLabel1;
        private Label infoLabel;
        private LinkButton downloadNet48Button;

        /// <summary>
        /// Creates a new progress form for the installation.
        /// </summary>
        /// <param name="executionDelegate">The delegate that should be executed when the form is shown</param>
        /// <param name="sourceFolder">The folder in which to seek for cobranding images.</param>
        public InstallationProgressForm(InvokeDelegate executionDelegate, string sourceFolder)
        {
            this.InitializeComponent();
            this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);

            if (InstallationProgressForm.TryFindCobrandingImage("Cobranding.splash.png", sourceFolder, out var splashImageFile))
            {
                InstallationProgressForm.SetImage(this.splashImage, this.splashImage.Size, splashImageFile);
            }
            if (InstallationProgressForm.TryFindCobrandingImage("Cobranding.sidebar.png", sourceFolder, out var sideBarImageFile))
            {
                // With an int.MaxValue limit the size check in SetImage never triggers, so the
                // sidebar image is used at its own size, while the splash image is limited to its
                // picture box size.
                var maxSidebarImageSize = new Size(int.MaxValue, int.MaxValue);
                InstallationProgressForm.SetImage(this.sideBarImage, maxSidebarImageSize, sideBarImageFile);
            }

            this.Icon = Resources.Application;
            this.progressLabel.Text = Resources.UpdateProgressMessageInitializing;
            this.installationProgressBar.GradientImage = Resources.Gradient;

            this.executionDelegate = executionDelegate;

            // Starts unsignalled with a maximum count of 1. A waiter blocks until the first click,
            // and a second click before the waiter takes it raises SemaphoreFullException, which
            // the click handlers swallow.
            this.WaitForUserAction = new Semaphore(0, 1);
        }

        #region Properties

        /// <summary>
        /// Gets a WaitHandle to be used to wait for either button to be pressed.
        /// </summary>
        /// <value>The button pressed wait handle.</value>
        internal Semaphore WaitForUserAction { get; }

        internal bool RightButtonPressed { get; private set; }

        public object Window
        {
            get { return this; }
        }

        #endregion Properties

        #region Members
        
        protected override void OnPaintBackground(PaintEventArgs e)
        {
            base.OnPaintBackground(e);
            this.PaintBorder(this, e);
        }

        /// <summary>
        /// Draws a 2-pixel grey frame through the corner points, because FormBorderStyle.None
        /// leaves the window with no frame of its own.
        /// </summary>
        private void PaintBorder(object sender, PaintEventArgs e)
        {
            this.SuspendLayout();
            using (Pen pen = new Pen(Color.FromArgb(153, 153, 153), 2))
            {
                e.Graphics.DrawLines(pen, new[]
                {
                    new Point(0, 0),
                    new Point(this.Width, 0),
                    new Point(this.Width, this.Height),
                    new Point(0, this.Height),
                    new Point(0, 0)
                });
            }
            this.ResumeLayout();
        }

        private void InstallationProgressFormNewFormClosing(object sender, FormClosingEventArgs e)
        {
            if (this.preventClosure)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// The delegate runs off the UI thread so the form keeps painting, which is why every
        /// progress call goes through Invoke.
        /// </summary>
        private void InstallationProgressFormNewFormShown(object sender, EventArgs e)
        {
            ThreadPool.QueueUserWorkItem(a =>
            {
                this.executionDelegate.Invoke();

                // Re-enable closing
                this.preventClosure = false;
                // preventClosure is cleared first, or the FormClosing handler would cancel this
                // close as well. Close is sent to the UI thread because this code runs on the pool
                // thread.
                this.Invoke((InvokeDelegate) (() => this.Close()));
            });
        }

        /// <summary>
        /// Reports the negative choice. The flag is set before Release, so a thread woken by the
        /// semaphore reads this click's value.
        /// </summary>
        private void LeftButtonClick(object sender, EventArgs e)
        {
            // Return cancel/no instead
            this.RightButtonPressed = false;
            if (!this.hideInstallationProgress)
            {
                this.ShowProgressPanel();
            }
            try
            {
                this.WaitForUserAction.Release();
            }
            catch (SemaphoreFullException)
            {
                // A choice is already signalled and not yet taken by the waiting thread.
            }
        }

        /// <summary>
        /// Reports the positive choice in the same way as the left button, setting the flag before
        /// releasing the semaphore.
        /// </summary>
        private void RightButtonClick(object sender, EventArgs e)
        {
            // Return ok/yes instead
            this.RightButtonPressed = true;
            if (!this.hideInstallationProgress)
            {
                this.ShowProgressPanel();
            }
            try
            {
                this.WaitForUserAction.Release();
            }
            catch (SemaphoreFullException)
            {
                // A choice is already signalled and not yet taken by the waiting thread.
            }
        }

        private void ShowProgressPanel()
        {
            this.lockingProcessesPanel.Visible = false;
            this.installationPanel.Visible = true;
        }

        /// <summary>
        /// Gives back the combined path only when that file exists. For example, folder C:\Setup
        /// and Cobranding.splash.png give C:\Setup\Cobranding.splash.png.
        /// </summary>
        private static bool TryFindCobrandingImage(string expectedFileName, string folder, out string imageFile)
        {
            // Look for "expectedFileName" in the same folder
            imageFile = null;
            if (!File.Exists(Path.Combine(folder, expectedFileName)))
            {
                return false;
            }

            imageFile = Path.Combine(folder, expectedFileName);
            return true;
        }

        /// <summary>
        /// An image larger than the limit in either dimension is copied into a new bitmap of
        /// exactly the limit size. Its top-left region is drawn at pixel scale, so the image is
        /// cropped, not scaled. For example, a 500x200 image with a 400x150 limit shows its
        /// top-left 400x150 pixels. GDI+ raises OutOfMemoryException for files it cannot read as
        /// images, and catching it keeps the default image.
        /// </summary>
        private static void SetImage(PictureBox imageToSet, Size maxImageSize, string imageFile)
        {
            try
            {
                var image = Image.FromFile(imageFile);
                if (image.Height > maxImageSize.Height || image.Width > maxImageSize.Width)
                {
                    Image resizedImage           = new Bitmap(maxImageSize.Width, maxImageSize.Height);
                    using (Graphics graphicsImage = Graphics.FromImage(resizedImage))
                    {
                        Rectangle rect = new Rectangle(0, 0, resizedImage.Width, resizedImage.Height);
                        graphicsImage.DrawImage(image, rect, rect, GraphicsUnit.Pixel);
                    }

                    imageToSet.Image = resizedImage;
                    return;
                }

                imageToSet.Image = image;
            }
            catch (OutOfMemoryException)
            {
            }
        }

        #endregion Members

        #region IProgressable Members

        /// <summary>
        /// Null invocations are ignored. Any other invocation runs on the UI thread, and the caller
        /// waits until it finishes.
        /// </summary>
        void IProgressable.Invoke(InvokeDelegate invocation)
        {
            if (invocation != null)
            {
                this.Invoke(invocation);
            }
        }

        /// <summary>
        /// lock(this) stops progress calls from different threads from overlapping, and Invoke
        /// blocks until the UI thread has applied the update. An empty module name leaves the label
        /// unchanged and only advances the bar.
        /// </summary>
        public void ReportProgress(string moduleName, float nextEndPosition)
        {
            lock (this)
            {
                this.Invoke((InvokeDelegate) (() =>
                {
                    if (moduleName.Length > 0)
                    {
                        Robustness.ValidateArgumentNotNull(nameof(moduleName), moduleName);

                        this.progressLabel.Text = Localization.FormatInvariant(Resources.UpdateProgressMessageInstalling, moduleName);
                        // Forces the label to repaint at once rather than waiting for the next
                        // paint cycle.
                        this.progressLabel.Update();
                    }

                    this.installationProgressBar.Advance(nextEndPosition);
                }));
            }
        }

        public void BackProgressOneStep(float position)
        {
            lock (this)
            {
                // Passes the same position as both arguments to Set, on the UI thread.
                this.Invoke((InvokeDelegate) (() => this.installationProgressBar.Set(position, position)));
            }
        }

        /// <summary>
        /// Called from the installation thread: the bar is invalidated on the UI thread, where its
        /// timers invalidate it too (Mono's double buffer is not safe across threads).
        /// </summary>
        public void EndProgress()
        {
            this.Invoke((InvokeDelegate) (() => this.installationProgressBar.EndProgress()));
        }

        /// <summary>
        /// Resets the bar on the UI thread. The task count is only stored here.
        /// </summary>
        public void InitializeProgress(int taskCount)
        {
            this.Invoke((InvokeDelegate) (() => this.installationProgressBar.Reset()));

            this.totalTaskCount = taskCount;
        }

        /// <summary>
        /// Lists each process by its main window title, or by its module name when the title is
        /// empty. A process that throws while being read, for example because it has exited or
        /// access is denied, is skipped and not counted. The panels switch only when at least one
        /// name was collected, and the count is returned to the caller. The method sets controls
        /// directly, so WinForms requires it to be called on the UI thread.
        /// </summary>
        public int ShowLockingProcesses(IList<Process> lockingProcesses)
        {
            this.Refresh();
            var errorText = new System.Text.StringBuilder();
            var numberOfValidModuleNames = 0;
            foreach (var process in lockingProcesses)
            {
                try
                {
                    var title = process.MainWindowTitle;
                    if (!string.IsNullOrEmpty(title))
                    {
                        errorText.AppendLine(title);
                    }
                    else
                    {
                        errorText.AppendLine(process.MainModule.ModuleName);
                    }
                    ++numberOfValidModuleNames;
                }
                catch (Exception)
                {
                    // Do nothing, we cannot get any information about the process
                }
            }
            if (numberOfValidModuleNames > 0)
            {
                this.errorTextBox.Text = errorText.ToString();

                this.installationPanel.Visible = false;
                this.lockingProcessesPanel.Visible = true;
            }
            return numberOfValidModuleNames;
        }

        /// <summary>
        /// Reuses the locking-processes panel for the .NET message. It swaps in the error icon,
        /// hides the left button and relabels the right button as Close. Like ShowLockingProcesses,
        /// it sets controls directly and so belongs on the UI thread.
        /// </summary>
        public void ShowErrorMessageNet48Missing()
        {
            this.installationPanel.Visible = false;
            this.hideInstallationProgress = true;

            this.infoLabel1.Text = Resources.DotNet48MessageCaption;
            this.downloadNet48Button.Visible = true;

            this.errorTextBox.Text = Resources.DotNet48ErrorText;
            this.warningIcon.Image = Resources.Error_16x16;

            this.leftButton.Visible = false;
            this.rightButton.Text = Resources.CloseButtonText;

            this.lockingProcessesPanel.Visible = true;
        }
        #endregion

        private void DownloadNet48ButtonClick(object sender, EventArgs e)
        {
            // On .NET Framework, Process.Start with a URL uses the shell, so the page opens in the
            // default browser.
            Process.Start("https://dotnet.microsoft.com/download/dotnet-framework/thank-you/net48-web-installer");
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the controls, taking most positions, sizes and texts from the form's resource
        /// file through ApplyResources. The click handlers and the FormClosing and Shown handlers
        /// are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            var resources = new ComponentResourceManager(typeof(InstallationProgressForm));
            this.splashImage = new PictureBox();
            this.sideBarImage = new PictureBox();
            this.headlineLabel = new Label();
            this.progressLabel = new Label();
            this.installationPanel = new Panel();
            this.warningIcon = new PictureBox();
            this.lockingProcessesPanel = new Panel();
            this.infoLabel1 = new Label();
            this.errorTextBox = new TextBox();
            this.buttonsFlowLayoutPanel = new FlowLayoutPanel();
            this.infoLabel = new Label();
            this.downloadNet48Button = new LinkButton();
            this.rightButton = new RoundedButton();
            this.leftButton = new RoundedButton();
            this.installationProgressBar = new CustomColorSmoothGradientProgressBar();
            ((ISupportInitialize)this.splashImage).BeginInit();
            ((ISupportInitialize)this.sideBarImage).BeginInit();
            this.installationPanel.SuspendLayout();
            ((ISupportInitialize)this.warningIcon).BeginInit();
            this.lockingProcessesPanel.SuspendLayout();
            this.buttonsFlowLayoutPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // splashImage
            // 
            this.splashImage.Image = Resources.Logo;
            resources.ApplyResources(this.splashImage, "splashImage");
            this.splashImage.Name = "splashImage";
            this.splashImage.TabStop = false;
            // 
            // sideBarImage
            // 
            this.sideBarImage.Image = Resources.LoginScreen_336x432;
            resources.ApplyResources(this.sideBarImage, "sideBarImage");
            this.sideBarImage.Name = "sideBarImage";
            this.sideBarImage.TabStop = false;
            // 
            // headlineLabel
            // 
            resources.ApplyResources(this.headlineLabel, "headlineLabel");
            this.headlineLabel.ForeColor = Color.FromArgb(97, 100, 107);
            this.headlineLabel.Name = "headlineLabel";
            // 
            // progressLabel
            // 
            resources.ApplyResources(this.progressLabel, "progressLabel");
            this.progressLabel.ForeColor = Color.FromArgb(97, 100, 107);
            this.progressLabel.Name = "progressLabel";
            // 
            // installationPanel
            // 
            this.installationPanel.Controls.Add(this.installationProgressBar);
            this.installationPanel.Controls.Add(this.headlineLabel);
            this.installationPanel.Controls.Add(this.progressLabel);
            resources.ApplyResources(this.installationPanel, "installationPanel");
            this.installationPanel.Name = "installationPanel";
            // 
            // warningIcon
            // 
            resources.ApplyResources(this.warningIcon, "warningIcon");
            this.warningIcon.Image = Resources.Warning_16x16;
            this.warningIcon.Name = "warningIcon";
            this.warningIcon.TabStop = false;
            // 
            // lockingProcessesPanel
            // 
            this.lockingProcessesPanel.Controls.Add(this.downloadNet48Button);
            this.lockingProcessesPanel.Controls.Add(this.infoLabel1);
            this.lockingProcessesPanel.Controls.Add(this.errorTextBox);
            this.lockingProcessesPanel.Controls.Add(this.buttonsFlowLayoutPanel);
            this.lockingProcessesPanel.Controls.Add(this.infoLabel);
            this.lockingProcessesPanel.Controls.Add(this.warningIcon);
            resources.ApplyResources(this.lockingProcessesPanel, "lockingProcessesPanel");
            this.lockingProcessesPanel.Name = "lockingProcessesPanel";
            // 
            // infoLabel1
            // 
            resources.ApplyResources(this.infoLabel1, "infoLabel1");
            this.infoLabel1.ForeColor = Color.FromArgb(97, 100, 107);
            this.infoLabel1.Name = "infoLabel1";
            // 
            // errorTextBox
            // 
            this.errorTextBox.BackColor = Color.White;
            resources.ApplyResources(this.errorTextBox, "errorTextBox");
            this.errorTextBox.ForeColor = Color.FromArgb(97, 100, 107);
            this.errorTextBox.Name = "errorTextBox";
            this.errorTextBox.ReadOnly = true;
            // 
            // buttonsFlowLayoutPanel
            // 
            resources.ApplyResources(this.buttonsFlowLayoutPanel, "buttonsFlowLayoutPanel");
            this.buttonsFlowLayoutPanel.Controls.Add(this.rightButton);
            this.buttonsFlowLayoutPanel.Controls.Add(this.leftButton);
            this.buttonsFlowLayoutPanel.Name = "buttonsFlowLayoutPanel";
            // 
            // infoLabel
            // 
            resources.ApplyResources(this.infoLabel, "infoLabel");
            this.infoLabel.ForeColor = Color.FromArgb(97, 100, 107);
            this.infoLabel.Name = "infoLabel";
            // 
            // downloadNet48Button
            // 
            resources.ApplyResources(this.downloadNet48Button, "downloadNet48Button");
            this.downloadNet48Button.BackColor = Color.White;
            this.downloadNet48Button.CornerRadius = 0;
            this.downloadNet48Button.Cursor = Cursors.Hand;
            this.downloadNet48Button.DisabledFillColor = Color.Transparent;
            this.downloadNet48Button.DisabledLineColor = Color.Transparent;
            this.downloadNet48Button.DisabledTextColor = Color.FromArgb(199, 208, 253);
            this.downloadNet48Button.EnabledFillColor = Color.Transparent;
            this.downloadNet48Button.EnabledLineColor = Color.Transparent;
            this.downloadNet48Button.EnabledTextColor = Color.FromArgb(114, 137, 249);
            this.downloadNet48Button.HoverFillColor = Color.Transparent;
            this.downloadNet48Button.HoverLineColor = Color.Transparent;
            this.downloadNet48Button.HoverTextColor = Color.FromArgb(51, 51, 255);
            this.downloadNet48Button.Name = "downloadNet48Button";
            this.downloadNet48Button.PressedFillColor = Color.Transparent;
            this.downloadNet48Button.PressedLineColor = Color.Transparent;
            this.downloadNet48Button.PressedTextColor = Color.FromArgb(51, 51, 255);
            this.downloadNet48Button.UseVisualStyleBackColor = false;
            this.downloadNet48Button.Click += new EventHandler(this.DownloadNet48ButtonClick);
            // 
            // rightButton
            // 
            resources.ApplyResources(this.rightButton, "rightButton");
            this.rightButton.BackColor = Color.White;
            this.rightButton.CornerRadius = 11;
            this.rightButton.Cursor = Cursors.Hand;
            this.rightButton.DialogResult = DialogResult.OK;
            this.rightButton.DisabledFillColor = Color.FromArgb(199, 208, 253);
            this.rightButton.DisabledLineColor = Color.FromArgb(199, 208, 253);
            this.rightButton.DisabledTextColor = Color.White;
            this.rightButton.EnabledFillColor = Color.FromArgb(114, 137, 249);
            this.rightButton.EnabledLineColor = Color.FromArgb(114, 137, 249);
            this.rightButton.EnabledTextColor = Color.FromArgb(255, 255, 255);
            this.rightButton.HoverFillColor = Color.FromArgb(93, 110, 250);
            this.rightButton.HoverLineColor = Color.FromArgb(93, 110, 250);
            this.rightButton.HoverTextColor = Color.FromArgb(255, 255, 255);
            this.rightButton.Name = "rightButton";
            this.rightButton.PressedFillColor = Color.FromArgb(48, 80, 239);
            this.rightButton.PressedLineColor = Color.FromArgb(48, 80, 239);
            this.rightButton.PressedTextColor = Color.FromArgb(255, 255, 255);
            this.rightButton.UseVisualStyleBackColor = false;
            this.rightButton.Click += new EventHandler(this.RightButtonClick);
            // 
            // leftButton
            // 
            resources.ApplyResources(this.leftButton, "leftButton");
            this.leftButton.BackColor = Color.White;
            this.leftButton.CornerRadius = 11;
            this.leftButton.Cursor = Cursors.Hand;
            this.leftButton.DialogResult = DialogResult.Cancel;
            this.leftButton.DisabledFillColor = Color.White;
            this.leftButton.DisabledLineColor = Color.FromArgb(237, 238, 242);
            this.leftButton.DisabledTextColor = Color.FromArgb(175, 176, 177);
            this.leftButton.EnabledFillColor = Color.White;
            this.leftButton.EnabledLineColor = Color.FromArgb(209, 212, 222);
            this.leftButton.EnabledTextColor = Color.FromArgb(49, 51, 54);
            this.leftButton.ForeColor = Color.FromArgb(49, 51, 54);
            this.leftButton.HoverFillColor = Color.FromArgb(237, 240, 247);
            this.leftButton.HoverLineColor = Color.FromArgb(209, 212, 222);
            this.leftButton.HoverTextColor = Color.FromArgb(49, 51, 54);
            this.leftButton.Name = "leftButton";
            this.leftButton.PressedFillColor = Color.FromArgb(232, 236, 252);
            this.leftButton.PressedLineColor = Color.FromArgb(209, 212, 222);
            this.leftButton.PressedTextColor = Color.FromArgb(48, 80, 239);
            this.leftButton.UseVisualStyleBackColor = false;
            this.leftButton.Click += new EventHandler(this.LeftButtonClick);
            // 
            // installationProgressBar
            // 
            this.installationProgressBar.ConstantSpeed = true;
            this.installationProgressBar.GradientImage = (Bitmap)resources.GetObject("installationProgressBar.GradientImage");
            resources.ApplyResources(this.installationProgressBar, "installationProgressBar");
            this.installationProgressBar.Name = "installationProgressBar";
            // 
            // InstallationProgressForm
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = AutoScaleMode.Dpi;
            this.BackColor = Color.White;
            this.ControlBox = false;
            this.Controls.Add(this.lockingProcessesPanel);
            this.Controls.Add(this.installationPanel);
            this.Controls.Add(this.sideBarImage);
            this.Controls.Add(this.splashImage);
            this.DoubleBuffered = true;
            this.FormBorderStyle = FormBorderStyle.None;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "InstallationProgressForm";
            this.FormClosing += new FormClosingEventHandler(this.InstallationProgressFormNewFormClosing);
            this.Shown += new EventHandler(this.InstallationProgressFormNewFormShown);
            ((ISupportInitialize)this.splashImage).EndInit();
            ((ISupportInitialize)this.sideBarImage).EndInit();
            this.installationPanel.ResumeLayout(false);
            this.installationPanel.PerformLayout();
            ((ISupportInitialize)this.warningIcon).EndInit();
            this.lockingProcessesPanel.ResumeLayout(false);
            this.lockingProcessesPanel.PerformLayout();
            this.buttonsFlowLayoutPanel.ResumeLayout(false);
            this.buttonsFlowLayoutPanel.PerformLayout();
            this.ResumeLayout(false);
        }
    }
}
