/*
 * Opens and saves documents. On open, it picks a reader from the registered ones that is licensed
 * for the document types and scores the file highest. On save, it writes a zip archive to a
 * temporary file and then copies that file over the target. The archive holds the document XML,
 * optional copies rewritten for older file formats, embedded resources, an optional configuration
 * block, metadata and parts from file contributors. It also wraps XmlFormatter for fragment,
 * node-copy, undo/redo, clone and persisted-graph serialization. During deserialization it
 * consults the compatibility table that the Add*Binding and rename methods fill.
 * GetSerializationInfo checks every object written for an older persistence version against that
 * version's field and enum rules.
 */
#region Imports
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Security;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Framework.Properties;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
#endregion

namespace Elteno.Dxp.Framework.Persistence
{
	/// <summary>
	/// Manager class for document persistence
	/// </summary>
	sealed internal class PersistenceManager : ReadOnlyService
	{
		/// <summary>
		/// Shared by every instance. Several steps only build their debug or info text when that
		/// level is enabled, so the formatting cost is skipped otherwise.
		/// </summary>
		private static readonly log4net.ILog log = log4net.LogManager.GetLogger(typeof(PersistenceManager));
		/// <summary>
		/// Registered readers in registration order. The order decides ties in
		/// GetBestMatchingDocumentFileReader, where the earlier reader wins.
		/// </summary>
		private readonly List<IDocumentFileReader> readers;

		/// <summary>
		/// Assembly, type, namespace and field remappings filled by the Add* methods. It is passed
		/// to XmlFormatter on persisted deserialization and when writing the older-format copies.
		/// </summary>
		private readonly CompatibilityTable compatibilityTable;

		/// <summary>
		/// One static converter that every SerializationInfo built in GetSerializationInfo uses. It
		/// is also exposed through FormatterConverter.
		/// </summary>
		static readonly IFormatterConverter formatterConverter = new DebugFormatterConverter(new FormatterConverter());

		/// <summary>
		/// Implements IFormatterConverter by passing each call unchanged to the wrapped converter.
		/// It adds no conversion logic of its own, so results match the wrapped FormatterConverter
		/// exactly.
		/// </summary>
		class DebugFormatterConverter : IFormatterConverter
		{
			public DebugFormatterConverter(IFormatterConverter converter)
			{
				this.converter = converter;
			}

			public object Convert(object value, TypeCode typeCode)
			{
				return converter.Convert(value, typeCode);
			}

			public object Convert(object value, Type type)
			{
				return converter.Convert(value, type);
			}

			public bool ToBoolean(object value)
			{
				return converter.ToBoolean(value);
			}

			public byte ToByte(object value)
			{
				return converter.ToByte(value);
			}

			public char ToChar(object value)
			{
				return converter.ToChar(value);
			}

			public DateTime ToDateTime(object value)
			{
				return converter.ToDateTime(value);
			}

			public decimal ToDecimal(object value)
			{
				return converter.ToDecimal(value);
			}

			public double ToDouble(object value)
			{
				return converter.ToDouble(value);
			}

			public short ToInt16(object value)
			{
				return converter.ToInt16(value);
			}

			public int ToInt32(object value)
			{
				return converter.ToInt32(value);
			}

			public long ToInt64(object value)
			{
				return converter.ToInt64(value);
			}

			public sbyte ToSByte(object value)
			{
				return converter.ToSByte(value);
			}

			public float ToSingle(object value)
			{
				return converter.ToSingle(value);
			}

			public string ToString(object value)
			{
				return converter.ToString(value);
			}

			public ushort ToUInt16(object value)
			{
				return converter.ToUInt16(value);
			}

			public uint ToUInt32(object value)
			{
				return converter.ToUInt32(value);
			}

			public ulong ToUInt64(object value)
			{
				return converter.ToUInt64(value);
			}

			private readonly IFormatterConverter converter;
		}

		/// <summary>
		/// Collects the messages that IRewriteForOlderFileVersion nodes report while a document is
		/// rewritten for an older file format.
		/// </summary>
		internal class RewriteContext
		{
			public void AddIssue(string rewriteIssue)
			{
				rewriteIssues.Add(rewriteIssue);
			}

			/// <summary>
			/// Returns the live list, with duplicates, in the order the issues were added. Callers
			/// that change it change the context.
			/// </summary>
			public List<string> RewriteIssues => rewriteIssues;

			/// <summary>
			/// Builds a new list on each call, keeping the first occurrence of each message in its
			/// original order. For example, the issues a, b, a give a, b.
			/// </summary>
			public List<string> UniqueRewriteIssues => rewriteIssues.Distinct().ToList();

			private readonly List<string> rewriteIssues = new List<string>();
		}

		/// <summary>
		/// Implemented by document nodes that must adjust themselves before an older-format copy is
		/// serialized. ReWriteForOlderFileVersion casts each implementer to DocumentNode.
		/// </summary>
		internal interface IRewriteForOlderFileVersion
		{
			void Rewrite(PersistenceVersionAttribute olderVersion, string fileFormatVersion, RewriteContext rewriteContext);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="PersistenceManager"/> class.
		/// </summary>
		internal PersistenceManager()
		{
			// The built-in DXP reader is registered first, so it wins ties against any reader a
			// plugin registers later.
			readers = new List<IDocumentFileReader>();
			compatibilityTable = new CompatibilityTable();

			RegisterDocumentFileReader(new DxpDocumentFileReader(this));
		}

		/// <summary>
		/// Register a document file reader in this document manager. This is used to register readers
		/// in plugins.
		/// </summary>
		internal void RegisterDocumentFileReader(IDocumentFileReader reader)
		{
			Robustness.ValidateArgumentNotNull("reader", reader);
			// Registration fails once the service no longer allows modification, as
			// ValidateModificationAllowed decides. Plugins must register before that point.
			ValidateModificationAllowed();

			readers.Add(reader);
		}

		/// <summary>
		/// Determines if this file can be opened by Elteno.
		/// </summary>
		/// <param name="fileName">The file name of the potential opened file.</param>
		/// <param name="licenseManager">The license manager to be used when licensing features.</param>
		/// <param name="supportedDocumentTypes">The document types the host application supports.</param>
		/// <returns>Boolean value indicating whether the file can be opened by
		/// the document manager.</returns>
		/// <remarks>Check the type of the file and the licensed readers</remarks>
		[DebuggerNonUserCode]
		[DoNotUseOutsideAssembly]
		internal bool InternalCanOpen(string fileName, LicenseManager licenseManager, DocumentTypes supportedDocumentTypes)
		{
			Robustness.ValidateArgumentNotNullOrEmptyString("fileName", fileName);

			// A missing file gives false rather than an exception. An empty or null name has
			// already thrown in the check above.
			if (!File.Exists(fileName))
			{
				return false;
			}

			// Ensure that the file exists and can be opened for reading
			try
			{
				// The stream is opened and closed at once only to prove read access.
				// FileShare.ReadWrite lets a file that another process holds open for writing
				// still pass.
				using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
				{
				}
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
			catch (SecurityException)
			{
				return false;
			}

			// The probe handle is built from the local path. The file counts as openable only if
			// some licensed reader allowed for supportedDocumentTypes scores it above zero.
			return this.GetBestMatchingDocumentFileReader(new LocalFileHandle(fileName), licenseManager, supportedDocumentTypes) != null;
		}

		/// <summary>
		/// Opens the specified file.
		/// </summary>
		/// <param name="fileHandle">The file to open.</param>
		/// <param name="licenseManager">The license manager to be used when licensing features.</param>
		/// <returns>A document.</returns>
		[DoNotUseOutsideAssembly]
		internal IDocumentFile InternalOpen(IFileHandle fileHandle, LicenseManager licenseManager)
		{
			IDocumentFile documentFile;
			if (this.InternalTryOpen(fileHandle, licenseManager, out documentFile))
			{
				return documentFile;
			}

			// With no matching reader, a FileLoadException is thrown. It carries a localized user
			// message naming the file.
			string message = Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant(Resources.PersistenceManagerNoLicensedReaderFound, fileHandle.FileName);
			FileLoadException ex = new FileLoadException(message);
			ExceptionHelper.SetUserMessage(ex, message, true);
			throw ex;
		}

		/// <summary>
		/// Tries to open the specified file.
		/// </summary>
		/// <param name="fileHandle">The file to open.</param>
		/// <param name="licenseManager">The license manager to be used when licensing features.</param>
		/// <param name="documentFile">On success, this is set to the opened file.</param>
		/// <returns>true if file was opened successfully, false otherwise.</returns>
		[DoNotUseOutsideAssembly]
		internal bool InternalTryOpen(IFileHandle fileHandle, LicenseManager licenseManager, out IDocumentFile documentFile)
		{
			// Every document type is allowed here, unlike InternalCanOpen, so only licensing and
			// the match score limit the choice.
			IDocumentFileReader reader = this.GetBestMatchingDocumentFileReader(fileHandle, licenseManager, DocumentTypes.All);
			if (reader == null)
			{
				documentFile = null;
				return false;
			}

			if (log.IsInfoEnabled)
			{
				log.Info(
					String.Format(
						CultureInfo.InvariantCulture, "Opening file '{0}' as best match of file type '{1}'.", fileHandle, reader));
			}

			// Failures inside the chosen reader are not caught. Once a reader is found, this
			// method either returns true or throws.
			documentFile = reader.Open(fileHandle);
			return true;
		}

		internal void AddAssemblyBinding(string originalAssemblyName, Assembly assembly)
		{
			Robustness.ValidateArgumentNotNull("originalAssemblyName", originalAssemblyName);
			Robustness.ValidateArgumentNotNull("assembly", assembly);

			// Every compatibility registration goes through ValidateModificationAllowed, so the
			// table can only grow while the service allows changes.
			ValidateModificationAllowed();

			compatibilityTable.AddAssemblyBinding(originalAssemblyName, assembly);
		}

		internal void AddTypeBinding(string originalAssemblyName, string originalTypeName, int majorUpperVersion,
		                             int minorUpperVersion, Type boundType)
		{
			Robustness.ValidateArgumentNotNull("originalAssemblyName", originalAssemblyName);
			Robustness.ValidateArgumentNotNull("originalTypeName", originalTypeName);
			Robustness.ValidateArgumentNotNull("boundType", boundType);
			ValidateModificationAllowed();

			// The major and minor numbers are wrapped in a PersistenceVersionAttribute that the
			// table stores with the binding as the upper version.
			compatibilityTable.AddTypeBinding(originalAssemblyName, originalTypeName,
			                                  new PersistenceVersionAttribute(majorUpperVersion, minorUpperVersion),
			                                  boundType);
		}

		internal void AddNamespaceRename(string originalAssemblyName, string originalNamespaceName, Assembly newAssembly,
		                               string newNamespaceName)
		{
			Robustness.ValidateArgumentNotNull("originalAssemblyName", originalAssemblyName);
			Robustness.ValidateArgumentNotNull("originalNamespaceName", originalNamespaceName);
			Robustness.ValidateArgumentNotNull("newAssembly", newAssembly);
			Robustness.ValidateArgumentNotNull("newNamespaceName", newNamespaceName);
			ValidateModificationAllowed();

			compatibilityTable.AddNamespaceRename(originalAssemblyName, originalNamespaceName, newAssembly, newNamespaceName);
		}

		internal void AddFieldTypeBinding(Type definingType, string fieldName, Type fieldType)
		{
			Robustness.ValidateArgumentNotNull("definingType", definingType);
			Robustness.ValidateArgumentNotNull("fieldName", fieldName);
			Robustness.ValidateArgumentNotNull("fieldType", fieldType);
			ValidateModificationAllowed();

			compatibilityTable.AddFieldTypeBinding(definingType, fieldName, fieldType);
		}

		internal void AddFieldRename(string originalAssemblyName, string originalTypeName, int majorUpperVersion,
		                             int minorUpperVersion, Type boundType, string originalFieldName, string newFieldName)
		{
			Robustness.ValidateArgumentNotNull("originalAssemblyName", originalAssemblyName);
			Robustness.ValidateArgumentNotNull("originalTypeName", originalTypeName);
			Robustness.ValidateArgumentNotNull("originalFieldName", originalFieldName);
			Robustness.ValidateArgumentNotNull("newFieldName", newFieldName);
			Robustness.ValidateArgumentNotNull("boundType", boundType);
			ValidateModificationAllowed();

			// Like AddTypeBinding, the upper version is wrapped as a PersistenceVersionAttribute.
			// The rename is keyed by the original assembly, type and field names.
			compatibilityTable.AddFieldRename(originalAssemblyName, originalTypeName,
			                                  new PersistenceVersionAttribute(majorUpperVersion, minorUpperVersion),
			                                  boundType, originalFieldName, newFieldName);
		}


		internal string SaveToTempFile(DocumentTypes documentType, DocumentNode doc, IDocumentSaveSettings settings,
		                                Disposables cleanup, out FileMetadata fileMetadata)
		{
			// Gets a fresh temporary name with the "tps" extension. The caller's Disposables owns
			// its removal.
			var tmpFileName = ProductConstants.GetTempFileName("tps");

			// The delete is registered before the file exists, so the temporary file is removed
			// when cleanup is disposed even if Save throws. A failed delete is only logged as a
			// warning.
			cleanup.Add(() => {
				if (!InternalIOUtilities.TryDeleteFile(tmpFileName))
				{
					log.WarnFormat("Failed to remove temporary file: {0}", tmpFileName);
				}
			});

			// FileShare.None keeps other handles off the file while the archive is written. The
			// file is closed before the name is returned.
			using (var fs = File.Open(tmpFileName, FileMode.Create, FileAccess.Write, FileShare.None))
			{
				fileMetadata = Save(documentType, doc, settings, fs);
			}

			return tmpFileName;
		}

		internal RetainedFile SaveToRetainedTempFile(DocumentTypes documentType, DocumentNode doc,
		                                                   IDocumentSaveSettings settings, Disposables cleanup,
		                                                   out FileMetadata fileMetadata)
		{
			// Unlike SaveToTempFile, the file is handed to a RetainedFile that writes through the
			// callback. That RetainedFile is added to cleanup, so the caller's Disposables decides
			// its lifetime.
			var fileName = ProductConstants.GetTempFileName("tps");

			FileMetadata fmd = null;
			var retainedFile = new RetainedFile(fileName,
			    stream => {
			        // The callback stores the metadata in the captured fmd. fileMetadata is copied
			        // from fmd after the RetainedFile constructor returns.
			        fmd = Save(documentType, doc, settings, stream);
			    }
			);
			fileMetadata = fmd;
			cleanup.Add(retainedFile);

			return retainedFile;
		}

		[SecurityCritical]
		internal FileMetadata Save(DocumentTypes documentType, DocumentNode doc, IDocumentSaveSettings settings, string fileName)
		{
			// Probes the target before any serialization work, so an unwritable path fails fast.
			// The result records whether this call created an empty target file.
			bool fileCreated = OpenOrCreateFile(fileName);

			FileMetadata fileMetadata;
			// "unknown" is only seen in the debug log when SaveToTempFile throws before returning
			// a name.
			string tmpFileName = "unknown";
			bool success = false;

			using (var cleanup = new Disposables())
			{
				try
				{
					// Serializing to a temporary file first means a failure during serialization
					// never leaves a half-written archive at the target path.
					tmpFileName = SaveToTempFile(documentType, doc, settings, cleanup, out fileMetadata);
					// success is set once the temporary file is complete and before the copy. The
					// finally block then removes the empty target created by the probe only when
					// serialization itself failed.
					success = true;
					// Overwrites the target, which the probe has already created or confirmed
					// writable. Leaving the using block then deletes the temporary file through
					// cleanup.
					File.Copy(tmpFileName, fileName, true);
				}
				catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
				{
					if (log.IsDebugEnabled)
					{
						log.Debug(StringExtensionMethods.Printf("Failed to copy saved file from {0} to {1}", tmpFileName, fileName), e);
					}

					// Just let the exception flow for now.
					throw;
				}
				finally
				{
					if (!success && fileCreated)
					{
						InternalIOUtilities.TryDeleteFile(fileName);
					}
				}
			}

			return fileMetadata;
		}

		/// <summary>
		/// Returns true only when this call created a new, empty file. An existing file is opened
		/// for write just to test access and is left unchanged.
		/// </summary>
		private static bool OpenOrCreateFile(string fileName)
		{
			try
			{
				if (File.Exists(fileName))
				{
					using (File.Open(fileName, FileMode.Open, FileAccess.Write))
					{
					}
					return false;
				}
				else
				{
					// CreateNew throws if another process creates the file between the existence
					// check and this call. That IOException is logged and rethrown below.
					using (File.Open(fileName, FileMode.CreateNew, FileAccess.Write))
					{
					}
					return true;
				}
			}
			catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
			{
				if (log.IsDebugEnabled)
				{
					log.Debug(StringExtensionMethods.Printf("Failed to save file. Cannot write to '{0}'", fileName), e);
				}

				// Just let the exception flow for now.
				throw;
			}
		}

		/// <summary>
		/// Writes one complete archive to targetStream and returns its metadata. The main document
		/// context is created first because the compatibility copies and the embedded resources
		/// build on it, and the finally block disposes every serialization context even after a
		/// failure or cancellation.
		/// </summary>
		private FileMetadata Save(DocumentTypes documentType, DocumentNode doc, IDocumentSaveSettings settings, Stream targetStream)
		{
			using (Timing.BeginBlock("PersistenceManager.Save"))
			{
				// File contributors are optional services. Without a registry, both the
				// before-save hook and the contributor write-out are skipped.
				var fileContributorRegistry = doc.Context.GetService<DxpFileContributorRegistry>();
			    if (fileContributorRegistry != null)
			    {
			        using (Timing.BeginBlock("FileContributor.OnBeforeSave"))
			        {
			            fileContributorRegistry.OnBeforeSave();
			        }
			    }

			    SerializationContext contentSerializationContext = null;
				var compatibilitySerContextContexts = new List<SerializationContext>();
				try
				{
					using (ZipWriter zWriter = new ZipWriter(targetStream))
					{
						FileMetadata fmd = new FileMetadata();
						fmd.DocumentType = documentType.ToString();
						var properties = new List<Property>();

						// Store some properties
						properties.Add(new Property("SavedByAssemblyFileVersion", GetFrameworkAssemblyVersion()));
						// Stored as an invariant-culture string so the saved value does not depend
						// on the current culture.
						properties.Add(new Property("EmbeddedDataFormatVersion",
						                            2.ToString(CultureInfo.InvariantCulture)));

						var contents = new List<Content>();

						// Serialize the document tree.
						Content adContent = new Content("AnalysisDocument", FileMetadata.CurrentFileFormatVersion,
						                                "AnalysisDocument.xml");
						contents.Add(adContent);
						// The main entry is written first. Its serialization context is reused
						// below for the compatibility copies and the embedded resources.
						ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_SerializingDocument, () => {
							using (Timing.BeginBlock("PersistenceManager.Save.Document"))
							{
								Stream ds = zWriter.Stream4Entry(adContent.ArchiveElementPath);
								contentSerializationContext = SerializeForPersistence(ds, doc, doc);
								ds.Close();
							}
						});

						// Lists every format version written, current first. Each compatibility
						// copy appends its key in the order CompatibilityVersions enumerates.
						var supportedVersions = new List<string>();
						supportedVersions.Add(FileMetadata.CurrentFileFormatVersion);

						// Serialize the document tree for older file versions. 
						if (settings != null && settings.SaveCompatibilityVersion)
						{
							foreach (var compatibilityVersion in PersistenceVersionAttribute.CompatibilityVersions)
							{
								var olderVersion = compatibilityVersion.Value;
								var fileFormatVersion = compatibilityVersion.Key;
								// Each older copy gets its own entry named after its version key,
								// so copies never collide with each other or with
								// "AnalysisDocument.xml".
								adContent = new Content("AnalysisDocument", fileFormatVersion, fileFormatVersion + "-" + "AnalysisDocument.xml");
								contents.Add(adContent);
								ProgressService.CurrentProgress.ExecuteSubtask(Elteno.Dxp.Internal.Utilities.Localization.Format(Resources.ProgressTitle_SerializingDocument_CompatibilityVersion, fileFormatVersion), () => {
									using (Timing.BeginBlock("PersistenceManager.Save.Document"))
									{
										// The rewrite for the older format and the serialization
										// both happen inside the scope opened by
										// BeginTransientTransaction, which is disposed once the
										// entry is written.
										using (doc.BeginTransientTransaction())
										{
											ReWriteForOlderFileVersion(doc, olderVersion, fileFormatVersion);
											Stream ds = zWriter.Stream4Entry(adContent.ArchiveElementPath);
											// Passes the main document's context as oldContext and
											// the compatibility table, so the copy is written
											// against the main serialization.
											var compatibilitySerContext = SerializeForPersistence(ds, doc, doc,
											                                                      olderVersion,
											                                                      contentSerializationContext,
											                                                      null, compatibilityTable);
											compatibilitySerContextContexts.Add(compatibilitySerContext);
											ds.Close();
										}
									}
								});
								supportedVersions.Add(fileFormatVersion);
							}
						}

						// For example, the current version plus two compatibility versions gives
						// three keys joined by semicolons. Without SaveCompatibilityVersion, only
						// the current version appears.
						fmd.CompatibilityVersion = string.Join(";", supportedVersions);

						// Write the embedded resources
						using (Timing.BeginBlock("PersistenceManager.Save.EmbeddedResources"))
						{
							var erContent = new Content("EmbeddedResources", fmd.CompatibilityVersion, "EmbeddedResources.xml");
							contents.Add(erContent);
							// Needs contentSerializationContext from the main document. Only
							// resources scheduled while serializing the current-format tree are
							// written.
							AddEmbeddedResources(contentSerializationContext, zWriter, erContent.ArchiveElementPath);
						}

						// Cancellation is checked between stages, so a cancel takes effect only at
						// these points or inside progress subtasks.
						ProgressService.CurrentProgress.CheckCancel();
						// The configuration block is optional and written as plain text. A null
						// text or null settings adds no entry.
						if (settings != null && settings.ConfigurationBlockText != null)
						{
							var configContent = new Content("ConfigurationBlock", fmd.CompatibilityVersion, "ConfigurationBlock.txt");
							contents.Add(configContent);
							var cfgStream = new StreamWriter(zWriter.Stream4Entry(configContent.ArchiveElementPath));
							cfgStream.Write(settings.ConfigurationBlockText);
							cfgStream.Close();
						}

						ProgressService.CurrentProgress.CheckCancel();
						// Contents and properties are only fixed here, after all optional entries
						// are known, so Metadata.xml lists every entry written before it.
						fmd.Contents = contents.ToArray();
						fmd.Properties = properties.ToArray();

						// Write the metadata xml
						var mdSerializer = DxpDocumentFileReader.GetMetadataSerializer();
						Stream mdStream = zWriter.Stream4Entry("Metadata.xml");
						mdSerializer.Serialize(mdStream, fmd);
						mdStream.Close();

						var analysisMetadataProvider = doc as IAnalysisMetadataProvider;
						if (analysisMetadataProvider != null)
						{
							using (var stream = zWriter.Stream4Entry("AnalysisMetadata.json"))
							using (var writer = new StreamWriter(stream))
							{
								var analysisMetadata = analysisMetadataProvider.CreateAnalysisMetadata();
								// The analysis metadata repeats the version list and every
								// property under an "Elteno." prefix, so it agrees with
								// Metadata.xml.
								analysisMetadata.FormatVersion = fmd.CompatibilityVersion;
								foreach (var p in fmd.Properties)
								{
									analysisMetadata.SetProperty("Elteno."+p.Key, p.Value);
								}
								// fmd.AnalysisMetadata is set only after the JSON has been
								// written, and only when the document provides analysis metadata.
								analysisMetadata.ToBundle().ToJson(writer);
								fmd.AnalysisMetadata = analysisMetadata;
							}
						}


						ProgressService.CurrentProgress.CheckCancel();

						if (fileContributorRegistry != null)
						{
						    using (Timing.BeginBlock("FileContributor.OnWriteToDxp"))
						    {
						        // Without settings the save target is unknown (None); the
						        // contributors still write their parts.
						        fileContributorRegistry.OnWriteToDxp(settings?.SaveTarget ?? DocumentLocationType.None, zWriter);
						    }
						}

						// Close the archive.
						zWriter.Close();
						return fmd;
					}
				}
				finally
				{
					if (contentSerializationContext != null)
					{
						contentSerializationContext.Dispose();
					}

					foreach (var compatibilitySerContext in compatibilitySerContextContexts)
					{
						compatibilitySerContext.Dispose();
					}
				}
			}
		}

		/// <summary>
		/// Applies every rewrite fixup in doc's subtree for one older format, before that format's
		/// copy is serialized. Without a rewriteContext, issues go into a new context that the
		/// caller never sees.
		/// </summary>
		public static void ReWriteForOlderFileVersion(DocumentNode doc, PersistenceVersionAttribute olderVersion, string fileFormatVersion, RewriteContext rewriteContext = null)
		{
			if (rewriteContext == null)
			{
				rewriteContext = new RewriteContext();
			}

			var fixupToApply = new List<IRewriteForOlderFileVersion>();
			// Fixups are collected before any runs, so rewrites that change the tree cannot
			// disturb the traversal.
			doc.ForEachNodeInSubTree<IRewriteForOlderFileVersion>((v) => fixupToApply.Add(v));

			foreach (var fixup in fixupToApply)
			{
				var node = (DocumentNode)fixup;
				// A node detached by an earlier fixup in the same pass is skipped rather than
				// rewritten.
				if (node.IsAttached)
				{
					fixup.Rewrite(olderVersion, fileFormatVersion, rewriteContext);
				}
			}
		}

		/// <summary>
		/// Writes each scheduled embedded resource as its own archive entry, then writes an XML
		/// index that maps ids and names to those entries. The index is written only after the
		/// loop, so it lists exactly the entries written.
		/// </summary>
		internal static void AddEmbeddedResources(SerializationContext serContext, ZipWriter zWriter, string embeddedResourceEntryName)
		{
			var embeddedResourcesContainer = new Framework.Persistence.FileFormat.EmbeddedResources();
			var embeddedResourceList = new List<FileFormat.EmbeddedResource>();
			var scheduledEmbeddedResources = serContext.GetScheduledEmbeddedResources();
			// The outer progress is determinate, with one step per resource reported by
			// TryReportProgress. Each resource's byte stream gets its own indeterminate subtask.
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_ZippingEmbeddedResources, scheduledEmbeddedResources.LongLength, new SimpleDeterminateProgressFormatter(Resources.Progress_ZippingEmbeddedResources), () => {
				foreach (KeyValuePair<long, EmbeddedResource> item in scheduledEmbeddedResources)
				{
					var fer = new Framework.Persistence.FileFormat.EmbeddedResource();
					fer.Id = item.Key;
					var er = item.Value;
					fer.Name = er.Name;
					// The path comes from the resource id with the invariant culture, so id 42
					// gives "EmbeddedResources/42.emb" on any culture.
					var elemPath = Elteno.Dxp.Internal.Utilities.Localization.FormatInvariant("{0}/{1}.emb", "EmbeddedResources", fer.Id);
					fer.ArchiveElementPath = elemPath;
					ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_ZippingEmbeddedResource, new BytesIndeterminateProgressFormatter(Resources.Progress_ZippingEmbeddedResource), () => {
						// ProgressIncrementStream wraps the entry stream so that bytes written by
						// WriteToStream advance the inner progress. Disposing it ends the entry
						// write.
						using (var stream = new ProgressIncrementStream(zWriter.Stream4Entry(elemPath)))
						{
							er.WriteToStream(stream);
						}
					});
					embeddedResourceList.Add(fer);
					ProgressService.CurrentProgress.TryReportProgress();
				}
			});
			embeddedResourcesContainer.EmbeddedResource = embeddedResourceList.ToArray();
			var serializer = DxpDocumentFileReader.GetEmbeddedResourcesSerializer();
			var stream2 = zWriter.Stream4Entry(embeddedResourceEntryName);
			serializer.Serialize(stream2, embeddedResourcesContainer);
			stream2.Close();
		}

		internal string GetFrameworkAssemblyVersion()
		{
			// Reads the version of the assembly that declares PersistenceManager. Save stores it
			// as SavedByAssemblyFileVersion.
			return AssemblyInformation.GetVersion(this.GetType().Assembly);
		}

		/// <summary>
		/// Shared core for fragment serialization. The context is marked as Fragment and exposed
		/// through out, so callers can read scheduled holes and embedded resources after
		/// XmlFormatter returns.
		/// </summary>
		private static ObjectIDGenerator SerializeFragment(object objectGraph, PrunerBase pruner,
		                                                   IServiceProvider serviceProvider,
		                                                   StreamingContextStates streamingContextState,
		                                                   out SerializationContext serializationContext,
		                                                   Stream stream,
		                                                   PersistenceVersionAttribute compatibilityVersion = null,
		                                                   CompatibilityTable compatibilityTable = null)
		{
			serializationContext = new SerializationContext(serviceProvider, compatibilityVersion, null);
			serializationContext.State = PersistenceContextState.Fragment;
			StreamingContext streamingContext = new StreamingContext(streamingContextState, serializationContext);
			return XmlFormatter.Serialize(stream, objectGraph, streamingContext, pruner, null, compatibilityTable);
		}

		private static Pair<SerializedFragment<T>, ObjectIDGenerator> SerializeFragment<T>(T objectGraph, PrunerBase pruner, IServiceProvider serviceProvider, StreamingContextStates streamingContextState)
		{
			ObjectIDGenerator idGen;
			SerializationContext serializationContext;
			// The fragment is serialized into memory. The bytes, scheduled holes and embedded
			// resources are captured before the stream is disposed, together with the id
			// generator.
			using (var stream = new ChunkedMemoryStream())
			{
				idGen = SerializeFragment(objectGraph, pruner, serviceProvider, streamingContextState, out serializationContext, stream);
				return new Pair<SerializedFragment<T>, ObjectIDGenerator>(new SerializedFragment<T>(stream.ToArray(), serializationContext.GetScheduledHoles(), serializationContext.GetScheduledEmbeddedResources()), idGen);
			}
		}

		/// <summary>
		/// Writes a fragment in persistence mode for a given compatibility version without a
		/// compatibility table, and wraps the resulting context for the caller.
		/// </summary>
		internal static SerializedFragmentContext SerializeFragmentForPersistence(object objectGraph, PrunerBase pruner, IServiceProvider serviceProvider, Stream stream, PersistenceVersionAttribute compatibilityVersion)
		{
			SerializationContext serContext;
			SerializeFragment(objectGraph, pruner, serviceProvider, StreamingContextStates.Persistence, out serContext, stream,
			                  compatibilityVersion);
			return new SerializedFragmentContext(serContext);
		}

		[DoNotUseOutsideAssembly]
		internal static Pair<SerializedFragment<T>, ObjectIDGenerator> SerializeFragmentForNodeCopy<T>(T objectGraph, PrunerBase pruner, IServiceProvider serviceProvider)
		{
			// Uses the Clone streaming state, in which node copies are serialized.
			return SerializeFragment(objectGraph, pruner, serviceProvider, StreamingContextStates.Clone);
		}

		/// <summary>
		/// Deserializes a captured fragment with this manager's compatibility table. Embedded
		/// resources are bound by id before XmlFormatter runs, so references to them resolve during
		/// reading.
		/// </summary>
		private T DeserializeFragment<T>(SerializedFragment<T> fragment, FragmentHoleBinder holeBinder, IServiceProvider serviceProvider, StreamingContextStates streamingContextStates, bool keepDocumentNodeIds, Set<long> excludedItems)
		{
			Robustness.ValidateArgumentNotNull("fragment", fragment);

			var deserializationContext = new DeserializationContext(holeBinder, serviceProvider);

			foreach (var er in fragment.GetEmbeddedResources())
			{
				deserializationContext.BindObject(er.Key, er.Value);
			}

			deserializationContext.State = PersistenceContextState.Fragment;
			deserializationContext.KeepDocumentNodeIDsForClone = keepDocumentNodeIds;
			StreamingContext sc = new StreamingContext(streamingContextStates, deserializationContext);
			// excludedItems is passed to XmlFormatter. It is null for node copy and supplied by
			// the caller in the public overload.
			T rootNode = (T)XmlFormatter.Deserialize(fragment.Open(), sc, compatibilityTable, excludedItems, null);

			var node = rootNode as DocumentNode;
			// Compatibility items gathered while reading are pushed through the subtree only when
			// the root is a DocumentNode. Other roots return as they are.
			if (node != null)
			{
				CompatibilityItemCollection deserializationCompitabilityItems = deserializationContext.CompatibilityItemCollection;
				node.DocumentNodeInternals.PropagateResolveCompatibility(deserializationCompitabilityItems, serviceProvider);
			}

			return rootNode;
		}

		[DoNotUseOutsideAssembly]
		internal T DeserializeFragmentForNodeCopy<T>(SerializedFragment<T> fragment, FragmentHoleBinder holeBinder)
		{
			// Node copies do not keep document node ids, which the flag passed here controls.
			return DeserializeFragment(fragment, holeBinder, null, StreamingContextStates.Clone, false, null);
		}

		[DoNotUseOutsideAssembly]
		internal T DeserializeFragment<T>(SerializedFragment<T> fragment, FragmentHoleBinder holeBinder, Set<long> excludedItems)
		{
			// Unlike DeserializeFragmentForNodeCopy, this overload keeps the document node ids and
			// honors excludedItems.
			return DeserializeFragment(fragment, holeBinder, null, StreamingContextStates.Clone, true, excludedItems);
		}

		/// <summary>
		/// Goes through DeserializePersistedGraph, so the read-allowed check, the compatibility
		/// table and the zip reader hookup all apply to persisted fragments.
		/// </summary>
		internal T DeserializePersistedFragment<T>(Stream stream, FragmentHoleBinder holeBinder)
		{
			var desContext = new DeserializationContext(holeBinder, null);
			desContext.State = PersistenceContextState.Fragment;
			return (T)DeserializePersistedGraph(stream, desContext);
		}

		[DoNotUseOutsideAssembly]
		internal SupportedFileExtension[] InternalGetSupportedExtensions(DocumentTypes documentType,
			LicenseManager licenseManager)
		{
			ValidateReadingAllowed();

			// Combines the extensions of every licensed reader allowed for documentType.
			// Duplicates across readers are kept in the result.
			var readers = GetLicensedDocumentFileReaders(licenseManager, documentType);

			var supportedFileExtensions = new List<SupportedFileExtension>();
			foreach (var reader in readers)
			{
				supportedFileExtensions.AddRange(reader.SupportedFileExtensions());
			}
			return supportedFileExtensions.ToArray();
		}

		private List<IDocumentFileReader> GetLicensedDocumentFileReaders(LicenseManager licenseManager,
			DocumentTypes supportedDocumentTypes)
		{
			var availableReaders = new List<IDocumentFileReader>();
			// The snapshot taken by ToArray keeps enumeration valid even if a reader is registered
			// while this loop runs.
			foreach (var reader in readers.ToArray())
			{
				// A reader qualifies only if all of its type flags lie within
				// supportedDocumentTypes. For example, a reader for types A|B is excluded when
				// only A is supported.
				if (reader.IsLicensed(licenseManager) && (reader.DocumentType & supportedDocumentTypes) == reader.DocumentType)
				{
					// In the web client, readers must also report availability there. Outside it,
					// licensing and type alone decide.
					if (!licenseManager.IsWebClient_BADDESIGN() || reader.IsAvailableInWebClient())
					{
						availableReaders.Add(reader);
					}
				}
			}
			return availableReaders;
		}

		private IDocumentFileReader GetBestMatchingDocumentFileReader(IFileHandle fileHandle, LicenseManager licenseManager,
			DocumentTypes supportedDocumentTypes)
		{
			var availableReaders = GetLicensedDocumentFileReaders(licenseManager, supportedDocumentTypes);

			IDocumentFileReader bestMatch = null;
			// Starts at 0, so a reader must score above zero to be chosen at all. If none does,
			// the result is null.
			int bestMatchValue = 0;
			foreach (var reader in availableReaders)
			{
				int match = reader.GetFileFormatMatch(fileHandle);
				// Strict greater-than keeps the earlier reader on a tie. For scores 3, 5 and 5,
				// the second reader is chosen.
				if (match > 0 && match > bestMatchValue)
				{
					bestMatch = reader;
					bestMatchValue = match;
				}
			}

			return bestMatch;
		}

		[DoNotUseOutsideAssembly]
		internal static object DeserializeUndoRedoGraph(Stream stream, DeserializationContext deserializationContext)
		{
			// Undo/redo graphs use the Other streaming state and no compatibility table, matching
			// SerializeForUndoRedo.
			StreamingContext uctx = new StreamingContext(StreamingContextStates.Other, deserializationContext);
			return XmlFormatter.Deserialize(stream, uctx);
		}

		[DoNotUseOutsideAssembly]
		internal static SerializationContext SerializeForUndoRedo(Stream stream, object objectGraph, PrunerBase pruner)
		{
			using (Timing.BeginBlock("PersistenceManager.SerializeForUndoRedo"))
			{
				// No service provider, compatibility version or previous context is used. The
				// caller gets the context back, marked as UndoRedo.
				var serContext = new SerializationContext(null, null, null);
				serContext.State = PersistenceContextState.UndoRedo;
				var uctx = new StreamingContext(StreamingContextStates.Other, serContext);
				XmlFormatter.Serialize(stream, objectGraph, uctx, pruner, null, null);
				return serContext;
			}
		}

		/// <summary>
		/// Deep-copies a graph by serializing it to memory in the Clone state and reading it back.
		/// No pruner, service provider or compatibility table is involved.
		/// </summary>
		internal static object Clone(object graph)
		{
			using (var stream = new ChunkedMemoryStream())
			{
				//Serialize
				var serContext = new SerializationContext(null, null, null);
				var ctx = new StreamingContext(StreamingContextStates.Clone, serContext);
				XmlFormatter.Serialize(stream, graph, ctx, null, null, null);


				//Deserialize
				stream.Position = 0;
				var desContext = new DeserializationContext(null, null);
				ctx = new StreamingContext(StreamingContextStates.Clone, desContext);
				return XmlFormatter.Deserialize(stream, ctx);
			}
		}

		/// <summary>
		/// Serializes a graph in persistence mode and returns its context. The caller disposes it,
		/// as Save does in its finally block.
		/// </summary>
		internal static SerializationContext SerializeForPersistence(Stream serializationStream, object graph,
											IServiceProvider serviceProvider = null, PersistenceVersionAttribute compatibilityVersion = null, SerializationContext oldContext = null, SystemTypeSerializationSettings systemTypeSerializationSettings = null, CompatibilityTable compatibilityTable = null)
		{
			var serContext = new SerializationContext(serviceProvider, compatibilityVersion, oldContext);
			// When writing into a zip entry, the context gets the owning ZipWriter so
			// serialization can reach the archive.
			var zipEntryStream = serializationStream as ZipWriter.ZipEntryStream;
			if (zipEntryStream != null)
			{
				serContext.ZipWriter = zipEntryStream.ZipWriter;
			}

			var ctx = new StreamingContext(StreamingContextStates.Persistence, serContext);

			XmlFormatter.Serialize(serializationStream, graph, ctx, null, systemTypeSerializationSettings, compatibilityTable);
			return serContext;
		}

		/// <summary>Deserializes an object graph from the specified stream.</summary>
		/// <param name="stream">The stream containing the serialized object graph.</param>
		/// <returns>The object graph root.</returns>
		internal object DeserializePersistedGraph(Stream stream, SystemTypeSerializationSettings systemTypeSerializationSettings = null)
		{
			// A fresh context with no hole binder or service provider is used.
			DeserializationContext desContext = new DeserializationContext();
			return DeserializePersistedGraph(stream, desContext, systemTypeSerializationSettings);
		}

		internal object DeserializePersistedGraph(Stream stream, DeserializationContext desContext, SystemTypeSerializationSettings systemTypeSerializationSettings = null)
		{
			// Reading is refused when the service state does not allow it, before any stream
			// access.
			ValidateReadingAllowed();

			var ctx = new StreamingContext(StreamingContextStates.Persistence, desContext);

			// Setup lazy access to unzipped content from an upcoming deserialization here.
			var zipEntryStream = stream as ZipReader.ZipEntryStream;
			if (zipEntryStream != null)
			{
				desContext.ZipReader = zipEntryStream.ZipReader;
			}

			return XmlFormatter.Deserialize(stream, ctx, compatibilityTable, null, systemTypeSerializationSettings);
		}

		/// <summary>
		/// Maps an UndoableDictionary to the array-of-pairs type under which its fields are
		/// compared in GetSerializationInfo. For example, UndoableDictionary&lt;string,int&gt;
		/// gives KeyValuePair&lt;string,int&gt;[]. Other types return false with a null result.
		/// </summary>
		internal static bool TryMapToSerializationType(Type type, out Type serializedType)
		{
			if(type.IsGenericType && type.GetGenericTypeDefinition() == typeof(UndoableDictionary<,>))
			{
				var genericArgs = type.GetGenericArguments();
				var keyType = genericArgs[0];
				var valueType = genericArgs[1];
				serializedType = typeof(KeyValuePair<,>).MakeGenericType(keyType, valueType).MakeArrayType();
				return true;
			}

			serializedType = null;
			return false;
		}

		[DoNotUseOutsideAssembly]
		internal static SerializationInfo GetSerializationInfo(object obj, Type objType, PrunerBase pruner,
		                                                       StreamingContext context)
		{
			// Strings and arrays get no SerializationInfo here, so the callers must handle a null
			// result.
			if (obj is string || obj is Array)
			{
				return null;
			}

			var info = new SerializationInfo(objType, formatterConverter);
			GetObjectData(obj, info, pruner, context);
			// The pruner may have replaced the type through SetType, so the attribute checks below
			// use the type actually written.
			objType = info.ObjectType;

			// If this is part of a serialization of a document tree that is persisted we do not serialize
			// anything that is not to our knowledge part of that file format specification.
			var pv = context.GetPersistingVersion();
			if (pv.IsLessThan(PersistenceVersionAttribute.Current))
			{
				foreach (var pe in info)
				{
					if (pe.ObjectType.IsEnum)
					{
						var name = Enum.GetName(pe.ObjectType, pe.Value);
						var attr = PersistenceCompatibilityEnumValueAddedAttribute.Get(name, pe.ObjectType);
						if (attr != null)
						{
							// For example, a value marked as added in version (3,2) cannot be
							// written when the target version is older than 3.2.
							if (pv.IsLessThan(attr.MajorVersion, attr.MinorVersion))
							{
								throw ExceptionHelper.InvalidOperation("Attempt to serialize enum value {0}.{1} for compatibility with persistence version {2}. Enum value was added in version ({3},{4})",
									pe.ObjectType.Name, name, pv, attr.MajorVersion, attr.MinorVersion);
							}
						}
					}
				}

				Func<PersistenceCompatibilityFieldRemovedAttribute, bool> lPredicate1 = c => pv.IsLessThan(c.MajorVersion, c.MinorVersion);
				// Fields removed after the target version must still be written for it. The
				// UndoableDictionary types are compared in their array-of-pairs form.
				foreach (var c in PersistenceCompatibilityFieldRemovedAttribute.GetAttributesInTypeHierarchy(objType).Where(lPredicate1))
				{
					Type mappedType;
					if (!TryMapToSerializationType(c.FieldType, out mappedType))
					{
						mappedType = c.FieldType;
					}
					if (!info.ContainsEntry(c.FieldName, mappedType))
					{
						// A NonOwningReference counts as the field only when its declared type
						// equals the field type. Otherwise the check falls through to the
						// exception.
						if (info.ContainsEntry(c.FieldName, typeof(NonOwningReference)))
						{
							// It's OK for the field to have been transformed into a non-owning reference.
							var nor = info.GetValue<NonOwningReference>(c.FieldName);
							if(c.FieldType == nor.DeclaredType)
							{
								continue;
							}
						}

						throw ExceptionHelper.InvalidOperation("Attempt to serialize {0} for compatibility with persistence version {1} without serializing field '{2}' with type {3}.", objType.Name, pv, c.FieldName, c.FieldType);
					}
				}

				Func<PersistenceCompatibilityFieldAddedAttribute, bool> lPredicate2 = c => pv.IsLessThan(c.MajorVersion, c.MinorVersion);
				// Fields added after the target version must not be written. A NonOwningReference
				// with the same declared type counts as the field and is refused as well.
				foreach (var c in PersistenceCompatibilityFieldAddedAttribute.GetAttributesInTypeHierarchy(objType).Where(lPredicate2))
				{
					if(info.ContainsEntryWithExactTypeMatch(c.FieldName, c.FieldType))
					{
						throw ExceptionHelper.InvalidOperation("Attempt to serialize {0} for compatibility with persistence version {1} and serializing a redundant field '{2}' with type {3}.", objType.Name, pv, c.FieldName, c.FieldType);
					}
					else if(info.ContainsEntry(c.FieldName, typeof(NonOwningReference)))
					{
						var nor = info.GetValue<NonOwningReference>(c.FieldName);
						if (c.FieldType == nor.DeclaredType)
						{
							throw ExceptionHelper.InvalidOperation("Attempt to serialize {0} for compatibility with persistence version {1} and serializing a redundant field '{2}' with type {3}.", objType.Name, pv, c.FieldName, c.FieldType);
						}
					}
				}
			}

			return info;
		}

		/// <summary>
		/// Fills info in priority order: the pruner's replacement when it asks to prune, then a
		/// forwarding proxy, then every serializable field read by reflection.
		/// </summary>
		private static void GetObjectData(object obj, SerializationInfo info, PrunerBase pruner, StreamingContext context)
		{
			ISerializable s = null;

			if (pruner != null && pruner.ShallPrune(obj))
			{
				s = pruner.Prune(obj, (SerializationContext) context.Context);
				// The stored type becomes the pruned replacement's type, which
				// GetSerializationInfo then reads back through info.ObjectType.
				info.SetType(s.GetType());
			}
			else
			{
				s = TypeSerializationForwarding.GetSerializationProxy(obj);
			}

			if (s != null)
			{
				s.GetObjectData(info, context);
			}
			else
			{
				// Reflection fallback: each serializable field is stored under its own name with
				// its declared field type.
				MemberInfo[] fields = FormatterServices.GetSerializableMembers(obj.GetType());
				foreach (FieldInfo fieldInfo in fields)
				{
					info.AddValue(fieldInfo.Name, fieldInfo.GetValue(obj), fieldInfo.FieldType);
				}
			}
		}

		[DoNotUseOutsideAssembly]
		internal static IFormatterConverter FormatterConverter => formatterConverter;


		/// <summary>
		/// Logs a warning when the Switch.System.Runtime.Serialization.UseNewMaxArraySize
		/// application context switch is not enabled.
		/// </summary> 
		internal void LogUseNewMaxArraySizeIfDisabled()
		{
			bool result;

			// A missing switch counts the same as a disabled one, and both log the warning.
			if (!AppContext.TryGetSwitch("Switch.System.Runtime.Serialization.UseNewMaxArraySize", out result) || !result)
			{
				log.Warn("Switch.System.Runtime.Serialization.UseNewMaxArraySize is not enabled.");
			}
		}
	}
}
