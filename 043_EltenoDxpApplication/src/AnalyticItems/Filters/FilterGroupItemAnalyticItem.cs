using System.Xml;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems.Filters
{
	/// <summary>
	/// Abstract class for filter group items. Filter group items are the nodes inside
	/// filter organizations.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal abstract class FilterGroupItemAnalyticItem : AnalyticItem
	{
		/// <summary>
		/// Visibility is shared by groups and filter handles. It defaults to true when reading, and
		/// true is never written.
		/// </summary>
		private readonly bool visible;

		/// <summary>
		/// Constructor.
		/// </summary>
		/// <param name="item">Existing node.</param>
		protected FilterGroupItemAnalyticItem(FilterGroupItem item)
		{
			this.visible = item.Visible;
		}

		/// <summary>
		/// Initializes an instance from an xml element.
		/// </summary>
		/// <param name="xmlElement">Element to read from.</param>
		protected FilterGroupItemAnalyticItem(XmlElement xmlElement)
		{
			this.visible = xmlElement.ReadAttribute("Visible", true);
		}

		/// <summary>
		/// Apply this analytic item to a filter group item.
		/// </summary>
		/// <param name="item">The filter group item to apply to.</param>
		public void Apply(FilterGroupItem item)
		{
			item.Visible = visible;
		}

		/// <summary>
		/// To be called by inheritors when writing xml.
		/// </summary>
		/// <param name="writer">The writer to write to.</param>
		protected void WriteXmlAttributes(XmlWriter writer)
		{
			// The value is written only when false. This depends on the reader defaulting a
			// missing Visible attribute to true.
			writer.WriteAttributeIfNotDefault("Visible", visible, true);
		}
	}
}
