/*
 * Walks a typechecked expression tree and records every implementation method whose required
 * license is not enabled in the given LicenseManager. Function calls, binary and unary operators,
 * null comparisons and search comparisons each have their method checked before the node is handed
 * to the base visitor. Findings accumulate in NonLicensedFunctionCalls, which the caller reads
 * once the visit is done. The dictionary is never cleared, so reusing one instance across trees
 * merges their results.
 */
using System.Collections.Generic;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
    /// <summary>
    /// Checks if all methods are allowed.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class CheckLicense : TypecheckedSqlAstVisitor
    {
        private readonly LicenseManager licenseManager;

        /// <summary>
        /// Keyed by method name. A method used several times appears once, mapped to the license
        /// recorded for its last use.
        /// </summary>
        private readonly Dictionary<string, ILicensedFeature> nonLicensedFunctionCalls;

        /// <summary>
        /// Constructor that can be used to check if all methods in a sql tree are allowed.
        /// </summary>
        /// <param name="licenseManager">Current license manager.</param>
        /// <exception cref="ArgumentNullException"><paramref name="licenseManager"/> is null.</exception>
        internal CheckLicense(LicenseManager licenseManager)
        {
            Robustness.ValidateArgumentNotNull("licenseManager", licenseManager);

            this.licenseManager = licenseManager;
            nonLicensedFunctionCalls = new Dictionary<string, ILicensedFeature>();
        }

        /// <summary>
        /// Gets the dictionary holding methods and their required license for all non licensed methods found.
        /// </summary>
        internal IDictionary<string, ILicensedFeature> NonLicensedFunctionCalls
        {
            get { return nonLicensedFunctionCalls; }
        }

        public override void Visit(TypecheckedFunctionCall functionCall)
        {
            ValidateMethodLicense(functionCall.ImplementationMethod);
            // After the license check the node goes to the base visitor's Visit so that its
            // default handling still runs.
            base.Visit(functionCall);
        }

        public override void Visit(TypecheckedBinaryOperator binaryOperator)
        {
            ValidateMethodLicense(binaryOperator.ImplementationMethod);
            base.Visit(binaryOperator);
        }

        public override void Visit(TypecheckedNullComparison nullComparison)
        {
            ValidateMethodLicense(nullComparison.ImplementationMethod);
            base.Visit(nullComparison);
        }

        public override void Visit(TypecheckedSearchComparisonOperator searchComparisonOperator)
        {
            ValidateMethodLicense(searchComparisonOperator.ImplementationMethod);
            base.Visit(searchComparisonOperator);
        }

        public override void Visit(TypecheckedUnaryOperator unaryOperator)
        {
            ValidateMethodLicense(unaryOperator.ImplementationMethod);
            base.Visit(unaryOperator);
        }

        /// <summary>
        /// A method reached here must declare a RequiredLicense; a null license throws instead of
        /// being treated as allowed. When the license is enabled, nothing is recorded.
        /// </summary>
        private void ValidateMethodLicense(DataMethodInformation method)
        {
            if (method.RequiredLicense == null)
            {
                throw ExceptionHelper.InvalidOperation("The method '{0}' does not have a required license.", method.Name);
            }
            if (!licenseManager.IsEnabled(method.RequiredLicense))
            {
                // The indexer is used instead of Add, so a second sighting of the same method name
                // overwrites its entry rather than throwing.
                nonLicensedFunctionCalls[method.Name] = method.RequiredLicense;
            }
        }
    }
}
