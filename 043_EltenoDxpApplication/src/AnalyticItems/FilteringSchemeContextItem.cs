using System;
using System.Xml;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents context information for a <see cref="FilteringScheme">filtering scheme</see> within the bookmark persistence mechanism
	/// of an Elteno application.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FilteringSchemeContextItem : AnalyticContextItem<FilteringScheme>
	{
		readonly Guid id;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="filteringScheme"></param>
		public FilteringSchemeContextItem(FilteringScheme filteringScheme)
		{
			this.id = filteringScheme.DocumentNodeId;
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="xmlElement"></param>
		public FilteringSchemeContextItem(XmlElement xmlElement)
		{
			// Guid.Parse throws on a missing or malformed Id attribute.
			this.id = Guid.Parse(xmlElement.GetAttribute("Id"));
		}

		/// <inheritdoc/>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
		}
		public override FilteringScheme GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{
			// Schemes are matched by document node id only; no name fallback exists.
			foreach (FilteringScheme scheme in document.FilteringSchemes) {
				if (scheme.DocumentNodeId.Equals(id)) {
					return scheme;
				}
			}
			return null;
		}

		/// <inheritdoc/>
		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("FilteringScheme");
			writer.WriteAttributeString("Id", id.ToString());
			writer.WriteEndElement();
		}

		/// <inheritdoc/>
		protected override void BuildHashCore(HashValueBuilder builder)
		{
			builder.Add(id);
		}
	}
}
