namespace Elteno.Dxp.Deployment
{
	using System;
	using System.Collections.Concurrent;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.IO;
	using System.IO.Compression;
	using System.Net;
	using System.Reflection;
	using System.Text;
	using System.Threading.Tasks;

	using Elteno.Dxp.Deployment.Properties;
	using Elteno.Dxp.Framework.ModuleHandling;
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Internal.Utilities;
	using Elteno.Dxp.Internal.Utilities.Collections;
	using Elteno.Dxp.Services.CommunicationUtilities;
	using Elteno.Dxp.Services.Deployment;
	using Elteno.Dxp.Services;
	using Elteno.Dxp.Services.ZalviniaSoapServices;
	using IntendedClient = Elteno.Dxp.Framework.ModuleHandling.IntendedClient;

	/// <summary>
	/// Represents a distribution, which can consist of several packages.
	/// A distribution can be stored on the server, and then published at a later time.
	/// </summary>
	internal sealed class Distribution : IDisposable
	{
        private List<PackageReference> packageReferences = new List<PackageReference>();
        private bool isDisposed = false;
        private readonly CabCompressionLevel cabCompressionLevel = CabCompressionLevel.Min;
        private readonly CompressionLevel zipCompressionLevel = CompressionLevel.Fastest;
        private int maxDegreeOfParallelism = -1;

        // Maintained to allow for conversion from old distribution format to new distribution format.
        private const string MetadataZipEntry = "Metadata.xml";
        private DistributionMetadata metadata;
        private PublicationState publicationState;
        private bool createdAsEmpty;

        // required by Load method.
        private Distribution() { }

        /// <summary>
        /// Constructor from metadata without any content
        /// </summary>
        /// <param name="metadata"></param>
        public Distribution(DistributionMetadata metadata) : this()
        {
            // The metadata's package list is wrapped as metadata-only references, which have no
            // loaded Package until downloaded.
            Robustness.ValidateArgumentNotNull("metadata", metadata);
            this.metadata = metadata;
            foreach (PackageMetadata i in metadata.Packages)
            {
                packageReferences.Add(new PackageReference(i));
            }
        }

        public Distribution(string name, string description, string version)
            : this(name, description, version, CabCompressionLevel.Normal, System.IO.Compression.CompressionLevel.Fastest)
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Distribution"/> class.
        /// </summary>
        /// <param name="name"></param>
        /// <param name="description"></param>
        /// <param name="version"></param>
        /// <param name="cabCompressionLevel"></param>
        /// <param name="zipCompressionLevel"></param>
        public Distribution(string name, string description, string version, CabCompressionLevel cabCompressionLevel, CompressionLevel zipCompressionLevel)
            : this(new DistributionMetadata())
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("name", name);
            Name = name;
            Description = description;
            Version = version;
            this.cabCompressionLevel = cabCompressionLevel;
            this.zipCompressionLevel = zipCompressionLevel;
        }

        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Performance", "CA1819:PropertiesShouldNotReturnArrays")]
        public Distribution(string name, string description, string version, List<PackageReference> packageReferences)
            : this(name, description, version, CabCompressionLevel.Normal, CompressionLevel.Fastest)
        {
            // The list is used as given, not copied, so changes the caller makes to it later also
            // change this distribution.
            this.packageReferences = packageReferences;
        }

        #region Publication state
        public PublicationState State
        {
            get
            {
                ValidateNotDisposed();
                return publicationState;
            }
            set
            {
                ValidateNotDisposed();
                publicationState = value;
            }
        }

        public bool CreatedAsEmpty
        {
            get
            {
                ValidateNotDisposed();
                return createdAsEmpty;
            }
            set
            {
                ValidateNotDisposed();
                createdAsEmpty = value;
            }
        }
        #endregion


        #region Properties
        /// <summary>
        /// A <see cref="Distribution"/> not loaded from a file has a <see cref="Guid"/> seed of all zeroes.
        /// </summary>
        public Guid Id
        {
            get
            {
                ValidateNotDisposed();
                // A null stored id reads as Guid.Empty, which Save replaces with a new Guid.
                return metadata.Id == null ? Guid.Empty : new Guid(metadata.Id);
            }
            set
            {
                ValidateNotDisposed();
                metadata.Id = value.ToString();
            }
        }

        /// <summary>
        /// The name of the publication location. The name must only consist of characters that can be used as a folder name.
        /// </summary>
        public string Name
        {
            get
            {
                ValidateNotDisposed();
                return metadata.Name;
            }

            set
            {
                ValidateNotDisposed();
                Robustness.ValidateArgumentNotNullOrEmptyString("Name", value);
                this.metadata.Name = value;
                MarkModified();
            }
        }

        /// <summary>
        /// A friendly verbose description of the distribution
        /// </summary>
        public string Description
        {
            get
            {
                ValidateNotDisposed();
                return metadata.Description;
            }

            set
            {
                ValidateNotDisposed();
                this.metadata.Description = value;
                MarkModified();
            }
        }

        /// <summary>
        /// The version of the distribution
        /// </summary>
        public string Version
        {
            get
            {
                ValidateNotDisposed();
                return metadata.Version;
            }

            set
            {
                ValidateNotDisposed();
                this.metadata.Version = value;
                MarkModified();
            }
        }

        /// <summary>
        /// Gets the last modified date/time.
        /// </summary>
        /// <value>The last modified.</value>
        public DateTime LastModified
        {
            get
            {
                ValidateNotDisposed();
                return metadata.LastModified;
            }
        }

        public int MaxDegreeOfParallelism
        {
            get { return maxDegreeOfParallelism; }
            set { maxDegreeOfParallelism = value; }
        }

        #endregion

        /// <summary>
        /// Retrieve the metadata from the distribution.
        /// </summary>
        internal DistributionMetadata Metadata
        {
            get { return metadata; }
        }
        #region File operations

        /// <summary>
        /// Loads the distribution from the specified file.
        /// </summary>
        /// <param name="filePath">The file path where the data is stored.</param>
        /// <returns></returns>
        public static Distribution Load(string filePath)
        {
            Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);
            using (Stream s = File.OpenRead(filePath))
            {
                return Load(s);
            }
        }

        /// <summary>
        /// Loads the distribution from the current data stream.
        /// </summary>
        /// <param name="fileStream">The file stream containing the data.</param>
        /// <returns></returns>
        public static Distribution Load(Stream fileStream)
        {
            Robustness.ValidateArgumentNotNull("fileStream", fileStream);
            using (ZipReader zipStream = new ZipReader(fileStream))
            {
                Distribution distribution = new Distribution();
                List<PackageReference> packageReferences = new List<PackageReference>();
                foreach (string entry in zipStream.GetEntries())
                {
                    Stream stream = zipStream.Stream4Entry(entry);
                    // The metadata entry is recognized by name; every other entry is treated as a
                    // package archive, so the zip must contain nothing but packages and the
                    // metadata file.
                    if (entry == MetadataZipEntry)
                    {
                        distribution.metadata = DistributionMetadata.Read(stream);
                    }
                    else
                    {
                        PackageReference pr = new PackageReference(Package.Load(stream, true));
                        packageReferences.Add(pr);
                    }
                    stream.Close();
                }

                // Package metadata stored in the archive is replaced by the metadata of the loaded
                // packages, so the package list always reflects the zip contents.
                distribution.packageReferences = packageReferences;
                distribution.UpdateMetadata();

                return distribution;
            }
        }

        /// <summary>
        /// Saves this distribution to the given file path.
        /// </summary>
        /// <param name="filePath">Target file path.</param>
        /// <exception cref="ArgumentNullException">If the file path is null, an exception will be thrown</exception>
        /// <exception cref="ArgumentException">If the file path is invalid, an exception will be thrown</exception>
        public void Save(string filePath)
        {
            ValidateNotDisposed();
            Robustness.ValidateArgumentNotNullOrEmptyString("filePath", filePath);
            // Create truncates an existing file, so no trailing bytes of the old file remain
            // when the new archive is shorter.
            using (FileStream f = File.Open(filePath, FileMode.Create, FileAccess.Write))
            {
                Save(f);
            }
        }

        /// <summary>
        /// Saves the distribution to the current data stream.
        /// </summary>
        /// <param name="fileStream">The file stream where the data gets stored.</param>
        public void Save(Stream fileStream)
        {
            ValidateNotDisposed();
            Robustness.ValidateArgumentNotNull("fileStream", fileStream);
            // Packages known only by metadata cannot be written, so saving fails before any stream
            // output is produced.
            ValidateAllPackagesLocallyAvailable();
            UpdateMetadata();
            // A distribution gets its id on first save; Save changes Id, so saving the same
            // instance twice keeps the same id.
            if (Id == Guid.Empty)
            {
                Id = Guid.NewGuid();
            }
            using (ZipWriter zipWriter = new ZipWriter(fileStream, zipCompressionLevel))
            {
                Stream metadataStream = zipWriter.Stream4Entry(MetadataZipEntry);
                metadata.Write(metadataStream);
                metadataStream.Close();

                SavePackagesParallel(zipWriter);
            }
        }

        struct PackageQueueItem
        {
            public Elteno.Dxp.Deployment.Package Package;
            public string PackageFilePath;
        }

        private void SavePackagesParallel(ZipWriter zipWriter)
        {
            // Producer/consumer split: packages are written to files in parallel, but the zip
            // archive is written by a single consumer task because entries are appended one at a
            // time to the same ZipWriter.
            var packageQueue = new BlockingCollection<PackageQueueItem>();
            var po = new ParallelOptions();
            po.MaxDegreeOfParallelism = maxDegreeOfParallelism;
            Task producer = Task.Factory.StartNew(() => {
                // Runs on the thread pool with MaxDegreeOfParallelism from the property; -1 leaves
                // the degree unbounded. Packages reach the queue in completion order, not list
                // order, so the PkgN numbering in the archive need not match the order of
                // packageReferences.
                var result = Parallel.For(0, packageReferences.Count, po, i => {
                    var p = packageReferences[i].Package;
                    string packageFilePath;
                    if (p.OriginalFilePath == null)
                    {
                        // A package with no file on disk is first saved to a temp file so the
                        // consumer can copy it into the archive; the consumer deletes that temp
                        // file after copying.
                        packageFilePath = Path.GetTempFileName();
                        using (var fs = File.Open(packageFilePath, FileMode.Open, FileAccess.Write, FileShare.Read))
                            p.Save(fs, false);
                    }
                    else
                    {
                        packageFilePath = p.OriginalFilePath;
                    }
                    // Enqueued only after the package file is fully written, so the consumer never
                    // reads a partly written file.
                    packageQueue.Add(new PackageQueueItem{ Package = p, PackageFilePath = packageFilePath });
                });
            });

            Task consumer = Task.Factory.StartNew(() => {
                int counter = 0;
                foreach (var packageQueueItem in packageQueue.GetConsumingEnumerable())
                {
                    var contextPackageName = packageQueueItem.Package.Metadata.Name;
                    // Entry names are cut to 20 characters of the package name; the counter prefix
                    // keeps names unique even when two names share the same first 20 characters.
                    // For example, counter 3 and name "VeryLongPackageNameForTest" give
                    // "Pkg3-VeryLongPackageNameF.zip".
                    if (contextPackageName.Length > 20)
                    {
                        contextPackageName = contextPackageName.Remove(20);
                    }

                    contextPackageName = Localization.Format("Pkg{0}-{1}.zip", counter, contextPackageName);

                    using (Stream zipStream = zipWriter.Stream4Entry(contextPackageName))
                        using (var fs = File.Open(packageQueueItem.PackageFilePath, FileMode.Open, FileAccess.Read, FileShare.Read))
                        fs.CopyTo(zipStream);

                    // Only temp files made by the producer are deleted; a package's own
                    // OriginalFilePath is left in place.
                    if (packageQueueItem.Package.OriginalFilePath == null)
                    {
                        InternalIOUtilities.TryDeleteFile(packageQueueItem.PackageFilePath);
                    }
                    counter++;
                }
            });

            // CompleteAdding must follow the producer's end; calling it earlier would make Add
            // throw, and never calling it would leave the consumer blocked forever in
            // GetConsumingEnumerable.
            Task.WaitAll(producer);
            packageQueue.CompleteAdding();
            Task.WaitAll(consumer);
        }
        #endregion

        #region Unsorted

        /// <summary>
        /// Get packages that are not project only, meaning the package does not concern the forms or worker client at all.
        /// </summary>
        /// <param name="intendedClient"></param>
        /// <returns></returns>
        private IEnumerable<PackageReference> GetPackageReferenceSubset(IntendedClient intendedClient)
        {
            // Neither Any nor None must be considered in the below expression because Any means the package will
            // be included in all types of clients and None means the package will not be included in any client.
            // In both cases the package is "useless" from a dependency resolve point of view.
            foreach (PackageReference packageReference in this.packageReferences)
            {
                // Packages whose type has no client module are never returned. Per the comment
                // above, Any and None are handled by IntendedClient.Includes.
                if (packageReference.ShouldHaveClientModuleMetadata && intendedClient.Includes(packageReference.Metadata.ClientModule.IntendedClient))
                {
                    yield return packageReference;
                }
            }
        }

        public List<string> CheckForDuplicatePackagedAssembliesAnyVersion()
        {
            List<string> duplicateAssemblyIssues = new List<string>();
            Dictionary<string, Dictionary<Version, List<string>>> allIncludedAssemblies;

            allIncludedAssemblies = CheckForDuplicatePackagedAssemblies(IntendedClient.Forms);
            duplicateAssemblyIssues.AddRange(GetDuplicateAssembliesWithAnyVersion(allIncludedAssemblies, IntendedClient.Forms));

            allIncludedAssemblies = CheckForDuplicatePackagedAssemblies(IntendedClient.Worker);
            duplicateAssemblyIssues.AddRange(GetDuplicateAssembliesWithAnyVersion(allIncludedAssemblies, IntendedClient.Worker));

            return duplicateAssemblyIssues;
        }

        public List<string> CheckForDuplicatePackagedAssembliesSameVersion()
        {
            List<string> duplicateAssemblyIssues = new List<string>();
            Dictionary<string, Dictionary<Version, List<string>>> allIncludedAssemblies;

            allIncludedAssemblies = CheckForDuplicatePackagedAssemblies(IntendedClient.Forms);
            duplicateAssemblyIssues.AddRange(GetDuplicateAssembliesWithSameVersion(allIncludedAssemblies, IntendedClient.Forms));

            allIncludedAssemblies = CheckForDuplicatePackagedAssemblies(IntendedClient.Worker);
            duplicateAssemblyIssues.AddRange(GetDuplicateAssembliesWithSameVersion(allIncludedAssemblies, IntendedClient.Worker));

            return duplicateAssemblyIssues;
        }

        private static List<string> GetDuplicateAssembliesWithSameVersion(Dictionary<string, Dictionary<Version, List<string>>> allIncludedAssemblies, IntendedClient intendedClient)
        {
            List<string> duplicationMessages = new List<string>();
            //Step through a collection of included assemblies...
            //The "Dictionary key" is the assembly name
            //The inner Dictionary Key is the version. If the dictionary contains more than one entry, then there is more than one different version of the same assembly
            //The inner Dictionary Value is a list of one or more package names
            //If the "same" assembly exists in more than one package (i.e. the inner list contains more than one item), then this is an issue because you should not have the "same"
            //assembly included in two or more packages. EXCEPT when all of the following are true:
            //  - the inner list only contains 2 items
            //  - both packages are suffixed with _64 or _32
            //  i.e. the "exception article" will be VersionA.dll existing in VersionA_64 and VersionA_32
            foreach (KeyValuePair<string, Dictionary<Version, List<string>>> keyValuePair in allIncludedAssemblies)
            {
                foreach (KeyValuePair<Version, List<string>> keyValuePairInner in keyValuePair.Value)
                {
                    string message = BuildAssemblyDuplicateMessage(keyValuePair.Key, keyValuePairInner.Key, keyValuePairInner.Value, intendedClient);
                    if (message.Length > 0)
                    {
                        duplicationMessages.Add(message);
                    }
                }
            }

            return duplicationMessages;
        }

        private static List<string> GetDuplicateAssembliesWithAnyVersion(Dictionary<string, Dictionary<Version, List<string>>> allIncludedAssemblies, IntendedClient intendedClient)
        {
            List<string> duplicationMessages = new List<string>();

            foreach (KeyValuePair<string, Dictionary<Version, List<string>>> keyValuePair in allIncludedAssemblies)
            {
                // Step through a collection of included assemblies...
                // The 'Dictionary key' is the assembly name
                // The inner Dictionary Key is the version. If the dictionary contains more than one entry, then there is more than one different version of the same assembly
                // The inner Dictionary Value is a list of one or more package names
                // If the 'same' assembly exists in more than one package, then this is an issue:
                // you should not have the "same" assembly included in two or more packages. The "same" here might actually be of different versions.

                if (keyValuePair.Value.Count > 1)  // More than one version of the same dll
                {
                    HashSet<string> packages = new HashSet<string>();
                    foreach (List<string> packageList in keyValuePair.Value.Values)
                    {
                        foreach (string package in packageList)
                        {
                            if (!packages.Contains(package))
                            {
                                packages.Add(package);
                            }
                        }
                    }
                    if (packages.Count > 1)
                    {
                        var sb = new StringBuilder();
                        sb.AppendLine(string.Format("More than one package contain the assembly \"{0}\", in different versions for IntendedClient: \"{1}\".", keyValuePair.Key, intendedClient));
                        sb.AppendLine("The following assembly versions are included");

                        foreach (var kvpInner in keyValuePair.Value)
                        {
                            sb.Append(string.Format("\"{0}\" is included in the packages ", kvpInner.Key));
                            bool skip = true;
                            foreach (var package in kvpInner.Value)
                            {
                                if (!skip) sb.Append(", ");
                                sb.Append("\"" + package + "\" ");
                                skip = false;
                            }
                            sb.AppendLine();
                        }
                        duplicationMessages.Add(sb.ToString());
                    }
                }
                else
                {
                    // Do normal 'same version in different packages'-handling
                    foreach (KeyValuePair<Version, List<string>> keyValuePairInner in keyValuePair.Value)
                    {
                        string message = BuildAssemblyDuplicateMessage(keyValuePair.Key, keyValuePairInner.Key, keyValuePairInner.Value, intendedClient);
                        if (message.Length > 0)
                        {
                            duplicationMessages.Add(message);
                        }
                    }
                }
            }
            return duplicationMessages;
        }

        private static string BuildAssemblyDuplicateMessage(string assemblyName, Version version, List<string> packages, IntendedClient intendedClient)
        {
            // This assembly name is exempt from duplicate reporting in every package combination.
            if (new HashSet<string> {"TIBCO.DALDATRO.API" }.Contains(assemblyName))
            {
                // Plugins are expected to have their own versions of "TIBCO.DALDATRO.API"
                return string.Empty;
            }
            if (packages.Count > 1) // More than one package that contain the same assembly
            {
                // Exactly two packages, each ending in _32 or _64 (case-insensitive), are
                // accepted. The pair is not checked for one of each, so two _64 packages also
                // pass.
                if (packages.Count == 2 &&
                    (packages[0].EndsWith("_32", StringComparison.InvariantCultureIgnoreCase)
                    || packages[0].EndsWith("_64", StringComparison.InvariantCultureIgnoreCase))
                    && (packages[1].EndsWith("_32", StringComparison.InvariantCultureIgnoreCase)
                    || packages[1].EndsWith("_64", StringComparison.InvariantCultureIgnoreCase)
                    ))
                {
                    // The only exception is the _32 and _64 pair
                    return string.Empty;
                }
                StringBuilder sb = new StringBuilder();
                sb.Append(string.Format("More than one package contain the assembly \"{0}\", version \"{1}\" for IntendedClient: \"{2}\": ", assemblyName, version, intendedClient));
                bool first = true;
                foreach (string package in packages)
                {
                    if (!first)
                    {
                        sb.Append(", ");
                    }
                    sb.Append("\"" + package + "\" ");
                    first = false;
                }
                sb.AppendLine();

                return sb.ToString();
            }
            return String.Empty;
        }

        private Dictionary<string, Dictionary<Version, List<string>>> CheckForDuplicatePackagedAssemblies(IntendedClient intendedClient)
        {
            Dictionary<string, Dictionary<Version, List<string>>> assemblies = new Dictionary<string, Dictionary<Version, List<string>>>();

            foreach (PackageReference package in GetPackageReferenceSubset(intendedClient))
            {
                foreach (AssemblyMetadata assembly in package.Metadata.Assemblies)
                {
                    // AssemblyName parses the full name; entries are grouped by simple name and
                    // Version, so the same name with a different culture or public key token falls
                    // into the same group.
                    AssemblyName assemblyName = new AssemblyName(assembly.AssemblyFullName);

                    if (!assemblies.TryGetValue(assemblyName.Name, out Dictionary<Version, List<string>> versionAndPackages))
                    {
                        versionAndPackages = new Dictionary<Version, List<string>>();
                        assemblies.Add(assemblyName.Name, versionAndPackages);
                    }

                    if (!versionAndPackages.TryGetValue(assemblyName.Version, out List<string> packages))
                    {
                        packages = new List<string>();
                        versionAndPackages.Add(assemblyName.Version, packages);
                    }
                    // Package names are appended without deduplication, so one package listing the
                    // same assembly twice counts as two entries and is reported as a duplicate.
                    packages.Add(package.Metadata.Name);
                }
            }

            return assemblies;
        }

        /// <summary>
        /// Validate all included packages.
        /// </summary>
        /// <returns></returns>
        public ValidationResult Validate(bool validateEltenoPackages = true)
        {
            ValidateNotDisposed();
            // In order to validate, all packages should be local.
            foreach (PackageReference packageReference in this.packageReferences)
            {
                // Validation needs client module metadata of every package; call
                // EnsureAllMetadataAvailable first when packages came only from metadata.
                if (!packageReference.IsAllMetadataAvailable)
                {
                    throw ExceptionHelper.InvalidOperation("Attempt to validate a distribution with a package where all metadata is not available: '{0}'.", packageReference.Metadata.Name);
                }
            }

            ValidationResult result = new ValidationResult();
            // The flag is inverted: validateEltenoPackages == false means references of Elteno
            // packages are skipped. Forms is checked first and, if it has issues, Worker is not
            // checked at all.
            this.Validate(result, IntendedClient.Forms, !validateEltenoPackages);
            if (result.HasIssues)
            {
                result.ClientWithIssues = IntendedClient.Forms;
                return result;
            }

            this.Validate(result, IntendedClient.Worker, !validateEltenoPackages);
            if (result.HasIssues)
            {
                result.ClientWithIssues = IntendedClient.Worker;
            }

            return result;
        }

        /// <summary>
        /// Validate dependencies
        /// </summary>
        /// <param name="result"></param>
        /// <param name="intendedClient"></param>
        private void Validate(ValidationResult result, IntendedClient intendedClient, bool ignoreAssemblyReferenceValidationForEltenoPackages)
        {
            Dictionary<ResourceIdentifier, string> resources = new Dictionary<ResourceIdentifier, string>();
            ClientModuleCollection clientModules = new ClientModuleCollection();
            foreach (PackageReference packageReference in GetPackageReferenceSubset(intendedClient))
            {
                if (packageReference.ShouldHaveClientModuleMetadata)
                {
                    ClientModule clientModule = packageReference.Metadata.ClientModule;
                    clientModules.Add(clientModule);

                    foreach (Resource resource in clientModule.Resources)
                    {
                        string modulename;
                        // The first module to declare a resource owns it; each later declaration
                        // is reported against that first module.
                        if (resources.TryGetValue(resource.Identifier, out modulename))
                        {
                            result.ReportIssue(Resources.ValidationIssueDuplicateDeclarationOfPublicResource, resource.Identifier.ToString(), clientModule.Name, modulename);
                        }
                        else
                        {
                            resources.Add(resource.Identifier, clientModule.Name);
                        }
                    }
                }
            }

            foreach (PackageReference packageReference in GetPackageReferenceSubset(intendedClient))
            {
                Package package = packageReference.Package;
                if (package != null && package.ValidationResult.HasIssues)
                {
                    result.ReportIssue("Package '{0}' is not valid.", package.Name);
                    result.ReportIssue(package.ValidationResult.Issues);
                    result.ReportIssue(String.Empty);
                }
            }

            foreach (PackageReference packageReference in GetPackageReferenceSubset(intendedClient))
            {
                if (packageReference.Metadata.Assemblies != null)
                {
                    StringBuilder issues = new StringBuilder();
                    foreach (AssemblyMetadata assembly in packageReference.Metadata.Assemblies)
                    {
                        foreach (AssemblyReferenceMetadata reference in assembly.GetAssemblyReferences())
                        {
                            // Some Elteno assemblies have references that don't exist in the distribution because they
                            // belong to other environments. For now just ignore such references.
                            if (ignoreAssemblyReferenceValidationForEltenoPackages)
                            {
                                // A package is skipped when it is an Elteno module by series id,
                                // or when every one of its assemblies has a full name beginning
                                // with the 12-character "Elteno.Dxp" prefix. Substring(0, 12)
                                // throws for a full name shorter than 12 characters.
                                bool ignorePackageReference = Elteno.Dxp.Framework.ModuleHandling.Module.IsEltenoModule(packageReference.Metadata.SeriesId);
                                if (!ignorePackageReference)
                                {
                                    foreach (AssemblyMetadata assemblyMetadata in packageReference.Metadata.Assemblies)
                                    {
                                        ignorePackageReference = true;
                                        if (0 != string.Compare("Elteno.Dxp", assemblyMetadata.AssemblyFullName.Substring(0, 12), StringComparison.OrdinalIgnoreCase))
                                        {
                                            ignorePackageReference = false;
                                            break;
                                        }
                                    }
                                }
                                if (ignorePackageReference)
                                {
                                    continue;
                                }
                            }

                            var assemblyName = reference.GetAssemblyName();
                            if (reference.IsNonAssemblyReference)
                            {
                                // Also check non-assembly references (e.g. P/Invoke references).
                                if (!packageReference.Metadata.Contains(assemblyName))
                                {
                                    issues.AppendLine(Localization.Format("  '{0}' is referenced by '{1}'.", assemblyName, assembly.TargetRelativePath));
                                }
                            }
                            else if (!reference.IsReferencedAssembly) // Don't resolve references for referenced assemblies (private key, public key, version only assemblies).
                            {
                                AssemblyName fullName = new AssemblyName(reference.AssemblyFullName);
                                // References must resolve against the client modules of the same
                                // client type, so a Forms-only module cannot satisfy a Worker
                                // reference.
                                if (clientModules.ResolveReference(fullName) == null)
                                {
                                    issues.AppendLine(Localization.Format("  'For IntendedClient.{0} {1}, version {2}' is referenced by '{3}'.", intendedClient, assemblyName, fullName.Version, assembly.TargetRelativePath));
                                }
                            }

                        }
                    }
                    if (issues.Length > 0)
                    {
                        result.ReportIssue("Package '{0}' has unresolved assembly references:", packageReference.Metadata.Name);
                        result.ReportIssue(issues.ToString());
                        result.ReportIssue(String.Empty);
                    }
                }
            }
        }

        #endregion

        #region Methods


        /// <summary>
        /// Gets an array of all files contained in this distribution.
        /// </summary>
        /// <returns>An array with files.</returns>
        public System.Collections.Generic.ICollection<FileMetadata> GetFiles()
        {
            ValidateNotDisposed();
            Set<FileMetadata> results = new Set<FileMetadata>();
            foreach (PackageReference package in packageReferences)
            {
                List<FileMetadata> files = package.Metadata.GetFilesAndAssemblies();
                results.AddRange(files);
            }
            return results;
        }

        /// <summary>
        /// Gets the add-ins declared in the distribution.
        /// </summary>
        /// <returns>A read-only collection of add-ins.</returns>
        public ReadOnlyCollection<AddInMetadata> GetAddIns()
        {
            ValidateNotDisposed();
            List<AddInMetadata> addIns = new List<AddInMetadata>();
            foreach (PackageReference package in packageReferences)
            {
                foreach (AssemblyMetadata assembly in package.Metadata.Assemblies)
                {
                    addIns.AddRange(assembly.AddIns);
                }
            }
            return addIns.AsReadOnly();
        }

        /// <summary>
        /// Retrieves all packages from the distribution
        /// </summary>
        /// <returns>An array with packages.</returns>
        public ReadOnlyCollection<PackageReference> GetPackages()
        {
            ValidateNotDisposed();
            return this.packageReferences.AsReadOnly();
        }
        /// <summary>
        /// Determines whether the distribution contains the specified package.
        /// </summary>
        /// <param name="package">The package.</param>
        /// <returns>
        /// 	<c>true</c> if the distribution contains the specified package; otherwise, <c>false</c>.
        /// </returns>
        public bool ContainsPackage(PackageReference p)
        {
            ValidateNotDisposed();
            bool result = false;
            foreach (PackageReference package in packageReferences)
            {
                // Match by instance id with an ordinal comparison, so another instance of the same
                // series does not count.
                if (package.Metadata.InstanceId.EqualsOrdinal(p.Metadata.InstanceId))
                {
                    result = true;
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Retrieves a specific package from the distribution
        /// </summary>
        /// <param name="packageInstanceId">The id of the package that should be retrieved.</param>
        /// <returns>The package.</returns>
        public Package GetPackage(Guid packageInstanceOrSeriesId)
        {
            ValidateNotDisposed();

            foreach (PackageReference package in packageReferences)
            {
                if (package.Package != null)
                {
                    // The Guid matches either the series id or the instance id. Only locally
                    // loaded packages are searched, so metadata-only references return null.
                    if (package.Package.SeriesId == packageInstanceOrSeriesId ||
                        package.Package.InstanceId == packageInstanceOrSeriesId
                        )
                    {
                        return package.Package;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Removes the specified package from the distribution.
        /// </summary>
        /// <param name="package">The package to be removed.</param>
        public void RemovePackage(PackageReference package)
        {
            ValidateNotDisposed();
            this.packageReferences.Remove(package);
            this.MarkModified();
            this.UpdateMetadata();
        }

        /// <summary>
        /// Removes the specified package from the distribution.
        /// </summary>
        /// <param name="packageSeriesId">The package series id.</param>
        public void RemovePackage(Guid packageSeriesId)
        {
            ValidateNotDisposed();
            PackageReference toBeRemoved = null;
            foreach (PackageReference package in packageReferences)
            {
                // new Guid throws when a package's SeriesId is missing or malformed.
                if ((new Guid(package.Metadata.SeriesId) == packageSeriesId))
                {
                    toBeRemoved = package;
                    break;
                }
            }
            if (toBeRemoved == null)
            {
                return;
            }
            this.RemovePackage(toBeRemoved);
        }

        /// <summary>
        /// Removes all packages from a distribution
        /// </summary>
        public void ClearPackages()
        {
            ValidateNotDisposed();
            this.packageReferences.Clear();
            this.MarkModified();
            this.UpdateMetadata();
        }

        /// <summary>
        /// Adds the specified package to the distribution.
        /// </summary>
        /// <param name="package">The package to be added.</param>
        public void AddOrReplacePackage(Package package)
        {
            ValidateNotDisposed();
            Robustness.ValidateArgumentNotNull("package", package);
            for (int index = 0; index < this.packageReferences.Count; index++)
            {
                PackageReference p = packageReferences[index];
                if (new Guid(p.Metadata.SeriesId) == package.SeriesId)
                {
                    // The replaced package is disposed here, so callers must not keep using the
                    // old Package instance.
                    PackageReference existing = packageReferences[index];
                    if (existing.Package != null)
                    {
                        existing.Package.Dispose();
                    }
                    packageReferences[index] = new PackageReference(package);
                    this.MarkModified();
                    this.UpdateMetadata();
                    return;
                }
            }
            package.ZipCompressionLevel = this.zipCompressionLevel;
            package.CabCompressionLevel = this.cabCompressionLevel;
            this.packageReferences.Add(new PackageReference(package));
            this.MarkModified();
            this.UpdateMetadata();
        }

        public void AddOrReplacePackage(PackageReference packageReference)
        {
            ValidateNotDisposed();
            Robustness.ValidateArgumentNotNull("packageReference", packageReference);
            for (int index = 0; index < this.packageReferences.Count; index++)
            {
                // Unlike the Package overload, the old reference is not disposed, and the series
                // ids are compared as strings without case.
                if (packageReferences[index].Metadata.SeriesId.Equals(packageReference.Metadata.SeriesId, StringComparison.InvariantCultureIgnoreCase))
                {
                    packageReferences[index] = packageReference;
                    this.MarkModified();
                    this.UpdateMetadata();
                    return;
                }
            }
            this.packageReferences.Add(packageReference);
            this.MarkModified();
            this.UpdateMetadata();
        }


        /// <summary>
        /// Download all incomplete packages from server.
        /// </summary>
        /// <param name="server">
        /// The server that stores the distribution.
        /// </param>
        public void EnsureAllMetadataAvailable(IClientDeploymentService server, AttachmentServletConnection attachmentServletConnection)
        {
            ValidateNotDisposed();
            bool hasUpdatedHighLevel = false;
            // Iterates the read-only wrapper; DownloadPackageFromServer replaces the package
            // within a reference without changing the list, so enumeration stays valid.
            foreach (PackageReference package in GetPackages())
            {
                if (!package.IsAllMetadataAvailable)
                {
                    package.DownloadPackageFromServer(server, attachmentServletConnection);
                    hasUpdatedHighLevel = true;
                }
            }
            if (hasUpdatedHighLevel)
            {
                UpdateMetadata();
            }
        }

        /// <summary>
        /// Verify that all packages have high and all metadata that are needed.
        /// </summary>
        public bool IsAllMetadataAvailable()
        {
            ValidateNotDisposed();
            foreach (PackageReference package in packageReferences)
            {
                if (!package.IsAllMetadataAvailable)
                {
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a string representation of this distribution.
        /// </summary>
        /// <returns>A string representation of this distribution.</returns>
        public override string ToString()
        {
            return (this.Name ?? string.Empty) + " " + this.Version;
        }
        #endregion

        #region Remote methods

        /// <summary>
        /// Deploys the distribution to the server.
        /// </summary>
        /// <param name="clientDeploymentService">The deployment service.</param>
        /// <param name="publicationRoot">The publication location.</param>
        public void Deploy(IClientDeploymentService clientDeploymentService, AttachmentServletConnection attachmentServletConnection, string publicationRoot)
        {
            ValidateNotDisposed();
            this.UpdateMetadata();
            // Instance ids are required because the server matches packages on them in
            // GetPackageInformation.
            ValidateAllPackagesHaveInstanceIds();
            var result = Validate(true);
            if (result.HasIssues)
            {
                throw ExceptionHelper.InvalidOperation("Attempt to deploy an invalid distribution. The following issues were found:{0}{1}", Environment.NewLine, result.Issues);
            }

            // Upload order: create the workspace, upload only packages whose instance id is not
            // yet on the server, then deploy. A failed upload leaves the workspace created but not
            // deployed.
            string area = publicationRoot;
            clientDeploymentService.CreateWorkspace(area);
            IEnumerable<PackageInfo> packages = GetPackageInformation(clientDeploymentService, area);
            foreach (PackageInfo packageInfo in packages)
            {
                if (!packageInfo.Uploaded)
                {
                    // GetPackage returns null for packages not held locally; such a package must
                    // be present on the server or saving it fails.
                    Package package = GetPackage(new Guid(packageInfo.SerieID));
                    var attachment = new Elteno.Dxp.Services.CommunicationUtilities.Attachment(stream => package.Save(stream, true));
                    string uploadedId = attachmentServletConnection.Upload(attachment);
                    clientDeploymentService.AddFile(uploadedId);
                }
            }
            clientDeploymentService.DeployWorkspace(this.Version ?? string.Empty, this.Description ?? string.Empty);
        }

        #endregion

        #region IDisposable Members

        // Implement IDisposable.
        // Do not make this method virtual.
        // A derived class should not be able to override this method.
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // Check to see if Dispose has already been called.
            if (disposing && !this.isDisposed)
            {
                foreach (PackageReference packageReference in this.packageReferences)
                {
                    Package package = packageReference.Package;
                    if (package != null)
                    {
                        package.Dispose();
                    }
                }
                this.packageReferences.Clear();
                this.isDisposed = true;
            }
        }

        #endregion

        #region Private helper methods

        private void ValidateNotDisposed()
        {
            if (isDisposed)
            {
                throw new InvalidOperationException(Localization.Format("Distribution is disposed."));
            }
        }

        private void ValidateAllPackagesHaveInstanceIds()
        {
            foreach (PackageReference package in packageReferences)
            {
                if (String.IsNullOrEmpty(package.Metadata.InstanceId))
                {
                    throw ExceptionHelper.InvalidOperation("Package {0} does not have an instance id.", package.Metadata.Name);
                }
            }
        }

        private IEnumerable<PackageInfo> GetPackageInformation(IClientDeploymentService deploymentService, string area)
        {
            PackageInfo[] packages = this.packageReferences.
                ConvertAll(pr => new PackageInfo()
                {
                    PackageID = pr.Metadata.InstanceId,
                    SerieID = pr.Metadata.SeriesId
                }).
                ToArray();

            // A package counts as uploaded when its instance id equals, ordinally, one already
            // present in the server's distribution for this area.
            ClientDistribution distributionRetrievedFromDeploymentService = deploymentService.GetDistribution(area);
            foreach (PackageInfo packageInfo in packages)
            {
                foreach (ClientPackage distPackage in distributionRetrievedFromDeploymentService.packages)
                {
                    if (distPackage.id.EqualsOrdinal(packageInfo.PackageID))
                    {
                        packageInfo.Uploaded = true;
                    }
                }
            }
            return packages;
        }


        private void ValidateAllPackagesLocallyAvailable()
        {
            foreach (PackageReference packageReference in packageReferences)
            {
                if (!packageReference.IsLocallyAvailable)
                {
                    throw new InvalidOperationException(Localization.Format("Package '{0}' is not locally available.", packageReference.Metadata.Name));
                }
            }
        }

        private void MarkModified()
        {
            // Local time is stored, not UTC.
            this.metadata.LastModified = DateTime.Now;
        }

        private void UpdateMetadata()
        {
            // Rebuilt from scratch so the metadata list always mirrors packageReferences in the
            // same order; call it after any change to the list.
            this.metadata.Packages.Clear();
            foreach (PackageReference package in packageReferences)
            {
                metadata.Packages.Add(package.Metadata);
            }
        }
        #endregion

        #region Supporting classes

        internal class PackageReference
        {
            private Package package;
            private PackageMetadata metadata;

            public PackageReference(Package package)
            {
                this.package = package;
            }

            public PackageReference(PackageMetadata metadata)
            {
                this.metadata = metadata;
            }

            public PackageReference(PackageInfo packageInfo)
            {
                this.metadata = new PackageMetadata()
                {
                    SeriesId = packageInfo.SerieID,
                    InstanceId = packageInfo.PackageID,
                    Name = packageInfo.Name,
                    Version = packageInfo.Version
                };
            }

            public PackageReference(PackageReference packageReference)
            {
                this.metadata = packageReference.Metadata;
            }

            public Package Package
            {
                get { return package; }
            }

            /// <summary>
            /// Get package metadata.
            /// </summary>
            public PackageMetadata Metadata
            {
                // A loaded package takes precedence over the stored metadata;
                // DownloadPackageFromServer clears the stored metadata once the package is loaded.
                get { return (this.Package == null) ? this.metadata : this.Package.Metadata; }
            }

            public bool IsAllMetadataAvailable
            {
                get
                {
                    // Packages without a client module are always complete; the others need their
                    // ClientModule metadata.
                    return !this.ShouldHaveClientModuleMetadata || (this.Metadata.ClientModule != null);
                }
            }

            public bool ShouldHaveClientModuleMetadata
            {
                get
                {
                    return this.Metadata.PackageType.HasClientModule;
                }
            }

            public bool IsLocallyAvailable => this.Package != null;

            public void DownloadPackageFromServer(IClientDeploymentService deploymentService, AttachmentServletConnection attachmentServletConnection)
            {
                Package oldPackage = this.Package;
                // The server first maps the instance id to an attachment id, and the download then
                // uses that id. The old package is disposed only after the new one loads, so a
                // failed download keeps the old state.
                Guid packageGuid = deploymentService.GetPackage(new Guid(this.Metadata.InstanceId));

                WebHeaderCollection webHeaderCollection;

                using (Stream fs = attachmentServletConnection.DownloadData(packageGuid.ToString(), null, out webHeaderCollection, true))
                {
                    this.package = Package.Load(fs, true);
                }

                if (oldPackage != null) { oldPackage.Dispose(); }
                metadata = null;
            }

            internal string GetSourceFileAbsolutePath(string targetRelativePath)
            {
                if (!this.IsLocallyAvailable)
                {
                    throw ExceptionHelper.InvalidOperation("Cannot retrieve absolute file path when package is not stored localy.");
                }
                foreach (PackagedFile fileInPac in this.Package.GetFiles())
                {
                    if (fileInPac.Metadata.TargetRelativePath.Equals(targetRelativePath, StringComparison.InvariantCultureIgnoreCase))
                    {
                        return fileInPac.FilePath;
                    }
                }
                // An empty string, not an exception, means no file with that target path exists;
                // the match ignores case.
                return string.Empty;
            }
        }

        internal enum PublicationState
        {
            Published,
            NotPublished,
            Terminated,
            Incompatible,
        }
        #endregion
    }

  
}
