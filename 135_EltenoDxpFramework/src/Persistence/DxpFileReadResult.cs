/*
 * Carries everything LoadDocument produced: the document, compatibility items and callbacks,
 * metadata, configuration text, persistent data, trusted script hashes and load timing. It also
 * owns the open archive handle and any cleanup actions added later, and both are released together
 * by ReleaseZipArchiveAndCleanup.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Drawing;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Framework.ScriptTrust;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.Persistence {
  /// <summary>
  /// Result of reading a Dxp file.
  /// </summary>
  class DxpFileReadResult {
    private readonly DocumentNode document;
    private readonly CompatibilityItemCollection compatibilityItems;
    private readonly CompatibilityCallbackCollection compatibilityCallbacks;
    private readonly FileMetadata fileMetadata;
    private readonly string configurationBlockText;
    private readonly object persistentData;
    private readonly List<KeyValuePair<ScriptTrust.ScriptTrustService.ScriptType, String>> trustedScriptHashes;
    /// <summary>
    /// In a loaded result this is the ZipArchiveReferenceCollection, whose disposal processes the
    /// embedded resources and closes the archive.
    /// </summary>
    private IDisposable zipArchiveHandle;
    /// <summary>
    /// Created on the first AddCleanupAction call.
    /// </summary>
    private List<CleanupAction> cleanupActions;
    private DocumentLoadInfo documentLoadInfo;

    /// <summary>
    /// Leaves every other field null, so there is no archive to release and TrustedScriptHashes
    /// gives an empty list.
    /// </summary>
    public DxpFileReadResult(DocumentNode document) {
      this.document = document;
    }

    /// <summary>
    /// Only the compatibility items, the callbacks and the metadata are required; the configuration
    /// text, persistent data, archive handle and script hashes may be null.
    /// </summary>
    public DxpFileReadResult(DocumentNode document, CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks, FileMetadata fileMetadata,
      string configurationBlockText, object persistentData, IDisposable zipArchiveHandle, List<KeyValuePair<ScriptTrust.ScriptTrustService.ScriptType, String>> trustedScriptHashes, DocumentLoadInfo documentLoadInfo)
      : this(document) {
      Robustness.ValidateArgumentNotNull("compatibilityItems", compatibilityItems);
      Robustness.ValidateArgumentNotNull("compatibilityCallbacks", compatibilityCallbacks);
      Robustness.ValidateArgumentNotNull("fileMetadata", fileMetadata);

      this.compatibilityCallbacks = compatibilityCallbacks;
      this.compatibilityItems = compatibilityItems;
      this.fileMetadata = fileMetadata;
      this.configurationBlockText = configurationBlockText;
      this.persistentData = persistentData;
      this.zipArchiveHandle = zipArchiveHandle;
      this.trustedScriptHashes = trustedScriptHashes;
      this.documentLoadInfo = documentLoadInfo;
    }

    public CompatibilityItemCollection CompatibilityItems {
      get { return this.compatibilityItems; }
    }

    public CompatibilityCallbackCollection CompatibilityCallbacks {
      get { return this.compatibilityCallbacks; }
    }

    public DocumentNode Document {
      get { return document; }
    }

    public FileMetadata FileMetadata {
      get { return fileMetadata; }
    }

    public object PersistentData {
      get { return persistentData; }
    }

    public string ConfigurationBlockText {
      get { return this.configurationBlockText; }
    }

    public List<KeyValuePair<ScriptTrust.ScriptTrustService.ScriptType, String>> TrustedScriptHashes {
      // Never null, but when none were given each call returns a new empty list, so items added to
      // it are not kept.
      get { return this.trustedScriptHashes ?? new List<KeyValuePair<ScriptTrustService.ScriptType, string>>(); }
    }

    public DocumentLoadInfo DocumentLoadInfo {
      get { return this.documentLoadInfo; }
    }

    /// <summary>
    /// The archive is disposed before the cleanup actions run, and the actions run in the order
    /// added. Both fields are cleared, so a second call does nothing unless new actions were added
    /// in between.
    /// </summary>
    internal void ReleaseZipArchiveAndCleanup() {
      if (this.zipArchiveHandle != null) {
        this.zipArchiveHandle.Dispose();
        this.zipArchiveHandle = null;
      }
      if (this.cleanupActions != null) {
        foreach (var cleanupAction in this.cleanupActions) {
          cleanupAction();
        }
        this.cleanupActions = null;
      }
    }

    internal void AddCleanupAction(CleanupAction cleanupAction) {
      if (this.cleanupActions == null) {
        this.cleanupActions = new List<CleanupAction>();
      }
      this.cleanupActions.Add(cleanupAction);
    }

    internal delegate void CleanupAction();
  }
}
