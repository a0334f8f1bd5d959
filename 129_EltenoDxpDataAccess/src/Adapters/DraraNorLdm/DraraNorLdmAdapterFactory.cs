/*
 * Registers a streaming data adapter type with its current and one compatibility identifier,
 * display name, icons and one alias, and creates adapters from XML, builders, and view models that
 * take such a builder. Driver availability is unavailable whenever a disabled-reason getter was
 * given; otherwise it probes the client assemblies and maps load failures to an availability
 * value. CreateFromCloudUrl builds an adapter straight from a LiveView URL using token
 * authentication.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml;
using log4net;
using DraraNor.LiveView.API;
using DraraNor.SB;

namespace Elteno.Dxp.Data.Access.Adapters.DraraNorLdm
{
	internal sealed class DraraNorLdmAdapterFactory : DataAdapterFactory
	{
		public static readonly DataAdapterTypeIdentifier TypeIdentifier = new DataAdapterTypeIdentifier("Elteno.DataStreamsAdapter");

		/// <summary>
		/// An older identifier reported as compatible alongside TypeIdentifier.
		/// </summary>
		protected override IReadOnlyCollection<DataAdapterTypeIdentifier> CompatibilityTypeIdentifiersCore => new[] { new DataAdapterTypeIdentifier("Elteno.DraraNorAdapter") };

		private static readonly ILog Logger = LogManager.GetLogger(typeof(DraraNorLdmAdapterFactory));

		private const string TibcoCloudDataStreamsAliasName = "TibcoCloudDataStreams";

		/// <summary>
		/// Null after the parameterless constructor; any non-null getter makes the driver
		/// unavailable, whatever text it later returns.
		/// </summary>
		private readonly Func<string> disabledReason;

		public DraraNorLdmAdapterFactory() : this(null)
		{
		}

		public DraraNorLdmAdapterFactory(Func<string> disabledReasonGetter) : base(TypeIdentifier, Resources.DraraNorLdmDisplayName)
		{
			disabledReason = disabledReasonGetter;
		}

		protected override DataAdapterFactoryKind AdapterFactoryKindCore => DataAdapterFactoryKind.Streaming;

		/// <summary>
		/// The getter is invoked on each read, so the message can change; it is null when no getter
		/// was supplied.
		/// </summary>
		protected override string UnavailableMessageCore => disabledReason?.Invoke();

		protected override DriverAvailability DriverAvailabilityCore
		{
			get
			{
				if (disabledReason != null)
				{
					return DriverAvailability.Unavailable;
				}

				try
				{
					// Touching types from both client assemblies makes a missing or unloadable
					// assembly throw here instead of later.
					CheckDriverAvailability();
					return DriverAvailability.Installed;
				}
				catch (BadImageFormatException ex)
				{
					Logger.Debug("Cannot load the Elteno Live Datamart driver.", ex);

					// A BadImageFormatException in a process with 4-byte pointers is reported as
					// Requires64Bit; in a 64-bit process the same error means Unavailable.
					if (Is32BitProcess())
					{
						return DriverAvailability.Requires64Bit;
					}

					return DriverAvailability.Unavailable;
				}
				catch (Exception ex)
				{
					Logger.Debug("Cannot load the Elteno Live Datamart driver.", ex);
					return DriverAvailability.Unavailable;
				}
			}
		}

		protected override DataAdapterFactoryResources AdapterFactoryResourcesCore => new DataAdapterFactoryResourcesBuilder()
			.SvgIcon16x16(GetIcon(typeof(DraraNorLdmAdapterFactory), "Adapters.DraraNorLdm.TibcoLdmIcon16x16.svg"))
			.SvgIcon32x32(GetIcon(typeof(DraraNorLdmAdapterFactory), "Adapters.DraraNorLdm.TibcoLdmIcon32x32.svg"))
			.Build();

		public override DataAdapter Create(XmlElement adapterElement)
		{
			return new DraraNorLdmAdapter(adapterElement);
		}

		protected override DataAdapterBuilder CreateDataAdapterBuilderCore()
		{
			return new DraraNorLdmAdapterBuilder();
		}

		protected override DataAdapterViewModel CreateViewModelCore(IDataAdapterExecutionContext executionContext,
			CredentialsViewModel credentialSettings, DataAdapterBuilder builder)
		{
			// The cast throws InvalidCastException if the builder is of any other type, such as
			// one not made by CreateDataAdapterBuilderCore.
			return new DraraNorLdmAdapterViewModel(executionContext, credentialSettings, (DraraNorLdmAdapterBuilder)builder);
		}

		protected override DataAdapterAliases AdapterAliasesCore => new DataAdapterAliasesBuilder()
			.Add(TibcoCloudDataStreamsAliasName, Resources.TibcoCloudDataStreamsAlias)
			.Build();

		public static DraraNorLdmAdapter CreateFromCloudUrl(string lvUrl)
		{
			// The parsed URI is used only for its SSL flag; the adapter receives the original
			// string.
			LiveViewURI uri = LiveViewURI.FromString(lvUrl);

			DataAdapterAuthenticationMethod method = DraraNorLdmAuthenticationMethods.TibcoCloudAuthentication;

			// For example, a URL whose UseSSL is true yields DraraNorLdmTlsMode.Enable.
			DraraNorLdmTlsMode tlsMode = uri.UseSSL ? DraraNorLdmTlsMode.Enable : DraraNorLdmTlsMode.Disable;

			return new DraraNorLdmAdapter(method, tlsMode, true, lvUrl, false, false);
		}

		private static bool Is32BitProcess()
		{
			// IntPtr.Size is 4 in a 32-bit process and 8 in a 64-bit one.
			return IntPtr.Size == 4;
		}

		private static void CheckDriverAvailability()
		{
			Type sbDataTypeType = typeof(DataType);
			Logger.DebugFormat("The DraraNor SB Client driver location is '{0}'.", sbDataTypeType.Assembly.Location);

			if (Logger.IsDebugEnabled)
			{
				string liveViewAssemblyLocation = typeof(LiveViewURI).Assembly.Location;
				// Runs only when debug logging is on; a null file version is logged as Unknown.
				string assemblyProductVersion = FileVersionInfo.GetVersionInfo(liveViewAssemblyLocation).FileVersion ?? "Unknown";
				Logger.Debug("The LiveView .NET Client API location is '" + liveViewAssemblyLocation +
							 "' (version=" + assemblyProductVersion + ").");
			}
		}
	}
}
