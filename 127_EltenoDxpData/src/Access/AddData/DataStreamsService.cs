/*
 * Reads cloud data streams from a paged JSON discover endpoint. GetStreams lazily requests pages
 * of 500 and yields each stream as it arrives, continuing while a response reports a next page.
 * The public methods either sort everything by name or stop at the first id match. Each request
 * resolves the endpoint anew and turns a missing endpoint or a failed request into a library
 * exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Elteno.Dxp.Data.Access.Cloud;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Internal.JetBrainsAnnotations;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal sealed class DataStreamsService
	{
		private static readonly log4net.ILog Logger = log4net.LogManager.GetLogger(typeof(DataStreamsService));
		private const int PageSize = 500;

		private readonly TenantUrl tcdsEndpoint;
		private readonly JsonWebServiceReader service;

		public DataStreamsService(TenantUrl tcdsEndpoint, WebRequestFilter requestFilter)
		{
			this.tcdsEndpoint = tcdsEndpoint;
			this.service = new JsonWebServiceReader(requestFilter);
		}

		public IEnumerable<DataStream> GetAllStreams() =>
			this.GetStreams().OrderBy(s => s.Name);

		/// <summary>
		/// FirstOrDefault stops enumerating at the match, so later pages are not requested. The
		/// result is null when no page holds this id.
		/// </summary>
		public DataStream GetStream(string itemId) =>
			this.GetStreams().FirstOrDefault(s => s.Id == itemId);

		/// <summary>
		/// The running-stream count only feeds the closing log line, which runs only if enumeration
		/// reaches the last page.
		/// </summary>
		private IEnumerable<DataStream> GetStreams()
		{
			var page = 0;
			var runningStreamCount = 0;
			DataStreamsDiscoverResponse currentPage;
			do
			{
				Logger.DebugFormat("Fetching page (page index: {0}, page size: {1}).", page, PageSize);
				currentPage = this.GetDataStreamsResponse(page);
				Logger.DebugFormat("Successfully fetched page (has next page: {0}).", currentPage.HasNext);
				foreach (var stream in currentPage.Streams)
				{
					Logger.DebugFormat("Retrieved data stream '{0}' (Id: '{1}', Status: '{2}', Error: '{3}').", stream.Name, stream.Id, stream.Status, stream.Error?.Message);
					if (stream.IsRunning)
					{
						runningStreamCount++;
					}
					yield return stream;
				}
				page++;
			} while (currentPage.HasNext);
			Logger.DebugFormat("Fetched a total of {0} pages and {1} running streams (total number of streams: {2})", page, runningStreamCount, currentPage.Total);
		}

		private DataStreamsDiscoverResponse GetDataStreamsResponse(int pageIndex)
		{
			var dataStreamsEndpoint = this.tcdsEndpoint.Invoke();
			if (dataStreamsEndpoint == null)
			{
				throw (AdapterLibraryException)
						AdapterLibraryError.Create("Could not determine the Elteno Cloud Data Streams endpoint")
							.LocalizedShortMessage(Elteno.Dxp.Data.Properties.Resources.DataStreamsService_CommunicationErrorTitle)
							.LocalizedShortDescription(Elteno.Dxp.Data.Properties.Resources.DataStreamsService_CommunicationErrorDescription)
							.Severity(AdapterLibraryErrorSeverity.Error);
			}

			// Offsets count items from zero, so page 2 gives start=1000&limit=500. The leading
			// slash makes the path replace any path on the endpoint, keeping only scheme, host and
			// port.
			var offset = pageIndex * PageSize;
			var uri = new Uri(dataStreamsEndpoint, $"/api/v1/streams/discover?start={offset}&limit={PageSize}");
			var result = this.service.ExecuteHttpWebRequest<DataStreamsDiscoverResponse>(uri, CancellationToken.None);
			// Left holds the deserialized page. Right holds the failure text, which goes into the
			// exception details next to a help link to the endpoint.
			if (result.IsLeft)
			{
				return result.Left;
			}

			var failureMessage = result.Right;
			throw (AdapterLibraryException)
					AdapterLibraryError.Create($"Could not access the EltenoCloud Data Streams API.{Environment.NewLine}{Environment.NewLine}Details:{Environment.NewLine}{failureMessage}")
						.LocalizedShortMessage(Elteno.Dxp.Data.Properties.Resources.DataStreamsService_CommunicationErrorTitle)
						.LocalizedShortDescription(Elteno.Dxp.Data.Properties.Resources.DataStreamsService_CommunicationErrorDescription)
						.Severity(AdapterLibraryErrorSeverity.Error)
						.HelpLink(dataStreamsEndpoint.ToString(), Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_HelpLinkText);
		}

		/// <summary>
		/// The JSON deserializer builds this type through its constructor; Total is used only in
		/// the closing log line.
		/// </summary>
		private class DataStreamsDiscoverResponse
		{
			[UsedImplicitly]
			public DataStreamsDiscoverResponse(List<DataStream> streams, int total, bool hasPrev, bool hasNext)
			{
				this.Streams = streams;
				this.Total = total;
				this.HasPrev = hasPrev;
				this.HasNext = hasNext;
			}

			public IReadOnlyList<DataStream> Streams { get; }
			public int Total { get; }

			public bool HasPrev { get; }
			public bool HasNext { get; }
		}
	}
}
