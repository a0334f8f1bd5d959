/*
 * Renders an HTML element with its attributes, inline style, inner content and child controls into
 * a StringBuilder. Attributes, styles and children are allocated on first access. RenderCore reads
 * the fields directly, so parts that were never touched emit nothing. Subclasses choose the tag
 * name, may add inner HTML through RenderInnerHtmlCore, and may declare themselves leaves so that
 * they render self-closing.
 */
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Web;

namespace Elteno.Dxp.Web.HtmlControls
{
    internal abstract class HtmlTagControl : HtmlControl
    {
        private readonly string tagName;
        private HtmlTagAttributeCollection attributes;
        private HtmlControlCollection controls;
        private CssStyleCollection cssAttributes;

        internal HtmlTagControl(string tagName)
        {
            // Null or empty names are rejected, and the name is written verbatim into both the
            // opening and the closing tag.
            Robustness.ValidateArgumentNotNullOrEmptyString("tagName", tagName);
            this.tagName = tagName;
        }

        internal HtmlTagAttributeCollection Attributes
        {
            get
            {
                return this.attributes ?? (this.attributes = new HtmlTagAttributeCollection());
            }
        }

        /// <summary>
        /// Kept as an HTML color string in the background-color style, and the getter parses that
        /// string back, so the round trip follows System.Drawing.ColorTranslator's formats.
        /// </summary>
        internal Color BackColor
        {
            get
            {
                return System.Drawing.ColorTranslator.FromHtml(Style[HtmlTextWriterStyle.BackgroundColor]);
            }
            set
            {
                Style[HtmlTextWriterStyle.BackgroundColor] = System.Drawing.ColorTranslator.ToHtml(value);
            }
        }

        internal HtmlControlCollection Controls
        {
            get
            {
                return this.controls ?? (this.controls = new HtmlControlCollection());
            }
        }

        internal string CssClass
        {
            get
            {
                return this.Attributes["class"];
            }
            set
            {
                this.Attributes["class"] = value;
            }
        }

        internal bool HasChildren
        {
            get
            {
                // Checks the field directly, so asking does not allocate an empty collection.
                return ((this.controls != null) && (this.controls.Count > 0));
            }
        }

        internal string Id
        {
            get
            {
                return this.Attributes["id"];
            }
            set
            {
                this.Attributes["id"] = value;
            }
        }

        internal virtual bool IsAlwaysLeaf
        {
            get
            {
                return false;
            }
        }

        internal CssStyleCollection Style
        {
            get
            {
                return this.cssAttributes ?? (this.cssAttributes = new CssStyleCollection());
            }
        }

        internal string ToolTip
        {
            get
            {
                return this.Attributes["title"];
            }
            set
            {
                this.Attributes["title"] = value;
            }
        }

        public void AddClass(string className)
        {
            AddClasses(new[] { className });
        }

        /// <summary>
        /// Appends after a single space when a class is already set, so CssClass "a" followed by
        /// AddClass("b") gives "a b". Duplicates are kept.
        /// </summary>
        public void AddClasses(IEnumerable<string> classes)
        {
            string cssClass = this.CssClass;
            if (cssClass.Length > 0)
            {
                cssClass = cssClass + " ";
            }
            this.CssClass = cssClass + string.Join(" ", classes);
        }

        /// <summary>
        /// Example: an HtmlDiv with Id "x" and Style["width"] "10px" renders as &lt;div id="x"
        /// style="width:10px;"&gt;&lt;/div&gt;.
        /// </summary>
        internal override void RenderCore(StringBuilder builder)
        {
            builder.Append('<');
            builder.Append(this.tagName);
            if (this.attributes != null)
            {
                // Attribute values are attribute-encoded, but attribute names are written as they
                // are.
                foreach (KeyValuePair<string, string> pair in this.attributes)
                {
                    builder.Append(' ');
                    builder.Append(pair.Key);
                    builder.Append("=\"");
                    builder.Append(HttpUtility.HtmlAttributeEncode(pair.Value));
                    builder.Append("\"");
                }
            }
            // The style attribute is written after the other attributes, with each property as
            // name:value followed by a semicolon.
            if ((this.cssAttributes != null) && (this.cssAttributes.Count > 0))
            {
                builder.Append(" style=\"");
                foreach (KeyValuePair<string, string> pair2 in this.cssAttributes)
                {
                    builder.Append(HttpUtility.HtmlAttributeEncode(pair2.Key));
                    builder.Append(':');
                    builder.Append(HttpUtility.HtmlAttributeEncode(pair2.Value));
                    builder.Append(';');
                }
                builder.Append("\"");
            }
            // Leaf controls close at once with "/>", so their inner HTML and children are never
            // rendered.
            if (this.IsAlwaysLeaf)
            {
                builder.Append("/>");
            }
            else
            {
                builder.Append('>');
                // Inner HTML is rendered into a separate builder and copied only when non-empty,
                // and children are then rendered after it in the order they were added.
                StringBuilder builder2 = new StringBuilder();
                this.RenderInnerHtmlCore(builder2);
                if (builder2.Length > 0)
                {
                    builder.Append(builder2);
                }
                if (this.HasChildren)
                {
                    foreach (HtmlControl control in this.controls)
                    {
                        control.RenderCore(builder);
                    }
                }
                builder.Append("</");
                builder.Append(this.tagName);
                builder.Append('>');
            }
        }

        internal virtual void RenderInnerHtmlCore(StringBuilder builder)
        {}
    }
}
