using Elteno.Dxp.Data;
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;

using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	internal class CrashDumpWriter
	{
		/// <summary>
		/// Writes the crash dump to the specified stream.
		/// </summary>
		/// <param name="doc">The document being written (data tables will be fetched from its data context).</param>
		/// <param name="exception">The exception that caused the crash.</param>
		/// <param name="sourceVersion">The version that created the crash dump.</param>
		/// <param name="targetStream">The stream to write to.</param>
		internal static void WriteCrashDump(Document doc, Exception exception, string sourceVersion, Stream targetStream)
		{
			// Declared outside the try so the finally block can dispose it even when the failure
			// occurs inside the subtask.
			SerializationContext serContext = null;
			try
			{
				using (var zipWriter = new ZipWriter(targetStream))
				{
					// All writing happens inside this delegate; serContext is assigned here, which
					// is why it is captured rather than local.
					ProgressService.CurrentProgress.ExecuteSubtask("Creating dump file", delegate
					{
						var app = doc.Context.GetService<AnalysisApplication>();

						// Write a metadata file with information about the product build version, framework build version etc.
						string exceptionText = (exception != null) ? exception.ToString() : string.Empty;
						string frameworkAssemblyVersion = doc.Context.GetService<PersistenceManager>().GetFrameworkAssemblyVersion();
						string productVersion = ProductConstants.ProductVersion;
						string productVariantName = ProductConstants.ProductBuildName;
						string productBuildVersion = ProductConstants.ProductBuildVersion;
						// The view count is recorded so that the reader gets a value for
						// AnalysisViewCount; otherwise it falls back to 1.
						var metaData = new CrashDumpMetaData(exceptionText, frameworkAssemblyVersion, productVersion, productVariantName, productBuildVersion, sourceVersion, app.AnalysisViews.Count);
						using (Stream stream = zipWriter.Stream4Entry("CrashDumpMetaData"))
						{
							metaData.Write(stream);
						}

						// Create a data container with all data tables in the document.
						var dataPool = doc.Context.GetService<DataPool>();
						// The crash dump state and the zip writer are set before building data so
						// each reference can write its own entries into the archive.
						serContext = new SerializationContext(doc, null, null);
						serContext.State = PersistenceContextState.UndoRedo;
						serContext.ZipWriter = zipWriter;

						var dataContainerBuilder = new PersistentDataContainerBuilder(doc.Data, serContext);
						foreach (ProducerItem producerItem in dataPool.ListProducerItems())
						{
							var reference = new DataPoolReference(producerItem, dataPool, DataPoolReferenceType.CrashDump, false);
							dataContainerBuilder.AddData(reference);
						}

						PersistentDataContainer dataContainer = dataContainerBuilder.Build();

						CommandHistory commandManager = doc.Context.GetService<CommandHistory>();

						// Create a persisted undo stack.
						var undoManager = commandManager.CreatePersistedUndoRedoManager();

						// Create a persisted view manager.
						var viewManager = commandManager.LiveDocumentViewManager.CreatePersistedDocumentViewManager();

						// Deferred query; ToList below materializes the persisted views once,
						// before serialization.
						var views = app.AnalysisViews.Select(view => view.CreatePersistedAnalysisView());

						// Put them in an object and save it.
						CrashDump dump = new CrashDump(doc, dataContainer, undoManager, viewManager, views.ToList());

						using (Stream stream = zipWriter.Stream4Entry("CrashDump"))
						{
							StreamingContext sc = new StreamingContext(StreamingContextStates.Other, serContext);
							XmlFormatter.Serialize(stream, dump, sc, null, null);
						}

						// Serialize the embedded resources manager
						PersistenceManager.AddEmbeddedResources(serContext, zipWriter, "EmbeddedResources.xml");

						commandManager.CreateZipEntrysInCrashDump(zipWriter);

						// Explicit close finishes the archive inside the subtask; the enclosing
						// using still disposes the writer afterwards.
						zipWriter.Close();
					});
				}
			}
			finally
			{
				if (serContext != null)
				{
					serContext.Dispose();
				}
			}
		}
	}
}
