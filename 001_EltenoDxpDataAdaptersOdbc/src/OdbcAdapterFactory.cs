/*
 * Base for ODBC adapter factories, generic over the builder type each subclass produces. A driver
 * counts as installed when any system ODBC driver passes the subclass's IsValidDriver.
 * Deserialization creates a builder through CreateBuilderCore and fills in the DBMS name and
 * version, the connection string (sanitized by the subclass hook) and the credentials setting from
 * the adapter XML element; Create then builds the result. All builder entry points funnel into
 * CreateBuilderCore, with or without an alias.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.Linq;
using System.Xml;

using log4net;

using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Xml;

using DataAdapterAliasName = Elteno.Dxp.Data.Access.Adapters.DataAdapterAliasName;
using DataAdapterDeserializationContext = Elteno.Dxp.Data.Access.Adapters.DataAdapterDeserializationContext;
using DataAdapterTypeIdentifier = Elteno.Dxp.Data.Access.Adapters.DataAdapterTypeIdentifier;
using DriverAvailability = Elteno.Dxp.Data.Access.Adapters.DriverAvailability;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
	internal abstract class OdbcAdapterFactory<TBuilder> : DataAdapterFactory
		where TBuilder : OdbcAdapterBuilder
	{
		/// <summary>
		/// XML child element names read by DeserializeDbmsInfo and DeserializeAdapterBuilder.
		/// </summary>
		internal const string ConnectionStringXmlElementName = "ConnectionString";
		internal const string CredentialSettingsXmlElementName = "ConnectorStringCredentialsSetting";
		internal const string DbmsNameXmlElementName = "DBMS.Name";
		internal const string DbmsVersionXmlElementName = "DBMS.Version";

		private readonly ILog logger;

		protected OdbcAdapterFactory(DataAdapterTypeIdentifier typeId, string displayName)
			: base(typeId, displayName)
		{
			this.logger = LogManager.GetLogger(this.GetType());
		}

		protected override DriverAvailability DriverAvailabilityCore
		{
			get
			{
				// The system context is disposed as soon as the driver list has been examined.
				using (var systemContext = new SystemContext())
				{
					IReadOnlyList<DriverDetails> allDrivers = systemContext.DriverDetails();
					// This guard keeps the comma-joined driver name lists from being built when
					// debug logging is off.
					if (this.logger.IsDebugEnabled)
					{
						this.logger.DebugFormat("Loading ODBC driver information for {0} ({1})",
							this.DisplayName,
							string.Join(",", allDrivers.Select(x => x.Name)));
					}
					List<DriverDetails> supportedDrivers = allDrivers.Where(this.IsValidDriver).ToList();
					if (this.logger.IsDebugEnabled)
					{
						if (supportedDrivers.Any())
						{
							this.logger.DebugFormat("Found {0} matching drivers for {1} ({2})",
								supportedDrivers.Count,
								this.DisplayName,
								string.Join(",", supportedDrivers.Select(x => x.Name)));
						}
						else
						{
							this.logger.DebugFormat("Found no matching drivers for {0}", this.DisplayName);
						}
					}
					// A single matching driver is enough to report Installed.
					return supportedDrivers.Any() ? DriverAvailability.Installed : DriverAvailability.Unavailable;
				}
			}
		}

		internal abstract bool IsValidDriver(DriverDetails driver);

		/// <summary>
		/// Sealed, so subclasses customize deserialization through DeserializeAdapterBuilder
		/// instead.
		/// </summary>
		public sealed override DataAdapter Create(XmlElement adapterElement, DataAdapterDeserializationContext deserializationContext)
		{
			return this.DeserializeAdapterBuilder(adapterElement, deserializationContext.AliasName).Build();
		}

		/// <summary>
		/// Creates a builder without an alias name.
		/// </summary>
		public TBuilder CreateBuilder()
		{
			return this.CreateBuilderCore(null);
		}

		protected abstract TBuilder CreateBuilderCore(DataAdapterAliasName aliasName);

		/// <summary>
		/// Parses the string into key/value pairs, lets the subclass edit them, and re-serializes
		/// the result from the builder.
		/// </summary>
		internal SanitizedConnectionString SanitizeConnectionString(string unsanitizedConnectionString)
		{
			var builder = new OdbcConnectionStringBuilder(unsanitizedConnectionString);
			this.SanitizeConnectionStringCore(builder);

			return new SanitizedConnectionString(builder.ConnectionString);
		}

		protected abstract void SanitizeConnectionStringCore(OdbcConnectionStringBuilder connectionStringBuilder);

		protected static DbmsInfo DeserializeDbmsInfo(XmlElement adapterElement)
		{
			// A missing name or version element becomes an empty string.
			return new DbmsInfo(
				adapterElement.ReadElementString(OdbcAdapterFactory<TBuilder>.DbmsNameXmlElementName, string.Empty),
				adapterElement.ReadElementString(OdbcAdapterFactory<TBuilder>.DbmsVersionXmlElementName, string.Empty));
		}

		protected sealed override DataAdapterBuilder CreateDataAdapterBuilderCore()
		{
			return this.CreateDataAdapterBuilderCore(null);
		}

		protected sealed override DataAdapterBuilder CreateDataAdapterBuilderCore(DataAdapterAliasName aliasName)
		{
			return this.CreateBuilderCore(aliasName);
		}

		protected virtual TBuilder DeserializeAdapterBuilder(XmlElement adapterElement, DataAdapterAliasName aliasName)
		{
			var builder = this.CreateBuilderCore(aliasName);

			builder.Dbms = OdbcAdapterFactory<TBuilder>.DeserializeDbmsInfo(adapterElement);

			// A missing connection string element yields an empty string, which still goes through
			// sanitizing.
			builder.ConnectionString = this.SanitizeConnectionString(
				adapterElement.ReadElementString(OdbcAdapterFactory<TBuilder>.ConnectionStringXmlElementName, string.Empty));

			// A missing credentials element defaults to None.
			builder.ConnectionStringCredentialsArguments =
				adapterElement.ReadElementEnum(
					OdbcAdapterFactory<TBuilder>.CredentialSettingsXmlElementName,
					ConnectionStringCredentialsArguments.None);
			return builder;
		}
	}
}
