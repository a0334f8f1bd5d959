/*
 * Represents the OVER keyword as a listed, UI-only DataMethod. Reading QueryOperatorName always
 * throws. Unlike the other keyword classes, it does not implement IInsertExpression, so it has no
 * ExpressionString or InsertionPoint.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class OverMethod : DataMethod, IPublicMethod {
        public OverMethod() : base("OVER".ToUpperInvariant(), "Elteno") { }

        public string Description { get { return Resources.OverMethod_Description; } }
        public string Section { get { return Sections.Keywords; } }

        // Not normally used
        public override DataMethodCategory MethodCategory { get { return DataMethodCategory.ColumnMethod; } }

        public string DisplayName { get { return Resources.OverMethod_DisplayName; } }

        internal override bool IsUISupportOnly { get { return true; } }
        internal override string QueryOperatorName { get { throw ExceptionHelper.InvalidOperation("Not a real method."); } }
    }
}
