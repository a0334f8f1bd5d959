using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using Elteno.Dxp.Framework.ModuleHandling;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Deployment
{
	/// <summary>
	/// Creates a metadata handled for files.
	/// </summary>
	internal abstract class AssemblyReflector : IDisposable
	{
		protected RemoteAssemblyReflector RemoteReflector { get; set; }
		protected bool RunningOutOfProcess { get; set; }
		protected string ErrorLogFile { get; set; }

		/// <summary>
		/// Determines whether the file is a valid assembly,
		/// i.e. determines whether the extension is .EXE or .DLL.
		/// </summary>
		/// <param name="filePath">The full path to a file.</param>
		/// <returns><c>true</c> if the file has the assembly (EXE or DLL) extension; <c>false</c> otherwise.</returns>
		public static bool HasAssemblyExtension(string filePath)
		{
			if (string.IsNullOrEmpty(filePath))
			{
				return false;
			}

			// Lower-casing makes the extension test case-insensitive, so "X.DLL" also counts.
			filePath = filePath.ToLowerInvariant();

			return filePath.EndsWithOrdinal(".exe") || filePath.EndsWithOrdinal(".dll");
		}

		/// <summary>
		/// Gets the assembly name of a given assembly.
		/// </summary>
		/// <param name="filePath">The full path to a file.</param>
		/// <returns>An AssemblyName of the particular assembly.</returns>
		public static AssemblyName GetAssemblyName(string filePath)
		{
			try
			{
				return AssemblyName.GetAssemblyName(filePath);
			}
			catch (BadImageFormatException)
			{
				// Files that are not managed assemblies return null instead of throwing.
				return null;
			}
		}

		internal virtual AssemblyMetadata Analyze(string filePath, Set<AssemblyName> unresolvedReferences, out System.Collections.Generic.List<string> reflectionIssues,
			System.Collections.Generic.List<string[]> assemblyList = null, bool noValidation = false)
		{
			try
			{
				System.Collections.Generic.List<AssemblyName> references;
				var assemblyMetadata = RemoteReflector.Analyze(filePath, out references, out reflectionIssues, assemblyList, noValidation);

				// References the reflector could not resolve are added to the caller's set, so
				// they accumulate across calls.
				unresolvedReferences.AddRange(references);

				return assemblyMetadata;
			}
			catch (BadImageFormatException)
			{
				// A non-assembly file gives null metadata and an empty issue list, not an
				// exception.
				reflectionIssues = new System.Collections.Generic.List<string>();
				return null;
			}
			catch (Exception x)
			{
				// The log is written only out of process, when an error log file has been set; a
				// failing log write is ignored so the original error is still reported.
				if (RunningOutOfProcess && !string.IsNullOrEmpty(ErrorLogFile))
				{
					try
					{
						using (StreamWriter sw = File.AppendText(ErrorLogFile))
						{
							sw.WriteLine("Exception in AssemblyReflector.Analyze:");
							sw.WriteLine("FilePath: " + filePath);
							sw.WriteLine("Exception: " + x.Message);
							sw.WriteLine("StackTrace: " + x.StackTrace);
							if (x.InnerException != null)
							{
								sw.WriteLine("Exception: " + x.InnerException.Message);
								sw.WriteLine("StackTrace: " + x.InnerException.StackTrace);
							}
							sw.Flush();
						}
					}
					catch (Exception)
					{
						// Nothing to do if writing to the log fails...
					}
				}

				throw new InvalidOperationException(Localization.FormatInvariant("Failed to analyze {0}", filePath), x);
			}
		}

		/// <inheritdoc />
		public void Dispose()
		{
			Dispose(true);
		}

        protected virtual void Dispose(bool disposing)
        {
        }
	}
	/// <summary>
	/// Creates a metadata handled for files.
	/// </summary>
	internal class AssemblyReflectorInAppDomain : AssemblyReflector
	{
		private const string AppDomainName = "Probe";

		private AppDomain appDomain;
		private string appDomainConfigFile;
		private string configFilePath;

		/// <summary>
		/// Initializes a new instance of the <see cref="AssemblyReflectorInAppDomain"/> class.
		/// </summary>
		/// <param name="assemblyBindings">Assembly bindings.</param>
		public AssemblyReflectorInAppDomain(System.Collections.Generic.List<AssemblyBinding> assemblyBindings)
		{
			RemoteReflector = CreateRemoteAssemblyReflector(out appDomain, assemblyBindings, null);
		}

		private RemoteAssemblyReflector CreateRemoteAssemblyReflector(out AppDomain appDomain,
			System.Collections.Generic.List<AssemblyBinding> assemblyBindings, string[] binPathFolders)
		{
			var setup = new AppDomainSetup();

			setup.ApplicationName = "Elteno Deployment Assembly Reflector";
			// Shadow copying makes the probe domain load copies, so inspected assembly files are
			// not locked on disk.
			setup.ShadowCopyFiles = "true";
            var additionalBinFolders = Array.Empty<string>();
            if (binPathFolders != null && binPathFolders.Length > 0)
            {
                // The first folder becomes the application base; the rest are passed to the
                // reflector as extra probing folders.
                setup.ApplicationBase = binPathFolders[0];
                additionalBinFolders = binPathFolders.Skip(1).ToArray();
            }

			var doc = new XmlDocument { XmlResolver = null };

			var configurationBuilder = new ConfigurationBuilder(doc);
			if (assemblyBindings != null)
			{
				AssemblyBinding eltenoDeploymentBinding = null;
				foreach (var ab in assemblyBindings)
				{
					if (ab.AssemblyName.FullName.StartsWith("Elteno.Dxp.Deployment,", StringComparison.OrdinalIgnoreCase))
					{
						eltenoDeploymentBinding = ab;
						break;
					}
				}
				if (eltenoDeploymentBinding is object)
				{
					var exeFileName = Assembly.GetExecutingAssembly().GetName();
					var exeVer = exeFileName.Version;
					if (eltenoDeploymentBinding.MaxVersion > exeVer)
					{
						// Create two new AssemblyBinding's, one of which will be redundant. We lower the max version of the old
						// Elteno.Dxp.Deployment binding and create one new for the current version.
						assemblyBindings.Add(new AssemblyBinding(eltenoDeploymentBinding.AssemblyName.FullName,
							eltenoDeploymentBinding.AssemblyName.CodeBase,
							new Version(exeVer.Major, exeVer.Minor, exeVer.Build, exeVer.Revision + 1),
							eltenoDeploymentBinding.MaxVersion,
							false, false));
						assemblyBindings.Add(new AssemblyBinding(exeFileName.FullName,
							exeFileName.CodeBase,
							exeVer,
							exeVer,
							false, false));
						// The old binding ends just below the running version; a Version
						// component cannot be negative, so a zero component borrows from the one before.
						eltenoDeploymentBinding.MaxVersion = PreviousVersion(exeVer);
					}
				}

				configurationBuilder.Append(assemblyBindings);
			}

			appDomainConfigFile = Path.GetTempFileName();
			setup.ConfigurationFile = appDomainConfigFile;

			// For clean up afterwards.
			configFilePath = setup.ConfigurationFile;

			// Let the module module assembly handle its assembly reflection in another app domain.
			doc.Save(setup.ConfigurationFile);
			// The config file must be saved before the domain is created, because the domain reads
			// its bindings from it at creation.
			appDomain = AppDomain.CreateDomain(AppDomainName, null, setup);

			string location = Assembly.GetExecutingAssembly().Location;
			// The reflector type is created inside the probe domain from this assembly's file and
			// used through a proxy.
			var remoteReflector = (RemoteAssemblyReflector)appDomain.CreateInstanceFromAndUnwrap(location, typeof(RemoteAssemblyReflector).FullName);
			remoteReflector.SetAdditionalBinFolders(additionalBinFolders);
			remoteReflector.RunningOutOfProcess = false;
			return remoteReflector;
		}

		private static Version PreviousVersion(Version v)
		{
			if (v.Revision > 0)
			{
				return new Version(v.Major, v.Minor, v.Build, v.Revision - 1);
			}
			if (v.Build > 0)
			{
				return new Version(v.Major, v.Minor, v.Build - 1, ushort.MaxValue);
			}
			if (v.Minor > 0)
			{
				return new Version(v.Major, v.Minor - 1, ushort.MaxValue, ushort.MaxValue);
			}
			return new Version(v.Major - 1, ushort.MaxValue, ushort.MaxValue, ushort.MaxValue);
		}

		/// <inheritdoc />
		protected override void Dispose(bool disposing)
		{
			base.Dispose(disposing);

			if (disposing)
			{
				if (appDomain != null)
				{
					// Unloading the domain releases the assemblies it loaded; the config file is
					// then deleted.
					AppDomain.Unload(appDomain);
					appDomain = null;
				}
				if (configFilePath != null)
				{
					InternalIOUtilities.TryDeleteFile(configFilePath);
					configFilePath = null;
				}
			}
		}
	}
}
