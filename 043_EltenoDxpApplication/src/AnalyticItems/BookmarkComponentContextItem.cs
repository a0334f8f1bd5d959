/*
 * Refers to one component of a bookmark by the string form of its component flag and by a
 * reference to the bookmark that owns it, so the reference can be written to XML, read back and
 * later resolved against a document. An instance is built either from a live component or from
 * XML. Resolving, visiting, writing and hashing each handle the flag name and then pass on to the
 * parent bookmark item.
 */
using System.Xml;

using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Xml;

namespace Elteno.Dxp.Application.AnalyticItems {
	[DoNotUseOutsideAssembly]
	internal sealed class BookmarkComponentContextItem : AnalyticContextItem<BookmarkComponent> {

		#region private variables

		private readonly string name;
		private readonly BookmarkContextItem parentBookmark;

		#endregion

		#region constructors

		public BookmarkComponentContextItem(BookmarkComponent bookmarkComponent) {
			name = bookmarkComponent.ComponentFlag.ToString();
			parentBookmark = new BookmarkContextItem(bookmarkComponent.Context.GetAncestor<Application.Bookmark>());
		}

		public BookmarkComponentContextItem(XmlElement xmlElement) {
			// The Bookmark child element is required because WriteToXml writes the parent bookmark
			// inside the BookmarkComponent element; without it an XML exception is thrown.
			XmlElement bookmarkNode = xmlElement.SelectSingleNode("Bookmark") as XmlElement;
			if (bookmarkNode == null) {
				throw ExceptionHelper.Xml("The bookmark context item is missing.");
			}
			name = XmlStringConvert.Decode(xmlElement.GetAttribute("Name"));
			parentBookmark = new BookmarkContextItem(bookmarkNode);
		}

		#endregion

		#region methods

		public override BookmarkComponent GetObjectToBind(Document document, BookmarkApplyContext applyContext) {
			Application.Bookmark bookmark = parentBookmark.GetObjectToBind(document, applyContext);
			if (bookmark != null) {
				foreach (BookmarkComponent component in bookmark.Components) {
					// A component matches when its flag's string equals the stored name, and the
					// first match is returned; null results when the bookmark is gone or no
					// component matches.
					if (component.ComponentFlag.ToString() == name) {
						return component;
					}
				}
			}
			return null;
		}

		public override void Accept(AnalyticItemVisitor visitor) {
			visitor.Visit(this);
			parentBookmark.Accept(visitor);
		}

		public override void WriteToXml(XmlWriter writer) {
			writer.WriteStartElement("BookmarkComponent");
			writer.WriteAttributeString("Name", XmlStringConvert.Encode(name));
			parentBookmark.WriteToXml(writer);
			writer.WriteEndElement();
		}

		/// <summary>
		/// Hashing the parent's id as well as the name keeps the same flag under two different
		/// bookmarks distinct.
		/// </summary>
		protected override void BuildHashCore(HashValueBuilder builder) {
			builder.Add(name);
			parentBookmark.AddToHash(builder);
		}

		#endregion
	}
}
