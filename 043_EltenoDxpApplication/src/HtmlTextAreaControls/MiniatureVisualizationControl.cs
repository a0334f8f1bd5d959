/*
 * Wraps a miniature visualization, held as a read-only Visual child node, as an inline element of
 * a text area and renders it as a span. The span's body comes from a web view that the
 * HtmlRenderContext holds under this node's id. The concrete miniature type that the Visual
 * currently resolves to decides the control's resize and font capabilities and its default size.
 * When the render context has no web view for this node, the span is emitted empty and no
 * initialization script is added. Font changes on the control are copied into a bullet graph's
 * value axis scale.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Miniatures;
using Elteno.Dxp.Application.WebView;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.HtmlTextAreaControls
{
    /// <summary>
    /// This class can currently only be instanciated through a Text Area control.
    /// </summary>
    [Serializable]
    [PersistenceVersion(9)]
    [SuppressMessage("Microsoft.Naming", "CA1724:TypeNamesShouldNotMatchNamespaces", Justification = "We will live with the name.")]
    internal sealed class MiniatureVisualizationControl : HtmlTextAreaControl, IMiniatureVisualizationLayoutElement
    {
        /// <summary>
        /// Derived from the base node names rather than the text area control's public list, so
        /// Visual is registered without being exposed among the public property names.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Visual = CreatePropertyName("Visual");
        }

        // Properties
        private readonly Visual visual = null;

        /// <summary>
        /// /// Initializes a new instance of the <see cref="MiniatureVisualizationControl"/> class.
        /// </summary>
        public MiniatureVisualizationControl()
        {
            // The Visual is created once and registered as a read-only child. Its type is changed
            // later through its TypeId, as the factory does, rather than by replacing the node.
            CreateReadOnlyProperty(PrivatePropertyNames.Visual, new Visual(), out this.visual);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MiniatureVisualizationControl"/> class.
        /// </summary>
        MiniatureVisualizationControl(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            // Reads the read-only Visual child under the same property name that GetObjectData
            // writes it with; the two must stay in step.
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Visual, out this.visual);
        }

        #region Miniature properties dependent on configuration
        /// <summary>
        /// Recomputed on every read from the miniature type the Visual resolves to. A sparkline or
        /// bullet graph allows width, height and font changes, a calculated value allows only font,
        /// and an icon allows only width and height. Any other type, or a Visual that resolves to
        /// no miniature, gets None because the type checks all fail.
        /// </summary>
        public override CapabilitesFlags Capabilites
        {
            get
            {
                CapabilitesFlags flags = CapabilitesFlags.None;
                MiniatureVisualization miniatureVisualization = Visual.As<MiniatureVisualization>();
                if (miniatureVisualization is SparklineMiniatureVisualization)
                {
                    flags |= CapabilitesFlags.MutableWidth;
                    flags |= CapabilitesFlags.MutableHeight;
                    flags |= CapabilitesFlags.MutableFont;
                }
                else if (miniatureVisualization is CalculatedValueMiniatureVisualization)
                {
                    flags |= CapabilitesFlags.MutableFont;
                }
                else if (miniatureVisualization is IconMiniatureVisualization)
                {
                    flags |= CapabilitesFlags.MutableWidth;
                    flags |= CapabilitesFlags.MutableHeight;
                }
                else if (miniatureVisualization is BulletGraphMiniatureVisualization)
                {
                    flags |= CapabilitesFlags.MutableWidth;
                    flags |= CapabilitesFlags.MutableHeight;
                    flags |= CapabilitesFlags.MutableFont;
                }

                return flags;
            }
        }

        public Visual Visual
        {
            get
            {
                return this.visual;
            }
        }

        /// <summary>
        /// A sparkline defaults to 100x20, a calculated value to 50x20 and an icon to 20x20. Bullet
        /// graphs and every other type fall back to the base default size, even though Capabilites
        /// does list bullet graphs.
        /// </summary>
        public override Size DefaultSize
        {
            get
            {
                MiniatureVisualization miniatureVisualization = Visual.As<MiniatureVisualization>();
                if (miniatureVisualization is SparklineMiniatureVisualization)
                {
                    return new Size(100, 20);
                }

                if (miniatureVisualization is CalculatedValueMiniatureVisualization)
                {
                    return new Size(50, 20);
                }

                if (miniatureVisualization is IconMiniatureVisualization)
                {
                    return new Size(20, 20);
                }

                return base.DefaultSize;
            }
        }

        /// <summary>
        /// Gets the ViewRegistry service from the node context and asks it for a web view of the
        /// Visual seen as a Visualization. The registry's result is returned unchanged.
        /// </summary>
        public IDocumentNodeWebView CreateWebView()
        {
            ViewRegistry vr = Context.GetService<ViewRegistry>();
            Visualization v = Visual.As<Visualization>();
            return vr.CreateView<IDocumentNodeWebView>(v);
        }

        #endregion

        public override void Initialize(StringBuilder scriptBuilder, HtmlRenderContext context)
        {
            // Base initialization scripts go first. The view's own scripts are appended only when
            // the render context already has a web view under this node's id.
            base.Initialize(scriptBuilder, context);
            IDocumentNodeWebView view;
            if (context.TryGetWebView(this.DocumentNodeId, out view))
            {
                scriptBuilder.Append(view.GetInitializationScripts());
            }
        }

        /// <summary>
        /// Gets the edit mode text.
        /// </summary>
        /// <returns>The text shown in edit mode.</returns>
        public override string GetEditModeText()
        {
            // Builds "title (type name)": for example, title T and type display name N give "T
            // (N)".
            StringBuilder builder = new StringBuilder();
            builder.Append(Visual.Title);
            builder.Append(" (");
            builder.Append(Visual.TypeId.DisplayName);
            builder.Append(')');
            return builder.ToString();
        }

        #region Protected methods

        protected override Trigger GetInitializationTriggerCore()
        {
            // The trigger never fires, so no change to this control is reported as requiring
            // re-initialization.
            return Trigger.NeverTrigger;
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Visual, this.Visual);
        }

        protected override object GetService(Type serviceType)
        {
            // Resolves the layout element interface to this control itself; every other service
            // type is passed on to the base lookup.
            if (serviceType == typeof(IMiniatureVisualizationLayoutElement))
            {
                return this;
            }

            return base.GetService(serviceType);
        }

        /// <summary>
        /// Left empty, so modify requests have no effect on this control.
        /// </summary>
        protected override void ModifyCore(object value)
        {
        }

        protected override string RenderCore(HtmlRenderContext context)
        {
            StringBuilder builder = new StringBuilder();
            // The span carries FormattedId and CssStyle. Its body is the web view content when one
            // exists, otherwise nothing.
            builder.AppendFormat("<span id=\"{0}\" style=\"{1}\">", this.FormattedId, this.CssStyle);
            IDocumentNodeWebView view;
            if (context.TryGetWebView(this.DocumentNodeId, out view))
            {
                builder.Append(view.GetContent());
            }

            builder.Append("</span>");
            return builder.ToString();
        }

        protected override void DeclareInternalEventHandlers(InternalEventManager eventManager)
        {
            base.DeclareInternalEventHandlers(eventManager);
            // Calls FontChanged each time the Font property changes, in ExecuteWithoutView mode.
            eventManager.AddEventHandler(InternalEventExecutionMode.ExecuteWithoutView, FontChanged, Trigger.CreatePropertyTrigger(this, PropertyNames.Font));
        }

        private void FontChanged(DocumentNode node, PropertyName propertyName)
        {
            // Only a bullet graph takes the control's font, on its value axis scale; other
            // miniature types ignore the change here.
            if (this.Visual.As<MiniatureVisualization>() is BulletGraphMiniatureVisualization bulletGraph)
            {
                bulletGraph.ValueAxis.Scale.FontInfo = this.Font;
            }
        }
        #endregion

        #region Explicit interface members
        /// <summary>
        /// Gets a trigger that controls whether this instance is modified.
        /// </summary>
        /// <value>A trigger that controls whether this instance is modified.</value>
        Trigger IMiniatureVisualizationLayoutElement.SizeTrigger
        {
            // Layout consumers are signalled through the trigger on the Initialize property.
            get { return Trigger.CreatePropertyTrigger(this, PropertyNames.Initialize); }
        }


        /// <summary>
        ///  Gets the width, in pixels, of the element.
        /// </summary>
        /// <value>The width.</value>
        int IMiniatureVisualizationLayoutElement.Width
        {
            // Width comes from the control's current Size, not from DefaultSize.
            get { return this.Size.Width; }
        }
        #endregion
    }
}
