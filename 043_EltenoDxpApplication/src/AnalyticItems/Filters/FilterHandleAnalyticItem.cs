/*
 * Wraps a filter handle as an analytic item that records which data column the filter belongs to.
 * It is built either from a live FilterHandle or from a bookmark XML element. Visitors see the
 * item before its column, and the XML output nests the column's element inside a "Filter" element.
 * Equality ignores UI names and compares only the two column items.
 */
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Xml;
using System.Xml;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	/// <summary/>
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class FilterHandleAnalyticItem : FilterGroupItemAnalyticItem
	{
		/// <summary/>
		public new const string LocalName = "Filter";
		readonly DataColumnContextItem dataColumn;

		/// <summary/>
		public FilterHandleAnalyticItem(FilterHandle filterHandle)
			: base(filterHandle)
		{
			// The column comes from the handle's filter reference, so the handle must carry a
			// filter reference with a data column reference.
			this.dataColumn = new DataColumnContextItem(filterHandle.FilterReference.DataColumnReference); 
		}

		/// <summary/>
		public FilterHandleAnalyticItem(XmlElement xmlElement, DataTableContextItem dataTable)
			: base(xmlElement)
		{
			// Only the first child named DataColumn is used. If there is none, the cast gives null
			// and that null goes to the column item, with dataTable passed along as its context.
			var dataColumnElement = xmlElement.SelectSingleNode("DataColumn") as XmlElement;
			this.dataColumn = new DataColumnContextItem(dataColumnElement, dataTable);
		}

		/// <summary/>
		public DataColumnContextItem DataColumn
		{
			get { return this.dataColumn; }
		}

		/// <summary/>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
			this.dataColumn.Accept(visitor);
		}

		internal override bool EqualsExcludingUiName(AnalyticItem otherAnalyticItem)
		{
			if (otherAnalyticItem == null)
				return false;

			if (ReferenceEquals(this, otherAnalyticItem))
				return true;

			// Any item that is not a FilterHandleAnalyticItem is unequal. Two handle items differ
			// only by their data column.
			return otherAnalyticItem is FilterHandleAnalyticItem && EqualsExcludingUiName((FilterHandleAnalyticItem) otherAnalyticItem);
		}

		/// <summary/>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement(LocalName);
			WriteXmlAttributes(writer);
			this.DataColumn.WriteToXml(writer, false);
			writer.WriteEndElement();
		}

		private bool EqualsExcludingUiName(FilterHandleAnalyticItem other)
		{
			// The cast to the generic context-item base selects that base's UI-name-ignoring
			// comparison of the two columns.
			return ((AnalyticContextItem<DataColumn>)this.dataColumn).EqualsExcludingUiName(other.dataColumn);
		}
	}
}
