/*
 * Refers to a bookmark only by its Guid id, which comes from a live bookmark or from the Id
 * attribute of a Bookmark element and is written back to that same attribute. A missing or
 * malformed attribute makes XmlConvert.ToGuid throw.
 */
using System;
using System.Xml;

using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Application.AnalyticItems {
	[DoNotUseOutsideAssembly]
	internal sealed class BookmarkContextItem : AnalyticContextItem<Application.Bookmark> {

		#region private variables

		private readonly Guid id;

		#endregion

		#region constructors

		public BookmarkContextItem(Application.Bookmark bookmark) {
			id = bookmark.Id;
		}

		public BookmarkContextItem(XmlElement xmlElement) {
			id = XmlConvert.ToGuid(xmlElement.GetAttribute("Id"));
		}

		#endregion

		#region methods

		/// <summary>
		/// The bookmark is looked up by id in the document's bookmark collection, and null is
		/// returned when no bookmark with that id exists.
		/// </summary>
		public override Application.Bookmark GetObjectToBind(Document document, BookmarkApplyContext applyContext) {
			Application.Bookmark bookmark;
			if (document.Bookmarks.TryGetBookmark(id, out bookmark)) {
				return bookmark;
			}
			return null;
		}

		public override void Accept(AnalyticItemVisitor visitor) {
			visitor.Visit(this);
		}

		public override void WriteToXml(XmlWriter writer) {
			writer.WriteStartElement("Bookmark");
			writer.WriteAttributeString("Id", XmlConvert.ToString(id));
			writer.WriteEndElement();
		}

		protected override void BuildHashCore(HashValueBuilder builder) {
			builder.Add(id);
		}

		#endregion
	}
}
