/*
 * Acts as the CEF application object: it hands CEF one browser-process handler and one
 * render-process handler, and it adds configured switches to the main process command line before
 * Chromium reads it. Both handlers are created once in the constructor, and every later request
 * returns that same instance. The switches come from RuntimeOptions.CommandLineSwitches.
 */
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    internal sealed class App : CefApp
    {
        private readonly BrowserProcessHandler browserProcessHandler;
        private readonly RenderProcessHandler renderProcessHandler;

        public App()
        {
            this.browserProcessHandler = new BrowserProcessHandler();
            this.renderProcessHandler = new RenderProcessHandler();
        }

        protected override CefBrowserProcessHandler GetBrowserProcessHandler()
        {
            return this.browserProcessHandler;
        }

        protected override CefRenderProcessHandler GetRenderProcessHandler()
        {
            return this.renderProcessHandler;
        }

        protected override void OnBeforeCommandLineProcessing(string processType, CefCommandLine commandLine)
        {
            base.OnBeforeCommandLineProcessing(processType, commandLine);

            // An empty process type marks the main browser process, so the switches are added
            // there only and not again for each child process.
            if (string.IsNullOrEmpty(processType))
            {
                RuntimeOptions.DebugLog(() => $"Appending command line switches: {RuntimeOptions.CommandLineSwitches}");

                foreach (var commandLineSwitch in RuntimeOptions.CommandLineSwitches)
                {
                    // An empty value adds a bare flag, such as "name" rather than "name=".
                    if (string.IsNullOrEmpty(commandLineSwitch.Value))
                    {
                        commandLine.AppendSwitch(commandLineSwitch.Key);
                    }
                    else
                    {
                        commandLine.AppendSwitch(commandLineSwitch.Key, commandLineSwitch.Value);
                    }
                }
            }
        }
    }
}
