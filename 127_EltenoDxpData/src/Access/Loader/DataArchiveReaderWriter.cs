/*
 * Reads and writes the data access plan kept as an XML entry inside a zip archive. Read loads the
 * entry with the registry's global data adapter registry when the entry is present, and returns an
 * empty plan when it is absent. Write serializes a plan back to the same entry as indented UTF-8
 * XML.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.Serialization;
using System.Xml;
using log4net;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Modeling;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.Loader
{
	[DoNotUseOutsideAssembly]
	internal static class DataArchiveReaderWriter
	{
		private const string DataAccessPlanFileEntry = "DataArchive/DataAccessPlan.xml";

		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DataArchiveReaderWriter));

		public static DataAccessPlan Read(ServiceRegistry serviceRegistry, ZipReader zipReader,
			LibraryEntryRedirector libraryEntryRedirector, DataAccessClient dataAccessClient)
		{
			if (Logger.IsDebugEnabled)
			{
				Logger.DebugFormat("Loading data archive from file {0}", zipReader.FileName);
			}

			var entries = new List<string>(zipReader.GetEntries());

			DataAccessPlan dataPlanOrPatternRoot;
			// The entry name must match exactly. An archive without it is treated as holding no
			// plan, not as an error.
			if (entries.Contains(DataAccessPlanFileEntry))
			{
				try
				{
					using (Stream stream = zipReader.Stream4Entry(DataAccessPlanFileEntry))
					{
						var adapterRegistry = serviceRegistry.GetService<GlobalDataAdapterRegistry>();
						dataPlanOrPatternRoot = DataAccessPlan.Load(stream, adapterRegistry, libraryEntryRedirector,
							dataAccessClient);
					}
				}
				catch (CanceledException)
				{
					// Cancellation is rethrown unchanged so callers can tell it apart from a load
					// failure, which is wrapped below.
					throw;
				}
				catch (Exception ex)
				{
					// Every other failure becomes a SerializationException that keeps the original
					// as its inner exception.
					throw new SerializationException("Failed to load the data access plan.", ex);
				}
			}
			else
			{
				if (Logger.IsDebugEnabled)
				{
					Logger.DebugFormat("No data archive found for file {0}. Creating empty data archive.", zipReader.FileName);
				}
				dataPlanOrPatternRoot = DataAccessPlan.CreateEmpty();
			}

			return dataPlanOrPatternRoot;
		}

		public static void Write(DataAccessPlan dataAccessPlan, ZipWriter zipWriter)
		{
			using (Stream stream = zipWriter.Stream4Entry(DataAccessPlanFileEntry))
			{
				var writerSettings = new XmlWriterSettings {Encoding = System.Text.Encoding.UTF8, Indent = true};
				using (XmlWriter writer = XmlWriter.Create(stream, writerSettings))
				{
					dataAccessPlan.WriteToXml(writer);
					// Flushes the XML writer before it and the entry stream are disposed.
					writer.Flush();
				}
			}
		}
	}
}
