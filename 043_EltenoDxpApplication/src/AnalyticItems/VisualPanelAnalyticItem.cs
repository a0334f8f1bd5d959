using System.Drawing;
using System.Xml;
using System.Xml.XPath;

using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.AnalyticItems
{
    /// <summary>
    /// Class representing a bookmarkable visual panel.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class VisualPanelAnalyticItem : AnalyticItem
    {
        /// <summary>
        /// The bounds are relative to the panel's layout, not given in screen pixels.
        /// </summary>
        private readonly Rectangle relativeBounds;

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualPanelAnalyticItem"/> class.
        /// </summary>
        /// <param name="visualPanel">The visual panel to capture.</param>
        public VisualPanelAnalyticItem(VisualPanel visualPanel)
        {
            this.relativeBounds = visualPanel.RelativeBounds;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualPanelAnalyticItem"/> class from an XmlElement.
        /// </summary>
        /// <param name="xmlElement">The xml element to initialize from.</param>
        public VisualPanelAnalyticItem(XmlElement xmlElement)
        {
            // The attribute is written with Format, so this parse must stay in step with that
            // format.
            this.relativeBounds = AnalyticItem.ParseRectangleAttribute(xmlElement, "RelativeBounds");
        }

        /// <summary>
        /// Gets the visual panel relative bounds.
        /// </summary>
        public Rectangle RelativeBounds
        {
            get { return this.relativeBounds; }
        }

        /// <summary>
        /// Applied the analytic item by invoking the appropriate method of the visitor passed in.
        /// </summary>
        /// <param name="visitor">The visitor to apply.</param>
        public override void Accept(AnalyticItemVisitor visitor)
        {
            visitor.Visit(this);
        }

        /// <summary>
        /// Writes the data to an XmlWriter. To make sure your data is readable later using the corresponding
        /// constructor, please update the version number. Since this version number belongs to the bookmark
        /// file format, it's important that you remember to update the file format version number as well.
        /// </summary>
        /// <param name="writer">The writer to use.</param>
        protected override void WriteToXmlCore(XmlWriter writer)
        {
            writer.WriteStartElement("VisualPanel");

            writer.WriteAttributeString("RelativeBounds", Format(this.relativeBounds));

            writer.WriteEndElement();
        }
    }
}
