using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;


namespace Elteno.Dxp.Data.Access {

	using Elteno.Dxp.Internal;
	using Elteno.Dxp.Xml;
	using Elteno.Dxp.Data.Access.Adapters;

	/// <summary>
	/// Represents settings for a DataAdapter.
	/// </summary>
	///
	/// <remarks>An <see cref="AdapterDataModeling"/> contains an <see cref="AdapterDataSchema"/>, parameters,
	/// and other data adapter settings that control
	/// how a <see cref="DataAdapter"/> reads data. <see cref="AdapterDataModeling"/> objects are reusable and can be
	/// serialized to XML.
	/// </remarks>
	///
	[DataAccessApi]
	[System.ComponentModel.ImmutableObject(true)]
	public sealed class AdapterDataModeling : IXmlSerializableObject {

		/// <summary>
		/// The name of the XML element.
		/// </summary>
		///
		public const string XmlLocalName = "AdapterDataModeling";

		/// <summary>
		/// The name of the XML element.
		/// </summary>
		///
		public const string ViewsXmlName = "AdapterDataViews";

		/// <summary>
		/// The schema can be null here when built through the first internal constructor;
		/// WriteToXml then dereferences it and fails.
		/// </summary>
		private readonly AdapterDataSchema adapterDataSchema;
		private readonly IReadOnlyList<AdapterViewModeling> views;

		/// <summary>
		/// Null views become an empty array, so Views never returns null and callers can enumerate
		/// it without checks.
		/// </summary>
		internal AdapterDataModeling(AdapterDataSchema adapterDataSchema, IReadOnlyList<AdapterViewModeling> views) {
			this.adapterDataSchema = adapterDataSchema;
			this.views = views ?? Array.Empty<AdapterViewModeling>();
		}

		internal AdapterDataModeling(XmlElement element, AdapterSchemaInfo adapterSchemaInfo) {
			// The schema is read from the nested AdapterDataSchema/DataSchema path; a missing
			// element at either level makes SelectRequiredElement reject the input.
			DataSchema ds = new DataSchema(element.SelectRequiredElement("AdapterDataSchema").SelectRequiredElement("DataSchema"));
			this.adapterDataSchema = new AdapterDataSchema(ds, adapterSchemaInfo);

			// An absent AdapterDataViews element yields no matches and therefore an empty view
			// list, not an error.
			IEnumerable<AdapterViewModeling> viewsEnumerable = element.SelectElements($"{ViewsXmlName}/{AdapterViewModeling.XmlLocalName}").Select(viewElement => new AdapterViewModeling(viewElement));
			// The query is copied into a list at once, so each view is parsed only one time and
			// later reads see a fixed snapshot.
			this.views = new ReadOnlyCollection<AdapterViewModeling>(new List<AdapterViewModeling>(viewsEnumerable));
		}

		/// <summary>
		/// Gets the data schema.
		/// </summary>
		///
		public AdapterDataSchema AdapterDataSchema {
			get { return this.adapterDataSchema; }
		}

		/// <summary>
		/// Gets the list of views that can be imported using this adapter settings.
		/// </summary>
		///
		public IReadOnlyList<AdapterViewModeling> Views {
			get {
				return this.views;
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
			// Child order matters: the reading constructor looks up the schema and the views by
			// path, so both must sit directly under this element.
			this.AdapterDataSchema.WriteToXml(writer);
			writer.WriteElement(ViewsXmlName, this.Views);
			writer.WriteEndElement();
		}

		internal string WriteToXmlString() {
			return XmlSerializableObject.WriteToXmlString(this);
		}
	}
}
