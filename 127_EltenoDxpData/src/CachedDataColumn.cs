/*
 * Wraps a CxxDataColumn as an IDataColumn. The constructor builds a properties view, an
 * index-based hierarchy and a row value collection, and all three read from that same wrapped
 * column. DerivedClone builds a new property set from the registry and wraps a fresh core column
 * that carries it. It first copies the registered properties of the source, then fills in defaults
 * for registered properties that are missing. After that it applies, in order, the formatter, the
 * comparer, the other assigned properties, the column type and the name. The wrapped column itself
 * is never changed; a clone always gets its own instance.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Formats;
using Elteno.Dxp.Data.Formatters;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// A cached data column that allows traditional access proxied through <see cref="DataValueCollection"/>.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CachedDataColumn : IDataColumn
    {
        /// <summary>
        /// The single source for everything this wrapper exposes. The other three fields are
        /// derived from it in the constructor, and it is the only field not marked NonSerialized.
        /// </summary>
        private readonly CxxDataColumn implColumn;
        [NonSerialized] private readonly DataColumnProperties columnProperties;
        [NonSerialized] private readonly DataHierarchy hierarchy;
        [NonSerialized] private readonly DataValueCollection rowValues;

        public CachedDataColumn(CxxDataColumn implColumn)
        {
            // Checked first because the properties, hierarchy and row value constructors below all
            // dereference implColumn.
            Robustness.ValidateArgumentNotNull("implColumn", implColumn);
            this.implColumn = implColumn;

            // Column properties
            this.columnProperties = new DataColumnProperties(new Elteno.Dxp.Data.DataProperties.WrappedPropertyContainer(this.implColumn.Properties), true);

            // Hierarchy
            // Currently we don't have any support for backing columns with a hierarchy, so we just use an index hierarchy here.
            this.hierarchy = new DataHierarchy(new DataLevelCollection(new IndexHierarchyLevel(this.implColumn)));
            // Row values forward their reads to implColumn, so they stay in step with what
            // ImplementationColumn returns.
            this.rowValues = new CachedDataValueCollection(this.implColumn);
        }

        public DataColumnProperties Properties
        {
            get { return this.columnProperties; }
        }

        public DataHierarchy Hierarchy
        {
            get { return this.hierarchy; }
        }

        public DataValueCollection RowValues
        {
            get { return this.rowValues; }
        }

        /// <summary>
        ///	Returns the underlying implementation object that this class wraps.
        /// </summary>
        internal CxxDataColumn ImplementationColumn
        {
            get { return this.implColumn; }
        }

        /// <summary>
        /// Clones this column with new properties, a new name and optionally a new column type.
        /// </summary>
        /// <param name="assignedProperties">The properties that are assigned to the cloned column.</param>
        /// <param name="columnType">The new DataColumnType.</param>
        /// <param name="name">The new column name.</param>
        /// <returns>The new cloned CachedDataColumn.</returns>
        internal CachedDataColumn DerivedClone(IDictionary<string, object> assignedProperties, DataPropertyRegistry registry, string name, DataColumnType? columnType)
        {
            IComparer comparer = null;
            // Keys are matched in lowercase, so the caller must pass "comparer" and "formatter" in
            // that casing or they are not picked up here. A value of the wrong type makes the cast
            // throw InvalidCastException.
            if (assignedProperties.ContainsKey("Comparer".ToLowerInvariant()))
            {
                comparer = (IComparer)assignedProperties["Comparer".ToLowerInvariant()];
            }

            IDataFormatter formatter = null;
            if (assignedProperties.ContainsKey("Formatter".ToLowerInvariant()))
            {
                formatter = (IDataFormatter)assignedProperties["Formatter".ToLowerInvariant()];
            }

            DataProperties.ImmutableDataColumnPropertiesBuilder newPropertiesBuilder = new Elteno.Dxp.Data.DataProperties.ImmutableDataColumnPropertiesBuilder();

            // Only source properties that the registry knows as column properties carry over; any
            // other key is dropped from the clone.
            foreach (KeyValuePair<string, object> tmp in this.implColumn.Properties)
            {
                if (registry.ContainsProperty(DataPropertyClass.Column, tmp.Key))
                {
                    newPropertiesBuilder.SetProperty(tmp.Key, tmp.Value);
                }
            }

            // Completes the set so the builder holds every registered column property. Values
            // copied above win, because PropertyExists skips them; a property without a default
            // becomes null.
            foreach (DataProperty propSpec in registry.GetProperties(DataPropertyClass.Column))
            {
                if (!newPropertiesBuilder.PropertyExists(propSpec.Name))
                {
                    newPropertiesBuilder.SetProperty(propSpec.Name, propSpec.HasDefaultValue ? propSpec.Value : null);
                }
            }

            if (formatter != null)
            {
                newPropertiesBuilder.Formatter = formatter;
            }

            // A comparer that is the same instance the source column already uses is not assigned
            // to the builder a second time.
            if (comparer != null && !ReferenceEquals(comparer, this.implColumn.Properties.Comparer))
            {
                newPropertiesBuilder.Comparer = comparer;
            }

            foreach (KeyValuePair<string, object> property in assignedProperties)
            {
                DataProperty propertyKey;

                // Comparer and formatter were applied above and are skipped here. Other keys are
                // stored under the registry's own name (propertyKey.Name), and keys the registry
                // does not know are ignored. For example, with {"comparer": c, "description": "x"}
                // only description is set by this loop, and only if it is registered.
                if (property.Key == "Comparer".ToLowerInvariant() ||
                    property.Key == "Formatter".ToLowerInvariant())
                {
                    continue;
                }
                else if (registry.TryGetProperty(DataPropertyClass.Column, property.Key, out propertyKey))
                {
                    newPropertiesBuilder.SetProperty(propertyKey.Name, property.Value);
                }
            }

            // When no type is given, the clone keeps the ColumnType value copied from the source.
            if (columnType.HasValue)
            {
                newPropertiesBuilder.ColumnType = columnType.Value;
            }

            // The name is applied after the assigned properties, so it replaces any name passed
            // among them.
            newPropertiesBuilder.Name = name;

            // The built properties produce a new core column, and the constructor wraps it with
            // its own properties, hierarchy and row values.
            var newImplColumn = implColumn.WithNewProperties(newPropertiesBuilder.Build());
            return new CachedDataColumn(newImplColumn);
        }
    }
}
