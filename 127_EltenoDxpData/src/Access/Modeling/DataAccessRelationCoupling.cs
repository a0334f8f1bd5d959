using System.ComponentModel;
using System.Xml;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Data.Access.Modeling
{
	/// <summary>
	/// Represents a combination of left and right side of a Data Access Model <see cref="DataAccessRelation"/>.
	/// </summary>
	[ImmutableObject(true)]
	internal sealed class DataAccessRelationCoupling : XmlSerializableObject
	{
		#region constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="DataAccessRelationCoupling"/> class.
		/// </summary>
		/// <param name="leftColumn">
		/// The left column.
		/// </param>
		/// <param name="rightColumn">
		/// The right column.
		/// </param>
		public DataAccessRelationCoupling(string leftColumn, string rightColumn)
		{
			this.leftColumn = leftColumn;
			this.rightColumn = rightColumn;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="DataAccessRelationCoupling"/> class.
		/// </summary>
		/// <param name="element">
		/// The element.
		/// </param>
		public DataAccessRelationCoupling(XmlElement element)
		{
			// A missing attribute gives a null column name; the writer leaves out null or empty
			// names, so an empty name is read back as null.
			this.leftColumn = element.ReadAttribute("Left", null);
			this.rightColumn = element.ReadAttribute("Right", null);
		}
		#endregion

		#region public properties

		/// <summary>
		/// Gets the left column.
		/// </summary>
		public string LeftColumn
		{
			get { return this.leftColumn; }
		}

		/// <summary>
		/// Gets the right column.
		/// </summary>
		public string RightColumn
		{
			get { return this.rightColumn; }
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
			writer.WriteStartElement("Coupling");
			// Omitted when null or empty, which is why reading gives null rather than an empty
			// string.
			writer.WriteAttributeIfNotNullOrEmpty("Left", this.leftColumn);
			writer.WriteAttributeIfNotNullOrEmpty("Right", this.rightColumn);
			writer.WriteEndElement();
		}
		#endregion

		#region private data members

		private readonly string leftColumn;
		private readonly string rightColumn;
		#endregion
	}
}
