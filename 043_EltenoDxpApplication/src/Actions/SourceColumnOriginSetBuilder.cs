/*
 * Walks a column origin graph with a visitor and sorts what it reaches into a ColumnOriginSets.
 * Plain source columns, data function property outputs and expression functions go into their own
 * sets, and document properties are collected separately. Origins the information flow cannot
 * handle add a localized reason to invalidReasons, and the walk carries on. The static CreateSets
 * methods each run one fresh visitor and hand back its collections.
 * AddColumnOriginsForDetectedDocumentProperties then works on the same instance: it finds the data
 * functions that write each collected document property and feeds their origins back through the
 * visitor, repeating until newly revealed properties are traced too.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using static Elteno.Dxp.Data.ColumnOrigin;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.Actions
{
    internal class SourceColumnOriginSetBuilder : ColumnOriginVisitor<object>
    {
        /// <summary>
        /// Reference-identity guard, so a CombinedColumnOrigin instance shared by several paths, or
        /// reached again through a cycle, is expanded only once per visitor.
        /// </summary>
        private readonly HashSet<CombinedColumnOrigin> visitedNodes = new HashSet<CombinedColumnOrigin>(ReferenceEqualityComparer<CombinedColumnOrigin>.Default);
        /// <summary>
        /// Receives every origin that ends a path, and is what the CreateSets methods return.
        /// </summary>
        private readonly ColumnOriginSets originSets = new ColumnOriginSets();
        /// <summary>
        /// Set semantics collapse repeated messages, so the same unsupported property reached twice
        /// gives one reason.
        /// </summary>
        private readonly HashSet<string> invalidReasons = new HashSet<string>();
        /// <summary>
        /// Grows while AddColumnOriginsForDetectedDocumentProperties runs, because tracing visits
        /// data function inputs that may themselves be document properties; the loop there depends
        /// on this.
        /// </summary>
        private readonly HashSet<DocumentPropertyOrigin> documentProperties = new HashSet<DocumentPropertyOrigin>();

        /// <summary>
        /// One visitor per call, so nothing is shared between calls; the out parameters receive the
        /// visitor's own collections by reference.
        /// </summary>
        internal static ColumnOriginSets CreateSets(ColumnOrigin columnOrigin,
            out HashSet<DocumentPropertyOrigin> documentProperties, out HashSet<string> invalidReasons)
        {
            var visitor = new SourceColumnOriginSetBuilder();
            columnOrigin.Accept(visitor);

            documentProperties = visitor.documentProperties;
            invalidReasons = visitor.invalidReasons;
            return visitor.OriginSets;
        }

        /// <summary>
        /// Used where every origin must be supported: any collected invalid reason becomes an
        /// InvalidOperationException, and the document properties found are discarded.
        /// </summary>
        internal static ColumnOriginSets CreateSets(ExternalActionColumnOrigin externalActionColumnOrigin)
        {
            HashSet<string> invalidReasons;
            HashSet<DocumentPropertyOrigin>
                documentProperties;
            var set =
                CreateSets(externalActionColumnOrigin.GetColumnOrigins(), out documentProperties, out invalidReasons);
            if (invalidReasons.Count > 0)
            {
                throw new InvalidOperationException(
                    "Unexpected invalid column origins in external action column origins");
            }

            return set;
        }

        /// <summary>
        /// Same as the single-origin overload, but all origins share one visitor, so the
        /// visited-node guard and the sets span the whole sequence; an empty sequence gives empty
        /// results.
        /// </summary>
        internal static ColumnOriginSets CreateSets(IEnumerable<ColumnOrigin> columnOrigins,
            out HashSet<DocumentPropertyOrigin> documentProperties, out HashSet<string> invalidReasons)
        {
            var visitor = new SourceColumnOriginSetBuilder();
            foreach (var columnOrigin in columnOrigins)
            {
                columnOrigin.Accept(visitor);
            }

            documentProperties = visitor.documentProperties;
            invalidReasons = visitor.invalidReasons;
            return visitor.OriginSets;
        }

        public HashSet<string> InvalidReasons
        {
            get { return invalidReasons; }
        }

        public override object Visit(SourceColumnOrigin origin)
        {
            this.originSets.SourceColumnOriginSet.Add(origin);
            return null;
        }

        public override object Visit(DataFunctionPropertyOutputColumnOrigin origin)
        {
            this.originSets.DataFunctionPropertyOutputOriginSet.Add(origin);
            return null;
        }

        public override object Visit(ExpressionFunctionOrigin origin)
        {
            this.originSets.ExpressionFunctionOriginSet.Add(origin);
            return null;
        }

        /// <summary>
        /// Add returns false for an instance already seen, which stops repeated expansion and
        /// prevents endless recursion if the graph loops back.
        /// </summary>
        public override object Visit(CombinedColumnOrigin combinedOrigin)
        {
            if (!visitedNodes.Add(combinedOrigin))
                return null;

            foreach (var origin in combinedOrigin.Origins)
            {
                origin.Accept(this);
            }

            return null;
        }

        public override object Visit(IndirectColumnOrigin origin)
        {
            // Do not traverse indirect column origins as data will already have been loaded without considering these indirect origins.
            // Example where columns used in if statements should not be included in the information model.
            return null;
        }

        /// <summary>
        /// Invalid origins are skipped here without adding a reason.
        /// </summary>
        public override object Visit(InvalidColumnOrigin origin)
        {
            return null;
        }

        public override object Visit(IndexSetOrigin origin)
        {
            invalidReasons.Add(Resources.InformationFlow_IndexSetOriginNotSupported);
            // panning/zooming should not cause a reload of content / invalidate of results
            return null;
        }

        public override object Visit<T2>(ValidConstantOrigin<T2> origin)
        {
            // ignore it.. no need to mark as invalid
            return null;
        }

        public override object Visit(InvalidConstantOrigin origin)
        {
            // ignores it.. not as invalid
            return null;
        }

        /// <summary>
        /// ColumnNamesOrigin, SubsetsOrigin and LowLevelExpressionOrigin are not expected in graphs
        /// given to this builder; they abort the whole walk with a NotSupported exception instead
        /// of being recorded as invalid.
        /// </summary>
        public override object Visit(ColumnNamesOrigin origin)
        {
            throw ExceptionHelper.NotSupported("Unexpected ColumnNamesOrigin encountered.");
        }

        public override object Visit(ArgumentLessMethodOrigin origin)
        {
            // ignores these.. not as invalid
            return null;
        }

        /// <summary>
        /// Selection-driven origins are recorded as unsupported, but the walk continues.
        /// </summary>
        public override object Visit(SelectionOrigin origin)
        {
            invalidReasons.Add(Resources.InformationFlow_SelectionOriginNotSupported);
            return null;
        }

        public override object Visit(SubsetsOrigin origin)
        {
            throw ExceptionHelper.NotSupported("Unexpected SubsetsOrigin encountered.");
        }

        public override object Visit(LowLevelExpressionOrigin origin)
        {
            throw ExceptionHelper.NotSupported("Unexpected LowLevelExpressionOrigin encountered.");
        }

        public override object Visit(DocumentPropertyOrigin origin)
        {
            documentProperties.Add(origin);
            return null;
        }

        /// <summary>
        /// The message carries the property name, so the user sees which table property blocked the
        /// flow.
        /// </summary>
        public override object Visit(DataTablePropertyOrigin origin)
        {
            invalidReasons.Add(Localization.Format(Resources.InformationFlow_DataTablePropertyOriginNotSupported,
                origin.Name));
            return null;
        }

        public override object Visit(ColumnPropertyOrigin origin)
        {
            invalidReasons.Add(Localization.Format(Resources.InformationFlow_ColumnPropertyOriginNotSupported,
                origin.Name));
            return null;
        }

        /// <summary>
        /// Reuses the column property message, the same one used for a known column.
        /// </summary>
        public override object Visit(ColumnPropertyUnknownColumnOrigin origin)
        {
            invalidReasons.Add(Localization.Format(Resources.InformationFlow_ColumnPropertyOriginNotSupported,
                origin.Name));
            return null;
        }

        /// <summary>
        /// Splits a mix of properties: document properties become DocumentPropertyOrigin entries to
        /// be traced later, while each table or column property adds an unsupported reason named by
        /// its Key.
        /// </summary>
        public override object Visit(PossiblyUsedPreprocessorPropertiesOrigin origin)
        {
            foreach (var docProperty in origin.DocumentProperties)
                documentProperties.Add(new DocumentPropertyOrigin(docProperty));

            foreach (var tableProperty in origin.TableProperties)
            {
                invalidReasons.Add(Localization.Format(Resources.InformationFlow_DataTablePropertyOriginNotSupported,
                    tableProperty.Key));
            }

            foreach (var columnProperty in origin.ColumnProperties)
            {
                invalidReasons.Add(Localization.Format(Resources.InformationFlow_ColumnPropertyOriginNotSupported,
                    columnProperty.Key));
            }

            return null;
        }

        public ColumnOriginSets OriginSets
        {
            get { return originSets; }
        }

        /// <summary>
        /// Must run after origins were visited, since it starts from the collected document
        /// properties. Returns a case-insensitive map from property name to the combined origins
        /// that produce it; a property that no data function writes still gets an entry, combined
        /// from an empty list.
        /// </summary>
        internal Dictionary<string, ColumnOrigin> AddColumnOriginsForDetectedDocumentProperties(
            DataManager dataManager)
        {
            var result = new Dictionary<string, ColumnOrigin>(StringComparer.OrdinalIgnoreCase);
            // With nothing collected, the map is empty and the data manager is never scanned.
            if (documentProperties.Count == 0)
                return result;

            var propertyToDataFunctions = GetPropertyToDataFunctions(dataManager);
            var handledDataFunctions = new Dictionary<DataFunction, ImmutableList<ColumnOrigin>>();
            // Each pass traces every name known so far, and tracing can add document properties
            // found among data function inputs. The loop ends once every collected property has an
            // entry. Example: property P is written by function A, whose input reads property Q.
            // Pass one traces P and collects Q, leaving 1 entry for 2 properties; pass two skips P
            // and traces Q.
            while (result.Count != documentProperties.Count)
            {
                //DocumentPropertyOrigins are added to result
                var propertyNamesToTrace = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                // The names are copied first because TraceProperty can add to documentProperties,
                // and changing a HashSet while enumerating it throws.
                propertyNamesToTrace.AddRange(documentProperties.Select(propertyOrigin => propertyOrigin.Name));
                foreach (var propertyName in propertyNamesToTrace)
                {
                    //results can be empty if datafunctions are not found
                    TraceProperty(propertyName, propertyToDataFunctions, result, handledDataFunctions);
                }
            }

            return result;
        }

        /// <summary>
        /// Builds the origins behind one property: for each data function writing it, the
        /// function's property output origins plus every origin feeding its inputs. The result is
        /// stored in handledProperties, which doubles as the done-marker checked first.
        /// </summary>
        private void TraceProperty(string propertyName,
            Dictionary<string, Dictionary<DataFunction, List<DataFunctionPropertyOutputColumnOrigin>>>
                propertyToDataFunctions, Dictionary<string, ColumnOrigin> handledProperties,
            Dictionary<DataFunction, ImmutableList<ColumnOrigin>> handledDataFunctions)
        {
            if (handledProperties.ContainsKey(propertyName))
                return;

            // first add the origin that creates the property
            var resultColumnOrigins = new List<ColumnOrigin>();

            // store for this property how other kind of properties can be made, and how columns can be made
            Dictionary<DataFunction, List<DataFunctionPropertyOutputColumnOrigin>> propertyToFunctions;
            if (propertyToDataFunctions.TryGetValue(propertyName, out propertyToFunctions))
            {
                //For each different DataFunction that share the same property name
                foreach (var item in propertyToFunctions)
                {
                    var dataFunction = item.Key;
                    ImmutableList<ColumnOrigin> columnOrigins;
                    // A data function that writes several properties is expanded and visited once;
                    // later properties reuse its cached list.
                    if (handledDataFunctions.TryGetValue(dataFunction, out columnOrigins))
                    {
                        resultColumnOrigins.AddRange(columnOrigins);
                    }
                    else
                    {
                        var producingPropertyOrigins = item.Value;
                        var inputOrigins = GetDataFunctionInputColumnOrigins(dataFunction);
                        var columnOriginsBuilder =
                            new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());

                        //Add all origins that are needed to make property
                        columnOriginsBuilder.AddRange(producingPropertyOrigins);

                        //Add all origins where columns are used to make different document property
                        columnOriginsBuilder.AddRange(inputOrigins);

                        var finalColumnOrigins = columnOriginsBuilder.Build();
                        //Save origins so we don't have to trace them again when we trace them through another value origins on same document property
                        handledDataFunctions.Add(dataFunction, finalColumnOrigins);
                        //Add all origins
                        resultColumnOrigins.AddRange(finalColumnOrigins);


                        //visit each column origin so that it is broken into the individual sets
                        foreach (var columnOrigin in finalColumnOrigins)
                        {
                            // Visiting sorts the new origins into the sets and may collect further
                            // document properties for the outer loop.
                            columnOrigin.Accept(this);
                        }
                    }
                }
            }

            // Recorded even when resultColumnOrigins is empty, so the property counts as traced
            // and the outer loop can finish.
            handledProperties.Add(propertyName, ColumnOrigin.Combine(resultColumnOrigins.ToArray()));
        }

        /// <summary>
        /// Returns the target property name only for a PropertyOutput whose type is
        /// DocumentProperty; every other output kind, and other property output types, give null.
        /// </summary>
        private class UpdatesDocumentPropertyFinder : IDataFunctionOutputVisitor<string>
        {
            public string Visit(ColumnsOutput output)
            {
                return null;
            }

            public string Visit(JoinOutput output)
            {
                return null;
            }

            public string Visit(PropertyOutput output)
            {
                if (output.OutputType == DataFunctionOutputType.DocumentProperty)
                {
                    return output.PropertyName;
                }
                else
                {
                    return null;
                }
            }

            public string Visit(ReplaceDataOutput output)
            {
                return null;
            }

            public string Visit(RowsOutput output)
            {
                return null;
            }

            public string Visit(TableOutput output)
            {
                return null;
            }
        }

        // built output dictionary of property name to data functions and all of their output columnorigins that produce the property
        private static Dictionary<string, Dictionary<DataFunction, List<DataFunctionPropertyOutputColumnOrigin>>>
            GetPropertyToDataFunctions(DataManager dataManager)
        {
            // make dictionary of each datafunction property to datafunction and what column origins it has
            //each document property can have many datafunction that produce it, each datafunction can have many columns that produce it.
            var propertyToDataFunctions =
                new Dictionary<string, Dictionary<DataFunction, List<DataFunctionPropertyOutputColumnOrigin>>>(
                    StringComparer.OrdinalIgnoreCase);
            // Result is keyed case-insensitively by property name, then by data function instance,
            // then lists that function's property output origins. Example: functions A and B both
            // writing property Limit give one Limit entry holding both A and B.
            foreach (var dataFunction in dataManager.DataFunctions)
            {
                //for finding data function property output columnorigins that match the propertyoutput
                var nameToOutputsDictionary =
                    new Dictionary<DataFunctionOutput, OutputParameter>(ReferenceEqualityComparer<DataFunctionOutput>.Default);
                // Reverse map from each bound output object to its definition parameter, matched
                // by reference, so the origin below can be built from the parameter.
                foreach (var outputParameter in dataFunction.DataFunctionDefinition.OutputParameters)
                {
                    DataFunctionOutput dataFunctionOutput;
                    if (dataFunction.Outputs.TryGetValue(outputParameter, out dataFunctionOutput))
                    {
                        nameToOutputsDictionary.Add(dataFunctionOutput, outputParameter);
                    }
                }

                //Find all output columns that should update the property
                foreach (var output in dataFunction.Outputs)
                {
                    // A fresh finder per output; a null or whitespace name means the output does
                    // not write a document property.
                    var documentPropertyName = output.Accept(new UpdatesDocumentPropertyFinder());
                    if (!string.IsNullOrWhiteSpace(documentPropertyName))
                    {
                        // want to store each document property name for each df, and all origins for each df
                        Dictionary<DataFunction, List<DataFunctionPropertyOutputColumnOrigin>> dfToPropertyColumns;
                        if (!propertyToDataFunctions.TryGetValue(documentPropertyName, out dfToPropertyColumns))
                        {
                            dfToPropertyColumns =
                                new Dictionary<DataFunction, List<DataFunctionPropertyOutputColumnOrigin>>(
                                    ReferenceEqualityComparer<DataFunction>.Default);
                            propertyToDataFunctions[documentPropertyName] = dfToPropertyColumns;
                        }

                        List<DataFunctionPropertyOutputColumnOrigin> columnOrigins;
                        if (!dfToPropertyColumns.TryGetValue(dataFunction, out columnOrigins))
                        {
                            columnOrigins = new List<DataFunctionPropertyOutputColumnOrigin>();
                            dfToPropertyColumns.Add(dataFunction, columnOrigins);
                        }

                        // The indexer requires the output to be bound under one of the
                        // definition's output parameters; an output missing from the reverse map
                        // throws KeyNotFoundException.
                        columnOrigins.Add(
                            ColumnOrigin.DataFunctionPropertyOutput(dataFunction, nameToOutputsDictionary[output]));
                    }
                }
            }

            return propertyToDataFunctions;
        }

        /// <summary>
        /// Concatenates the origins of all inputs in input order; a function without inputs yields
        /// an empty list.
        /// </summary>
        private static ImmutableList<ColumnOrigin> GetDataFunctionInputColumnOrigins(DataFunction dataFunction)
        {
            var columnOriginsBuilder = new ImmutableListBuilder<ColumnOrigin>(Array.Empty<ColumnOrigin>());
            foreach (var dataFunctionInput in dataFunction.Inputs)
            {
                columnOriginsBuilder.AddRange(dataFunctionInput.GetColumnOrigins());
            }

            return columnOriginsBuilder.Build();
        }
    }
}
