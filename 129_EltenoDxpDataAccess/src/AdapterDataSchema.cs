using System;
using System.Xml;


namespace Elteno.Dxp.Data.Access {
	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Xml;
	using Elteno.Dxp.Data.Access.Adapters;

	/// <summary>
	/// Represents a data schema and data adapter specific information.
	/// </summary>
	///
	[DataAccessApi]
	[System.ComponentModel.ImmutableObject(true)]
	public sealed class AdapterDataSchema : IXmlSerializableObject {

		internal const string XmlLocalName = "AdapterDataSchema";

		private readonly DataSchema dataSchema;
		private readonly AdapterSchemaInfo adapterSchemaInfo;

		/// <summary>
		/// Computed on first request and cached, because the object is immutable and its serialized
		/// form cannot change afterwards.
		/// </summary>
		private readonly Lazy<byte[]> hashBytes;

		/// <summary>
		/// Initializes a new instance of the <see cref="AdapterDataSchema"/> class.
		/// </summary>
		///
		/// <param name="dataSchema">The data schema.</param>
		///
		/// <returns>The schema.</returns>
		///
		public AdapterDataSchema(DataSchema dataSchema) : this(dataSchema, null) {
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="AdapterDataSchema"/> class.
		/// </summary>
		///
		/// <param name="dataSchema">The data schema.</param>
		///
		/// <param name="adapterSchemaInfo">Data adapter specific information.</param>
		///
		/// <returns>The schema.</returns>
		///
		public AdapterDataSchema(DataSchema dataSchema, AdapterSchemaInfo adapterSchemaInfo) {
			this.dataSchema = dataSchema;
			this.adapterSchemaInfo = adapterSchemaInfo;
			// The lambda captures this, but it only runs when GetHashBytes is called, after
			// construction has assigned every field.
			this.hashBytes = new Lazy<byte[]>(() => XmlSerializableObject.CalculateHashBytes(this));
		}

		internal AdapterDataSchema() : this(new DataSchema()) {
		}

		/// <summary>
		/// Here the hash is set up first; field order is harmless because the lambda runs only
		/// after the constructor has finished.
		/// </summary>
		internal AdapterDataSchema(XmlElement element, DataAdapterFactory factory) {
			this.hashBytes = new Lazy<byte[]>(() => XmlSerializableObject.CalculateHashBytes(this));
			XmlElement dataSchemaElement = element.SelectRequiredElement("DataSchema");
			this.dataSchema = new DataSchema(dataSchemaElement);
			// The adapter info element is optional; when it is absent, AdapterSchemaInfo stays
			// null and WriteToXml writes nothing for it.
			XmlElement standInElement = element.SelectSingleNode(AdapterSchemaInfo.XmlLocalName) as XmlElement;

			if (standInElement != null) {
				if (factory != null && factory.DriverAvailability == DriverAvailability.Installed) {
					this.adapterSchemaInfo = factory.DeserializeCustomAdapterInfo(standInElement);
				} else {
					this.adapterSchemaInfo = new StandInAdapterSchemaInfo(standInElement);
				}
			} else {
				this.adapterSchemaInfo = null;
			}
		}

		/// <summary>
		/// Gets the data schema.
		/// </summary>
		///
		public DataSchema DataSchema {
			get {
				return this.dataSchema;
			}
		}

		/// <summary>
		/// Gets adapter specific information about the schema.
		/// </summary>
		///
		public AdapterSchemaInfo AdapterSchemaInfo {
			get {
				return this.adapterSchemaInfo;
			}
		}

		/// <summary>
		/// Serializes the object to XML.
		/// </summary>
		///
		/// <param name="writer">The XML writer.</param>
		///
		public void WriteToXml(XmlWriter writer) {
			writer.WriteStartElement(XmlLocalName);
			this.dataSchema.WriteToXml(writer);
			if (this.adapterSchemaInfo != null) {
				// A null adapter info is left out entirely, which matches the reader treating an
				// absent element as null.
				this.adapterSchemaInfo.WriteToXml(writer);
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// Writes this object as an XML string, in the form <see cref="WriteToXml"/> writes.
		/// </summary>
		internal string WriteToXmlString() {
			return XmlSerializableObject.WriteToXmlString(this);
		}

		/// <summary>
		/// Gets a hash of the content of this object.
		/// </summary>
		/// <returns>A hash of this object.</returns>
		/// <remarks>Hashes from two objects that are equal will be the same i.e. have same bytes but objects can have the same hash if they are equal.</remarks>
		public byte[] GetHashBytes() {
			return hashBytes.Value;
		}

		internal MutableAdapterDataSchema AsMutable() {
			return new MutableAdapterDataSchema(this.dataSchema.AsMutable(), this.adapterSchemaInfo);
		}
	}
}
