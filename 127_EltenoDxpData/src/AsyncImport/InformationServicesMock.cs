/*
 * Keeps data source records, per-source connection counts and a job limit in memory, all guarded
 * by one lock. `AddDataSource` registers a source with a connection limit. `ConnectTo` starts one
 * job over several sources, refusing when the job limit or any source's limit is reached.
 * `FinishedWith` releases what `ConnectTo` took. `Clear` restores the empty state and the default
 * job limit.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.InformationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.AsyncImport
{
	internal sealed class InformationServicesMock
	{
		private readonly Dictionary<Guid, DataSourceInformationElement> idToDataSources;
		/// <summary>
		/// Live connection count per source; it starts at 0 when the source is added.
		/// </summary>
		private readonly Dictionary<Guid, uint> idToCurrentConnectionCount;
		/// <summary>
		/// The per-source limit that `ConnectTo` enforces, which is separate from the
		/// `maxConnections` value stored in the element.
		/// </summary>
		private readonly Dictionary<Guid, uint> idToTrueMaximumConnectionCount;
		private readonly object accessLock = new object();
		private uint currentJobCount;
		/// <summary>
		/// Defaults to 10, and `Clear` restores that value.
		/// </summary>
		private uint maxJobCount;

		public InformationServicesMock()
		{
			this.idToDataSources = new Dictionary<Guid, DataSourceInformationElement>();
			this.idToCurrentConnectionCount = new Dictionary<Guid, uint>();
			this.idToTrueMaximumConnectionCount = new Dictionary<Guid, uint>();
			this.currentJobCount = 0;
			this.maxJobCount = 10;
		}

		public uint MaxJobCount
		{
			get
			{
				lock (this.accessLock)
				{
					return this.maxJobCount;
				}
			}

			set
			{
				lock (this.accessLock)
				{
					this.maxJobCount = value;
				}
			}
		}

		public int DataSourceCount
		{
			get
			{
				lock (this.accessLock)
				{
					return this.idToDataSources.Count;
				}
			}
		}

		public void Clear()
		{
			lock (this.accessLock)
			{
				this.idToCurrentConnectionCount.Clear();
				this.idToDataSources.Clear();
				this.idToTrueMaximumConnectionCount.Clear();
				this.currentJobCount = 0;
				this.maxJobCount = 10;
			}
		}

		public ImmutableList<DataSourceInformationElement> GetAllDataSources(
			out Dictionary<Guid, uint> idToTrueMaxConnectionCount)
		{
			lock (this.accessLock)
			{
				// Copies the limits so the caller gets a snapshot that later changes don't affect.
				idToTrueMaxConnectionCount = new Dictionary<Guid, uint>(this.idToTrueMaximumConnectionCount);
				return new ImmutableList<DataSourceInformationElement>(this.idToDataSources.Values);
			}
		}

		public void AddDataSource(Guid id, string name, int maxConnections, uint trueMaxConnections)
		{
			lock (this.accessLock)
			{
				// `Dictionary.Add` throws on a duplicate id; this map is written first, so a
				// duplicate leaves the other two maps unchanged.
				this.idToDataSources.Add(
					id,
					new DataSourceInformationElement(
						0,
						null,
						false,
						null,
						0,
						new List<string>(),
						new List<string>(),
						new List<string>(),
						maxConnections,
						0,
						null,
						null,
						null,
						false,
						id,
						name,
						null,
						new Dictionary<string,string>(),
                        Guid.Empty,
                        0));
				this.idToCurrentConnectionCount.Add(id, 0);
				this.idToTrueMaximumConnectionCount.Add(id, trueMaxConnections);
			}
		}

		/// <summary>
		/// Results follow the order of `elementIds`; the first unknown id throws, and nothing is
		/// returned for any of the ids.
		/// </summary>
		public IList<InformationModelElement> LoadElements(IList<Guid> elementIds)
		{
			var result = new List<InformationModelElement>();
			lock (this.accessLock)
			{
				foreach (Guid id in elementIds)
				{
					if (!this.idToDataSources.TryGetValue(id, out DataSourceInformationElement element))
					{
						throw new InformationModelException(
							InformationModelExceptionFaultCode.InvalidDataSourceId,
							Localization.FormatInvariant("Could not find datasource id {0}", id));
					}

					result.Add(element);
				}
			}

			return result;
		}

		public void ConnectTo(ImmutableList<Guid> dataSourceIds)
		{
			lock (this.accessLock)
			{
				// `MaxJobCount` takes the same lock again, and Monitor locks are reentrant. With
				// the limit at 10 and 10 jobs running, the next call throws ServerBusy.
				if (this.currentJobCount == this.MaxJobCount)
				{
					throw new InformationModelException(
						InformationModelExceptionFaultCode.ServerBusy,
						Localization.FormatInvariant(
							"Trying to start new job when maxjobcount {0} already reached",
							this.MaxJobCount));
				}

				// Every id is checked before any count changes, so a rejected call leaves all
				// counts as they were.
				foreach (Guid dataSourceId in dataSourceIds)
				{
					if (!this.idToCurrentConnectionCount.TryGetValue(dataSourceId, out uint connectionCount))
					{
						throw new InformationModelException(
							InformationModelExceptionFaultCode.InvalidDataSourceId,
							Localization.FormatInvariant("Could not find datasource id {0}", dataSourceId));
					}

					// For example, a source with a limit of 2 that already has 2 connections
					// throws DataSourceBusy.
					if (connectionCount == this.idToTrueMaximumConnectionCount[dataSourceId])
					{
						throw new InformationModelException(
							InformationModelExceptionFaultCode.DataSourceBusy,
							Localization.FormatInvariant(
								"Trying to start job with datasource {0} when true max connection count {1} already reached",
								dataSourceId,
								this.idToTrueMaximumConnectionCount[dataSourceId]));
					}
				}

				this.currentJobCount++;
				foreach (Guid dataSourceId in dataSourceIds)
				{
					this.idToCurrentConnectionCount[dataSourceId]++;
				}
			}
		}

		public void FinishedWith(ImmutableList<Guid> dataSourceIds)
		{
			lock (this.accessLock)
			{
				// Undoes a `ConnectTo` made with the same ids: one job, plus one connection for
				// each listed id.
				this.currentJobCount--;
				foreach (Guid id in dataSourceIds)
				{
					this.idToCurrentConnectionCount[id]--;
				}
			}
		}
	}
}
