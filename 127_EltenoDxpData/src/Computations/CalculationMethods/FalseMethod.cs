/*
 * Represents the FALSE literal keyword as a DataMethod that exists only so it can be listed and
 * inserted into expressions. It is flagged IsUISupportOnly, and QueryOperatorName always throws.
 * Its name reaches the base upper-cased, and ExpressionString inserts it with no trailing space.
 */
using System;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods {
    [DoNotUseOutsideAssembly]
    internal class FalseMethod : DataMethod, IInsertExpression, IPublicMethod {
        public FalseMethod() : base("false".ToUpperInvariant(), "Elteno") { }

        public string Description { get { return Resources.FalseMethod_Description; } }
        public string Section { get { return Sections.Keywords; } }

        // Not normally used
        public override DataMethodCategory MethodCategory { get { return DataMethodCategory.ColumnMethod; } }

        public string DisplayName { get { return Resources.FalseMethod_DisplayName; } }

        internal override bool IsUISupportOnly { get { return true; } }
        internal override string QueryOperatorName { get { throw ExceptionHelper.InvalidOperation("Not a real method."); } }
        
        /// <summary>
        /// The inserted text is the complete literal "FALSE". Nothing is expected to follow it, so
        /// no space is appended.
        /// </summary>
        public string ExpressionString { get { return Name; } }

        public int InsertionPoint { get { return 0; } }
    }
}
