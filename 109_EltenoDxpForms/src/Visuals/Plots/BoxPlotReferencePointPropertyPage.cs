/*
 * A property page that hosts one reference-point control and feeds it adapters. The adapters come
 * either from a ready-made list or are built over a box plot's reference points. Only Available
 * adapters reach the control. Given a plot, a subtree trigger on the visible, colour, line style,
 * marker shape and show-as-line properties calls UpdateControls, so edits made elsewhere show up
 * here. The adapter-list constructor registers no trigger.
 */
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Forms.Visuals.Plots;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Styles;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
namespace Elteno.Dxp.Forms.Visuals.Plots
{
    [DoNotUseOutsideAssembly]
    [System.ComponentModel.DesignTimeVisible(false)]
    internal partial class BoxPlotReferencePointPropertyPage : PropertyPage
    {
        /// <summary>
        /// The full adapter list, including unavailable ones; Initialize filters it.
        /// </summary>
        private IList<ReferencePointAdapter> points;
        /// <summary>
        /// Set only by the plot constructor; it stays null when the page is built from an adapter
        /// list.
        /// </summary>
        private BoxPlot plot;

        private BoxPlotReferencePointPropertyPage()
        {
            this.InitializeComponent();
        }
        public BoxPlotReferencePointPropertyPage(IList<ReferencePointAdapter> points, string topicId)
            : base(topicId)
        {
            this.InitializeComponent();
            Robustness.ValidateArgumentNotNull("points", points);
            this.points = points;
            this.Initialize();
            this.UpdateControls();
        }

        public BoxPlotReferencePointPropertyPage(BoxPlot plot, string topicId)
            : base(topicId)
        {
            this.InitializeComponent();
            Robustness.ValidateArgumentNotNull("plot", plot);
            this.plot = plot;
            // These adapters wrap the plot's own reference points, so every edit in the control
            // changes the document directly.
            this.points = BoxPlotPointAdapter.CreateList(plot.ReferencePoints);
            this.Initialize();

            // Registered before the first UpdateControls call. Any later change to one of the
            // listed properties on a reference point under the plot refreshes the check boxes and
            // the editors.
            EventManager.AddEventHandler(UpdateControls, Trigger.CreateSubTreeTrigger(this.plot.ReferencePoints, typeof(BoxPlotReferencePoint), BoxPlotReferencePoint.PropertyNames.Visible, BoxPlotReferencePoint.PropertyNames.Color, BoxPlotReferencePoint.PropertyNames.LineStyle, BoxPlotReferencePoint.PropertyNames.MarkerShape, BoxPlotReferencePoint.PropertyNames.ShowAsLine));
            this.UpdateControls();
        }

        /// <summary>
        /// Clean up any resources being used. Detach event handlers.
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                    components = null;
                }

                // References to the plot and adapters are dropped on dispose.
                this.plot = null;
                this.points = null;
            }
            base.Dispose(disposing);
        }

        private void Initialize()
        {
            // Keeps only adapters whose method resolves, because the control reads
            // Method.GetDisplayName() with no null check.
            IList<ReferencePointAdapter> available = points.Where(referencePoint => referencePoint.Available).ToList();

            referencePoints.Initialize(available);
        }

        /// <summary>
        /// Forwards the refresh to the control, which re-reads check states and the selected
        /// point's settings.
        /// </summary>
        protected override void OnUpdateControls()
        {
            referencePoints.UpdateControls();
        }

        /// <summary>
        /// A mutable pair of name and value strings.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal class Item
        {
            private string name;
            private string value;

            public Item(string name, string value)
            {
                this.name = name;
                this.value = value;
            }

            public string Name
            {
                get { return name; }
                set { name = value; }
            }

            public string Value
            {
                get { return this.value; }
                set { this.value = value; }
            }
        }
    }
}
