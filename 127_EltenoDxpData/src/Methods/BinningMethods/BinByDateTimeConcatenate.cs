/*
 * Declares a string-returning column method, BinByDateTimeConcatenate, registered for Date,
 * DateTime and Time inputs. The constructor builds its argument list once and ArgumentTypes serves
 * it, while GetReturnType decides whether a given argument list fits this variant. The class
 * cannot calculate: CalculateColumn always throws NotSupported. Only the metadata here (types,
 * operator name, the Formatter column property) describes the method.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Methods.BinningMethods {
    [DoNotUseOutsideAssembly]
    class BinByDateTimeConcatenate : DataMethod, INcfeMethod, IMetadataUsageProvider {
        private readonly DataType inputType;
        private readonly ImmutableList<CalculationType> argumentTypes;
        public BinByDateTimeConcatenate(DataType inputType) : base("BinByDateTimeConcatenate", "Elteno") {
            this.inputType = inputType;
            // The slots are the input column, a string, two integers, and then Integer's
            // multiple-arguments calculation type as the fifth entry.
            argumentTypes = new ImmutableList<CalculationType>(this.inputType.CalculationType, DataType.String.CalculationType, DataType.Integer.CalculationType, DataType.Integer.CalculationType, DataType.Integer.MultipleArgumentsCalculationType);
        }
        public DataType ResultType {
            get { return DataType.String; }
        }
        public IList<string> ColumnPropertiesUsed {
            get {
                return new List<string> { "Formatter" };
            }
        }
        public IList<string> DataTablePropertiesUsed {
            get { return new List<string>(); }
        }
        public ImmutableList<CalculationType> ArgumentTypes {
            get { return argumentTypes; }
        }
        public bool RowBased {
            get { return false; }
        }
        public bool IsConstant {
            get { return false; }
        }
        public override DataMethodCategory MethodCategory {
            get {
                return DataMethodCategory.ColumnMethod;
            }
        }
        internal override string QueryOperatorName {
            get {
                // The input type's Name is added after a dollar sign, which gives each registered
                // variant its own operator name.
                return Name + "$" + inputType.Name;
            }
        }
        [DoNotUseOutsideAssembly]
        internal override bool CreateOperatorDefinedListComparer {
            get { return true; }
        }
        public static void AddMethods(List<DataMethod> dataMethods) {
            dataMethods.Add(new BinByDateTimeConcatenate(DataType.Date));
            dataMethods.Add(new BinByDateTimeConcatenate(DataType.DateTime));
            dataMethods.Add(new BinByDateTimeConcatenate(DataType.Time));
        }
        public CalculationType GetReturnType(IList<CalculationType> arguments) {
            // At least four arguments are needed, and the first must have this exact DataType
            // instance. For example, three arguments, or a Date column given to the DateTime
            // variant, yield null, while four or more matching ones yield the string type.
            // Arguments after the first are not type-checked here.
            if (arguments.Count < 4 || !ReferenceEquals(arguments[0].DataType, inputType)) {
                return null;
            }
            return DataType.String.CalculationType;
        }
        public CxxDataColumn CalculateColumn(CalculationContext context, CxxDataColumn[] arguments) {
            throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.NotSupported("Not supported in the old engine.", new object[0]);
        }
    }
}
