using System;
using System.Collections;
using System.Collections.Generic;
using Elteno.Dxp.Data.Access;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using System.ComponentModel;
using System.Collections.Immutable;
using System.Linq;
using Elteno.Dxp.Data.Collections;
using Elteno.Dxp.Data.DataProperties;
using Utils = Elteno.Dxp.Internal.Utilities;
using Cxx = Elteno.Dxp.Data.Cxx;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// This class represents all registered properties that a certain DataColumn in the document can possess.
    /// </summary>
    [ApiVersion("2.0")]
    [Facade]
    public sealed class DataColumnProperties : IDataPropertyContainer, IDataPropertiesAccessor, IDataColumnPropertiesAccessor
    {
        /// <summary>
        /// A class that contains the names of the default properties that exist on a <see cref="DataColumn"/>.
        /// </summary>
        [ApiVersion("2.0")]
        public static class DefaultProperties
        {
            /// <summary>
            /// The name of the Name property.
            /// Returns the column name.
            /// </summary>
            [ApiVersion("2.0")]
            public const string Name = "Name";

            /// <summary>
            /// The name of the Comparer property.
            /// Returns a comparer appropriate for sorting and grouping this column.
            /// </summary>
            [ApiVersion("2.0")]
            public const string Comparer = "Comparer";

            /// <summary>
            /// The name of the Formatter property.
            /// Returns the format used to convert data from this column to and from textual representations.
            /// </summary>
            [ApiVersion("2.0")]
            public const string Formatter = "Formatter";

            /// <summary>
            /// The name of the ColumnType property.
            /// Gets the <see cref="DataColumnType"/> of this column.
            /// </summary>
            [ApiVersion("2.0")]
            public const string ColumnType = "ColumnType";

            /// <summary>
            /// The name of the Expression property.
            /// Returns the data value expression that has been used to generate the column or pseudocolumn.
            /// </summary>
            [ApiVersion("2.0")]
            public const string Expression = "Expression";

            /// <summary>
            /// The name of the Derived Expression property.
            /// If the expression property is a calculated value this property will contain the final Expression for that value
            /// </summary>
            [ApiVersion("3.1.0")]
            public const string DerivedExpression = "DerivedExpression";

            /// <summary>
            /// The name of the DataType property.
            /// Returns the <see cref="Data.DataType"/> of this column.
            /// </summary>
            [ApiVersion("2.0")]
            public const string DataType = "DataType";

            /// <summary>
            /// The name of the ExternalName property.
            /// The original name of the column in a data source. This may be <c>null</c> if the column does not originate from a data source.
            /// </summary>
            [ApiVersion("2.0")]
            public const string ExternalName = "ExternalName";

            /// <summary>
            /// The name of the ExternalId property.
            /// The id of the column in a data source. This may be <c>null</c> if the column does not originate from a data source.
            /// </summary>
            [ApiVersion("2.0")]
            public const string ExternalId = "ExternalId";

            /// <summary>
            /// The name of the AllowedValues property.
            /// Contains all values that are allowed (in this domain) for this column or <c>null</c> if this column does not have a limited domain.
            /// E.g. if the column belongs to a filtering scheme that has a limited number of discrete filtering values.
            /// </summary>
            [ApiVersion("2.0")]
            [Obsolete("This has rarely been set and from 5.5 not at all")]
            [EditorBrowsable(EditorBrowsableState.Never)]
            public const string AllowedValues = "AllowedValues";

            /// <summary>
            /// The name of the Description property.
            /// Defines a textual description of the column.
            /// </summary>
            [ApiVersion("2.0")]
            public const string Description = "Description";

            /// <summary>
            /// The name of the IsValid property.
            /// Denotes whether the column is valid, which is a requirement for e.g. a filter to be allowed to reference it.
            /// </summary>
            [ApiVersion("2.0")]
            public const string IsValid = "IsValid";

            /// <summary>
            /// The name of the ContentType property.
            /// 
            /// Specifies the content size of the column for memory management.
            /// </summary>
            [ApiVersion("2.2.0")]
            public const string ContentType = "ContentType";

            internal const string Origin = "Origin";

            /// <summary>
            /// The name of the LinkTemplate property.
            /// Returns a hyperlink template associated with the column (default: <c>null</c>).
            /// The template can contain any markup that will occur in hyperlinks, including the
            /// `$VALUE$` placeholder which will get replaced with the column cell value encoded
            /// as an URI fragment (for in-document references) or URL-encoded (for references to
            /// external targets.)
            /// </summary>
            internal const string LinkTemplate = "LinkTemplate";

            internal const string DefaultContinuousColorScheme = "DefaultContinuousColorScheme";
            internal const string DefaultCategoricalColorScheme = "DefaultCategoricalColorScheme";

            internal const string Keywords = "Keywords";

            internal const string GeocodingType = "GeocodingType";
            internal const string GeocodingRepresentation = "GeocodingRepresentation";
            internal const string GeocodingHierarchyName = "GeocodingHierarchyName";
            internal const string IsRowNumber = "IsRowNumber";

            internal const string EltenoCategory = "EltenoCategory";
            internal const string EltenoDefaultCategory = "EltenoDefaultCategory";

            internal const string PreferredAggregationMethod = "PreferredAggregationMethod";
            internal const string PreferredDefaultAggregationMethod = "PreferredDefaultAggregationMethod";

            internal const string ValidInsightPredictor = "ValidInsightPredictor";
        }

        private readonly IDataPropertyContainer column;
        private bool isReadonly;


        /// <summary>
        /// Initializes a new instance of the <see cref="DataColumnProperties"/> class.
        /// </summary>
        [ApiVersion("2.0")]
        public DataColumnProperties()
        {
            column = new UnboundPropertyContainer();
            isReadonly = false;
        }

        internal DataColumnProperties(IDataPropertyContainer column)
        {
            this.column = column;
            isReadonly = false;
        }

        internal DataColumnProperties(IDataPropertiesAccessor column, bool isReadonly)
        {
            this.column = new WrappedPropertyContainer(column);
            this.isReadonly = isReadonly;
        }

        /// <summary>
        /// Gets or sets the name of the column.
        /// </summary>
        public string Name
        {
            [ApiVersion("2.0")] get { return (string)GetProperty(DefaultProperties.Name); }
            [ApiVersion("2.0")] set { SetProperty(DefaultProperties.Name, value); }
        }

        /// <summary>
        /// Gets or sets the description of the column.
        /// </summary>
        public string Description
        {
            [ApiVersion("2.0")] get { return (string)GetProperty(DefaultProperties.Description); }
            [ApiVersion("2.0")] set { SetProperty(DefaultProperties.Description, value); }
        }

        /// <summary>
        /// Determines the general content of the columns and its general memory requirements.
        /// </summary>
        public string ContentType
        {
            [ApiVersion("2.2.0")] get { return (string) GetProperty(DefaultProperties.ContentType); }
            [ApiVersion("2.2.0")] set { SetProperty(DefaultProperties.ContentType, value); }
        }

        /// <summary>
        /// Gets or sets the <see cref="Data.DataType"/> of this column.
        /// </summary>
        public DataType DataType
        {
            [ApiVersion("2.0")] get { return (DataType)GetProperty(DefaultProperties.DataType); }
            [ApiVersion("2.0")]
            set
            {
                // Only unbound or wrapped containers accept a new data type; properties bound to
                // another container keep theirs.
                if (column is UnboundPropertyContainer || column is WrappedPropertyContainer)
                {
                    SetProperty(DefaultProperties.DataType, value);
                }
                else
                {
                    throw new InvalidOperationException("The DataType property is read-only.");
                }
            }
        }

        /// <summary>
        /// Gets or sets the default formatter for this kind of data type (integer, string, date, and so on).
        /// </summary>
        public IDataFormatter Formatter
        {
            [ApiVersion("2.0")] get { return (IDataFormatter)GetProperty(DefaultProperties.Formatter); }
            [ApiVersion("2.0")] set
            {
                // Formatters are stored read-only so later edits through the returned reference
                // cannot change this column's format.
                DataFormatterBase f = (value as DataFormatterBase);
                if (f != null)
                {
                    value = f.AsReadOnly();
                }

                // Validation is skipped while no DataType is set, so order matters when
                // initialising: set DataType first to get the check.
                if (DataType != null && !DataType.ValidateFormatter(value))
                {
                    throw ExceptionHelper.Argument("Invalid formatter");
                }
                SetProperty(DefaultProperties.Formatter, value);
            }
        }

        /// <summary>
        /// Gets or sets the comparer used when sorting and grouping on this column.
        /// </summary>
        /// <remarks>
        /// <para>
        /// You need to specify a compatible comparer
        /// or else a currently <see cref="Visualization"/> will not display the data as expected
        /// (for instance, it might not sort numerical values correctly). You may want to check
        /// <see cref="DataType.ValidateComparer"/> before you set this value.
        /// </para>
        /// </remarks>
        public IComparer Comparer
        {
            [ApiVersion("2.0")] get { return (IComparer)GetProperty(DefaultProperties.Comparer); }
            [ApiVersion("2.0")]
            set
            {
                // Skipped when no DataType is set. Any failure of the check comes from
                // ValidateComparer itself.
                DataType?.ValidateComparer(value);
                SetProperty(DefaultProperties.Comparer, value);
            }
        }

        /// <summary>
        /// Gets or sets the type of this column.
        /// </summary>
        public DataColumnType ColumnType
        {
            // A missing ColumnType reads as the enum default instead of throwing.
            [ApiVersion("2.0")] get { return ((DataColumnType?)GetProperty(DefaultProperties.ColumnType)).GetValueOrDefault(); }
            [ApiVersion("2.0")] set { SetProperty(DefaultProperties.ColumnType, value); }
        }

        /// <summary>
        /// Gets or sets the original name of the column defined by a data source.
        /// May be <c>null</c> if the column did not originate from a data source.
        /// </summary>
        public string ExternalName
        {
            [ApiVersion("2.0")] get { return (string)GetProperty(DefaultProperties.ExternalName); }
            [ApiVersion("2.0")] set { SetProperty(DefaultProperties.ExternalName, value); }
        }

        /// <summary>
        /// The id of the column as defined by a data source.
        /// May be <c>null</c> if the column did not originate from a data source.
        /// </summary>
        public string ExternalId
        {
            [ApiVersion("2.0")] get { return (string)GetProperty(DefaultProperties.ExternalId); }
            [ApiVersion("2.0")] set { SetProperty(DefaultProperties.ExternalId, value); }
        }

        /// <summary>
        /// Gets a value indicating whether this column is valid or not.
        /// Setting this value to <c>false</c> is usually a result of that some attempt to
        /// refresh this column has failed and that the original data could not be retrieved.
        /// </summary>
        public bool IsValid
        {
            // Throws when IsValid has no value, since a null cannot be unboxed to bool.
            [ApiVersion("2.0")] get { return (bool)GetProperty(DefaultProperties.IsValid); }
            internal set { SetProperty(DefaultProperties.IsValid, value); }
        }

        /// <summary>
        /// Gets the allowed values (if the underlying data type supports it). Null otherwise.
        /// <code>
        /// if (column.Properties.DataType is ValueDataType<int>)
        ///     column.Properties.SetProperty("AllowedValues", new List&lt;int&gt; { 1, 2, 3 });
        /// else if( column.Properties.DataType is ValueDataType<decimal>)
        ///     column.Properties.SetProperty("AllowedValues", new List&lt;decimal&gt; { 2.5m, 3.2m, 4.0m });
        /// </code>
        /// </summary>
        [Obsolete("This was rarely set before 5.0 and is by 5.5. not set at all")]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public IList AllowedValues
        {
            [ApiVersion("2.0")] get { return null; }
        }

        /// <summary>
        /// Gets the expression that defines this column.
        /// </summary>
        public string Expression
        {
            [ApiVersion("2.0")] get { return (string)GetProperty(DefaultProperties.Expression); }
            internal set { SetProperty(DefaultProperties.Expression, value); }
        }

        /// <summary>
        ///  Gets the calculated expression that defines this column, if it was calculated.
        ///  Otherwise, <see cref="Expression"/> will be returned.
        /// </summary>
        public string CalculatedExpression
        {
            [ApiVersion("3.1.0")]
            get { return (string)GetProperty(DefaultProperties.DerivedExpression); }
            // Currently, we do not need a setter
        }

        /// <summary>
        /// Returns a string containing the user preferred aggregation method (if any) or <see cref="string.empty"/> otherwise.
        /// Could be more than one aggregation method seperated by "|" character
        /// </summary>
        public string PreferredAggregationMethod
        {
            [ApiVersion("10.0.0")]
            get
            {
                // Since we added ImmutableDataColumnProperties property might not have been set. TryGetProperty will return false in such a case
                TryGetProperty(DefaultProperties.PreferredAggregationMethod, out string value);
                return value;
            }
            [ApiVersion("10.0.0")]
            set
            {
                // Surrounding whitespace is stripped; null is stored as null.
                SetProperty(DefaultProperties.PreferredAggregationMethod, value?.Trim());
            }
        }

        /// <summary>
        /// Returns a string containing the preferred default aggregation method that is set as part of
        /// initializing of visualization or <c>String.Empty</c> otherwise.
        /// Could be more than one aggregation method seperated by "|" character
        /// </summary>
        internal string PreferredDefaultAggregationMethod
        {
            get
            {
                // Since we added ImmutableDataColumnProperties property might not have been set. TryGetProperty will return false in such a case
                TryGetProperty(DefaultProperties.PreferredDefaultAggregationMethod, out string value);
                return value;
            }
        }

        /// <summary>
        /// Gets all the names of the properties that have been defined for this column.
        /// </summary>
        public IEnumerable<string> PropertyNames
        {
            [ApiVersion("2.0")] get { return column.PropertyNames; }
        }

        internal IDataPropertyContainer Container { get { return column; } }

        internal string Origin
        {
            get { return (string)GetProperty(DefaultProperties.Origin); }
            [DoNotUseOutsideAssembly] set { SetProperty(DefaultProperties.Origin, value); }
        }

        /// <summary>
        /// Gets the property of the specified name. If the property cannot be found an exception is thrown.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The value of the property.</returns>
        /// <include file='DataProjectionColumnsDocumentation.xml' path='documentation/member[@name="m:PropertyNotFoundException"]/*'/>
        public object this[string name]
        {
            [ApiVersion("3.1.0")] get { return GetProperty(name); }
            [ApiVersion("3.1.0")] set { SetProperty(name, value); }
        }

        /// <summary>
        /// Converts these properties to properties that are suitable for a column created on the client side.
        /// Some properties are removed and others are updated.
        /// Only column scoped properties are retained. Properties marked with <see cref="DataPropertyScopeTypeAttribute.Propagate"/> will be kept.
        /// </summary>
        /// <param name="importContext">The import context.</param>
        /// <returns>New properties.</returns>
        [ApiVersion("2.1.0")]
        public DataColumnProperties Propagate(ImportContext importContext)
        {
            // Without more context, do the propagation that will satisfy the formatter-related post-conditions.
            DataColumnProperties result = this.Propagate(importContext, true, this.DataType.Formatter, this.DataType);
            return result;
        }

        /// <summary>
        /// Converts these properties to properties that are suitable for a column created on the client side.
        /// Some properties are removed and others are updated.
        /// Only column scoped properties are retained. Properties marked with <see cref="DataPropertyScopeTypeAttribute.Propagate"/> will be kept.
        /// unless <paramref name="propagateUnknownProperties"/> is false in which case unrecognized properties will be
        /// removed instead of merely untouched. (Recognized properties such as ExternalName, are propagated or removed
        /// according to plan, regardless of this flag.)
        ///
        /// The formatter and type will be set to the ones suggested on the model, if those can be promoted safely. (That is, to promote an
        /// integer formatter found at the source, to <c>decimal</c>, is allowed. To use a formatter of high precision with a column of lower
        /// precision, is not.)
        /// </summary>
        /// <param name="importContext">The <see cref="ImportContext"/> to use when reading new column properties.</param>
        /// <param name="propagateUnknownProperties">When <c>false</c>, remove but do not propagate properties we do not recognize.</param>
        /// <param name="suggestedFormatter">The <see cref="IDataFormatter"/> to use if they can be safely promoted to a new
        /// <paramref name="resultType"/>. That is, if <c>resultType=decimal</c> and <c>suggestedFormatter=NumberFormatter(Integer)</c> then
        /// the suggested formatter is going to be used. On the other hand, if <c>resultType="String"</c>,
        /// the suggested formatter wins, because <c>NumberFormatter(Integer)</c> cannot accept a <c>"String"</c> input.</param>
        /// <param name="resultType">A suggested <c>DataType</c>. It will be used if <paramref name="suggestedFormatter"/> can accept that type.</param>
        /// <example>
        /// // Add a point count aggregation as a calculated column.
        /// // Suggest <see cref="Int32"/> <see cref="DataType"/>
        /// DataColumnProperties aggProps = originalDataColumn.Properties.Propagate(importContext);
        /// DataColumn c = await dataTable.AddCalculatedColumnAsync("newPointCount", "Col.Count()", importContext, aggProps);
        /// </example>
        /// <returns>A <see cref="DataColumnProperties"/> ready to be used in <see cref="DataTable.AddCalculatedColumnAsync"/> calls.</returns>
        [ApiVersion("2.1.0")]
        public DataColumnProperties Propagate(ImportContext importContext,
                                              bool propagateUnknownProperties,
                                              IDataFormatter suggestedFormatter,
                                              DataType resultType)
        {
            // A missing DataManager gives a null registry, which selects the default column
            // property list.
            var dataService = importContext.GetServiceInternal<DataManager>();
            DataPropertyRegistry propertyRegistry = dataService?.Properties;

            return Propagate(propertyRegistry, propagateUnknownProperties, suggestedFormatter, resultType);
        }

        /// <summary>
        /// Builds a fresh unbound set holding only propagated properties plus ExternalName and
        /// ExternalId, optionally keeping unregistered ones. Without a registry, the default column
        /// property list decides.
        /// </summary>
        internal DataColumnProperties Propagate(DataPropertyRegistry propertyRegistry,
                                                bool propagateUnknownProperties,
                                                IDataFormatter suggestedFormatter,
                                                DataType resultType)
        {
            // Make a place for everything to sit.
            DataColumnProperties result = new DataColumnProperties();

            // The idea here is to copy only values for specific ('known') properties to the new set,
            // or keep what already exist.
            HashSet<string> setCopy = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            HashSet<string> ignoreSet = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            var columns = propertyRegistry?.GetProperties(DataPropertyClass.Column)
                ?? DataPropertyRegistry.ListDefaultColumnProperties();
            foreach (var prop in columns)
            {
                string name = prop.Name;
                // ExternalName and ExternalId are copied even when the registry does not mark them
                // propagated.
                if (prop.IsPropagated /*may be removed for calculated columns*/
                    || name.Equals(DefaultProperties.ExternalName, StringComparison.OrdinalIgnoreCase) /*compatibility with 3.3*/
                    || name.Equals(DefaultProperties.ExternalId, StringComparison.OrdinalIgnoreCase))
                {
                    setCopy.Add(name);
                }
                else
                {
                    ignoreSet.Add(name);
                }
            }

            // Names are lowercased before lookup and written lowercased to the result; the sets
            // themselves ignore case.
            foreach (var prop in PropertyNames)
            {
                string s = prop.ToLowerInvariant();
                if (setCopy.Contains(s))
                {
                    result.SetProperty(s, GetProperty(prop));
                }
                else if (!ignoreSet.Contains(s) && propagateUnknownProperties)
                {
                    result.SetProperty(s, GetProperty(prop));
                }
            }

            // Formatter and Comparer are set last so they override any copied values. resultType
            // must not be null, since its comparer is read directly.
            result.Formatter = DetermineFormatter(suggestedFormatter, resultType, this.Formatter, this.DataType);
            result.Comparer = resultType.DefaultComparer;

            return result;
        }

        /// <summary>
        /// Sets the property of the specified name.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <param name="value">The value of the new property.</param>
        /// <remarks>
        /// This method will overwrite the current property if it exists.
        /// <see cref="DataPropertyRegistry.GetProperty"/> for details about the property name conventions.
        /// </remarks>
        [ApiVersion("2.0")]
        public void SetProperty(string name, object value)
        {
            // Read-only applies to every write path, including the typed setters and the indexer.
            if (isReadonly)
            {
                throw new InvalidOperationException("The collection is readonly");
            }
            column.SetProperty(name, value);
        }

        IEnumerable<string> IDataPropertiesAccessor.GetPropertyNames(IDataPropertyRegistry propertyRegistry)
        {
            return ((IDataPropertiesAccessor)column).GetPropertyNames(propertyRegistry);
        }

        object IDataPropertiesAccessor.GetProperty(IDataPropertyRegistry propertyRegistry, string name)
        {
            return ((IDataPropertiesAccessor)column).GetProperty(propertyRegistry, name);
        }

        bool IDataPropertiesAccessor.PropertyExists(IDataPropertyRegistry propertyRegistry, string name)
        {
            return ((IDataPropertiesAccessor)column).PropertyExists(propertyRegistry, name);
        }

        bool IDataPropertiesAccessor.HasPropertyValue(IDataPropertyRegistry propertyRegistry, string name)
        {
            return ((IDataPropertiesAccessor)column).HasPropertyValue(propertyRegistry, name);
        }

        /// <summary>
        /// Gets the value of the specified property.
        /// </summary>
        /// <param name="name">The name.</param>
        /// <returns>The value.</returns>
        [ApiVersion("2.0")]
        public object GetProperty(string name)
        {
            return ((IDataPropertiesAccessor)column).GetProperty(name);
        }

        /// <summary>
        /// Determines whether property has a non-null value.
        /// </summary>
        /// <param name="name">The name of the property.</param>
        /// <returns><c>true</c> if the property has a non-null value.</returns>
        [ApiVersion("2.0")]
        public bool HasPropertyValue(string name)
        {
            return ((IDataPropertiesAccessor)column).HasPropertyValue(name);
        }

        /// <summary>
        /// Determines whether a property with the specified name exists.
        /// </summary>
        /// <param name="name">The name of the property to check.</param>
        /// <returns><c>true</c> if a property with the specified name exists; otherwise, <c>false</c>.</returns>
        [ApiVersion("2.0")]
        public bool PropertyExists(string name)
        {
            return ((IDataPropertiesAccessor)column).PropertyExists(name);
        }

        /// <summary>
        /// Indicates that this column should have custom sort order.
        /// This means that the <see cref="Comparer"/> will now return a comparer having the
        /// input <paramref name="values"/> as its values
        /// <para>
        /// Example: [male, female] => /male/ < /female/
        /// </para>
        /// </summary>
        /// <param name="values">The custom values</param>
        /// <exception cref="ArgumentException">When a value in <paramref name="values"/> is of illegal type (Not matching the data type of the column)</exception>
        /// <exception cref="ArgumentNullException">When <paramref name="values"/> is null</exception>
        [ApiVersion("7.0.0")]
        public void SetCustomSortOrder(IEnumerable values)
        {
            // Throws before the data type is visited, so a null list never reaches the visitor.
            Robustness.ValidateArgumentNotNull("values", values);

            ValidateAndCreateListComparer visitor = new ValidateAndCreateListComparer(values);
            // Each value must already be of the column's element type; no conversion is done, so
            // an int value on a long column is rejected.
            DataComparer comparer = DataType.Accept(visitor);
            this.Comparer = comparer;
        }

        private class ValidateAndCreateListComparer : DataTypeVisitorAdapter<DataComparer>
        {
            private readonly IEnumerable values;

            public ValidateAndCreateListComparer(IEnumerable values)
            {
                this.values = values;
            }

            /// <summary>
            /// All values are checked before the comparer is built, so a bad value leaves the
            /// current comparer unchanged.
            /// </summary>
            protected override DataComparer Visit<T>(DataType dataType)
            {
                List<T> list = new List<T>();

                foreach (object o in values)
                {
                    if (o is T)
                    {
                        T v = (T)o;
                        list.Add(v);
                    }
                    else
                    {
                        throw ExceptionHelper.Argument("Illegal type for value");
                    }
                }

                return new ListComparer<T>(list, dataType);
            }
        }

        /// <summary>
        /// Gets the custom sort order of this column.
        /// </summary>
        /// <param name="values">When this method returns, it contains the custom sort order of this column if there is any<br/>
        /// Example: When <c>this.SetCustomSortOrder(new[] {"male", "female"})</c> is executed and <c>this.GetCustomSortOrder(out val)</c> is executed, <paramref name="values"/> will contain ["male", "female"]
        /// </param>
        /// <returns>True if this columns has a custom sort order; otherwise, false</returns>
        [ApiVersion("7.0.0")]
        public bool TryGetCustomSortOrder(out IList values)
        {
            // Returns false when the comparer is not a list comparer for the column's element
            // type, including after a type change.
            ExtractValuesFromListComparer visitor = new ExtractValuesFromListComparer(this.Comparer);
            values = this.DataType.Accept(visitor);
            return values != null;
        }

        private class ExtractValuesFromListComparer : DataTypeVisitorAdapter<IList>
        {
            private readonly IComparer comparer;

            public ExtractValuesFromListComparer(IComparer comparer)
            {
                this.comparer = comparer;
            }

            protected override IList Visit<T>(DataType dataType)
            {
                ListComparer<T> listComparer = comparer as ListComparer<T>;
                if (listComparer != null)
                {
                    return listComparer.GetSortedValues().ToList();
                }
                return null;
            }
        }

        internal static DataColumnProperties Create(DataType dataType)
        {
            return Create(dataType, (IDataPropertyContainer)new UnboundPropertyContainer());
        }

        internal static DataColumnProperties Create(DataType dataType, IDataPropertiesAccessor startingProperties)
        {
            return Create(dataType, (IDataPropertyContainer)new WrappedPropertyContainer(startingProperties));
        }

        /// <summary>
        /// Seeds DataType, Formatter and Comparer from the data type, overwriting any starting
        /// values. ContentType is only added as an explicit null when absent, so an existing value
        /// survives.
        /// </summary>
        private static DataColumnProperties Create(DataType dataType, IDataPropertyContainer p)
        {
            p.SetProperty("DataType", dataType);
            p.SetProperty("Formatter", dataType.Formatter);
            p.SetProperty("Comparer", dataType.DefaultComparer);
            if (!((IDataPropertiesAccessor)p).PropertyExists(DefaultProperties.ContentType))
            {
                p.SetProperty(DefaultProperties.ContentType, null);
            }
            // Built through the container constructor, so the DataType setter on the result
            // rejects changes unless the container is unbound or wrapped.
            return new DataColumnProperties(p);
        }

        /// <summary>
        /// Builds properties for a column read from a schema. Both display name branches register
        /// the chosen name, so later columns cannot reuse it.
        /// </summary>
        internal static DataColumnProperties Create(DataColumnSchema columnSchema, UniqueNameGenerator takenColumnNames, bool isExternal)
        {
            // Create displayName.
            string displayName;
            if (columnSchema.DisplayName != null)
            {
                // A schema display name may be altered to be unique among taken names.
                displayName = takenColumnNames.CreateUniqueName(columnSchema.DisplayName);
            }
            else
            {
                // Without a display name the unique display name or raw name is used as is and
                // registered without a uniqueness check.
                displayName = columnSchema.UniqueDisplayName ?? columnSchema.Name;
                takenColumnNames.Add(displayName);
            }

            // Create datatype.
            DataType dataType = Data.DataType.ToDataType(columnSchema.ValueType);

            // Create column properties.
            DataColumnProperties resultColumnProperties = new DataColumnProperties
            {
                Name = displayName,
                ExternalName = displayName,
                ExternalId = columnSchema.Name,
                IsValid = true,
                DataType = dataType,
                Formatter = dataType.Formatter,
                Comparer = dataType.DefaultComparer
            };

            // If there is a formatstring present, then try to use as formatter for external data
            if (isExternal && columnSchema.Attributes.ContainsKey("DEFAULTFORMATSTRING"))
            {
                string culture = null;
                if (columnSchema.Attributes.ContainsKey("CurrencyCultureName"))
                {
                    culture = columnSchema.Attributes["CurrencyCultureName"];
                }

                // The currency culture stays null when the schema gives none.
                resultColumnProperties.Formatter = Producers.DataAccessColumnProducer.CreateFormatterFromFormatString(dataType, columnSchema.Attributes["DEFAULTFORMATSTRING"], culture);
            }

            // Try setting next values from known columnSchema attributes.
            IEnumerable<string> knownAttrNames = new[] {
                DefaultProperties.Description,
                DefaultProperties.LinkTemplate,
                DefaultProperties.ContentType,
                DefaultProperties.Keywords,
                DefaultProperties.GeocodingType,
                DefaultProperties.GeocodingRepresentation,
                DefaultProperties.GeocodingHierarchyName,
                DefaultProperties.EltenoCategory,
                DefaultProperties.EltenoDefaultCategory,
                "MapChart.ColumnTypeId"
            };
            // Only attributes present in the schema are written; absent ones are not set to null.
            foreach (string attrName in knownAttrNames)
            {
                string attrValue;
                if (columnSchema.Attributes.TryGetValue(attrName, out attrValue))
                {
                    resultColumnProperties[attrName] = attrValue;
                }
            }

            return resultColumnProperties;
        }

        /// <summary>
        /// Builds the combined properties of a derived column. The formatter is merged first unless
        /// the caller pinned it; Formatter, Comparer and DataType are then locked so inherited
        /// values never overwrite them. The caller's untouchable set is mutated.
        /// </summary>
        internal static ImmutableDataColumnProperties CombineProperties(DataType resultType, WrappedPropertyContainer combinedProperties,
                                                                        IList<IDataPropertiesAccessor> inheritedProperties,
                                                                        HashSet<string> untouchablePropertyNames)
        {
            if (!untouchablePropertyNames.Contains(DataColumnProperties.DefaultProperties.Formatter))
            {
                combinedProperties.SetProperty(DataColumnProperties.DefaultProperties.Formatter, CombineFormatterProperty(resultType, combinedProperties, inheritedProperties));
            }
            untouchablePropertyNames.Add(DataColumnProperties.DefaultProperties.Formatter);
            untouchablePropertyNames.Add(DataColumnProperties.DefaultProperties.Comparer);
            untouchablePropertyNames.Add(DataColumnProperties.DefaultProperties.DataType);


            // Inputs are scanned in list order and the first non-null value for each name wins,
            // because every name written is added to the untouchable set. Null values are skipped
            // so a later input can still supply them.
            foreach (var columnProperties in inheritedProperties)
            {
                // Dictionary-shaped accessors are enumerated directly; others fall through to the
                // name-by-name path.
                var columnDictionary = columnProperties as IEnumerable<KeyValuePair<string, object>>;
                if (columnDictionary != null)
                {
                    foreach (var keyValuePair in columnDictionary)
                    {
                        if (!untouchablePropertyNames.Contains(keyValuePair.Key) && keyValuePair.Value != null)
                        {
                            combinedProperties.SetProperty(keyValuePair.Key, keyValuePair.Value);
                            untouchablePropertyNames.Add(keyValuePair.Key);
                        }
                    }
                    continue;
                }

                foreach (string property in columnProperties.PropertyNames)
                {
                    if (!untouchablePropertyNames.Contains(property))
                    {
                        object value = columnProperties.GetProperty(property);
                        if (value != null)
                        {
                            combinedProperties.SetProperty(property, value);
                            untouchablePropertyNames.Add(property);
                        }
                    }
                }
            }
            // The result wraps the mutated container, so it reflects the combined values.
            return new ImmutableDataColumnProperties((IDataPropertiesAccessor)combinedProperties);
        }

        /// <summary>
        /// Combine formatter <see cref="IDataPropertiesAccessor.GetProperty(string)"/> into resulting formatter by looking at the formatters
        /// of the <paramref name="dataType"/> and the inherited formatters.
        /// </summary>
        /// <param name="dataType">The result data type of the combined formatter.</param>
        /// <param name="initialProperties">The initial properties to combine.</param>
        /// <param name="inheritedProperties">The inherited properties to combine.</param>
        [DoNotUseOutsideAssembly]
        internal static IDataFormatter CombineFormatterProperty(DataType dataType,
                                                          IDataPropertiesAccessor initialProperties,
                                                          IList<IDataPropertiesAccessor> inheritedProperties)
        {
            // Collects the distinct input data types to decide between the same-type, numeric and
            // keep-initial paths.
            var caseSensitive = new HashSet<DataType>();

            foreach (var columnProperties in inheritedProperties)
            {
                caseSensitive.Add((DataType)columnProperties.GetProperty(DataColumnProperties.DefaultProperties.DataType));
            }

            if (caseSensitive.Contains(dataType))
            {
                return (IDataFormatter) GetFormatterForSameDataType(initialProperties, inheritedProperties, dataType);
            }

            if (dataType.IsNumeric)
            {
                return GetFormatterForNumericDataType(initialProperties, inheritedProperties, dataType);
            }

            // Non-numeric result type that no input shares: the formatter already on the combined
            // properties is kept unchanged.
            return (IDataFormatter)initialProperties.GetProperty("Formatter");
        }

        /// <summary>
        /// Same merge rule as DetermineFormatterForNumericDataType, starting from the stored
        /// formatter; the inherited DataType must be present or IsNumeric throws.
        /// </summary>
        private static IDataFormatter GetFormatterForNumericDataType(IDataPropertiesAccessor initialProperties,
                                                                        IEnumerable<IDataPropertiesAccessor> inheritedProperties,
                                                                        DataType resultDataType)
        {
            IDataFormatter possibleNumberFormatter = initialProperties.GetProperty(DataColumnProperties.DefaultProperties.Formatter) as IDataFormatter;
            IDataFormatter resultTypeFormatter = resultDataType.Formatter;

            foreach (var columnProperties in inheritedProperties)
            {
                var inheritedColumnFormatter = (IDataFormatter)columnProperties.GetProperty(DataColumnProperties.DefaultProperties.Formatter);
                var inheritedDataType = (DataType)columnProperties.GetProperty(DataColumnProperties.DefaultProperties.DataType);

                if (inheritedDataType.IsNumeric)
                {
                    var columnFormatter = inheritedColumnFormatter as NumberFormatter;
                    if (columnFormatter != null)
                    {
                        IDataFormatter formatter;
                        if (columnFormatter.Equals(inheritedDataType.Formatter))
                        {
                            formatter = resultTypeFormatter;
                        }
                        else
                        {
                            IDataFormatter castedFormatter = columnFormatter.CastFormatter(resultDataType);
                            formatter = castedFormatter;
                        }
                        if (possibleNumberFormatter == null)
                        {
                            possibleNumberFormatter = formatter;
                        }
                        else if (!resultTypeFormatter.Equals(formatter))
                        {
                            //Intersection between the resultType formatter and a more general formatter, lets start with the resultTypeFormatter and
                            //compare it with other formatters later on in the loop.
                            if (possibleNumberFormatter.Equals(resultTypeFormatter))
                            {
                                possibleNumberFormatter = formatter;
                            }
                            else if (!formatter.Equals(possibleNumberFormatter))
                            {
                                possibleNumberFormatter = resultTypeFormatter;
                                //We found miss match for a numeric formatter, possibly a mix of decimal and integer, so settle for default format
                                break;
                            }
                        }
                    }
                }
            }
            //If we still havent found a formatter, check if we have an initialformatter, use that
            //If everything fails, fallback to the resulttype
            return possibleNumberFormatter ?? resultDataType.Formatter;
        }

        /// <summary>
        /// Same merge rule as DetermineFormatterForSameDataType, but starting from the formatter
        /// already stored on the combined properties and reading inputs from property accessors.
        /// </summary>
        private static IDataFormatter GetFormatterForSameDataType(IDataPropertiesAccessor initialProperties,
                                                                   IEnumerable<IDataPropertiesAccessor> inheritedProperties,
                                                                   DataType dataType)
        {
            var possibleFormatter = initialProperties.GetProperty(DataColumnProperties.DefaultProperties.Formatter) as IDataFormatter;
            IDataFormatter dataTypeFormatter = dataType.Formatter;
            foreach (var intersection in inheritedProperties)
            {
                object inheritedDataType = intersection.GetProperty(DataColumnProperties.DefaultProperties.DataType);
                // Equals is called on the stored DataType value, so an inherited accessor without
                // a DataType property throws here.
                if (inheritedDataType.Equals(dataType))
                {
                    var tempFormatter = intersection.GetProperty(DataColumnProperties.DefaultProperties.Formatter) as IDataFormatter;

                    // With no initial formatter, the first same-type input is taken even if its
                    // formatter is null; a later non-default input can still replace it only after
                    // a null check passes, so a null here propagates to the result.
                    if (possibleFormatter == null)
                    {
                        possibleFormatter = tempFormatter;
                    }
                    else if (!dataTypeFormatter.Equals(tempFormatter))
                    {
                        //Intersection between the restype formatter and a more general formatter, lets start with the resulttype formatter and
                        //compare it with other formatters later on in the loop.
                        if (possibleFormatter.Equals(dataTypeFormatter))
                        {
                            possibleFormatter = tempFormatter;
                        }
                        else if (!tempFormatter.Equals(possibleFormatter))
                        {
                            possibleFormatter = dataTypeFormatter;
                            //We found miss match for a formatter, possibly a mix of decimal and integer, so settle for default format
                            break;
                        }
                    }
                }
            }
            // Unlike the Determine variant there is no fallback to the type default, so a null
            // formatter can be returned.
            return possibleFormatter;
        }

        /// <summary>
        /// Wraps a single source formatter and type so the shared multi-input rules decide the
        /// derived column's formatter.
        /// </summary>
        private static IDataFormatter DetermineFormatter(IDataFormatter suggestedFormatter,
                                                         DataType resultDataType,
                                                         IDataFormatter inputFormatter,
                                                         DataType inputDataType)
        {
            List<Pair<IDataFormatter, DataType>> input = new List<Pair<IDataFormatter, DataType>>()
            {
                new Pair<IDataFormatter, DataType>(inputFormatter, inputDataType)
            };
            return DetermineFormatter(suggestedFormatter, resultDataType, input);
        }

        /// <summary>
        /// Picks the formatter for a derived column from a suggestion and its input columns. Order
        /// of preference: a matching same-type input path, then a numeric cast path, then the
        /// suggestion or the type default. Never returns null when the result type has a formatter.
        /// </summary>
        private static IDataFormatter DetermineFormatter(IDataFormatter suggestedFormatter,
                                                         DataType resultDataType,
                                                         IList<Pair<IDataFormatter, DataType>> input)
        {
            HashSet<DataType> caseSensitive = new HashSet<DataType>();
            foreach (var it in input)
            {
                caseSensitive.Add(it.Second);
            }

            // The same-type path is chosen when any input has exactly the result type, even if
            // other inputs are numeric of another type; those others are then ignored.
            if (caseSensitive.Contains(resultDataType))
            {
                return DetermineFormatterForSameDataType(suggestedFormatter, resultDataType, input);
            }

            if (resultDataType.IsNumeric)
            {
                return DetermineFormatterForNumericDataType(suggestedFormatter, resultDataType, input);
            }

            // Non-numeric result of a new type: the caller's suggestion is kept as is, or the type
            // default when none was given.
            return suggestedFormatter ?? resultDataType.Formatter;
        }

        private static IDataFormatter DetermineFormatterForNumericDataType(IDataFormatter suggestedFormatter,
                                                                           DataType resultDataType,
                                                                           IList<Pair<IDataFormatter, DataType>> input)
        {
            IDataFormatter resultTypeFormatter = resultDataType.Formatter;
            foreach (var it in input)
            {
                IDataFormatter inheritedColumnFormatter = it.First;
                DataType inheritedDataType = it.Second;

                // Non-numeric inputs and numeric inputs without a NumberFormatter leave the
                // suggestion untouched.
                if (inheritedDataType.IsNumeric)
                {
                    var columnFormatter = inheritedColumnFormatter as NumberFormatter;
                    if (columnFormatter != null)
                    {
                        IDataFormatter formatter;
                        // A source column still using its own type's default formatter counts as
                        // "no preference" and maps to the result type's default rather than a cast
                        // of the source default.
                        if (columnFormatter.Equals(inheritedDataType.Formatter))
                        {
                            formatter = resultTypeFormatter;
                        }
                        else
                        {
                            // A customised number formatter is cast to the result type so its
                            // settings carry over, for example an integer format promoted to a
                            // decimal column.
                            IDataFormatter castedFormatter = columnFormatter.CastFormatter(resultDataType);
                            formatter = castedFormatter;
                        }
                        if (suggestedFormatter == null)
                        {
                            suggestedFormatter = formatter;
                        }
                        else if (!resultTypeFormatter.Equals(formatter))
                        {
                            //Intersection between the resultType formatter and a more general formatter, lets start with the resultTypeFormatter and
                            //compare it with other formatters later on in the loop.
                            if (suggestedFormatter.Equals(resultTypeFormatter))
                            {
                                suggestedFormatter = formatter;
                            }
                            else if (!formatter.Equals(suggestedFormatter))
                            {
                                // Conflicting custom number formatters fall back to the result
                                // type default and end the scan, since no single custom format
                                // fits all inputs.
                                suggestedFormatter = resultTypeFormatter;
                                //We found miss match for a numeric formatter, possibly a mix of decimal and integer, so settle for default format
                                break;
                            }
                        }
                    }
                }
            }
            //If we still havent found a formatter, check if we have an initialformatter, use that
            //If everything fails, fallback to the resulttype
            return suggestedFormatter ?? resultTypeFormatter;
        }

        private static IDataFormatter DetermineFormatterForSameDataType(IDataFormatter suggestedFormatter,
                                                                        DataType resultDataType,
                                                                        IList<Pair<IDataFormatter, DataType>> input)
        {
            IDataFormatter resultTypeFormatter = resultDataType.Formatter;
            foreach (var it in input)
            {
                IDataFormatter inheritedColumnFormatter = it.First;
                DataType inheritedDataType = it.Second;
                // Reference equality on DataType, unlike the Equals-based membership test that
                // routed here; an input whose type is only Equals-equal to the result type is
                // skipped, and the fallback to the result type formatter applies.
                if (inheritedDataType == resultDataType)
                {
                    if (suggestedFormatter == null)
                    {
                        suggestedFormatter = inheritedColumnFormatter;
                    }
                    else if (!resultTypeFormatter.Equals(inheritedColumnFormatter))
                    {
                        //Intersection between the resultType formatter and a more general formatter, lets start with the resultTypeFormatter and
                        //compare it with other formatters later on in the loop.
                        if (suggestedFormatter.Equals(resultTypeFormatter))
                        {
                            // The suggestion was still the type default, so the first non-default
                            // formatter replaces it; later inputs are then compared against that
                            // one.
                            suggestedFormatter = inheritedColumnFormatter;
                        }
                        else if (!inheritedColumnFormatter.Equals(suggestedFormatter))
                        {
                            // Two different non-default formatters conflict, so neither wins; the
                            // loop stops and the type default is used. Example: inputs with two
                            // and four decimals give the plain default.
                            suggestedFormatter = resultTypeFormatter;
                            //We found miss match for a formatter, possibly a mix of decimal and integer, so settle for default format
                            break;
                        }
                    }
                }
            }
            return suggestedFormatter ?? resultTypeFormatter;
        }

        internal void SetNaturalSortOrder()
        {
            // Reference comparison with the shared String type instance.
            if (DataType != DataType.String)
            {
                throw ExceptionHelper.Argument("Cannot set Natural Sort Order on non-String column.");
            }

            // The culture is captured when this runs; later culture changes on the thread do not
            // affect the comparer.
            NaturalStringComparer comparer = new NaturalStringComparer(System.Threading.Thread.CurrentThread.CurrentCulture);

            Comparer = comparer;
        }

        internal bool TryGetProperty<T>(string propertyName, out T value)
        {
            // Both an existing name and a non-null value are required, so a name stored with null
            // reports false and value gets default.
            if (PropertyExists(propertyName) && HasPropertyValue(propertyName))
            {
                // Throws if the stored value is not a T.
                value = (T)GetProperty(propertyName);
                return true;
            }
            value = default(T);
            return false;
        }

        internal DataColumnType GetColumnType(IDataPropertyRegistry propertyRegistry)
        {
            return ((DataColumnType?)((IDataPropertiesAccessor)this).GetProperty(propertyRegistry, DataColumnProperties.DefaultProperties.ColumnType)).GetValueOrDefault();
        }

        internal void SetReadOnly(bool value)
        {
            isReadonly = value;
        }

        internal DataColumnProperties Clone()
        {
            // The clone wraps the same accessor, is writable, and has a wrapped container, so its
            // DataType can be set.
            return new DataColumnProperties((IDataPropertiesAccessor)column, false);
        }
    }
}
