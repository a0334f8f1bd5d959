using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Data.Access;

namespace Elteno.Dxp.Data.Access.Adapters
{
	/// <summary>
	/// Represents an adapter without any access to an underlying Data Source, because access to it has been removed.
	/// </summary>
	internal sealed class StandInDataAdapter : DataAdapter, IXmlStandIn
	{
		private static readonly DataAdapterTypeIdentifier TypeIdentifierSingleton = new DataAdapterTypeIdentifier("Elteno.StandInDataAdapter");

		private readonly string outerXml;
		private readonly string errorMessage;
		private readonly string errorReason;

		/// <summary>
		/// Initializes a new instance of the <see cref="StandInDataAdapter"/> class.
		/// </summary>
		/// <param name="errorMessage">The error message to display when trying to use the imported adapter.</param>
		/// <param name="errorReason">The error reason that caused the adapters location to become unavailable.</param>
		/// <param name="adapterElement">The XML element representing the original adapter.</param>
		public StandInDataAdapter(string errorMessage, string errorReason, XmlElement adapterElement)
			: this()
		{
			this.errorMessage = errorMessage;
			this.errorReason = errorReason;
			// Only the XML text is kept; adapterElement must not be null, and later edits to it
			// are not seen.
			this.outerXml = adapterElement.OuterXml;
		}

		private StandInDataAdapter()
		{
		}

		internal string ErrorMessage { get { return this.errorMessage; } }

		internal string ErrorReason { get { return this.errorReason; } }

		/// <inheritdoc />
		protected override DataAdapterTypeIdentifier TypeIdentifierCore
		{
			get { return TypeIdentifierSingleton; }
		}

		/// <inheritdoc />
		protected override DataSourceInfo ConnectionInfoCore
		{
			// An empty info, since no real source is reachable.
			get { return new DataSourceInfo(); }
		}

		/// <inheritdoc />
		protected override bool UsesCredentialsCore
		{
			// Reports no credentials, so no credentials are asked for.
			get { return false; }
		}

		/// <inheritdoc />
		protected override AdapterDisplayInfo AdapterDisplayInfoCore
		{
			get
			{
				List<LocalizedKeyValuePair> info = new List<LocalizedKeyValuePair>();
				info.Add(new LocalizedKeyValuePair(Elteno.Dxp.Data.Properties.Resources.UnavailableAdapter, this.errorMessage));
				// The reason row is added only when the reason is not blank.
				if (!string.IsNullOrWhiteSpace(this.errorReason))
				{
					info.Add(new LocalizedKeyValuePair(Elteno.Dxp.Data.Properties.Resources.DataAdapterNotAvailableError_ReasonLabel, this.errorReason));
				}
				return new AdapterDisplayInfo(info);
			}
		}

		public void WriteStandInXml(XmlWriter writer)
		{
			// Writes the original adapter XML verbatim, so a save keeps the original definition.
			writer.WriteRaw(this.outerXml);
		}

		protected override DataAdapterConnection ConnectCore(IDataAdapterExecutionContext executionContext, AdapterCredentialsValue credentials)
		{
			throw new System.InvalidOperationException("Cannot open a connection to a stand-in adapter");
		}
	}
}
