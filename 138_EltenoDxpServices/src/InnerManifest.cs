using System;
using System.Xml.XPath;
using log4net;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;
using Elteno.Dxp.Services.Http;
using System.Runtime.Serialization;
using Elteno.Dxp.Internal.Diagnostics;

namespace Elteno.Dxp.Services
{
	/// <summary>
	/// Represents Elteno server container specific manifest.
	/// </summary>
	[Serializable]
	internal class InnerManifest : ISerializable
	{
		private static readonly ILog Log = LogManager.GetLogger(typeof(InnerManifest));
		private const string InnerManifestUri = "/elteno/manifest?inner";
		
		private static readonly XPathExpression FeatureToggleScheduleJobsAutomationServicesEnabled = XPathExpression.Compile("/inner-manifest/feature-toggle/scheduled-jobs-automation-services");
		private static readonly XPathExpression FeatureToggleLibraryVersioningEnabled = XPathExpression.Compile("/inner-manifest/library/versioning/enabled");
		private static readonly XPathExpression FeatureToggleLibraryFavoritesEnabled = XPathExpression.Compile("/inner-manifest/library/favorites/enabled");
		private static readonly XPathExpression FeatureToggleLibraryFavoritesCountEnabled = XPathExpression.Compile("/inner-manifest/library/favorites/count-enabled");
		private static readonly XPathExpression ClientWebSocketsMaxMessageSizePath = XPathExpression.Compile("/inner-manifest/client/websockets/max-client-message-size");

		/// <summary>
		/// 2 * 1024 * 1024 = 2097152 bytes, used when the manifest omits the size element.
		/// </summary>
		internal static long DefaultWebSocketsMaxMessageSizePath => 2 * 1024 * 1024; //2097152 bytes
			
		/// <summary>
		/// Every flag defaults to false when its element is absent, so older servers read as having
		/// the features off.
		/// </summary>
		private InnerManifest(XPathDocument manifest)
		{
			XPathNavigator navigator = manifest.CreateNavigator();
			XPathParser parser = new XPathParser(navigator, GetType());

			if (TraceLogger.IsTraceEnabled(Log))
			{
				TraceLogger.Trace(Log, "Reading Inner Manifest:" + navigator.OuterXml);
			}

			this.ScheduleJobsAutomationServicesEnabled = parser.ReadBool(FeatureToggleScheduleJobsAutomationServicesEnabled, false);
			this.LibraryVersioningEnabled = parser.ReadBool(FeatureToggleLibraryVersioningEnabled, false);
			this.LibraryFavoritesEnabled = parser.ReadBool(FeatureToggleLibraryFavoritesEnabled, false);
			this.LibraryFavoritesCountEnabled = parser.ReadBool(FeatureToggleLibraryFavoritesCountEnabled, false);

			this.ClientWebSocketsMaxMessageSize = parser.ReadLong(ClientWebSocketsMaxMessageSizePath, DefaultWebSocketsMaxMessageSizePath);
		}

		/// <summary>
		/// Only two flags are restored; the favorites flags read as false and
		/// ClientWebSocketsMaxMessageSize as the default size after deserialization.
		/// </summary>
		private InnerManifest(SerializationInfo info, StreamingContext context)
		{
			this.ScheduleJobsAutomationServicesEnabled = info.GetBoolean("ScheduleJobsAutomationServicesEnabled");
			this.LibraryVersioningEnabled = info.GetBoolean("LibraryVersioningEnabled");
			this.ClientWebSocketsMaxMessageSize = DefaultWebSocketsMaxMessageSizePath;
		}

		/// <summary>
		/// Downloads an inner server manifest.
		/// </summary>
		/// <param name="server">the server to download the manifest from.</param>
		/// <param name="principalToDoDownload">a principal to authenticate with.</param>
		/// <returns>null if the manifest could not be downloaded.</returns>
		public static InnerManifest Read(ServerInformation server, EltenoPrincipal principalToDoDownload)
		{
			Robustness.ValidateArgumentNotNull("server", server);
			Robustness.ValidateArgumentNotNull("principalToDoDownload", principalToDoDownload);

			Uri manifestUri = server.GetAbsoluteUri(InnerManifestUri);
			try
			{
				if (Log.IsDebugEnabled)
				{
					Log.DebugFormat("Downloading inner manifest from {0}", manifestUri);
				}

				// The request runs under the given principal so the manifest is fetched with that
				// user's credentials.
				return principalToDoDownload.Impersonate(
					() =>
					{
						// AllowDuplicates permits the retry to resend the GET.
						return EltenoHttpClient.ExecuteRequestOnSpecificEltenoServerWithRetry(manifestUri, principalToDoDownload, RetryOptions.AllowDuplicates,
							response =>
							{
								using (var stream = response.GetBodyAsStreamNotNull())
								{
									// The manifest is built inside the using block because the
									// stream closes once the response callback returns.
									XPathDocument document = SafeXmlHelper.GetXPathDocument(stream);
									return new InnerManifest(document);
								}
							});
					});
			}
			catch (EltenoHttpClientException ex)
			{
				Log.Error("Failed to download inner manifest from " + manifestUri, ex);
				return null;
			}
		}

		/// <summary>
		/// Gets if the scheduled jobs and automation services are enabled according to the inner server manifest.
		/// </summary>
		public bool ScheduleJobsAutomationServicesEnabled { get; }

		/// <summary>
		/// Gets if the inner library versioning is enabled according to the inner server manifest.
		/// </summary>
		public bool LibraryVersioningEnabled { get; }
		
		/// <summary>
		/// Gets if the library favorite functionality is enabled according to the inner server manifest.
		/// </summary>
		public bool LibraryFavoritesEnabled { get; }

		/// <summary>
		/// Gets if the favorite count functionality is enabled according to the inner server manifest.
		/// </summary>
		public bool LibraryFavoritesCountEnabled { get; }

		/// <summary>
		/// Gets the client websockets max message size according to the inner server manifest.
		/// </summary>
		public long ClientWebSocketsMaxMessageSize { get; }

		/// <summary>
		/// Stores the serializable feature flags.
		/// </summary>
		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Keys must match those read in the deserialization constructor; renaming one side
			// breaks stored data.
			info.AddValue("ScheduleJobsAutomationServicesEnabled", this.ScheduleJobsAutomationServicesEnabled);
			info.AddValue("LibraryVersioningEnabled", this.LibraryVersioningEnabled);
		}
	}
}
