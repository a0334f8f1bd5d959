/*
 * Records a data relation by the names of its left and right tables, so that a bookmark can find
 * the same relation in a document later. The two names are filled either from a live relation or
 * from encoded XML attributes, and WriteToXml writes them back in the same encoded form.
 * GetObjectToBind scans the document's relations and returns the first one whose two table names
 * both match, or null if none does.
 */
using System.Xml;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;
namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents context information for a <see cref="DataRelation">data relation</see> within the bookmark persistence mechanism
	/// of a Elteno application.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class DataRelationContextItem : AnalyticContextItem<DataRelation>
	{
		/// <summary>
		/// Only names are kept, so matching rests on table names alone; when several relations join
		/// the same pair of tables, the first in enumeration order is returned.
		/// </summary>
		readonly string leftTable;
		readonly string rightTable;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="relation"></param>
		public DataRelationContextItem(DataRelation relation)
		{
			leftTable = relation.LeftTable.Name;
			rightTable = relation.RightTable.Name;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="xmlElement"></param>
		public DataRelationContextItem(XmlElement xmlElement)
		{
			leftTable = XmlStringConvert.Decode(xmlElement.GetAttribute("LeftTable"));
			rightTable = XmlStringConvert.Decode(xmlElement.GetAttribute("RightTable"));
		}
		public override DataRelation GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{
			foreach (DataRelation relation in document.Data.Relations) {
				if (relation.LeftTable.Name == leftTable && relation.RightTable.Name == rightTable) {
					return relation;
				}
			}
			return null;
		}
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <inheritdoc/>
		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("DataRelation");
			writer.WriteAttributeString("LeftTable", XmlStringConvert.Encode(leftTable));
			writer.WriteAttributeString("RightTable", XmlStringConvert.Encode(rightTable));
			writer.WriteEndElement();
		}

		/// <inheritdoc/>
		protected override void BuildHashCore(HashValueBuilder builder)
		{
			builder.Add(leftTable);
			builder.Add(rightTable);
		}
	}
}
