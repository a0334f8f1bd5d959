/*
 * Declares a UI-only method named $csearch that exists to be offered and inserted as text. It
 * supplies a description, a section, the template $csearch([],"") and an insertion point. Asking
 * for its query operator name throws InvalidOperation.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Methods.InternalMethods {
    [DoNotUseOutsideAssembly]
    internal sealed class PreprocessorCSearchMethod : DataMethod, IInsertExpression, IPublicMethod {
        public PreprocessorCSearchMethod() : base("$csearch", "Elteno") {
        }
        public string Description {
            get { return Resources.CSearch_Description; }
        }
        public string Section {
            get { return Sections.PropertyFunctions; }
        }
        public override DataMethodCategory MethodCategory {
            get {
                return DataMethodCategory.ColumnMethod;
            }
        }
        public string DisplayName {
            get { return "$csearch"; }
        }
        public string ExpressionString {
            get { return "$csearch([],\"\")"; }
        }
        public int InsertionPoint {
            // Counting five characters back from the end of the template lands between its square
            // brackets.
            get { return -5; }
        }
        internal override string QueryOperatorName {
            get { throw Elteno.Dxp.Internal.Utilities.ExceptionHelper.InvalidOperation("Invalid function call.", new object[0]); }
        }
        internal override bool IsUISupportOnly {
            get { return true; }
        }
    }
}
