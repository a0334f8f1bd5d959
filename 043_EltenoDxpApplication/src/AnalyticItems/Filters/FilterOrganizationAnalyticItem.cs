/*
 * Captures which table groups a filter panel shows, so a bookmark can restore the panel's filter
 * organization. It is built from a live panel or from a "FilterOrganization" XML element with
 * "TableGroup" children. The groups are kept in a fixed array. Apply, visiting and XML writing all
 * walk that array in the same order and hand each step to the group items.
 */
using System.Collections.Generic;
using System.Xml;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	/// <summary/>
	[DoNotUseOutsideAssemblyAttribute]
	internal sealed class FilterOrganizationAnalyticItem : AnalyticItem
	{
		readonly FilterTableGroupAnalyticItem[] tableGroups;

		/// <summary/>
		public FilterOrganizationAnalyticItem(FilterPanel filterPanel)
		{
			FilteringScheme filteringScheme = filterPanel.FilteringSchemeReference;
			var tableGroupItems = new List<FilterTableGroupAnalyticItem>();

			// When the panel has no filtering scheme, no groups are captured even if the panel
			// lists table groups, and the array is left empty.
			if (filteringScheme != null)
			{
				foreach (TableGroup tableGroup in filterPanel.TableGroups)
				{
					tableGroupItems.Add(new FilterTableGroupAnalyticItem(tableGroup));
				}
			}

			this.tableGroups = tableGroupItems.ToArray();
		}

		/// <summary/>
		public FilterOrganizationAnalyticItem(XmlElement xmlElement)
		{
			var tableGroupItems = new List<FilterTableGroupAnalyticItem>();
			XmlNodeList tableGroupNodes = xmlElement.SelectNodes("TableGroup");

			// When there are no matching TableGroup children, nothing is added and the array is
			// empty.
			if (tableGroupNodes != null)
			{
				foreach (XmlElement tableGroupElement in tableGroupNodes)
				{
					tableGroupItems.Add(new FilterTableGroupAnalyticItem(tableGroupElement));
				}
			}

			this.tableGroups = tableGroupItems.ToArray();
		}

		/// <summary/>
		public void Apply(FilterPanel filterPanel, BookmarkApplyContext context)
		{
			FilteringScheme filteringScheme = filterPanel.FilteringSchemeReference;

			if (filteringScheme == null)
			{
				// A saved organization with no groups is not an issue when the target panel lacks
				// a scheme. An issue is reported only when there are saved groups that cannot be
				// placed.
				if (this.tableGroups.Length > 0)
				{
					context.ReportIssue(Resources.BookmarkApplyIssueTheFilterOrganizationCannotBeAppliedNoFilteringScheme);
				}

				return;
			}

			foreach (FilterTableGroupAnalyticItem tableGroup in this.tableGroups)
			{
				tableGroup.Apply(filterPanel, context);
			}
		}

		/// <summary/>
		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);

			foreach (FilterTableGroupAnalyticItem tableGroup in this.tableGroups)
			{
				tableGroup.Accept(visitor);
			}
		}

		/// <summary/>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("FilterOrganization");

			foreach (FilterTableGroupAnalyticItem filterTableGroup in this.tableGroups)
			{
				filterTableGroup.WriteToXml(writer);
			}

			writer.WriteEndElement();
		}
	}
}
