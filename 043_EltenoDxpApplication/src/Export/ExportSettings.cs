using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Export
{
    /// <summary>
    /// Contains settings which apply to all file exports.
    /// </summary>
    /// <since>3.2</since>
    [ApiVersion("3.2.0")]
    public abstract class ExportSettings
    {
        #region Variable Declarations

        /// <summary>
        /// Starts empty rather than null, so a footer can be shown without a null check unless a
        /// caller assigns null.
        /// </summary>
        private string footer = string.Empty;
        /// <summary>
        /// Default features: filter settings, page titles, visualization titles and annotations are
        /// on. Descriptions, non-visible content, entire page and footer start off.
        /// </summary>
        private ExportFeatures flags = ExportFeatures.IncludeFilterSettings | ExportFeatures.IncludePageTitles | ExportFeatures.IncludeVisualizationTitles | ExportFeatures.IncludeAnnotations;
        private ExportScope scope = ExportScope.ActivePage;
        #endregion

        #region Constructor

        [DoNotUseOutsideAssembly]
        internal ExportSettings()
        {
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets whether the page print should contain information about filters.
        /// </summary>
        /// <since>3.2</since>
        public bool IncludeFilterSettings
        {
            [ApiVersion("3.2.0")]
            get { return IsFlagSet(ExportFeatures.IncludeFilterSettings); }
            [ApiVersion("3.2.0")]
            set
            {
                if (value)
                {
                    SetFlag(ExportFeatures.IncludeFilterSettings);
                }
                else
                {
                    RemoveFlag(ExportFeatures.IncludeFilterSettings);
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the page print should include non-visible visualizations.
        /// </summary>
        /// <since>3.3</since>
        public bool IncludeNonVisibleContent
        {
            [ApiVersion("3.2.0")]
            get { return IsFlagSet(ExportFeatures.IncludeNonVisibleContent); }
            [ApiVersion("3.2.0")]
            set
            {
                if (value)
                {
                    SetFlag(ExportFeatures.IncludeNonVisibleContent);
                }
                else
                {
                    RemoveFlag(ExportFeatures.IncludeNonVisibleContent);
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the page name should be included in the export document.
        /// </summary>
        /// <since>3.2</since>
        public bool IncludePageTitles
        {
            [ApiVersion("3.2.0")]
            get { return IsFlagSet(ExportFeatures.IncludePageTitles); }
            [ApiVersion("3.2.0")]
            set
            {
                if (value)
                {
                    SetFlag(ExportFeatures.IncludePageTitles);
                }
                else
                {
                    RemoveFlag(ExportFeatures.IncludePageTitles);
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the description is included in the page print.
        /// </summary>
        /// <since>3.2</since>
        public bool IncludeVisualizationDescriptions
        {
            [ApiVersion("3.2.0")]
            get { return IsFlagSet(ExportFeatures.IncludeVisualizationDescriptions); }
            [ApiVersion("3.2.0")]
            set
            {
                if (value)
                {
                    SetFlag(ExportFeatures.IncludeVisualizationDescriptions);
                }
                else
                {
                    RemoveFlag(ExportFeatures.IncludeVisualizationDescriptions);
                }
            }
        }
        /// <summary>
        /// Gets or sets whether the page print should contain a visualization title.
        /// </summary>
        /// <since>3.2</since>
        public bool IncludeVisualizationTitles
        {
            [ApiVersion("3.2.0")]
            get { return IsFlagSet(ExportFeatures.IncludeVisualizationTitles); }
            [ApiVersion("3.2.0")]
            set
            {
                if (value)
                {
                    SetFlag(ExportFeatures.IncludeVisualizationTitles);
                }
                else
                {
                    RemoveFlag(ExportFeatures.IncludeVisualizationTitles);
                }
            }
        }
        /// <summary>
        /// Gets or sets whether everything should be included in the export.
        /// This means that the whole page should be used, and floating visualizations should be included.
        /// </summary>
        /// <since>3.2</since>
        public bool UseEntirePage
        {
            [ApiVersion("3.2.0")]
            get { return IsFlagSet(ExportFeatures.UseEntirePage); }
            [ApiVersion("3.2.0")]
            set
            {
                if (value)
                {
                    SetFlag(ExportFeatures.UseEntirePage);
                }
                else
                {
                    RemoveFlag(ExportFeatures.UseEntirePage);
                }
            }
        }

        /// <summary>
        /// Gets or sets which scope the export should have.
        /// </summary>
        /// <since>3.2</since>
        public ExportScope Scope
        {
            [ApiVersion("3.2.0")]
            get { return scope; }
            [ApiVersion("3.2.0")]
            set { scope = value; }
        }
        /// <summary>
        /// Gets or sets whether the footer in the page print should be shown or not.
        /// </summary>
        /// <since>4.0</since>
        public bool IncludePageFooter
        {
            [ApiVersion("4.0.0")]
            get { return IsFlagSet(ExportFeatures.IncludePageFooter); }
            [ApiVersion("4.0.0")]
            set
            {
                if (value)
                {
                    SetFlag(ExportFeatures.IncludePageFooter);
                }
                else
                {
                    RemoveFlag(ExportFeatures.IncludePageFooter);
                }
            }
        }
        /// <summary>
        /// Gets or sets the text where in the footer that is shown.
        /// </summary>
        /// <since>4.0</since>
        public string PageFooter
        {
            [ApiVersion("4.0.0")]
            get { return footer; }
            [ApiVersion("4.0.0")]
            set { footer = value; }
        }

        /// <summary>
        /// Returns whether this settings are based on What You See tasks, and should use the visualization placements.
        /// </summary>
        /// <since>3.2</since>
        internal bool IsWysiwyg
        {
            // Only the two page scopes keep the on-screen placement of visualizations. The
            // one-page-per-visualization, active visualization and details-on-demand scopes are
            // laid out separately.
            get { return (this.Scope == ExportScope.ActivePage || this.Scope == ExportScope.AllPages); }
        }

        /// <summary>
        /// Used internally to set if you want to include annotations or not, this option is set the same for all exporting.
        /// </summary>
        internal bool IncludeAnnotations
        {
            get { return IsFlagSet(ExportFeatures.IncludeAnnotations); }
            set
            {
                if (value)
                {
                    SetFlag(ExportFeatures.IncludeAnnotations);
                }
                else
                {
                    RemoveFlag(ExportFeatures.IncludeAnnotations);
                }
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Returns whether the export of the specified scope is possible to perform with the current document.
        /// </summary>
        internal static bool IsExportPossible(ExportScope scope)
        {
            // Returns false rather than throwing when there is no application or document, so
            // callers can use this to enable or disable options.
            AnalysisApplication application = AnalysisServices.GetService<AnalysisApplication>();
            if (application == null)
            {
                return false;
            }

            Document document = application.Document;
            if (document == null)
            {
                return false;
            }

            switch (scope)
            {
                case ExportScope.ActiveVisualization:
                    return (document.ActiveVisualReference != null);
                case ExportScope.ActivePage:
                case ExportScope.ActivePageOnePagePerVisualization:
                    // A page scope needs the active page to have at least one visual. An empty
                    // page counts as nothing to export.
                    return (document.ActivePageReference != null) && (document.ActivePageReference.Visuals != null) && (document.ActivePageReference.Visuals.Count > 0);
                case ExportScope.AllPages:
                case ExportScope.AllPagesOnePagePerVisualization:
                    // True as soon as any page has a visual. If the document has no pages, or
                    // every page is empty, the result is false.
                    foreach (Page page in document.Pages)
                    {
                        if ((page.Visuals != null) && (page.Visuals.Count > 0))
                        {
                            return true;
                        }
                    }
                    return false;
                case ExportScope.DetailsOnDemand:
                    // Details on demand is only exportable while its panel exists and is visible
                    // on the active page.
                    return (document.ActivePageReference != null) && (document.ActivePageReference.DetailsOnDemandPanel != null) && document.ActivePageReference.DetailsOnDemandPanel.Visible;
                default:
                    return false;
            }
        }

        internal static string GetScopeDisplayName(ExportScope scope)
        {
            switch (scope)
            {
                case ExportScope.ActiveVisualization:
                    return Properties.Resources.ExportScopeActiveVisualization;
                case ExportScope.ActivePage:
                    return Properties.Resources.ExportScopeActivePage;
                case ExportScope.ActivePageOnePagePerVisualization:
                    return Properties.Resources.ExportScopeAllVisualizationsActivePage;
                case ExportScope.AllPages:
                    return Properties.Resources.ExportScopeAllPages;
                case ExportScope.AllPagesOnePagePerVisualization:
                    return Properties.Resources.ExportScopeAllVisualizationsAllPages;
                case ExportScope.DetailsOnDemand:
                    return Properties.Resources.ExportScopeDetailsOnDemand;
                default:
                    // Unlike the two lookups around it, an unknown scope throws here instead of
                    // returning a fallback value.
                    throw ExceptionHelper.Argument("Unknown scope '{0}'.", scope);
            }
        }

        /// <summary>
        /// Returns a set of features which are applicable to the specified export scope.
        /// </summary>
        internal static ExportFeatures GetEnabledFeatures(ExportScope scope)
        {
            // Filter settings, page titles, footer and annotations apply to every known scope. An
            // unknown scope gets None, so no feature is offered.
            ExportFeatures baseFeatures = ExportFeatures.IncludeFilterSettings | ExportFeatures.IncludePageTitles | ExportFeatures.IncludePageFooter | ExportFeatures.IncludeAnnotations;
            switch (scope)
            {
                case ExportScope.ActiveVisualization:
                case ExportScope.AllPagesOnePagePerVisualization:
                case ExportScope.ActivePageOnePagePerVisualization:
                    // Per-visualization scopes allow every feature, since each visual gets its own
                    // output page.
                    return baseFeatures | ExportFeatures.IncludeVisualizationTitles | ExportFeatures.IncludeVisualizationDescriptions | ExportFeatures.IncludeNonVisibleContent | ExportFeatures.UseEntirePage;
                case ExportScope.ActivePage:
                case ExportScope.AllPages:
                    // Page scopes keep placements, so per-visual titles, descriptions and hidden
                    // content are not offered.
                    return baseFeatures | ExportFeatures.UseEntirePage;
                case ExportScope.DetailsOnDemand:
                    return baseFeatures | ExportFeatures.IncludeVisualizationTitles | ExportFeatures.IncludeNonVisibleContent;
                default:
                    return ExportFeatures.None;
            }
        }

        internal virtual void ApplySettings(ExportSettings otherSettings)
        {
            // The whole flag set is copied, including the internal annotations flag, so this
            // replaces the current features rather than merging with them.
            flags = otherSettings.flags;
            this.Scope = otherSettings.Scope;
            this.PageFooter = otherSettings.PageFooter;
        }

        private bool IsFlagSet(ExportFeatures flag)
        {
            // For a combined mask, this is true only when every bit in it is set, not just one of
            // them.
            return (flags & flag) == flag;
        }

        private void SetFlag(ExportFeatures flag)
        {
            flags |= flag;
        }

        private void RemoveFlag(ExportFeatures flag)
        {
            flags = flags & ~flag;
        }
        #endregion
    }
}
