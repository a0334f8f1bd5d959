/*
 * Declares a non-row-based internal method, _InternalSortBy, whose return type matches its first
 * argument; the first argument is followed by a string and Undefined's multiple-arguments type.
 * AddMethods adds one instance per entry in DataType.AvailableDataTypes, and all instances share
 * one operator name, Name.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using System;
namespace Elteno.Dxp.Data.Methods.InternalMethods {
    [DoNotUseOutsideAssembly]
    internal class SortByMethod : NcfeMethodBase {
        public SortByMethod(DataType returnType)
            : base("_InternalSortBy", returnType, new ImmutableList<CalculationType>(returnType.CalculationType, DataType.String.CalculationType, DataType.Undefined.MultipleArgumentsCalculationType)) {
        }
        public override bool RowBased {
            get { return false; }
        }
        internal override string QueryOperatorName {
            get { return Name; }
        }
        public static void AddMethods(System.Collections.Generic.IList<DataMethod> methods) {
            foreach (DataType t in DataType.AvailableDataTypes) {
                methods.Add(new SortByMethod(t));
            }
        }
    }
}
