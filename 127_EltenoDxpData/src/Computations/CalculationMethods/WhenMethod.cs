/*
 * Represents the WHEN keyword as a DataMethod used only for listing and inserting into
 * expressions. It is flagged IsUISupportOnly, and QueryOperatorName always throws. It shares the
 * CASE description with ELSE and END.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class WhenMethod : DataMethod, IInsertExpression, IPublicMethod {
        public WhenMethod() : base("when".ToUpperInvariant(), "Elteno") { }

        public string Description { get { return Resources.CaseMethod_Description; } }
        public string Section { get { return Sections.Keywords; } }

        // Not normally used
        public override DataMethodCategory MethodCategory { get { return DataMethodCategory.ColumnMethod; } }

        public string DisplayName { get { return Resources.WhenMethod_DisplayName; } }

        internal override bool IsUISupportOnly { get { return true; } }
        internal override string QueryOperatorName { get { throw ExceptionHelper.InvalidOperation("Not a real method."); } }

        /// <summary>
        /// The inserted text is "WHEN " so that the condition typed next is separated from the
        /// keyword.
        /// </summary>
        public string ExpressionString { get { return Name + " "; } }

        public int InsertionPoint { get { return 0; } }
    }
}
