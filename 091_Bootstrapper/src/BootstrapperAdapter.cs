/*
 * Runs the installer's user experience on top of the Burn engine. Run sets up logging and captures
 * the current thread's dispatcher in the static Dispatcher. It then builds the model and either
 * shows a help box or calls RunBootstrapper. RunBootstrapper creates the controller and, only when
 * the model says the UI is visible, the main window. It starts Detect and blocks in Dispatcher.Run
 * until something calls InvokeShutdown. The exit code is read from the controller state after that
 * loop ends and is handed to Engine.Quit.
 */
using Bootstrapper.Controller;
using Bootstrapper.Model;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Bootstrapper
{
    /// <summary>
    /// Bootstrapper which implements the Burn Managed Bootstrapper Application API
    /// </summary>
    /// <see cref="https://wixtoolset.org/documentation/manual/v3/bootstrapper/"/>
    /// <see cref="https://wixtoolset.org/documentation/manual/v3/howtos/bootstrapper/custom_bootstrapperapplication/"/>
    public class BootstrapperAdapter : Microsoft.Tools.WindowsInstallerXml.Bootstrapper.BootstrapperApplication
    {
        /// <summary>
        /// Assigned in Run before RunBootstrapper reads it.
        /// </summary>
        private BootstrapperUiEngine model;
        /// <summary>
        /// Static so the main window can end the loop through
        /// BootstrapperAdapter.Dispatcher.InvokeShutdown.
        /// </summary>
        public static Dispatcher Dispatcher { get; set; }

        /// <summary>
        /// Bootstrapper starting point
        /// </summary>
        protected override void Run()
        {
            Logger.BootstrapperApplication = this;
            Logger.Log("Installer bootstrapper started", LogLevel.Standard);

            int exitCode = 0;
            Dispatcher = Dispatcher.CurrentDispatcher;
            model = new BootstrapperUiEngine(this);

            if (model.HelpRequested())
            {
                Logger.Log("Showing help", LogLevel.Verbose);
                MessageBox.Show(Regex.Unescape(Resources.Resources.HelpContent), Resources.Resources.HelpCaption);
            }
            else
            {
                // The help path leaves exitCode at 0.
                exitCode = RunBootstrapper();
            }

            Logger.Log("Installer Bootstrapper stopped", LogLevel.Standard);
            Engine.Quit(exitCode);
        }

        private int RunBootstrapper()
        {
            var controller = new BootstrapperUiController(model);
            Bootstrapper.View.BootstrapperMainUi ui = null;

            if (model.IsVisible())
            {
                ui = new Bootstrapper.View.BootstrapperMainUi(controller);
                // The msi packages that Apply runs are owned by this window, once it exists.
                ui.SourceInitialized += (sender, args) => model.SetWindowHandle(ui);
                Logger.Log("Running normal mode", LogLevel.Standard);
            }
            else
            {
                Logger.Log("Running silent mode", LogLevel.Standard);
            }

            Logger.Log("Starting Detect", LogLevel.Standard);
            Engine.Detect();

            // Blocks this thread until InvokeShutdown is called; everything after it runs only
            // once the loop has stopped.
            Dispatcher.Run();

            // ui is null in silent mode. Closing raises the window's Closed handler, which also
            // calls controller.Close(false).
            ui?.Close();

            return controller.GetBootstrapperState().LatestExitCode;
        }
    }
}
