using System;
using System.Linq;
using System.Xml;
using System.Xml.XPath;

using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.AnalyticItems
{
    /// <summary>
    /// Represents a context item storing all data needed to identify a visual in the document.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class VisualContextItem : AnalyticContextItem<Visual>
    {
        /// <summary>
        /// The visual is identified by its document node id together with its page. typeName serves
        /// only for display and persistence, and the hash leaves it out.
        /// </summary>
        private readonly Guid id;
        private readonly string typeName;
        private readonly PageContextItem pageContext;

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualContextItem"/> class.
        /// </summary>
        /// <param name="visual">The visual to retrieve information from.</param>
        public VisualContextItem(Visual visual)
        {
            this.id = visual.DocumentNodeId;
            this.typeName = visual.TypeId.DisplayName;
            this.pageContext = new PageContextItem(visual.Context.GetAncestor<Page>());
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualContextItem"/> class.
        /// </summary>
        /// <param name="xmlElement">The XmlElement to use when initializing.</param>
        /// <param name="pageContext">Optional page context for backwards compatibility.</param>
        public VisualContextItem(XmlElement xmlElement, PageContextItem pageContext)
        {
            // XmlConvert.ToGuid throws when the Id attribute is missing or malformed.
            this.id = XmlConvert.ToGuid(xmlElement.GetAttribute("Id"));
            this.typeName = xmlElement.HasAttribute("TypeName") ? xmlElement.GetAttribute("TypeName") : string.Empty;
            // A page context given by the caller takes precedence over one read from the parent
            // element.
            this.pageContext = pageContext ?? PageContextItem.ReadFromParent(xmlElement);
        }

        /// <summary>
        /// Gets the ID of the visual.
        /// </summary>
        public Guid VisualId
        {
            get { return this.id; }
        }

        /// <summary>
        /// Gets the name of the visual type.
        /// </summary>
        public string TypeName
        {
            get { return this.typeName; }
        }

        /// <summary>
        /// Resolves this item to an object.
        /// </summary>
        /// <param name="document">The document to retrieve the object from.</param>
        /// <param name="applyContext">The context to used when applying this item.</param>
        /// <returns>The object that this context item refers to.</returns>
        public override Visual GetObjectToBind(Document document, BookmarkApplyContext applyContext)
        {
            // Returns null when the page cannot be resolved or no visual on it has a matching id.
            Page page = this.pageContext.GetObjectToBind(document, applyContext);
            if (page != null)
            {
                foreach (Visual visual in page.Visuals)
                {
                    if (visual.DocumentNodeId == this.VisualId)
                    {
                        return visual;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Applied the analytic item by invoking the appropriate method of the visitor passed in.
        /// </summary>
        /// <param name="visitor">The visitor to apply.</param>
        public override void Accept(AnalyticItemVisitor visitor)
        {
            visitor.Visit(this);
            this.pageContext.Accept(visitor);
        }

        /// <summary>
        /// Writes the data to an XmlWriter. The format of your data is not allowed to ever change!
        /// </summary>
        /// <param name="writer">The writer to use.</param>
        public override void WriteToXml(XmlWriter writer)
        {
            this.WriteToXml(writer, true);
        }

        /// <summary>
        /// Writes the data to an XmlWriter. The format of your data is not allowed to ever change!
        /// </summary>
        /// <param name="writer">The writer to use.</param>
        public void WriteToXml(XmlWriter writer, bool includePageInfo)
        {
            writer.WriteStartElement("Visual");
            writer.WriteAttributeString("Id", XmlConvert.ToString(this.VisualId));
            writer.WriteAttributeString("TypeName", this.TypeName);

            // With includePageInfo false the page element is omitted, and readers must then supply
            // the page context or find it in the parent element.
            if (includePageInfo)
            {
                this.pageContext.WriteToXml(writer);
            }

            writer.WriteEndElement();
        }

        /// <summary>
        /// Implemented in subclasses to build the Hash.
        /// </summary>
        /// <param name="builder">The HashBuilder to use.</param>
        protected override void BuildHashCore(HashValueBuilder builder)
        {
            builder.Add(this.VisualId);
            this.pageContext.AddToHash(builder);
        }
    }
}
