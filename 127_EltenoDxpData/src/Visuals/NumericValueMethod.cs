/*
 * Declares the "NumericValue" column method, which gives a Real for one column argument. It has no
 * managed computation: CalculateColumn always throws, so the value is only produced through the
 * "NumericValue" query operator. The method reports that it reads no column or table properties.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Visuals {
    /// <summary>
    /// Return an integer representing a value's position in the color axis
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class NumericValueMethod : DataMethod, INcfeMethod, IMetadataUsageProvider {
        private readonly ImmutableList<CalculationType> argumentTypes;

        public NumericValueMethod() : base("NumericValue", "Elteno") {
            // Built once from DataType.Undefined and handed out unchanged by ArgumentTypes.
            this.argumentTypes = CalculationType.Columns(DataType.Undefined);
        }

        #region INcfeMethod Members

        public DataType ResultType => DataType.Real;

        #endregion

        #region IMetadataUsageProvider Members

        /// <summary>
        /// A new empty list is returned on each read, so callers that add to it change nothing
        /// here. The same holds for DataTablePropertiesUsed below.
        /// </summary>
        public IList<string> ColumnPropertiesUsed => new List<string>();

        public IList<string> DataTablePropertiesUsed => new List<string>();

        #endregion

        public ImmutableList<CalculationType> ArgumentTypes => argumentTypes;

        public bool RowBased => true;

        public bool IsConstant => false;

        public override DataMethodCategory MethodCategory => DataMethodCategory.ColumnMethod;

        /// <summary>
        /// Gives Real only when there is exactly one argument and every argument is a column that
        /// is not undefined. Otherwise it gives null, for example for two columns or for a constant
        /// argument.
        /// </summary>
        public CalculationType GetReturnType(IList<CalculationType> arguments) {
            if (CalculationType.AreAllColumnsAndNotUndefined(arguments)) {
                if (arguments.Count == 1) {
                    return DataType.Real.CalculationType;
                }
            }
            return null;
        }

        /// <summary>
        /// Always throws InvalidOperation; callers must evaluate this method through a query
        /// instead.
        /// </summary>
        public CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments) {
            throw ExceptionHelper.InvalidOperation("This method is implemented in C++ - use queries instead");
        }

        internal override string QueryOperatorName => "NumericValue";
    }
}
