namespace Elteno.Dxp.Deployment
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Reflection;

	using Elteno.Dxp.Framework.ModuleHandling;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;

	/// <summary>
	/// This class is responsible for reflecting in an assembly at deployment time.
	/// The class can be instantiated in a separate appDomain. 
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class RemoteAssemblyReflector : MarshalByRefObject
	{
		public AssemblyResolver AssemblyResolver
		{ get; }

		private string ErrorLogFile { get; }


		/// <summary>
		/// Defaults to true; when false, references that load successfully are never reported as
		/// unresolved.
		/// </summary>
		public bool RunningOutOfProcess { get; set; } = true; 




		/// <summary>
		/// Constructor.
		/// </summary>
		public RemoteAssemblyReflector()
		{
			// HighestVersion matching lets references bind to assemblies whose versions differ from the
			// requested one.
			AssemblyResolver = new AssemblyResolver(AssemblyResolver.MatchingStrategy.HighestVersion);
			AssemblyResolver.ConfigureForReflection();
		}

		/// <summary>
		/// Constructor.
		/// </summary>
		public RemoteAssemblyReflector(string errorLogFile, IntendedPlatform intendedPlatform)
			: this()
		{
			ErrorLogFile = errorLogFile;
			AssemblyResolver.ErrorLogFile = ErrorLogFile;
			AssemblyResolver.IntendedPlatform = intendedPlatform;
		}

		/// <summary>
		/// Sets the additional folders to search for assemblies.
		/// </summary>
		/// <param name="additionalBinFolders"></param>
		public void SetAdditionalBinFolders(string[] additionalBinFolders)
		{
			foreach (string folder in additionalBinFolders)
			{
				// Note that the folder is not mandatory and allows for some files not being present even though they are stated to being restricted to other client platforms
				AssemblyResolver.AddProbingPath(folder, false);
			}

			// Resolving starts only after all probing paths are added, so this should be called
			// once the folders are known.
			AssemblyResolver.StartResolving();
		}

		/// <summary>
		/// Adds assembly bindings for assemblies in this package.
		/// </summary>
		/// <param name="assemblyBindings"></param>
		public void AddAssemblyBindings(IEnumerable<AssemblyBinding> assemblyBindings)
		{
			AssemblyResolver.AddAssemblyBindings(assemblyBindings);
		}

		/// <summary>
		/// References to assemblies declared as referenced files.
		/// This method may be called multiple times.
		/// </summary>
		/// <param name="referencedFiles">These files are later included in the package, but needs
		/// to be able to load files not added to the package at this point in the validation.</param>
		/// <param name="referencedFilesInOtherPackage">These files are later included in another package, but needs
		/// to be able to load files not added to the package at this point in the validation.</param>
		public void AddReferencedFiles(IEnumerable<String> referencedFiles, IEnumerable<String> referencedFilesInOtherPackage )
		{
			AssemblyResolver.AddReferencedFiles(referencedFiles);
			AssemblyResolver.AddReferencedFilesInOtherPackages(referencedFilesInOtherPackage);
		}

		/// <summary>
		/// References to folders with assemblies that can be needed by the client runtime since they are implicitly loaded as dependencies.
		/// This method may be called multiple times.
		/// </summary>
		/// <param name="implicitResolvePaths">These folders are later included in the package, but needs
		/// to be able to load files not added to the package at this point in the validation.</param>
		public void AddImplicitResolvePaths(IEnumerable<String> implicitResolvePaths)
		{
			AssemblyResolver.AddImplicitResolvePaths(implicitResolvePaths);
		}

		/// <summary>
		/// assemblyList is accepted but not used by this method.
		/// </summary>
		public AssemblyMetadata Analyze(string filePath, out List<AssemblyName> unresolvedReferences, out List<string> reflectionIssues,
			List<string[]> assemblyList = null, bool noValidation = false)
		{
			// A full path is needed because a relative path would be resolved against the
			// process's current folder, which may differ in a separate domain.
			var assembly = AssemblyResolver.AssemblyFromPathLoader(Path.GetFullPath(filePath));

		    return GetMetadata(assembly, filePath, out unresolvedReferences, out reflectionIssues, noValidation);
		}

		private AssemblyMetadata GetMetadata(Assembly assembly, string filePath, out List<AssemblyName> unresolvedReferences, out List<string> reflectionIssues, 
			bool noValidation = false)
		{
			var metadata = new AssemblyMetadata(filePath);
			metadata.AssemblyFullName = assembly.FullName;
			if (assembly.GlobalAssemblyCache)
			{
				// An assembly resolved from the GAC may carry another version than the packaged file, so read the name from the file.
				metadata.AssemblyFullName = AssemblyName.GetAssemblyName(filePath).FullName;

			}

			// The out lists are always assigned, even when validation is skipped, so callers get
			// empty lists rather than null.
			reflectionIssues = new List<string>();
			unresolvedReferences = new List<AssemblyName>();

			metadata.AssemblyInformationalVersion = AssemblyInformation.GetInformationalVersion(assembly);
			metadata.AssemblyFileVersion = AssemblyInformation.GetFileVersion(assembly);

			if (!noValidation)
			{

				unresolvedReferences = GetReferences(assembly, metadata.References);

				reflectionIssues = new List<string>();

				// Types are inspected only when every reference resolved, since type loading would
				// otherwise fail on the missing ones.
				if (unresolvedReferences.Count == 0)
				{
					try
					{
						GetAddInsAndLicenses(assembly, metadata.AddIns, metadata.Licenses);
					}
					catch (ReflectionTypeLoadException rtle)
					{
						foreach(var e in rtle.LoaderExceptions)
						{
							if (e is FileNotFoundException fnfe)
							{
								// The loader's file name is parsed as an assembly name so it can
								// be matched against declared referenced files.
								var fileNameAssemblyName = new AssemblyName(fnfe.FileName);
								if (CheckIfReferencedFile(fileNameAssemblyName))
								{
									//We don't need the file yet since it will eventually be included in the analysis.
									continue;
								}

							}
							reflectionIssues.Add(e.Message);
						}
						
					}
				}
			}

			return metadata;
		}


		private List<AssemblyName> GetReferences(Assembly assembly, List<AssemblyReferenceMetadata> references)
		{
			List<AssemblyName> unresolvedReferences = new List<AssemblyName>();

			var modules = assembly.GetModules();
			foreach (var module in modules)
			{
				// Extra modules of a multi-module assembly are recorded by file name as
				// references; the manifest module is the assembly itself.
				if (module == assembly.ManifestModule)
					continue;
				AssemblyReferenceMetadata reference = new AssemblyReferenceMetadata(module.Name);
				if (references.Contains(reference) == false)
				{
					references.Add(reference);
				}

			}

			foreach (var assemblyName in assembly.GetReferencedAssemblies())
			{
				var isReferencedAssembly = false;
                var isReferencedAssemblyInOtherPacakge = false;
				try
				{
                    
					var referencedAssembly = AssemblyResolver.AssemblyFromNameLoader(assemblyName);

                    // GAC assemblies and declared referenced files count as referenced assemblies
                    // in the metadata.
                    isReferencedAssembly = referencedAssembly.GlobalAssemblyCache;
					isReferencedAssembly |= AssemblyResolver.IsSpecifiedReferencedFile(assemblyName.Name);
                    isReferencedAssemblyInOtherPacakge = AssemblyResolver.IsSpecifiedReferencedFileInOtherPackage(assemblyName.Name);

                    // A reference is unresolved only if it loaded from neither the GAC, declared
                    // files of this or another package, nor the resolver cache.
                    if (RunningOutOfProcess && !isReferencedAssembly && !isReferencedAssemblyInOtherPacakge && AssemblyResolver.GetAssemblyFromCache(assemblyName) == null)
                    {
	                    //If this is in the cache assembly  we knows its expected to be available to the Elteno runtime 
						unresolvedReferences.Add(assemblyName);
					}
				}
				catch (FileNotFoundException)
				{
					isReferencedAssembly = CheckIfReferencedFile(assemblyName);
					if (isReferencedAssembly == false)
						unresolvedReferences.Add(assemblyName);
				}
				catch (FileLoadException)
				{
					isReferencedAssembly = CheckIfReferencedFile(assemblyName);
					if (isReferencedAssembly == false)
						unresolvedReferences.Add(assemblyName);
				}

				AssemblyReferenceMetadata reference = new AssemblyReferenceMetadata(assemblyName.FullName);
				reference.IsReferencedAssembly = isReferencedAssembly;
				// Contains relies on the equality defined by AssemblyReferenceMetadata to avoid
				// duplicate entries across repeated calls.
				if (references.Contains(reference) == false)
				{
					references.Add(reference);
				}
			}

			return unresolvedReferences;
		}

		private bool CheckIfReferencedFile(AssemblyName assemblyName)
		{
			return AssemblyResolver.IsSpecifiedReferencedFile(assemblyName.Name) ||
				AssemblyResolver.IsSpecifiedReferencedFileInOtherPackage(assemblyName.Name);
		}


		/// <summary>
		/// Gets addIns and licenses for the (possibly physically loaded) assembly. May throw an exception
		/// </summary>
		/// <param name="assembly">Note that this might not be the actually loaded assembly but rather a redirection to a physcially loaded another assembly</param>
		/// <param name="addIns">List of addIns found</param>
		/// <param name="licenses">List of licenses found</param>
		private void GetAddInsAndLicenses(Assembly assembly, List<AddInMetadata> addIns, List<LicenseMetadata> licenses)
		{
			Type[] types;
			try
			{
				// A partial type load still yields the types that loaded, which are null-filtered
				// below.
				types = assembly.GetTypes();
			}
			catch (ReflectionTypeLoadException rtle)
			{
				types = rtle.Types;
			}

			foreach (Type t in types)
			{
				if (t == null)
					continue;

				if (IsAddInType(t))
				{
					addIns.Add(new AddInMetadata(t));
				}
				else if (IsLicenseType(t))
				{
					licenses.Add(new LicenseMetadata(t));
				}
			}
		}

		private static bool IsAddInType(Type t)
		{
			// Interfaces are compared by full name, so an IAddIn loaded from a different copy of
			// the framework assembly still matches.
			if (!t.IsAbstract && !t.IsInterface)
			{
				foreach (var interfaceType in t.GetInterfaces())
				{
					if (interfaceType.FullName == "Elteno.Dxp.Framework.AddIn.IAddIn")
					{
						return true;
					}
				}
			}

			return false;
		}

		private static bool IsLicenseType(Type t)
		{
			// Checks the type and every base class by full name until object; a type is either an
			// add-in or a license, never both, since add-ins are tested first.
			if (!t.IsAbstract && !t.IsInterface && !t.IsNestedPrivate)
			{
				// Step up the inheritance hierarchy until we've checked all types.
				while (t != typeof(object))
				{
					if (t.FullName == "Elteno.Dxp.Framework.License.License")
					{
						return true;
					}

					t = t.BaseType;
				}
			}

			return false;
		}
	}
}
