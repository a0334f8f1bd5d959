/*
 * Locates a filter for a bookmark by the data column it filters and, if one was found, the
 * filtering scheme that holds it. The filter constructor searches the scheme of each filtering
 * selection for a collection that contains the filter, and the XML constructor reads back the
 * optional scheme and the column. GetObjectToBind resolves the column, then the scheme, and
 * indexes the scheme by the column's table and then by the column, returning null if either step
 * fails.
 */
using System.Xml;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Application.AnalyticItems
{
	/// <summary>
	/// Represents context information for a <see cref="Filter">filter</see> within the bookmark persistence mechanism
	/// of a Elteno application.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal sealed class FilterContextItem : AnalyticContextItem<Filter>
	{
		/// <summary>
		/// Null when no scheme held the filter or the XML had no FilteringScheme element; in that
		/// case GetObjectToBind returns null.
		/// </summary>
		readonly FilteringSchemeContextItem filteringScheme;
		readonly DataColumnContextItem dataColumn;

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="filter"></param>
		public FilterContextItem(Filter filter)
		{
			Document document = filter.Context.GetAncestor<Document>();
			dataColumn = new DataColumnContextItem(filter.DataColumnReference);
			// The inner break only leaves the collection loop, so the check after it ends the
			// outer search at the first scheme that contains the filter.
			foreach (DataFilteringSelection selection in document.Data.Filterings) {
				FilteringScheme scheme = document.FilteringSchemes[selection];
				foreach (FilterCollection collection in scheme) {
					if (collection.Contains(filter)) {
						filteringScheme = new FilteringSchemeContextItem(scheme);
						break;
					}
				}
				if (filteringScheme != null) {
					break;
				}
			}
		}

		/// <summary>
		/// Constructor
		/// </summary>
		/// <param name="xmlElement"></param>
		public FilterContextItem(XmlElement xmlElement)
		{
			// The FilteringScheme element is optional; writing, hashing and visiting skip a
			// missing scheme.
			XmlElement schemeElement = xmlElement.SelectSingleNode("FilteringScheme") as XmlElement;
			if (schemeElement != null)
			{
				filteringScheme = new FilteringSchemeContextItem(schemeElement);
			}
			dataColumn = DataColumnContextItem.ReadFromParent(xmlElement, null);
		}

		/// <inheritdoc />
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
			filteringScheme?.Accept(visitor);
			dataColumn.Accept(visitor);
		}

		/// <inheritdoc />
		public override Filter GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{
			if (dataColumn.TryGet(document.Data, applyContext, out DataColumn column)) {
				FilteringScheme scheme = filteringScheme?.GetObjectToBind(document, applyContext);
				if (scheme != null) {
					// The table is taken from the resolved column's ancestors rather than stored,
					// so the lookup uses the table that holds the column now.
					DataTable table = column.Context.GetAncestor<DataTable>();
					return scheme[table][column];
				}
			}
			return null;
		}

		/// <inheritdoc />
		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("Filter");
			filteringScheme?.WriteToXml(writer);
			dataColumn.WriteToXml(writer, true);
			writer.WriteEndElement();
		}

		/// <inheritdoc />
		protected override void BuildHashCore(HashValueBuilder builder)
		{
			filteringScheme?.AddToHash(builder);
			dataColumn.AddToHash(builder);
		}
	}
}
