using System.ComponentModel;
using System.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
	/// <summary>
	/// Represents Context Information for a <see cref="DataAccessRelation"/>.
	/// </summary>
	[ImmutableObject(true)]
	internal class DataAccessRelationContextItem : XmlSerializableObject
	{
		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DataAccessRelationContextItem"/> class.
		/// </summary>
		/// <param name="relationName">
		/// The name of the relation.
		/// </param>
		public DataAccessRelationContextItem(string relationName)
		{
			// The name is stored as given; null is allowed.
			this.relationName = relationName;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataAccessRelationContextItem"/> class.
		/// </summary>
		/// <param name="element">
		/// The element containing the definition of the context info.
		/// </param>
		public DataAccessRelationContextItem(XmlElement element)
		{
			// A missing RelationName element reads as null, unlike the relation's table names,
			// which default to empty.
			this.relationName = element.ReadElementString("RelationName", null);
		}
		#endregion

		#region public methods

        /// <summary>
        /// Gets the name of the relation.
        /// </summary>
        public string RelationName
        {
            get { return this.relationName; }
        }
		#endregion

		#region protected methods

		/// <summary>
		/// Writes the current object to an <see cref="XmlWriter">XmlWriter</see>.
		/// </summary>
		/// <param name="writer">
		/// The writer.
		/// </param>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			// The element is written as RelationContextInfo, and the XmlElement constructor
			// expects that element itself to be passed in.
			writer.WriteStartElement("RelationContextInfo");
			writer.WriteElementStringEncoded("RelationName", this.relationName);
			writer.WriteEndElement();
		}

		#endregion

		#region private data members

		private readonly string relationName;

		#endregion
	}
}
