using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using Elteno.Dxp.Application.Visuals.ValueRenderers;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Application.Extension;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Data.VirtualColumns;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals {

    [Serializable]
    [ImmutableAttribute, PersistenceVersion(11)]
    [DoNotUseOutsideAssembly]
    internal class ScaleDockAssignment : ISerializable {

        /// <summary>
        /// The mapping is kept exactly as passed in and is not copied.
        /// </summary>
        public ScaleDockAssignment(ImmutableDictionary<CategoryKey, ScaleDock> mapping) {
            this.mapping = mapping;
        }

        private ScaleDockAssignment (SerializationInfo info, StreamingContext context) {
            // Reads the same "Mapping" key that GetObjectData writes, so the key and type must
            // stay the same on both sides.
            mapping = (ImmutableDictionary<CategoryKey, ScaleDock>) info.GetValue("Mapping", typeof(ImmutableDictionary<CategoryKey, ScaleDock>));
        }

        public ImmutableDictionary<CategoryKey, ScaleDock> Mapping {
            get { return this.mapping; }
        }

        private readonly ImmutableDictionary<CategoryKey, ScaleDock> mapping;

        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("Mapping", this.mapping, typeof(ImmutableDictionary<CategoryKey, ScaleDock>));
        }
    }

    /// <summary>
    /// A class holding information for sizes and renderers for the axis columns.
    /// </summary>
    [PersistenceVersion(13), ApiVersion("6.0.0")]
    [Serializable]
    public sealed class ScaleLabels : DocumentNode {

        #region Symbolic names

        /// <summary>
        /// Provides symbolic names for the properties on this class.
        /// </summary>
        [ApiVersion("6.0.0")]
        public abstract class PropertyNames : DocumentNode.PropertyNames {

            /// <summary>
            /// Protected default constructor to disallow inheritance by outside parties.
            /// </summary>
            protected PropertyNames() {
            }

            /// <summary>
            /// The name of the <see cref="Items"/> property.
            /// </summary>
            [ApiVersion("6.0.0")]
            public static readonly PropertyName Items = CreatePropertyName("Items");
        }

        #endregion

        /// <summary>
        /// The root value is a level settings object with an empty display name. The indexer falls
        /// back to it for names that have no entry of their own.
        /// </summary>
        internal ScaleLabels() {
            CreateProperty(PropertyNames.Items, out this.dictionary);
            IndexedProperty<ScaleLabelsLevelSettings>.SetRootValue(new ScaleLabelsLevelSettings(string.Empty), this.dictionary);
        }

        private ScaleLabels(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            DeserializeProperty<CategoryKey, ScaleLabelsLevelSettings>(info, context, PropertyNames.Items, out this.dictionary);
        }

        readonly UndoableDictionary<CategoryKey, ScaleLabelsLevelSettings> dictionary;

        /// <summary>
        /// Gets the default value for this settings.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal ScaleLabelsLevelSettings DefaultValue { get { return IndexedProperty<ScaleLabelsLevelSettings>.GetRootValue(dictionary); } }

        #region API

        /// <summary>
        /// Gets the level settings for the specified expression display name, or an empty settings object if there are not specific settings for the expression.
        /// </summary>
        /// <param name="expressionDisplayName">The display name of the axis expression corresponding to the level.</param>
        /// <seealso cref="ScaleLabels.PropertyNames.Items"/>
        [ApiVersion("6.0.0")]
        public ScaleLabelsLevelSettings this[string expressionDisplayName] {
            // For a name with no entry, this returns the shared root default object, not a new
            // one.
            [ApiVersion("6.0.0")]
            get { return IndexedProperty<ScaleLabelsLevelSettings>.GetValue(dictionary, expressionDisplayName); }
            // Stores the value under the given name, which replaces any entry already there.
            internal set { IndexedProperty<ScaleLabelsLevelSettings>.SetValue(value, dictionary, expressionDisplayName); }
        }

        /// <summary>
        /// Clears the property so that it no longer contains any values.
        /// </summary>
        [ApiVersion("6.0.0")]
        public void ClearLevelSettings() {
            IndexedProperty<ScaleLabelsLevelSettings>.Clear(dictionary);
        }

        /// <summary>
        /// Removes the list level settings for the specified <paramref name="expressionDisplayName"/>.
        /// </summary>
        /// <param name="expressionDisplayName">The display name of the axis expression that identifies the level to remove the level settings for.</param>
        [ApiVersion("6.0.0")]
        public void RemoveLevelSettings(string expressionDisplayName) {
            // Removes only this name's entry, after which the indexer returns the root default for
            // it.
            IndexedProperty<ScaleLabelsLevelSettings>.ClearValue(dictionary, expressionDisplayName);
        }

        /// <summary>
        /// Determines whether level settings are defined for the given <paramref name="expressionDisplayName"/> or not.
        /// </summary>
        /// <param name="expressionDisplayName">The display name of the axis expression that identifies the level for which to determine whether level settings is defined or not.</param>
        /// <seealso cref="SetLevelSettings(string, TypeIdentifier)"/>
        [ApiVersion("6.0.0")]
        public bool ContainsLevelSettings(string expressionDisplayName) {
            return IndexedProperty<ScaleLabelsLevelSettings>.Contains(dictionary, expressionDisplayName);
        }

        /// <summary>
        /// Converts the settings for a level in this hierarchy to the given type of renderer.
        /// </summary>
        /// <remarks>
        /// This causes the settings for the specified level to be overwritten with a new ValueRendererSettings object for the specified type.
        /// Thus, any settings that was previously in place is lost.
        /// </remarks>
        /// <param name="expressionDisplayName">The display name expression that identifies the level to convert.</param>
        /// <param name="typeId">The type of the value renderer settings to convert to.</param>
        /// <seealso cref="ValueRendererTypeIdentifiers"/>
        [ApiVersion("6.0.0")]
        public void SetLevelSettings(string expressionDisplayName, TypeIdentifier typeId) {
            SetLevelSettings(expressionDisplayName, typeId, ScaleLabelsLevelSettings.DefaultImageSize);
        }

        internal ValueRendererSettings SetLevelSettings(string expressionDisplayName, TypeIdentifier typeId, float size) {
            Robustness.ValidateArgumentNotNull("typeId", typeId);
            // Adds an entry for this name first, so the lookup just below returns settings that
            // belong to this level and not the shared root default. Any renderer settings already
            // stored for the level are replaced further down; only the entry object is kept.
            if (!this.ContainsLevelSettings(expressionDisplayName)) {
                this[expressionDisplayName] = new ScaleLabelsLevelSettings(expressionDisplayName);
            }
            ScaleLabelsLevelSettings settings = this[expressionDisplayName];
            // The virtual renderer is built here directly and never looked up in the registry.
            // Every other type must have a registered factory, otherwise the argument check fails.
            if (typeId == ValueRendererTypeIdentifiers.VirtualValueRenderer) {
                settings.RendererSettings = new VirtualValueRendererSettings();
            } else {
                ValueRendererFactory factory = Context.GetService<ValueRendererRegistry>().FindFactory(typeId);
                Robustness.ValidateArgumentSatisfiesCondition(factory != null, "typeId", "No registered ValueRendererFactory with type identifier '{0}'.", typeId);
                settings.RendererSettings = factory.CreateRendererSettings();
            }
            // The size goes through the range check in the Size setter, so sizes outside 1 to 1600
            // throw. That check runs after the renderer settings have already been replaced.
            settings.Size = size;
            return settings.RendererSettings;
        }

        /// <summary>
        /// Returns null when the axis has an error, when its type-checked expression is
        /// unavailable, or when the column's table cannot be found. Expressions that are not a
        /// simple column only get their data type, with an empty name.
        /// </summary>
        internal DataValueProperties DataValueProperties(int axisExpressionIndex) {
            Axis axis = Context.GetAncestor<Axis>();
            if (axis.ErrorMessage != null) {
                return null;
            }
            PlotExpressionTypeChecked parsed;
            if (!axis.PlotExpressionTypeChecked.TryGetExpression(out parsed)) {
                return null;
            }
            // The index must be a valid position in the type-checked axis expressions. The same
            // index is then used on the parsed expressions below, so both lists have to line up
            // level for level.
            AxisExpressionTypeChecked axisExpression = parsed.AxisExpressions[axisExpressionIndex];
            if (!axisExpression.IsSimpleColumn) {
                return new DataValueProperties(string.Empty, axisExpression.DataType);
            }
            QualifiedName columnName = axis.PlotExpression.AxisExpressions[axisExpressionIndex].FirstColumnNameQualified;
            DataManager dataManager = axis.Context.GetService<DataManager>();
            DataTable table;
            // A column name that names its table is looked up in the data manager. Without a table
            // name, the visualization's own data table is used.
            if (columnName.HasTableName) {
                table = dataManager.Tables[columnName.TableName];
            } else {
                table = axis.Context.GetService<VisualizationData>().DataTableReference;
            }
            if (table == null) {
                return null;
            }
            return new DataValueProperties(table.Columns[columnName.Name].Properties);
        }

        /// <summary>
        /// Collects only the entries stored in the dictionary, which leaves out the root default
        /// value. Entries whose renderer is the default renderer are skipped.
        /// </summary>
        internal List<ValueRendererSettings> AllNonDefaultValueRenderers() {
            List<ValueRendererSettings> list = new List<ValueRendererSettings>();
            foreach (KeyValuePair<CategoryKey, ScaleLabelsLevelSettings> entry in this.dictionary) {
                if (entry.Value.RendererSettings.TypeId != ValueRendererTypeIdentifiers.DefaultRenderer) {
                    list.Add(entry.Value.RendererSettings);
                }
            }
            return list;
        }
        #endregion

        #region DocumentNode implementation

        /// <summary>
        /// Gets the persistable data for serialization.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> object with the information to serialize.</param>
        /// <param name="context">A <see cref="StreamingContext"/> object containing the source and destination of the serialized stream.</param>
        /// <exception cref="ArgumentNullException"><paramref name="info"/> is <c>null</c>.</exception>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, this.dictionary);
        }

        #endregion
    }

    /// <summary>
    /// A class holding information that defines the size and renderer for a specific axis.
    /// </summary>
    [PersistenceVersion(13), ApiVersion("6.0.0")]
    [Serializable]
    public sealed class ScaleLabelsLevelSettings : DocumentNode, IRowValueProvider {

        #region Symbolic names

        /// <summary>
        /// Provides symbolic names for the properties on this class.
        /// </summary>
        [ApiVersion("6.0.0")]
        public abstract class PropertyNames : DocumentNode.PropertyNames {

            /// <summary>
            /// Protected default constructor to disallow inheritance by outside parties.
            /// </summary>
            protected PropertyNames() {
            }

            /// <summary>
            /// The name of the <see cref="Size"/> property.
            /// </summary>
            [ApiVersion("6.0.0")]
            public static readonly PropertyName Size = CreatePropertyName("Size");

            /// <summary>
            /// The name of the <see cref="RendererSettings"/> property.
            /// </summary>
            [ApiVersion("6.0.0")]
            public static readonly PropertyName RendererSettings = CreatePropertyName("RendererSettings");
        }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames {

            protected PrivatePropertyNames() {
            }

            public static readonly PropertyName DisplayName = CreatePropertyName("DisplayName");
        }

        #endregion

        internal const float DefaultImageSize = 60f;

        private readonly UndoableProperty<float> size;

        private readonly UndoableProperty<ValueRendererSettings> rendererSettings;

        private readonly string expressionDisplayName;

        internal ScaleLabelsLevelSettings(string expressionDisplayName) {
            // The display name is read-only after construction. It is the key used to find the
            // matching axis level.
            CreateReadOnlyProperty(PrivatePropertyNames.DisplayName, expressionDisplayName, out this.expressionDisplayName);
            CreateProperty(PropertyNames.Size, out this.size, DefaultImageSize);

            // A new level starts out with the default renderer's settings and a size of
            // DefaultImageSize.
            CreateProperty(PropertyNames.RendererSettings, out this.rendererSettings, new DefaultValueRendererFactory().CreateRendererSettings());
        }

        internal ScaleLabelsLevelSettings(SerializationInfo info, StreamingContext context) : base(info, context) {
            DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.DisplayName, out this.expressionDisplayName);
            DeserializeProperty(info, context, PropertyNames.Size, out this.size);
            DeserializeProperty(info, context, PropertyNames.RendererSettings, out this.rendererSettings);
        }


        #region API

        /// <summary>
        /// Gets or sets the size of the scale labels in the visualization.
        /// </summary>
        /// <seealso cref="ScaleLabels.PropertyNames.Items"/>
        public float Size {
            [ApiVersion("6.0.0")]
            get { return size.Value; }
            [ApiVersion("6.0.0")]
            set {
                // Accepts sizes from 1 to 1600; any other value throws before the stored size
                // changes.
                Robustness.ValidateArgumentRange("value", 1, 1600, value);
                size.Value = value;
            }
        }

        /// <summary>
        /// Gets settings for the renderer to use for displaying a value for this scale label.
        /// </summary>
        /// <seealso cref="ScaleLabels.PropertyNames.Items"/>
        public ValueRendererSettings RendererSettings {
            // Returns the renderer settings object itself, so callers that change it change what
            // this level stores and what gets persisted with the document.
            [ApiVersion("6.0.0")]
            get { return rendererSettings.Value; }
            internal set { rendererSettings.Value = value; }
        }

        #endregion

        #region IRowValueProvider

        /// <summary>
        /// ExternalName and ExternalId are read only when the column properties report that they
        /// exist, and they stay null otherwise. The signature pairs the stored display name with
        /// the data type of the column that display name currently resolves to.
        /// </summary>
        DataColumnSignature IRowValueProvider.DataColumnSignature {
            get {
                IDataColumn column = DataColumn;
                if (column == null) {
                    return null;
                }
                string externalName = null;
                if (column.Properties.PropertyExists("ExternalName"))
                {
                    externalName = column.Properties.ExternalName;
                }

                string externalId = null;
                if (column.Properties.PropertyExists("ExternalId"))
                {
                    externalId = column.Properties.ExternalId;
                }
                
                return new DataColumnSignature(this.DisplayName, externalName, externalId, column.Properties.DataType);
            }
        }
        internal string DisplayName {
            get { return expressionDisplayName; }
        }

        /// <summary>
        /// Returns null when the plot has no view, when the view has no hierarchy for this axis, or
        /// when no axis expression matches the stored display name. Callers must be ready for every
        /// one of these cases.
        /// </summary>
        internal IDataColumn DataColumn {
            get {
                Axis axis = this.Context.GetAncestor<Axis>();
                PlotDataModel model = axis.Context.GetService<PlotDataModel>();
                if (model.View == null) {
                    return null;
                } else if (!model.View.ContainsHierarchy(axis.Name)) {
                    return null;
                } else {
                    DataView2 view = model.View.GetHierarchyTable(axis.Name);
                    int level;
                    IImageAxis imageAxis = axis as IImageAxis;
                    // The "as" cast gives null when the axis does not implement IImageAxis, and
                    // TryFindLevelFromDisplayName reads from its argument without checking for
                    // null.
                    if (TryFindLevelFromDisplayName(imageAxis, out level)) {
                        return view.GetColumn(level);
                    } else {
                        return null;
                    }
                }
            }
        }

        DataValue IRowValueProvider.GetValue(int index) {
            // Goes through the DataColumn property on every call, so each single row read finds
            // the column again. DataColumn can also be null, in which case null is returned.
            IDataColumn column = DataColumn;
            if (column == null) {
                return null;
            }
            return column.RowValues.GetValue_POOR_PERFORMANCE(index);
        }

        Trigger IRowValueProvider.GetValuesChangedTrigger() {
            return this.Context.GetAncestor<Axis>().Context.GetService<PlotDataModel>().ValuesTrigger;
        }

        #endregion

        #region Service Providers

        /// <summary>
        /// Each request creates a new virtual column input provider bound to this level.
        /// </summary>
        protected override object GetService(Type serviceType) {
            if (serviceType == typeof(IVirtualColumnInputProvider)) {
                return new ScaleLabelsVirtualColumnInputProvider(this);
            }
            return base.GetService(serviceType);
        }

        #endregion

        /// <summary>
        /// The level is the position of the first axis expression whose display name, rendered with
        /// these fixed arguments, equals the stored name. With expressions "A", "B", "C" and a
        /// stored name of "B", the level is 1. When no expression matches, the result is false and
        /// the level has no meaning.
        /// </summary>
        private bool TryFindLevelFromDisplayName(IImageAxis imageAxis, out int level) {
            level = 0;
            foreach (AxisExpressionParsed axisExpression in imageAxis.PlotExpression.AxisExpressions) {
                string tmpName = axisExpression.GetDisplayName(null, false, false, null);
                if (tmpName == this.DisplayName) {
                    return true;
                }
                level++;
            }
            return false;
        }

        #region DocumentNode implementation

        /// <summary>
        /// Gets the persistable data for serialization.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> object with the information to serialize.</param>
        /// <param name="context">A <see cref="StreamingContext"/> object containing the source and destination of the serialized stream.</param>
        /// <exception cref="ArgumentNullException"><paramref name="info"/> is <c>null</c>.</exception>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            // The write order follows the order of reads in the deserializing constructor.
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.DisplayName, expressionDisplayName);
            SerializeProperty(info, context, size);
            SerializeProperty(info, context, rendererSettings);

        }

        #endregion
    }
}
