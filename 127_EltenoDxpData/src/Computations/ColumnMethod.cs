/*
 * Serves as the base for methods that compute an entire result column in one call, with T fixing
 * the .NET element type of that column. The constructors check that the declared result type
 * agrees with T. The INcfeMethod.CalculateColumn path wraps the native argument columns and
 * prepares a temporary column builder that uses the result type's formatter. It then lets the
 * derived CalculateColumnCore fill the builder and falls back to an all-null column when the row
 * count comes out wrong. GetReturnType expands a variable-argument slot into concrete types and
 * matches the call's arguments against them. As in aggregation methods, argument types may be
 * supplied late through InitCustomArgumentTypes, which must run before GetReturnType.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;
using Elteno.Dxp.Data.Computations.Internals;

namespace Elteno.Dxp.Data.Computations
{
    /// <summary>
    /// A column method is an explicit handler for calculating the values of a new data column. As the name implies it will create
    /// an entire column instead of values row by row.
    /// </summary>
    [ApiVersion("2.0")]
    public abstract class ColumnMethod<T> : DataMethod, IPublicMethod, INcfeMethod, IMetadataUsageProvider
    {
        private readonly DataType resultType;
        /// <summary>
        /// Not readonly, because InitCustomArgumentTypes may assign it after construction when null
        /// was passed.
        /// </summary>
        private ImmutableList<CalculationType> argumentTypes;

        /// <summary>
        /// Creates a column method. The result type will be inferred from the <typeparamref name="T"/>.
        /// </summary>
        [DoNotUseOutsideAssembly]
		internal ColumnMethod(string name, string methodNamespace, bool validateNotEltenoNamespace, ImmutableList<CalculationType> argumentTypes)
			: this(name, methodNamespace, DataType.ToDataType(typeof(T)), validateNotEltenoNamespace, argumentTypes)
		{
		}

        /// <summary>
        /// Creates a column method whose result type is dependent on the return type.
        /// </summary>
        internal ColumnMethod(string name, string methodNamespace, DataType resultType, bool validateNotEltenoNamespace, ImmutableList<CalculationType> argumentTypes)
			: this(name, methodNamespace, resultType, validateNotEltenoNamespace, null, argumentTypes)
		{
		}

		internal ColumnMethod(string name, string methodNamespace, DataType resultType, bool validateNotEltenoNamespace, IDataPropertiesAccessor mandatoryResultProperties, ImmutableList<CalculationType> argumentTypes)
			: base(name, methodNamespace, mandatoryResultProperties)
		{
			// A null result type is rejected before any other check.
			Robustness.ValidateArgumentNotNull("resultType", resultType);

			if (validateNotEltenoNamespace)
			{
				ValidateNotEltenoNamespace();
			}

			this.resultType = resultType;
			this.argumentTypes = argumentTypes;

			DataType type = DataType.ToDataType(typeof(T));
			// Undefined means T, or the given type, is not a supported data type.
			if (resultType == DataType.Undefined || type == DataType.Undefined)
			{
				throw new InvalidOperationException(Localization.FormatInvariant("The data type of this method is not valid. Change the type '{0}' to a supported type.", typeof(T).FullName));
			}

			// The types must be equal, with one exception: any two time types are accepted as
			// compatible even when they differ.
			if (!resultType.Equals(type) && !(resultType.IsTime && type.IsTime))
			{
				throw new ArgumentException(Localization.FormatInvariant("The infered type from '{0}' differs from the given '{1}'.", typeof(T).FullName, resultType.Name));
			}
		}

		[DoNotUseOutsideAssembly]
		CxxDataColumn INcfeMethod.CalculateColumn(CalculationContext context, CxxDataColumn[] arguments)
		{
			List<IDataColumn> scriptPlotArguments = new List<IDataColumn>(arguments.Length);

			foreach (CxxDataColumn cxxColumn in arguments)
			{
				// Each native column is wrapped so the derived implementation sees plain
				// IDataColumn arguments.
				IDataColumn column = new CachedDataColumn(cxxColumn);
				scriptPlotArguments.Add(column);
			}

			// Starts from the registry's standard properties and overrides Formatter so the new
			// column formats values the way its result type does.
			WrappedPropertyContainer wpc = new WrappedPropertyContainer(context.PropertyRegistry.GetStandardProperties());
			wpc.SetProperty("Formatter", ResultType.Formatter);

            using (DisposableCollection temporaryTables = new DisposableCollection())
            {
                // The builder gets a fresh GUID name and temporary origin, and it shares the
                // disposable collection that this using block disposes on exit.
                Data.Columns.ColumnBuilder<T> newColumnBuilder = new Data.Columns.ColumnBuilder<T>(context.Session, context.MethodRegistry, wpc, Guid.NewGuid().ToString(), ResultType, ColumnOrigin.Temporary, temporaryTables);
                int rowCount = context.RowCount;

                // The derived implementation is expected to add exactly rowCount values to the
                // builder.
                CalculateColumnCore(newColumnBuilder, rowCount, scriptPlotArguments);

                CxxDataColumn preValuesResultColumn = newColumnBuilder.Build();
                // A wrong value count does not throw: the built table is removed from the session
                // and replaced by a constant null column with rowCount rows.
                if (preValuesResultColumn.RowValues.Count != rowCount)
                {
                    context.Session.ColumnManager.Tables.Remove(preValuesResultColumn.TableId);
                    preValuesResultColumn = ColumnFactory.CreateConstantNullColumn(context.Session, context.MethodRegistry, ResultType, rowCount);
                }
                return preValuesResultColumn;
            }
        }

        [ApiVersion("2.0")]
        protected abstract void CalculateColumnCore(Data.Columns.ColumnBuilder<T> columnBuilder, int rowCount, IList<IDataColumn> arguments);

        [DoNotUseOutsideAssembly]
        bool INcfeMethod.RowBased
        {
            // The method works on whole columns, not row by row, and its result is never treated
            // as constant.
            get { return false; }
        }

        bool INcfeMethod.IsConstant
        {
            get { return false; }
        }

        ImmutableList<CalculationType> INcfeMethod.ArgumentTypes
        {
            get { return argumentTypes; }
        }

        DataType INcfeMethod.ResultType
        {
            get { return ResultType; }
        }

        [DoNotUseOutsideAssembly]
        CalculationType INcfeMethod.GetReturnType(IList<CalculationType> arguments)
        {
            // A copy is expanded so the declared argumentTypes list is never changed.
            List<CalculationType> types = new List<CalculationType>(argumentTypes);

            CalculationType variableArgument = null;
            // Only the first variable-argument slot is considered.
            foreach (CalculationType item in types)
            {
                if (item.VariableNumberOfArguments)
                {
                    variableArgument = item;
                    break;
                }
            }

            if (variableArgument != null)
            {
                // Fewer arguments than declared slots means the variable slot matches nothing, so
                // it is dropped.
                if (arguments.Count < types.Count)
                {
                    types.Remove(variableArgument);
                }
                else
                {
                    // A variable slot without nested types stays in the list as a single slot and
                    // is compared like any other type.
                    if (variableArgument.NestedTypes.Count > 0)
                    {
                        int idx = types.IndexOf(variableArgument);
                        // Example: declared [A, V] where V nests X, with 4 arguments, gives count
                        // 4 - 2 + 1 = 3, which yields [A, X, X, X, V] and then [A, X, X, X]. When
                        // V nests [X, Y], whole groups are inserted, so 4 arguments give count 3
                        // and the list becomes [A, X, Y, X, Y]; that is five slots, which fails
                        // the count check below.
                        int count = arguments.Count - types.Count + 1; // + 1 since the variable argument itself (e.g. the container) is removed
                        int i = 0;
                        while (i < count)
                        {
                            foreach (CalculationType nested in variableArgument.NestedTypes)
                            {
                                // Advancing the index after each insert keeps the nested types
                                // in their declared order.
                                types.Insert(idx++, nested);
                                // The counter advances per inserted type, but the check runs only
                                // after a full group, so the count can overshoot.
                                i++;
                            }
                        }
                        types.Remove(variableArgument);
                    }
                }
            }

            // After expansion, the number of slots must equal the number of arguments exactly.
            if (arguments.Count != types.Count)
            {
                return null;
            }

            bool equal = true;
            int n = 0;
            foreach (CalculationType item in types)
            {
                // A declared type with both object type and data type undefined works as a
                // wildcard, but only for an argument whose object type is undefined and whose data
                // type is defined; anything else fails the whole match.
                if (item.ObjectType == CalculationObjectType.Undefined && item.DataType == DataType.Undefined)
                {
                    if (arguments[n].ObjectType == CalculationObjectType.Undefined && arguments[n].DataType != DataType.Undefined)
                    {
                        n++;
                        continue;
                    }
                    equal = false;
                    break;
                }
                // Every other slot needs full CalculationType equality, including the object type,
                // not just the data type.
                if (!arguments[n].Equals(item))
                {
                    equal = false;
                    break;
                }
                n++;
            }
            if (equal)
            {
                return ResultType.CalculationType;
            }

            return null;
        }

        internal sealed override void InitCustomArgumentTypes()
        {
            if (argumentTypes == null)
            {
                // Lazy fill happens once; a list given to the constructor is kept.
                argumentTypes = GetCustomArgumentTypes();
            }
        }

        internal virtual ImmutableList<CalculationType> GetCustomArgumentTypes()
        {
            // Thrown when a derived class neither passed argument types nor overrides this method.
            throw new InvalidOperationException(); // Abstract method (no default implementation).
        }

        /// <summary>
        /// Gets the expected result type
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal DataType ResultType
        {
            get { return resultType; }
        }

        /// <summary>
        /// Gets the method category.
        /// </summary>
		[ApiVersion("2.0")]
		public sealed override DataMethodCategory MethodCategory
        {
			[ApiVersion("2.0")]
			get { return DataMethodCategory.ColumnMethod; }
        }

        /// <summary>
        /// Returns the description of this column method
        /// </summary>
		[ApiVersion("2.0")]
		public abstract string Description
        {
            [ApiVersion("2.0")]
            get;
        }

        /// <summary>
        /// Gets the Section name of this column method
        /// </summary>
        [ApiVersion("2.0")]
        public abstract string Section
        {
            [ApiVersion("2.0")]
            get;
        }

        /// <summary>
        /// Defaults to no column properties; the explicit interface member below forwards here, so
        /// overrides reach IMetadataUsageProvider callers.
        /// </summary>
        internal virtual IList<string> ColumnPropertiesUsed
        {
            get { return new string[0]; }
        }

        IList<string> IMetadataUsageProvider.ColumnPropertiesUsed
        {
            get { return ColumnPropertiesUsed; }
        }

        IList<string> IMetadataUsageProvider.DataTablePropertiesUsed
        {
            // Column methods report no data table properties, and this member cannot be
            // overridden.
            get { return new string[0]; }
        }

        /// <summary>
        /// Display name
        /// </summary>
		[ApiVersion("2.0")]
		public abstract string DisplayName
        {
            [ApiVersion("2.0")]
            get;
        }
    }
}
