/*
 * Links an on-demand parameter to a named data function input argument so the parameter's value
 * can be recomputed from that argument's current state. The abstract base holds the parameter and
 * declares UpdateValue, which each subclass implements against a DataFunctionInputCollectionImpl.
 * The expression variant rebuilds a value from the argument's current selections. The property
 * variant rebuilds one when the referenced property's name, table or column differs from the
 * stored value, and the range variant calls two nested references and combines their results. Each
 * class's serialization constructor and GetObjectData must read and write the same property names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data.OnDemand
{
    /// <summary>
    /// Points to an actual function argument supplying a value to a DataOnDemandParameter in realtime.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    [DoNotUseOutsideAssembly]
    internal abstract class DataOnDemandFunctionInputReference : DocumentNode
    {
        /// <summary>
        /// Keys for this node's document properties; subclasses derive their public PropertyNames
        /// from this class so the "Parameter" key is shared by every variant.
        /// </summary>
        public abstract class PropertyNames : DocumentNode.PropertyNames
        {
            protected PropertyNames() { }

            public static readonly PropertyName Parameter = CreatePropertyName("Parameter");
        }

        /// <summary>
        /// Assigned once through CreateReadOnlyProperty or DeserializeReadOnlyProperty, depending
        /// on which constructor runs.
        /// </summary>
        private readonly DataOnDemandParameter parameter;

        #region Constructors

        /// <summary>
        /// Registers the parameter as a read-only document property; subclasses validate it only
        /// after this base call has run.
        /// </summary>
        protected DataOnDemandFunctionInputReference(DataOnDemandParameter parameter)
        {
            CreateReadOnlyProperty(DataOnDemandFunctionInputReference.PropertyNames.Parameter, parameter, out this.parameter);
        }

        /// <summary>
        /// Reads the parameter back under the same "Parameter" key that GetObjectData writes, so
        /// renaming that key would break loading of saved documents.
        /// </summary>
        protected DataOnDemandFunctionInputReference(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, DataOnDemandFunctionInputReference.PropertyNames.Parameter, out parameter);
        }

        #endregion

        public DataOnDemandParameter Parameter => parameter;

        /// <summary>
        /// Gets the latest values based on the current values in the function input arguments.
        /// </summary>
        public abstract DataOnDemandParameterValue UpdateValue(DataFunctionInputCollectionImpl inputCollection);

        #region Persistence

        /// <summary>
        /// Writes base node state first and then the parameter; each subclass calls this before
        /// writing its own fields.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, DataOnDemandFunctionInputReference.PropertyNames.Parameter, parameter);
        }

        #endregion
    }

    /// <summary>
    /// Bundles the table name, model, refresh mode and transformations; the private setters mean
    /// only the constructor assigns them, and the transformations list is stored as the reference
    /// that was passed in.
    /// </summary>
    internal sealed class DataOnDemandImportContext
    {
        public DataOnDemandImportContext(string dataTableName, DataOnDemand model, DataTableRefreshMode refreshMode, IList<DataTransformation> transformations)
        {
            DataTableName = dataTableName;
            Model = model;
            RefreshMode = refreshMode;
            Transformations = transformations;
        }

        public string DataTableName
        {
            get;
            private set;
        }

        public DataOnDemand Model
        {
            get;
            private set;
        }

        public DataTableRefreshMode RefreshMode
        {
            get;
            private set;
        }

        public IList<DataTransformation> Transformations
        {
            get;
            private set;
        }
    }

    /// <summary>
    /// Persistence version 42 added the TableReference field, so files saved before that lack it
    /// and take the legacy branch of the deserialization constructor.
    /// </summary>
    [Serializable]
    [PersistenceVersion(42, 0)]
    [PersistenceCompatibilityFieldAdded(42, 0, nameof(TableReference), typeof(DataTable))]
    [DoNotUseOutsideAssembly]
    internal sealed class DataOnDemandFunctionInputReferenceExpression : DataOnDemandFunctionInputReference
    {
        public new abstract class PropertyNames : DataOnDemandFunctionInputReference.PropertyNames { }

        /// <summary>
        /// Keys for this subclass's own fields, kept private so they do not appear in the public
        /// PropertyNames.
        /// </summary>
        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Value = CreatePropertyName("Value");
            public static readonly PropertyName FunctionArgument = CreatePropertyName("FunctionArgument");
            public static readonly PropertyName Expression = CreatePropertyName("Expression");
            public static readonly PropertyName TableReference = CreatePropertyName("TableReference");
        }

        private readonly DataOnDemandParameterExpressionValue value;
        private readonly string functionArgument;
        /// <summary>
        /// Unlike the other fields, this is a settable undoable property, so ResolveCompatibility
        /// can fill it in after a legacy document loads.
        /// </summary>
        private readonly UndoableCrossReferenceProperty<DataTable> tableReference;
        /// <summary>
        /// Expression bound to the table; its InputExpression is what UpdateValue places in each
        /// rebuilt value.
        /// </summary>
        private readonly ManagedExpression expression;

        #region Constructors

        /// <summary>
        /// tableRef is not validated; it goes both into the cross reference and into the
        /// ManagedExpression, so both start out pointing at the same table.
        /// </summary>
        public DataOnDemandFunctionInputReferenceExpression(DataOnDemandParameter parameter, DataOnDemandParameterExpressionValue value, string functionArgument, DataTable tableRef) : base(parameter)
        {
            Robustness.ValidateArgumentNotNull("parameter", parameter);
            Robustness.ValidateArgumentNotNull("value", value);
            Robustness.ValidateArgumentNotNullOrEmptyString("functionArgument", functionArgument);

            CreateReadOnlyProperty(DataOnDemandFunctionInputReferenceExpression.PrivatePropertyNames.Value, value, out this.value);
            CreateReadOnlyProperty(DataOnDemandFunctionInputReferenceExpression.PrivatePropertyNames.FunctionArgument, functionArgument, out this.functionArgument);
            CreateProperty(DataOnDemandFunctionInputReferenceExpression.PrivatePropertyNames.TableReference, out tableReference, tableRef);
            CreateReadOnlyProperty(DataOnDemandFunctionInputReferenceExpression.PrivatePropertyNames.Expression, new ManagedExpression(value.Expression, tableRef), out expression);
        }

        /// <summary>
        /// Value, FunctionArgument and Expression are always read; TableReference is read only when
        /// the stored version is at least 42.
        /// </summary>
        private DataOnDemandFunctionInputReferenceExpression(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, DataOnDemandFunctionInputReferenceExpression.PrivatePropertyNames.Value, out value);
            DeserializeReadOnlyProperty(info, context, DataOnDemandFunctionInputReferenceExpression.PrivatePropertyNames.FunctionArgument, out functionArgument);
            DeserializeReadOnlyProperty(info, context, DataOnDemandFunctionInputReferenceExpression.PrivatePropertyNames.Expression, out expression);

            // For example, a node persisted at version 6.0 fails this check and gets a null table
            // reference plus a compatibility flag.
            if (GetPersistedVersion(info, context, typeof(DataOnDemandFunctionInputReferenceExpression)).GreaterThanOrEqual(42, 0))
            {
                DeserializeProperty(info, context, DataOnDemandFunctionInputReferenceExpression.PrivatePropertyNames.TableReference, out tableReference);
            }
            else
            {
                // Legacy file. Compatibility.ResolveCompatibility will be called after document load completes.
                CreateProperty(DataOnDemandFunctionInputReferenceExpression.PrivatePropertyNames.TableReference, out tableReference, null);
                // Flags this node so that ResolveCompatibility, which runs after document load,
                // copies the table from the managed expression.
                AddCompatibilityItem(context, "NoTableRef", true);
            }
        }

        /// <summary>
        /// Calls the base implementation first, then acts only on nodes flagged "NoTableRef",
        /// setting the table reference to the expression's table so legacy nodes end up consistent
        /// with newly constructed ones.
        /// </summary>
        internal override void ResolveCompatibility(CompatibilityItemCollection compatibilityItems, CompatibilityCallbackCollection compatibilityCallbacks)
        {
            base.ResolveCompatibility(compatibilityItems, compatibilityCallbacks);

            if (compatibilityItems.Get(this, "NoTableRef") != null)
            {
                tableReference.Value = expression.TableReference;
            }
        }

        #endregion

        #region Properties

        /// <summary>
        /// May be null for a legacy node until ResolveCompatibility has run, or when it was
        /// constructed with a null table.
        /// </summary>
        public DataTable TableReference => tableReference.Value;

        #endregion

        #region Search

        /// <summary>
        /// Updates the Parameter based on the selection evaluation in the given function input collection.
        /// </summary>
        public override DataOnDemandParameterValue UpdateValue(DataFunctionInputCollectionImpl inputCollection)
        {
            Robustness.ValidateArgumentNotNull("inputCollection", inputCollection);

            // When the argument is absent from the collection, the stored value is returned
            // unchanged.
            if (inputCollection.TryGetValue(functionArgument, out DataFunctionInputImpl functionInput))
            {
                // The direct cast assumes the named argument is an expression input; any other
                // input type throws InvalidCastException.
                DataFunctionInputExpressionImpl functionInputExpression = (DataFunctionInputExpressionImpl)functionInput;
                // Builds a fresh value on every call from the managed expression and the current
                // selection names, copying the remaining four settings from the stored value. The
                // readonly stored value is never replaced, so each call starts again from the
                // original settings.
                return new DataOnDemandParameterExpressionValue(expression.InputExpression, GetCurrentSelectionNames(functionInputExpression),
                    value.IncludeActiveFiltering, value.RowCountLimit, value.IncludeNull, value.DistinctValues);
            }
            return value;
        }

        #endregion

        #region Persistence

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, DataOnDemandFunctionInputReferenceExpression.PrivatePropertyNames.Value, value);
            SerializeReadOnlyProperty(info, context, DataOnDemandFunctionInputReferenceExpression.PrivatePropertyNames.FunctionArgument, functionArgument);
            SerializeReadOnlyProperty(info, context, DataOnDemandFunctionInputReferenceExpression.PrivatePropertyNames.Expression, expression);
            // The table reference is written only when saving at version 42 or later; an older
            // target omits it, and reading such a file back takes the legacy path.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(42, 0))
            {
                // SerializeProperty takes the property object itself, which carries its own name.
                SerializeProperty(info, context, tableReference);
            }
        }

        /// <summary>
        /// Collects the names of non-null selections, keeping duplicates; when
        /// IncludeActiveFiltering is set, DataFilteringSelection instances are skipped. Example:
        /// selections {S, F, null}, where F is a filtering selection, give ["S"] with the flag set
        /// and ["S", "F"] without it.
        /// </summary>
        private ICollection<string> GetCurrentSelectionNames(DataFunctionInputExpressionImpl functionInput)
        {
            List<string> selectionNames = new List<string>();
            foreach (DataSelection selection in functionInput.Selections)
            {
                if (selection != null && (!value.IncludeActiveFiltering || (!(selection is DataFilteringSelection))))
                {
                    selectionNames.Add(selection.Name);
                }
            }
            return selectionNames;
        }

        #endregion
    }

    [Serializable]
    [PersistenceVersion(6, 0)]
    [DoNotUseOutsideAssembly]
    internal sealed class DataOnDemandFunctionInputReferenceProperty : DataOnDemandFunctionInputReference
    {
        public new abstract class PropertyNames : DataOnDemandFunctionInputReference.PropertyNames { }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName Value = CreatePropertyName("Value");
            public static readonly PropertyName FunctionArgument = CreatePropertyName("FunctionArgument");
        }

        private readonly DataOnDemandParameterPropertyValue value;
        private readonly string functionArgument;

        #region Constructors

        /// <summary>
        /// Constructor arguments are checked after the base constructor has already stored the
        /// parameter.
        /// </summary>
        public DataOnDemandFunctionInputReferenceProperty(DataOnDemandParameter parameter, DataOnDemandParameterPropertyValue value, string functionArgument) : base(parameter)
        {
            Robustness.ValidateArgumentNotNull("parameter", parameter);
            Robustness.ValidateArgumentNotNull("value", value);
            Robustness.ValidateArgumentNotNullOrEmptyString("functionArgument", functionArgument);

            CreateReadOnlyProperty(DataOnDemandFunctionInputReferenceProperty.PrivatePropertyNames.Value, value, out this.value);
            CreateReadOnlyProperty(DataOnDemandFunctionInputReferenceProperty.PrivatePropertyNames.FunctionArgument, functionArgument, out this.functionArgument);
        }

        private DataOnDemandFunctionInputReferenceProperty(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeReadOnlyProperty(info, context, DataOnDemandFunctionInputReferenceProperty.PrivatePropertyNames.Value, out value);
            DeserializeReadOnlyProperty(info, context, DataOnDemandFunctionInputReferenceProperty.PrivatePropertyNames.FunctionArgument, out functionArgument);
        }

        #endregion

        #region Search

        /// <summary>
        /// Updates the Parameter based on the selection evaluation in the given function input collection.
        /// </summary>
        public override DataOnDemandParameterValue UpdateValue(DataFunctionInputCollectionImpl inputCollection)
        {
            Robustness.ValidateArgumentNotNull("inputCollection", inputCollection);

            // A missing argument leaves the stored value as the result.
            if (inputCollection.TryGetValue(functionArgument, out DataFunctionInputImpl functionInput))
            {
                // The direct cast assumes a property input; any other input type throws
                // InvalidCastException.
                DataFunctionInputPropertyImpl functionInputProperty = (DataFunctionInputPropertyImpl)functionInput;
                // If the property reference is invalid, no new value is built and the stored value
                // is returned.
                if (functionInputProperty.PropertyReference.IsValid)
                {
                    ManagedDataProperty property = functionInputProperty.PropertyReference.ManagedDataProperty;
                    string propertyName = property.Metadata.Name;
                    DataPropertyClass propertyClass = property.DataPropertyClass;
                    // The current table and column names are null for property classes where they
                    // do not apply, as the two helpers below show.
                    string currentTableName = GetCurrentTableName(property);
                    string currentColumnName = GetCurrentColumnName(property);
                    // A null current name never counts as a change, while the property name is
                    // always compared. Example: a column property whose column was renamed from
                    // "A" to "B", with the same property and table names, yields a new value
                    // carrying "B".
                    if (propertyName != value.PropertyName || (currentTableName != null && currentTableName != value.TableName) || (currentColumnName != null && currentColumnName != value.ColumnName))
                    {
                        // IncludeNull and DistinctValues are carried over from the stored value;
                        // the other fields come from the live property.
                        return new DataOnDemandParameterPropertyValue(propertyName, propertyClass, currentTableName, currentColumnName, value.IncludeNull, value.DistinctValues);
                    }
                }
            }
            return value;
        }

        #endregion

        #region Persistence

        /// <summary>
        /// Field names here must match those read by the private deserialization constructor.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeReadOnlyProperty(info, context, DataOnDemandFunctionInputReferenceProperty.PrivatePropertyNames.Value, value);
            SerializeReadOnlyProperty(info, context, DataOnDemandFunctionInputReferenceProperty.PrivatePropertyNames.FunctionArgument, functionArgument);
        }

        /// <summary>
        /// Table and column properties both report their owning table's name; every other class
        /// yields null.
        /// </summary>
        private static string GetCurrentTableName(ManagedDataProperty property)
        {
            switch (property.DataPropertyClass)
            {
                case DataPropertyClass.Table:
                case DataPropertyClass.Column:
                    return property.GetOwningDataTable().Name;
                default:
                    return null;
            }
        }

        /// <summary>
        /// Only column properties have a column name; for every other class this returns null,
        /// which UpdateValue treats as "no change".
        /// </summary>
        private static string GetCurrentColumnName(ManagedDataProperty property)
        {
            if (property.DataPropertyClass == DataPropertyClass.Column)
            {
                return property.GetOwningDataColumn().Name;
            }
            return null;
        }

        #endregion
    }

    /// <summary>
    /// Combines two nested references into a range value, with each bound optional.
    /// </summary>
    [Serializable]
    [PersistenceVersion(6, 0)]
    [DoNotUseOutsideAssembly]
    internal sealed class DataOnDemandFunctionInputReferenceRange : DataOnDemandFunctionInputReference
    {
        public new abstract class PropertyNames : DataOnDemandFunctionInputReference.PropertyNames { }

        private abstract class PrivatePropertyNames : DocumentNode.PropertyNames
        {
            public static readonly PropertyName LowerBound = CreatePropertyName("LowerBound");
            public static readonly PropertyName UpperBound = CreatePropertyName("UpperBound");
        }

        /// <summary>
        /// Child references that may be null, allowing an open-ended range; they are undoable
        /// properties rather than read-only fields.
        /// </summary>
        private readonly UndoableProperty<DataOnDemandFunctionInputReference> lowerBound;
        private readonly UndoableProperty<DataOnDemandFunctionInputReference> upperBound;

        #region Constructors

        public DataOnDemandFunctionInputReferenceRange(DataOnDemandParameter parameter, DataOnDemandFunctionInputReference lowerBound, DataOnDemandFunctionInputReference upperBound)
            : base(parameter)
        {
            Robustness.ValidateArgumentNotNull("parameter", parameter);
            // Either bound may be null on its own, but not both at once.
            Robustness.Validate(lowerBound != null || upperBound != null, "Both bounds cannot be null.");

            CreateProperty(DataOnDemandFunctionInputReferenceRange.PrivatePropertyNames.LowerBound, out this.lowerBound, lowerBound);
            CreateProperty(DataOnDemandFunctionInputReferenceRange.PrivatePropertyNames.UpperBound, out this.upperBound, upperBound);
        }

        private DataOnDemandFunctionInputReferenceRange(SerializationInfo info, StreamingContext context) : base(info, context)
        {
            DeserializeProperty(info, context, DataOnDemandFunctionInputReferenceRange.PrivatePropertyNames.LowerBound, out lowerBound);
            DeserializeProperty(info, context, DataOnDemandFunctionInputReferenceRange.PrivatePropertyNames.UpperBound, out upperBound);
        }

        #endregion

        #region Search

        /// <summary>
        /// Updates the Parameter based on the selection evaluation in the given function input collection.
        /// </summary>
        public override DataOnDemandParameterValue UpdateValue(DataFunctionInputCollectionImpl inputCollection)
        {
            Robustness.ValidateArgumentNotNull("inputCollection", inputCollection);

            DataOnDemandParameterSimpleValue newLowerBound = null;
            // Each nested result is cast to DataOnDemandParameterSimpleValue, so a nested
            // reference that returns any other value type throws InvalidCastException.
            if (lowerBound.Value != null) newLowerBound = (DataOnDemandParameterSimpleValue)lowerBound.Value.UpdateValue(inputCollection);

            DataOnDemandParameterSimpleValue newUpperBound = null;
            if (upperBound.Value != null) newUpperBound = (DataOnDemandParameterSimpleValue)upperBound.Value.UpdateValue(inputCollection);

            // A missing bound becomes a null end of the new range, and a new range object is built
            // on every call.
            return new DataOnDemandParameterValueRange(newLowerBound, newUpperBound);
        }

        #endregion

        #region Persistence

        /// <summary>
        /// Each bound is written through its property object; deserialization reads them back under
        /// the LowerBound and UpperBound names.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            SerializeProperty(info, context, lowerBound);
            SerializeProperty(info, context, upperBound);
        }
        #endregion
    }
}
