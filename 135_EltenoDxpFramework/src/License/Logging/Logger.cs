/*
 * Base class for loggers that take a payload from a subclass and post it as JSON to the subclass's
 * endpoint, on a daily timer or an explicit Flush. Subclasses supply Endpoint, PayloadKey and
 * GetPayload. Flush wraps the payload with a metadata object that holds the start and end of the
 * reporting window. Unlike LicenseLogger, nothing is cached to disk: when offline the call does
 * nothing, and a failed upload is only logged.
 */
using System;
using System.Globalization;
using System.Threading;
using log4net;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Threading;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;
using Elteno.Dxp.Services;
using Elteno.Dxp.Services.Http;

namespace Elteno.Dxp.Framework.License.Logging;

internal abstract class Logger : IDisposableService
{	
	private static readonly ILog log = LogManager.GetLogger(typeof(Logger));
	
	private readonly Timer flushTimer;
	private readonly ConnectivityService connectivityService;
	
	protected abstract string Endpoint { get; }
	protected abstract string PayloadKey { get; }
	
	private DateTime lastFlush = DateTime.Now;

	protected Logger(ConnectivityService connectivityService)
	{
		this.connectivityService = 
			Robustness.ValidateNotNull(connectivityService);
			
		flushTimer = SerializedTimer.Create(
			_ => Flush(),
			null,
			TimeSpan.FromDays(1),
			TimeSpan.FromDays(1));
	}

	public void Dispose()
	{
		flushTimer.Dispose();
	}

	protected abstract JsonBundle GetPayload();
	
	public void Flush()
	{
		// Skips when serverless, without a host or not online; GetPayload is not called in that
		// case.
		if (LicenseLogger.IsWorkingOffline(connectivityService) || !connectivityService.IsOnline)
			return;

		if (!TryCreateBundle(out var licenseBundle)) return;
		
		// JsonSerializer is not thread-safe at all.
		// We get the string here to prevent concurrent access to the serializer.
		var usageAsJson = licenseBundle.ToJson();
		SendLicenseUsage(usageAsJson);
	}

	private bool TryCreateBundle(out JsonBundle bundle)
	{
		bundle = new JsonBundle();
		var payload = GetPayload();
		// An empty payload sends nothing but still moves the window start, so the next report
		// begins at this flush.
		if (payload.IsEmpty)
		{
			lastFlush = DateTime.Now;
			return false;
		}
		var metadata = new JsonBundle()
			.Add("start", lastFlush.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture))
			.Add("end", DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture));
		lastFlush = DateTime.Now;

		bundle.Add("metadata", metadata);
		bundle.Add(PayloadKey, payload);
		
		return true;
	}

	private void SendLicenseUsage(string usagesAsJson)
	{
		try
		{
			EltenoHttpClient.ExecuteRequestOnAnyEltenoServerWithRetry(
				new Uri(Endpoint, UriKind.Relative),
				EltenoPrincipal.CurrentNotNull,
				RetryOptions.NoDuplicates,
				RequestOptions.Post(),
				request =>
				{
					request.ContentType = "application/json; charset=utf-8";
					request.SetBody(usagesAsJson);
				},
				_ => true);
		}
		catch (EltenoHttpClientException e)
		{
			// The payload is not kept after this failure.
			log.Error($"Unable to upload logging. ZALVINIA HTTP call to URI '{Endpoint}' failed.", e);
		}
	}
}
