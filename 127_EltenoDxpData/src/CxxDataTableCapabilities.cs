/*
 * Describes what a table of this kind supports to code that builds queries and markings. Nearly
 * every answer is a constant. The two marking limits come from the DataOptimizationSettings
 * service of the table's context, and the method registry is the LicensedMethodRegistry service. A
 * marking expression is accepted when a SelectionValidator visitor walks it without raising an
 * ExpressionTypeException.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Selections;
using Elteno.Dxp.Data.Visuals;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data
{
    internal sealed class CxxDataTableCapabilities : DataTableCapabilites
    {
        public CxxDataTableCapabilities(DataTable dataTable)
            : base(dataTable)
        {
        }

        public override bool ComputeMarkingAsSeparateQuery
        {
            get { return false; }
        }

        /// <summary>
        /// The setting is looked up in the context on every read, so a changed limit applies
        /// without creating a new capabilities object.
        /// </summary>
        public override int MarkingWhereClauseLimit
        {
            get { return DataTable.Context.GetService<DataOptimizationSettings>().MarkingWhereClauseLimit; }
        }

        public override bool HasCaseInsensitiveCollation
        {
            get { return false; }
        }

        public override int MarkingInQueryLimit
        {
            get { return DataTable.Context.GetService<DataOptimizationSettings>().MarkingInQueryLimit; }
        }

        public override IMethodRegistry MethodRegistry
        {
            get { return DataTable.Context.GetService<LicensedMethodRegistry>(); }
        }

        public override bool PerformsImplicitAggregation
        {
            get { return false; }
        }

        public override bool SupportsContinuousQueries
        {
            get { return false; }
        }

        public override bool IncludeNullValuesInHierarchyFilter
        {
            get { return true; }
        }

        public override bool SupportsKeyMethod
        {
            get { return false; }
        }

        public override bool SupportsBinning
        {
            get { return true; }
        }

        public override bool SupportsOverExpressions
        {
            get { return true; }
        }

        public override bool SupportsUnaggregatedQueries
        {
            get { return true; }
        }

        public override bool SupportsTopClause
        {
            get { return true; }
        }

        public override bool SupportsSmearedAggregations
        {
            get { return true; }
        }

        public override bool SupportsTupleIn
        {
            get { return true; }
        }

        public override bool SupportsCalculatedColumns
        {
            get { return true; }
        }

        public override bool SupportsSelectDistinct
        {
            get { return true; }
        }

        public override bool SupportsAggregationsInCalculatedColumns
        {
            get { return true; }
        }

        /// <summary>
        /// A threshold of zero, as returned here regardless of the table.
        /// </summary>
        public override double PositiveFilteringThreshold
        {
            get { return 0.0;  }
        }

        public override bool FilteredByOthersEnabled
        {
            get { return true; }
        }

        public override string SplitMethodName
        {
            get { return "Split"; }
        }

        public override string SubstringMethodName
        {
            get { return "Substring"; }
        }

        /// <summary>
        /// Null here, while the split and substring members return method names.
        /// </summary>
        public override string WhenBetweenMethodName
        {
            get { return null; }
        }

        public override RelativeTimeCapabilities RelativeTimeCapabilities
        {
            get { return null;  }
        }

        public override bool SupportsOrderedAggregatedQueries
        {
            get { return true; }
        }
        
        public override bool SupportsMatchTextFunction(DataColumn dataColumn)
        {
            return true;
        }

        /// <summary>
        /// Only ExpressionTypeException becomes a false result with the user message; any other
        /// exception thrown by the validator propagates to the caller.
        /// </summary>
        public override bool SupportsMarkingExpression(Selection expression, out string errorMessage)
        {
            try
            {
                var validator = new SelectionValidator(DataTable);
                expression.Accept(validator);

                errorMessage = null;
                return true;
            }
            catch (ExpressionTypeException x)
            {
                errorMessage = ExceptionHelper.GetUserMessageOrMessage(x);
                return false;
            }
        }

        /// <summary>
        /// Always returns false and leaves the dictionary unchanged.
        /// </summary>
        public override bool TryGetAvailabilityErrors(Dictionary<string, string> errors)
        {
            return false;
        }

        /// <summary>
        /// Every name maps to itself and always succeeds; for example "Split" yields "Split".
        /// </summary>
        public override bool TryGetCorrespondingMethod(string methodName, out string correspondingMethodName)
        {
            correspondingMethodName = methodName;
            return true;
        }
    }
}
