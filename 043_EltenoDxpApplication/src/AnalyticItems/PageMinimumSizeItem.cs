/*
 * Holds a page's minimum-size settings, two flags and two integer sizes, taken from a live Page or
 * from a PageMinimumSize element and written back as attributes. PageConfigurationAnalyticItem
 * copies these four values onto a page when a bookmark's layout is restored.
 */
using System;
using System.Xml;

using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.AnalyticItems
{
	[DoNotUseOutsideAssembly]
	internal class PageMinimumSizeItem : AnalyticItem
	{
		private readonly bool hasMinimumHeight;
		private readonly bool hasMinimumWidth;
		private readonly int minimumHeight;
		private readonly int minimumWidth;

		/// <summary>
		/// The "no minimum" state, used when the XML has no PageMinimumSize element.
		/// </summary>
		public PageMinimumSizeItem()
		{
			this.hasMinimumHeight = false;
			this.hasMinimumWidth = false;
			this.minimumHeight = 0;
			this.minimumWidth = 0;
		}

		public PageMinimumSizeItem(Page page)
		{
			this.hasMinimumHeight = page.HasMinimumHeight;
			this.hasMinimumWidth = page.HasMinimumWidth;
			this.minimumHeight = page.MinimumHeight;
			this.minimumWidth = page.MinimumWidth;
		}

		/// <summary>
		/// All four attributes are required: GetAttribute returns an empty string for a missing
		/// one, and Boolean.Parse or Int32.Parse then throws FormatException. Boolean.Parse accepts
		/// "True" and "False" in any case.
		/// </summary>
		public PageMinimumSizeItem(XmlElement xmlElement)
		{
			this.hasMinimumHeight = Boolean.Parse(xmlElement.GetAttribute("HasMinimumHeight"));
			this.hasMinimumWidth = Boolean.Parse(xmlElement.GetAttribute("HasMinimumWidth"));
			this.minimumHeight = Int32.Parse(xmlElement.GetAttribute("MinimumHeight"), System.Globalization.CultureInfo.InvariantCulture);
			this.minimumWidth = Int32.Parse(xmlElement.GetAttribute("MinimumWidth"), System.Globalization.CultureInfo.InvariantCulture);
		}

		public bool HasMinimumHeight { get { return this.hasMinimumHeight; } }

		public bool HasMinimumWidth { get { return this.hasMinimumWidth; } }

		public int MinimumHeight { get { return this.minimumHeight; } }

		public int MinimumWidth { get { return this.minimumWidth; } }

		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
		}


		/// <summary>
		/// Invariant culture is used here and in the reading constructor, so the numbers round-trip
		/// whatever the locale; the flags are written as "True" or "False".
		/// </summary>
		protected override void WriteToXmlCore(XmlWriter writer)
		{
			writer.WriteStartElement("PageMinimumSize");
			writer.WriteAttributeString("HasMinimumHeight", this.HasMinimumHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteAttributeString("HasMinimumWidth", this.HasMinimumWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteAttributeString("MinimumHeight",this.MinimumHeight.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteAttributeString("MinimumWidth", this.MinimumWidth.ToString(System.Globalization.CultureInfo.InvariantCulture));
			writer.WriteEndElement();
		}
	}
}
