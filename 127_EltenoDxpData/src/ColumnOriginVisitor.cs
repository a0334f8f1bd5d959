/*
 * Declares a visitor over column origins, with one abstract Visit overload for each ColumnOrigin
 * kind, and each overload returns a result of type T. A subclass must implement every overload.
 * The compiler picks the overload from the static type of the argument, so callers need a value
 * typed as the concrete origin class.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data
{
    internal abstract class ColumnOriginVisitor<T>
    {
        public abstract T Visit(ColumnOrigin.SourceColumnOrigin origin);
        public abstract T Visit(ColumnOrigin.CombinedColumnOrigin origin);
        public abstract T Visit(ColumnOrigin.IndirectColumnOrigin origin);
        public abstract T Visit(ColumnOrigin.InvalidColumnOrigin origin);
        public abstract T Visit(ColumnOrigin.IndexSetOrigin origin);
        /// <summary>
        /// ValidConstantOrigin is generic, so this overload adds its own type parameter T2 and
        /// accepts a constant origin of any value type with a single implementation.
        /// </summary>
        public abstract T Visit<T2>(ColumnOrigin.ValidConstantOrigin<T2> origin);
        public abstract T Visit(ColumnOrigin.InvalidConstantOrigin origin);
        public abstract T Visit(ColumnOrigin.ColumnNamesOrigin origin);
        public abstract T Visit(ColumnOrigin.ArgumentLessMethodOrigin origin);
        public abstract T Visit(ColumnOrigin.SelectionOrigin origin);
        public abstract T Visit(ColumnOrigin.SubsetsOrigin origin);
        public abstract T Visit(ColumnOrigin.LowLevelExpressionOrigin origin);
        public abstract T Visit(ColumnOrigin.DocumentPropertyOrigin origin);
        public abstract T Visit(ColumnOrigin.DataTablePropertyOrigin origin);
        public abstract T Visit(ColumnOrigin.ColumnPropertyOrigin origin);
        public abstract T Visit(ColumnOrigin.ColumnPropertyUnknownColumnOrigin origin);
        public abstract T Visit(ColumnOrigin.PossiblyUsedPreprocessorPropertiesOrigin origin);
        public abstract T Visit(ColumnOrigin.DataFunctionPropertyOutputColumnOrigin origin);
        public abstract T Visit(ColumnOrigin.ExpressionFunctionOrigin origin);
    }
}
