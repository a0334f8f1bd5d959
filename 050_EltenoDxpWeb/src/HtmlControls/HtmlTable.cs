/*
 * Renders a table element. Rows is the same collection as Controls, so rows render as children in
 * the order added, and Width is stored as the CSS width style.
 */
namespace Elteno.Dxp.Web.HtmlControls
{
    internal sealed class HtmlTable : HtmlTagControl
    {
        public HtmlTable()
            : base("table")
        {
        }

        public HtmlControlCollection Rows
        {
            get
            {
                return this.Controls;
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
    }
}
