/*
 * Translates an expression transformation (column removals, replacements, additions and an
 * optional filter) into one CREATE VIEW statement over the input table, type-checks it, and keeps
 * the resulting column names and properties along with which input columns were removed, replaced,
 * renamed or added. Create does this in a fixed order inside a progress subtask: it collects
 * removals, computes replacement names and expressions, writes one select item per kept input
 * column and per addition, then appends FROM and any WHERE. Each select item also gets a property
 * producer, and these producers are applied by position to the type-checked column properties.
 * CreateTable later turns an ExpressionTransformationCombination into a table, either as a new
 * view when a filter is present or by projecting only the columns the combination keeps.
 * PerformValidityCalculation runs the optional validity callback.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;

using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;

using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Data.Transformations
{
    /// <summary>
    /// Immutable-after-Create result of translating one expression transformation; the constructor
    /// is private, so instances come only from Create.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class ExpressionTransformationInfo
    {
        /// <summary>
        /// Input columns dropped by the transformation; Create builds it with a reference-equality
        /// comparer, so a column object is matched only by identity.
        /// </summary>
        private readonly HashSet<IExpressionTransformationInputColumn> removed;
        /// <summary>
        /// Maps each replaced input column to the unique alias its replacement expression got in
        /// the view.
        /// </summary>
        private readonly Dictionary<IExpressionTransformationInputColumn, string> replaced;
        /// <summary>
        /// Unique aliases of the columns created by column additions, in the order the additions
        /// were processed.
        /// </summary>
        private readonly List<string> added;
        /// <summary>
        /// Maps the name of each kept, unreplaced input column to its alias in the view; the alias
        /// differs from the name only when the name generator had to make it unique.
        /// </summary>
        private readonly Dictionary<string, string> renamed;
        /// <summary>
        /// Set when the transformation's where clause is non-blank and was appended to the view.
        /// </summary>
        private readonly bool containsWhereClause;
        /// <summary>
        /// Set when any replacement or addition applied an explicit formatter that matched its
        /// expression's type; CanBeCombined reads it.
        /// </summary>
        private readonly bool hasModifiedProperties;
        /// <summary>
        /// Parsed CREATE VIEW statement; left null when no input column survives and there are no
        /// additions.
        /// </summary>
        private readonly CreateViewExpressionParsed query;
        /// <summary>
        /// Optional callback run by PerformValidityCalculation; may be null.
        /// </summary>
        private readonly SpecificValidityCalculation specificValidityCalculation;
        private readonly PartialDataLoadReport loadReport;
        /// <summary>
        /// Type-checked form of query, null in the same empty case; ColumnOrigins reads through it,
        /// so that property needs a non-empty view.
        /// </summary>
        private readonly CreateViewExpressionTypeChecked typeChecked;
        /// <summary>
        /// Final view column names and properties, both empty lists when the view is empty.
        /// </summary>
        private readonly ImmutableList<string> columnNames;
        private readonly ImmutableList<ImmutableDataColumnProperties> columnProperties;
        private readonly ExpressionTransformationInput input;
        private readonly CxxSession session;
        private readonly IDataPropertyRegistry propertyRegistry;
        private readonly GlobalMethodRegistry methodRegistry;
        /// <summary>
        /// Set when any validated expression or the where clause calls a function whose
        /// implementation has a script-based method.
        /// </summary>
        private readonly bool containsDaldatroMethod;

        /// <summary>
        /// Only Create calls this; it stores references, so the Removed, Replaced, Added and
        /// Renamed properties hand out these same collections.
        /// </summary>
        private ExpressionTransformationInfo(HashSet<IExpressionTransformationInputColumn> removed, Dictionary<IExpressionTransformationInputColumn, string> replaced, List<string> added, Dictionary<string, string> renamed, bool containsWhereClause, bool hasModifiedProperties, CreateViewExpressionParsed query, SpecificValidityCalculation specificValidityCalculation, CreateViewExpressionTypeChecked typeChecked, ImmutableList<string> columnNames, ImmutableList<ImmutableDataColumnProperties> columnProperties, ExpressionTransformationInput input, CxxSession session, IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry methodRegistry, PartialDataLoadReport loadReport, bool containsDaldatroMethod)
        {
            this.removed = removed;
            this.replaced = replaced;
            this.added = added;
            this.renamed = renamed;
            this.containsWhereClause = containsWhereClause;
            this.hasModifiedProperties = hasModifiedProperties;
            this.query = query;
            this.specificValidityCalculation = specificValidityCalculation;
            this.loadReport = loadReport;
            this.typeChecked = typeChecked;
            this.columnNames = columnNames;
            this.columnProperties = columnProperties;
            this.input = input;
            this.session = session;
            this.propertyRegistry = propertyRegistry;
            this.methodRegistry = methodRegistry;
            this.containsDaldatroMethod = containsDaldatroMethod;
        }

        /// <summary>
        /// Creates an <see cref="ExpressionTransformationInfo"/> from a <see cref="ExpressionTransformation"/>.
        /// </summary>
        /// <param name="transformation">Transformation.</param>
        /// <param name="input">Input.</param>
        /// <param name="loadReport">Load report.</param>
        /// <param name="session">Session.</param>
        /// <param name="propertyRegistry">Property registry.</param>
        /// <param name="methodRegistry">Method registry.</param>
        /// <param name="specificValidityCalculation">Specific validity calculation. If not null, this <see cref="SpecificValidityCalculation"/> will
        /// be evaluated at the end of the combination of an instance of <see cref="ExpressionTransformationInfo" />.</param>
        /// <returns>The created <see cref="ExpressionTransformationInfo"/>.</returns>
        public static ExpressionTransformationInfo Create(ExpressionTransformation transformation, ExpressionTransformationInput input, PartialDataLoadReport loadReport, CxxSession session, IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry methodRegistry, SpecificValidityCalculation specificValidityCalculation)
        {
            // Reference equality here matches the comparer used for replaceMap, so both lookups on
            // the same column object agree.
            HashSet<IExpressionTransformationInputColumn> removed = new HashSet<IExpressionTransformationInputColumn>(ReferenceEqualityComparer<IExpressionTransformationInputColumn>.Default);
            Dictionary<IExpressionTransformationInputColumn, string> replaced = new Dictionary<IExpressionTransformationInputColumn, string>();
            List<string> added = new List<string>();
            Dictionary<string, string> renamed = new Dictionary<string, string>();
            bool hasModifiedProperties = false;
            bool containsWhereClause = false;
            bool containsDaldatroMethod = false;
            // Stays true only when every input column is removed and there are no additions; then
            // nothing is parsed and the result has null query objects and empty lists.
            bool isEmpty = true;
            // One producer per select item, appended in exactly the order items are written to
            // createView, because they are later matched to type-checked column properties by
            // position.
            List<PropertyProducer> propertyUpdaters = new List<PropertyProducer>();

            CreateViewExpressionParsed parsed = null;
            CreateViewExpressionTypeChecked typeChecked = null;
            var finalColumnProperties = new ImmutableListBuilder<ImmutableDataColumnProperties>();
            var finalNames = ImmutableList<string>.Empty;

            // All setup runs as one progress subtask, which lets the loops below observe
            // cancellation through CheckCancel.
            ProgressService.CurrentProgress.ExecuteSubtask(
                Properties.Resources.ExpressionTransformationProgressInitiating,
                Properties.Resources.ExpressionTransformationProgressInitiating,
                () =>
                {
                    //set up the columns to remove
                    foreach (ColumnRemoval removeOp in transformation.ColumnRemovals)
                    {
                        // Columns selected by more than one removal operation are stored once,
                        // since removed is a set.
                        removed.AddRange(removeOp.ColumnSelection.GetColumns<IExpressionTransformationInputColumn>(input.ColumnSelectionInput, loadReport, null, true));
                        ProgressService.CurrentProgress.CheckCancel();
                    }

                    //create the metadata needed by the typechecker
                    Dictionary<string, TableMetadata> tableMetadata = new Dictionary<string, TableMetadata>();

                    #pragma warning disable 612
                    // Metadata holds only the input table, keyed by its name;
                    // CreateReplacementNameCreator throws unless exactly one table entry is
                    // present.
                    tableMetadata.Add(input.TableName, TableMetadata.CreateWithoutIds(propertyRegistry, input.ResultProperties, input.ColumnProperties.Select(p => (IDataPropertiesAccessor)p).ToList()));
                    #pragma warning restore 612

                    Metadata metadata = new Metadata(propertyRegistry, tableMetadata);

                    //setup the columns to replace
                    Dictionary<IExpressionTransformationInputColumn, Tuple<string, string, IDataFormatter>> replaceMap = new Dictionary<IExpressionTransformationInputColumn, Tuple<string, string, IDataFormatter>>(ReferenceEqualityComparer<IExpressionTransformationInputColumn>.Default);
                    // replaceMap must be filled before the select list is written, because the
                    // loop below decides per input column whether to emit its replacement
                    // expression or the plain column.
                    ProgressService.CurrentProgress.ExecuteSubtask(
                        Properties.Resources.ExpressionTransformationProgressInitiating,
                        Properties.Resources.ExpressionTransformationProgressCreatingReplacementColumns,
                        () => CreateColumnReplacements(session, methodRegistry, input, transformation, removed, replaceMap, metadata, loadReport));

                    // The fake table registers the input columns under the input table name, so
                    // qualified expressions type-check before any real view exists.
                    QualifiedTypeCheckContext typecheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);
                    typecheckContext.AddFakeTable(input.TableName, input.ColumnNames, input.ColumnProperties, input.ColumnOrigins, methodRegistry);

                    StringBuilder createView = new StringBuilder("CREATE VIEW [");
                    // The GUID suffix gives each Create call a distinct temporary view name.
                    string resultViewName = "__ResultTable__" + Guid.NewGuid();
                    createView.Append(resultViewName);
                    createView.Append("] AS SELECT NOTAGGREGATED ");

                    // One generator for kept, replaced and added columns, so every alias in the
                    // view is distinct.
                    UniqueNameGenerator nameGenerator = new UniqueNameGenerator();

                    //take all non-removed columns from the input and the existing ones and add them to the select clause
                    bool first = true;
                    // Input order is preserved: kept and replaced columns keep their positions,
                    // and additions follow after them.
                    foreach (IExpressionTransformationInputColumn item in input.GetColumns())
                    {
                        // A removed column is skipped even if a replacement selected it;
                        // CreateColumnReplacements also skips removed columns.
                        if (removed.Contains(item))
                        {
                            continue;
                        }

                        // first makes sure a comma goes only between select items, never before
                        // the first one.
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            createView.Append(", ");
                        }
                        isEmpty = false;
                        Tuple<string, string, IDataFormatter> replaceInfo;
                        // replaceInfo holds the requested name, the expression with the column
                        // symbol already substituted, and the formatter.
                        if (replaceMap.TryGetValue(item, out replaceInfo))
                        {
                            string newName = nameGenerator.CreateUniqueNameWithRenamedColumnwarning(replaceInfo.Item1, loadReport);
                            IDataFormatter formatter = replaceInfo.Item3;
                            // The recorded alias is the generator's result, which differs from the
                            // requested name when that name is already taken.
                            replaced.Add(item, newName);
                            bool useExplicitFormatter;
                            bool containsDaldatroMethodInReplacement;
                            // On a type error ValidateExpression logs to loadReport and returns a
                            // placeholder expression instead of throwing, so the view still has a
                            // column at this position.
                            string validatedExpression = ValidateExpression(replaceInfo.Item2, typecheckContext, input.TableName, loadReport, newName, formatter, out useExplicitFormatter, out containsDaldatroMethodInReplacement);
                            createView.Append(validatedExpression);
#pragma warning disable 612
                            Computations.Internals.Utilities.AppendAlias(createView, newName);
#pragma warning restore 612
                            // A replacement value is newly computed, so its external id and name
                            // are cleared; the formatter is applied only when validation confirmed
                            // it fits the expression's type.
                            propertyUpdaters.Add(
                                columnProperties =>
                                {
                                    columnProperties.ExternalId = null;
                                    columnProperties.ExternalName = null;
                                    if (useExplicitFormatter && formatter != null)
                                    {
                                        columnProperties.Formatter = formatter;
                                    }
                                    return columnProperties;
                                });
                            containsDaldatroMethod = containsDaldatroMethod || containsDaldatroMethodInReplacement;
                            // Only an explicit formatter that is actually applied counts as a
                            // property change.
                            hasModifiedProperties = hasModifiedProperties || (useExplicitFormatter && formatter != null);
                        }
                        else
                        {
                            // A kept column is emitted as the input column qualified by the input
                            // table name, followed by a unique alias.
                            Computations.Internals.Utilities.AppendIdentifier(createView, item.Name, input.TableName);
                            string newColumnName = nameGenerator.CreateUniqueNameWithRenamedColumnwarning(item.Name, loadReport);
                            // Dictionary.Add throws on a duplicate key, so kept input columns must
                            // have distinct names.
                            renamed.Add(item.Name, newColumnName);
#pragma warning disable 612
                            Computations.Internals.Utilities.AppendAlias(createView, newColumnName);
#pragma warning restore 612

                            // The input column's own properties are captured now; the producer
                            // returns this object and ignores the type-checked properties, so kept
                            // columns keep their original properties.
                            DataColumnProperties props = new DataColumnProperties(new WrappedPropertyContainer(item.Properties));
                            propertyUpdaters.Add(
                                columnProperties =>
                                {
                                    // An ExternalId or ExternalName that the input column lacks is
                                    // set explicitly to null; existing values pass through
                                    // unchanged.
                                    if (!props.PropertyExists("ExternalId"))
                                    {
                                        props.ExternalId = null;
                                    }
                                    if (!props.PropertyExists("ExternalName"))
                                    {
                                        props.ExternalName = null;
                                    }
                                    return props;
                                });
                        }
                    }

                    //add the new columns
                    foreach (ColumnAddition additionOp in transformation.ColumnAdditions)
                    {
                        if (first)
                        {
                            first = false;
                        }
                        else
                        {
                            createView.Append(", ");
                        }
                        isEmpty = false;
                        // Without a name expression the expression text is the requested name,
                        // e.g. an addition "[A] + 1" with no name asks for the name "[A] + 1"
                        // before uniquifying.
                        string nameForColumn = !string.IsNullOrEmpty(additionOp.ColumnNameExpression) ? additionOp.ColumnNameExpression : additionOp.Expression;

                        string newColumnName = nameGenerator.CreateUniqueNameWithRenamedColumnwarning(nameForColumn, loadReport);
                        IDataFormatter formatter = additionOp.Formatter;
                        bool useExplicitFormatter;
                        bool containsDaldatroMethodInAddition;
                        string validatedExpression = ValidateExpression(additionOp.Expression, typecheckContext, input.TableName, loadReport, newColumnName, formatter, out useExplicitFormatter, out containsDaldatroMethodInAddition);
                        createView.Append(validatedExpression);
#pragma warning disable 612
                        Computations.Internals.Utilities.AppendAlias(createView, newColumnName);
#pragma warning restore 612
                        // Same producer as for replacements: the column is computed, so its
                        // external id and name are cleared.
                        propertyUpdaters.Add(
                            columnProperties =>
                            {
                                columnProperties.ExternalId = null;
                                columnProperties.ExternalName = null;
                                if (useExplicitFormatter && formatter != null)
                                {
                                    columnProperties.Formatter = formatter;
                                }
                                return columnProperties;
                            });

                        hasModifiedProperties = hasModifiedProperties || (useExplicitFormatter && formatter != null);
                        containsDaldatroMethod = containsDaldatroMethod || containsDaldatroMethodInAddition;
                        // added records the final alias, not the requested name.
                        added.Add(newColumnName);
                    }

                    //add the from-clause

                    createView.Append(" FROM [");
                    createView.Append(input.TableName);
                    createView.Append(']');

                    //append where and create parsed exprerssion
                    if (!string.IsNullOrWhiteSpace(transformation.WhereClause))
                    {
                        containsWhereClause = true;
                        createView.Append(" WHERE ");
                        bool containsDaldatroInWhere;

                        // On a type error ValidateWhereClause returns "false", which keeps the
                        // statement valid but lets no rows through; the error is logged in
                        // loadReport.
                        createView.Append(ValidateWhereClause(transformation.WhereClause, typecheckContext, input.TableName, loadReport, out containsDaldatroInWhere));
                        containsDaldatroMethod = containsDaldatroMethod || containsDaldatroInWhere;
                    }

                    if (!isEmpty)
                    {
                        // The statement is parsed from the built text and type-checked against the
                        // fake table, giving one column properties entry per select item.
                        parsed = CreateViewExpressionParsed.Create(createView.ToString());
                        typeChecked = parsed.CreateTypecheckedExpression(typecheckContext, input.TableName);
                        int i = 0;
                        // i pairs each type-checked column with the producer added for the same
                        // select item; this relies on both following the same item order.
                        foreach (ImmutableDataColumnProperties prop in typeChecked.ColumnProperties)
                        {
                            DataColumnProperties p = new DataColumnProperties(new WrappedPropertyContainer(prop));
                            finalColumnProperties.Add(new ImmutableDataColumnProperties(propertyUpdaters[i].Invoke(p)));
                            i++;
                        }

                        finalNames = typeChecked.ViewColumnNames;
                    }
                });

            // In the empty case parsed and typeChecked are null here, and names and properties are
            // empty.
            return new ExpressionTransformationInfo(removed, replaced, added, renamed, containsWhereClause, hasModifiedProperties, parsed, specificValidityCalculation, typeChecked, finalNames, finalColumnProperties.Build(), input, session, propertyRegistry, methodRegistry, loadReport, containsDaldatroMethod);
        }

        #region Public members

        /// <summary>
        /// The report that Create, the validators and CreateTable write warnings and errors into.
        /// </summary>
        public PartialDataLoadReport LoadReport
        {
            get { return loadReport; }
        }

        /// <summary>
        /// Gets the parsed query.
        /// </summary>
        public CreateViewExpressionParsed Query
        {
            get
            {
                return query;
            }
        }

        /// <summary>
        /// Gets the typechecked query.
        /// </summary>
        public CreateViewExpressionTypeChecked TypeChecked
        {
            get
            {
                return typeChecked;
            }
        }

        /// <summary>
        /// Gets the column names.
        /// </summary>
        public ImmutableList<string> ColumnNames
        {
            get
            {
                return columnNames;
            }
        }

        /// <summary>
        /// Gets the column properties.
        /// </summary>
        public ImmutableList<ImmutableDataColumnProperties> ColumnProperties
        {
            get
            {
                return columnProperties;
            }
        }

        /// <summary>
        /// Gets the column origins.
        /// </summary>
        public ImmutableList<ColumnOrigin> ColumnOrigins
        {
            get
            {
                return typeChecked.ColumnOrigins;
            }
        }

        /// <summary>
        /// Gets the input for the transformation combination.
        /// </summary>
        public ExpressionTransformationInput Input
        {
            get
            {
                return input;
            }
        }

        /// <summary>
        /// Combining is allowed only when no explicit formatter was applied and no script-based
        /// method is called anywhere in the view.
        /// </summary>
        public bool CanBeCombined
        {
            get
            {
                return !hasModifiedProperties && !containsDaldatroMethod;
            }
        }

        /// <summary>
        /// Gets the session.
        /// </summary>
        public CxxSession Session
        {
            get
            {
                return session;
            }
        }

        /// <summary>
        /// Gets the property registry.
        /// </summary>
        public IDataPropertyRegistry PropertyRegistry
        {
            get
            {
                return propertyRegistry;
            }
        }

        /// <summary>
        /// Gets the method registry.
        /// </summary>
        public GlobalMethodRegistry GlobalMethodRegistry
        {
            get
            {
                return methodRegistry;
            }
        }

        /// <summary>
        /// The live set built in Create, not a copy; changes made through it are seen by
        /// CreateTable.
        /// </summary>
        public HashSet<IExpressionTransformationInputColumn> Removed
        {
            get
            {
                return removed;
            }
        }

        /// <summary>
        /// The live dictionary from Create; CreateTable checks it to decide whether the result
        /// needs any columns.
        /// </summary>
        public Dictionary<IExpressionTransformationInputColumn, string> Replaced
        {
            get
            {
                return replaced;
            }
        }

        /// <summary>
        /// The live list of addition aliases; a non-empty list alone makes CreateTable build a real
        /// table.
        /// </summary>
        public List<string> Added
        {
            get
            {
                return added;
            }
        }

        /// <summary>
        /// The live map from kept input column names to their view aliases.
        /// </summary>
        public Dictionary<string, string> Renamed
        {
            get
            {
                return renamed;
            }
        }

        public bool ContainsWhereClause
        {
            get
            {
                return containsWhereClause;
            }
        }

        #endregion

        #region Internal members

        /// <summary>
        /// Builds the result table for a combination; wasCreated reports whether a new view was
        /// created, as opposed to reusing the first input's view.
        /// </summary>
        internal CxxTable CreateTable(ExpressionTransformationCombination combination, out bool wasCreated)
        {
            CxxTable resultingTable;
            // The table needs content if there are additions, or if any input column is replaced
            // or not removed; e.g. with every column removed and no additions, an empty table is
            // returned and wasCreated is true.
            bool extend = added.Count > 0;
            if (!extend)
            {
                foreach (IExpressionTransformationInputColumn item in Input.GetColumns())
                {
                    if (replaced.ContainsKey(item) || !removed.Contains(item))
                    {
                        extend = true;
                        break;
                    }
                }
            }

            if (!extend)
            {
                wasCreated = true;
                return CxxTable.CreateEmptyTable(session);
            }

            // From here the combination supplies the state: the names to materialize, the
            // name-to-id map, the combined query and the first input's view.
            HashSet<string> relevant = combination.ColumnsToKeep;
            Dictionary<string, CxxColumnId> nameToId = combination.NameToId;
            QueryExpressionParsed q = combination.Query;
            CxxCreateViewResult createViewResult = combination.FirstInput.View;
            bool containsWhereClause = combination.ContainsWhereClause;

            List<CxxColumnId> columns = new List<CxxColumnId>();
            QualifiedTypeCheckContext typeCheckContext = new QualifiedTypeCheckContext(methodRegistry, propertyRegistry, session);
            // Names now resolve against the first input's existing view, not the fake table Create
            // used.
            typeCheckContext.Add(createViewResult);
            // With a filter, the whole combined query becomes a new view, and the table is that
            // view's id and columns.
            if (containsWhereClause)
            {
                //If there is no project source and the view contains a where-clause, a weird error would occur if we don't add the original columns
                //using the project statement. This is most likely due to bad handling of the where-clause in the column manager.

                Metadata metadata;
                #pragma warning disable 612
                MetadataBuilder builder = new MetadataBuilder(propertyRegistry);
                builder.Add(session, methodRegistry, createViewResult);
                metadata = builder.Build();
                #pragma warning restore 612
                // Keeps this transformation's view name but takes the select statement from the
                // combined query.
                CreateViewExpressionParsed expression = new CreateViewExpressionParsed(new ParsedCreateViewExpression(query.ViewName, q.SyntaxTree));
                CreateViewExpressionTypeChecked typecheckedExpression = expression.CreateTypecheckedExpression(typeCheckContext, createViewResult.ViewName);
                // The view is created while loadReport is in use; exceptions are not caught here.
                using (PartialDataLoadReport.BeginUse(loadReport)) // let throw
                {
                    CxxCreateViewResult newView = CxxCreateViewResult.Create(typecheckedExpression, metadata, session);

                    wasCreated = true;
                    resultingTable = new CxxTable(newView.ViewId, newView.ColumnIds);
                }
            }
            else
            {
                // Without a filter, each select item either reuses an existing column id through
                // NameToId or, if listed in ColumnsToKeep, gets a CxxColumnId.None placeholder
                // plus a projection item; e.g. items A, B, C with ColumnsToKeep {B} give [idA,
                // None, idC] and one projection for B.
                ImmutableListBuilder<ParsedSelectItem> projectionItems = new ImmutableListBuilder<ParsedSelectItem>();
                foreach (ParsedSelectItem item in q.SyntaxTree.SelectClause.Columns)
                {
                    if (relevant.Contains(item.ImplicitAlias))
                    {
                        columns.Add(CxxColumnId.None);
                        projectionItems.Add(ParsedSelectItem.Column(new QualifiedName(item.ImplicitAlias, input.TableName), item.ImplicitAlias));
                    }
                    else
                    {
                        // The indexer throws when the alias is missing, so every select item
                        // outside ColumnsToKeep must be in NameToId.
                        columns.Add(nameToId[item.ImplicitAlias]);
                    }
                }
                resultingTable = new CxxTable(createViewResult.ViewId, columns);

                // A temporary view is built only when at least one column needs materializing.
                if (projectionItems.Count > 0)
                {
                    // The projection selects the kept aliases from the combined query used as a
                    // subquery named after the input table.
                    ParsedSelectStatement selectPart = ParsedSelectStatement.SelectNotAggregated(projectionItems.Build()).From(q.SyntaxTree.AsSubQuery(input.TableName));
                    CreateViewExpressionParsed expression = new CreateViewExpressionParsed(new ParsedCreateViewExpression(query.ViewName, selectPart));
                    CreateViewExpressionTypeChecked typecheckedExpression = expression.CreateTypecheckedExpression(typeCheckContext, createViewResult.ViewName);
                    Metadata metadata;
                    #pragma warning disable 612
                    MetadataBuilder builder = new MetadataBuilder(propertyRegistry);
                    builder.Add(session, methodRegistry, createViewResult);
                    metadata = builder.Build();
                    #pragma warning restore 612
                    CxxColumnManager columnManager = session.ColumnManager;
                    CxxCreateViewResult newView;
                    using (PartialDataLoadReport.BeginUse(loadReport)) // let throw
                    {
                        newView = CxxCreateViewResult.Create(typecheckedExpression, metadata, session);
                    }
                    // index walks the temporary view's columns in placeholder order; each
                    // placeholder becomes a copy of the matching column added to the first view's
                    // table, e.g. [idA, None, idC] becomes [idA, copy of column 0, idC].
                    int index = 0;
                    for (int i = 0; i < columns.Count; i++)
                    {
                        if (columns[i] == CxxColumnId.None)
                        {
                            columns[i] = columnManager.AddColumnCopy(resultingTable.Id, newView.ColumnIds[index++]);
                        }
                    }

                    // The temporary view is removed from the column manager once its columns have
                    // been copied into the first input's table.
                    session.ColumnManager.Tables.Remove(newView.ViewId);
                    resultingTable = new CxxTable(createViewResult.ViewId, columns);
                }

                // The result reuses the first input's view id, so no new view is reported.
                wasCreated = false;
            }
            return resultingTable;
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Checks the filter, qualifies its names with the input table and requires a Boolean
        /// result; returns the pretty-printed filter text and, through the out flag, whether it
        /// calls a script-based method.
        /// </summary>
        private static string ValidateWhereClause(string expression, QualifiedTypeCheckContext typeCheckContext, string inputTableName, PartialDataLoadReport loadReport, out bool containsDaldatroMethod)
        {
            // Only ExpressionTypeException is caught below, so a failure while validating the raw
            // text here propagates to the caller.
            ColumnExpressionParsed filterExp = ExpressionTransformation.ValidateWhereClauseExpression(expression);
            filterExp = filterExp.QualifyNames(inputTableName);

            try
            {
                const bool AllowLookup = true;
                const bool AllowTransform = true;
                const bool FullTypeCheckEnabled = true;
                const bool DoNotAllowTransform = !AllowTransform;
                const bool AllowOptionalParameters = !FullTypeCheckEnabled;
                // Lookups are allowed, transforms are not, and optional parameters are not, since
                // AllowOptionalParameters is the negation of FullTypeCheckEnabled.
                TypeCheck.Settings settings = new TypeCheck.Settings(AllowLookup, DoNotAllowTransform, AllowOptionalParameters);

                ColumnExpressionTypeChecked result = filterExp.CreateTypecheckedExpression(typeCheckContext, inputTableName, settings);

                // A non-Boolean result, e.g. an Integer comparison value, is turned into an
                // ExpressionTypeException carrying a user message, which the catch below logs.
                if (result.ReturnType.DataType != DataType.Boolean)
                {
                    ExpressionTypeException e = new ExpressionTypeException(@"Expression must be boolean.");
                    string userMessage = Localization.FormatInvariant(Properties.Resources.WrongExpressionTypeOneTypeAllowed, result.ReturnType.DataType, DataType.Boolean);
                    ExceptionHelper.SetUserMessage(e, userMessage, true);
                    throw e;
                }
                DaldatroMethodCallFinder callFinder = new DaldatroMethodCallFinder();
                result.TypecheckedSyntaxTree.Accept(callFinder);
                containsDaldatroMethod = callFinder.ContainsDaldatroMethod;
                return filterExp.PrettyPrint(PrettyPrintContext.Default);
            }
            catch (ExpressionTypeException ex)
            {
                // A failing filter is reported as an error, and the literal "false" replaces it in
                // the view.
                loadReport.AddError(Localization.FormatInvariant(Properties.Resources.ExpressionTransformationReader_FilterTypecheckError, ex.GetUserMessageOrMessage()));
                containsDaldatroMethod = false;
                return "false";
            }
        }

        /// <summary>
        /// Parses, qualifies and type-checks one column expression, returning its pretty-printed
        /// text; the out flags report whether the formatter fits and whether a script-based method
        /// is called.
        /// </summary>
        private static string ValidateExpression(string expression, QualifiedTypeCheckContext typeCheckContext, string inputTableName, PartialDataLoadReport loadReport, string newColumnName, IDataFormatter formatter, out bool useExplicitFormatter, out bool containsDaldatroMethod)
        {
            PreprocessorContext context = PreprocessorContext.Empty;
            ColumnExpressionParsed validColumnExp = ColumnExpressionParsed.Create(expression, context);

            // Invalid text or use of preprocessor entities throws before the try block, so it
            // aborts Create instead of being logged.
            if (!validColumnExp.IsValid || validColumnExp.IsPreprocessorEntitiesUsed)
            {
                throw ExceptionHelper.Argument(@"Not a valid expression: " + expression);
            }

            validColumnExp = validColumnExp.QualifyNames(inputTableName);
            try
            {
                const bool AllowLookup = true;
                const bool AllowTransform = true;
                const bool FullTypeCheckEnabled = true;
                const bool DoNotAllowTransform = !AllowTransform;
                const bool AllowOptionalParameters = !FullTypeCheckEnabled;
                TypeCheck.Settings settings = new TypeCheck.Settings(AllowLookup, DoNotAllowTransform, AllowOptionalParameters);

                validColumnExp.CreateTypecheckedExpression(typeCheckContext, inputTableName, settings);
                // The returned typed tree is what the call finder visits and what supplies the
                // return type used to check the formatter.
                ColumnExpressionTypeChecked typeChecked = validColumnExp.CreateTypecheckedExpression(typeCheckContext, inputTableName, settings);
                DaldatroMethodCallFinder callFinder = new DaldatroMethodCallFinder();
                typeChecked.TypecheckedSyntaxTree.Accept(callFinder);

                containsDaldatroMethod = callFinder.ContainsDaldatroMethod;

                // A formatter that does not fit the result type is dropped with a warning; with a
                // null formatter useExplicitFormatter is still true, which callers handle by also
                // checking formatter != null.
                if (formatter != null && !typeChecked.ReturnType.DataType.ValidateFormatter(formatter))
                {
                    loadReport.AddWarning(Localization.Format(Properties.Resources.ExpressionTransformation_InvalidFormatter, newColumnName));
                    useExplicitFormatter = false;
                }
                else
                {
                    useExplicitFormatter = true;
                }

                return validColumnExp.PrettyPrint(PrettyPrintContext.Default);
            }
            catch (ExpressionTypeException ex)
            {
                containsDaldatroMethod = false;
                useExplicitFormatter = false;
                loadReport.AddError(Localization.FormatInvariant(Properties.Resources.ExpressionTransformationTypecheckError, newColumnName, expression, ex.GetUserMessageOrMessage()));
                // After logging the error, a null string expression takes the column's place so
                // the view still type-checks with a column at this position.
                return "String(Null)";
            }
        }

        /// <summary>
        /// Visitor that sets ContainsDaldatroMethod when a visited function call's implementation
        /// method has a non-null script-based method.
        /// </summary>
        private sealed class DaldatroMethodCallFinder : TypecheckedSqlAstVisitor
        {
            public bool ContainsDaldatroMethod { get; private set; }

            public override void Visit(TypecheckedFunctionCall functionCall)
            {
                if (functionCall.ImplementationMethod.ScriptBasedMethod != null)
                {
                    ContainsDaldatroMethod = true;
                }
            }
        }

        /// <summary>
        /// Maps the type-checked properties of one select item to the properties it keeps in the
        /// result; it may return a different object.
        /// </summary>
        private delegate DataColumnProperties PropertyProducer(DataColumnProperties resultProperties);

        /// <summary>
        /// Maps an input column name and its running index among replaced columns to the requested
        /// new name.
        /// </summary>
        private delegate string ReplacementNameCreator(string oldColumnName, int columnNumber);

        /// <summary>
        /// Builds the naming function for one replacement operation: keep the old name, evaluate
        /// the name expression once per column, or fall back to generated unique names.
        /// </summary>
        private static ReplacementNameCreator CreateReplacementNameCreator(CxxSession session, GlobalMethodRegistry globalMethodRegistry, ColumnReplacement replaceOp, int columnsToReplaceCount, Metadata metadata, PartialDataLoadReport loadReport)
        {
            string dummyTableName = Guid.NewGuid().ToString();
            // The name query reuses the single table's metadata under a dummy name, so more than
            // one table cannot be mapped.
            if (metadata.TableMetadata.Count != 1)
            {
                throw new InvalidOperationException(@"Expected only one table metadata");
            }

#pragma warning disable CS0618

            // With no name expression every replaced column keeps its old name, e.g. "Sales" stays
            // "Sales".
            if (string.IsNullOrEmpty(replaceOp.ColumnNameExpression))
            {
                return (oldColName, index) => oldColName;
            }

            // The input table's metadata is registered again under the dummy name that the name
            // query's FROM clause uses.
            Dictionary<string, TableMetadata> dummyTableMetadata = new Dictionary<string, TableMetadata>();
            foreach (KeyValuePair<string, TableMetadata> tmp in metadata.TableMetadata)
            {
                dummyTableMetadata.Add(dummyTableName, tmp.Value);
            }

            Metadata newMeta = new Metadata(metadata.PropertyRegistry, dummyTableMetadata);
            // The fallback used whenever the name expression cannot be parsed, type-checked or
            // evaluated.
            ReplacementNameCreator invalidCreator = CreateInvalidReplacementNameCreator(replaceOp, columnsToReplaceCount);

            QueryExpressionParsed nameExp;
            try
            {
                // The name expression becomes the select list of a one-row inline table query
                // aliased to the dummy name, so it can be evaluated once per column to yield a
                // string.
                nameExp = QueryExpressionParsed.Create("SELECT " + replaceOp.ColumnNameExpression + "\r\n" + "FROM INLINETABLE({1} as [__DummyColumn__]) as [" + dummyTableName + "]");
                nameExp = nameExp.QualifyNames(dummyTableName);
            }
            catch (ExpressionParseException)
            {
                return invalidCreator;
            }
#pragma warning restore CS0618
            // Preprocessor use is not supported in name expressions; the used parts are listed in
            // a warning and the fallback names are used.
            if (nameExp.IsPreprocessorEntitiesUsed)
            {
                StringBuilder sb = new StringBuilder();
                foreach (PreprocessedPart ppart in nameExp.UsedPreprocessorVariables.ExpressionParts)
                {
                    sb.AppendLine(ppart.Part);
                }
                loadReport.AddWarning(Localization.Format(Properties.Resources.ExpressionTransformationPreprocessorUsed, replaceOp.ColumnNameExpression, sb));
                return invalidCreator;
            }

            // This is the symbol that each call replaces with the old column name as a String
            // constant.
            QualifiedName qualifiedColumnNameSymbol = new QualifiedName(ExpressionUtilities.UnescapeIdentifier(ExpressionTransformation.ColumnNameSymbol), dummyTableName);
            QualifiedTypeCheckContext typecheckContext = new QualifiedTypeCheckContext(globalMethodRegistry, metadata.PropertyRegistry, session);

            // Each call substitutes the old name, type-checks and executes the one-row query, and
            // uses the result's string form; e.g. if the expression appends a suffix to the
            // symbol, column "Sales" becomes "Sales" plus that suffix.
            return (oldColName, index) =>
                   {
                       QueryExpressionParsed withColumnName = nameExp.ReplaceColumnWithConstant(qualifiedColumnNameSymbol, oldColName, DataType.String);

                       ColumnExpressionParsed nameColExp = new ColumnExpressionParsed(withColumnName.SyntaxTree.SelectClause.Columns[0]);

                       // A bare column reference produces no computed name, so the fallback name
                       // is used.
                       if (nameColExp.IsSimpleColumn)
                       {
                           return invalidCreator(oldColName, index);
                       }

                       const bool AllowLookup = true;
                       const bool AllowTransform = true;
                       const bool FullTypeCheckEnabled = true;
                       const bool DoNotAllowTransform = !AllowTransform;
                       const bool AllowOptionalParameters = !FullTypeCheckEnabled;
                       TypeCheck.Settings ss = new TypeCheck.Settings(AllowLookup, DoNotAllowTransform, AllowOptionalParameters);

                       QueryExpressionTypeChecked nameExpTypeChecked;
                       try
                       {
                           nameExpTypeChecked = withColumnName.CreateTypecheckedExpression(typecheckContext, dummyTableName, ss);
                       }
                       catch (ExpressionTypeException)
                       {
                           return invalidCreator(oldColName, index);
                       }

                       // The query execution context is disposed after each column's evaluation.
                       using (CxxQueryExecutionContext execContext = new CxxQueryExecutionContext(session))
                       {
                           CxxSelectStatement dummyLLQuery = nameExpTypeChecked.CreateLowLevelQuery(session, newMeta, execContext);
                           object result;
                           using (PartialDataLoadReport.BeginUse(loadReport))
                           {
                               result = CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, dummyLLQuery, execContext);
                           }

                           // A null or blank result keeps the old name and adds a warning, rather
                           // than creating an empty column name.
                           if (result == null)
                           {
                               loadReport.AddWarning(Localization.Format(Properties.Resources.ExpressionTransformationNameInvalidResult, nameColExp.Unqualify(), oldColName));
                               return oldColName;
                           }

                           string resultStr = result.ToString();
                           if (string.IsNullOrWhiteSpace(resultStr))
                           {
                               loadReport.AddWarning(Localization.Format(Properties.Resources.ExpressionTransformationNameEmptyResult, nameColExp.Unqualify(), oldColName));
                               return oldColName;
                           }

                           return resultStr;
                       }
                   };
        }

        /// <summary>
        /// Produces names that ignore the old column name: index selects from columnsToReplaceCount
        /// unique names derived from the name expression text, so index must stay below that count.
        /// </summary>
        private static ReplacementNameCreator CreateInvalidReplacementNameCreator(ColumnReplacement replaceOp, int columnsToReplaceCount)
        {
            var uniqueNames = NameString.CreateUniqueNameCollection(replaceOp.ColumnNameExpression, columnsToReplaceCount);
            return (oldColName, index) => uniqueNames[index];
        }

        /// <summary>
        /// Fills replaceMap with the requested name, expression text and formatter for every column
        /// each replacement operation selects.
        /// </summary>
        private static void CreateColumnReplacements(CxxSession session, GlobalMethodRegistry globalMethodRegistry, ExpressionTransformationInput input, ExpressionTransformation transformation, HashSet<IExpressionTransformationInputColumn> removed, Dictionary<IExpressionTransformationInputColumn, Tuple<string, string, IDataFormatter>> replaceMap, Metadata metadata, PartialDataLoadReport loadReport)
        {
            foreach (ColumnReplacement replaceOp in transformation.ColumnReplacements)
            {
                List<IExpressionTransformationInputColumn> cols;
                using (Timing.BeginBlock("Get Columns to replace"))
                {
                    // Passing replaceOp and false here differs from the removal call in Create,
                    // which passes null and true.
                    cols = new List<IExpressionTransformationInputColumn>(replaceOp.ColumnSelection.GetColumns<IExpressionTransformationInputColumn>(input.ColumnSelectionInput, loadReport, replaceOp, false));
                }

                using (Timing.BeginBlock("Creating replacement columns"))
                {
                    // The count of selected columns sizes the fallback name list; skipped columns
                    // leave some entries unused but never push an index past the end.
                    ReplacementNameCreator nameCreator = CreateReplacementNameCreator(session, globalMethodRegistry, replaceOp, cols.Count, metadata, loadReport);
                    int columnNumber = 0;
                    foreach (IExpressionTransformationInputColumn item in cols)
                    {
                        // The first replacement that selects a column wins, and removed columns
                        // are never replaced; skipped columns do not advance columnNumber.
                        if (replaceMap.ContainsKey(item) || removed.Contains(item))
                        {
                            continue;
                        }

                        string columnNameForMethod = nameCreator(item.Name, columnNumber++);
                        // Every ordinal occurrence of the column symbol in the expression text
                        // becomes the escaped name of the current column, so one expression serves
                        // each selected column.
                        string validExpression = replaceOp.Expression.ReplaceOrdinal(ExpressionTransformation.ColumnNameSymbol, ExpressionUtilities.EscapeIdentifier(item.Name));
                        replaceMap.Add(item, new Tuple<string, string, IDataFormatter>(columnNameForMethod, validExpression, replaceOp.Formatter));
                        ProgressService.CurrentProgress.CheckCancel();
                    }
                }
            }
        }

        /// <summary>
        /// Runs a count query against each table; because of Conditional("DEBUG"), calls to it are
        /// compiled only in DEBUG builds.
        /// </summary>
        [Conditional("DEBUG")]
        private static void AssertEqualRowCount(CxxSession session, CxxTableId table1, CxxTableId table2)
        {
            const string TablePlaceholder = "$TABLE$";
            const string ExpressionBase = "SELECT Count{Integer}{}() FROM [" + TablePlaceholder + "]";
            string expressionForTable1 = ExpressionBase.Replace(TablePlaceholder, table1.LowLevelRepresentation);
            string expressionForTable2 = ExpressionBase.Replace(TablePlaceholder, table2.LowLevelRepresentation);
            int rowCount1 = (int)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, new CxxSelectStatement(expressionForTable1), null);
            int rowCount2 = (int)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, new CxxSelectStatement(expressionForTable2), null);
        }

        /// <summary>
        /// Runs the optional validity callback in a progress subtask, passing the combination
        /// together with this instance's report, session and registries; does nothing when no
        /// callback was given to Create.
        /// </summary>
        public void PerformValidityCalculation(ExpressionTransformationCombination combination)
        {
            if (specificValidityCalculation != null)
            {
                ProgressService.CurrentProgress.ExecuteSubtask(
                    Properties.Resources.ExpressionTransformationReader_ValidatingTransformationProgressTitle,
                    Properties.Resources.ExpressionTransformationReader_ValidatingTransformationProgressDescription,
                    () => specificValidityCalculation(combination, loadReport, session, propertyRegistry, methodRegistry));
            }
        }
        #endregion

    }
}
