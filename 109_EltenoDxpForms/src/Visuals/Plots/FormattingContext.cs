/*
 * Supplies the formatting property page with what it needs for one visualization: the
 * visualization itself, a title for the measure list, a combined trigger for formatting changes, a
 * streaming computer that produces the list of formatting measures, and entries to select when
 * navigating. The generic subclass holds the typed visualization and builds the computer, which
 * recomputes the measure list when the trigger from GetMeasureListTrigger fires. Each result is
 * wrapped in FormattingMeasureListEntries<T> before it reaches the caller's callback. Subclasses
 * supply the triggers and fill the measure list in AddMeasures.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Filters;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Forms.Visuals.Plots {
	[DoNotUseOutsideAssembly]
    internal abstract class FormattingContext {

        public abstract Visualization Visualization { get; }

        public abstract IDisposable CreateMeasureComputer(Action<FormattingMeasureListEntries> newResultCallback, Action disableInteractionCallback);

        protected abstract void AddFormattingTriggers(List<Trigger> triggers);

        public abstract string MeausureTitle { get; }

        /// <summary>
        /// Starts with an empty list, lets the subclass add its triggers, and combines them into
        /// one composite trigger that the property page subscribes to.
        /// </summary>
        public Trigger GetFormattingTrigger() {
            List<Trigger> triggers = new List<Trigger>();
            AddFormattingTriggers(triggers);
            return Trigger.CreateCompositeTrigger(triggers.ToArray());
        }

        /// <summary>
        /// The default returns an empty list, so a context that does not override this gives
        /// navigation no entries to select.
        /// </summary>
        public virtual List<FormattingMeasureListEntry> CreateSelection(DocumentNode target, List<CategoryKey> categoryKeys) {
            return new List<FormattingMeasureListEntry>();
        }

    }

    internal abstract class FormattingContext<T> : FormattingContext where T : Visualization {
        private readonly T visualization;

        protected FormattingContext(T visualization) {
            this.visualization = visualization;
        }

        public sealed override Visualization Visualization {
            get { return visualization; }
        }

        protected T Plot {
            get { return visualization; }
        }

        /// <summary>
        /// The caller owns the returned IDisposable and must dispose it to stop recomputation. The
        /// property page holds it until its own Dispose.
        /// </summary>
        public sealed override IDisposable CreateMeasureComputer(Action<FormattingMeasureListEntries> newResultCallback, Action disableInteractionCallback) {
            return StreamingSnapshotComputer<T, List<FormattingMeasure>>.Create(visualization.Context.GetService<ApplicationThread>(), visualization,
                GetMeasureListTrigger(),
                ComputeMeasureList,
                newValues => newResultCallback(new FormattingMeasureListEntries<T>(newValues)),
                disableInteractionCallback);
        }

        protected abstract Trigger GetMeasureListTrigger();

        /// <summary>
        /// Has three outcomes: null while the plot still awaits streaming data, an empty list when
        /// its configuration is invalid, otherwise the list that the subclass fills.
        /// </summary>
        private List<FormattingMeasure> ComputeMeasureList(T plot) {
            if (plot.IsAwaitingStreamingData()) {
                return null;
            }
            var measureList = new List<FormattingMeasure>();
            if (!plot.IsConfigurationValid()) {
                return measureList;
            }
            AddMeasures(plot, measureList);
            return measureList;
        }

        protected abstract void AddMeasures(T plot, List<FormattingMeasure> measureList);
    }
}
