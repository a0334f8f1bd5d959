/*
 * Restores a crash dump from a zip archive by rebuilding embedded resources, deserializing the
 * CrashDump entry, and passing the result to the application to open.
 */
using System.Runtime.Serialization;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Persistence.Xml;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application
{
	internal class CrashDumpReader
	{
		public static void Read(AnalysisApplication application, ZipReader zipReader, OpenCrashDumpUndoOptions openCrashDumpOptions)
		{
			using (DxpDocumentFileReader.ZipArchiveReferenceCollection zipRefs = new DxpDocumentFileReader.ZipArchiveReferenceCollection(zipReader))
			{
				// Undo/redo state and the zip reader are set on this context, which later travels
				// inside the StreamingContext for the CrashDump entry.
				var context = new DeserializationContext(null, application)
				{ State = PersistenceContextState.UndoRedo, ZipReader = zipReader };

				string embeddedResourcesFile = "EmbeddedResources.xml";
				// Runs before the CrashDump entry is read, against the same context and archive
				// references.
				DxpDocumentFileReader.BuildEmbeddedResources(context, zipReader, embeddedResourcesFile, zipRefs);

				CrashDump crashDump = null;
				using (var dumpStream = zipReader.Stream4Entry("CrashDump"))
				{
					var streamingContext = new StreamingContext(StreamingContextStates.Other, context);
					crashDump = (CrashDump)XmlFormatter.Deserialize(dumpStream, streamingContext);
				}

				application.OpenCrashDump(crashDump, openCrashDumpOptions, zipReader);
			}
		}
	}
}
