/*
 * These base classes describe how a visualization is exported. The non-generic class exposes a
 * virtual, nullable default for each export option and combines them into
 * VisualizationExportSettings. The same value is returned through
 * IVisualizationExportSettingsFactory.CreateDefault, so a subclass changes a default by overriding
 * a single property. UnfoldVisual drains the UnfoldVisualCore iterator into a list, checks for
 * cancellation and reports progress after each element, and disposes the collected elements if
 * anything throws. ExportContext<T> holds the visual content as Model, derives the title flag from
 * its visual and unfolds to one element built from a snapshot of that visual.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using Elteno.Dxp.Application;
using Elteno.Dxp.Application.Layout;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Application.Export;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Application.Visuals.Styles;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Web.Export
{
    [DoNotUseOutsideAssembly]
    internal class ExportContext : IVisualizationExportSettingsFactory
    {
        /// <summary>
        /// Trellis support is off unless a subclass turns it on.
        /// </summary>
        public virtual bool SupportsTrellis { get { return false; } }

        /// <summary>
        /// In the option properties, a null return leaves the option unset; subclasses return a
        /// value to fix it.
        /// </summary>
        protected virtual AxisSelectorsVisible? ShowAxisSelectors
        {
            get
            {
                return null;
            }
        }

        protected virtual bool? Unfold
        {
            get
            {
                return null;
            }
        }

        protected virtual UnfoldSettings UnfoldSettings
        {
            get
            {
                // All five slots are null, so no unfold option is fixed.
                return new UnfoldSettings(null, null, null, null, null);
            }
        }

        protected virtual bool? ShowLegend
        {
            get
            {
                return null;
            }
        }

        protected virtual bool? Annotations
        {
            get
            {
                return null;
            }
        }

        protected virtual bool? ShowTitle
        {
            get
            {
                return null;
            }
        }

        public VisualizationExportSettings DefaultVisualizationExportSettings
        {
            get
            {
                // A new settings object is built on every read from the five overridable
                // properties.
                return new VisualizationExportSettings
                    (
                        Unfold,
                        UnfoldSettings,
                        ShowLegend,
                        ShowAxisSelectors,
                        ShowTitle
                    );
            }
        }

        protected virtual IEnumerable<ExportSheetElement> UnfoldVisualCore
            (
                ExportSettings exportSettings,
                Box visualizationAreaBox,
                string cssJson,
                ExportSheetSettings sheetSettings
            )
        {
            // The base yields nothing, so UnfoldVisual returns an empty list for it.
            yield break;
        }

        public delegate void CreateUnfoldedSheetAction(Size viewportSize, PixelPoint scrollPosition);

        public List<ExportSheetElement> UnfoldVisual(ExportSettings exportSettings, 
                                                     Box visualizationAreaBox, 
                                                     string cssJson, 
                                                     ExportSheetSettings sheetSettings)
        {
            var result = new List<ExportSheetElement>();
            try
            {
                // UnfoldVisualCore is lazy, so each element is created inside this try while the
                // loop advances.
                foreach (var child in UnfoldVisualCore(exportSettings, visualizationAreaBox, cssJson, sheetSettings))
                {
                    result.Add(child);
                    // The cancel check runs after the element has been added, so an element
                    // created just before a cancellation is in the list and is disposed by the
                    // catch.
                    ProgressService.CurrentProgress.CheckCancel();
                    ProgressService.CurrentProgress.TryReportProgress();
                }
            }
            catch
            {
                // Only elements that implement IDisposable are disposed; throw then rethrows the
                // original exception unchanged.
                foreach (var disposable in result.OfType<IDisposable>())
                {
                    disposable.Dispose();
                }

                throw;
            }
            return result;
        }

        /// <summary>
        /// The base does nothing; subclasses that create unfolded sheets call the action from an
        /// override.
        /// </summary>
        public virtual void ForEachUnfoldedSheet(ExportSheetVisualizationAreaElement exportSheetVisualizationAreaElement,
                                                 VisualPanel visualPanel,
                                                 VisualizationExportSettings visualizationExportSettings,
                                                 CreateUnfoldedSheetAction createUnfoldedSheetAction)
        {
            
        }

        /// <summary>
        /// Each call returns a new settings object from the getter.
        /// </summary>
        VisualizationExportSettings IVisualizationExportSettingsFactory.CreateDefault()
        {
            return DefaultVisualizationExportSettings;
        }
    }

    [DoNotUseOutsideAssembly]
    internal class ExportContext<T> : ExportContext where T: VisualContent
    {
        public ExportContext(T visualContent)
        {
            // The content must not be null, because ShowTitle and UnfoldVisualCore both read its
            // Visual.
            this.visualContent = visualContent;
        }

        private readonly T visualContent;

        protected T Model
        {
            get
            {
                return visualContent;
            }
        }

        protected override bool? ShowTitle
        {
            get
            {
                // Example: a null Visual gives false rather than null, so generic contexts always
                // fix the title option unless they override it.
                return visualContent.Visual != null && visualContent.Visual.ShowTitle;
            }
        }

        protected override IEnumerable<ExportSheetElement> UnfoldVisualCore
            (
                ExportSettings exportSettings,
                Box visualizationAreaBox, 
                string cssJson, 
                ExportSheetSettings sheetSettings
            )
        {
            // Exactly one element is produced: a snapshot of the model's visual placed in the
            // visualization area box.
            yield return new ExportSheetSingleVisualElement
                (
                  Elteno.Dxp.Framework.DocumentModel.Snapshot<Visual>.CreateFromSnapshotNode(Model.Visual), 
                  visualizationAreaBox, 
                  exportSettings, 
                  -1
                );
        }
    }
}
