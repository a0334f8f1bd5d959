/*
 * Represents the DISTINCT keyword as a DataMethod, so that it can be listed and inserted into
 * expressions. It is marked IsUISupportOnly and has no real query operator: reading
 * QueryOperatorName always throws. Its name is upper-cased before it reaches the base, and
 * ExpressionString adds a trailing space after it.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class DistinctMethod : DataMethod, IInsertExpression, IPublicMethod {
        public DistinctMethod() : base("distinct".ToUpperInvariant(), "Elteno") { }

        public string Description { get { return Resources.DistinctMethod_Description; } }
        public string Section { get { return Sections.Keywords; } }

        // Not normally used
        public override DataMethodCategory MethodCategory { get { return DataMethodCategory.ColumnMethod; } }

        public string DisplayName { get { return Resources.DistinctMethod_DisplayName; } }

        internal override bool IsUISupportOnly { get { return true; } }
        internal override string QueryOperatorName { get { throw ExceptionHelper.InvalidOperation("Not a real method."); } }

        /// <summary>
        /// The trailing space means the inserted text is "DISTINCT " and leaves room for whatever
        /// follows the keyword.
        /// </summary>
        public string ExpressionString { get { return Name + " "; } }

        public int InsertionPoint { get { return 0; } }
    }
}
