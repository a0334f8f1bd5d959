using System;
using System.IO;
using System.Runtime.Serialization;
using System.Security.Permissions;
using System.Xml;
using System.Xml.XPath;
using Elteno.Dxp.Data.DataOverview;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Services;
using Elteno.Dxp.Data.Properties;

namespace Elteno.Dxp.Data.Import
{
	/// <summary>
	/// A data source for the *.sbdf file format in the library.
	/// </summary>
	[PersistenceVersion(13, 0)]
	[ApiVersion("6.0.0")]
	[Serializable]
	public sealed class SbdfLibraryDataSource : DataSource
	{
		private readonly bool includeInMru;
		private Guid libraryId;
		private string name;
		private string path;

		/// <summary>
		/// Creates a new <see cref="SbdfLibraryDataSource"/> from the specified library item.
		/// </summary>
		[ApiVersion("6.0.0")]
		public SbdfLibraryDataSource(LibraryItem libraryItem)
		{
			// The item must be a data file; any other library type is rejected before any field is
			// set.
			Robustness.ValidateArgumentNotNull("libraryItem", libraryItem);
			if (libraryItem.ItemType.LibraryEntryType != InternalLibraryItemType.KnownType.SbdfData)
			{
				throw ExceptionHelper.Argument("Library item must be a data file");
			}
			libraryId = libraryItem.Id;
			name = libraryItem.Title;
			// A null path is stored as empty so serialization and the history details never see
			// null.
			path = libraryItem.Path ?? string.Empty;
			includeInMru = false;
		}

		/// <summary>
		/// Creates a new <see cref="SbdfLibraryDataSource"/> from the specified library entry.
		/// </summary>
		internal SbdfLibraryDataSource(LibraryEntry libraryEntry, bool includeInMru = true)
		{
			Robustness.ValidateArgumentNotNull("libraryEntry", libraryEntry);
			if (libraryEntry.ItemType.Type != InternalLibraryItemType.KnownType.SbdfData)
			{
				throw ExceptionHelper.Argument("Library entry must be a data file");
			}
			libraryId = libraryEntry.Id;
			name = libraryEntry.Title;
			// Path is only read when the entry was fetched with that field; otherwise it stays
			// empty.
			path = libraryEntry.HasField(LibraryEntry.Fields.Path) ? libraryEntry.Path : string.Empty;
			this.includeInMru = includeInMru;
		}

		SbdfLibraryDataSource(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The stored id passes through the context's redirector, so a document opened against
			// another library can point at the matching entry.
			libraryId = LibraryEntryRedirector.GetRedirector(context).Redirect((Guid)info.GetValue("libraryId", typeof(Guid)));
			name = info.GetString("name");
			path = info.GetString("path");
			includeInMru = info.GetBoolean("includeInMru");
		}

		/// <summary>
		/// Gets a value indicating whether this instance can be persisted as a path, and not only as inlined data if persisted with a document.
		/// </summary>
		public override bool IsLinkable
		{
			get { return true; }
		}
		
		/// <summary>
		/// If <see cref="DataSource.DocumentTitle"/> is specified it will be used as the name of the data set, otherwise the file name will be used as name.
		/// </summary>
		public override string DocumentTitle
		{
			get
			{
				return name;
			}
		}

		internal Guid LibraryId
		{
			get { return libraryId; }
		}

		/// <summary>
		/// Populates a given <see cref="SerializationInfo"/> object with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination context for the serialization.</param>
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			info.AddValue("libraryId", libraryId);
			info.AddValue("name", name);
			info.AddValue("path", path);
			info.AddValue("includeInMru", includeInMru);
		}

		internal override bool TryGetSourceInfo(out string sourceInfo)
		{
			// Falls back to the library id text when no path is known, so the source info is never
			// empty.
			sourceInfo = !string.IsNullOrEmpty(path) ? path : GuidConverter.Convert(libraryId);
			return true;
		}

		internal override Set<Guid> GetLibraryDependencies()
		{
			return new Set<Guid> { libraryId };
		}

		internal override bool TryGetMruListItem(out MRUListItem mruListItem)
		{
			// No recent-files item for sources created with includeInMru false, for an empty id or
			// for an unnamed source.
			if (!includeInMru || libraryId == Guid.Empty || string.IsNullOrEmpty(Name))
			{
				mruListItem = null;
				return false;
			}
			mruListItem = new MRUListLibraryItem(libraryId, Name, InternalLibraryItemType.KnownType.SbdfData);
			return true;
		}

		internal override DataSourceNode GetDataOverviewDataSourceNode()
		{
			return DataSourceNode.Create("Sbdf.svg", DocumentTitle);
		}

		internal override DataOrigin CreateOrigin()
		{
			return DataOrigin.SbdfInLibrary(libraryId, path);
		}

		#region Old connection methods

		/// <summary>
		/// Connects to the library entry, prompting for how to proceed if the entry is missing.
		/// </summary>
		internal override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode, DataLoadSettings loadSettings)
		{
			ImportContext context = new ImportContext(serviceProvider);
			LibraryManager libraryManager = context.GetServiceInternal<LibraryManager>();
			try
			{
				InternalLibraryManager ilm = libraryManager.InternalLibraryManager;
				LibraryEntry entry;
				try
				{
					// Path and properties are requested because the connection copies the
					// properties into the result and the path replaces the stored one.
					entry = ilm.GetEntry(libraryId, LibraryEntry.Fields.Path | LibraryEntry.Fields.Properties);
				}
				catch (LibraryException e) when (e.FaultCode == LibraryExceptionFaultCode.EntryDoesNotExist)
				{
					var promptUserService = context.GetServiceInternal<IPromptUserService>();
					// Without a service able to show this prompt, a missing entry becomes an
					// ImportException with a user message.
					if (promptUserService == null || !promptUserService.CanPrompt(typeof(MissingLibrarySourcePromptModel)))
					{
						var exception = new ImportException("Could not get library entry.", e);
						exception.SetUserMessage(Data.Properties.Resources.SbdfLibraryDataSource_CouldNotLoadLibraryEntry, true);
						throw exception;
					}
					var promptService = context.PromptService;
					if (promptMode == DataSourcePromptMode.None || !promptService.IsPromptingAllowed)
					{
						// We don't want to wrap the exception in an ImportException because existing code is relying on this type
						// to handle the exception
						throw;
					}
					// Keep loading if this is a special case
					var strategiesForAll = loadSettings.ApplyToAllMissingSbdfInLibrary;
					// The checks below run in increasing priority: a later match overwrites an
					// earlier one, so LoadEmptyDataTable wins over all others when several were
					// applied to all.
					MissingLibrarySourceStrategy strategy = MissingLibrarySourceStrategy.None;

					// Source data and top-level data are only reused when the load settings say
					// they exist.
					if (strategiesForAll.Contains(MissingLibrarySourceStrategy.UseSourceData) && loadSettings.CanTryLoad)
					{
						strategy = MissingLibrarySourceStrategy.UseSourceData;
					}

					if (strategiesForAll.Contains(MissingLibrarySourceStrategy.UseTopLevelData) && loadSettings.HasTopLevelData)
					{
						strategy = MissingLibrarySourceStrategy.UseTopLevelData;
					}

					if (strategiesForAll.Contains(MissingLibrarySourceStrategy.LoadEmptyDataForThisSource))
					{
						strategy = MissingLibrarySourceStrategy.LoadEmptyDataForThisSource;
					}

					if (strategiesForAll.Contains(MissingLibrarySourceStrategy.LoadEmptyDataTable))
					{
						strategy = MissingLibrarySourceStrategy.LoadEmptyDataTable;
					}

					MissingLibrarySourcePromptModel model = null;

					// Prompt only when no stored apply-to-all choice matched.
					if (strategy == MissingLibrarySourceStrategy.None)
					{
						model = MissingLibrarySourcePromptModel.FromSbdf(libraryId, path, context, loadSettings.CanLoadEmpty, loadSettings.CanTryLoad, loadSettings.HasTopLevelData, loadSettings.EnableApplyToAllMissing);
						var result = promptService.Prompt(model);

						if (result == PromptResult.Cancel)
						{
							// Cancelling stops the whole load rather than falling back to a
							// strategy.
							throw new PromptCanceledException();
						}

						strategy = model.SelectedStrategy;

						if (model.ApplyToAll)
						{
							// Later missing entries in the same load reuse this choice without
							// prompting.
							loadSettings.ApplyToAllMissingSbdfInLibrary.Add(strategy);
						}
					}

					switch (strategy)
					{
						// None reaches here only after prompting, so model is set; a null NewEntry
						// means no replacement was picked.
						case MissingLibrarySourceStrategy.None:
							// If the user click Select tabular file, replace the source with the new entry
							// otherwise rethrow
							if (model.NewEntry == null)
							{
								throw;
							}
							entry = model.NewEntry;
							break;
						case MissingLibrarySourceStrategy.LoadEmptyDataTable:
							throw new LoadEmptyDataException();
						case MissingLibrarySourceStrategy.LoadEmptyDataForThisSource:
							return DataSourceConnection.CreateEmptyDataConnection(this, serviceProvider);
						case MissingLibrarySourceStrategy.UseSourceData:
						case MissingLibrarySourceStrategy.UseTopLevelData:
							throw new KeepExistingDataException();
						default:
							throw new EnumNotImplementedException<MissingLibrarySourceStrategy>(strategy);
					}
				}

				// The source is repointed at the entry actually opened, which may be a replacement
				// picked by the user.
				libraryId = entry.Id;
				path = entry.Path;
				name = entry.Title;

				return new SbdfLibraryDataSourceConnection(this, serviceProvider, entry);
			}
			catch (IOException e)
			{
				throw new ImportException("An error occured when opening the data file from the library.", e);
			}
			catch (UnauthorizedAccessException e)
			{
				throw new ImportException("An error occured when opening the data file from the library.", e);
			}
			catch (XmlException e)
			{
				throw new ImportException("An error occured when opening the data file from the library.", e);
			}
			catch (XPathException e)
			{
				throw new ImportException("An error occured when opening the data file from the library.", e);
			}
			catch (InvalidOperationException e)
			{
				// Thrown by HttpException which is not visible at this level (ASP.NET dependency)
				throw new ImportException("An error occured when opening the data file from the library.", e);
			}
		}

		/// <summary>
		/// Indicates if this data source is supported when prompting from a Web client.
		/// </summary>
		/// <remarks>
		/// A data source not supported when <see cref="IEltenoDxpWebServiceContext.UpdateFromSource"/> is called with the 
		/// <see cref="EltenoDxpWebServiceContextType.Prompting"/> flag, meaning that for example the user will get options to reload or not when filters are applied
		/// that reference the added table. If the data source is not supported the data will be loaded without prompting.
		/// </remarks>
		protected override bool SupportsWebPromptingCore()
		{
			return true;
		}

		/// <summary>
		/// Saves the source-specific information for the history item.
		/// </summary>
		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
		{
			builder.AddDetail(Resources.DataTableHistory_Type, Resources.DataTableHistory_DataFromLibrary);
			builder.AddDetail(Resources.DataTableHistory_LibraryPath, path);
			builder.AddDetail(Resources.DataTableHistory_LibraryId, GuidConverter.Convert(libraryId));
		}
		
		/// <summary>
		/// <inheritdoc/>
		/// This method should not be called. Use <see cref="ConnectCore(IServiceProvider, DataSourcePromptMode, DataLoadSettings)"/> instead.
		/// </summary>
		protected override DataSourceConnection ConnectCore(IServiceProvider serviceProvider, DataSourcePromptMode promptMode)
		{
			// Every connect must go through the overload with load settings, which carries the
			// missing-entry choices.
			throw new InvalidOperationException("The overload with loadsettings should always be called instead");
		}

		#endregion
		#region Internal classes

		private class SbdfLibraryDataSourceConnection : DataSourceConnection
		{
			readonly LibraryEntry libraryEntry;
			string fileName;

			public SbdfLibraryDataSourceConnection(SbdfLibraryDataSource dataSource, IServiceProvider serviceProvider, LibraryEntry libraryEntry)
				: base(dataSource, serviceProvider)
			{
				this.libraryEntry = libraryEntry;
			}

			protected override DataRowReader ExecuteQueryCore2()
			{
				// Rows already cached for this entry are returned without downloading the content
				// again.
				var service = ServiceProvider.GetService<SbdfLibraryCacheService>();
				DataRowReader savedRowReader;
				if (service.TryGetCachedData(libraryEntry, out savedRowReader))
				{
					return savedRowReader;
				}
				var libraryManager = ServiceProvider.GetService<InternalLibraryManager>();
				// LoadContent yields a local file; Dispose deletes it when the connection goes
				// away.
				fileName = libraryManager.LoadContent(libraryEntry);

				var rp = new ResultProperties();
				foreach (string name in libraryEntry.Properties.Names)
				{
					var values = libraryEntry.Properties.GetProperty(name);
					rp.SetProperty(name, LibraryPropertyCollection.MakeKeywordString(values));
				}
				// Add some specific properties that we want to track and use
				rp.SetProperty("ExternalId", libraryEntry.IdAsString);

				var readers = new SbdfDataRowReader(File.OpenRead(fileName), this.DataSource.LoadReport, this.DataSource.CreateOrigin(), false);
				var dataRowReader = new DataRowReaderWrapper(readers, rp);
				return service.CacheData(libraryEntry, dataRowReader);
			}

		
			protected override System.Collections.Generic.IEnumerable<object> GetPromptModelsCore()
			{
				yield break;
			}

			protected override void Dispose(bool disposing)
			{
				base.Dispose(disposing);
				if (disposing)
				{
					InternalIOUtilities.TryDeleteFile(fileName);
				}
			}
		}
		#endregion
	}
}
