/*
 * Describes a row-based column method, Decimal128ToDotNetDecimal, whose result type is Currency
 * and whose single argument is a column of the type passed to the constructor. It supplies only
 * metadata: calculating a column always throws NotSupported, and it reports no column or table
 * properties as used.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Methods.ConversionMethods {
    [DoNotUseOutsideAssembly]
    class Decimal128ToDotNetDecimalMethod : DataMethod, INcfeMethod, IMetadataUsageProvider {
        private readonly DataType inputType;
        private readonly ImmutableList<CalculationType> argumentTypes;
        public Decimal128ToDotNetDecimalMethod(DataType inputType) : base("Decimal128ToDotNetDecimal", "Elteno") {
            this.inputType = inputType;
            argumentTypes = CalculationType.Columns(this.inputType);
        }
        public override DataMethodCategory MethodCategory {
            get {
                return DataMethodCategory.ColumnMethod;
            }
        }
        public bool RowBased {
            get { return true; }
        }
        public bool IsConstant {
            get { return false; }
        }
        public DataType ResultType {
            get { return DataType.Currency; }
        }
        public ImmutableList<CalculationType> ArgumentTypes {
            get { return argumentTypes; }
        }
        public IList<string> ColumnPropertiesUsed {
            get { return new List<string>(); }
        }
        public IList<string> DataTablePropertiesUsed {
            get { return new List<string>(); }
        }
        /// <summary>
        /// Unlike the binning methods, the operator name leaves out the input type, so instances
        /// built for different input types share one operator name.
        /// </summary>
        internal override string QueryOperatorName {
            get {
                return Name;
            }
        }
        public CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments) {
            throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.NotSupported("Not supported in the old engine.", new object[0]);
        }
        public CalculationType GetReturnType(IList<CalculationType> arguments) {
            // Only the argument count is checked. Any single argument, whatever its type, yields
            // Currency, and zero or several arguments yield null.
            if (arguments.Count != 1) {
                return null;
            }
            return DataType.Currency.CalculationType;
        }
    }
}
