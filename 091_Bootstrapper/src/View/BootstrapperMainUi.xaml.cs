using Bootstrapper.Controller;
using Bootstrapper.Model;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System;
using System.Windows;

namespace Bootstrapper.View
{
    /// <summary>
    /// BootstrapperUi contains all control logic for the user interaction with the bootstrapper.
    /// </summary>
    /// <see cref="https://wixtoolset.org/documentation/manual/v3/bootstrapper/#user-experience"/>
    public partial class BootstrapperMainUi : Window
    {
        private readonly BootstrapperUiController controller;

        /// <summary>
        /// Create a BootstrapperUi object
        /// </summary>
        /// <param name="controller">BootstrapperUiController object which handles the bootstrapper flow and commands to the system</param>
        public BootstrapperMainUi(BootstrapperUiController controller)
        {
            this.InitializeComponent();
            this.controller = controller;

            System.Windows.Forms.Screen screen = System.Windows.Forms.Screen.PrimaryScreen;
            // Centres on the primary screen's working area, ignoring the taskbar. Example: working
            // width 1920 and Width 500 give Left = 0 + 960 - 250 = 710.
            this.Left = screen.WorkingArea.Left + (screen.WorkingArea.Width / 2) - (this.Width / 2);
            this.Top = screen.WorkingArea.Top + (screen.WorkingArea.Height / 2) - (this.Height / 2);

            this.Title = string.Format(Bootstrapper.Resources.Resources.WindowTitle, this.controller.BundleName);

            // Connect Controller with UI
            this.controller.OnChangeViewEvent += this.ChangeView;
            // Closing the window by any means, including the title bar, unsubscribes from view
            // changes and closes the controller without showing logs.
            this.Closed += (sender, args) =>
            {
                this.controller.OnChangeViewEvent -= this.ChangeView;
                this.controller.Close(false);
            };

            // Present first View
            this.ContentArea.Content = new PreparingView(this);
            Logger.Log("Ui Created", LogLevel.Standard);
        }

        /// <summary>
        /// Forwards subscriptions straight to the controller, so a handler added here stays
        /// attached to the controller after its view is replaced.
        /// </summary>
        public event EventHandler<Controller.ProgressEvent> ProgressEvent
        {
            add
            {
                this.controller.Progress += value;
            }
            remove
            {
                this.controller.Progress -= value;
            }
        }

        public string LogPathWix
        {
            get { return this.controller.LogPathWiX; }
        }

        public string LogPathMsi
        {
            get { return this.controller.LogPathMsi; }
        }

        public string InstallerVersion
        {
            get { return this.controller.InstallerVersion; }
        }

        public string BundleName
        {
            get { return this.controller.BundleName; }
        }

        public int OsBuildNumber
        {
            get { return this.controller.OsBuildNumber; }
        }

        /// <summary>
        /// Handle the ChangeView controller event
        /// </summary>
        /// <param name="sender">BootstrapperUiController object which emits the event</param>
        /// <param name="e">ChangeViewEvent object which contains information about the bootstrapper state</param>
        private void ChangeView(object sender, ChangeViewEvent e)
        {
            Logger.Log($"Ui: ChangeView, Phase: { e.State.CurrentBootstrapperPhase }, Action: { e.State.Action }, Present: { e.State.Present }, Msg: { e.State.Message }", LogLevel.Standard);
            Visibility visibility = Visibility.Visible;

            switch (e.State.CurrentBootstrapperPhase)
            {
                // In Uninitialized and Detection the preparing page is shown only for Install;
                // other actions keep the current page.
                case BootstrapperPhase.Uninitialized:
                    if (e.State.Action == LaunchAction.Install)
                    {
                        this.ContentArea.Content = new PreparingView(this);
                    }

                    break;
                case BootstrapperPhase.Detection:
                    if (e.State.Action == LaunchAction.Install)
                    {
                        this.ContentArea.Content = new PreparingView(this);
                    }

                    break;
                case BootstrapperPhase.Preparing:
                    this.ContentArea.Content = new PreparingView(this);
                    break;
                case BootstrapperPhase.ShowPrerequisite:
                    this.ContentArea.Content = new PrerequisiteView(this, e.State);
                    break;
                case BootstrapperPhase.Present:
                    this.ContentArea.Content = new PresentView(this);
                    break;
                case BootstrapperPhase.Confirm:
                    this.ContentArea.Content = new ConfirmationView(this, e.State);
                    break;
                case BootstrapperPhase.InstallPrerequisite:
                    this.ContentArea.Content = new ProgressView(this, e.State);
                    break;
                // Both install outcomes hide the window without replacing its content.
                case BootstrapperPhase.InstallShowSummary:
                    visibility = Visibility.Hidden;
                    break;
                case BootstrapperPhase.InstallNoSummary:
                    visibility = Visibility.Hidden;
                    break;
                // Errors hide the window only for Install; other actions stay visible and keep the
                // current page.
                case BootstrapperPhase.Error:
                    if (e.State.Action == LaunchAction.Install)
                    {
                        visibility = Visibility.Hidden;
                    }

                    break;
                case BootstrapperPhase.ErrorNoSummary:
                    if (e.State.Action == LaunchAction.Install)
                    {
                        visibility = Visibility.Hidden;
                    }

                    break;
                case BootstrapperPhase.Uninstall:
                    this.ContentArea.Content = new ProgressView(this, e.State);
                    break;
                case BootstrapperPhase.Repair:
                    this.ContentArea.Content = new ProgressView(this, e.State);
                    break;
                case BootstrapperPhase.Summary:
                    this.ContentArea.Content = new SummaryView(this, e.State);
                    break;
                case BootstrapperPhase.ExitMessage:
                    // Modal, so the loop shutdown below waits until the user dismisses the
                    // message.
                    MessageBox.Show(this, e.State.ExitMessage, this.Title);
                    visibility = Visibility.Hidden;
                    this.ContentArea.Content = null;
                    // Ends Dispatcher.Run in the adapter, which then closes this window and quits
                    // the engine.
                    BootstrapperAdapter.Dispatcher.InvokeShutdown();
                    break;
                case BootstrapperPhase.Quit:
                    visibility = Visibility.Hidden;
                    this.ContentArea.Content = null;
                    break;
            }

            // Focus is given only when the window stays visible, before it is applied below.
            if (visibility == Visibility.Visible)
            {
                this.Focus();
            }

            this.Visibility = visibility;
        }

        /// <summary>
        /// Handle the Button.Click event of the close button
        /// </summary>
        /// <param name="sender">WPF controll object which emits the event</param>
        /// <param name="e">Container for event data</param>
        internal void Button_Click_Close(object sender, System.Windows.RoutedEventArgs e)
        {
            this.controller.Close(false);
        }

        /// <summary>
        /// Lets the summary page pass whether logs should be shown; the other close paths always
        /// pass false.
        /// </summary>
        internal void Button_Click_Close(bool s)
        {
            this.controller.Close(s);
        }

        /// <summary>
        /// Handle the Button.Click event of the next button
        /// </summary>
        /// <param name="sender">WPF controll object which emits the event</param>
        /// <param name="e">Container for event data</param>
        internal void Button_Click_Next(object sender, System.Windows.RoutedEventArgs e)
        {
            this.controller.Install();
        }

        /// <summary>
        /// Handle the Button.Click event of the cancel button
        /// </summary>
        /// <param name="sender">WPF controll object which emits the event</param>
        /// <param name="e">Container for event data</param>
        internal void Button_Click_Cancel(object sender, System.Windows.RoutedEventArgs e)
        {
            this.controller.Close(false);
        }

        /// <summary>
        /// Handle the Button.Click event of the repair button
        /// </summary>
        /// <param name="sender">WPF controll object which emits the event</param>
        /// <param name="e">Container for event data</param>
        internal void Button_Click_Repair(object sender, System.Windows.RoutedEventArgs e)
        {
            this.controller.Repair();
        }

        /// <summary>
        /// Handle the Button.Click event of the uninstall button
        /// </summary>
        /// <param name="sender">WPF controll object which emits the event</param>
        /// <param name="e">Container for event data</param>
        internal void Button_Click_Uninstall(object sender, System.Windows.RoutedEventArgs e)
        {
            this.controller.Uninstall();
        }

        /// <summary>
        /// Handle the Button.Click event of the back button
        /// </summary>
        /// <param name="sender">WPF controll object which emits the event</param>
        /// <param name="e">Container for event data</param>
        internal void Button_Click_Back(object sender, System.Windows.RoutedEventArgs e)
        {
            this.controller.BackToInitState();
        }

        /// <summary>
        /// Handle the Button.Click event of the confirm button
        /// </summary>
        /// <param name="sender">WPF controll object which emits the event</param>
        /// <param name="e">Container for event data</param>
        internal void Button_Click_Confirm(object sender, System.Windows.RoutedEventArgs e)
        {
            this.controller.Confirm();
        }
    }
}
