/*
 * Presents an expression function backed by a data function as an IManagedScript, forwarding its
 * descriptive and approval members to the wrapped node. Its own work is GetLocations, which scans
 * the whole document for uses of the function: nodes that reference it directly, and column
 * producers in every data table whose expression transformations call a method with the function's
 * display name. The list is rebuilt by a full scan on each call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.NameMappers;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.ScriptTrust;

using Document = Elteno.Dxp.Application.Document;

namespace Elteno.Dxp.Data.Functions
{
    internal class LocatedExpressionFunctionWrapper : IManagedScript
    {
        private readonly DataFunctionExpressionFunctionNode expressionFunction;

        public LocatedExpressionFunctionWrapper(DataFunctionExpressionFunctionNode expressionFunction)
        {
            this.expressionFunction = expressionFunction;
        }

        /// <summary>
        /// Collects direct references first, then producers whose expression transformations
        /// mention the function by name; the result is not deduplicated.
        /// </summary>
        public IEnumerable<DocumentNode> GetLocations()
        {
            var locations = new List<DocumentNode>();
            // The Document above the function's context is the root of both scans.
            Document document = expressionFunction.Context.GetAncestor<Document>();

            //--- We'll have to start from the root node and look for function references.
            document.ForEachNodeInSubTree<DataFunctionExpressionNodeReference>(functionReference =>
            {
                // Direct references match by comparing the referenced node with the wrapped
                // function.
                if (functionReference.Reference == expressionFunction)
                {
                    locations.Add(functionReference);
                }
            });

            // Expression transformations refer to functions only by name inside their text, so
            // they have to be parsed to find uses.
            foreach (DataTable dataTable in document.Data.Tables)
            {
                //--- find all the expression transformations of the table
                var transformationsThatUseFunction = new List<Tuple<DataColumnProducer, ExpressionTransformation>>();

                // Each producer contributes one pair per expression transformation wrapper it
                // holds, paired with the producer so a match can be reported as that producer.
                foreach (SourceColumnProducer producer in dataTable.Producers.OfType<SourceColumnProducer>())
                {
                    transformationsThatUseFunction.AddRange(from expressionTransformationWrapper in producer.DataFlow.ImmutableTransformations.OfType<ExpressionTransformationWrapper>() select Tuple.Create((DataColumnProducer)producer, expressionTransformationWrapper.ExpressionTransformation));
                }

                // Goes through dataTable.Producers, as the other loops do.
                foreach (var producer in dataTable.Producers.OfType<ConnectorImportColumnProducer>())
                {
                    transformationsThatUseFunction.AddRange(from expressionTransformationWrapper in producer.ImmutableTransformations.OfType<ExpressionTransformationWrapper>() select Tuple.Create((DataColumnProducer)producer, expressionTransformationWrapper.ExpressionTransformation));
                }

                foreach (DataTransformationColumnProducer producer in dataTable.Producers.OfType<DataTransformationColumnProducer>())
                {
                    transformationsThatUseFunction.AddRange(from expressionTransformationWrapper in producer.ImmutableTransformations.OfType<ExpressionTransformationWrapper>() select Tuple.Create((DataColumnProducer)producer, expressionTransformationWrapper.ExpressionTransformation));
                }

                foreach (ExternalColumnProducer producer in dataTable.Producers.OfType<ExternalColumnProducer>())
                {
                    transformationsThatUseFunction.AddRange(from expressionTransformationWrapper in producer.ImmutableTransformations.OfType<ExpressionTransformationWrapper>() select Tuple.Create((DataColumnProducer)producer, expressionTransformationWrapper.ExpressionTransformation));
                }

                // For each transformation, every expression text it carries is gathered from
                // additions, replacements and removals, plus the where clause when one is set.
                foreach (Tuple<DataColumnProducer, ExpressionTransformation> transformation in transformationsThatUseFunction)
                {
                    var expression = new List<string>();
                    expression.AddRange(transformation.Item2.ColumnAdditions.Select(addition => addition.Expression));
                    expression.AddRange(transformation.Item2.ColumnReplacements.Select(replacement => replacement.Expression));
                    expression.AddRange(transformation.Item2.ColumnRemovals.Select(removal => removal.ColumnSelection.Expression));

                    if (!string.IsNullOrEmpty(transformation.Item2.WhereClause))
                    {
                        expression.Add(transformation.Item2.WhereClause);
                    }

                    // Stops at the first matching segment, so a transformation adds its producer
                    // at most once; a producer with two matching transformations is still added
                    // twice.
                    foreach (string segment in expression)
                    {
                        var columnExpressionParsed = ColumnExpressionParsed.Create(segment);
                        if (columnExpressionParsed.IsValid)
                        {
                            // Matching is by display name, ignoring case under the current
                            // culture, so any called method with the same name counts, e.g.
                            // "normalize" matches a function shown as "Normalize".
                            if (columnExpressionParsed.MethodNames.Any(name => name.Equals(DisplayName, StringComparison.CurrentCultureIgnoreCase)))
                            {
                                locations.Add(transformation.Item1);
                                break;
                            }
                        }
                        else
                        {
                            // An unparseable segment ends the check for this transformation, so
                            // segments after it are not examined even if they call the function.
                            break;
                        }
                    }
                }
            }

            // May hold the same producer more than once, and direct references come before
            // producers.
            return locations;
        }

        public string DisplayName => expressionFunction.DisplayName;
        public string Description => expressionFunction.Description;
        public string ScriptCode => expressionFunction.ScriptCode;
        public TypeIdentifier ServiceType => expressionFunction.ServiceType;
        public ScriptTrustApproval TrustApproval => expressionFunction.TrustApproval;
        public IApprovedScriptTrustIdentity Identity => expressionFunction.Identity;

        /// <summary>
        /// Approval is delegated to the wrapped function node, whose own handling decides what
        /// changes.
        /// </summary>
        public void AddAdditionalApprovalForCurrentUser()
        {
            expressionFunction.AddAdditionalApprovalForCurrentUser();
        }

        public void RemoveAdditionalApprovalForCurrentUser()
        {
            expressionFunction.RemoveAdditionalApprovalForCurrentUser();
        }
    }
}
