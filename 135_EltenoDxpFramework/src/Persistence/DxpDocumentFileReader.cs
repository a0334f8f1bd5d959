/*
 * Reads .dxp analysis documents, which are zip archives of XML and other entries, and offers small
 * helpers that read only their metadata, preview image, preview text or one embedded resource.
 * Open logs the licensed feature and wraps the handle in a DxpDocumentFile; nothing is read until
 * its GetDocument opens a stream and calls LoadDocument. LoadDocument reads Metadata.xml, chooses
 * a compatibility version, binds embedded resources, deserializes the document graph through the
 * PersistenceManager, resolves compatibility callbacks, reads the optional configuration block and
 * lets registered contributors read their own entries. On success the zip reader stays open inside
 * a ZipArchiveReferenceCollection handed to the DxpFileReadResult, which closes it when released.
 * A serialization failure on a development version makes LoadDocument retry with the next
 * supported version.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Serialization;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.License.Logging;
using Elteno.Dxp.Framework.Licenses;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Framework.Persistence {
  class DxpDocumentFileReader : IDocumentFileReader {
    /// <summary>
    /// Names of entries inside the archive; the two template forms carry a {0} placeholder, and the
    /// plain names are used directly by the readers below.
    /// </summary>
    internal const String EntryTemplateDocument = "AnalysisDocument_{0}.xml";
    internal const String EntryTemplateEmbeddedResources = "EmbeddedResources_{0}.xml";
    internal const String EntryNameDocument = "AnalysisDocument.xml";
    internal const String EntryNameMetadata = "Metadata.xml";
    internal const String EntryNameAnalysisMetadata = "AnalysisMetadata.json";
    internal const String EntryNameConfigurationBlock = "ConfigurationBlock.txt";
    internal const String EntryNameEmbeddedResources = "EmbeddedResources.xml";
    internal const String EntryNamePreviewImage = "Preview.png";
    internal const String EntryNamePreviewDescription = "Preview.txt";
    internal const string DirNameEmbeddedResources = "EmbeddedResources";

    public DxpDocumentFileReader(PersistenceManager persistenceManager) {
      this.persistenceMgr = persistenceManager;
    }

    public bool IsAvailableInWebClient() {
      return true;
    }

    /// <summary>
    /// Only logs usage and records the extension match score; the file itself is not opened until
    /// GetDocument is called on the returned object.
    /// </summary>
    public IDocumentFile Open(IFileHandle fileHandle) {
      licensedFeature.LogUsage();


      return new DxpDocumentFile(
        fileHandle,
        GetFileFormatMatch(fileHandle),
        this.persistenceMgr);
    }

    /// <summary>
    /// The score depends on the extension alone, compared without regard to case: "Sales.DXP" gives
    /// 100, "Sales.zip" gives 0. A null handle is rejected.
    /// </summary>
    public Int32 GetFileFormatMatch(IFileHandle fileHandle) {
      Robustness.ValidateArgumentNotNull("fileHandle", fileHandle);

      // For now, only use extension for determining match
      if (fileHandle.FileName.EndsWith(".dxp", StringComparison.OrdinalIgnoreCase)) {
        return 100;
      }
      return 0;
    }

    /// <summary>
    /// The extension is listed without a leading dot, and the description is passed as a delegate,
    /// so the resource string is read only when the delegate is called.
    /// </summary>
    public SupportedFileExtension[] SupportedFileExtensions() {
      return new SupportedFileExtension[] {
        new SupportedFileExtension(() => Elteno.Dxp.Framework.Properties.Resources.FileTypeDescription_DocumentFile, new String[] { "dxp" }) };
    }

    public DocumentTypes DocumentType {
      get { return DocumentTypes.Analysis; }
    }

    public bool IsLicensed(LicenseManager licenseManager) {
      return licenseManager.IsEnabled(licensedFeature);
    }

    public int Rank { get { return 1; } }

    /// <summary>
    /// Stream4Entry yields null for an absent entry; this turns that into
    /// FileCorruptMissingRequiredEntry carrying the entry name, so callers never receive null.
    /// </summary>
    private static Stream RequireEntry(ZipReader zipReader, string entryName) {
      Stream entryStream = zipReader.Stream4Entry(entryName);
      if (entryStream == null) {
        throw new DxpFileFormatException(DxpFileFormatException.FailureType.FileCorruptMissingRequiredEntry, entryName);
      }
      return entryStream;
    }

    private static XmlSerializer embeddedResourcesSerializer;

    /// <summary>
    /// The serializer is created on first call and the same instance is returned afterwards;
    /// GetMetadataSerializer below works the same way for FileMetadata.
    /// </summary>
    internal static XmlSerializer GetEmbeddedResourcesSerializer() {
      if (embeddedResourcesSerializer == null) {
        embeddedResourcesSerializer = new XmlSerializer(typeof(EmbeddedResources));
      }

      return embeddedResourcesSerializer;
    }

    private static XmlSerializer metadataSerializer;

    internal static XmlSerializer GetMetadataSerializer() {
      if (metadataSerializer == null) {
        metadataSerializer = new XmlSerializer(typeof(FileMetadata));
      }

      return metadataSerializer;
    }

    /// <summary>
    /// Because this is an iterator, neither check runs until it is enumerated; LoadDocument forces
    /// both with ToArray. An EmbeddedDataFormatVersion of 3 throws on the first MoveNext, before
    /// any version is yielded; a file whose CompatibilityVersion has no supported versions throws
    /// only after the sequence turns out empty.
    /// </summary>
    private static IEnumerable<string> ValidateCompatibilityVersion(FileMetadata fileMetadata) {
      if (fileMetadata.EmbeddedDataFormatVersion > 2) {
        throw new DxpFileFormatException(DxpFileFormatException.FailureType.IncompatibleVersion, fileMetadata.CompatibilityVersion);
      }
      var supportedVersionFound = false;
      foreach (var version in FileMetadata.GetSupportedVersions(fileMetadata.CompatibilityVersion)) {
        supportedVersionFound = true;
        yield return version;
      }
      if (!supportedVersionFound) {
        throw new DxpFileFormatException(DxpFileFormatException.FailureType.IncompatibleVersion, fileMetadata.CompatibilityVersion);
      }
    }

    /// <summary>
    /// The file stream is disposed once the metadata has been read.
    /// </summary>
    internal static FileMetadata LoadDocumentMetaData(string filePath) {
      using (var fs = File.OpenRead(filePath)) {
        return LoadDocumentMetaData(fs);
      }
    }

    /// <summary>
    /// Reads only the metadata entry and applies the same FixDeserializationOf2_1_Cloud step as
    /// LoadDocument, but does not check the version. The finally block closes the entry stream and
    /// then the reader, whether or not deserialization succeeded.
    /// </summary>
    internal static FileMetadata LoadDocumentMetaData(Stream docStream) {
      ZipReader zReader = null;
      Stream entryStream = null;
      try {
        zReader = new ZipReader(docStream, false);
        entryStream = RequireEntry(zReader, EntryNameMetadata);
        FileMetadata fileMetadata = (FileMetadata)SafeXmlHelper.Deserialize(entryStream, GetMetadataSerializer());
        fileMetadata.FixDeserializationOf2_1_Cloud();
        return fileMetadata;
      } finally {
        if (entryStream != null) {
          entryStream.Close();
        }
        if (zReader != null) {
          zReader.Close();
        }
      }
    }

    /// <summary>
    /// Pre-check for the preview and description helpers: false for a name not ending in ".dxp" or
    /// a file that does not exist, and an exception for a null name.
    /// </summary>
    private static bool ValidateDxpFile(String fileName) {
      Robustness.ValidateArgumentNotNull("fileName", fileName);

      if (!fileName.EndsWith(".dxp", StringComparison.OrdinalIgnoreCase)) {
        return false;
      }

      if (!File.Exists(fileName)) {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Invalid names, a missing Preview.png and the three caught exception types all give false
    /// instead of an exception; other exception types still propagate. True is returned only when
    /// FromStreamSafe produced a non-null image.
    /// </summary>
    internal static bool TryGetFilePreview(String fileName, out SfImage image) {
      image = null;
      if (!ValidateDxpFile(fileName)) {
        return false;
      }
      try {
        using (FileStream stream = File.OpenRead(fileName)) {
          using (ZipReader zipReader = new ZipReader(stream, false)) {
            if (!zipReader.ContainsEntry(EntryNamePreviewImage)) {
              return false;
            }
            using (Stream imageStream = zipReader.Stream4Entry(EntryNamePreviewImage)) {
              image = SfImage.FromStreamSafe(imageStream);
            }
          }
        }
      } catch (ArgumentException) {
        // File is corrupt, just gracefully return that no preview is available
      } catch (IOException) {
        // File cannot be accessed, just gracefully return that no preview is available
      } catch (UnauthorizedAccessException) {
        // File cannot be accessed, just gracefully return that no preview is available
      }

      return image != null;
    }

    /// <summary>
    /// Only checks that the entry exists without decoding it, so true here does not mean
    /// TryGetFilePreview will succeed.
    /// </summary>
    internal static bool HasFilePreview(String fileName) {
      if (!ValidateDxpFile(fileName)) {
        return false;
      }
      try {
        using (FileStream stream = File.OpenRead(fileName)) {
          using (ZipReader zipReader = new ZipReader(stream, false)) {
            return zipReader.ContainsEntry(EntryNamePreviewImage);
          }
        }
      } catch (ArgumentException) {
        // File is corrupt, just gracefully return that no preview is available
      } catch (IOException) {
        // File cannot be accessed, just gracefully return that no preview is available
      } catch (UnauthorizedAccessException) {
        // File cannot be accessed, just gracefully return that no preview is available
      }
      return false;
    }

    /// <summary>
    /// Reads Preview.txt as text with StreamReader's default encoding handling. Unlike the preview
    /// helpers, it also treats NotSupportedException as "no description".
    /// </summary>
    internal static Boolean TryGetFileDescription(String fileName, out String description) {
      description = null;
      if (!ValidateDxpFile(fileName)) {
        return false;
      }
      try {
        using (FileStream stream = File.OpenRead(fileName)) {
          using (ZipReader zipReader = new ZipReader(stream, false)) {
            if (!zipReader.ContainsEntry(EntryNamePreviewDescription)) {
              return false;
            }
            using (Stream previewDescription = zipReader.Stream4Entry(EntryNamePreviewDescription))
            using (StreamReader reader = new StreamReader(previewDescription)) {
              description = reader.ReadToEnd();
              return true;
            }
          }
        }
      } catch (ArgumentException) {
        // File is corrupt, just gracefully return that no description is available
      } catch (IOException) {
        // File cannot be accessed, just gracefully return that no description is available
      } catch (NotSupportedException) {
        // File is corrupt, just gracefully return that no description is available
      } catch (UnauthorizedAccessException) {
        // File cannot be accessed, just gracefully return that no description is available
      }

      return false;
    }

    /// <summary>
    /// Deserializes the EmbeddedResources.xml index and hands the first resource whose Name equals
    /// the given name (ordinal, case-sensitive) to the action. The stream is open only while the
    /// action runs and is disposed right after, so the action must read everything it needs.
    /// Returns false when the index is empty or no name matches; zip failures become a FileCorrupt
    /// DxpFileFormatException.
    /// </summary>
    internal static Boolean TryReadEmbeddedResourceByName(String name, Stream docStream, Action<Stream> embeddedResourceAction) {
      ZipReader zReader = null;
      Stream entryStream = null;
      try {
        zReader = new ZipReader(docStream, false);
        entryStream = RequireEntry(zReader, EntryNameEmbeddedResources);
        EmbeddedResources embeddedResources = (EmbeddedResources)SafeXmlHelper.Deserialize(entryStream, GetEmbeddedResourcesSerializer());
        if (embeddedResources.EmbeddedResource != null) {
          foreach (FileFormat.EmbeddedResource embedded in embeddedResources.EmbeddedResource) {
            if (embedded.Name == name) {
              // A recorded path that is not in the archive has a doubled slash after the folder
              // collapsed, e.g. "EmbeddedResources//a.bin" becomes "EmbeddedResources/a.bin"; if
              // that is still missing, RequireEntry throws.
              if (!zReader.ContainsEntry(embedded.ArchiveElementPath)) {
                embedded.ArchiveElementPath = embedded.ArchiveElementPath.Replace("EmbeddedResources//", "EmbeddedResources/");
              }
              using (Stream embeddedStream = RequireEntry(zReader, embedded.ArchiveElementPath)) {
                embeddedResourceAction(embeddedStream);
                return true;
              }
            }
          }
        }
        return false;
      } catch (ZipException e) {
        // Convert to a serializable exception
        throw new DxpFileFormatException(DxpFileFormatException.FailureType.FileCorrupt, e);
      } finally {
        if (entryStream != null) {
          entryStream.Close();
        }
        if (zReader != null) {
          zReader.Close();
        }
      }
    }

    /// <summary>
    /// Keeps the ZipReader alive for as long as EmbeddedResource objects hold entry streams from
    /// it. Dispose, when any resources were added, runs a determinate progress subtask sized to the
    /// resource count that calls MoveZipEntryToTempFileIfUnread on each, and only then closes the
    /// reader, so that step runs while the archive is still open.
    /// </summary>
    internal sealed class ZipArchiveReferenceCollection : IDisposable {
      private ZipReader zipReader;
      private List<EmbeddedResource> embeddedResources;

      public ZipArchiveReferenceCollection(ZipReader zipReader) {
        this.zipReader = zipReader;
        this.embeddedResources = new List<EmbeddedResource>();
      }

      public void Add(EmbeddedResource embeddedResource) {
        this.embeddedResources.Add(embeddedResource);
      }

      public void Dispose() {
        if (this.embeddedResources.Count > 0) {
          ProgressService.CurrentProgress.ExecuteSubtask(
            Elteno.Dxp.Framework.Properties.Resources.ProgressTitle_UnzippingEmbeddedResources,
            this.embeddedResources.Count,
            new SimpleDeterminateProgressFormatter(Elteno.Dxp.Framework.Properties.Resources.Progress_UnzippingEmbeddedResources),
            () => {
              foreach (EmbeddedResource embeddedResource in this.embeddedResources) {
                embeddedResource.MoveZipEntryToTempFileIfUnread();
              }
            }
          );
        }
        this.zipReader.Close();
      }
    }

    /// <summary>
    /// The RemappedDependencies.xml entry is looked up at the archive root, independent of the
    /// chosen compatibility version; without it an empty redirector is returned.
    /// </summary>
    internal static LibraryEntryRedirector BuildLibraryEntryRedirector(ZipReader zReader) {
      const string remappedDependenciesFile = @"RemappedDependencies.xml";            
      if (!zReader.ContainsEntry(remappedDependenciesFile))
        return new LibraryEntryRedirector();

      using (Stream remappedDependenciesStream = RequireEntry(zReader, remappedDependenciesFile)) {        
        XmlDocument xmlDoc = SafeXmlHelper.LoadXmlDocument(remappedDependenciesStream);
        return LibraryEntryRedirector.CreateFromXml(xmlDoc);
      }
    }

    /// <summary>
    /// For each index entry this normalizes the path as TryReadEmbeddedResourceByName does, opens
    /// the entry stream, and passes it with the entry size to a new EmbeddedResource through
    /// SetZipStream; the stream is not disposed here. Each object is bound under its Id in the
    /// deserialization context and added to the collection, whose Dispose later handles it.
    /// LoadDocument calls this before deserializing the graph, so the bound objects already exist
    /// then. A missing entry throws FileCorruptMissingRequiredEntry.
    /// </summary>
    internal static void BuildEmbeddedResources(DeserializationContext desContext, ZipReader zReader, string embeddedResourcesEntryName, ZipArchiveReferenceCollection zipArchiveReferenceCollection) {
      using (Stream embeddedResourcesStream = RequireEntry(zReader, embeddedResourcesEntryName)) {
        EmbeddedResources embeddedResources = (EmbeddedResources)SafeXmlHelper.Deserialize(embeddedResourcesStream, GetEmbeddedResourcesSerializer());
        if (embeddedResources.EmbeddedResource != null) {
          foreach (FileFormat.EmbeddedResource embeddedResource in embeddedResources.EmbeddedResource) {
            if (!zReader.ContainsEntry(embeddedResource.ArchiveElementPath)) {
              embeddedResource.ArchiveElementPath = embeddedResource.ArchiveElementPath.Replace("EmbeddedResources//", "EmbeddedResources/");
            }
            Stream embeddedStream = RequireEntry(zReader, embeddedResource.ArchiveElementPath);
            long size = zReader.GetEntrySize(embeddedResource.ArchiveElementPath);
            EmbeddedResource embedded = new EmbeddedResource(embeddedResource.Name);
            embedded.SetZipStream(embeddedStream, size);
            desContext.BindObject<EmbeddedResource>(embeddedResource.Id, embedded);
            zipArchiveReferenceCollection.Add(embedded);
          }
        }
      }
    }
      
    /// <summary>
    /// The feature whose usage Open logs and whose enablement IsLicensed asks the license manager
    /// about.
    /// </summary>
    private readonly ILicensedFeature licensedFeature = LicensedFeatures.OpenFile;

    private readonly PersistenceManager persistenceMgr;

    /// <summary>
    /// Deferred handle for one file; tempFile is set only when GetDocument had to copy an uploaded
    /// file to disk.
    /// </summary>
    private class DxpDocumentFile : IDocumentFile {
      private int formatMatch;
      private IFileHandle fileHandle;
      private PersistenceManager persistenceMgr;
      private string tempFile;
      public DxpDocumentFile(IFileHandle fileHandle, int match, PersistenceManager persistenceMgr) {
        this.fileHandle = fileHandle;
        this.formatMatch = match;
        this.persistenceMgr = persistenceMgr;
      }

      public DocumentTypes DocumentType {
        get { return DocumentTypes.Analysis; }
      }

      public string DocumentTitle {
        get { return fileHandle.FileName; }
      }

      public Int32 FileFormatMatch {
        get { return formatMatch; }
      }

      public IFileHandle FileHandle {
        get { return fileHandle; }
      }

      /// <summary>
      /// Reads the document; an uploaded file is first copied to a temp file, deleted on Dispose.
      /// The returned DxpFileReadResult keeps the archive open until it is disposed.
      /// </summary>
      public object GetDocument(IServiceProvider serviceProvider) {
        string path = fileHandle.FilePath;
        if (fileHandle.IsUploadedFile) {
          this.tempFile = InternalIOUtilities.WriteToTempfile(fileHandle.FileName, fileHandle.OpenRead);
          path = this.tempFile;
        }
        // On success the stream is left open because the returned result's archive reads from it;
        // on any failure it is closed and the exception rethrown.
        FileStream docStream = File.OpenRead(path);
        try {
          return LoadDocument(docStream, null, this.persistenceMgr, serviceProvider);
        } catch {
          docStream.Close();
          throw;
        }
      }

      /// <summary>
      /// Clearing tempFile after deletion makes a second Dispose skip the delete.
      /// </summary>
      public void Dispose() {
        this.fileHandle.Dispose();
        if (!string.IsNullOrEmpty(this.tempFile)) {
          InternalIOUtilities.TryDeleteFile(this.tempFile);
          this.tempFile = null;
        }
      }
    }
    #region Reads

    /// <summary>
    /// Starts at index 0, the first supported version. trustedScriptHashes is only passed through
    /// into the result; GetDocument passes null.
    /// </summary>
    internal static DxpFileReadResult LoadDocument(FileStream docStream, List<KeyValuePair<Elteno.Dxp.Framework.ScriptTrust.ScriptTrustService.ScriptType, String>> trustedScriptHashes,
      PersistenceManager persistenceManager, IServiceProvider serviceProvider) {
      return LoadDocument(docStream, trustedScriptHashes, persistenceManager, serviceProvider, 0);
    }

    private static DxpFileReadResult LoadDocument(FileStream docStream, List<KeyValuePair<Elteno.Dxp.Framework.ScriptTrust.ScriptTrustService.ScriptType, String>> trustedScriptHashes,
      PersistenceManager persistenceManager, IServiceProvider serviceProvider, int supportedVersionIndex) {
      string[] supportedVersions = null;
      string compatibilityVersionToUse = null;
      // Each call, including each retry, has its own DocumentLoadInfo; when a retry succeeds, its
      // info is the one in the returned result and the outer one is dropped.
      var documentLoadInfo = new DocumentLoadInfo();
      using (documentLoadInfo.BeginLoadBlock(DocumentLoadInfo.InfoType.DocumentLoadTime)) {
        ZipReader zReader = null;
        Stream entryStream = null;
        FileMetadata fileMetadata = null;
        // Tells the finally block whether ownership of the reader has passed to the result.
        var success = false;
        try {
          zReader = new ZipReader(docStream, false);
          // On success this collection becomes the result's archive handle, so its Dispose later
          // processes the embedded resources and closes the reader.
          var resourceCollection = new ZipArchiveReferenceCollection(zReader);
          entryStream = RequireEntry(zReader, EntryNameMetadata);
          fileMetadata = (FileMetadata)SafeXmlHelper.Deserialize(entryStream, GetMetadataSerializer());
          fileMetadata.FixDeserializationOf2_1_Cloud();
          // ToArray forces the version checks to run here. The index picks the candidate: with two
          // supported versions the first attempt uses index 0 and a retry uses index 1.
          supportedVersions = ValidateCompatibilityVersion(fileMetadata).ToArray();
          compatibilityVersionToUse = supportedVersions[supportedVersionIndex];

          // Entry names depend on the chosen version, so a retry may read different entries from
          // the same archive.
          string documentEntryName = fileMetadata.GetAnalysisDocumentEntry(compatibilityVersionToUse);
          string embeddedResourcesEntryName = fileMetadata.GetEmbeddedResourcesEntry(compatibilityVersionToUse);
          string configurationBlockEntryName = fileMetadata.GetConfigurationBlockEntry(compatibilityVersionToUse);

          var redirector = BuildLibraryEntryRedirector(zReader);
          var desContext = new DeserializationContext(null, serviceProvider, redirector);
          BuildEmbeddedResources(desContext, zReader, embeddedResourcesEntryName, resourceCollection);

          object objectGraph = null;
          // Cancellation is checked just before and just after the graph is deserialized.
          ProgressService.CurrentProgress.ExecuteSubtask(Elteno.Dxp.Framework.Properties.Resources.ProgressTitle_DeserializingDocument, () => {
            entryStream = RequireEntry(zReader, documentEntryName);
            ProgressService.CurrentProgress.CheckCancel();
            objectGraph = persistenceManager.DeserializePersistedGraph(entryStream, desContext, null);
            ProgressService.CurrentProgress.CheckCancel();
          });

          DocumentNode doc = (DocumentNode)objectGraph;

          CompatibilityCallbackCollection compatibilityCallbacks = null;
          ProgressService.CurrentProgress.ExecuteSubtask(Elteno.Dxp.Framework.Properties.Resources.ProgressTitle_ResolveCompatibility, () => {
            compatibilityCallbacks = doc.DocumentNodeInternals.PropagateResolveCompatibility(desContext.CompatibilityItemCollection, serviceProvider);
          });
          // Version-dependent callbacks are cleared only when the chosen version equals the
          // current file format version exactly (ordinal); any other version keeps them.
          if ( // Development versions should keep version dependent callbacks since the upgrade may happen later on
            String.Equals(FileMetadata.CurrentFileFormatVersion, compatibilityVersionToUse, StringComparison.Ordinal)) {
            compatibilityCallbacks.ClearVersionDependentCallbacks();
          }

          string configurationBlockText = null;
          // The configuration block is optional: Stream4Entry yields null for an absent entry, and
          // the text then stays null.
          entryStream = zReader.Stream4Entry(configurationBlockEntryName);
          if (entryStream != null) {
            configurationBlockText = new StreamReader(entryStream).ReadToEnd();
          }

          // Contributors receive the still-open reader and the redirector, so they can read their
          // own entries and remap library references.
          if (serviceProvider != null) {
            var contributorRegistry = serviceProvider.GetService<DxpFileContributorRegistry>();
            if (contributorRegistry != null) {
              contributorRegistry.OnReadFromDxp(zReader, doc, redirector);
            }
          }

          // The result takes the reader-owning collection; a null serviceProvider skips the
          // contributors but still builds the result.
          DxpFileReadResult result = new DxpFileReadResult(
              doc,
              desContext.CompatibilityItemCollection,
              compatibilityCallbacks,
              fileMetadata,
              configurationBlockText,
              PersistenceContextBase.GetProperty(desContext, "PersistentData"),
              resourceCollection,
              trustedScriptHashes,
              documentLoadInfo);
          // Setting this before returning keeps the finally block from closing the reader the
          // result now owns.
          success = true;
          return result;
        } catch (ZipException e) {
          // Convert to a serializable exception
          throw new DxpFileFormatException(DxpFileFormatException.FailureType.FileCorrupt, e);
        } catch (System.Runtime.Serialization.SerializationException e) {
          // Development version, may contain a version that could not be loaded, retry with another supported version
          if ((!string.IsNullOrEmpty(compatibilityVersionToUse) && compatibilityVersionToUse.EndsWith("Development", StringComparison.Ordinal)) // Failure with development version
               || (supportedVersionIndex > 0)) { // Failure with development version candidate
            // A retry happens only when the failed version ends with "Development" or this call is
            // already a retry, and a later candidate exists: with three supported versions, a
            // failure at index 2 gives 3 < 3, false, and throws IncompatibleDevelopmentVersion. A
            // failure on the first attempt with a non-development version is rethrown unchanged.
            if (supportedVersionIndex + 1 < supportedVersions.Length) {
              if (serviceProvider != null) {
                NotificationService notificationService = serviceProvider.GetService<NotificationService>();
                if (notificationService != null) {
                  notificationService.AddErrorNotification("Failed to load the document saved using version '{0}'.".Printf(compatibilityVersionToUse), e);
                }
              }
              // The retry reads the same file stream again; the error notification is sent only
              // when a service provider and a NotificationService are available.
              return LoadDocument(docStream, trustedScriptHashes, persistenceManager, serviceProvider, supportedVersionIndex + 1);
            } else {
              throw new DxpFileFormatException(DxpFileFormatException.FailureType.IncompatibleDevelopmentVersion, fileMetadata.CompatibilityVersion, e);
            }
          } else {
            throw;
          }
        } finally {
          // Closes whichever entry stream was assigned last: metadata, document or configuration
          // block.
          if (entryStream != null) {
            entryStream.Close();
          }
          // The reader is closed here only on failure; on success the result owns it.
          if (!success && zReader != null) {
            zReader.Close();
          }
        }
      }
    }
    #endregion
  }
}
