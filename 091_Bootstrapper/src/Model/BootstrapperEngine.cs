using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Interop;
using System.Xml;
using Microsoft.Tools.WindowsInstallerXml.Bootstrapper;

namespace Bootstrapper.Model
{
    /// <summary>
    /// Provides methods to access different aspects of and commands to the WixBootstrapper user model. 
    /// </summary>
    public class BootstrapperUiEngine
    {
        public BootstrapperApplication BootstrapperApplication { get; private set; }  // The WixBootStrapperApplication
        
        public string MainPackage { get; set; } // Path to the main payload
        public List<string> MsiFailPanel { get; set; }  // Payloads that should show the error page upon failure

        public int OsBuildNumber { get; private set; } // current windows build number
        
        private nint hwnd;  // Handle to the bootstapper ui
        private readonly XmlDocument bootstrapperApplicationData;   // Contains strings provided by the vendor (currently the bootstrapperApplicationData.xml file)

        public BootstrapperUiEngine(BootstrapperApplication ba)
        {
            BootstrapperApplication = ba;
            try
            {
                MainPackage = BootstrapperApplication.Engine.StringVariables["MainPackage"];
                MsiFailPanel = new List<string>();
                // Each comma-separated entry is added as is. Empty entries, surrounding spaces and
                // duplicates are kept.
                foreach (string msi in BootstrapperApplication.Engine.StringVariables["MsiFailPanel"].Split(','))
                {
                    MsiFailPanel.Add(msi);
                }
            }
            catch (Exception)
            {
                // The engine quits with 9999 and the dispatcher is asked to shut down, but the
                // rest of this constructor still runs.
                Logger.Log("Missing \"MainPackage\" or \"MsiFailPanel\" variable");
                Logger.Log("Shutting down");
                BootstrapperApplication.Engine.Quit(9999);
                BootstrapperAdapter.Dispatcher.InvokeShutdown();
            }
            bootstrapperApplicationData = new XmlDocument();
            try
            {
                // The file is looked for next to the executing assembly, not in the current
                // directory.
                bootstrapperApplicationData.Load(Path.Combine(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), "BootstrapperApplicationData.xml"));
            }
            catch (Exception)
            {
                // This means that either no such file existed or the contents of the file was invalid for some reason
                bootstrapperApplicationData = null;
            }
            try
            {
                OsBuildNumber = Environment.OSVersion.Version.Build;
            }
            catch (Exception)
            {
                // This should be very unlikely, but might as well try and handle
                Logger.Log("Could not identify OS version, assuming default value");
                // -1 is below every real build number, so any "build >= N" check fails when the
                // version is unknown.
                OsBuildNumber = -1;
            }
        }

        /// <summary>
        /// Returns a display name or string for the provided id.
        /// </summary>
        /// <param name="id">The id of the display name or string.</param>
        /// <returns>The display name or string for the provided id.</returns>
        public string GetDisplayName(string id)
        {
            if (bootstrapperApplicationData != null)
            {
                XmlNamespaceManager xmlNamespaceManager = new XmlNamespaceManager(bootstrapperApplicationData.NameTable);
                // The prefix is needed because XPath cannot match default-namespaced elements
                // without one.
                xmlNamespaceManager.AddNamespace("x", "http://schemas.microsoft.com/wix/2010/BootstrapperApplicationData");

                // This selects the DisplayName attribute of the WixPackageProperties entry whose
                // Package equals id.
                XmlNode xmlNode = bootstrapperApplicationData.SelectSingleNode("/x:BootstrapperApplicationData/x:WixPackageProperties[@Package='" + id + "']/@DisplayName", xmlNamespaceManager);
                if (xmlNode != null && xmlNode.Value != String.Empty)
                {
                    // A missing file, a missing entry or an empty DisplayName all fall through to
                    // returning id itself.
                    return xmlNode.Value;
                }
            }
            // Return the package name if nothing else was provided
            return id;
        }
        /// <returns>True if ui should be shown, false otherwise.</returns>
        public bool IsVisible()
        {
            // Both None and Embedded mean this UI has no window of its own. Any other display mode
            // shows it.
            if (BootstrapperApplication.Command.Display == Display.None || BootstrapperApplication.Command.Display == Display.Embedded)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Sets the ui handle
        /// This is needed to have a proper window owner
        /// which is used when running msi payloads
        /// </summary>
        /// <param name="view"></param>
        public void SetWindowHandle(Window view)
        {
            // WindowInteropHelper returns a zero handle until the window has been created, so call
            // this after it exists. Apply passes this handle to the engine.
            hwnd = new WindowInteropHelper(view).Handle;
        }
        /// <summary>
        /// Wrapper for bootstrapper.Engine.Plan()
        /// </summary>
        /// <param name="action">Action to be used with the Plan()-method.</param>
        public void Plan(LaunchAction action) => BootstrapperApplication.Engine.Plan(action);

        /// <summary>
        /// Wrapper for bootstrapper.Engine.Apply()
        /// </summary>
        public void Apply() => BootstrapperApplication.Engine.Apply(hwnd);

        /// <summary>
        /// Wrapper for bootstrapper.Engine.Detect()
        /// </summary>
        public void Detect() => BootstrapperApplication.Engine.Detect();

        /// <summary>
        /// Wrapper for BootstrapperApplication.Engine.StringVariables
        /// </summary>
        /// <param name="key">Key to value.</param>
        /// <param name="value">Value for key.</param>
        public void SetProperty(string key, string value) => BootstrapperApplication.Engine.StringVariables[key] = value;
        /// <summary>
        /// This parses the arguments again on every call.
        /// </summary>
        public CommandLineArguments GetCommandLineArguments()
        {
            return new CommandLineArguments(BootstrapperApplication.Command);
        }

        public Boolean HelpRequested()
        {
            return BootstrapperApplication.Command.Action == LaunchAction.Help;
        }

    }

    public class CommandLineArguments
    {
        public LaunchAction GetAction { get; private set; }
        public List<KeyValuePair<string, string>> CommandlineArgumentsList { get; private set; }
        public CommandLineArguments(Command command)
        {
            CommandlineArgumentsList = new List<KeyValuePair<string, string>>();
            GetAction = command.Action;
            Logger.Log("Successfully parsed action: " + GetAction.ToString(), LogLevel.Verbose);
            string[] args = command.GetCommandLineArgs();
            // The first group is greedy, so it takes everything up to the last '='. For example,
            // "A=B=C" gives key "A=B" and value "C".
            Regex rx = new Regex(@"^(.*)=(.*)$");
            foreach (var arg in args)
            {
                var match = rx.Match(arg);
                // Arguments without '=', or with an empty key or value such as "A=", are logged
                // and skipped. Duplicate keys are all kept, in order.
                if (match.Success && match.Groups[1].ToString() != String.Empty && match.Groups[2].ToString() != String.Empty)
                {
                    CommandlineArgumentsList.Add(new KeyValuePair<string, string>(match.Groups[1].ToString(), match.Groups[2].ToString()));
                    Logger.Log("Successfully parsed: " + arg, LogLevel.Verbose);
                }
                else
                {
                    Logger.Log("Could not parse: " + arg, LogLevel.Standard);
                    Logger.Log("Skipping: " + arg, LogLevel.Standard);
                }
            }
        }
    }

    public static class Logger
    {
        public static BootstrapperApplication BootstrapperApplication { get; set; }
        /// <summary>
        /// BootstrapperApplication must be assigned before the first call, or this throws. The
        /// engine constructor already logs.
        /// </summary>
        public static void Log(string m, LogLevel lv = LogLevel.Standard)
        {
            BootstrapperApplication.Engine.Log(lv, "Elteno: " + m);
        }
    }
}
