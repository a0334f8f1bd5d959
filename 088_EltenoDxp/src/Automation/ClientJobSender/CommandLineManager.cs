using System;
using System.IO;
using System.Reflection;
using System.Xml;
using Elteno.Dxp.Automation.ClientJobSender.Properties;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Automation.ClientJobSender
{
    /// <summary>
    /// Handles command line parameters.
    /// </summary>
    class CommandLineManager
    {
        /// <summary>
        /// Private constructor: instances come only from ParseAndLoadImpl, which fills the
        /// properties.
        /// </summary>
        CommandLineManager() { }

        const string ExampleServer = @"http://EltenoServer:8080/";
        const string ExamplePath = "C:\\Path\\jobfile.xml";
        const string ExampleLibraryPath = @"/Jobs/My Job";
        const string ExampleLibraryId = @"038e181b-d05d-4f3f-9ef7-aef52c96f04b";
        const string AsyncText = "async";
        const string EncryptPasswordText = "encryptPassword";
        const string EncryptWithUserScopeText = "encryptWithUserScope";
        const string WaitBeforeExitText = "waitBeforeExit";
        const string UseLibraryPathText = "useLibraryPath";
        const string UseLibraryIdText = "useLibraryId";

        /// <summary>
        /// Gets the contents of the file, possibly empty if unable to open the file.
        /// </summary>
        public string JobFileContent { get; private set; }
        /// <summary>
        /// Gets the path for the job file.
        /// </summary>
        public string JobFilePath { get; private set; }
        /// <summary>
        /// Gets the URL for the server.
        /// </summary>
        public string ServerUrl { get; private set; }
        /// <summary>
        /// Gets if this should be an aync call or not.
        /// </summary>
        /// <value>
        ///     <c>true</c> if [make call asynchronous]; otherwise, <c>false</c>.
        /// </value>
        public bool MakeCallAsynchronous { get; private set; }
        /// <summary>
        /// Returns true if we are ready to execute. False if something wsa wrong on the command line.
        /// </summary>
        public bool IsValid { get; private set; }

        /// <summary>
        /// Gets if this application should wait for a key before it exits.
        /// </summary>
        /// <value>
        /// <c>true</c> if [wait before exit]; otherwise, <c>false</c>.
        /// </value>
        public bool WaitBeforeExit { get; private set; }

        /// <summary>
        /// Gets a value indicating whether we should use the library path for the requrest instead of the loaded file.
        /// </summary>
        /// <value>
        /// <c>true</c> if [use library path]; otherwise, <c>false</c>.
        /// </value>
        public bool UseLibraryPath { get; private set; }


        /// <summary>
        /// Gets a value indicating whether we should use the library id for the requrest instead of the loaded file.
        /// </summary>
        /// <value>
        /// <c>true</c> if [use library id]; otherwise, <c>false</c>.
        /// </value>
        public bool UseLibraryId { get; private set; }

        /// <summary>
        /// Gets a value indicating whether we are in password encryption mode.
        /// </summary>
        /// <value>
        /// <c>true</c> if [encrypt password]; otherwise, <c>false</c>.
        /// </value>
        public bool EncryptPassword { get; private set; }

        /// <summary>
        /// Gets a value indicating whether we are in password encryption mode, using the user as entropy.
        /// </summary>
        /// <value>
        /// <c>true</c> if [encrypt password] using windows user for entropy; otherwise, <c>false</c>.
        /// </value>
        public bool EncryptPasswordWithUserScope { get; private set; }
         
        /// <summary>
        /// Parses the arguments and prints usage and examples to the console whenever the result is
        /// not valid, including after a help flag.
        /// </summary>
        public static CommandLineManager ParseAndLoad(string[] args)
        {
            CommandLineManager result = ParseAndLoadImpl(args);
            if (result.IsValid == false)
            {
                Logger.Console(string.Empty, Logger.Level.Info);
                Logger.Console(Resources.CmdUsage, Logger.Level.Info);
                string appname = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
                Logger.Console("{0} <serverUrl> <jobFilePath|jobLibraryPath|jobLibraryId> [-{1}|-{2}] [-{3}]", appname, UseLibraryPathText, UseLibraryIdText, AsyncText);
                Logger.Console(string.Empty, Logger.Level.Info);
                Logger.Console(Resources.CmdUsageExampleText, Logger.Level.Info);
                Logger.Console("{0} \"{1}\" \"{2}\"", appname, ExampleServer, ExamplePath);
                Logger.Console(string.Empty, Logger.Level.Info);
                Logger.Console(Resources.CmdUsageExampleTextLibraryPath, Logger.Level.Info);
                Logger.Console("{0} \"{1}\" \"{2}\" -{3}", appname, ExampleServer, ExampleLibraryPath, UseLibraryPathText);
                Logger.Console(string.Empty, Logger.Level.Info);
                Logger.Console(Resources.CmdUsageExampleTextLibraryId, Logger.Level.Info);
                Logger.Console("{0} \"{1}\" \"{2}\" -{3}", appname, ExampleServer, ExampleLibraryId, UseLibraryIdText);
                Logger.Console(string.Empty, Logger.Level.Info);
                Logger.Console(Resources.CmdUsageExampleTextAsync, Logger.Level.Info);
                Logger.Console("{0} \"{1}\" \"{2}\" -{3}", appname, ExampleServer, ExamplePath, AsyncText);
                Logger.Console(string.Empty, Logger.Level.Info);
                Logger.Console(Resources.CmdUsageExampleTextEncrypt, Logger.Level.Info);
                Logger.Console("{0} {1} [-{2}]", appname, EncryptPasswordText, EncryptWithUserScopeText);
            }

            return result;
        }

        /// <summary>
        /// Returns with IsValid false on any problem, often after logging an error; the caller
        /// decides what to do next.
        /// </summary>
        public static CommandLineManager ParseAndLoadImpl(string[] args)
        {
            CommandLineManager cmd = new CommandLineManager();

            if (args.Length == 0)
            {
                // The numbers passed with the message are the given count and the 2 to 4 accepted
                // arguments.
                Logger.Console(Global.FormatInvariant(Resources.CmdWrongNumberOfParameters, args.Length, 2, 4), Logger.Level.Error);
                return cmd;
            }

            // Help is only recognised as the first argument; it returns an invalid result so usage
            // gets printed.
            if (MatchFlag("?", args[0]) || MatchFlag("h", args[0]) || MatchFlag("help", args[0]))
            {
                return cmd;
            }

            // Encryption mode needs no server or job, so it is handled before the argument count
            // check; the remaining arguments are scanned only for its two flags.
            if (MatchFlagAndSet(EncryptPasswordText, args[0], () => { cmd.EncryptPassword = true; }))
            {
                for (int i = 1; i < args.Length; i++)
                {
                    // Unrecognised arguments in encryption mode are silently ignored.
                    MatchFlagAndSet(EncryptWithUserScopeText, args[i], () => { cmd.EncryptPasswordWithUserScope = true; });
                    MatchFlagAndSet(WaitBeforeExitText, args[i], () => { cmd.WaitBeforeExit = true; });
                }
                cmd.IsValid = true;
                return cmd;
            }

            // Normal mode needs the server URL and job reference as the first two positional
            // arguments.
            if (args.Length < 2)
            {
                Logger.Console(Global.FormatInvariant(Resources.CmdWrongNumberOfParameters, args.Length, 2, 4), Logger.Level.Error);
                return cmd;
            }

            cmd.ServerUrl = args[0];
            cmd.JobFilePath = args[1];


            // Options start at the third argument; the first unknown one stops parsing and leaves
            // the result invalid.
            for (int i = 2; i < args.Length; i++)
            {
                //loop all extra arguments
                if (MatchFlagAndSet(AsyncText, args[i], () => { cmd.MakeCallAsynchronous = true; })
                    || MatchFlagAndSet(WaitBeforeExitText, args[i], () => { cmd.WaitBeforeExit = true; })
                    || MatchFlagAndSet(UseLibraryPathText, args[i], () => { cmd.UseLibraryPath = true; })
                    || MatchFlagAndSet(UseLibraryIdText, args[i], () => { cmd.UseLibraryId = true; }))
                {
                    continue;
                }
                //arg not know
                Logger.Console(Global.FormatInvariant(Resources.CmdUnknownParameter, Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location), args[i]), Logger.Level.Error);
                return cmd;
            }

            //test url
            if (!ValidateUrl(cmd.ServerUrl))
            {
                return cmd;
            }

            //test that a path or id was given
            if (string.IsNullOrWhiteSpace(cmd.JobFilePath))
            {
                Logger.Console(cmd.UseLibraryId ? Resources.CmdErrorLibraryIdEmpty : Resources.CmdErrorPathEmpty, Logger.Level.Error);
                return cmd;
            }

            //load file if local. If we are using the library path the file will be ignored
            if (cmd.UseLibraryPath || cmd.UseLibraryId)
            {
                cmd.JobFileContent = string.Empty;
            }
            else
            {
                string contents;
                if (!LoadAndValidateJobFile(cmd.JobFilePath, out contents))
                {
                    Logger.Console(Global.FormatInvariant(Resources.CmdErrorLocalFileNotLoaded, cmd.JobFilePath), Logger.Level.Error);
                    return cmd;
                }
                cmd.JobFileContent = contents;
            }

            cmd.IsValid = true;
            return cmd;
        }



        /// <summary>
        /// Checks if the flag matches the given argument and performs an action if it is a match.
        /// </summary>
        /// <param name="flagToCheck">The flag to check.</param>
        /// <param name="param">The param.</param>
        /// <param name="action">The action.</param>
        /// <returns>True if the flag matches and the action was run.</returns>
        static bool MatchFlagAndSet(string flagToCheck, string param, Action action)
        {
            Global.ValidateArgumentNotNull(nameof(flagToCheck), flagToCheck);
            Global.ValidateArgumentNotNull(nameof(action), action);

            if (MatchFlag(flagToCheck, param))
            {
                action.Invoke();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Checks if a parameter matches the given flag. Flags are case insensitive.
        /// </summary>
        /// <param name="flagToCheck">The flag to check.</param>
        /// <param name="param">The param.</param>
        /// <returns>True if match.</returns>
        static bool MatchFlag(string flagToCheck, string param)
        {
            Global.ValidateArgumentNotNull(nameof(flagToCheck), flagToCheck);

            // A flag matches with a "-" or "/" prefix or bare, ignoring case; for example
            // "-ASYNC", "/async" and "async" all match AsyncText.
            return
                ("-" + flagToCheck).Equals(param, StringComparison.OrdinalIgnoreCase) ||
                ("/" + flagToCheck).Equals(param, StringComparison.OrdinalIgnoreCase) ||
                flagToCheck.Equals(param, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns false both for a missing file and for a file that fails to parse; contents stay
        /// null in both cases.
        /// </summary>
        static bool LoadAndValidateJobFile(string jobFile, out string jobFileContents)
        {
            Global.ValidateArgumentNotNullOrEmptyString(nameof(jobFile), jobFile);
            jobFileContents = null;
            if (!File.Exists(jobFile))
            {
                Logger.Console(Global.FormatInvariant(Resources.CmdJobFileNotFound, jobFile), Logger.Level.Error);
            }
            else
            {
                try
                {
                    // Parsing the file checks it is well-formed XML before its text is sent.
                    XmlDocument doc = SafeXmlHelper.LoadXmlDocument(jobFile);
                    jobFileContents = GetXmlFileContents(doc);
                    return true;
                }
                catch (Exception e)
                {
                    Logger.Console(Global.FormatInvariant(Resources.CmdCouldNotLoadJobFile, jobFile), Logger.Level.Error);
                    Logger.Console(e.ToString(), Logger.Level.Error);
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes the node back out as UTF-16 text without indentation and without the XML
        /// declaration.
        /// </summary>
        static string GetXmlFileContents(XmlNode doc)
        {
            Global.ValidateArgumentNotNull(nameof(doc), doc);
            string fileContent;
            //get contents and remove encoding tag
            using (MemoryStream ms = new MemoryStream())
            {
                XmlWriterSettings xws = new XmlWriterSettings { Indent = false };
                // No byte order mark is emitted, so the decoded string does not start with a BOM
                // character.
                System.Text.UnicodeEncoding unicodeEncoding = new System.Text.UnicodeEncoding(false, false);
                xws.Encoding = unicodeEncoding;
                xws.OmitXmlDeclaration = true;
                using (XmlWriter wtr = XmlWriter.Create(ms, xws))
                {
                    doc.WriteTo(wtr);
                }
                // GetBuffer returns the whole internal buffer, which can be longer than the data;
                // only Length bytes are decoded.
                byte[] bytes = ms.GetBuffer();
                int len = (int)ms.Length;
                fileContent = xws.Encoding.GetString(bytes, 0, len);
            }
            return fileContent;
        }

        /// <summary>
        /// Validates the URL and prints error message if wrong.
        /// </summary>
        /// <param name="url">The URL.</param>
        /// <returns>True if URL is valid.</returns>
        static bool ValidateUrl(string url)
        {
            try
            {
                // Only absolute http and https URLs are accepted; a relative string makes the Uri
                // constructor throw.
                Uri uri = new Uri(url, UriKind.Absolute);
                if (uri.Scheme == Uri.UriSchemeHttp || uri.Scheme == Uri.UriSchemeHttps)
                    return true;
                Logger.Console(Global.FormatInvariant(Resources.CmdUnknownUrlScheme, url, uri.Scheme), Logger.Level.Error);
            }
            catch (Exception exc)
            {
                Logger.Console(Global.FormatInvariant(Resources.CmdIncorrectServerUrl, url), Logger.Level.Error);
                Logger.Console(exc.ToString(), Logger.Level.Error);
            }
            return false;
        }
    }
}
