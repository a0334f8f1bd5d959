/*
 * Holds a tag control's child controls in insertion order; items can only be added, and rendering
 * enumerates them in that order. Table rows and cells expose this same collection under other
 * names.
 */
using System.Collections;
using System.Collections.Generic;

namespace Elteno.Dxp.Web.HtmlControls
{
    internal sealed class HtmlControlCollection : IEnumerable<HtmlControl>
    {
        private readonly List<HtmlControl> controls;

        internal HtmlControlCollection()
        {
            this.controls = new List<HtmlControl>(0);
        }

        internal int Count
        {
            get
            {
                return this.controls.Count;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return ((IEnumerable<HtmlControl>) this).GetEnumerator();
        }

        IEnumerator<HtmlControl> IEnumerable<HtmlControl>.GetEnumerator()
        {
            return this.controls.GetEnumerator();
        }

        internal void Add(HtmlControl control)
        {
            this.controls.Add(control);
        }
    }
}
