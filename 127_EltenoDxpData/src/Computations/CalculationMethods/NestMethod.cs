/*
 * Represents the NEST keyword as a DataMethod used only for listing and inserting into
 * expressions. It is flagged IsUISupportOnly, and reading QueryOperatorName always throws. Its
 * name is inserted with a trailing space.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class NestMethod : DataMethod, IInsertExpression, IPublicMethod {
        public NestMethod() : base("NEST".ToUpperInvariant(), "Elteno") { }

        public string Description { get { return Resources.NestMethod_Description; } }
        public string Section { get { return Sections.Keywords; } }

        // Not normally used
        public override DataMethodCategory MethodCategory { get { return DataMethodCategory.ColumnMethod; } }

        public string DisplayName { get { return Resources.NestMethod_DisplayName; } }

        internal override bool IsUISupportOnly { get { return true; } }
        internal override string QueryOperatorName { get { throw ExceptionHelper.InvalidOperation("Not a real method."); } }

        /// <summary>
        /// The inserted text is "NEST " with a trailing space, so the following operand is
        /// separated from the keyword.
        /// </summary>
        public string ExpressionString { get { return Name + " "; } }

        public int InsertionPoint { get { return 0; } }
    }
}
