using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Forms.Visuals;

namespace Elteno.Dxp.Web.Forms.Application
{
    [DoNotUseOutsideAssembly]
    internal sealed class TagPanelWebControl : PanelWebControl
    {
        private readonly TagPanel tagPanel;

        public TagPanelWebControl(TagPanel tagPanel) : base(tagPanel)
        {
            this.tagPanel = tagPanel;
        }
        #region Panel WebControl overrides

        /// <summary>
        /// Creates and attaches the child web controls.
        /// </summary>
        internal override void AttachChildren()
        {
            base.AttachChildren();

            // The header is added first, docked Top, so the Fill view takes the remaining space
            // below it.
            AddControl<Header>(new Header(this.tagPanel), Forms.DockStyle.Top);
            AddControl<TagPanelWebViewControl>(new TagPanelWebViewControl(tagPanel), Forms.DockStyle.Fill);
        }

        /// <summary>
        /// Creates the box that the opaque view-layer can use to manipulate the style of this web control.
        /// </summary>
        protected override Box CreateBoxCore(Box parentBox)
        {
            // The box uses the Panel containment model, so the view layer styles it like other
            // panels.
            return new WebControlBox(ContainmentModel.Panel, this, parentBox, null, null);
        }

        #endregion

        #region Header

        private class Header : PanelHeaderWebControl
        {
            /// <summary>
            /// The header title is always the fixed tag panel display name, not the panel's own
            /// title.
            /// </summary>
            public Header(Panel panel) : base(panel, WebControlResources.TagPanelDisplayName)
            {

            }
        }
        #endregion

    }
}
