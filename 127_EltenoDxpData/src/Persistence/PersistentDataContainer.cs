using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using System.Linq;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.DocumentModel;
using System.Collections.Generic;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Cxx;
using System.Reflection;
using System.Threading;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Persistence.FileFormat;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.DataProperties;
using System.Collections.Immutable;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.Computations;

namespace Elteno.Dxp.Data.Persistence
{
	[Serializable]
	[PersistenceVersion(12, 0)]
	internal class PersistentDataContainer : ISerializable
	{
		/// <summary>
		/// Constructor for use when saving embedded data.
		/// </summary>
		internal PersistentDataContainer(
			DataManager dataManager,
			PersistentDataItem[] dataItems,
			PersistentProducerItem[] producerItems)
		{
			saveSettings = dataManager.SaveSettings;
			cacheItems = new PersistentCacheItems(producerItems, dataItems);
			dataTables2 = new PersistentDataTable2[dataItems.Length];
			int dataIndex = 0;
			for (; dataIndex < dataItems.Length; dataIndex++)
			{
				dataTables2[dataIndex] = new PersistentDataTable2(dataItems[dataIndex].ProducerResult, dataManager.Properties);
			}
		}

		private static readonly bool ValidateMetadata = Elteno.Dxp.Data.Properties.Settings.Default.ValidateEmbeddedMetadata;

		public DataSaveSettings SaveSettings
		{
			get
			{
				return saveSettings;
			}
		}

		public void RestoreData(
			DataPool dataPool,
			string sectionKey,
			PersistenceManager persistenceManager,
			DataManager dataManager,
			HashSet<string> producerKeysToIgnore,
			FileMetadata fileMetadata)
		{
			CxxSession session = dataManager.Context.GetService<CxxSession>();
			GlobalMethodRegistry globalMethodRegistry = dataManager.Context.GetService<GlobalMethodRegistry>();

			// dictionary mapping embedded tables to columns that should be ignored when loading the table
			var tableToIgnoredColumns = new Dictionary<CxxTableId, HashSet<CxxColumnId>>();

			if (dataTables2 != null)
			{
				// first check which embedded tables to ignore (for example columns where missing computed data)
				foreach (PersistentProducerItem producerItem in cacheItems.ProducerItems)
				{
					int dataIndex = producerItem.DataIndex;
					if (producerKeysToIgnore.Contains(producerItem.Key))
					{
						HashSet<CxxColumnId> ignoredColumns;
						PersistentDataTable2 table = dataTables2[dataIndex];
						if (!tableToIgnoredColumns.TryGetValue(table.TableId, out ignoredColumns))
						{
							ignoredColumns = new HashSet<CxxColumnId>();
							tableToIgnoredColumns[table.TableId] = ignoredColumns;
						}
						ignoredColumns.AddRange(table.PersistentColumns.Select(col => col.ColumnId));
					}
				}

				// then remove columns from columns-to-ignore that are actually missing in the producers
				foreach (PersistentProducerItem producerItem in cacheItems.ProducerItems)
				{
					int dataIndex = producerItem.DataIndex;
					PersistentDataTable2 table = dataTables2[dataIndex];
					HashSet<CxxColumnId> ignoredColumns;

					// only consider ignored tables for ignored producers, i.e. we only remove data, we don't add data
					if (!producerKeysToIgnore.Contains(producerItem.Key) && tableToIgnoredColumns.TryGetValue(table.TableId, out ignoredColumns))
					{
						foreach (CxxColumnId columnId in table.PersistentColumns.Select(col => col.ColumnId))
						{
							ignoredColumns.Remove(columnId);
						}
					}
				}
			}

			bool VisibleProgress(PersistentDataTable2 table)
			{
				return table.TableSize >= 1024 * 1024;
			}

			var settings = CxxReadTableSettings.Default;

			// Force overwrite of relation indicators in all files of 6.5 compatibility version.
			// This may need to be revisited in cases where a file of compatibility version 7.0
			// is recieved and the Web Player has not been updated to major version 7.+.
			// The protocol version saved in 6.5 and Cloud table file headers is -1 (FILE_VERSION_INVALID);
			// however, here we use the sentinel values 1.0 Cloud, 1.1 Cloud, and 2.0 Cloud to
			// represent protocol versions 0, 1, and 2 respectively.
			if (fileMetadata?.CompatibilityVersion.Equals("6.5", StringComparison.OrdinalIgnoreCase) == true
				|| fileMetadata?.CompatibilityVersion.Equals("1.0 Cloud", StringComparison.OrdinalIgnoreCase) == true
				|| fileMetadata?.CompatibilityVersion.Equals("1.1 Cloud", StringComparison.OrdinalIgnoreCase) == true
				|| fileMetadata?.CompatibilityVersion.Equals("2.0 Cloud", StringComparison.OrdinalIgnoreCase) == true)
			{
				settings = CxxReadTableSettings.OverwriteRelationIndicators;
			}
			if (ValidateMetadata)
			{
				settings |= CxxReadTableSettings.ValidateColumnMetadata;
			}
			if (DataTablesLoader.IsLoadingInParallelEnabled(dataManager))
			{
				var applicationThreadSettings = ApplicationThread.ApplicationThreadOfCurrentThread.ApplicationThreadSettings;
			
				var progresses = new List<MonitorableProgress>();

				var tablesInLoadOrder = new List<PersistentDataTable2>();
				var tablesToItems =
					new Dictionary<CxxTableId, List<PersistentDataItem>>();
				foreach (PersistentDataItem persistentDataItem in cacheItems.DataItems)
				{
					if (persistentDataItem.DataIndex >= dataTables2.Length)
					{
						// this is a table that belong to an ignored producer
						persistentDataItem.ProducerResult = null;
						continue;
					}
					PersistentDataTable2 table = dataTables2[persistentDataItem.DataIndex];
					List<PersistentDataItem> dataItems;
					if (!tablesToItems.TryGetValue(table.TableId, out dataItems))
					{
						dataItems = new List<PersistentDataItem>();
						tablesToItems.Add(table.TableId, dataItems);
						tablesInLoadOrder.Add(table);
					}
					dataItems.Add(persistentDataItem);
				}

				var persistentTableLoadOrderComparor = new PersistentTableLoadOrderComparer();

				Sorter.Sort(tablesInLoadOrder, 0, tablesInLoadOrder.Count, persistentTableLoadOrderComparor, SorterPolicy.Stable);

				int numberOfVisible = 0;
				foreach (PersistentDataTable2 table in tablesInLoadOrder)
				{
					if (VisibleProgress(table))
					{
						numberOfVisible++;
					}
				}

				MonitorableProgress parentProgress = null;
				if (ProgressService.CurrentProgress is MonitorableProgress m && numberOfVisible > 0)
				{
					parentProgress =
						m.CreateChild(Properties.Resources.ParallelLoad_EmbeddedDataSubProgressTitle, true);
				}
				var tableNumber = 1;
				foreach (PersistentDataTable2 table1 in tablesInLoadOrder)
				{
					bool isVisible = VisibleProgress(table1);
					var progressTitle =
						numberOfVisible > 1
							? Localization.Format(Properties.Resources.Progress_LoadEmbeddedTableWithSerialNumber,
												  tableNumber)
							: Properties.Resources.Progress_LoadEmbeddedTableWithoutSerialNumber;
					progresses.Add(parentProgress?.CreateChild(progressTitle, isVisible));
					if (isVisible)
					{
						tableNumber++;
					}
				}

				if (parentProgress != null)
				{
					parentProgress.Start(Load);
				}
				else
				{
					Load();
				}

				void Load()
				{
					int currentlyLoadingCount = 0;
					int maxNumberOfParallelRuns = Environment.ProcessorCount;

					var loopLock = new Object();
					{
						var i = 0;
						Exception exception = null;

						// Load in order largest to smallest
						foreach (PersistentDataTable2 table in tablesInLoadOrder)
						{
							lock (loopLock)
							{
								currentlyLoadingCount++;
							}

							if (!tableToIgnoredColumns.TryGetValue(table.TableId, out var ignoredColumns))
							{
								ignoredColumns = new HashSet<CxxColumnId>();
							}

							LoadableEntity.StartBackgroundTaskFromApplicationThread(
								() =>
								{
									CxxTableId computedResultTableId = null;
									var computedResultTableCopied = false;

									ProgressService.CurrentProgress.ExecuteSubtask(
										Localization.Format(
											Properties.Resources.Progress_LoadEmbeddedTableWithGUID,
											table.TableId.LowLevelRepresentation), () => { });

									foreach (PersistentDataItem dataItem in tablesToItems[table.TableId])
									{
										dataItem.ProducerResult = dataTables2[dataItem.DataIndex]
											.GetProducerResult(session, globalMethodRegistry, ref computedResultTableId, ref computedResultTableCopied,
															   ignoredColumns, settings);
									}
								}, progresses[i], applicationThreadSettings, e =>
								{
									lock (loopLock)
									{
										if (exception == null && e != null)
										{
											if (ExceptionHelper.IsOfType(typeof(CanceledException), e, true))
											{
												exception = e;
											}
											else
											{
												exception =
													new ImportException(
														"Exception while deserializing embedded table",
														e);
											}
										}

										currentlyLoadingCount--;

										Monitor.PulseAll(loopLock);
									}
								});
							i++;
							lock (loopLock)
							{
								// Wait until we have space for another background thread (assuming we have one available)
								while (currentlyLoadingCount > maxNumberOfParallelRuns && exception == null)
								{
									Monitor.Wait(loopLock);
								}

								if (exception != null)
								{
									break;
								}
							}
						}

						// Wait for all background threads to finish
						// No need to wait for currentlyLoadingCount or exception
						// since we don't care about other background threads at this point
						lock (loopLock)
						{
							while (currentlyLoadingCount > 0)
							{
								Monitor.Wait(loopLock);
							}
						}

						if (null != exception)
						{
							throw exception;
						}
					}
				}
			}
			else
			{
				var tableIdToComputedTableIdAndCopied =
				    new Dictionary<CxxTableId, Tuple<CxxTableId, bool>>();

				foreach (PersistentDataItem persistentDataItem in cacheItems.DataItems)
				{
					int dataIndex = persistentDataItem.DataIndex;
					if (dataTables2 != null && dataIndex < dataTables2.Length)
					{
						PersistentDataTable2 dataTable = dataTables2[dataIndex];
						HashSet<CxxColumnId> ignoredColumns;
						if (!tableToIgnoredColumns.TryGetValue(dataTable.TableId, out ignoredColumns))
						{
							ignoredColumns = new HashSet<CxxColumnId>();
						}

						if (tableIdToComputedTableIdAndCopied.TryGetValue(
							dataTable.TableId, out var idAndCopied))
						{
							var computedResultTableId = idAndCopied.Item1;
							var computedResultTableCopied = idAndCopied.Item2;
							persistentDataItem.ProducerResult = dataTable.GetProducerResult(
								session,
								globalMethodRegistry,
								ref computedResultTableId,
								ref computedResultTableCopied,
								ignoredColumns,
								settings);
						}
						else
						{
							CxxTableId computedResultTableId = null;
							bool computedResultTableCopied = false;
							persistentDataItem.ProducerResult = dataTable.GetProducerResult(
								session,
								globalMethodRegistry,
								ref computedResultTableId,
								ref computedResultTableCopied,
								ignoredColumns,
								settings);

							tableIdToComputedTableIdAndCopied.Add(
								dataTable.TableId,
								new Tuple<CxxTableId, bool>(
									computedResultTableId,
									computedResultTableCopied));
						}
					}
					else
					{
						// this table belongs to an ignored producer so we skip it
						persistentDataItem.ProducerResult = null;
					}
				}
			}

			foreach (PersistentProducerItem producerItem in cacheItems.ProducerItems)
			{
				producerItem.Data = cacheItems.DataItems[producerItem.DataIndex].AsSharedDataItem();
			}

			foreach (PersistentProducerItem producerItem in cacheItems.ProducerItems)
			{
				ProducerItem sharedProducerItem = producerItem.AsSharedProducerItem();
				dataPool.RestoreProducerItem(sharedProducerItem, sectionKey);
			}
		}

		#region ISerializable Members

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("SaveSettings", saveSettings);
			// currently we don't save properties and locks, only settings, so no need to use the writer
			info.AddValue("EmbeddedDataTables", dataTables2);
			info.AddValue("EmbeddedCacheItems", cacheItems);
		}

		#endregion

		internal sealed class AssemblyVersionAgnosticSerializationBinder : SerializationBinder
		{
			private const string dataAssemblyName = "Elteno.Dxp.Data";
			private const string frameworkAssemblyName = "Elteno.Dxp.Framework";
			private const string eltenoAssemblyPublicKeyToken = "PublicKeyToken=789861576bd64dc5";
			private readonly Assembly dataAssembly;
			private readonly Assembly frameworkAssembly;

			public AssemblyVersionAgnosticSerializationBinder()
			{
				dataAssembly = Assembly.GetExecutingAssembly();
				frameworkAssembly = typeof(DocumentNode).Assembly;
			}

			public override Type BindToType(
				string assemblyName,
				string typeName)
			{
				return BindType(assemblyName, typeName, null);
			}

			private static Type TryNonGenericReplacementMapping(
				string assemblyName,
				string nonGenericTypeName)
			{
				if (!assemblyName.StartsWith(dataAssemblyName))
				{
					return null;
				}
				var pos = nonGenericTypeName.LastIndexOf('.') + 1;
				var innerName = nonGenericTypeName.Substring(
					pos, nonGenericTypeName.Length - pos);
				if (string.Compare(innerName, "DataBufferIntAsByte", StringComparison.Ordinal) == 0 ||
					string.Compare(innerName, "DataBufferIntAsUShort", StringComparison.Ordinal) == 0)
				{
					return typeof(DataBuffer<int>);
				}

				return null;
			}

			private Type BindType(
				string assemblyName,
				string fullTypeName,
				List<Type> genericArguments)
			{
				string typeNameNoArguments;
				int genericNameStart = fullTypeName.IndexOf('`');

				if (genericNameStart > 0)
				{
					int argumentsStart = fullTypeName.IndexOf('[', genericNameStart);
					typeNameNoArguments = fullTypeName.Substring(0, argumentsStart);
					// note: we ignore the *,* quote
					// we might need to trim it in case we have no namespace
					if (genericArguments == null)
					{
						genericArguments = new List<Type>();

						int start = argumentsStart + 1;
						int argumentEnd = start;
						int nestedCount = 0;
						int separator = -1;

						for (; ; )
						{
							argumentEnd++;
							if (fullTypeName[argumentEnd] == '[')
							{
								nestedCount++;
							}
							else if (fullTypeName[argumentEnd] == ',')
							{
								if (separator < 0)
								{
									if (nestedCount == 0)
									{
										separator = argumentEnd;
									}
								}
							}
							else if (fullTypeName[argumentEnd] == ']')
							{
								if (nestedCount == 0)
								{
									start++;
									var argFullTypeName = fullTypeName.Substring(
										start, separator - start);
									var argAssemblyName = fullTypeName.Substring(
										separator + 2, argumentEnd - separator - 2);
									genericArguments.Add(BindType(argAssemblyName, argFullTypeName, null));
									separator = -1;
									argumentEnd++;
									if (fullTypeName[argumentEnd] != ',')
									{
										break;
									}

									argumentEnd++;

									start = argumentEnd;
								}
								else
								{
									nestedCount--;
								}
							}
						}
					}
				}
				else
				{
					typeNameNoArguments = fullTypeName;
				}

				// Should we map a non generic type to a generic?
				if (genericArguments == null)
				{
					Type genericReplacementType =
						TryNonGenericReplacementMapping(assemblyName, typeNameNoArguments);
					if (genericReplacementType != null)
					{
						return genericReplacementType;
					}
				}

				Assembly assembly;
				if (assemblyName.StartsWithOrdinal(dataAssemblyName)
					&& assemblyName.ContainsOrdinal(eltenoAssemblyPublicKeyToken))
				{
					assembly = dataAssembly;
				}
				else if (assemblyName.StartsWithOrdinal(frameworkAssemblyName)
					&& assemblyName.ContainsOrdinal(eltenoAssemblyPublicKeyToken))
				{
					assembly = frameworkAssembly;
				}
				else
				{
					assembly = Assembly.Load(assemblyName);
				}

				Type type = assembly.GetType(typeNameNoArguments);
				if (genericArguments != null)
				{
					var args = new Type[genericArguments.Count];
					for (var i = 0; i < args.Length; i++)
					{
						args[i] = genericArguments[i];
					}

					type = type.MakeGenericType(args);
				}

				if (!IsAdmitted(type))
				{
					throw new SerializationException("The type '" + fullTypeName + "' is not written to this stream.");
				}

				return type;
			}

			/// <summary>
			/// The streams read with this binder hold only what the program writes there: index maps,
			/// data buffers (also in pageable lists) with their blocks and default comparers, lists of
			/// a buffer's values and the value types of the data types.
			/// </summary>
			private static bool IsAdmitted(Type type)
			{
				while (type != null && type.IsArray)
				{
					type = type.GetElementType();
				}

				Type[] arguments = type != null && type.IsGenericType ? type.GetGenericArguments() : Type.EmptyTypes;
				return type != null
					&& (AdmittedTypes.Contains(type)
						|| type.DeclaringType == typeof(IndexMap)
						|| typeof(DataBuffer).IsAssignableFrom(type)
						|| typeof(DataBlock).IsAssignableFrom(type)
						|| (arguments.Length == 1 && type.GetGenericTypeDefinition() == typeof(PageableList<>))
						|| (arguments.Length == 1 && type == typeof(Comparer<>).MakeGenericType(arguments).GetProperty("Default").GetValue(null, null).GetType()));
			}

			private static readonly HashSet<Type> AdmittedTypes = new HashSet<Type>
			{
				typeof(IndexMap), typeof(IdentityIndexMap), typeof(ManyToManyRowIndexMap), typeof(List<object>),
				typeof(object), typeof(string), typeof(bool), typeof(byte), typeof(int), typeof(long), typeof(float),
				typeof(double), typeof(decimal), typeof(DateTime), typeof(TimeSpan), typeof(BinaryLargeObject),
			};
		}

		/// <summary>
		/// Constructor for use when loading embedded data.
		/// </summary>
		private PersistentDataContainer(SerializationInfo info, StreamingContext context)
		{
			saveSettings = (DataSaveSettings)info.GetValue("SaveSettings", typeof(DataSaveSettings));
			// currently we don't save properties and locks, only settings, so no need to use the reader
			dataTables2 = (PersistentDataTable2[])info.GetValue(
				"EmbeddedDataTables",
				typeof(PersistentDataTable2[]));
			cacheItems = (PersistentCacheItems)info.GetValue("EmbeddedCacheItems", typeof(PersistentCacheItems));
		}

		private readonly DataSaveSettings saveSettings;
		private readonly PersistentDataTable2[] dataTables2;
		private PersistentCacheItems cacheItems;

		/// <summary>
		/// Sort the tables in load order.
		/// Largest table (in bytes) first since there is a fairly high probability the application will just need these first, so we want those to be parsed and ready
		/// quicker if it is the case.
		/// </summary>
		private sealed class PersistentTableLoadOrderComparer : Comparer<PersistentDataTable2>
		{
			public override int Compare(PersistentDataTable2 x, PersistentDataTable2 y)
			{
				if (x.TableSize < y.TableSize)
				{
					return 1;
				}

				// Have to use comparison or we'll end up with an infinite sorting loop.
				if (x.TableSize != y.TableSize)
				{
					return -1;
				}

				return 0;
			}
		}
	}
}
