/*
 * Registers three variants of a non-row-based binning method named BinByDateTime, one each for
 * Time, Date and DateTime input columns, and each variant returns a string. Every variant takes a
 * column of its input type, a string column and an integer column. Each keeps its input type so
 * that QueryOperatorName can tell the variants apart.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Methods.BinningMethods {
    [DoNotUseOutsideAssembly]
    internal sealed class BinByDateTime : NcfeMethodBase, IPublicMethod {
        private readonly DataType inputType;
        /// <summary>
        /// The constructor is private, so AddMethods is the only place instances are made.
        /// </summary>
        private BinByDateTime(DataType inputType) : base("BinByDateTime", DataType.String, SpecifyArgumentTypes(inputType)) {
            this.inputType = inputType;
        }
        public override bool RowBased {
            get { return false; }
        }
        public string Description {
            get { return Resources.BinByDateTime_Description; }
        }
        public string Section {
            get { return Sections.BinningFunctions; }
        }
        public string DisplayName {
            get { return Resources.BinByDateTime_DisplayName; }
        }
        internal override IList<string> ColumnPropertiesUsed {
            get {
                return new List<string> { "Comparer", "Formatter" };
            }
        }
        internal override string QueryOperatorName {
            get {
                // The input type's string form is joined after a dollar sign, so the three
                // variants share one Name but still get distinct operator names.
                return Name + "$" + inputType;
            }
        }
        public static void AddMethods(List<DataMethod> dataMethods) {
            dataMethods.Add(new BinByDateTime(DataType.Time));
            dataMethods.Add(new BinByDateTime(DataType.Date));
            dataMethods.Add(new BinByDateTime(DataType.DateTime));
        }
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(DataType inputType) {
            return CalculationType.Columns(inputType, DataType.String, DataType.Integer);
        }
    }
}
