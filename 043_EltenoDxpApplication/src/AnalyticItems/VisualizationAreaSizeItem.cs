using System.Drawing;
using System.Globalization;
using System.Xml;

using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.AnalyticItems
{
    /// <summary>
    /// Class representing a bookmarkable visualization area size.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class VisualizationAreaSizeItem : AnalyticItem
    {
        /// <summary>
        /// The XML constructor leaves both fields at their defaults (false and an empty size) when
        /// any attribute is missing or fails to parse.
        /// </summary>
        private readonly bool fitToWindow;
        private readonly Size size;

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizationAreaSizeItem"/> class with default values.
        /// </summary>
        public VisualizationAreaSizeItem()
            : this(new VisualizationAreaSize())
        {
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizationAreaSizeItem"/> class.
        /// </summary>
        /// <param name="visualizationAreaSize">The visualization area size to capture.</param>
        public VisualizationAreaSizeItem(VisualizationAreaSize visualizationAreaSize)
        {
            this.fitToWindow = visualizationAreaSize.FitToWindow;
            this.size = visualizationAreaSize.Size;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="VisualizationAreaSizeItem"/> class from an XmlElement.
        /// </summary>
        /// <param name="xmlElement">The xml element to initialize from.</param>
        public VisualizationAreaSizeItem(XmlElement xmlElement)
        {
            int width, height;
            // All three attributes must parse, or none is used. For example, with Width="800" and
            // Height missing, size stays at its default even though fitToWindow was already set.
            if (bool.TryParse(xmlElement.GetAttribute("FitToWindow"), out this.fitToWindow) &&
                int.TryParse(xmlElement.GetAttribute("Width"), out width) &&
                int.TryParse(xmlElement.GetAttribute("Height"), out height))
            {
                this.size = new Size(width, height);
            }
        }

        /// <summary>
        /// Gets a value indicating whether to fit the visualization area to the application window.
        /// </summary>
        public bool FitToWindow
        {
            get { return this.fitToWindow; }
        }

        /// <summary>
        /// Gets the visualization area size.
        /// </summary>
        public Size Size
        {
            get { return this.size; }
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
            writer.WriteStartElement("VisualizationAreaSize");

            // Invariant culture keeps the numbers and booleans parseable by int.TryParse and
            // bool.TryParse on any machine.
            writer.WriteAttributeString("FitToWindow", this.FitToWindow.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Width", this.Size.Width.ToString(CultureInfo.InvariantCulture));
            writer.WriteAttributeString("Height", this.Size.Height.ToString(CultureInfo.InvariantCulture));

            writer.WriteEndElement();
        }
    }
}
