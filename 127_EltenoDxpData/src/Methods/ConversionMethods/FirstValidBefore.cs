using Elteno.Dxp.Data.Columns;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using System.Collections.Generic;
namespace Elteno.Dxp.Data.Methods.ConversionMethods {
    /// <summary>
    /// Data method for fixing missing values
    /// </summary>
    /// <typeparam name="T">The value type of the columns for which the method should apply.</typeparam>
    internal sealed class FirstValidBefore<T> : ColumnMethod<T> {
        /// <param name="resultType">The result type of the method.</param>
        public FirstValidBefore(Elteno.Dxp.Data.DataType resultType) : base("FirstValidBefore", "Elteno", resultType, false, new ImmutableList<CalculationType>(CalculationType.CreateColumnTypeInternal(resultType))) {
        }
        public override string Description {
            get {
                return Resources.FirstValidBefore_Description;
            }
        }
        public override string Section {
            get {
                return Sections.ConversionFunctions;
            }
        }
        public override string DisplayName {
            get { return Resources.FirstValidBefore_DisplayName; }
        }
        /// <summary>
        /// Kept so old expressions still parse, but hidden as obsolete and mapped to
        /// LastValidBefore.
        /// </summary>
        internal override bool IsObsolete {
            get { return true; }
        }
        /// <summary>
        /// Resolves to the LastValidBefore operator, so both names compute the same result.
        /// </summary>
        internal override string QueryOperatorName {
            get { return "LastValidBefore"; }
        }
        /// <summary>
        /// Not used. Implemented in LastValidBefore.
        /// </summary>
        protected override void CalculateColumnCore(ColumnBuilder<T> columnBuilder, int rowCount, IList<IDataColumn> arguments) {
            throw ExceptionHelper.InvalidOperation("Implemented by LastValidBefore", new object[0]);
        }
    }
}
