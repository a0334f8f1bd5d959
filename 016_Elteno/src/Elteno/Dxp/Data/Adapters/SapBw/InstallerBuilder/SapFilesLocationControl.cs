/*
 * Lets the user pick the package in nwRfcSdkSarTextBox and, for .SAR packages, the tool in
 * sapCarTextBox that can unpack it. Edits to either text box update UseSapcarUtilityProgram, which
 * enables the tool fields and, together with file existence checks, the second window button. On
 * forward navigation LeaveStep validates by starting external processes. A .SAR package goes
 * through ValidateSapCarExecutable and ValidateSarFile, which lists the archive and extracts
 * sapnwrfc.dll to read its version; any other package is extracted as a zip by ValidateZipFile.
 * Validation derives Model.DefaultProductVersion from the DLL, and only a successful forward move
 * stores the paths and IsNwRfcSdkSarFile; going back stores the paths without checking them.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder.Properties;

namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
	internal class SapFilesLocationControl : InstallerBuilderStep
	{
        /// <summary>
        /// Opened by HandleSapSupportLinkLabelLinkClicked; Resources.SapSupportPortal only supplies
        /// the text shown in the link label.
        /// </summary>
        private const string SapSupportPortalLink = "https://support.sap.com";
		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.TextBox nwRfcSdkSarTextBox;
		private System.Windows.Forms.Button nwRfcSdkSarBrowseButton;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.TextBox sapCarTextBox;
		private System.Windows.Forms.Button sapCarBrowseButton;
        private System.Windows.Forms.Panel topPanel;
        private System.Windows.Forms.LinkLabel sapSupportLinkLabel;
        private System.Windows.Forms.RichTextBox downloadHelpRichTextBox;
        private System.Windows.Forms.Label label3;
        /// <summary>
        /// Both dialogs only fill their text boxes; the TextChanged events that follow do the
        /// enabling work.
        /// </summary>
        private OpenFileDialog sapcarOpenFileDialog;
        private OpenFileDialog nwRfcSdkSarOpenFileDialog;

        internal SapFilesLocationControl(InstallerBuilderModel model)
            : base(model)
        {
            InitializeComponent();

            // The label's designer text is a format string whose {0} receives the portal name, and
            // the LinkArea is then narrowed to just that name.
            string text = Resources.SapSupportPortal;
            string s1 = string.Format(CultureInfo.CurrentCulture, this.sapSupportLinkLabel.Text, text);
            this.sapSupportLinkLabel.Text = s1;

            int startIndex = s1.IndexOf(text, StringComparison.CurrentCulture);
            // A result of 0 (name at the very start) or -1 (not found) keeps the label's default
            // LinkArea.
            if (startIndex > 0)
            {
                this.sapSupportLinkLabel.LinkArea = new LinkArea(startIndex, text.Length);
            }

            // The designer RTF is split so the generated help goes just before its closing part:
            // for '...Intro\par }' the last \par is dropped and rtfEnd is ' }'; without any \par
            // only the final character, normally the closing brace, becomes rtfEnd.
            string rtf = this.downloadHelpRichTextBox.Rtf;
            int index = rtf.LastIndexOf(@"\par", StringComparison.Ordinal);
            string rtfStart;
            string rtfEnd;
            if (index < 0)
            {
                rtfStart = rtf.Substring(0, rtf.Length - 1);
                rtfEnd = rtf.Substring(rtf.Length - 1);
            }
            else
            {
                rtfStart = rtf.Substring(0, index);
                rtfEnd = rtf.Substring(index + 4);
            }
            // Builds two sections, each an underlined bold title, a description paragraph and
            // three bulleted items. Doubled braces are literal RTF braces escaped for
            // string.Format, and \pard resets the bullet indentation before the second section.
            string s2 = string.Format(CultureInfo.CurrentCulture,
                @"\ul\b\f0{0}\b0\ulnone\par
{1}\par
{{\pntext\f0\'B7}}{{\*\pn\pnlvlblt\pnf0\pnindent0{{\pntxtb\'B7}}}}\fi-180\li180 {2}\par
{{\pntext\f0\'B7}}{3}\par
{{\pntext\f0\'B7}}{4}\par
\pard
\par
\ul\b\f0{5}\b0\ulnone\par
{6}\par
{{\pntext\f0\'B7}}{{\*\pn\pnlvlblt\pnf0\pnindent0{{\pntxtb\'B7}}}}\fi-180\li180 {7}\par
{{\pntext\f0\'B7}}{8}\par
{{\pntext\f0\'B7}}{9}\par
",
                Resources.DownloadHelpNwRfcSdkTitle,
                Resources.DownloadHelpNwRfcSdkDescription,
                Resources.DownloadHelpNwRfcSdkListItem1,
                Resources.DownloadHelpNwRfcSdkListItem2,
                Resources.DownloadHelpNwRfcSdkListItem3,
                Resources.DownloadHelpSapcarTitle,
                Resources.DownloadHelpSapcarDescription,
                Resources.DownloadHelpSapcarListItem1,
                Resources.DownloadHelpSapcarListItem2,
                Resources.DownloadHelpSapcarListItem3);

            this.downloadHelpRichTextBox.Rtf = rtfStart + s2 + rtfEnd;
		}

        /// <summary>
        /// True when the package path ends in .SAR in any letter case, e.g. 'pkg.sar'; every other
        /// path, including empty text, takes the zip route.
        /// </summary>
        private bool UseSapcarUtilityProgram
        {
            get { return this.nwRfcSdkSarTextBox.Text.EndsWith(".SAR", true, CultureInfo.InvariantCulture); }
        }

        internal override void EnterStep()
        {
            // Setting the texts fires the TextChanged handlers, which run the same updates; the
            // explicit calls below still refresh the state when the text is unchanged and no event
            // fires.
            this.nwRfcSdkSarTextBox.Text = Model.NwRfcSdkFileName;
            this.sapCarTextBox.Text = Model.SapcarFileName;

            this.EnableOrDisableControls();
            this.EnableInstallerBuilderWindowButtons();
        }

        internal override bool LeaveStep(bool isBacking)
        {
            // Going back saves whatever was typed without validation, so the values survive a
            // later return to this step.
            if (isBacking)
            {
                Model.NwRfcSdkFileName = this.nwRfcSdkSarTextBox.Text;
                Model.SapcarFileName = this.sapCarTextBox.Text;
                return true;
            }

            // Both checks run before deciding, so the user sees every error at once; each check
            // may start external processes.
            if (this.UseSapcarUtilityProgram)
            {
                bool sapCarValid = ValidateSapCarExecutable();
                if (!sapCarValid)
                {
                    // Right-to-left layouts get mirrored message boxes; otherwise no options (0)
                    // are passed.
                    MessageBoxOptions messageBoxOptions = RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
                    MessageBox.Show(this, string.Format(CultureInfo.CurrentCulture, Resources.IllegalSapcarFileName, this.sapCarTextBox.Text), Resources.ErrorDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, messageBoxOptions);
                }

                bool sarFileValid = ValidateSarFile();
                if (!sarFileValid)
                {
                    MessageBoxOptions messageBoxOptions = RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
                    MessageBox.Show(this, string.Format(CultureInfo.CurrentCulture, Resources.IllegalSarFileName, this.nwRfcSdkSarTextBox.Text), Resources.ErrorDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, messageBoxOptions);
                }

                if (!(sapCarValid && sarFileValid))
                {
                    return false;
                }
            }
            else
            {
                // A blank package path passes ValidateZipFile, just as blank paths pass the .SAR
                // checks.
                if (!ValidateZipFile())
                {
                    MessageBoxOptions messageBoxOptions = RightToLeft == RightToLeft.Yes ? MessageBoxOptions.RtlReading | MessageBoxOptions.RightAlign : 0;
                    MessageBox.Show(this, string.Format(CultureInfo.CurrentCulture, Resources.IllegalZipFileName, this.nwRfcSdkSarTextBox.Text), Resources.ErrorDialogTitle, MessageBoxButtons.OK, MessageBoxIcon.Stop, MessageBoxDefaultButton.Button1, messageBoxOptions);
                    return false;
                }
            }

            // The model is written only after validation passes; IsNwRfcSdkSarFile records which
            // route was taken.
            Model.IsNwRfcSdkSarFile = this.UseSapcarUtilityProgram;
            Model.NwRfcSdkFileName = this.nwRfcSdkSarTextBox.Text;
            Model.SapcarFileName = this.sapCarTextBox.Text;
            return true;
        }

        /// <summary>
        /// Removes every file below dir, clearing ReadOnly first because FileInfo.Delete refuses
        /// read-only files; the directories themselves stay in place.
        /// </summary>
        private static void DeleteRecursively(DirectoryInfo dir)
        {
            foreach (DirectoryInfo subDir in dir.GetDirectories())
            {
                DeleteRecursively(subDir);
            }

            foreach (FileInfo file in dir.GetFiles())
            {
                if ((file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    file.Attributes = file.Attributes & ~FileAttributes.ReadOnly;
                }

                file.Delete();
            }
        }

        /// <summary>
        /// Only the package path decides whether the tool fields are usable.
        /// </summary>
        private void EnableOrDisableControls()
        {
            bool enable = this.UseSapcarUtilityProgram;
            this.sapCarTextBox.Enabled = enable;
            this.sapCarBrowseButton.Enabled = enable;
        }

        /// <summary>
        /// The second flag is true only when the package file exists and, for a .SAR package, the
        /// tool file exists as well; the first and third flags are always true.
        /// </summary>
        private void EnableInstallerBuilderWindowButtons()
        {
            bool enable;
            if (string.IsNullOrEmpty(this.nwRfcSdkSarTextBox.Text))
            {
                enable = false;
            }
            else
            {
                enable = new FileInfo(this.nwRfcSdkSarTextBox.Text).Exists;
                if (enable && this.UseSapcarUtilityProgram)
                {
                    if (string.IsNullOrEmpty(this.sapCarTextBox.Text))
                    {
                        enable = false;
                    }
                    else
                    {
                        enable = new FileInfo(this.sapCarTextBox.Text).Exists;
                    }
                }
            }
            RaiseChangeEnabledButtons(new EnableWindowButtons(true, enable, true));
        }

        /// <summary>
        /// Accepts the tool when cmd, running it with no arguments, exits with 0 and the output
        /// contains 'SAPCAR -x'. A blank path returns true without running anything.
        /// </summary>
        private bool ValidateSapCarExecutable()
        {
            if (string.IsNullOrWhiteSpace(this.sapCarTextBox.Text))
            {
                return true;
            }

            StringBuilder sb = new StringBuilder(1024);
            sb.Append(@"/C """).Append(this.sapCarTextBox.Text).Append('"');
            using (Process process = new Process
            {
                StartInfo =
                {
                    FileName = "cmd",
                    Arguments = sb.ToString(),
                    UseShellExecute = false,
                    CreateNoWindow = true,
                    RedirectStandardInput = true,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true,
                }
            })
            {
                // A failed start throws rather than returning false, and LeaveStep does not catch
                // it.
                if (!process.Start())
                {
                    throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ProcessDidNotStartExceptionMessage, sb));
                }

                // Standard output is read to the end before WaitForExit, so a full output pipe
                // cannot block the child while this thread waits.
                using (StreamReader reader = new StreamReader(process.StandardOutput.BaseStream))
                {
                    string output = reader.ReadToEnd();
                    process.WaitForExit();
                    return process.ExitCode == 0 && output.Contains("SAPCAR -x");
                }
            }
        }

        private bool ValidateZipFile()
        {
            if (string.IsNullOrWhiteSpace(this.nwRfcSdkSarTextBox.Text))
            {
                return true;
            }

            // Extracts into a temp folder named after the package without its extension, e.g.
            // ...\Temp\pkg for 'pkg.zip'. Files left from an earlier run are removed first so
            // extraction does not collide with them.
            DirectoryInfo directory = new DirectoryInfo(Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(this.nwRfcSdkSarTextBox.Text)));
            if (directory.Exists)
            {
                DeleteRecursively(directory);
            }

            directory.Create();
            try
            {
                ZipFile.ExtractToDirectory(this.nwRfcSdkSarTextBox.Text, directory.FullName);
            }
            catch (InvalidDataException)
            {
                return false;
            }
            FileInfo[] nwRfcSdkDllFiles = directory.GetFiles("sapnwrfc.dll", SearchOption.AllDirectories);
            // Exactly one sapnwrfc.dll anywhere in the extracted tree is required; none or several
            // fail validation.
            if (nwRfcSdkDllFiles.Length != 1)
            {
                return false;
            }

            FileVersionInfo nwRfcSdkVersionInfo = FileVersionInfo.GetVersionInfo(nwRfcSdkDllFiles[0].FullName);
            // Unlike the .SAR route, this overwrites DefaultProductVersion whenever a version can
            // be derived and leaves Model.ProductVersion alone.
            SetDefaultProductVersion(nwRfcSdkVersionInfo);
            return true;
        }

        private bool ValidateSarFile()
        {
            // Counts as valid, without running anything, when either path is blank.
            if (string.IsNullOrWhiteSpace(this.nwRfcSdkSarTextBox.Text) || string.IsNullOrWhiteSpace(this.sapCarTextBox.Text))
            {
                return true;
            }

            // A throwaway batch file changes to the package's folder, including its drive through
            // /D, and lists the archive with -tf. The finally block deletes it whatever happens.
            FileInfo file = new FileInfo(Path.ChangeExtension(Path.GetTempFileName(), ".bat"));
            try
            {
                using (StreamWriter sw = file.CreateText())
                {
                    FileInfo sapCarFile = new FileInfo(this.sapCarTextBox.Text);
                    FileInfo sapSarFile = new FileInfo(this.nwRfcSdkSarTextBox.Text);
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, @"CD /D ""{0}""", sapSarFile.DirectoryName));
                    sw.WriteLine(string.Format(CultureInfo.InvariantCulture, @"""{0}"" -tf ""{1}""", sapCarFile.FullName, sapSarFile.Name));
                    sw.Close();
                }

                // The batch's exit code is that of its last command, the listing.
                string arguments = @"/C """ + file.FullName + @"""";
                using (Process process = new Process
                {
                    StartInfo =
                    {
                        FileName = "cmd",
                        Arguments = arguments,
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                    }
                })
                {
                    if (!process.Start())
                    {
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ProcessDidNotStartExceptionMessage, arguments));
                    }

                    string content;
                    using (StreamReader reader = new StreamReader(process.StandardOutput.BaseStream))
                    {
                        content = reader.ReadToEnd();
                    }

                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        return false;
                    }

                    // Finds the first case-insensitive sapnwrfc.dll and walks back to the
                    // preceding whitespace to get its path inside the archive. For '...
                    // lib/sapnwrfc.dll', end stays at the 's' and the loop stops on the space,
                    // giving 'lib/' + 'sapnwrfc.dll'. With no whitespace before it, filenameStart
                    // reaches -1 and the substring starts at 0.
                    int filenameStart = content.IndexOf("sapnwrfc.dll", StringComparison.OrdinalIgnoreCase);
                    if (filenameStart < 0)
                    {
                        return false;
                    }

                    int end = filenameStart;
                    for (; filenameStart >= 0 && !char.IsWhiteSpace(content[filenameStart]); filenameStart--)
                    {
                    }

                    string nwRfcSdkDll = content.Substring(filenameStart + 1, end - filenameStart - 1) + "sapnwrfc.dll";
                    // The version is derived again only when the user has not entered their own,
                    // meaning it is blank or still equals the previous default. ProductVersion is
                    // cleared first, so if SetDefaultVersion fails both values end up empty.
                    if (string.IsNullOrWhiteSpace(Model.ProductVersion) || Model.ProductVersion.Equals(Model.DefaultProductVersion, StringComparison.Ordinal))
                    {
                        Model.ProductVersion = string.Empty;
                        SetDefaultVersion(nwRfcSdkDll);
                    }
                }

                // A listing from which no version can be derived still counts as a valid archive.
                return true;
            }
            finally
            {
                file.Delete();
            }
        }

        private void SetDefaultVersion(string nwRfcSdkDll)
        {
            // Cleared first so every early return or swallowed exception leaves an empty default.
            Model.DefaultProductVersion = string.Empty;

            if (string.IsNullOrWhiteSpace(this.nwRfcSdkSarTextBox.Text) || string.IsNullOrWhiteSpace(this.sapCarTextBox.Text))
            {
                return;
            }

            FileInfo file = new FileInfo(this.nwRfcSdkSarTextBox.Text);
            string tempPath = Path.GetTempPath();
            // Drops a trailing separator so the quoted -R target does not end in a backslash just
            // before its closing quote.
            if (tempPath[tempPath.Length - 1] == Path.DirectorySeparatorChar)
            {
                tempPath = tempPath.Substring(0, tempPath.Length - 1);
            }
            try
            {
                StringBuilder sb = new StringBuilder(1024);
                // Runs the tool directly to extract only the listed DLL path from the package into
                // the temp folder. The working directory is the package folder, so the bare file
                // name resolves.
                sb.Append(@"-xf """).Append(Path.GetFileName(this.nwRfcSdkSarTextBox.Text)).Append(@""" -R """).Append(tempPath).Append(@""" """).Append(nwRfcSdkDll).Append('"');
                using (Process process = new Process
                {
                    StartInfo =
                    {
                        FileName = this.sapCarTextBox.Text,
                        Arguments = sb.ToString(),
                        UseShellExecute = false,
                        CreateNoWindow = true,
                        RedirectStandardInput = true,
                        RedirectStandardOutput = true,
                        RedirectStandardError = true,
                        WorkingDirectory = file.DirectoryName ?? string.Empty,
                    }
                })
                {
                    if (!process.Start())
                    {
                        // This is caught by the catch block below like any other exception, so a
                        // failed start only leaves the default empty.
                        throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ProcessDidNotStartExceptionMessage, sb));
                    }

                    process.WaitForExit();
                    if (process.ExitCode != 0)
                    {
                        return;
                    }

                    // The extracted DLL sits at the temp folder plus its path in the archive, e.g.
                    // Temp\lib\sapnwrfc.dll.
                    FileVersionInfo nwRfcSdkVersionInfo = FileVersionInfo.GetVersionInfo(Path.Combine(tempPath, nwRfcSdkDll));
                    SetDefaultProductVersion(nwRfcSdkVersionInfo);
                }
            }
            catch (Exception)
            {
            }
        }

        private void SetDefaultProductVersion(FileVersionInfo versionInfo)
        {
            string productVersion = (versionInfo.ProductVersion ?? string.Empty).Trim();
            int numOfDigits = 0;
            for (; numOfDigits < productVersion.Length && char.IsDigit(productVersion[numOfDigits]); numOfDigits++)
            {
            }
            if (numOfDigits < 2)
            {
                return;
            }

            StringBuilder sb = new StringBuilder();
            sb.Append(productVersion[0]).Append('.').Append(productVersion.Substring(1, numOfDigits - 1)).Append(@".0.0");
            Model.DefaultProductVersion = sb.ToString();
        }

        /// <summary>
        /// Only sets the text; the TextChanged handler then refreshes the enabled state.
        /// </summary>
        private void HandleNwRfcSdkSarBrowseButtonClick(object sender, EventArgs e)
        {
            if (this.nwRfcSdkSarOpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                this.nwRfcSdkSarTextBox.Text = this.nwRfcSdkSarOpenFileDialog.FileName;
            }
        }

        private void HandleSapCarBrowseButtonClick(object sender, EventArgs e)
        {
            if (this.sapcarOpenFileDialog.ShowDialog() == DialogResult.OK)
            {
                this.sapCarTextBox.Text = this.sapcarOpenFileDialog.FileName;
            }
        }

        /// <summary>
        /// Opens the constant address, not the resource text shown in the label.
        /// </summary>
        private void HandleSapSupportLinkLabelLinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            Process.Start(SapSupportPortalLink);
        }

        private void HandleNwRfcSdkSarTextBoxTextChanged(object sender, EventArgs e)
        {
            EnableOrDisableControls();
            EnableInstallerBuilderWindowButtons();
        }

        /// <summary>
        /// The tool path has no effect on UseSapcarUtilityProgram, so only the window buttons need
        /// refreshing.
        /// </summary>
        private void HandleSapCarTextBoxTextChanged(object sender, EventArgs e)
        {
            EnableInstallerBuilderWindowButtons();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

		/// <summary>
		/// Designer-generated layout. ApplyResources supplies the localized text, sizes and
		/// positions, and the click and TextChanged handlers are attached here.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(SapFilesLocationControl));
            this.sapcarOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.nwRfcSdkSarOpenFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.topPanel = new System.Windows.Forms.Panel();
            this.downloadHelpRichTextBox = new System.Windows.Forms.RichTextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.sapSupportLinkLabel = new System.Windows.Forms.LinkLabel();
            this.sapCarBrowseButton = new System.Windows.Forms.Button();
            this.sapCarTextBox = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.nwRfcSdkSarBrowseButton = new System.Windows.Forms.Button();
            this.nwRfcSdkSarTextBox = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.topPanel.SuspendLayout();
            this.SuspendLayout();
            // 
            // sapcarOpenFileDialog
            // 
            this.sapcarOpenFileDialog.FileName = "openFileDialog1";
            resources.ApplyResources(this.sapcarOpenFileDialog, "sapcarOpenFileDialog");
            // 
            // nwRfcSdkSarOpenFileDialog
            // 
            this.nwRfcSdkSarOpenFileDialog.FileName = "openFileDialog1";
            resources.ApplyResources(this.nwRfcSdkSarOpenFileDialog, "nwRfcSdkSarOpenFileDialog");
            // 
            // topPanel
            // 
            resources.ApplyResources(this.topPanel, "topPanel");
            this.topPanel.Controls.Add(this.downloadHelpRichTextBox);
            this.topPanel.Controls.Add(this.label3);
            this.topPanel.Controls.Add(this.sapSupportLinkLabel);
            this.topPanel.Controls.Add(this.sapCarBrowseButton);
            this.topPanel.Controls.Add(this.sapCarTextBox);
            this.topPanel.Controls.Add(this.label2);
            this.topPanel.Controls.Add(this.nwRfcSdkSarBrowseButton);
            this.topPanel.Controls.Add(this.nwRfcSdkSarTextBox);
            this.topPanel.Controls.Add(this.label1);
            this.topPanel.Name = "topPanel";
            // 
            // downloadHelpRichTextBox
            // 
            resources.ApplyResources(this.downloadHelpRichTextBox, "downloadHelpRichTextBox");
            this.downloadHelpRichTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.downloadHelpRichTextBox.Name = "downloadHelpRichTextBox";
            this.downloadHelpRichTextBox.ReadOnly = true;
            // 
            // label3
            // 
            resources.ApplyResources(this.label3, "label3");
            this.label3.Name = "label3";
            // 
            // sapSupportLinkLabel
            // 
            resources.ApplyResources(this.sapSupportLinkLabel, "sapSupportLinkLabel");
            this.sapSupportLinkLabel.Name = "sapSupportLinkLabel";
            this.sapSupportLinkLabel.TabStop = true;
            this.sapSupportLinkLabel.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.HandleSapSupportLinkLabelLinkClicked);
            // 
            // sapCarBrowseButton
            // 
            resources.ApplyResources(this.sapCarBrowseButton, "sapCarBrowseButton");
            this.sapCarBrowseButton.Name = "sapCarBrowseButton";
            this.sapCarBrowseButton.UseVisualStyleBackColor = true;
            this.sapCarBrowseButton.Click += new System.EventHandler(this.HandleSapCarBrowseButtonClick);
            // 
            // sapCarTextBox
            // 
            resources.ApplyResources(this.sapCarTextBox, "sapCarTextBox");
            this.sapCarTextBox.Name = "sapCarTextBox";
            this.sapCarTextBox.TextChanged += new System.EventHandler(this.HandleSapCarTextBoxTextChanged);
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // nwRfcSdkSarBrowseButton
            // 
            resources.ApplyResources(this.nwRfcSdkSarBrowseButton, "nwRfcSdkSarBrowseButton");
            this.nwRfcSdkSarBrowseButton.Name = "nwRfcSdkSarBrowseButton";
            this.nwRfcSdkSarBrowseButton.UseVisualStyleBackColor = true;
            this.nwRfcSdkSarBrowseButton.Click += new System.EventHandler(this.HandleNwRfcSdkSarBrowseButtonClick);
            // 
            // nwRfcSdkSarTextBox
            // 
            resources.ApplyResources(this.nwRfcSdkSarTextBox, "nwRfcSdkSarTextBox");
            this.nwRfcSdkSarTextBox.Name = "nwRfcSdkSarTextBox";
            this.nwRfcSdkSarTextBox.TextChanged += new System.EventHandler(this.HandleNwRfcSdkSarTextBoxTextChanged);
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // SapFilesLocationControl
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.topPanel);
            this.Name = "SapFilesLocationControl";
            this.topPanel.ResumeLayout(false);
            this.topPanel.PerformLayout();
            this.ResumeLayout(false);
		}
	}
}
