/*
 * Packages the outcome of verifying an external action's information flow as one of three kinds:
 * an error, a diff without a column origin, or a diff together with a column origin. The private
 * constructor is reached only through the static factories, so each instance holds either an error
 * or a diff, never both. Callers tell the kinds apart with TryGetError, TryGetDiff and
 * CanBeSigned.
 */
using Elteno.Dxp.Data.DataFunctions;
namespace Elteno.Dxp.Application.Actions
{
    internal sealed class InformationFlowVerificationResult
    {
        readonly InformationFlowVerificationError _error;
        readonly InformationFlowDiff _informationFlowDiff;
        readonly ExternalActionColumnOrigin _columnOrigin;

        InformationFlowVerificationResult(InformationFlowVerificationError error, InformationFlowDiff informationFlowDiff, ExternalActionColumnOrigin columnOrigin)
        {
            _error = error;
            _informationFlowDiff = informationFlowDiff;
            _columnOrigin = columnOrigin;
        }

        public static InformationFlowVerificationResult CreateColumnOriginError(System.Collections.Generic.HashSet<string> invalidReasons) 
            => new InformationFlowVerificationResult(InformationFlowVerificationError.CreateColumnOriginError(invalidReasons), null, null);

        public static InformationFlowVerificationResult CreateError(InformationFlowVerificationError error)
            => new InformationFlowVerificationResult(error, null, null);

        /// <summary>
        /// Holds a diff but no column origin, so TryGetDiff succeeds while CanBeSigned returns
        /// false.
        /// </summary>
        public static InformationFlowVerificationResult CreateUnsupportedDataOrigin(InformationFlowDiff informationFlowDiff)
            => new InformationFlowVerificationResult(null, informationFlowDiff, null);

        public static InformationFlowVerificationResult Create(InformationFlowDiff informationFlowDiff, ExternalActionColumnOrigin columnOrigin)
            => new InformationFlowVerificationResult(null, informationFlowDiff, columnOrigin);

        public InformationFlowDiff InformationFlowDiff => _informationFlowDiff;

        public ExternalActionColumnOrigin ColumnOrigin => _columnOrigin;

        /// <summary>
        /// True only for results built by Create; error results and unsupported-origin results have
        /// a null column origin.
        /// </summary>
        public bool CanBeSigned()
            => ColumnOrigin != null;

        /// <summary>
        /// Succeeds whenever a diff is held, including the unsupported-origin case; the error out
        /// value is filled in either way and is null whenever this returns true.
        /// </summary>
        public bool TryGetDiff(out InformationFlowDiff informationFlowDiff, out InformationFlowVerificationError error)
        {
            error = _error;
            informationFlowDiff = _informationFlowDiff;
            return informationFlowDiff != null;
        }

        public bool TryGetError(out InformationFlowVerificationError error)
        {
            error = _error;
            return !(error is null);
        }
    }
}
