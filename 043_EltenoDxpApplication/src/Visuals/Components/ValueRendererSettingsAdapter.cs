/*
 * Connects a value renderer editor to one label or detail column's renderer settings. Subclasses
 * provide the current settings, the column properties and the transaction scope. The base class
 * lists the renderers and transforms the user may choose, and reads or changes the selection. A
 * transform is represented by VirtualValueRendererSettings, which wraps an inner renderer.
 * Selection properties look through that wrapper to the inner renderer, and setting a transform
 * creates the wrapper inside a transaction. Static helpers use the renderer registry and user
 * preferences to pick a preferred renderer for a data type and content type. Plot heuristics use
 * them to configure labels, details and image axis levels.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Framework.Preferences;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Trigger = Elteno.Dxp.Framework.DocumentModel.Trigger;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Concrete subclasses decide where the settings live. The members here only go through the
    /// abstract properties and the service registry.
    /// </summary>
    abstract class 
        ValueRendererSettingsAdapter
    {
        /// <summary>
        /// Current value renderer
        /// </summary>
        public abstract ValueRendererSettings ValueRenderer { get; }
        /// <summary>
        /// Properties of current column.
        /// </summary>
        public abstract DataValueProperties LabelColumnProperties { get; }
        /// <summary>
        /// Label image size
        /// </summary>
        public abstract float LabelImageSize { get; set; }
        /// <summary>
        /// Transactions for data model
        /// </summary>
        public abstract ITransactions Transactions { get; }
        /// <summary>
        /// Minimum value for label image size
        /// </summary>
        public abstract int LabelImageSizeMinimum { get; }
        /// <summary>
        /// Maximum value for label image size
        /// </summary>
        public abstract int LabelImageSizeMaximum { get; }

        /// <summary>
        /// Normal or relative scaling mode
        /// </summary>
        public abstract bool IsLabelImageSizeRelative { get; }
        /// <summary>
        /// Is link renderer hidden
        /// </summary>
        protected abstract bool HideLinkRenderer { get; }

        /// <summary>
        /// Set current value renderer
        /// </summary>
        public abstract ValueRendererSettings SetValueRenderer(TypeIdentifier rendererTypeIdentifier);

        /// <summary>
        /// Create trigger on value renderer changes
        /// </summary>
        public abstract Trigger CreateRendererSettingsChangedTrigger();

        /// <summary>
        /// Get collection of available value renderers
        /// </summary>
        public IEnumerable<TypeIdentifier> AvailableValueRenderers
        {
            // Nothing is listed when there are no column properties, or when a transform is active
            // but yields no column.
            get
            {
                DataValueProperties properties = LabelColumnProperties;
                if (properties == null)
                    yield break;

                // With a transform active, the inner renderer shows the transformed values, so the
                // choice is based on the transform's output column rather than the source column.
                if (ValueRenderer is VirtualValueRendererSettings)
                {
                    VirtualColumnProducer producer = ((VirtualValueRendererSettings) ValueRenderer).VirtualColumnProducer;
                    if (producer == null)
                        yield break;
                    DataValueProperties innerProperties = null;
                    // Only the first produced column is used; later columns are ignored.
                    foreach (VirtualColumn virtualColumn in producer.Columns)
                    {
                        innerProperties = new DataValueProperties(virtualColumn.Properties);
                        break;
                    }

                    if (innerProperties == null)
                        yield break;

                    properties = innerProperties;
                }

                    // The link renderer is dropped when the subclass hides it. All other
                    // identifiers pass through in the order GetAvailableValueRenderers yields
                    // them.
                    foreach (TypeIdentifier rendererIdentifier in GetAvailableValueRenderers(properties))
                    {
                        if (rendererIdentifier == ValueRendererTypeIdentifiers.LinkRenderer && HideLinkRenderer)
                            continue;

                        yield return rendererIdentifier;
                    }
                
            }
        }

        /// <summary>
        /// Get collection of available transforms
        /// </summary>
        public virtual IEnumerable<TypeIdentifier> AvailableTransforms
        {
            get
            {
                // A factory is offered when it needs no license or its license is enabled. The
                // order follows the registry's enumeration.
                LicenseManager licenseManager = AnalysisServices.GetService<LicenseManager>();
                VirtualColumnRegistry vcRegistry = AnalysisServices.GetService<VirtualColumnRegistry>();
                foreach (VirtualColumnProducerFactory factory in vcRegistry)
                {
                    if (factory.RequiredLicense == null || licenseManager.IsEnabled(factory.RequiredLicense))
                        yield return factory.TypeIdentifier;
                }
            }
        }

        /// <summary>
        /// Currently selected value renderer type identificator
        /// </summary>
        public TypeIdentifier SelectedValueRenderer
        {
            get
            {
                // When a transform is active, the inner renderer's type is reported, not the
                // wrapper's.
                ValueRendererSettings settings = ValueRenderer;
                if (settings is VirtualValueRendererSettings)
                    return (settings as VirtualValueRendererSettings).ValueRenderer.TypeId;

                return settings.TypeId;
            }
            set
            {
                // Replaces only the inner renderer when a transform is active, which keeps the
                // transform. Otherwise the whole renderer is replaced.
                if (ValueRenderer is VirtualValueRendererSettings)
                {
                    ((VirtualValueRendererSettings) ValueRenderer).SetValueRenderer(value);
                }
                else
                    SetValueRenderer(value);
            }
        }

        /// <summary>
        /// Selected transform type id
        /// </summary>
        public TypeIdentifier SelectedTransform
        {
            get
            {
                // Null means no transform is active, either because there is no wrapper or because
                // the wrapper has no producer.
                if (ValueRenderer is VirtualValueRendererSettings)
                {
                    VirtualValueRendererSettings settings = (VirtualValueRendererSettings) ValueRenderer;
                    if (settings.VirtualColumnProducer != null)
                        return settings.VirtualColumnProducer.TypeId;

                    return null;
                }

                return null;
            }
            set
            {
                VirtualColumnRegistry vcRegistry = AnalysisServices.GetService<VirtualColumnRegistry>();
                VirtualColumnProducerFactory factory = vcRegistry.FindFactory(value);
                // An id the registry does not know removes the transform. The renderer is reset to
                // a plain renderer of the currently shown inner type.
                if (factory == null)
                {
                    SetValueRenderer(SelectedValueRenderer);
                    return;
                }
                // Switching to the wrapper, setting the producer and adjusting the inner renderer
                // run inside one transaction.
                Transactions.ExecuteTransaction(delegate
                {
                    VirtualValueRendererSettings virtualRenderer;
                    ValueRendererSettings previousNonVirtualRenderer = null;
                    if (ValueRenderer is VirtualValueRendererSettings)
                    {
                        virtualRenderer = (VirtualValueRendererSettings) ValueRenderer;
                    }
                    else
                    {
                        // The current renderer is duplicated before SetValueRenderer replaces it,
                        // so its type can still be compared afterwards. It stays null when a
                        // wrapper already exists.
                        previousNonVirtualRenderer = ValueRenderer.Duplicate();
                        virtualRenderer =
                            (VirtualValueRendererSettings) SetValueRenderer(
                                ValueRendererTypeIdentifiers.VirtualValueRenderer);
                    }
                    virtualRenderer.SetVirtualColumnProducer(value);
                    // May swap the inner renderer to one preferred for the transform's output
                    // content type.
                    SelectValueRendererAfterTransformChange(previousNonVirtualRenderer);
                });
            }
        }

        /// <summary>
        /// Is value renderer promptable
        /// </summary>
        public bool IsSelectedSettingsPromptable
        {
            get
            {
                IPromptUserService promptService = AnalysisServices.GetService<IPromptUserService>();
                if (promptService == null)
                    return false;

                ValueRendererSettings settings = ValueRenderer;
                if (settings is VirtualValueRendererSettings)
                    settings = ((VirtualValueRendererSettings)settings).ValueRenderer;
                if (VisualTypeIdentifiers.VisualStandIn.Equals(settings.TypeId))
                    return false;
                return promptService.CanPrompt(settings.GetType());
            }
        }

        /// <summary>
        /// Is transform promptable
        /// </summary>
        public bool IsSelectedTransformSettingsPromptable
        {
            get
            {
                IPromptUserService promptService = AnalysisServices.GetService<IPromptUserService>();
                if (promptService == null)
                    return false;

                // True only when a transform with a producer is active and the service can prompt
                // for the producer's type.
                VirtualValueRendererSettings settings = ValueRenderer as VirtualValueRendererSettings;
                return settings != null && settings.VirtualColumnProducer != null && promptService.CanPrompt(settings.VirtualColumnProducer.GetType());
            }
        }

        /// <summary>
        /// Returns a duplicate <see cref="ValueRendererSettings"/> instance of the one that is preferred for the supplied data type
        /// and content type, or <see cref="ValueRendererSettings"/> for the default renderer if no suitable value renderer settings
        /// setting was found, according to the user's preferences.
        /// </summary>
        /// <param name="dataType">The <see cref="DataType"/></param>
        /// <param name="contentType">The <see cref="ContentType"/>.</param>
        /// <returns>A settings instance of the preferred value renderer.</returns>
        public static ValueRendererSettings GetPreferredValueRendererSettings(DataType dataType, string contentType)
        {
            ValueRendererFactory factory;
            // Stored preferred settings are used when present. Otherwise the matched factory
            // creates fresh default settings.
            return GetPreferredValueRendererSettings(dataType, contentType, out factory) ?? factory.CreateRendererSettings();
        }

        //Configures the label or detail renderer of a plot layer.
        [DoNotUseOutsideAssembly]
        internal static void ConfigureRendererFromHeuristics(PlotHeuristics heuristics, VisualizationData plotData, ScatterLayer plotLayer)
        {
            // The same property is read as two types. A label column takes the first branch;
            // otherwise the detail-column path is used.
            var labelColumn = heuristics.GetProperty("PlotColumn") as LabelColumn;
            var detailColumn = heuristics.GetProperty("PlotColumn") as ExpressionDetailItem.DetailColumn;
            var axisExpression = heuristics.GetProperty("Expression") as AxisExpressionParsed;
            if (axisExpression == null || (labelColumn == null && detailColumn == null))
                return;
            var expressionColumnName = axisExpression.FirstColumnNameQualified;
            DataColumn currentColumn;
            // Nothing changes unless the expression's first column exists by name in the plot's
            // data table.
            if (expressionColumnName == null || plotData.DataTableReference == null || !plotData.DataTableReference.Columns.TryGetValue(expressionColumnName.Name, out currentColumn))
                return;
            var valueRenderer = GetPreferredValueRendererSettings(currentColumn.Properties.DataType, currentColumn.Properties.ContentType);
            if (labelColumn != null)
            {
                plotLayer.LabelRendererSettings = valueRenderer;
            }
            else
            {
                var detailItem = detailColumn.Context.GetAncestor<ExpressionDetailItem>();
                // Detail items are never given the link renderer by heuristics; they get the
                // default renderer instead.
                if (valueRenderer.TypeId == ValueRendererTypeIdentifiers.LinkRenderer)
                {
                    detailItem.SetValueRenderer(ValueRendererTypeIdentifiers.DefaultRenderer);
                }
                else
                {
                    detailItem.ValueRenderer = valueRenderer;
                }
            }
        }

        //Configures the level-level renderer used by a plot's image axis.
        [DoNotUseOutsideAssembly]
        internal static void ConfigureScaleLabelRendererFromHeuristics(PlotHeuristics heuristics, VisualizationData plotData, IImageAxis imageAxis)
        {
            var plotExpression = heuristics.GetProperty("Expressions") as PlotExpressionParsed;
            if (plotExpression == null)
                return;
            foreach (var axisExp in plotExpression.AxisExpressions)
            {
                if (!axisExp.IsSimpleColumn)
                    continue;
                var expressionColumnName = axisExp.FirstColumnNameQualified;
                DataColumn currentColumn;
                // Determine whether the expression is referring to a valid column in the plot data. 
                if (expressionColumnName == null || plotData.DataTableReference == null || !plotData.DataTableReference.Columns.TryGetValue(expressionColumnName.Name, out currentColumn))
                    continue;
                var expressionName = axisExp.GetDisplayName(null, false, false, null);
                // Users can override renderer mode for axes. Don't change such settings. 
                if (imageAxis.Labels.ContainsLevelSettings(expressionName))
                    continue;
                var valueRenderer = GetPreferredValueRendererSettings(currentColumn.DataType, currentColumn.Properties.ContentType);
                // Each simple column level is keyed by its display name and gets the preferred
                // renderer's type id.
                imageAxis.Labels.SetLevelSettings(expressionName, valueRenderer.TypeId, 60.0f);
            }
        }

        /// <summary>
        /// An adjustment here of the default renderer
        /// </summary>
        internal void SelectValueRendererAfterTransformChange(ValueRendererSettings previousRenderer)
        {
            // Only applies when a transform wrapper is active.
            VirtualValueRendererSettings virtualRendererSettings = ValueRenderer as VirtualValueRendererSettings;
            if (virtualRendererSettings == null)
                return;

            string contentType = string.Empty;
            DataType dataType = null;
            
            // examine the type inside virtual column producer.
            // if content type is from date time, we want a date time renderer selected
            foreach (VirtualColumn virtualColumn in virtualRendererSettings.VirtualColumnProducer.Columns)
            {
                contentType = virtualColumn.ContentType;
                dataType = virtualColumn.DataType;
                break;
            }
            
            // Without a content type the inner renderer is left as it is.
            if (string.IsNullOrEmpty(contentType))
                return;

            // Right after a transform is added, the comparison uses the renderer that was
            // replaced. Otherwise it uses the wrapper's current inner renderer.
            TypeIdentifier previousId = previousRenderer != null ? previousRenderer.TypeId : virtualRendererSettings.ValueRenderer.TypeId;

            Elteno.Dxp.Application.Extension.ValueRendererFactory factory;
            ValueRendererSettings preferredSettings = GetPreferredValueRendererSettings(dataType, contentType, out factory);
            // The inner renderer is replaced only when the preferred factory differs. Example: if
            // the previous renderer's id equals the preferred factory's id, nothing changes. If
            // the ids differ, the stored preferred settings are used, or fresh settings when none
            // are stored.
            if (previousId != factory.TypeId)
                virtualRendererSettings.ValueRenderer = preferredSettings ?? factory.CreateRendererSettings();
        }

        private static ValueRendererSettings GetPreferredValueRendererSettings(DataType dataType, string contentType, out ValueRendererFactory factory)
        {
            var properties = new DataValueProperties(contentType, dataType);
            PreferenceManager preferenceManager = AnalysisServices.GetService<PreferenceManager>();
            ValueRendererRegistry valueRendererRegistry = AnalysisServices.GetService<ValueRendererRegistry>();
            ValueRendererSettings settings;
            // The settings may be null when no preference is stored; callers fall back to
            // factory.CreateRendererSettings. The factory itself is used without a null check.
            factory = valueRendererRegistry.FindFactory(properties, preferenceManager, out settings);
            return settings;
        }

        /// <summary>
        /// Get available value renderers for given data properties
        /// </summary>
        private IEnumerable<TypeIdentifier> GetAvailableValueRenderers(DataValueProperties properties)
        {
            // Collects the yielded factories so the current selection can be checked against them
            // at the end.
            List<ValueRendererFactory> licensedFactories = new List<ValueRendererFactory>();
            if (properties != null)
            {
                ValueRendererRegistry registry = AnalysisServices.GetService<ValueRendererRegistry>();
                List<DataValueProperties> props = new List<DataValueProperties>{properties};
                var factories = registry.FindFactories(props, AnalysisServices.CurrentServiceProvider);
                LicenseManager licenseManager = AnalysisServices.GetService<LicenseManager>();
                foreach (ValueRendererFactory factory in factories)
                {
                    if (factory.IsLicensed(licenseManager))
                    {
                        licensedFactories.Add(factory);
                        yield return factory.TypeId;
                    }
                }
            }            
            // The current selection is added last when it is not among the licensed matches. This
            // keeps it in the list even when the column's type would not offer it, and also when
            // the properties are null.
            if (!licensedFactories.Exists(factory => factory.TypeId == SelectedValueRenderer))
                yield return SelectedValueRenderer;
        }
    }
}
