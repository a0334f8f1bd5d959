/*
 * Identifies a page by its document node id and title so a bookmark can find it again, and
 * round-trips both through a Page XML element. GetObjectToBind prefers an id match and falls back
 * to the first page with an equal title, returning null when neither matches.
 */
using System;
using System.Xml;

using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
	[DoNotUseOutsideAssembly]
	internal sealed class PageContextItem : AnalyticContextItem<Page>
	{
		private readonly Guid id;
		private readonly string title;

		public PageContextItem(Page page)
		{
			this.id = page.DocumentNodeId;
			this.title = page.Title;
		}

		/// <summary>
		/// The Id attribute must be a valid Guid string; the title is decoded with the same
		/// converter WriteToXml uses to encode it.
		/// </summary>
		public PageContextItem(XmlElement xmlElement)
		{
			this.id = XmlConvert.ToGuid(xmlElement.GetAttribute("Id"));
			this.title = XmlStringConvert.Decode(xmlElement.GetAttribute("Title"));
		}

		public Guid Id { get { return this.id; } }

		public string Title { get { return this.title; } }

		/// <summary>
		/// Returns null instead of throwing when the parent has no Page child.
		/// </summary>
		public static PageContextItem ReadFromParent(XmlElement xmlElement)
		{
			XmlElement pageElement = xmlElement.SelectSingleNode("Page") as XmlElement;
			if (pageElement != null)
			{
				return new PageContextItem(pageElement);
			}
			return null;
		}

		public override void Accept(AnalyticItemVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// All pages are checked for the id before any title is compared, so an id match later in
		/// the list wins over an earlier title match; the title comparison is ordinal and
		/// case-sensitive.
		/// </summary>
		public override Page GetObjectToBind(Document document, BookmarkApplyContext applyContext)
		{
			foreach (Page candidate in document.Pages)
			{
				if (candidate.DocumentNodeId == this.id)
					return candidate;
			}
			foreach (Page candidate in document.Pages)
			{
				if (candidate.Title == this.title)
					return candidate;
			}
			return null;
		}

		public override void WriteToXml(XmlWriter writer)
		{
			writer.WriteStartElement("Page");
			writer.WriteAttributeString("Id", XmlConvert.ToString(this.id));
			writer.WriteAttributeString("Title", XmlStringConvert.Encode(this.title));
			writer.WriteEndElement();
		}

		/// <summary>
		/// Both id and title feed the hash, so two items with the same id but different titles hash
		/// differently.
		/// </summary>
		protected override void BuildHashCore(HashValueBuilder builder)
		{
			builder.Add(this.id);
			builder.Add(this.title);
		}
	}
}
