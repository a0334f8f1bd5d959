using System.Xml;
using Elteno.Dxp.Application.Bookmarks;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Xml;

namespace Elteno.Dxp.Application.AnalyticItems
{
    /// <summary>
    /// A representation of the active visual that can be added to a bookmark and persisted. <para/>
    /// </summary>
    /// <remarks>
    /// All publicly available methods are thread safe.
    /// </remarks>
    [DoNotUseOutsideAssembly]
    internal sealed class ActiveVisualAnalyticItem : AnalyticItem
    {
        private readonly VisualContextItem visualContext;
        private readonly bool showActiveVisualMaximized;

        /// <summary>
        /// Initializes an instance of the ActiveVisualAnalyticItem class.
        /// </summary>
        /// <param name="document">The document.</param>
        public ActiveVisualAnalyticItem(Document document)
        {
            var activeVisual = document.ActiveVisualReference;

            if (activeVisual != null)
            {
                this.visualContext = new VisualContextItem(activeVisual);
                // The maximized flag is read from the page that contains the visual, because it is
                // a page setting.
                this.showActiveVisualMaximized = activeVisual.Context.GetAncestor<Page>().ShowActiveVisualMaximized;
            }
        }

        /// <summary>
        /// Initializes an instance of the ActiveVisualAnalyticItem class.
        /// </summary>
        /// <param name="xmlElement">The element to create a new instance from.</param>
        public ActiveVisualAnalyticItem(XmlElement xmlElement)
        {
            // Defaults to false when the attribute is missing, matching the writer, which leaves
            // out the default value.
            this.showActiveVisualMaximized = xmlElement.ReadAttribute("ShowActiveVisualMaximized", false);

            var visualElement = xmlElement.SelectSingleNode("Visual") as XmlElement;
            if (visualElement != null)
            {
                // The second argument is passed as null when reading from XML.
                this.visualContext = new VisualContextItem(visualElement, null);
            }
        }

        /// <summary>
        /// Gets the visual which this analytic item represents.
        /// </summary>
        public VisualContextItem VisualContext
        {
            get { return this.visualContext; }
        }

        /// <summary>
        /// Gets a value indicating whether the active visual should be displayed maximized.
        /// </summary>
        public bool ShowActiveVisualMaximized
        {
            get { return this.showActiveVisualMaximized; }
        }

        /// <summary>
        /// Applies the content of this object to the basic view of the associated document.
        /// </summary>
        /// <param name="document">The document to apply the content on.</param>
        /// <param name="context">The bookmark context object used to control the application of the bookmark.</param>
        /// <param name="overridingVisual">Optional override visual when applying visual visibility</param>
        public void Apply(Document document, BookmarkApplyContext context, Visual overridingVisual = null)
        {
            if (this.VisualContext != null || overridingVisual != null)
            {
                Visual info = overridingVisual ?? this.VisualContext.GetObjectToBind(document, context);
                if (info != null)
                {
                    if (context.BookmarkShouldBeApplied)
                    {
                        // The visual's own page is made active before the visual itself, so that a
                        // visual on another page can become the active one.
                        Page page = info.Context.GetAncestor<Page>();
                        document.ActivePageReference = page;
                        page.ActiveVisualReference = info;
                        // The maximized flag captured at creation time is applied even when an
                        // overriding visual is given.
                        page.ShowActiveVisualMaximized = this.ShowActiveVisualMaximized;
                    }
                }
                else
                {
                    context.ReportIssue(Resources.BookmarkApplyIssueTheActiveVisualizationHasBeenRemoved);
                }
            }
        }


        public override void Accept(AnalyticItemVisitor visitor)
        {
            visitor.Visit(this);
            if (this.VisualContext != null)
            {
                this.VisualContext.Accept(visitor);
            }
        }

        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement("ActiveVisual");
            if (this.VisualContext != null)
            {
                // The attribute is written only when a visual was captured and the flag is true;
                // reading defaults to false otherwise.
                writer.WriteAttributeIfNotDefault("ShowActiveVisualMaximized", this.ShowActiveVisualMaximized, false);
                this.VisualContext.WriteToXml(writer);
            }
            writer.WriteEndElement();
        }
    }
}
