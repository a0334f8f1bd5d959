/*
 * Backs a debug web view that shows feature toggles as a tree of menu nodes and lets the page
 * switch them. The page is initialized with this view's Id, reads the tree through GetToggles and
 * sets a single leaf by id through SetToggle. OnFeatureTogglesChanged pushes a fresh tree to the
 * page through the Update event, marshalled onto the application thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Web.Typed;
using Elteno.Dxp.Web.Forms.Visuals.Configuration;
using Elteno.Dxp.Application.WebView;

namespace Elteno.Dxp.Web
{
    internal class FeatureTogglesWebView : TypedNonDocumentWebView<IdInitSettings>
    {
        public FeatureTogglesWebView(IServiceProvider serviceProvider) : base(serviceProvider) { }

        private void OnFeatureTogglesChanged()
        {
            ApplicationThread.Invoke((ApplicationInvocation)(() => 
            {
                this.TriggerEvent(Events.Update, FeatureToggles.GetMenuNodes());
            }));
        }

        protected override void Dispose(bool disposing)
        {
            base.Dispose(disposing);
        }

        public override IdInitSettings InitializationArg => new IdInitSettings { Id = Id };
        public override string InitializationFunction => "Elteno.Debug.FeatureToggles.initialize";

        [Modify]
        public IEnumerable<FeatureToggles.MenuNode> GetToggles()
        {
            return FeatureToggles.GetMenuNodes();
        }

        /// <summary>
        /// Flatten keeps only leaves, meaning nodes whose Children is null, so only a leaf id can
        /// match; the first leaf whose Id equals name gets the value and true is returned,
        /// otherwise false. For example, a group holding leaves a and b flattens to [a, b], so
        /// passing the group's own id returns false.
        /// </summary>
        [Modify]
        public bool SetToggle(string name, bool isEnabled)
        {
            IEnumerable<FeatureToggles.MenuNode> Flatten(FeatureToggles.MenuNode node)
            {
                if (node.Children == null) return new[] { node };
                return node.Children.SelectMany(Flatten);
            }

            var node = FeatureToggles.GetMenuNodes().SelectMany(Flatten).FirstOrDefault(x => x.Id.Equals(name));
            if (node == null) return false;
            node.Value = isEnabled;
            return true;
        }

        [TypedEvents]
        public static class Events
        {
            public static readonly TypedEvent<IEnumerable<FeatureToggles.MenuNode>> Update = new TypedEvent<IEnumerable<FeatureToggles.MenuNode>>(nameof(Update));
        }
    }
}
