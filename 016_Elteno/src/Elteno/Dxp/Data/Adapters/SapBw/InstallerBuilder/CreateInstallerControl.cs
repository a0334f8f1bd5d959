using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder.Properties;

namespace Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder
{
	/// <summary>
	/// Performs the final step in the installer builder program. Extracts the source archive containing the SAP NW RFC SDK and analyses the
	/// files in the SDK and create a WiX script file. Lastly a call is made to the WiX Compiler and Linker to build an MSI file.
	/// <para>
	/// The extracted source archive and the intermediate build files are saved inside a specific folder in the user's temporary folder.
	/// Any contents left in that folder from a previous build are deleted when a new build starts.
	/// </para>
	/// </summary>
	internal class CreateInstallerControl : InstallerBuilderStep
	{
		/// <summary>
		/// Set to an asterisk character so that WiX generates a new product code for each built MSI-file, which makes every
		/// installation a <b>Major Upgrade</b>.
		/// </summary>
		private string _wixProductId = "*";
		
		/// <summary>
		/// The upgrade code that identifies all versions of the NW RFC SDK installer as members of the same product family.
		/// </summary>
		private readonly string _wixUpgradeCode = "93E69A5E-F93B-4BFA-8D84-B4B50BD158FE";

		/// <summary>
		/// The background thread.
		/// </summary>
		private BackgroundWorker _backgroundWorker;

		/// <summary>
		/// The progress bar to show that the build is in progress.
		/// </summary>
		private ProgressBar _progressBar;

		/// <summary>
		/// Mutual exclusion object used in the class event handlers controlling the progress bar.
		/// </summary>
		private readonly object _myLock = new object();

		/// <summary>
		/// Show important information in a text box. The user will see this information as a number of progression steps are executed.
		/// </summary>
		private TextBox _statusTextBox;

		/// <summary>
		/// Show a status label in bold style inside the panel.
		/// </summary>
		private Label _statusLabel;

		/// <summary>
		/// Main panel.
		/// </summary>
		private Panel _topPanel;

		/// <summary>
		/// Explaining text.
		/// </summary>
		private Label label1;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components;

		/// <summary>
		/// An internal class used for communication between the background thread and the progress bar.
		/// </summary>
		private class ProgressData
		{
			/// <summary>
			/// Class constructor. Both arguments are mandatory.
			/// </summary>
			/// <param name="statusText">Rough description of the task, like the name of the task.</param>
			/// <param name="text">Detailed information regarding the task.</param>
			internal ProgressData(string statusText, string text)
			{
				StatusText = statusText;
				Text = text;
			}

			/// <summary>
			/// Rough description of the task, like the name of the task.
			/// </summary>
			internal string StatusText { get; }

			/// <summary>
			/// Detailed information regarding the task.
			/// </summary>
			internal string Text { get; }
		}

		/// <summary>
		/// Class constructur. Initialize fields and execute the method that initializes the visual components of the class
		/// instance. Display text in the panel to indicate that the installer is still being built.
		/// </summary>
		/// <param name="model">Model object that contains all user-provided information of the MSI file that is to be built.</param>
		internal CreateInstallerControl(InstallerBuilderModel model)
			: base(model)
		{
			InitializeComponent();
			// An empty status argument shows the building text before the first stage reports its
			// own name.
			_statusLabel.Text = string.Format(CultureInfo.CurrentCulture, Resources.InstallerBuildingStatusText, string.Empty);
		}

		/// <summary>
		/// This method is executed every time this step of the installer starts executing. Focus is set, progress bar is initialized
		/// and the button Cancel is the only option for the user to interact with.
		/// </summary>
		internal override void EnterStep()
		{
			_progressBar.Style = ProgressBarStyle.Marquee;
			_statusTextBox.Text = string.Empty;
			// Only Cancel stays enabled while the build runs.
			RaiseChangeEnabledButtons(new EnableWindowButtons(false, false, true));
			// RunWorkerAsync throws InvalidOperationException if the worker is still busy.
			// Entering this step again must therefore wait until the previous run has completed.
			_backgroundWorker.RunWorkerAsync();
		}

		/// <summary>
		/// This method is executed every time this step of the installer finished executing because the user pressed either the Next- or
		/// the Back-button. This step has no user interaction, so leaving it is always allowed.
		/// Always return true.
		/// </summary>
		internal override bool LeaveStep(bool isBacking)
		{
			return true;
		}

		/// <summary>
		/// This method is executed when the user cancel the installer, meaning when the Cancel button is pushed. The background
		/// thread is requested to stop.
		/// </summary>
		internal override void Cancel()
		{
			// CancelAsync only sets CancellationPending. The work stops at the next point where
			// that flag is checked, not at once.
			_backgroundWorker.CancelAsync();
		}

		/// <summary>
		/// Read an embedded XML-template for a WiX script file.
		/// </summary>
		/// <returns>XML-data</returns>
		private static string GetWixTemplate()
		{
			const string NWRfcSdkName = "Elteno.Dxp.Data.Adapters.SapBw.InstallerBuilder.Resources.WixTemplate.txt";

			using(var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(NWRfcSdkName))
			{
				// A missing resource means the embedded template name no longer matches the
				// resource name built into the assembly.
				if(stream == null)
					throw new ArgumentException(string.Format(CultureInfo.InvariantCulture, "An embedded resource with the name '{0}' could not be found", NWRfcSdkName));

				using(var reader = new StreamReader(stream))
					return reader.ReadToEnd();
			}
		}

		/// <summary>
		/// Add a component group to a WiX XML document that contains an element and two attributes that makes it possible for
		/// Windows to remove the top folder when the users uninstalls the product.
		/// </summary>
		/// <param name="componentGroup">XML-element to append element etc to.</param>
		/// <param name="wixDocument">An XML-element to create XML-elements and add attributes.</param>
		private static void WixAddFolderUninstallationComponent(XmlElement componentGroup, XmlDocument wixDocument)
		{
			var compElement = wixDocument.CreateElement("Component", componentGroup.NamespaceURI);
			var attr = wixDocument.CreateAttribute("Id");
			attr.Value = "CompRemoveTopFolder";
			compElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("Directory");
			attr.Value = "INSTALLDIR";
			compElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("Guid");
			// This component has no key file, so a fresh GUID is generated on every build instead
			// of "*".
			attr.Value = Guid.NewGuid().ToString();
			compElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("Win64");
			attr.Value = "yes";
			compElement.Attributes.Append(attr);

			var removeFolderElement = wixDocument.CreateElement("RemoveFolder", compElement.NamespaceURI);
			attr = wixDocument.CreateAttribute("Id");
			attr.Value = "RemoveTopFolder";
			removeFolderElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("On");
			attr.Value = "uninstall";
			removeFolderElement.Attributes.Append(attr);

			compElement.AppendChild(removeFolderElement);
			componentGroup.AppendChild(compElement);
		}

		/// <summary>
		/// Modify the environment so that the DXP_NWRFCSDKLIB variable points out the install library path of NWRFCSDK. Manipulate the
		/// WiX XML document, so that it will create the environment modification component and append it to the product's feature element.
		/// </summary>
		/// <param name="privilegedUser">Set to true in case the environment will apply to all users on the machine.</param>
		/// <param name="featureElement">XML-element to append feature to.</param>
		/// <param name="wixDocument">An XML-element to create XML-elements and add attributes.</param>
		private static void AddEnvironmentModificationToWix(bool privilegedUser, XmlElement featureElement, XmlDocument wixDocument)
		{
			// The prefix keeps the Ids of the two environment components distinct, since both are
			// added to the same Feature.
			var prefix = privilegedUser ? "Priv" : string.Empty;

			// Create component element.
			var compElement = wixDocument.CreateElement("Component", featureElement.NamespaceURI);
			var attr = wixDocument.CreateAttribute("Id");
			attr.Value = prefix + "CompModifyEnv";
			compElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("Directory");
			attr.Value = "INSTALLDIR";
			compElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("Guid");
			attr.Value = Guid.NewGuid().ToString();
			compElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("Win64");
			attr.Value = "yes";
			compElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("KeyPath");
			attr.Value = "yes";
			compElement.Attributes.Append(attr);

			// Create the environment variable change element and attach it to the component element.
			var envElement = wixDocument.CreateElement("Environment", compElement.NamespaceURI);
			attr = wixDocument.CreateAttribute("Id");
			attr.Value = prefix + "ChangeEnvVar";			
			envElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("Action");
			attr.Value = "set";
			envElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("Name");
			attr.Value = "DXP_NWRFCSDKLIB";
			envElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("Part");
			attr.Value = "all";
			envElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("Permanent");
			// Part "all" replaces any earlier value. Permanent "no" removes the variable again on
			// uninstall.
			attr.Value = "no";
			envElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("System");
			attr.Value = privilegedUser ? "yes" : "no";
			envElement.Attributes.Append(attr);
			attr = wixDocument.CreateAttribute("Value");
			// The INSTALLDIR property value ends with a backslash, so this resolves to the lib
			// folder inside the install directory.
			attr.Value = "[INSTALLDIR]lib";
			envElement.Attributes.Append(attr);

			compElement.AppendChild(envElement);

			// Append a condition as an inner-element of the component element.
			var condElement = wixDocument.CreateElement("Condition", featureElement.NamespaceURI);
			// Privileged is the Windows Installer property set for elevated installs. The two
			// conditions exclude each other, so exactly one component installs: a machine-wide
			// variable for privileged installs, a per-user variable otherwise.
			condElement.InnerText = privilegedUser ? "Privileged" : "NOT Privileged";
			compElement.AppendChild(condElement);

			// Feature level.
			featureElement.AppendChild(compElement);
		}

		/// <summary>
		/// Create WiX-elements for each File found within the source directory that contained the extracted archive file.
		/// </summary>
		/// <param name="files">Keep a file and what XML-directory the file should go in.</param>
		/// <param name="componentGroup">XML-element to append component element to.</param>
		/// <param name="wixDocument">An XML-element to create XML-elements and add attributes.</param>
		/// <param name="sourceDirLocation">Path that is substituted with SourceDir in the file sources of the WiX XML file.</param>
		private static void AddFilesToVix(IEnumerable<KeyValuePair<FileInfo, string>> files, XmlElement componentGroup, XmlDocument wixDocument, string sourceDirLocation)
		{
			foreach(var file in files)
			{
				var fileInfo = file.Key;
				var directoryId = file.Value;

				// Create "Component" container element and append it to the component group.
				var compElement = wixDocument.CreateElement("Component", componentGroup.NamespaceURI);
				var attr = wixDocument.CreateAttribute("Id");
				attr.Value = CreateComponentId(fileInfo, directoryId);
				compElement.Attributes.Append(attr);
				attr = wixDocument.CreateAttribute("Directory");
				attr.Value = directoryId;
				compElement.Attributes.Append(attr);
				attr = wixDocument.CreateAttribute("Guid");
				// An asterisk lets WiX derive a stable component GUID from the key path.
				// Rebuilding from the same SDK layout then yields the same component codes.
				attr.Value = "*";
				compElement.Attributes.Append(attr);
				attr = wixDocument.CreateAttribute("Win64");
				attr.Value = "yes";
				compElement.Attributes.Append(attr);

				// Create the "File" element and attach it to the component element.
				var fileElement = wixDocument.CreateElement("File", componentGroup.NamespaceURI);
				attr = wixDocument.CreateAttribute("Id");
				attr.Value = CreateFileId(fileInfo, directoryId);
				fileElement.Attributes.Append(attr);
				attr = wixDocument.CreateAttribute("KeyPath");
				attr.Value = "yes";
				fileElement.Attributes.Append(attr);
				attr = wixDocument.CreateAttribute("Source");
				// Every occurrence of the work directory path, matched case-sensitively, is
				// replaced by the SourceDir root that the tools resolve against their working
				// directory. For example, "C:\Temp\_BuildNWRfcInstaller_\x64\sdk\lib\sapnwrfc.dll"
				// becomes "SourceDir\x64\sdk\lib\sapnwrfc.dll".
				attr.Value = fileInfo.FullName.Replace(sourceDirLocation, "SourceDir");
				fileElement.Attributes.Append(attr);
				attr = wixDocument.CreateAttribute("ProcessorArchitecture");
				attr.Value = "x64";
				fileElement.Attributes.Append(attr);

				compElement.AppendChild(fileElement);
				componentGroup.AppendChild(compElement);
			}
		}

		/// <summary>
		/// Create a unique name of a directory.
		/// </summary>
		/// <param name="directory">The directory to name.</param>
		/// <param name="prefix">Prefix to use in front of the name.</param>
		/// <returns>Directory name</returns>
		private static string CreateDirectoryIdentification(DirectoryInfo directory, string prefix)
		{
			var createdName = new StringBuilder(1024);
			// The identification is the chain of directory names from the SDK root, such as
			// "sdk\lib\x". Hashing the whole chain keeps two folders with the same name in
			// different places from sharing an ID.
			createdName.Append(prefix).Append(Path.DirectorySeparatorChar).Append(directory.Name);
			return createdName.ToString();
		}

		/// <summary>
		/// A directory ID requires a specific naming schema.
		/// </summary>
		/// <param name="directory">Name to create ID for.</param>
		/// <returns>Directory ID</returns>
		private static string CreateDirectoryId(string directory)
		{
			using(var sha = new SHA1CryptoServiceProvider())
			{
				var byteEncoding = new UTF8Encoding();
				var byteData = byteEncoding.GetBytes(directory);
				var hash = sha.ComputeHash(byteData);
				// BitConverter gives "AB-CD-..." for the 20-byte SHA-1 hash. Removing the dashes
				// leaves 40 hex digits, and the "D_" prefix makes a 42-character identifier that
				// starts with a letter, which WiX identifiers require.
				return "D_" + BitConverter.ToString(hash).Replace("-", string.Empty);
			}
		}

		/// <summary>
		/// A file ID requires a specific naming schema.
		/// </summary>
		/// <param name="file">File to create ID for.</param>
		/// <param name="directoryId">Unique name of directory in which the file is located.</param>
		/// <returns>File ID</returns>
		private static string CreateFileId(FileInfo file, string directoryId)
		{
			using(var sha = new SHA1CryptoServiceProvider())
			{
				var byteEncoding = new UTF8Encoding();
				// File and component IDs hash the same input and differ only in their prefix, so
				// each file's pair stays in step. Two files with the same name in the same
				// directory ID would collide.
				var byteData = byteEncoding.GetBytes(file.Name + directoryId);
				var hash = sha.ComputeHash(byteData);
				return "F_" + BitConverter.ToString(hash).Replace("-", string.Empty);
			}
		}

		/// <summary>
		/// A file component ID requires a specific naming schema.
		/// </summary>
		/// <param name="file">File to create ID for.</param>
		/// <param name="directoryId">Unique name of directory in which the file is located.</param>
		/// <returns>File component ID</returns>
		private static string CreateComponentId(FileInfo file, string directoryId)
		{
			using(var sha = new SHA1CryptoServiceProvider())
			{
				var byteEncoding = new UTF8Encoding();
				var byteData = byteEncoding.GetBytes(file.Name + directoryId);
				var hash = sha.ComputeHash(byteData);
				return "C_" + BitConverter.ToString(hash).Replace("-", string.Empty);
			}
		}

		/// <summary>
		/// Locate the Directory element in the WiX XML document with the ID INSTALLDIR.
		/// </summary>
		/// <param name="element">Current XML-element.</param>
		/// <returns>XML-element or null if element does not exist.</returns>
		private static XmlElement FindInstallDirElement(XmlElement element)
		{
			for(var i = 0; i < element.ChildNodes.Count; i++)
			{
				if(!(element.ChildNodes[i] is XmlElement child)) continue;
				// Only Directory elements are descended into, and names match case-insensitively.
				// The first INSTALLDIR found depth-first is returned.
				if(!child.Name.Equals("Directory", StringComparison.OrdinalIgnoreCase)) continue;

				if("INSTALLDIR".Equals(child.GetAttribute("Id"), StringComparison.Ordinal))
					return child;

				var retEle = FindInstallDirElement(child);
				if(retEle != null) return retEle;
			}
			return null;
		}

		/// <summary>
		/// Delete a whole directory structure that may or may not be populated with files recursively.
		/// </summary>
		/// <param name="dir">The directory to be removed, including all sub-directories and files within this structure.</param>
		private void DeleteRecursively(DirectoryInfo dir)
		{
			if(_backgroundWorker.CancellationPending)
				throw new OperationCanceledException();

			// Subfolders are emptied and removed before the files and the folder itself, because
			// DirectoryInfo.Delete without recursion fails on a folder that is not empty.
			foreach(var subDir in dir.GetDirectories())
				DeleteRecursively(subDir);
			
			foreach(var file in dir.GetFiles())
			{
				// Reset the 'Read Only' flag (in case it is set).
				if((file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					file.Attributes &= ~FileAttributes.ReadOnly;

				file.Delete();

				// Cancellation is checked after each file, so a large leftover tree can be
				// abandoned partway. Whatever remains is deleted again at the next build.
				if(_backgroundWorker.CancellationPending)
					throw new OperationCanceledException();
			}

			dir.Delete();
		}

		/// <summary>
		/// Create the MSI-file by calling an external third-party executable that acts as a WiX compiler to compile WIX XML-data into a
		/// Windows Installer object file (".wixobj"). Another executable is also called that acts as the WiX linker, that parses the
		/// Windows Installer object output files into a binary output as desired, in this case as a ".msi"-file.
		/// </summary>
		/// <param name="wixExecutablesDirectory">Fully qualified directory name of WiX executables.</param>
		/// <param name="sourceFile">Fully qualified file name of WiX script file (".wxs").</param>
		/// <param name="msiFile">Fully qualified file name of resulting MSI-file (".msi").</param>
		/// <returns>True if successful and false otherwise.</returns>
		private bool CreateMsiFile(string wixExecutablesDirectory, FileInfo sourceFile, string msiFile)
		{
			_backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateMsiFile, Resources.WixScriptCompiler));

			// The "cmd"-process doesn't directly execute the WiX Compiler Executable.
			var batchFile = Path.Combine(sourceFile.DirectoryName ?? string.Empty, "Compile.bat");
			var batchFileWriter = new StreamWriter(batchFile);
			batchFileWriter.WriteLine("@echo off");
			batchFileWriter.Write('\"');
			batchFileWriter.Write(Path.Combine(wixExecutablesDirectory, "Candle.exe"));
			batchFileWriter.Write("\" -nologo \"");
			batchFileWriter.Write(sourceFile.FullName);
			batchFileWriter.WriteLine('\"');
			batchFileWriter.Close();

			// "cmd.exe" does not need the full path name, because %PATH% is available.
			var arguments = new StringBuilder(1024);
			arguments.Append("/C \"").Append(batchFile).Append('\"');

			using(var linkProcess = new Process
			{
				StartInfo =
				{
					FileName = "cmd",
					Arguments = arguments.ToString(),
					UseShellExecute = false,
					CreateNoWindow = true,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					WorkingDirectory = sourceFile.DirectoryName ?? string.Empty
				}
			})
			{
				if(!linkProcess.Start())
					throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ProcessDidNotStartExceptionMessage, arguments));

				string stdOut;
				// Standard output is read to the end before WaitForExit. If the child fills the
				// pipe buffer while nobody reads it, the child and this thread would wait on each
				// other.
				linkProcess.BeginErrorReadLine();
				using(var stdOutReader = new StreamReader(linkProcess.StandardOutput.BaseStream))
					stdOut = stdOutReader.ReadToEnd();

				linkProcess.WaitForExit();
				var exitCode = linkProcess.ExitCode;
				
				// Cancellation is only noticed after the child has exited. The candle run is not
				// stopped early, but its result is thrown away.
				if(_backgroundWorker.CancellationPending)
					throw new OperationCanceledException();

				stdOut = stdOut.Trim();
				if(exitCode != 0)
				{
					var progress = new ProgressData(Resources.Error, string.Format(CultureInfo.CurrentCulture, Resources.WixCompilerFailed, exitCode, stdOut.Trim()));
					_backgroundWorker.ReportProgress(0, progress);
					return false;
				}
				if(!string.IsNullOrEmpty(stdOut))
					_backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateMsiFile, stdOut));
			}

			if(_backgroundWorker.CancellationPending)
				throw new OperationCanceledException();

			_backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateMsiFile, Resources.WixScriptLinker));

			// The "cmd"-process doesn't directly execute the WiX Linker Executable.
			var batchFileLinker = Path.Combine(sourceFile.DirectoryName ?? string.Empty, "Linker.bat");
			var batchFileLinkerWriter = new StreamWriter(batchFileLinker);
			batchFileLinkerWriter.WriteLine("@echo off");
			batchFileLinkerWriter.Write('\"');
			batchFileLinkerWriter.Write(Path.Combine(wixExecutablesDirectory, "Light.exe"));
			// -wx treats warnings as errors, and -sice:ICE61 suppresses that single validation.
			// WixUIExtension and the en-us culture must match what the template references.
			batchFileLinkerWriter.Write("\" -nologo -wx -sice:ICE61 -ext WixUIExtension -cultures:en-us -pdbout \"");
			batchFileLinkerWriter.Write(Path.Combine(sourceFile.DirectoryName ?? string.Empty, Path.GetFileNameWithoutExtension(sourceFile.Name) + ".wixpdb"));
			batchFileLinkerWriter.Write("\" -o \"");
			batchFileLinkerWriter.Write(msiFile);
			batchFileLinkerWriter.Write("\" \"");
			// This name must match candle's default output, which is the source file's base name
			// with a .wixobj extension.
			batchFileLinkerWriter.Write(Path.Combine(sourceFile.DirectoryName ?? string.Empty, Path.GetFileNameWithoutExtension(sourceFile.Name) + ".wixobj"));
			batchFileLinkerWriter.WriteLine('\"');
			batchFileLinkerWriter.Close();

			// "cmd.exe" does not need the full path name, because %PATH% is available.
			arguments = new StringBuilder(1024);
			arguments.Append("/C \"").Append(batchFileLinker).Append('\"');

			string linkerStdOut;
			using(var linkerProcess = new Process
			{
				StartInfo =
				{
					FileName = "cmd",
					Arguments = arguments.ToString(),
					UseShellExecute = false,
					CreateNoWindow = true,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true,
					WorkingDirectory = sourceFile.DirectoryName ?? string.Empty
				}
			})
			{
				if(!linkerProcess.Start())
					throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ProcessDidNotStartExceptionMessage, arguments));

				linkerProcess.BeginErrorReadLine();
				using(var stdOutReader = new StreamReader(linkerProcess.StandardOutput.BaseStream))
					linkerStdOut = stdOutReader.ReadToEnd();

				linkerProcess.WaitForExit();
				var exitCode = linkerProcess.ExitCode;

				if(_backgroundWorker.CancellationPending)
					throw new OperationCanceledException();

				linkerStdOut = linkerStdOut.Trim();
				if(exitCode != 0)
				{
					var progress = new ProgressData(Resources.Error, string.Format(CultureInfo.CurrentCulture, Resources.WixLinkerFailed, exitCode, linkerStdOut.Trim()));
					_backgroundWorker.ReportProgress(0, progress);
					return false;
				}
			}
			// Any non-empty linker output is shown even on success, since it can carry warnings
			// the user should see.
			if(string.IsNullOrEmpty(linkerStdOut)) return true;

			_backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateMsiFile, linkerStdOut));
			return true;
		}

		/// <summary>
		/// Extract the source compressed ZIP-archive file into a directory.
		/// </summary>
		/// <param name="sapNwRfcSdkZipFileName">The ZIP-file containing the SAP NW RFC SDK library files.</param>
		/// <param name="nwRfc64Dir">Target folder where to extract the SAP NW RFC SDK library.</param>
		/// <returns>True if archive extraction succeeded and false otherwise.</returns>
		private bool ExtractSapNwRfcSdkZipFile(string sapNwRfcSdkZipFileName, DirectoryInfo nwRfc64Dir)
		{
			_backgroundWorker.ReportProgress(0, new ProgressData(Resources.ZipArchiveExtraction, string.Empty));

			try
			{
				// Any failure, such as a missing archive or an entry that already exists, is
				// reported as an error, and the method returns false instead of throwing.
				ZipFile.ExtractToDirectory(sapNwRfcSdkZipFileName, nwRfc64Dir.FullName);
				return true;
			}
			catch(Exception ex)
			{
				var progress = new ProgressData(Resources.Error, string.Format(CultureInfo.CurrentCulture, Resources.ZipArchiveExtractionFailed, ex.Message));
				_backgroundWorker.ReportProgress(0, progress);
				return false;
			}			
		}

		/// <summary>
		/// Extract the source compressed SAR-archive file into a directory.
		/// </summary>
		/// <param name="sapcarExeFile">The SAPCAR executable file used for extracting the .sar library file.</param>
		/// <param name="sapNwRfcSdkSarFileName">The SAR-file containing the SAP NW RFC SDK library files.</param>
		/// <param name="nwRfc64Dir">Target folder where to extract the SAP NW RFC SDK library.</param>
		/// <returns>True if archive extraction succeeded and false otherwise.</returns>
		private bool ExtractSapNwRfcSdkSarFile(string sapcarExeFile, string sapNwRfcSdkSarFileName, DirectoryInfo nwRfc64Dir)
		{
			_backgroundWorker.ReportProgress(0, new ProgressData(Resources.SarArchiveExtraction, string.Empty));

			// Temporary batch file that runs the extraction.
			var scriptFile = new FileInfo(Path.ChangeExtension(Path.GetTempFileName(), ".bat"));
			try
			{
				// SARfiles must be copied to the target folder in advance since they cannot be extracted
				// to another folder than the current directory which includes the source library file.
				var sarFileInfo = new FileInfo(sapNwRfcSdkSarFileName);
				// The SAR archive is copied into the target folder, and SAPCAR runs there with the
				// bare file name. Overwrite is allowed so a leftover copy does not stop the build.
				var sarFileName = Path.Combine(nwRfc64Dir.FullName, Path.GetFileName(sapNwRfcSdkSarFileName));
				sarFileInfo.CopyTo(sarFileName, true);

				// The "cmd"-process doesn't directly execute the SAP Extractor (SAPCAR) Executable.
				using(var scriptFileWriter = scriptFile.CreateText())
				{
					var sapCarFile = new FileInfo(sapcarExeFile);
					// The script changes into the target folder first, so SAPCAR extracts relative
					// to it.
					scriptFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, "CD /D \"{0}\"", nwRfc64Dir.FullName));
					scriptFileWriter.WriteLine(string.Format(CultureInfo.InvariantCulture, "\"{0}\" -xf \"{1}\"", sapCarFile.FullName, Path.GetFileName(sapNwRfcSdkSarFileName)));
					scriptFileWriter.Close();
				}

				// "cmd.exe" does not need the full path name, because %PATH% is available.
				var arguments = "/C \"" + scriptFile.FullName + "\"";

				using(var process = new Process
				{
					StartInfo =
					{
						FileName = "cmd",
						Arguments = arguments,
						UseShellExecute = false,
						CreateNoWindow = true,
						RedirectStandardInput = true,
						RedirectStandardOutput = true,
						RedirectStandardError = true
					}
				})
				{
					if(!process.Start())
						throw new InvalidOperationException(string.Format(CultureInfo.CurrentCulture, Resources.ProcessDidNotStartExceptionMessage, arguments));

					string stdOut;
					using(var stdOutReader = new StreamReader(process.StandardOutput.BaseStream))
						stdOut = stdOutReader.ReadToEnd();

					process.WaitForExit();
					var exitCode = process.ExitCode;
					stdOut = stdOut.Trim();
					// Exit code zero is the only success signal. Output is shown only when it is
					// non-empty.
					if(exitCode == 0)
					{
						if(!string.IsNullOrEmpty(stdOut))
							_backgroundWorker.ReportProgress(0, new ProgressData(Resources.SarArchiveExtraction, stdOut));
						return true;
					}
					
					var progress = new ProgressData(Resources.Error, string.Format(CultureInfo.CurrentCulture, Resources.SarArchiveExtractionFailed, exitCode, stdOut));
					_backgroundWorker.ReportProgress(0, progress);
				}
			}
			finally
			{
				// The temporary script is removed on every path, including exceptions and a failed
				// exit code.
				scriptFile.Delete();
			}
			return false;
		}

		/// <summary>
		/// Recursively loop until library directory has been found.
		/// </summary>
		/// <param name="dir">Current folder.</param>
		/// <returns>The root folder of the unpacked NW-RFC library files.</returns>
		private DirectoryInfo FindNwRfcSdkRoot(DirectoryInfo dir)
		{
			if(_backgroundWorker.CancellationPending)
				throw new OperationCanceledException();

			foreach(var subDir in dir.GetDirectories())
			{
				if(subDir.Name.Equals("lib", StringComparison.OrdinalIgnoreCase))
				{
					// The actual root sdk directory is one level up from this lib directory.
					if(subDir.EnumerateFiles().Any(file => "sapnwrfc.dll".Equals(file.Name, StringComparison.OrdinalIgnoreCase)))
						return dir;
				}

				var retDir = FindNwRfcSdkRoot(subDir);
				if(retDir != null) return retDir;
			}
			return null;
		}

		/// <summary>
		/// Create a WiX script file that will be used as input to the WiX Compiler executable.
		/// </summary>
		/// <param name="wixScriptDirectory">The WiX script directory, used for stripping away the full path of the file name.</param>
		/// <param name="nwRfcSdkRootDir">The root directory where the SAP NW RFC SDK have been extracted.</param>
		/// <param name="scriptFile">The created FileInfo object representing the WiX script file.</param>
		private void CreateWixScriptFile(DirectoryInfo wixScriptDirectory, DirectoryInfo nwRfcSdkRootDir, FileInfo scriptFile)
		{
			_backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateWixScriptFile, string.Empty));
			var xmlData = GetWixTemplate();
			// The template is used as a composite format string, so indices 0 to 5 receive the
			// values below. Any literal brace in the template must be doubled, or Format throws a
			// FormatException.
			var stringReader = new StringReader(string.Format(CultureInfo.InvariantCulture, xmlData, 
				Model.ProductName, Model.Publisher, Model.ProductVersion, 
				_wixProductId, _wixUpgradeCode, Resources.WixDowngradeErrorMessage));

			var wixDocument = new XmlDocument();
			wixDocument.Load(stringReader);
			if(wixDocument.DocumentElement == null)
				throw new XmlException(Resources.NoDocumentElementErrorMessage);

			// Locate the XML-elements needed to build the script.
			XmlElement installDirElement = null;
			XmlElement componentGroupElement = null;
			XmlElement featureElement = null;
			// Only the first Product element is searched, because the loop breaks after it.
			// ComponentGroup and Feature must be direct children of that Product.
			for(var i = 0; i < wixDocument.DocumentElement.ChildNodes.Count; i++)
			{
				if(!(wixDocument.DocumentElement.ChildNodes[i] is XmlElement rootElement)) continue;
				// Element names are matched case-insensitively, and no namespace is checked.
				if(!rootElement.Name.Equals("Product", StringComparison.OrdinalIgnoreCase)) continue;

				// Locate the INSTALLDIR directory element.
				installDirElement = FindInstallDirElement(rootElement);

				// Locate ComponentGroup and Feature elements.
				for(var j = 0; j < rootElement.ChildNodes.Count; j++)
				{
					if(!(rootElement.ChildNodes[j] is XmlElement subElement)) continue;

					if(subElement.Name.Equals("ComponentGroup", StringComparison.OrdinalIgnoreCase))
						componentGroupElement = subElement;
					else if(subElement.Name.Equals("Feature", StringComparison.OrdinalIgnoreCase))
						featureElement = subElement;
				}
				break;
			}

			// Check all obvious potential errors.
			if(installDirElement == null)
				throw new XmlException(string.Format(CultureInfo.CurrentCulture, Resources.MissingElementErrorMessage, "Directory"));
			
			if(componentGroupElement == null)
				throw new XmlException(string.Format(CultureInfo.CurrentCulture, Resources.MissingElementErrorMessage, "ComponentGroup"));
			
			if(featureElement == null)
				throw new XmlException(string.Format(CultureInfo.CurrentCulture, Resources.MissingElementErrorMessage, "Feature"));
			
			// Create the directory part of the XML WiX script document.
			_backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateWixScriptFile, Resources.WixScriptDirectoryStructure));
			var filesDict = new Dictionary<FileInfo, string>();
			// The root folder's files go directly into INSTALLDIR. Each subfolder's ID hashes
			// its full chain built from the bare root name.
			CreateWixNwRfcSdkDirectoryStructure(nwRfcSdkRootDir, nwRfcSdkRootDir.Name, "INSTALLDIR",
				installDirElement, wixDocument, filesDict);

			// Create WiX directory sub-elements for uninstallation.
			_backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateWixScriptFile, Resources.WixScriptUninstallFolder));
			// The RemoveFolder component lets uninstall remove INSTALLDIR itself, which holds no
			// file of its own.
			WixAddFolderUninstallationComponent(componentGroupElement, wixDocument);
			if(_backgroundWorker.CancellationPending)
				throw new OperationCanceledException();

			// Create WiX directory for path modification for SAP NW RFC SDK library installation.
			_backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateWixScriptFile, Resources.WixScriptEnvModifications));
			// Both variants are always added, and the condition inside each one selects which of
			// them the installer applies.
			AddEnvironmentModificationToWix(true, featureElement, wixDocument);
			AddEnvironmentModificationToWix(false, featureElement, wixDocument);
			if(_backgroundWorker.CancellationPending)
				throw new OperationCanceledException();

			// Append the actual files as sub-elements to the WiX XML document.
			_backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateWixScriptFile, Resources.WixScriptAddFiles));
			AddFilesToVix(filesDict, componentGroupElement, wixDocument, wixScriptDirectory.FullName);
			if(_backgroundWorker.CancellationPending)
				throw new OperationCanceledException();

			_backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateWixScriptFile, Resources.WixScriptSaveFile));
			wixDocument.Save(scriptFile.FullName);
		}

		/// <summary>
		/// Create a WiX script directory- and file-structure representing the content extracted from the source archive file.
		/// The method calls itself recursively until all sub-directories and files have been handled.
		/// </summary>
		/// <param name="directory">Current directory.</param>
		/// <param name="directoryIdentification">The "outer directory identification name".</param>
		/// <param name="directoryId">The ID of the current directory element.</param>
		/// <param name="directoryXmlElement">The WiX DIRECTORY tag surrounding all sub-directories and fles.</param>
		/// <param name="wixDocument">An XML-element to create XML-elements and add attributes.</param>
		/// <param name="filesDict">All files marked for inclusion and their associated directory IDs.</param>
		private void CreateWixNwRfcSdkDirectoryStructure(DirectoryInfo directory, string directoryIdentification, string directoryId, XmlElement directoryXmlElement, 
		                                                 XmlDocument wixDocument, IDictionary<FileInfo, string> filesDict)
		{
			if(_backgroundWorker.CancellationPending)
				throw new OperationCanceledException();

			// Create directory structure.
			foreach(var subDir in directory.EnumerateDirectories())
			{
				var identification = CreateDirectoryIdentification(subDir, directoryIdentification);
				var id = CreateDirectoryId(identification);

				var subDirElement = wixDocument.CreateElement("Directory", directoryXmlElement.NamespaceURI);
				var attributeId = wixDocument.CreateAttribute("Id");
				attributeId.Value = id;
				var attributeName = wixDocument.CreateAttribute("Name");
				attributeName.Value = subDir.Name;
				subDirElement.Attributes.Append(attributeId);
				subDirElement.Attributes.Append(attributeName);
				directoryXmlElement.AppendChild(subDirElement);

				// Recursion goes depth-first, so the nesting of Directory elements mirrors the
				// folder tree on disk.
				CreateWixNwRfcSdkDirectoryStructure(subDir, identification, id, subDirElement, wixDocument, filesDict);
			}

			// Create list of all files for future processing at a different stage.
			foreach(var file in directory.EnumerateFiles())
			{
				if(_backgroundWorker.CancellationPending)
					throw new OperationCanceledException();

				// Files are only collected here. Their components are added to the ComponentGroup
				// later, after the uninstall and environment components. Every enumerated FileInfo
				// is a new object, so each one adds a new entry.
				filesDict[file] = directoryId;
			}
		}

		/// <summary>
		/// Work executed by the background thread. Prepares a temporary work directory, extracts the source archive, creates the
		/// WiX script file and builds the ".msi" Windows Installer file from it.
		/// </summary>
		private void HandleBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				// A fixed folder name in the temp path means every build reuses, and first wipes,
				// the same location.
				var workDirName = Path.Combine(Path.GetTempPath(), "_BuildNWRfcInstaller_");
				var workDirectory = new DirectoryInfo(workDirName);
				var nwRfcSdkDirectory = new DirectoryInfo(Path.Combine(workDirName, "x64"));

				// Create a temporary work directory.
				try
				{
					// Delete existing directory structure.
					if(workDirectory.Exists)
						DeleteRecursively(workDirectory);

					// Create new root directory.
					workDirectory.Create();
				}
				catch(IOException)
				{
					var progress = new ProgressData(Resources.Error, string.Format(CultureInfo.CurrentCulture, Resources.CannotCreateDirectory, workDirectory.FullName));
					_backgroundWorker.ReportProgress(0, progress);
					e.Result = false;
					return;
				}

				// Create NwRfc64_SDK_Directory structure.
				try
				{
					nwRfcSdkDirectory.Create();
				}
				catch(IOException)
				{
					var progress = new ProgressData(Resources.Error, string.Format(CultureInfo.CurrentCulture, Resources.CannotCreateDirectory, nwRfcSdkDirectory.FullName));
					_backgroundWorker.ReportProgress(0, progress);
					e.Result = false;
					return;
				}

				if(_backgroundWorker.CancellationPending)
				{
					// Result is set to null on every cancel path, because a cancelled run has no
					// meaningful result.
					e.Cancel = true;
					e.Result = null;
					return;
				}

				// Extract archive file either from a .ZIP or .SAR library file depending on the extension.
				var success = Model.IsNwRfcSdkSarFile
					? ExtractSapNwRfcSdkSarFile(Model.SapcarFileName, Model.NwRfcSdkFileName, nwRfcSdkDirectory)
					: ExtractSapNwRfcSdkZipFile(Model.NwRfcSdkFileName, nwRfcSdkDirectory);
				
				// Pointless to continue in case of error.
				if(!success)
				{
					e.Result = false;
					return;
				}

				if(_backgroundWorker.CancellationPending)
				{
					e.Cancel = true;
					e.Result = null;
					return;
				}

				// Locate the root directory of the extracted archive file.
				var nwRfcSdkRootDir = FindNwRfcSdkRoot(nwRfcSdkDirectory);
				// A null result means no lib folder holding sapnwrfc.dll exists anywhere under
				// x64, so there is nothing to package.
				if(nwRfcSdkRootDir == null)
				{
					var progress = new ProgressData(Resources.Error, string.Format(CultureInfo.CurrentCulture, Resources.SdkRootDirectoryNotFound, Model.NwRfcSdkFileName));
					_backgroundWorker.ReportProgress(0, progress);
					e.Result = false;
					return;
				}

				// Create WiX script file.
				var scriptFilename = Path.Combine(workDirName, "nwrfcsdk.wxs");
				var scriptFile = new FileInfo(scriptFilename);
				// The work directory is passed so that file sources become relative to SourceDir,
				// which matches the tools' working directory in CreateMsiFile.
				CreateWixScriptFile(workDirectory, nwRfcSdkRootDir, scriptFile);

				if(_backgroundWorker.CancellationPending)
				{
					e.Cancel = true;
					e.Result = null;
					return;
				}

				// Create the MSI-file.
				e.Result = CreateMsiFile(Model.WixExecutablesDirectory, scriptFile, Model.MsiFileName);
				
				if(_backgroundWorker.CancellationPending)
				{
					e.Cancel = true;
					e.Result = null;
				}
			}
			catch(OperationCanceledException)
			{
				e.Cancel = true;
				e.Result = null;
			}
		}

		/// <summary>
		/// Callback method that is called when the background task is finished. On success the next step is performed.
		/// </summary>
		private void HandleBackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Error must be checked first, and Cancelled second.
			// RunWorkerCompletedEventArgs.Result throws when either one is set, so reading Result
			// earlier would raise a new exception here.
			if(e.Error != null)
			{
				var progress = new ProgressData(Resources.Error, string.Format(CultureInfo.CurrentCulture, Resources.ExceptionErrorMessage, e.Error.Message));
				// Called directly rather than through ReportProgress because this handler already
				// runs on the UI thread, and the worker has finished, so it can no longer raise
				// ProgressChanged.
				HandleBackgroundWorkerProgressChanged(_backgroundWorker, new ProgressChangedEventArgs(100, progress));

				_progressBar.Style = ProgressBarStyle.Continuous;
				RaiseChangeEnabledButtons(new EnableWindowButtons(true, false, true));
				return;
			}
			
			// After a cancel the buttons and progress bar are left alone, because the wizard is
			// being closed by the Cancel action that caused it.
			if(e.Cancelled)
				return;

			// False means a failure that has already been reported, so only Back and Cancel are
			// offered again. True, or a result that is not a bool, moves on to the next step.
			if(e.Result is bool)
			{
				var result = (bool)e.Result;
				if(!result)
				{
					_progressBar.Style = ProgressBarStyle.Continuous;
					
					RaiseChangeEnabledButtons(new EnableWindowButtons(true, false, true));
					return;
				}
			}
			RaisePerformNext();
		}

		/// <summary>
		/// Callback method that shows the progress reported by the background thread.
		/// </summary>
		private void HandleBackgroundWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// ProgressChanged is raised on the UI thread. The lock also covers the direct call
			// from the completed handler.
			lock(_myLock)
			{
				if(!(e.UserState is ProgressData progress))
					return;

				if(!string.IsNullOrEmpty(progress.StatusText))
					_statusLabel.Text = string.Format(CultureInfo.CurrentCulture, Resources.InstallerBuildingStatusText, progress.StatusText);

				// A message with status text only updates the label and adds no line to the text
				// box.
				if(string.IsNullOrWhiteSpace(progress.Text))
					return;

				// A line break is added only between entries, so the log never starts with a blank
				// line.
				if(!string.IsNullOrWhiteSpace(_statusTextBox.Text))
					_statusTextBox.AppendText(Environment.NewLine);
				_statusTextBox.AppendText(progress.Text);
			}
		}

		protected override void Dispose(bool disposing)
		{
			if(disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		/// <summary>
		/// Complete visual initializing of all components in the panel.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(CreateInstallerControl));
			this._backgroundWorker = new BackgroundWorker();
			this._topPanel = new Panel();
			this._statusTextBox = new TextBox();
			this._statusLabel = new Label();
			this.label1 = new Label();
			this._progressBar = new ProgressBar();
			this._topPanel.SuspendLayout();
			this.SuspendLayout();
			//
			// _backgroundWorker
			//
			this._backgroundWorker.WorkerReportsProgress = true;
			this._backgroundWorker.WorkerSupportsCancellation = true;
			this._backgroundWorker.DoWork += this.HandleBackgroundWorkerDoWork;
			this._backgroundWorker.ProgressChanged += this.HandleBackgroundWorkerProgressChanged;
			this._backgroundWorker.RunWorkerCompleted += this.HandleBackgroundWorkerRunWorkerCompleted;
			//
			// _topPanel
			//
			this._topPanel.Controls.Add(this._progressBar);
			this._topPanel.Controls.Add(this._statusTextBox);
			this._topPanel.Controls.Add(this._statusLabel);
			this._topPanel.Controls.Add(this.label1);
			resources.ApplyResources(this._topPanel, "topPanel");
			this._topPanel.Name = "topPanel";
			//
			// _statusTextBox
			//
			resources.ApplyResources(this._statusTextBox, "statusTextBox");
			this._statusTextBox.Name = "statusTextBox";
			this._statusTextBox.ReadOnly = true;
			//
			// _statusLabel
			//
			resources.ApplyResources(this._statusLabel, "statusLabel");
			this._statusLabel.Name = "statusLabel";
			//
			// label1
			//
			resources.ApplyResources(this.label1, "label1");
			this.label1.Name = "label1";
			//
			// progressBar
			//
			resources.ApplyResources(this._progressBar, "progressBar");
			this._progressBar.Name = "progressBar";
			this._progressBar.Style = ProgressBarStyle.Marquee;
			//
			// CreateInstallerControl
			//
			resources.ApplyResources(this, "$this");
			this.AutoScaleMode = AutoScaleMode.Font;
			this.Controls.Add(this._topPanel);
			this.Name = "CreateInstallerControl";
			this._topPanel.ResumeLayout(false);
			this._topPanel.PerformLayout();
			this.ResumeLayout(false);
		}
	}
}
