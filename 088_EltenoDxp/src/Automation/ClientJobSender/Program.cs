/*
 * Entry point of the command-line client. It sets up logging next to the executable, checks the
 * installed .NET release, parses the command line, and then either encrypts a password or runs a
 * job through JobExecutionHandler. Any exception escaping these steps becomes
 * ClientExecutionError. The ExitCode value is returned as the process exit code.
 */
namespace Elteno.Dxp.Automation.ClientJobSender
{
    using Elteno.Dxp.Automation.ClientJobSender.Properties;
    using Elteno.Dxp.Internal.Diagnostics;
    using System;
    using System.IO;
    using System.Reflection;

    internal class Program
    {
        /// <summary>
        /// Lower bound compared with SystemInformation.GetNetRelease; a lower value makes
        /// CheckDotNetVersion throw.
        /// </summary>
        private const int Net48Release = 528040;

        public static int Main(string[] args)
        {
            bool waitForKey = false;
            // Stays CommandLineParameterError unless a branch below sets another code.
            ExitCode exitCode = ExitCode.CommandLineParameterError;

            try
            {
                var applicationPath = Assembly.GetExecutingAssembly().Location;
                applicationPath = Path.GetFullPath(applicationPath);

                //General setup
                Logger.ConsoleOnly(Path.GetFileName(Assembly.GetExecutingAssembly().Location) + " - " + VersionInfo.ProductBuildVersion);
                Logger.ConsoleOnly("Log: " + applicationPath + ".log");
                // The log file is the full assembly path with .log appended. The level comes from
                // the app config and defaults to Info.
                Logger.Initialize(applicationPath + ".log", Settings.ParseEnum<Logger.Level>(Settings.GetAppConfigSetting("Elteno.Logging.Level", Logger.Level.Info.ToString()), "Elteno.Logging.Level"));
                CheckDotNetVersion();
                // Braces are doubled because Info treats the text as a format string. An argument
                // such as {x} would otherwise make string.Format throw.
                Logger.Info("Program", "Starting application using command line: " + string.Join(" ", args).Replace("{", "{{").Replace("}", "}}"));
                Logger.Info("Program", "Environment: " + SystemInformation.GetProcessEnvironmentLogString());

                // Create main object for validating command line parameters
                CommandLineManager cmd = CommandLineManager.ParseAndLoad(args);
                // Set only after parsing succeeds, so an exception earlier in setup exits without
                // waiting for a key.
                waitForKey = cmd.WaitBeforeExit;

                if (cmd.IsValid)
                {
                    if (cmd.EncryptPassword)
                    {
                        exitCode = Settings.EncryptPassword(cmd);
                    }
                    else if (cmd.IsValid)
                    {
                        Logger.Debug("Program", "Creating application.");
                        exitCode = JobExecutionHandler.Run(cmd);
                    }
                }
                else
                {
                    exitCode = ExitCode.CommandLineParameterError;
                }
            }
            catch (Exception ex)
            {
                Logger.ConsoleOnly(Resources.UnhandledExceptionInClient);
                Logger.ConsoleOnly(ex.ToString());
                Logger.Error("Program", Resources.UnhandledExceptionInClient, ex);
                exitCode = ExitCode.ClientExecutionError;
            }

            Logger.Debug("Program", "Application exit {0}.", exitCode);
            // When Debug is enabled, two nearly empty entries follow the exit entry and separate
            // runs in the log file.
            Logger.Debug(string.Empty, string.Empty);
            Logger.Debug(string.Empty, string.Empty);

            if (waitForKey)
            {
                Console.WriteLine();
                Console.WriteLine();
                Console.WriteLine();
                Logger.ConsoleOnly(Resources.FinishedPressAnyKey);
                Console.ReadKey();
            }

            // Success is 0 and the errors are 1 to 3, as declared in ExitCode.
            return (int)exitCode;
        }

        /// <summary>
        /// The job is done!
        /// These exit codes are expected from calling batch process
        /// </summary>
        internal enum ExitCode
        {
            NotSet = 42,
            Success = 0, // Always zero to indicate success
            CommandLineParameterError = 1,
            ServerExecutionError = 2,
            ClientExecutionError = 3
        }

        /// <summary>
        /// Throws before the command line is parsed, and Main's catch turns the exception into
        /// ClientExecutionError.
        /// </summary>
        private static void CheckDotNetVersion()
        {
            if (SystemInformation.GetNetRelease() < Net48Release)
            {
                throw new SystemException("The application require .NET 4.8. Install Microsoft .NET Framework 4.8 and try again. Current .NET version: " + SystemInformation.GetNetVersion());
            }
        }
    }
}
