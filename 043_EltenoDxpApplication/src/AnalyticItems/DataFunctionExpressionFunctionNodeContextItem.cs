/*
 * Captures an expression function node by its name alone. It writes that name as the Name
 * attribute of a DataFunctionExpressionFunctionNode element and reads it back from the same
 * attribute. On bookmark apply it looks the name up among the document's expression functions.
 */
using Elteno.Dxp.Data.DataFunctions;
using System.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
	internal class DataFunctionExpressionFunctionNodeContextItem : AnalyticContextItem<DataFunctionExpressionFunctionNode>
	{
		private readonly string name;

		public DataFunctionExpressionFunctionNodeContextItem(DataFunctionExpressionFunctionNode dataFunctionExpressionFunctionNode)
		{
			this.name = dataFunctionExpressionFunctionNode.Value.Name;
		}

		public DataFunctionExpressionFunctionNodeContextItem(System.Xml.XmlElement xmlElement)
		{
			this.name = xmlElement.GetAttribute("Name");
		}

		public override void Accept(AnalyticItemVisitor visitor) { visitor.Visit(this); }

		public override DataFunctionExpressionFunctionNode GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{

			DataFunctionExpressionFunctionNode dataFunction;
			// The saved name is the only lookup key, so a function renamed since saving is not
			// found and null is returned.
			if (document.Data.ExpressionFunctions.TryGetExpressionFunctionNode(this.name, out dataFunction))
			{
				return dataFunction;
			}

			return null;
		}

		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("DataFunctionExpressionFunctionNode");
			writer.WriteAttributeString("Name", this.name);
			writer.WriteEndElement();
		}

		/// <summary>
		/// The hash covers only the name, the same single value that is written to and read from
		/// XML.
		/// </summary>
		protected override void BuildHashCore(Elteno.Dxp.Data.Collections.HashValueBuilder builder) { builder.Add(name); }
	}
}
