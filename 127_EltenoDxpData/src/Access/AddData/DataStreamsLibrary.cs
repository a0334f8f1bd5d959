/*
 * Presents cloud data streams as a library whose items add a live connection when opened.
 * Browsing, opening and showing details each build a fresh DataStreamsService from the caller's
 * credentials and the shared tenant endpoint. The returned streams then become items, a connection
 * or detail rows. The nested Auth class tells the host how to get those credentials, and
 * visibility comes from a delegate given at construction that is checked on every read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Data.Access.Adapters.DraraNorLdm;
using Elteno.Dxp.Data.Access.Authentication;
using Elteno.Dxp.Data.Access.Cloud;
using Elteno.Dxp.Data.Access.Libraries;
using Elteno.Dxp.Framework.Services;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Access.AddData
{
	internal sealed class DataStreamsLibrary : AdapterLibrary
	{
		/// <summary>
		/// This is the single item type that every browsed stream carries, which matches the
		/// library's report that it does not support multiple types.
		/// </summary>
		private static readonly AdapterLibraryItemType StreamingTableType =
			AdapterLibraryItemType
				.Create(
					"StreamingTable",
					() => Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_ItemTypeDisplayName)
					.Icon(new AdapterLibraryItemIcon(AdapterLibraryItemIcon.Known.EnabledStreamingTable))
					.IconDisabled(new AdapterLibraryItemIcon(AdapterLibraryItemIcon.Known.DisabledStreamingTable));

		/// <summary>
		/// Resolved through Invoke each time it is used, so links, token settings and requests
		/// follow the current endpoint; it can yield null, which the null-conditional on
		/// AbsoluteUri allows for.
		/// </summary>
		private readonly TenantUrl tcdsEndpoint;
		private readonly Func<bool> isVisible;

		public DataStreamsLibrary(TenantUrl tcdsEndpoint, Func<bool> visible)
		{
			this.tcdsEndpoint = tcdsEndpoint;
			this.isVisible = visible;
		}

		public override string DisplayName => Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_DisplayName;

		public override AdapterLibraryIcon Icon => new AdapterLibraryIcon(AdapterLibraryIcon.Known.DataStreams);

		public override AdapterLibraryCapabilities Capabilities =>
			AdapterLibraryCapabilities.Create()
				.SupportsMultipleTypes(false)
				.SupportsModifiedAttribute(true);

		public override AdapterLibraryAuthentication Authentication => new Auth(this.tcdsEndpoint);

		public override AdapterLibraryResources LibraryResources =>
			new AdapterLibraryResources.Builder
			{
				[AdapterLibraryResources.EmptyLibraryDescription] =
					Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_EmptyLibraryDescription,
				[AdapterLibraryResources.EmptyLibraryLink] =
					this.tcdsEndpoint.Invoke()?.AbsoluteUri,
				[AdapterLibraryResources.EmptyLibraryLinkText] =
					Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_HelpLinkText,
				[AdapterLibraryResources.EmptyLibrarySvg] =
					"Images/Data/DataStreamsLibrary_EmptyLibrary.svg",
				[AdapterLibraryResources.EmptyDetailsMessage] =
					Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_EmptyDetailsMessage,
				[AdapterLibraryResources.OpenLibraryItemDescriptionFormat] =
					Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_OpenItemDescriptionFormat,
			};

		/// <summary>
		/// Evaluates the constructor's delegate on each read, so visibility can change without
		/// rebuilding the library.
		/// </summary>
		public override bool IsVisible => this.isVisible.Invoke();

		protected override IEnumerable<AdapterLibraryItemType> GetCustomItemTypesCore()
		{
			yield return StreamingTableType;
		}

		/// <summary>
		/// Streams arrive already sorted by name, so the first item appears only after every page
		/// has been fetched. A stream that is not running becomes a disabled item with the
		/// unavailable-stream warning, and a running one gets an empty warning.
		/// </summary>
		protected override IEnumerable<AdapterLibraryItem> BrowseCore(AdapterLibraryExecutionContext context)
		{
			var service = CreateService(context);
			foreach (var stream in service.GetAllStreams())
			{
				yield return AdapterLibraryItem
					.Create(stream.Id, stream.Name)
					.Type(StreamingTableType)
					.Modified(FromMillisecondsSinceEpoch(stream.LastModifiedTime))
					.Enabled(stream.IsRunning)
					.WarningDescription(stream.IsRunning
						? string.Empty
						: Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_UnavailableStreamError);
			}
		}

		/// <summary>
		/// The stream is looked up again by id rather than trusting the browsed item. A stream that
		/// vanished or stopped since browsing therefore raises the unavailable error instead of
		/// creating a connection. Otherwise its connection URL becomes an adapter that is added to
		/// the engine with default options.
		/// </summary>
		protected override void OpenItemCore(AdapterLibraryExecutionContext context, IAddDataContext engine, AdapterLibraryItemInfo item)
		{
			var stream = CreateService(context).GetStream(item.Id);
			if (stream == null || !stream.IsRunning)
			{
				throw (AdapterLibraryException)
					AdapterLibraryError.Create("The selected TIBCO Cloud data stream is no longer available.")
						.LocalizedShortMessage(Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_UnavailableStreamError);
			}

			var adapter = DraraNorLdmAdapterFactory.CreateFromCloudUrl(stream.ConnectionUrl);
			engine.AddNewConnection(adapter, NewConnectionOptions.Default);
		}

		/// <summary>
		/// Unlike opening, this rejects only a missing stream, so a stopped stream still shows its
		/// status and error.
		/// </summary>
		protected override IEnumerable<LocalizedKeyValuePair> GetDetailsCore(AdapterLibraryExecutionContext context, AdapterLibraryItemInfo item)
		{
			var stream = CreateService(context).GetStream(item.Id);
			if (stream == null)
			{
				throw (AdapterLibraryException)
					AdapterLibraryError.Create("The selected TIBCO Cloud data stream is no longer available.")
						.LocalizedShortMessage(Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_UnavailableStreamError);
			}

			// Rows with a null or empty value are dropped; for example, a stream with no error
			// produces no error row.
			return new List<LocalizedKeyValuePair>
			{
				new LocalizedKeyValuePair(Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_DetailsAuthor, stream.Author),
				new LocalizedKeyValuePair(Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_DetailsStatus, $"{stream.Status}"),
				new LocalizedKeyValuePair(Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_DetailsCreateTime, FormatMs(stream.CreateTime)),
				new LocalizedKeyValuePair(Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_DetailsLastModifiedTime, FormatMs(stream.LastModifiedTime)),
				new LocalizedKeyValuePair(Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_DetailsLastModifiedBy, stream.LastModifiedBy),
				new LocalizedKeyValuePair(Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_DetailsConnectionUrl, stream.ConnectionUrl),
				new LocalizedKeyValuePair(Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_DetailsLvUrl, stream.LvUrl),
				new LocalizedKeyValuePair(Elteno.Dxp.Data.Properties.Resources.DataStreamsLibrary_DetailsError, stream.Error?.Message),
			}.Where(kvp => !string.IsNullOrEmpty(kvp.Value));

			string FormatMs(long milliseconds) =>
				FromMillisecondsSinceEpoch(milliseconds).ToString(System.Globalization.CultureInfo.CurrentCulture);
		}

		/// <summary>
		/// Credentials must already be on the context. Their access token is wrapped in a
		/// bearer-token filter for a new service, so each call uses the token current at that
		/// moment.
		/// </summary>
		private DataStreamsService CreateService(AdapterLibraryExecutionContext context)
		{
			Robustness.Validate(context.Credentials != null, "Credentials should be available here.");
			var tokenFilter = new BearerTokenAuthenticationFilter(context.Credentials.Token.AccessToken);
			return new DataStreamsService(this.tcdsEndpoint, tokenFilter);
		}

		/// <summary>
		/// The 1970-01-01 start has unspecified kind, which ToLocalTime treats as UTC. For example,
		/// ms = 3,600,000 gives 01:00 UTC on that day, which is then shifted into the machine's
		/// time zone.
		/// </summary>
		private static DateTime FromMillisecondsSinceEpoch(long ms)
		{
			var dateTimeStart = new DateTime(1970, 1, 1);
			dateTimeStart = dateTimeStart.AddMilliseconds(ms);
			return dateTimeStart.ToLocalTime();
		}

		private class Auth : AdapterLibraryAuthentication
		{
			private readonly TenantUrl tcdsEndpoint;

			public Auth(TenantUrl tcdsEndpoint)
			{
				this.tcdsEndpoint = tcdsEndpoint;
			}

			/// <summary>
			/// Asks the user to authenticate with the cloud method registered for the DraraNorLdm
			/// adapter type, which is the same type that OpenItemCore connects with.
			/// </summary>
			protected override AdapterCredentialSource CredentialSourceCore => AdapterCredentialSources.AuthenticateUser(
					DraraNorLdmAuthenticationMethods.TibcoCloudAuthentication,
					DraraNorLdmAdapterFactory.TypeIdentifier);

			protected override TokenSettingsProvider GetTokenSettingsProviderCore(IDataAdapterExecutionContext executionContext) =>
					executionContext.GetService<ITibcoCloudTokenSettings>()
						.CreateProvider(this.tcdsEndpoint.Invoke(), OAuth2Scopes.TCDS);
		}
	}
}
