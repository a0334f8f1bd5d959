/*
 * Serves as the base for aggregation methods: a derived class supplies accumulators through
 * CreateAccumulatorCore(IDataColumn[]) and its result type, and internal callers build group
 * accumulators from column properties alone. Argument types either come from the constructor as
 * column calculation types or are filled in later by InitCustomArgumentTypes from
 * GetCustomArgumentTypes. InitCustomArgumentTypes has to run before GetReturnType whenever null
 * was passed, because the type check reads argTypes.Count. To pick a group accumulator, the method
 * creates one accumulator over placeholder columns, inspects which accumulator interfaces it
 * implements and returns the matching wrapper.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations
{
    /// <summary>
    /// An aggregation method is the user interface representation of an aggregation operation
    /// </summary>
    [ApiVersion("2.0")]
    public abstract class AggregationMethod : DataMethod, IPublicMethod, IAggregationMethod, IMetadataUsageProvider, IAbstraction
    {
		/// <summary>
		/// Null until InitCustomArgumentTypes fills it, when the constructor received no argument
		/// types.
		/// </summary>
		private ImmutableList<CalculationType> argTypes;

        [Protected]
		internal AggregationMethod(string name, string methodNamespace, bool validateNotEltenoNamespace, ImmutableList<DataType> argTypes) : base(name, methodNamespace)
        {
			// A null list is kept as null so that the lazy path through GetCustomArgumentTypes
			// stays open.
			this.argTypes = argTypes == null ? null : CalculationType.Columns(argTypes);

			if (validateNotEltenoNamespace)
			{
				// Both checks run only when validation is requested; a reserved method name throws
				// ArgumentException after the namespace check.
				ValidateNotEltenoNamespace();
				if (!DataMethod.IsMethodNameAllowed(name))
				{
					throw new ArgumentException(Localization.FormatInvariant("The name '{0}' is not valid for a custom method since it has been reserved for internal use. Select another name.", name));
				}
			}
        }

        /// <summary>
        /// Gets the method category
        /// </summary>
        public sealed override DataMethodCategory MethodCategory
        {
            [ApiVersion("2.0")]
            get { return DataMethodCategory.AggregationMethod; }
        }

        /// <summary>
        /// Gets the result data type.
        /// </summary>
        internal abstract DataType ResultType
        {
            get;
        }

        [ApiVersion("2.0")]
        protected abstract IAccumulator CreateAccumulatorCore(IDataColumn[] arguments);

        /// <summary>
        /// Creates an accumulator used to perform calculations
        /// </summary>
        /// <param name="arguments">The arguments sent to the aggregation method</param>
        /// <returns>A new accumulator</returns>
        [DoNotUseOutsideAssembly]
        internal IAccumulator CreateAccumulator(IList<DataColumnProperties> arguments)
        {
            // Because arguments is an IList, this call binds to the private overload, which wraps
            // each properties object in a placeholder column before calling the derived
            // implementation.
            return CreateAccumulatorCore(arguments);
        }

        /// <summary>
        /// Creates a group accumulator matching the kind of accumulator this method produces.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal IGroupAccumulator CreateGroupAccumulator(IList<DataColumnProperties> arguments)
        {
            // This accumulator is only inspected; each wrapper receives the method and the
            // argument properties rather than this instance.
            IAccumulator accumulator = CreateAccumulatorCore(arguments);
            // The order of the checks decides ties: an accumulator that is both iterative and
            // sorted gets an iterative wrapper, and one that is only dependent falls through to
            // the last case.
            if (accumulator is IIterativeAccumulator)
            {
                if (accumulator is IDependentAccumulator)
                {
                    return new IterativeDependentAccumulatorGroupWrapper(this, arguments);
                }
                return new IterativeAccumulatorGroupWrapper(this, arguments);
            }
            if (accumulator is ISortedAccumulator)
            {
                if (accumulator is IDependentAccumulator)
                {
                    return new SortedDependentAccumulatorGroupWrapper(this, arguments);
                }
                return new SortedAccumulatorGroupWrapper(this, arguments);
            }
            if (accumulator is IDependentAccumulator)
            {
                return new DependentAccumulatorGroupWrapper(this, arguments);
            }
            // Reached when the accumulator implements none of the iterative, sorted or dependent
            // interfaces.
            throw new InvalidOperationException("No suitable accumulator.");
        }

        private IAccumulator CreateAccumulatorCore(IList<DataColumnProperties> arguments)
        {
            IDataColumn[] columns = new IDataColumn[arguments.Count];
            int index = 0;
            foreach (DataColumnProperties properties in arguments)
            {
                // Placeholder columns expose only Properties, so a derived CreateAccumulatorCore
                // that reads Hierarchy or RowValues at creation gets NotSupportedException.
                columns[index++] = new DummyDataColumn(properties);
            }
            return CreateAccumulatorCore(columns);
        }

        /// <summary>
        /// Description
        /// </summary>
        public abstract string Description
        {
            [ApiVersion("2.0")]
            get;
        }

        /// <summary>
        /// Display name
        /// </summary>
        public abstract string DisplayName
        {
            [ApiVersion("2.0")]
            get;
        }

		internal sealed override void InitCustomArgumentTypes()
		{
			if (argTypes == null)
			{
				// Runs at most once with effect: a list passed to the constructor is never
				// replaced.
				argTypes = GetCustomArgumentTypes();
			}
		}

		internal virtual ImmutableList<CalculationType> GetCustomArgumentTypes()
		{
			// Thrown when a derived class neither passed argument types to the constructor nor
			// overrides this method.
			throw new InvalidOperationException(); // Abstract method (no default implementation).
		}

		// ------------------
		// IAggregationMethod

		DataType IAggregationMethod.ResultType
		{
			get { return ResultType; }
		}

		ImmutableList<CalculationType> IAggregationMethod.ArgumentTypes
		{
			get { return argTypes; }
		}

		CalculationType IAggregationMethod.GetReturnType(IList<CalculationType> arguments)
		{
			// Any argument that is not a column, or has an undefined type, yields no return type.
			if (!CalculationType.AreAllColumnsAndNotUndefined(arguments))
			{
				return null;
			}

			List<DataType> types = new List<DataType>(arguments.Count);
			foreach (CalculationType i in arguments)
			{
				types.Add(i.DataType);
			}

			// Matching needs the same count and equal data types position by position; for example
			// two declared types against three arguments returns null without comparing any type.
			if (types.Count == argTypes.Count)
			{
				bool equal = true;
				for (int i = 0; i < types.Count; i++)
				{
					if (!types[i].Equals(argTypes[i].DataType))
					{
						equal = false;
						break;
					}
				}
				if (equal)
				{
					return this.ResultType.CalculationType;
				}
			}
			return null;
		}

		IGroupAccumulator IAggregationMethod.CreateGroupAccumulator(IList<DataColumnProperties> arguments)
		{
			return CreateGroupAccumulator(arguments);
		}

		bool IAggregationMethod.TryCreateCxxWorker(out Cxx.CxxIterativeAggregationOpWorker worker)
		{
			return TryCreateCxxWorker(out worker);
		}

		/// <summary>
		/// Creates the cxx world worker.
		/// </summary>
		/// <param name="worker"></param>
		/// <returns></returns>
		[Protected]
		internal virtual bool TryCreateCxxWorker(out Cxx.CxxIterativeAggregationOpWorker worker)
		{
			// The default offers no native worker; the out parameter is set to null because C#
			// requires it to be assigned.
			worker = null;
			return false;
		}

		/// <summary>
		/// Returns the section in which this method should appear
		/// </summary>
		public virtual string Section
		{
			[ApiVersion("2.0")]
			get { return Sections.StatisticalFunctions; }
		}

		/// <summary>
		/// Returns suggested resize size based on current size
		/// </summary>
		/// <param name="currentSize"></param>
		/// <returns></returns>
		[DoNotUseOutsideAssembly]
		internal static int GetSuggestedResizeSize(int currentSize)
		{
			// Capacity growth: 0 gives 8, 8 gives 16, 100000 gives 200000, and 100001 gives
			// 110001, so large buffers grow linearly instead of doubling.
			if (currentSize == 0)
			{
				return 8;
			}
			if (currentSize > 100000)
			{
				return currentSize + 10000;
			}
			return currentSize * 2;
		}

		#region IMetadataUsageProvider Members

		IList<string> IMetadataUsageProvider.ColumnPropertiesUsed
		{
			get { return ColumnPropertiesUsed; }
		}

		IList<string> IMetadataUsageProvider.DataTablePropertiesUsed
		{
			// Aggregation methods report no data table properties; only the column list can be
			// overridden.
			get { return new string[0]; }
		}

		/// <summary>
		/// Used column properties
		/// </summary>
		internal virtual IList<string> ColumnPropertiesUsed
		{
			get { return new string[0]; }
		}

		#endregion

		#region Abstraction
		/// <summary>
		/// True if the method is abstract and thus cannot be shown in the user interface
		/// </summary>
		public abstract bool Abstraction
		{
			[ApiVersion("2.0")]
			get;
		}

		/// <summary>
		/// Minimal column that carries properties so an accumulator can be created before any row
		/// data exists.
		/// </summary>
		private class DummyDataColumn : IDataColumn
		{
			readonly DataColumnProperties properties;

			public DummyDataColumn(DataColumnProperties properties)
			{
                this.properties = properties;
			}

			#region IDataColumn Members

			public DataColumnProperties Properties
			{
				get { return properties; }
			}

			public DataHierarchy Hierarchy
			{
				get { throw new NotSupportedException(); }
			}

			public DataValueCollection RowValues
			{
				get { throw new NotSupportedException(); }
			}

			#endregion
		}
		#endregion
	}
}
