using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using System.Xml;

using Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder.Properties;

namespace Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder
{
	/// <summary>
	/// Control for the create installer step.
	/// </summary>
	internal class CreateInstallerControl : InstallerBuilderStep
	{
		/// <summary>
		/// "*" is used both as the product id, which makes WiX generate a new product code on each
		/// build, and as the component Guid for files, which makes WiX generate a stable component
		/// GUID.
		/// </summary>
		const string WixProductId = "*";
		/// <summary>
		/// The upgrade code must stay the same across builds, or new packages will not recognise
		/// and upgrade earlier installs.
		/// </summary>
		const string WixUpgradeCode = "ADB643A4-B6D9-4084-9C6A-7E323BE5A8A5";		

		/// <summary>
		/// Initializes a new instance of the CreateInstallerControl class.
		/// </summary>
		/// <param name="model"></param>
		internal CreateInstallerControl(InstallerBuilderModel model)
			: base(model)
		{
			InitializeComponent();
			// An empty argument fills the status format until the first progress report.
			statusLabel.Text = string.Format(CultureInfo.CurrentCulture,
				Resources.InstallerBuildingStatusText, string.Empty);
		}

		/// <summary>
		/// Called when the step is entered.
		/// </summary>
		internal override void EnterStep()
		{
			progressBar.Style = ProgressBarStyle.Marquee;
			statusTextBox.Text = string.Empty;
			// Only the cancel button is enabled while the worker runs. RunWorkerAsync throws if
			// the worker is still busy from an earlier entry.
			RaiseChangeEnabledButtons(new EnableWindowButtons(false, false, true));
			backgroundWorker.RunWorkerAsync();
		}

		/// <summary>
		/// Called when the step is left.
		/// </summary>
		/// <returns></returns>
		internal override bool LeaveStep()
		{
			return true;
		}
		
		/// <summary>
		/// Called when the step is cancelled.
		/// </summary>
		internal override void Cancel()
		{
			backgroundWorker.CancelAsync();
		}

		/// <summary>
		/// Gets the WiX template to use.
		/// </summary>
		/// <returns>The WiX template to use.</returns>
		private static string GetWixTemplate()
		{
			const string WixTemplateResourceName = "Elteno.Dxp.Data.Adapters.Essbase.InstallerBuilder.Resources.WixTemplate.txt";
			
			var stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(WixTemplateResourceName);
			if (stream == null)
			{
				throw new ArgumentException(string.Format(CultureInfo.InvariantCulture,
					"An embedded resource with the name '{0}' could not be found", WixTemplateResourceName));
			}

			using (var streamReader = new StreamReader(stream))
			{
				return streamReader.ReadToEnd();
			}
		}

        /// <summary>
        /// Adds a component to a component group for uninstallation of the top folder of the directory structure.
        /// </summary>
        /// <param name="componentGroup">Component group to add the component to.</param>
        /// <param name="wixDocument">Wix document to add to.</param>
        private static void WixAddFolderUninstallationComponent(XmlElement componentGroup, XmlDocument wixDocument)
        {
            var component = wixDocument.CreateElement("Component", componentGroup.NamespaceURI);
            var idAttribute = wixDocument.CreateAttribute("Id");
            idAttribute.Value = "CompRemoveTopFolder";
            component.Attributes.Append(idAttribute);
            
            var directoryAttribute = wixDocument.CreateAttribute("Directory");
            directoryAttribute.Value = "INSTALLDIR";
            component.Attributes.Append(directoryAttribute);

            // A fresh GUID is made on every build, so the component code differs between built
            // packages.
            var guidAttribute = wixDocument.CreateAttribute("Guid");
            guidAttribute.Value = Guid.NewGuid().ToString();
            component.Attributes.Append(guidAttribute);

			// Win64 marks the component as 64-bit, so INSTALLDIR and the environment entries go to
			// the 64-bit locations. It matches the x64 files added in AddFilesToVix.
			var win64Attribute = wixDocument.CreateAttribute("Win64");
			win64Attribute.Value = "yes";
			component.Attributes.Append(win64Attribute);

            var removeFolder = wixDocument.CreateElement("RemoveFolder", component.NamespaceURI);
            idAttribute = wixDocument.CreateAttribute("Id");
            idAttribute.Value = "RemoveTopFolder";
            removeFolder.Attributes.Append(idAttribute);
            
            // With On set to "uninstall", INSTALLDIR is removed on uninstall once it is empty.
            var onAttribute = wixDocument.CreateAttribute("On");
            onAttribute.Value = "uninstall";
            removeFolder.Attributes.Append(onAttribute);

            component.AppendChild(removeFolder);

            componentGroup.AppendChild(component);
        }

		/// <summary>
		/// Adds an environment variable to WiX.
		/// </summary>
		/// <param name="name">Name of the environment variable.</param>
		/// <param name="value">Value of the environment variable.</param>
		/// <param name="privilegedUser">Is the environment variable to be created for privileged users.</param>
		/// <param name="componentElement">Wix component element.</param>
		/// <param name="wixDocument">Wix document.</param>
		private static void AddWixEnvironmentVariable(string name, string value, bool privilegedUser, XmlElement componentElement, XmlDocument wixDocument)
		{
			var prefix = privilegedUser ? "Priv" : string.Empty;
			var element = wixDocument.CreateElement("Environment", componentElement.NamespaceURI);

			var idAttribute = wixDocument.CreateAttribute("Id");
			// The "Priv" prefix keeps the Environment ids unique when the same variable is added
			// to both the privileged and the unprivileged component.
			idAttribute.Value = prefix + "ChangeEnvVar_" + name;
			element.Attributes.Append(idAttribute);

			var actionAttribute = wixDocument.CreateAttribute("Action");
			actionAttribute.Value = "set";
			element.Attributes.Append(actionAttribute);

			var nameAttribute = wixDocument.CreateAttribute("Name");
			nameAttribute.Value = name;
			element.Attributes.Append(nameAttribute);

			var partAttribute = wixDocument.CreateAttribute("Part");
			partAttribute.Value = "all";
			element.Attributes.Append(partAttribute);

			var permanentAttribute = wixDocument.CreateAttribute("Permanent");
			permanentAttribute.Value = "no";
			element.Attributes.Append(permanentAttribute);

			var systemAttribute = wixDocument.CreateAttribute("System");
			systemAttribute.Value = privilegedUser ? "yes" : "no";
			element.Attributes.Append(systemAttribute);

			var valueAttribute = wixDocument.CreateAttribute("Value");
			valueAttribute.Value = value;
			element.Attributes.Append(valueAttribute);
			componentElement.AppendChild(element);
		}

		/// <summary>
		/// Adds environment modification components and features to the WiX document.
		/// </summary>
		/// <param name="privilegedUser">Is the environment modification meant for
		/// privileged users.</param>
		/// <param name="featureElement">Feature XML element.</param>
		/// <param name="wixDocument">Wix Document.</param>
		private static void AddEnvironmentModificationToWix(bool privilegedUser, XmlElement featureElement, XmlDocument wixDocument)
		{
			var component = wixDocument.CreateElement("Component", featureElement.NamespaceURI);
			var idAttribute = wixDocument.CreateAttribute("Id");
			idAttribute.Value = privilegedUser ? "PrivCompModifyEnv" : "CompModifyEnv";
			component.Attributes.Append(idAttribute);

			var directoryAttribute = wixDocument.CreateAttribute("Directory");
			directoryAttribute.Value = "INSTALLDIR";
			component.Attributes.Append(directoryAttribute);

			var guidAttribute = wixDocument.CreateAttribute("Guid");
			guidAttribute.Value = Guid.NewGuid().ToString();
			component.Attributes.Append(guidAttribute);

			var win64Attribute = wixDocument.CreateAttribute("Win64");
			win64Attribute.Value = "yes";
			component.Attributes.Append(win64Attribute);

			var keyPathAttribute = wixDocument.CreateAttribute("KeyPath");
			keyPathAttribute.Value = "yes";
			component.Attributes.Append(keyPathAttribute);

			// "[INSTALLDIR]" is resolved by Windows Installer at install time, not here.
			AddWixEnvironmentVariable("DXP_EPM_HOME", "[INSTALLDIR]", privilegedUser, component, wixDocument);

			// This path must match the folder layout that CopyEssbaseClientFiles creates under the
			// client root, or the variable will point at a folder that is not installed.
			const string evalEssbasePath = @"[INSTALLDIR]common\EssbaseRTC-64\11.1.2.0";
			AddWixEnvironmentVariable("DXP_ESSBASEPATH", evalEssbasePath, privilegedUser, component, wixDocument);
			
			var conditionElement = wixDocument.CreateElement("Condition", featureElement.NamespaceURI);
			// "Privileged" is a standard Windows Installer property. The two conditions exclude
			// each other, so exactly one of the two environment components is installed: machine
			// variables for admins, user variables otherwise.
			conditionElement.InnerText = privilegedUser ? "Privileged" : "NOT Privileged";
			component.AppendChild(conditionElement);

			featureElement.AppendChild(component);
		}

		/// <summary>
		/// Adds files to the WiX document.
		/// </summary>
		/// <param name="files">Files to add to the WiX document.</param>
		/// <param name="componentGroup">Component group to add the files to.</param>
		/// <param name="wixDocument">Wix document to add to.</param>
		/// <param name="sourceDirLocation">SourceDir location.</param>
		private static void AddFilesToVix(IEnumerable<KeyValuePair<FileInfo, string>> files,
			XmlElement componentGroup, XmlDocument wixDocument, string sourceDirLocation)
		{
			foreach (var entry in files)
			{
				var file = entry.Key;
				var directoryId = entry.Value;

				var componentElement = wixDocument.CreateElement("Component", componentGroup.NamespaceURI);
				var idAttribute = wixDocument.CreateAttribute("Id");
				idAttribute.Value = CreateComponentId(file, directoryId);
				componentElement.Attributes.Append(idAttribute);

				var directoryAttribute = wixDocument.CreateAttribute("Directory");
				directoryAttribute.Value = directoryId;
				componentElement.Attributes.Append(directoryAttribute);

				var guidAttribute = wixDocument.CreateAttribute("Guid");
				// WixProductId is "*", which lets the WiX compiler generate the component GUID
				// from the file's install path. It stays the same across builds, unlike the
				// NewGuid used for the uninstall and environment components.
				guidAttribute.Value = WixProductId;
				componentElement.Attributes.Append(guidAttribute);

				var win64Attribute = wixDocument.CreateAttribute("Win64");
				win64Attribute.Value = "yes";
				componentElement.Attributes.Append(win64Attribute);

				var fileElement = wixDocument.CreateElement("File", componentGroup.NamespaceURI);
				idAttribute = wixDocument.CreateAttribute("Id");
				idAttribute.Value = CreateFileId(file, directoryId);
				fileElement.Attributes.Append(idAttribute);

				var keyPathAttribute = wixDocument.CreateAttribute("KeyPath");
				keyPathAttribute.Value = "yes";
				fileElement.Attributes.Append(keyPathAttribute);

				var sourceAttribute = wixDocument.CreateAttribute("Source");
				// Every occurrence of the work folder path is replaced with "SourceDir", so the
				// Source is relative to where candle and light run. This only works because the
				// script is written to, and compiled in, that same folder.
				sourceAttribute.Value = file.FullName.Replace(sourceDirLocation, "SourceDir");
				fileElement.Attributes.Append(sourceAttribute);

				var processorAttribute = wixDocument.CreateAttribute("ProcessorArchitecture");
				processorAttribute.Value = "x64";
				fileElement.Attributes.Append(processorAttribute);

				componentElement.AppendChild(fileElement);
				componentGroup.AppendChild(componentElement);
			}
		}

		/// <summary>
		/// Creates a directory identification for a directory.
		/// </summary>
		/// <param name="directory">Directory.</param>
		/// <param name="prefix">Prefix of the directory (ex directory containing this directory).</param>
		/// <returns>Directory identification string.</returns>
		private static string CreateDirectoryIdentification(DirectoryInfo directory, string prefix)
		{
			var builder = new StringBuilder(1024);
			builder.Append(prefix).Append(Path.DirectorySeparatorChar).Append(directory.Name);
			return builder.ToString();
		}

		/// <summary>
		/// Creates a directory id.
		/// </summary>
		/// <param name="directory">Directory identification.</param>
		/// <returns>Directory id.</returns>
		private static string CreateDirectoryId(string directory)
		{
			var provider = new SHA1CryptoServiceProvider();
			var bufferToCompute = new UTF8Encoding().GetBytes(directory);
			var buffer = provider.ComputeHash(bufferToCompute);
			return "D_" + BitConverter.ToString(buffer).Replace("-", string.Empty);
		}

		/// <summary>
		/// Creates a file id.
		/// </summary>
		/// <param name="file">File.</param>
		/// <param name="directoryId">Directory id.</param>
		/// <returns>File id.</returns>
		private static string CreateFileId(FileInfo file, string directoryId)
		{
			var provider = new SHA1CryptoServiceProvider();
			// The file name is joined with the directory id so that files with equal names in
			// different folders get different ids. It uses the same input as CreateComponentId, so
			// only the "F_" and "C_" prefixes keep the two ids apart.
			var bufferToCompute = new UTF8Encoding().GetBytes(file.Name + directoryId);
			var buffer = provider.ComputeHash(bufferToCompute);
			return "F_" + BitConverter.ToString(buffer).Replace("-", string.Empty);
		}

		/// <summary>
		/// Creates a component id.
		/// </summary>
		/// <param name="file">File.</param>
		/// <param name="directoryId">Directory id.</param>
		/// <returns>Component id.</returns>
		private static string CreateComponentId(FileInfo file, string directoryId)
		{
			var provider = new SHA1CryptoServiceProvider();
			var bufferToCompute = new UTF8Encoding().GetBytes(file.Name + directoryId);
			var buffer = provider.ComputeHash(bufferToCompute);
			return "C_" + BitConverter.ToString(buffer).Replace("-", string.Empty);
		}

        /// <summary>
        /// Finds the installdir element.
        /// </summary>
        /// <param name="element">Element to start examining.</param>
        /// <returns>Install dir element or null if installdir element could not be found.</returns>
        private static XmlElement FindInstallDirElement(XmlElement element)
        {
            for (int ii = 0; ii < element.ChildNodes.Count; ++ii)
            {
                var childElement = element.ChildNodes[ii] as XmlElement;
                if (childElement != null)
                {
                    //We are interested in all directory elements
                    if (childElement.Name.Equals("Directory", StringComparison.OrdinalIgnoreCase))
                    {
                        //Check for InstallDir directory
                        if (string.Equals(childElement.GetAttribute("Id"), "INSTALLDIR", StringComparison.Ordinal))
                        {
                            return childElement;
                        }
                        
                        //Search children for installdir
                        var foundElement = FindInstallDirElement(childElement);
                        if (foundElement != null)
                        {
                            return foundElement;
                        }
                    }
                }
            }

            return null;
        }

		/// <summary>
		/// Creates a msi file from a WiX source file.
		/// </summary>
		/// <param name="wixExecutablesDirectory">Directory with wix executables.</param>
		/// <param name="sourceFile">WiX source file.</param>
		/// <param name="msiFile">File to save the msi to.</param>
		/// <returns>True if the creation succeeded, false if not.</returns>
		private bool CreateMsiFile(string wixExecutablesDirectory, FileInfo sourceFile, string msiFile)
		{
			backgroundWorker.ReportProgress(0, new ProgressData(
				Resources.CreateMsiFile, Resources.WixScriptCompiler));
			
			//Create bat file, but we cannot redirect output because of limitations in the 
			//candle.exe
			var batFile = Path.Combine(sourceFile.DirectoryName ?? string.Empty, "Compile.bat");
			var batFileWriter = new StreamWriter(batFile);
			batFileWriter.WriteLine("@echo off");
			batFileWriter.Write('\"');
			batFileWriter.Write(Path.Combine(wixExecutablesDirectory, "Candle.exe"));
			batFileWriter.Write("\" -nologo \"");
			batFileWriter.Write(sourceFile.FullName);
			batFileWriter.WriteLine('\"');
			batFileWriter.Close();
			
			var argumentsBuilder = new StringBuilder(1024);
			argumentsBuilder.Append("/C \"").Append(batFile).Append('\"');
			var process = new Process
			{
				StartInfo =
				{
					FileName = "cmd",
					Arguments = argumentsBuilder.ToString(),
					UseShellExecute = false,
					CreateNoWindow = true,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true
				}
			};
			process.StartInfo.WorkingDirectory = sourceFile.DirectoryName ?? string.Empty;

			if(!process.Start())
			{
				throw new InvalidOperationException(
					string.Format(CultureInfo.CurrentCulture, Resources.ProcessDidNotStartExceptionMessage, argumentsBuilder));
			}

			//We need to first read standard output and then wait for process exit. Swapping the two lines
			//may cause the process to deadlock. This is true especially if the process writes a lot of text.
			process.BeginErrorReadLine();
			var standardOutput = new StreamReader(process.StandardOutput.BaseStream).ReadToEnd();
			process.WaitForExit();
			
			//From now on we know the process has exited.
			var exitCode = process.ExitCode;
			
			// A cancel requested while the tool ran is only noticed here, after it has exited; the
			// tool itself is not stopped.
			if (backgroundWorker.CancellationPending)
			{
				throw new OperationCanceledException();
			}

			standardOutput = standardOutput.Trim();
			if (exitCode != 0)
			{
				//Error occurred
				var progressData = new ProgressData(Resources.Error,
					string.Format(CultureInfo.CurrentCulture, Resources.WixCompilerFailed, exitCode, standardOutput.Trim()));
				backgroundWorker.ReportProgress(0, progressData);
				return false;
			}

			if (!string.IsNullOrEmpty(standardOutput))
			{
				backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateMsiFile, standardOutput));
			}

			if (backgroundWorker.CancellationPending)
			{
				throw new OperationCanceledException();
			}

			backgroundWorker.ReportProgress(0, new ProgressData(
				Resources.CreateMsiFile, Resources.WixScriptLinker));
			var linkerBatFile = Path.Combine(sourceFile.DirectoryName ?? string.Empty, "Linker.bat");
			var linkerBatFileWriter = new StreamWriter(linkerBatFile);
			linkerBatFileWriter.WriteLine("@echo off");

			linkerBatFileWriter.Write('\"');
			linkerBatFileWriter.Write(Path.Combine(wixExecutablesDirectory, "Light.exe"));
			// -wx turns warnings into errors, so any linker warning fails the build. ICE61
			// validation is suppressed.
			linkerBatFileWriter.Write(@""" -nologo -wx -sice:ICE61 -ext WixUIExtension ");
			linkerBatFileWriter.Write("-cultures:en-us -pdbout \"");
			linkerBatFileWriter.Write(Path.Combine(sourceFile.DirectoryName ?? string.Empty, Path.GetFileNameWithoutExtension(sourceFile.Name) + ".wixpdb"));
			linkerBatFileWriter.Write("\" -o \"");
			linkerBatFileWriter.Write(msiFile);
			linkerBatFileWriter.Write("\" \"");
			// This is the .wixobj that candle writes next to the .wxs, because candle runs in the
			// script folder with no -o option.
			linkerBatFileWriter.Write(Path.Combine(sourceFile.DirectoryName ?? string.Empty, Path.GetFileNameWithoutExtension(sourceFile.Name) + ".wixobj"));
			linkerBatFileWriter.WriteLine('\"');
			linkerBatFileWriter.Close();

			argumentsBuilder = new StringBuilder(1024);
			argumentsBuilder.Append("/C \"").Append(linkerBatFile).Append('\"');
			process = new Process
			{
				StartInfo =
				{
					FileName = "cmd",
					Arguments = argumentsBuilder.ToString(),
					UseShellExecute = false,
					CreateNoWindow = true,
					RedirectStandardInput = true,
					RedirectStandardOutput = true,
					RedirectStandardError = true
				}
			};
			process.StartInfo.WorkingDirectory = sourceFile.DirectoryName ?? string.Empty;

			if(!process.Start())
			{
				throw new InvalidOperationException(
					string.Format(CultureInfo.CurrentCulture, Resources.ProcessDidNotStartExceptionMessage, argumentsBuilder));
			}

			//We need to first read standard output and then wait for process exit. Swapping the two lines
			//may cause the process to deadlock. This is true especially if the process writes a lot of text.
			process.BeginErrorReadLine();
			standardOutput = new StreamReader(process.StandardOutput.BaseStream).ReadToEnd();
			process.WaitForExit();
			exitCode = process.ExitCode;
			if (backgroundWorker.CancellationPending)
			{
				throw new OperationCanceledException();
			}

			standardOutput = standardOutput.Trim();
			if (exitCode != 0)
			{
				//Error occurred
				var progressData = new ProgressData(Resources.Error,
					string.Format(CultureInfo.CurrentCulture, Resources.WixLinkerFailed, exitCode, standardOutput.Trim()));
				backgroundWorker.ReportProgress(0, progressData);
				return false;
			}

			if (string.IsNullOrEmpty(standardOutput))
			{
				return true;
			}
			
			backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateMsiFile, standardOutput));
			return true;
		}

		/// <summary>
		/// Copies Essbase client files.
		/// </summary>
		/// <param name="destinationRootDir">Destination root directory.</param>
		private void CopyEssbaseClientFiles(DirectoryInfo destinationRootDir)
		{
			backgroundWorker.ReportProgress(0, new ProgressData(Resources.OracleEssbaseClientFileExtraction, string.Empty));

			//Copy bin files
			var sourceBinDir = new DirectoryInfo(Path.Combine(Model.EpmOracleHomeDirectory, "bin"));
			var binDir = destinationRootDir.CreateSubdirectory("bin");
			foreach (var file in sourceBinDir.EnumerateFiles())
			{
				// CopyTo without overwrite throws if the file already exists. The target folders
				// are new after the work folder is cleaned, so that does not happen here.
				file.CopyTo(Path.Combine(binDir.FullName, file.Name));
				if (backgroundWorker.CancellationPending)
				{
					throw new OperationCanceledException();
				}
			}

			//Copy EssbaseRTC-64 directory and all content recursively
			var sourceEvalEssbaseDir = new DirectoryInfo(Path.Combine(Model.EpmOracleHomeDirectory,
				@"common\EssbaseRTC-64\11.1.2.0"));
			var evalEssbaseDir = destinationRootDir.CreateSubdirectory(@"common\EssbaseRTC-64\11.1.2.0");
			CopyRecursively(sourceEvalEssbaseDir, evalEssbaseDir);
		}

		/// <summary>
		/// Copies a directory recursively.
		/// </summary>
		/// <param name="sourceDir">Source directory.</param>
		/// <param name="destinationDir">Destination directory.</param>
		private void CopyRecursively(DirectoryInfo sourceDir, DirectoryInfo destinationDir)
		{
			if (backgroundWorker.CancellationPending)
			{
				throw new OperationCanceledException();
			}
			
			if (!destinationDir.Exists)
			{
				destinationDir.Create();
			}

			foreach (var directory in sourceDir.EnumerateDirectories())
			{
				CopyRecursively(directory,
					new DirectoryInfo(Path.Combine(destinationDir.FullName, directory.Name)));
			}
			
			foreach (var file in sourceDir.EnumerateFiles())
			{
				file.CopyTo(Path.Combine(destinationDir.FullName, file.Name));
				if (backgroundWorker.CancellationPending)
				{
					throw new OperationCanceledException();
				}
			}
		}

		/// <summary>
		/// Deletes a directory recursively.
		/// </summary>
		/// <param name="dir">Directory to delete.</param>
		private void DeleteRecursively(DirectoryInfo dir)
		{
			if (backgroundWorker.CancellationPending)
			{
				throw new OperationCanceledException();
			}

			// Subfolders are handled before the files of this folder; cancellation is checked once
			// per folder and after each file.
			foreach (var directory in dir.GetDirectories())
			{
				DeleteRecursively(directory);
			}

			foreach (var file in dir.GetFiles())
			{
				if ((file.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
				{
					// Read-only files are cleared first, because File.Delete throws on them.
					file.Attributes &= ~FileAttributes.ReadOnly;
				}
				file.Delete();

				if (backgroundWorker.CancellationPending)
				{
					throw new OperationCanceledException();
				}
			}
		}

		/// <summary>
		/// Creates the wix script file.
		/// </summary>
		/// <param name="wixScriptDirectory">Wix script directory.</param>
		/// <param name="essbaseClientRootDir">Essbase client root directory.</param>
		/// <param name="scriptFile">Script file to create.</param>
		private void CreateWixScriptFile(DirectoryInfo wixScriptDirectory, DirectoryInfo essbaseClientRootDir, FileInfo scriptFile)
		{
			backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateWixScriptFile, string.Empty));

			//Get wix template from where it was compiled in
			var baseWixScript = GetWixTemplate();

			//Convert to a stream reader
			var baseWixStringReader = new StringReader(string.Format(CultureInfo.InvariantCulture,
				baseWixScript, Model.ProductName, Model.Publisher, Model.ProductVersion, WixProductId, WixUpgradeCode,
				Resources.WixDowngradeErrorMessage));
			
			//Load the wix template
			var wixDocument = new XmlDocument();
			wixDocument.Load(baseWixStringReader);

			if (wixDocument.DocumentElement == null)
			{
				throw new XmlException(Resources.NoDocumentElementErrorMessage);
			}

			XmlElement installDirDirectoryElement = null;
			XmlElement componentGroupElement = null;
			XmlElement featureElement = null;
			// Only the first Product element under the root is examined; the break leaves the loop
			// after it.
			foreach (var element in wixDocument.DocumentElement.ChildNodes)
			{
				//Search for product element
				var productElement = element as XmlElement;
				if (productElement != null && productElement.Name.Equals("Product", StringComparison.OrdinalIgnoreCase))
				{
                    //Search for required elements
                    installDirDirectoryElement = FindInstallDirElement(productElement);
					foreach (var productChildElement in productElement.ChildNodes)
					{
						var childElement = productChildElement as XmlElement;
						if (childElement != null)
						{
							if (childElement.Name.Equals("ComponentGroup", StringComparison.OrdinalIgnoreCase))
							{
								componentGroupElement = childElement;
							}
							else if (childElement.Name.Equals("Feature", StringComparison.OrdinalIgnoreCase))
							{
								featureElement = childElement;
							}
						}
					}

					break;
				}
			}
			
			if (installDirDirectoryElement == null)
			{
				throw new XmlException(string.Format(CultureInfo.CurrentCulture, Resources.MissingElementErrorMessage, "Directory"));
			}

			if (componentGroupElement == null)
			{
				throw new XmlException(string.Format(CultureInfo.CurrentCulture, Resources.MissingElementErrorMessage, "ComponentGroup"));
			}

			if (featureElement == null)
			{
				throw new XmlException(string.Format(CultureInfo.CurrentCulture, Resources.MissingElementErrorMessage, "Feature"));
			}

			//Create directory structure & parse the files
			backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateWixScriptFile,
				Resources.WixScriptDirectoryStructure));

            var filesDict = new Dictionary<FileInfo, string>();

            //Start with Oracle Essbase
			CreateOracleEssbaseClientDirectoryStructure(essbaseClientRootDir, essbaseClientRootDir.Name,
				CreateDirectoryId(essbaseClientRootDir.Name), installDirDirectoryElement, wixDocument, filesDict);

            //Uninstall folder
            backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateWixScriptFile, Resources.WixScriptUninstallFolder));
            WixAddFolderUninstallationComponent(componentGroupElement, wixDocument);

			if (backgroundWorker.CancellationPending)
			{
				throw new OperationCanceledException();
			}

			//Environment modifications
			backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateWixScriptFile, Resources.WixScriptEnvModifications));
			AddEnvironmentModificationToWix(true, featureElement, wixDocument);
			AddEnvironmentModificationToWix(false, featureElement, wixDocument);

			if (backgroundWorker.CancellationPending)
			{
				throw new OperationCanceledException();
			}

			//Only now we have the whole directory structure, we can add the files
			backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateWixScriptFile, Resources.WixScriptAddFiles));
			// The work folder path passed here is the prefix that is turned into SourceDir in each
			// file's Source.
			AddFilesToVix(filesDict, componentGroupElement, wixDocument, wixScriptDirectory.FullName);

			if (backgroundWorker.CancellationPending)
			{
				throw new OperationCanceledException();
			}

			//Save the wix script file
			backgroundWorker.ReportProgress(0, new ProgressData(Resources.CreateWixScriptFile, Resources.WixScriptSaveFile));
			wixDocument.Save(scriptFile.FullName);
		}

		/// <summary>
		/// Creates the oracle essbase client directory structure.
		/// </summary>
		/// <param name="directory">Directory to parse.</param>
		/// <param name="directoryIdentification">Directory identification (none unique).</param>
		/// <param name="directoryId">Directory id (unique).</param>
		/// <param name="directoryXmlElement">Directory element in Wix script.</param>
		/// <param name="wixDocument">Wix document.</param>
		/// <param name="filesDict">File dictionary to populate.</param>
		private void CreateOracleEssbaseClientDirectoryStructure(DirectoryInfo directory,
			string directoryIdentification, string directoryId, XmlElement directoryXmlElement,
			XmlDocument wixDocument, IDictionary<FileInfo, string> filesDict)
		{
			if (backgroundWorker.CancellationPending)
			{
				throw new OperationCanceledException();
			}

			foreach (var subDirectory in directory.EnumerateDirectories())
			{
				// The identification chains parent names with the directory separator, so two
				// folders with the same name under different parents get different identifications
				// and therefore different ids.
				var subDirectoryIdentification = CreateDirectoryIdentification(subDirectory, directoryIdentification);
				// The id is a SHA1 of the relative path identification, so it is the same on every
				// build for the same layout and always a valid WiX identifier. For example
				// "EPM_Oracle_Home\bin" hashes to "D_" followed by 40 hex digits, 42 characters in
				// all.
				var subDirectoryId = CreateDirectoryId(subDirectoryIdentification);
				var subDirectoryXmlElement = wixDocument.CreateElement("Directory", directoryXmlElement.NamespaceURI);
				var idAttribute = wixDocument.CreateAttribute("Id");
				idAttribute.Value = subDirectoryId;
				var nameAttribute = wixDocument.CreateAttribute("Name");
				nameAttribute.Value = subDirectory.Name;
				subDirectoryXmlElement.Attributes.Append(idAttribute);
				subDirectoryXmlElement.Attributes.Append(nameAttribute);
				directoryXmlElement.AppendChild(subDirectoryXmlElement);

				//Recursively call this method for the directory
				CreateOracleEssbaseClientDirectoryStructure(subDirectory, subDirectoryIdentification,
					subDirectoryId, subDirectoryXmlElement, wixDocument, filesDict);
			}

			//Parse the files
			foreach (var file in directory.EnumerateFiles())
			{
				if (backgroundWorker.CancellationPending)
				{
					throw new OperationCanceledException();
				}
				
				// Later entries for the same FileInfo overwrite earlier ones; each file maps to
				// the id of the directory it was found in, which is the Directory element its
				// component will reference.
				filesDict[file] = directoryId;
			}
		}
		
		private void HandleBackgroundWorkerDoWork(object sender, DoWorkEventArgs e)
		{
			try
			{
				//Create a temp directory we work in
				var tempDir = Path.Combine(Path.GetTempPath(), "_BuildDxpEssbaseClientInstaller_");
				var root = new DirectoryInfo(tempDir);
				var essbaseClientRootDir = new DirectoryInfo(Path.Combine(tempDir, "EPM_Oracle_Home"));
				try
				{
					if (root.Exists)
					{
						// DeleteRecursively deletes files only and leaves the emptied subfolders
						// in place. Create on a folder that already exists does nothing.
						DeleteRecursively(root);
					}
					root.Create();
				}
				catch (IOException)
				{
					var message = Resources.CannotCreateDirectory;
					var progressData = new ProgressData(Resources.Error, string.Format(CultureInfo.CurrentCulture, message, root.FullName));
					backgroundWorker.ReportProgress(0, progressData);
					e.Result = false;
					return;
				}

				try
				{
					essbaseClientRootDir.Create();
				}
				catch (IOException)
				{
					var message = Resources.CannotCreateDirectory;
					var progressData = new ProgressData(Resources.Error, string.Format(CultureInfo.CurrentCulture, message, essbaseClientRootDir.FullName));
					backgroundWorker.ReportProgress(0, progressData);
					e.Result = false;
					return;
				}

				if (backgroundWorker.CancellationPending)
				{
					e.Cancel = true;
					e.Result = null;
					return;
				}

				//Copy Essbase client files
				CopyEssbaseClientFiles(essbaseClientRootDir);

				//Create the Wix files that should be a part of the installer
				var wixScriptFile = new FileInfo(Path.Combine(tempDir, "EssbaseClient.wxs"));
				CreateWixScriptFile(root, essbaseClientRootDir, wixScriptFile);

				if (backgroundWorker.CancellationPending)
				{
					e.Cancel = true;
					e.Result = null;
					return;
				}

				//Create the msi file
				//The writers and readers are closed at this point
				e.Result = CreateMsiFile(Model.WixExecutablesDirectory, wixScriptFile, Model.MsiFileName);

				if (backgroundWorker.CancellationPending)
				{
					e.Cancel = true;
					e.Result = null;
				}
			}
			catch (OperationCanceledException)
			{
				e.Cancel = true;
				e.Result = null;
			}
		}

		private void HandleBackgroundWorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			if (e.Error != null)
			{
				var progressData = new ProgressData(Resources.Error,
					string.Format(CultureInfo.CurrentCulture, Resources.ExceptionErrorMessage, e.Error.Message, e.Error + string.Empty));
				// The handler is called directly with percentage 100; this is safe because
				// RunWorkerCompleted runs on the UI thread.
				HandleBackgroundWorkerProgressChanged(backgroundWorker, new ProgressChangedEventArgs(100, progressData));
				progressBar.Style = ProgressBarStyle.Continuous;
				RaiseChangeEnabledButtons(new EnableWindowButtons(true, false, true));
				return;
			}

			// On cancel the buttons and progress bar are left unchanged here.
			if (e.Cancelled)
			{
				return;
			}

			// Result is null when cancelled. Only an explicit false stops the wizard from moving
			// on to the next step.
			var result = e.Result as bool?;
			if (result.HasValue && !result.Value) //Building the MSI failed
			{
				progressBar.Style = ProgressBarStyle.Continuous;
				RaiseChangeEnabledButtons(new EnableWindowButtons(true, false, true));
				return;
			}

			RaisePerformNext();
		}

		private void HandleBackgroundWorkerProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			lock (myLock)
			{
				var progressData = e.UserState as ProgressData;
				if (progressData == null)
				{
					return;
				}

				if (!string.IsNullOrEmpty(progressData.StatusText))
				{
					statusLabel.Text = string.Format(CultureInfo.CurrentCulture,
						Resources.InstallerBuildingStatusText, progressData.StatusText);
				}

				// If only the status text is given, the label is updated but nothing is appended
				// to the log box.
				if (string.IsNullOrWhiteSpace(progressData.Text))
				{
					return;
				}

				// Lines are separated by a newline, so the log box never starts with an empty
				// line.
				if (!string.IsNullOrWhiteSpace(statusTextBox.Text))
				{
					statusTextBox.AppendText(Environment.NewLine);
				}

				statusTextBox.AppendText(progressData.Text);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region Component Designer generated code

		/// <summary>
		/// Required private designer variable.
		/// </summary>
		private IContainer components = null;
		private readonly object myLock = new object();

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			var resources = new ComponentResourceManager(typeof(CreateInstallerControl));
			backgroundWorker = new BackgroundWorker();
			topPanel = new Panel();
			progressBar = new ProgressBar();
			statusTextBox = new TextBox();
			statusLabel = new Label();
			label1 = new Label();
			topPanel.SuspendLayout();
			SuspendLayout();
			// 
			// backgroundWorker
			// 
			backgroundWorker.WorkerReportsProgress = true;
			backgroundWorker.WorkerSupportsCancellation = true;
			backgroundWorker.DoWork += HandleBackgroundWorkerDoWork;
			backgroundWorker.ProgressChanged += HandleBackgroundWorkerProgressChanged;
			backgroundWorker.RunWorkerCompleted += HandleBackgroundWorkerRunWorkerCompleted;
			// 
			// topPanel
			// 
			topPanel.Controls.Add(progressBar);
			topPanel.Controls.Add(statusTextBox);
			topPanel.Controls.Add(statusLabel);
			topPanel.Controls.Add(label1);
			resources.ApplyResources(topPanel, "topPanel");
			topPanel.Name = "topPanel";
			// 
			// progressBar
			// 
			resources.ApplyResources(progressBar, "progressBar");
			progressBar.Name = "progressBar";
			progressBar.Style = ProgressBarStyle.Marquee;
			// 
			// statusTextBox
			// 
			resources.ApplyResources(statusTextBox, "statusTextBox");
			statusTextBox.Name = "statusTextBox";
			statusTextBox.ReadOnly = true;
			// 
			// statusLabel
			// 
			resources.ApplyResources(statusLabel, "statusLabel");
			statusLabel.Name = "statusLabel";
			// 
			// label1
			// 
			resources.ApplyResources(label1, "label1");
			label1.Name = "label1";
			// 
			// $this
			// 
			resources.ApplyResources(this, "$this");
			AutoScaleMode = AutoScaleMode.Font;
			Controls.Add(topPanel);
			Name = "CreateInstallerControl";
			topPanel.ResumeLayout(false);
			topPanel.PerformLayout();
			ResumeLayout(false);
		}

		/// <summary>
		/// Data for reporting progress.
		/// </summary>
		private class ProgressData
		{
			internal ProgressData(string statusText, string text)
			{
				StatusText = statusText;
				Text = text;
			}
				
			internal string StatusText { get; private set; }
			
			internal string Text { get; private set; }
		}

		private Panel topPanel;
		private TextBox statusTextBox;
		private Label statusLabel;
		private Label label1;
		private BackgroundWorker backgroundWorker;
		private ProgressBar progressBar;
		#endregion
	}
}
