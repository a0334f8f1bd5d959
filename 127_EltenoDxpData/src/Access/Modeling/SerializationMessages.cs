/*
 * Wraps data-access model objects so they can pass through .NET binary serialization. Adapter
 * credentials are written as a numeric type tag plus the fields of that kind. Adapter data schemas
 * and data table schemas are carried as XML strings and rebuilt on deserialization. For adapter
 * data schemas, the adapter factory is first looked up by type id from the registry for the
 * streaming context. StandInTableIdentity keeps a table identity element's raw XML text so it can
 * be written out again unchanged.
 */
using System;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Xml;
using Elteno.Dxp.Data.Access.Adapters;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
	[Serializable]
	[NotPersisted]
	[ImmutableObject(true)]
	internal sealed class SerializableAdapterCredentials : ISerializable
	{
		/// <summary>
		/// These numbers are what gets stored under TypeKey, so changing them would stop earlier
		/// serialized data from reading back.
		/// </summary>
		private enum CredentialTypes { Basic = 1, Token = 2 }

		private const string TypeKey = "Type";
		private const string TokenKey = "Token";

		private SerializableAdapterCredentials(AdapterCredentials credentials)
		{
			Robustness.ValidateArgumentNotNull("credentials", credentials);
			this.Value = credentials;
		}

		/// <summary>
		/// Reads the tag first to choose which fields to read; an unrecognized tag throws
		/// EnumNotImplementedException.
		/// </summary>
		private SerializableAdapterCredentials(SerializationInfo info, StreamingContext context)
		{
			CredentialTypes type = (CredentialTypes)info.GetInt32(TypeKey);

			switch(type)
			{
				case CredentialTypes.Basic:
					this.Value = new BasicAdapterCredentials(info.GetString("Username"), info.GetString("Password"));
					break;
				case CredentialTypes.Token:
					this.Value = AdapterToken.FromJson(info.GetString(TokenKey));
					break;
				default:
					throw new EnumNotImplementedException<CredentialTypes>(type);
			}
		}

		public AdapterCredentials Value { get; }

		/// <summary>
		/// Returns null for null credentials instead of letting the constructor's argument check
		/// throw, so optional credentials can be wrapped directly.
		/// </summary>
		public static SerializableAdapterCredentials Create(AdapterCredentials? credentials)
		{
			return (credentials is not null) ? new SerializableAdapterCredentials(credentials) : null;
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			// Handle takes one callback per credential kind. The first stores username and
			// password under the Basic tag, the second stores the token's JSON under the Token
			// tag, and these match the cases the serialization constructor reads.
			this.Value.Handle(
				x =>
				{
					info.AddValue(TypeKey, CredentialTypes.Basic);
					info.AddValue("Username", x.Username);
					info.AddValue("Password", x.Password);
				},
				x =>
				{
					info.AddValue(TypeKey, CredentialTypes.Token);
					info.AddValue(TokenKey, x.ToJson());
				});
		}
	}

	[Serializable]
	[DoNotUseOutsideAssembly]
	internal class SerializableAdapterDataSchema : ISerializable
	{
		private readonly AdapterDataSchema adapterDataSchema;
		private readonly DataAdapterTypeIdentifier dataAdapterTypeIdentifier;

		public SerializableAdapterDataSchema(AdapterDataSchema adapterDataSchema, DataAdapterTypeIdentifier dataAdapterTypeIdentifier)
		{
			this.adapterDataSchema = adapterDataSchema;
			this.dataAdapterTypeIdentifier = dataAdapterTypeIdentifier;
		}

		private SerializableAdapterDataSchema(SerializationInfo info, StreamingContext context)
		{
			// The type id is read before the XML because the factory it selects is needed to parse
			// the schema element.
			this.dataAdapterTypeIdentifier = new DataAdapterTypeIdentifier(info.GetString("TypeId"));
			DataAdapterFactory factory = GlobalDataAdapterRegistry.GetRegistry(context).GetDataAdapterFactory(this.dataAdapterTypeIdentifier);
			var element = XmlSerializableObject.ReadXmlFromString(info.GetString("Xml")).SelectRequiredElement("AdapterDataSchema");
			this.adapterDataSchema = new AdapterDataSchema(element, factory);
		}

		public AdapterDataSchema AdapterDataSchema
		{
			get { return this.adapterDataSchema; }
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("TypeId", this.dataAdapterTypeIdentifier.Name);
			info.AddValue("Xml", XmlSerializableObject.WriteToXmlString(this.adapterDataSchema));
		}
	}

	[Serializable]
	[DoNotUseOutsideAssembly]
	internal class SerializableDataTableSchema : ISerializable
	{
		private readonly DataTableSchema dataTableSchema;

		public SerializableDataTableSchema(DataTableSchema dataTableSchema)
		{
			this.dataTableSchema = dataTableSchema;
		}

		private SerializableDataTableSchema(SerializationInfo info, StreamingContext context)
		{
			var element = XmlSerializableObject.ReadXmlFromString(info.GetString("Xml")).SelectRequiredElement("DataTableSchema");
			this.dataTableSchema = new DataTableSchema(element);
		}

		public DataTableSchema DataTableSchema
		{
			get { return this.dataTableSchema; }
		}

		public void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			info.AddValue("Xml", XmlSerializableObject.WriteToXmlString(this.dataTableSchema));
		}
	}

	/// <summary>
	/// Keeps a table identity's XML as text instead of parsing it into a concrete identity.
	/// </summary>
	internal class StandInTableIdentity : TableIdentity, IXmlStandIn
	{
		private readonly string outerXml;

		public StandInTableIdentity(XmlElement element)
		{
			this.outerXml = element.OuterXml;
		}

		/// <summary>
		/// Writes the kept XML verbatim, so the element comes out exactly as it was read.
		/// </summary>
		public void WriteStandInXml(XmlWriter writer)
		{
			writer.WriteRaw(this.outerXml);
		}

		/// <summary>
		/// Normal XML writing is refused with an invalid-operation exception; this type is written
		/// only through WriteStandInXml.
		/// </summary>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			throw ExceptionHelper.InvalidOperation("Attempt to serialize stand-in table identity.");
		}
	}
}
