/*
 * Base for a clickable button that is described to the client as JSON. Subclasses supply the icon
 * URL and CSS classes. ToBundle combines these with the id and tooltip, adds the click script only
 * when it is non-empty, and then lets subclasses append their own fields. A click on the server
 * side calls ClickAction with the button's absolute bounds.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Web.Forms.Visuals.Plots
{
    internal abstract class ButtonSpecification : IDisposable
    {
        private readonly string tooltip;
        private ExternalEventManager eventManager;

        public Action<Rectangle> ClickAction { get; set; }
        public int Id { get; set; }

        protected abstract string GetSvgUrl();
        protected abstract IEnumerable<string> EnumerateClasses();
        public virtual bool Visible => true;
        public virtual string OnClickScript { get { return string.Empty; } }

        protected ButtonSpecification(string tooltip)
        {
            this.tooltip = tooltip;
        }

        /// <summary>
        /// The event manager is created on first access. Dispose releases it and resets the field
        /// to null, so disposing twice is harmless and a later access creates a new one.
        /// </summary>
        protected ExternalEventManager EventManager => eventManager ?? (eventManager = new ExternalEventManager());

        public void Click(Rectangle absoluteBounds)
        {
            // When no ClickAction is set, a click does nothing.
            ClickAction?.Invoke(absoluteBounds);
        }

        public JsonBundle ToBundle()
        {
            var bundle = new JsonBundle
            {
                ["id"] = Id,
                ["svgUrl"] = GetSvgUrl(),
                ["classes"] = string.Join(" ", EnumerateClasses().Select(c => "sfc-" + c)),
                ["tooltip"] = tooltip
            };

            if (!string.IsNullOrEmpty(OnClickScript))
                bundle["onClickScript"] = OnClickScript;

            // This runs after the standard keys are set, so a subclass can read them or overwrite
            // them.
            AppendToBundle(bundle);

            return bundle;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void AppendToBundle(JsonBundle bundle)
        {
        }

        protected virtual void Dispose(bool disposing)
        {
            if (eventManager != null)
            {
                eventManager.Dispose();
                eventManager = null;
            }
        }
    }
}
