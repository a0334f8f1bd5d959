/*
 * When HighDpiSupport.ForceDpiUnaware is true, adds the ForceDpiUnaware switch to the command line
 * of each child process CEF launches. The other constants only name switch strings.
 */
using Elteno.Dxp.Cef;
using Xilium.CefGlue;

namespace Elteno.Dxp.Cef
{
    internal sealed class BrowserProcessHandler : CefBrowserProcessHandler
    {
        public const string ForceDpiUnaware = "--sf-force-dpi-unaware";
        public const string TestRuntimeStart = "--sf-test-runtime-start";
        public const string TestRuntimeStartAppData = "--sf-app-data-folder";

        protected override void OnBeforeChildProcessLaunch(CefCommandLine commandLine)
        {
            // The base handler runs first, and the switch is then appended to the command line it
            // has already prepared.
            base.OnBeforeChildProcessLaunch(commandLine);

            // Workaround for Windows 7.
            if (HighDpiSupport.ForceDpiUnaware == true)
            {
                commandLine.AppendSwitch(BrowserProcessHandler.ForceDpiUnaware);
            }
        }
    }
}
