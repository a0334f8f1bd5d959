using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Visuals.Components
{
    /// <summary>
    /// Column driven by an expression string; IsValid, ErrorKey and InvalidWarningMessage describe
    /// whether it can be used.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal interface IExpressionColumn 
    {
        string Expression { get; set; }
        AxisExpressionParsed InternalExpression { get; set; }
        AxisExpressionTypeChecked InternalExpressionTypeChecked { get; }
        string ErrorKey { get; }
        bool IsInner { get; }
        bool IsValid { get; }
        bool IsEmpty { get; }
        bool GenerateNumericColumn { get; }
        /// <summary>
        /// Try pattern: check the return value before using expression.
        /// </summary>
        bool TryGetTypeCheckedInternalExpression(out AxisExpressionTypeChecked expression);
        bool ErrorIfInvalid { get; }
        Pair<string, string> InvalidWarningMessage { get; }
        void EnsureInvariants();

		/// <summary>
		/// The axis expression id make sure that we show the changes the users make correctly in axis selectors by showing warning if it is invalid or erasing any warnings that might have existed.
		/// </summary>
		string Id { get; }
	}
}
