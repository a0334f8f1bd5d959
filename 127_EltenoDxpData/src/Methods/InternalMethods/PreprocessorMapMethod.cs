/*
 * Declares a UI-only method named $map that is offered for text insertion. It supplies a
 * description, a section and the template $map("",""). Requesting its query operator name throws
 * InvalidOperation.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Internal;
namespace Elteno.Dxp.Data.Methods.InternalMethods {
    [DoNotUseOutsideAssembly]
    internal sealed class PreprocessorMapMethod : DataMethod, IInsertExpression, IPublicMethod {
        public PreprocessorMapMethod() : base("$map", "Elteno") {
        }
        public string Description {
            get { return Resources.MapMethod_Description; }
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
            get { return "$map"; }
        }
        public string ExpressionString {
            get { return "$map(\"\",\"\")"; }
        }
        public int InsertionPoint {
            // Counting five characters back from the end of the template lands inside its first
            // pair of quotes.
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
