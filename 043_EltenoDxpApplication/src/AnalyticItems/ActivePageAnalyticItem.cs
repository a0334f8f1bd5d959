using System.Xml;
using System.Xml.Schema;
using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
    /// <summary>
    /// A representation of the active page that can be added to a bookmark and persisted.
    /// </summary>
    /// <remarks>
    /// All publicly available methods are thread safe.
    /// </remarks>
    [DoNotUseOutsideAssembly]
    internal sealed class ActivePageAnalyticItem : AnalyticItem
    {
        private readonly PageContextItem pageContext;

        /// <summary>
        /// Initializes an instance of the ActivePageAnalyticItem class.
        /// </summary>
        /// <param name="document">The document.</param>
        public ActivePageAnalyticItem(Document document)
        {
            // Without an active page, pageContext stays null; Apply and WriteToXml then do nothing
            // for the page, and the item writes an empty ActivePage element.
            var activePage = document.ActivePageReference;

            if (activePage != null)
            {
                this.pageContext = new PageContextItem(activePage);
            }
        }

        /// <summary>
        /// Initializes an instance of the ActivePageAnalyticItem class.
        /// </summary>
        /// <param name="xmlElement">The element to create a new instance from.</param>
        public ActivePageAnalyticItem(XmlElement xmlElement)
        {
            // A missing Page child leaves pageContext null, just as when no page was active at
            // capture time.
            var pageElement = xmlElement.SelectSingleNode("Page") as XmlElement;
            if (pageElement != null)
            {
                this.pageContext = new PageContextItem(pageElement);
            }
        }

        /// <summary>
        /// Gets the page which this analytic item represents.
        /// </summary>
        public PageContextItem PageContext
        {
            get { return this.pageContext; }
        }

        /// <summary>
        /// Applies the content of this object to the basic view of the associated document.
        /// </summary>
        /// <param name="document">The document to apply the content on.</param>
        /// <param name="context">The bookmark context object used to control the application of the bookmark.</param>
        /// <param name="overridingPage">Optional override page when applying page visibility</param>
        public void Apply(Document document, BookmarkApplyContext context, Page overridingPage = null)
        {
            // An overriding page is used even when no page was captured; with neither, Apply has
            // no effect.
            if (this.pageContext != null || overridingPage != null)
            {
                Page info = overridingPage ?? this.pageContext.GetObjectToBind(document, context);
                if (info == null)
                {
                    // A page that can no longer be resolved is reported as an issue rather than
                    // thrown, and the active page is left as it is.
                    context.ReportIssue(Resources.BookmarkApplyIssueTheActivePageHasBeenRemoved);
                    return;
                }
                // The page is still resolved, and a missing page still reported, even when the
                // bookmark should not actually be applied.
                if (context.BookmarkShouldBeApplied)
                {
                    document.ActivePageReference = info;
                }
            }
        }

        public override void Accept(AnalyticItemVisitor visitor)
        {
            visitor.Visit(this);
            if (this.pageContext != null)
            {
                this.pageContext.Accept(visitor);
            }
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement("ActivePage");
            if (this.pageContext != null)
            {
                this.pageContext.WriteToXml(writer);
            }
            writer.WriteEndElement();
        }
    }
}
