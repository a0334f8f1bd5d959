/*
 * Renders a td cell whose size and vertical alignment are kept as inline CSS styles and whose
 * InnerText is HTML-encoded when rendered.
 */
using System.Text;
using System.Web;

namespace Elteno.Dxp.Web.HtmlControls
{
    internal sealed class HtmlTableCell : HtmlTagControl
    {
        private string innerText;

        public HtmlTableCell()
            : base("td")
        {
        }

        /// <summary>
        /// Horizontal alignment is stored under the literal name "text-align" and rendered as
        /// "text-align:value;" inside the style attribute.
        /// </summary>
        public string Align
        {
            get
            {
                return this.Style["text-align"];
            }
            set
            {
                this.Style["text-align"] = value;
            }
        }

        /// <summary>
        /// Height, VAlign and Width use the enum keys, so they share entries with Style["height"],
        /// Style["vertical-align"] and Style["width"].
        /// </summary>
        public string Height
        {
            get
            {
                return this.Style[HtmlTextWriterStyle.Height];
            }
            set
            {
                this.Style[HtmlTextWriterStyle.Height] = value;
            }
        }

        public string InnerText
        {
            get
            {
                return this.innerText;
            }
            set
            {
                this.innerText = value;
            }
        }

        public string VAlign
        {
            get
            {
                return this.Style[HtmlTextWriterStyle.VerticalAlign];
            }
            set
            {
                this.Style[HtmlTextWriterStyle.VerticalAlign] = value;
            }
        }

        public string Width
        {
            get
            {
                return this.Style[HtmlTextWriterStyle.Width];
            }
            set
            {
                this.Style[HtmlTextWriterStyle.Width] = value;
            }
        }


        internal override void RenderInnerHtmlCore(StringBuilder builder)
        {
            // Encoding happens at render time, so InnerText keeps the raw value: "a<b" is stored
            // as given and renders as a&lt;b. A null or empty value adds nothing, which leaves any
            // child controls as the only content.
            if (!string.IsNullOrEmpty(this.innerText))
            {
                builder.Append(HttpUtility.HtmlEncode(this.innerText));
            }
        }
    }
}
