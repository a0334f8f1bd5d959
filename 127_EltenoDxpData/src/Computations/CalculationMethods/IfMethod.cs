/*
 * Implements a generic multi-branch "If". Arguments arrive as condition/value pairs followed by
 * one final fallback value. The row calculation scans the pairs in order and returns the value of
 * the first true condition, or the fallback if none is true. SpecifyArgumentTypes builds the
 * matching signature from the requested result type. Because the method is built with
 * MethodProperties.None, null arguments reach the body and are handled there explicitly.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class IfMethod<T> : RowMethod<T> {
        public IfMethod(DataType resultType)
            : base("If", "Elteno", resultType, MethodProperties.None, SpecifyArgumentTypes(resultType)) { }

        /// <summary>
        /// The signature has four entries: Boolean, the result type, a repeatable block made from
        /// the (Boolean, result type) pair, and a final result type. This matches condition, value,
        /// further condition/value pairs, then the fallback.
        /// </summary>
        private static ImmutableList<CalculationType> SpecifyArgumentTypes(DataType resultType) {
            List<CalculationType> resultArgumentTypes = new List<CalculationType>();
            resultArgumentTypes.Add(DataType.Boolean.CalculationType);
            resultArgumentTypes.Add(resultType.CalculationType);
            return new ImmutableList<CalculationType>(DataType.Boolean.CalculationType, resultType.CalculationType, CalculationType.CreateMultipleArguments(resultArgumentTypes), resultType.CalculationType);
        }

        protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<T> result) {
            DataValue<bool> containingArg = null;
            //Loop through every condition until one result is found.
            for (int i = 0; i < arguments.Length - 1; i += 2) {
                containingArg = (DataValue<bool>)arguments[i];
                // A null condition ends evaluation with a null result, even if a later condition
                // would be true. For example, [null, 1, true, 2, 3] gives null, not 2.
                if (!containingArg.HasValidValue) {
                    result.SetNullValue();
                    return;
                }
                DataValue<T> whenArg = (DataValue<T>)arguments[i + 1];
                // The first true condition wins, and its value is copied as-is, including null.
                // For example, [false, 1, true, 2, 3] gives 2.
                if (containingArg.ValidValue) {
                    if (whenArg.HasValidValue)
                        result.ValidValue = whenArg.ValidValue;
                    else
                        result.SetNullValue();
                    return;
                }
            }

            // Nothing was found. Return else condition
            DataValue<T> elseArg = (DataValue<T>)arguments[arguments.Length - 1];
            // This branch is reached only when every condition was valid and false. For example,
            // [false, 1, false, 2, 3] gives 3.
            if (elseArg.HasValidValue)
                result.ValidValue = elseArg.ValidValue;
            else
                result.SetNullValue();
        }

        public override string Description { get { return Resources.IfMethod_Description; } }
        public override string Section { get { return Sections.LogicalFunctions; } }
        public override string DisplayName { get { return Resources.IfMethod_DisplayName; } }
        internal override string QueryOperatorName { get { return Name; } }
    }
}
