/*
 * Turns a typechecked SQL syntax tree into a tree of native nodes, returning each node as an
 * IntPtr handle made through NativeMethods.Instance. Table definitions are visited first, by a
 * fresh visitor whose metadataInScope the table visit fills in with the tables or aliases it
 * defines. Column expressions are then resolved against that scope by child visitors. Child
 * visitors share one methodNames set, and each merges its over-expression flag into its parent. A
 * select statement swaps in its own method-name set and flag, passes both to the native select
 * node, and then restores the outer values.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Cxx.Internal;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
    /// <summary>
    /// Each Visit overload builds one native node and returns its handle. Clause nodes and nodes
    /// that earlier passes must remove throw if they are visited directly.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class LowLevelAstCreator : ITypecheckedSqlAstVisitor<IntPtr>
    {
        /// <summary>
        /// Metadata for the whole query. Its TableMetadata dictionary is used to look up table ids
        /// and hierarchy columns, and its PropertyRegistry builds derived table metadata.
        /// </summary>
        private readonly Hub.Metadata metadata;
        /// <summary>
        /// When set, column references are created with a null metadata id.
        /// </summary>
        private readonly bool ignoreMetaData;
        private static readonly IntPtr[] EmptyPtrArray = Array.Empty<IntPtr>();

        /// <summary>
        /// Flag that is set if any expression before the final return retains an over expression. Any other visitor than <see cref="VisitSelectStatement"/> is
        /// responsible for setting this flag for its child, like a delegation visitor would. The flag is always reset when visiting a <see cref="VisitSelectStatement"/>.
        /// </summary>
        private bool containsOverExpression;

        /// <summary>
        /// Names of every operator or function put into a native call node. Child visitors share
        /// the same set object, so a name is added once however deep it occurs;
        /// VisitSelectStatement swaps in a fresh set for each select.
        /// </summary>
        private HashSet<string> methodNames;
        /// <summary>
        /// Set only on the visitor that handles the direct argument of the cache annotation call.
        /// Children made by VisitColumnExpression get false, so caching applies to that one node
        /// and not to its descendants.
        /// </summary>
        private readonly bool cacheCurrentExpression;

        /// <summary>
        /// Maps a table name or alias to the metadata that column objects are resolved against. It
        /// is null until a table visit or a caller sets it.
        /// </summary>
        private IDictionary<string, Hub.TableMetadata> metadataInScope;

        /// <summary>
        /// Only Create, Clone and the private helpers call this, so every visitor is built with the
        /// shared metadata and an explicit scope.
        /// </summary>
        private LowLevelAstCreator(Hub.Metadata metadata, IDictionary<string, Hub.TableMetadata> metadataInScope, bool ignoreMetadata,
            HashSet<string> methodNames, bool cacheCurrentExpression)
        {
            this.metadata = metadata;
            ignoreMetaData = ignoreMetadata;
            this.methodNames = methodNames;
            this.cacheCurrentExpression = cacheCurrentExpression;
            containsOverExpression = false;
            this.metadataInScope = metadataInScope;
        }

        /// <summary>
        /// Builds a root visitor with no table scope and an empty method-name set, so the tree it
        /// visits must start at a select, view or table node and not at a bare column.
        /// </summary>
        public static LowLevelAstCreator Create(Hub.Metadata metadata, bool ignoreMetadata)
        {
            return new LowLevelAstCreator(metadata, null, ignoreMetadata, new HashSet<string>(), false);
        }

        /// <summary>
        /// Dispatches on the constant's data type, and ConstantCreator casts the boxed value to the
        /// matching CLR type.
        /// </summary>
        public IntPtr Visit<T>(TypecheckedConstant<T> constant)
        {
            return constant.ReturnType.DataType.Accept(new ConstantCreator<T>(constant));
        }

        /// <summary>
        /// A null literal becomes an invalid constant typed with the expression's native data type,
        /// so the native side still knows the column type.
        /// </summary>
        public IntPtr Visit(TypeCheckedNullConstant nullConstant)
        {
            return NativeMethods.Instance.CreateInvalidConstant(nullConstant.ReturnType.DataType.CxxDataType);
        }

        /// <summary>
        /// Resolves a qualified column such as s.Price by looking up "s" in the current scope and
        /// then "Price" in that table. An unknown table name throws an ArgumentException.
        /// </summary>
        public IntPtr Visit(TypecheckedColumnObject column)
        {
            if (!metadataInScope.TryGetValue(column.Parsed.QualifiedColumnName.TableName, out var table))
            {
                throw ExceptionHelper.Argument("A column object needs to refer to an existing column");
            }

            var columnData = table.GetColumnMetadata(column.Parsed.QualifiedColumnName.Name);
            // The native column id comes from the table metadata; the metadata id is dropped when
            // ignoreMetaData is set.
            return NativeMethods.Instance.CreateColumnReference(columnData.ColumnId, column.ReturnType.DataType.CxxDataType, ignoreMetaData ? null : column.MetaDataId);
        }

        /// <summary>
        /// Builds a hierarchy reference from one handle per level or index column. The list must
        /// have at least one entry, because element 0 is read without a check.
        /// </summary>
        public IntPtr Visit(TypecheckedHierarchyObject hierarchyObject)
        {
            var res = new IntPtr[hierarchyObject.LevelsAndIndexColumns.Count];
            var first = hierarchyObject.LevelsAndIndexColumns[0];
            // The first level is resolved through this visitor's own scope.
            res[0] = Visit(first);
            for (int i = 1; i < res.Length; ++i)
            {
                var n = hierarchyObject.LevelsAndIndexColumns[i];
                // Later levels are resolved against every table in the query metadata rather than
                // against the current scope.
                res[i] = VisitColumnExpression(n, metadata.TableMetadata);
            }
            return NativeMethods.Instance.CreateHierarchyReference(res);
        }

        /// <summary>
        /// Copies the whole context, including the shared method-name set, and changes only the
        /// caching flag. The copy starts with its own over-expression flag cleared.
        /// </summary>
        private LowLevelAstCreator Clone(bool cacheCurrentExpression)
        {
            return new LowLevelAstCreator(metadata, metadataInScope, ignoreMetaData, methodNames, cacheCurrentExpression);
        }

        /// <summary>
        /// Lowers a function call. Special names are handled first and may return early; otherwise
        /// the arguments and OVER expressions are visited, the operator name is recorded, and one
        /// native call node is returned.
        /// </summary>
        public IntPtr Visit(TypecheckedFunctionCall functionCall)
        {
            // The cache annotation wraps one argument. That argument is lowered by a clone whose
            // caching flag is set, so no call node for the annotation itself is produced.
            if (functionCall.ImplementationMethod.Name.Equals("_InternalCacheAnnotationMethod", StringComparison.OrdinalIgnoreCase))
            {
                var expr = functionCall.Arguments[0];
                var child = Clone(true);
                return expr.Accept(child);
            }

            // The current local time is read while the tree is built, so the native node holds a
            // fixed value and not a call that runs again later.
            if (functionCall.ImplementationMethod.Name == "DateTimeNow")
            {
                return NativeMethods.Instance.CreateValidDateTimeConstant(DateTime.Now);
            }

            if (functionCall.ImplementationMethod.Name == "Today")
            {
                return NativeMethods.Instance.CreateValidDateConstant(DateTime.Now.Date);
            }

            // The operator name here is "Cast$" followed by the long integer type's name.
            var castToLongName = "Cast$" + DataType.LongInteger.Name;
            if (functionCall.ImplementationMethod.QueryOperatorName == castToLongName
                && functionCall.ReturnType.DataType.IsTime
                && functionCall.Arguments.Count == 1)
            {
                // When the cast's argument is a long literal, the result is folded into a
                // constant. The long is taken as ticks, so 0 becomes midnight on 0001-01-01. A
                // non-literal argument falls through to a normal call.
                if (functionCall.Arguments[0] is TypecheckedConstant<long> longConstant)
                {
                    if (functionCall.ReturnType.DataType.IsTime)
                    {
                        return NativeMethods.Instance.CreateValidDateTimeConstant(new DateTime(longConstant.Parsed.Value));
                    }
                    else if (functionCall.ReturnType.DataType == DataType.TimeSpan)
                    {
                        return NativeMethods.Instance.CreateValidTimeSpanConstant(new TimeSpan(longConstant.Parsed.Value));
                    }
                }
            }

            string functionName;
            IntPtr[] arguments;
            //Run script methods are run using the the runscript functions in cpp
            var scriptMethod = functionCall.ImplementationMethod.ScriptBasedMethod;
            if (scriptMethod != null)
            {
                functionName = scriptMethod.GetOperatorName();
                // The approval stamp and the joined additional stamps are passed as string
                // constants next to the script.
                var trustApproval = scriptMethod.GetTrustApproval();

                IntPtr script;
                var remainingArguments = functionCall.Arguments;
                var firstRemainingArgumentIndex = 0;
                // In the inlined case the language goes in as a string constant and the source
                // goes in the fourth slot. Otherwise the first user argument is the script
                // expression and the source slot holds an empty string.
                if(scriptMethod.TryGetScript(out var language, out var scriptSource))
                {
                    //The script is inlined, add a constant to the arguments
                    script = NativeMethods.Instance.CreateValidStringConstant(language);
                }
                else
                {
                    //The script is not inlined in the script method, the first argument is the script to run
                    script = VisitColumnExpression(functionCall.Arguments[0]);
                    firstRemainingArgumentIndex = 1;
                }

                // Example: an inlined script with user arguments a and b gives [language, stamp,
                // extra stamps, source, a, b]. A non-inlined call with arguments s, a and b gives
                // [s, stamp, extra stamps, "", a, b].
                arguments = new[] { script, NativeMethods.Instance.CreateValidStringConstant(trustApproval.ApprovalStamp),
                    NativeMethods.Instance.CreateValidStringConstant(trustApproval.AdditionalApprovalStampsJoined),
                    NativeMethods.Instance.CreateValidStringConstant(scriptSource ?? string.Empty)}.Concat(
                    remainingArguments.Skip(firstRemainingArgumentIndex).Select(n=>VisitColumnExpression(n))).ToArray();
            }
            else
            {
                // For _InternalAllIn with a plain column object as the second argument, that
                // column is resolved against every table in the query metadata rather than the
                // current scope. Any other second argument takes the general path below.
                if (functionCall.ImplementationMethod.Name == "_InternalAllIn" && functionCall.Arguments[1] is TypecheckedColumnObject)
                {
                    arguments = new IntPtr[2];
                    arguments[0] = VisitColumnExpression(functionCall.Arguments[0]);
                    //The compareset is the way it is specified inthe expression. This is not the modified infix operator
                    arguments[1] = VisitColumnExpression(functionCall.Arguments[1], metadata.TableMetadata);
                    functionName = functionCall.ImplementationMethod.QueryOperatorName;
                }
                else
                {
                    functionName = functionCall.ImplementationMethod.QueryOperatorName;
                    // An empty operator name gives an invalid constant of the return type. The
                    // arguments are not visited and no name is recorded.
                    if (string.IsNullOrEmpty(functionName))
                    {
                        return NativeMethods.Instance.CreateInvalidConstant(functionCall.ReturnType.DataType.CxxDataType);
                    }

                    arguments = new IntPtr[functionCall.Arguments.Count];
                    for (int i = 0; i < arguments.Length; i++)
                    {
                        arguments[i] = VisitColumnExpression(functionCall.Arguments[i]);
                    }
                }
            }

            // OVER expressions are lowered like the arguments, and their handles go to the call
            // node in the same order.
            var over = new IntPtr[functionCall.OverExpressions.Count];
            for (int i = 0; i < over.Length; ++i)
            {
                over[i] = VisitColumnExpression(functionCall.OverExpressions[i]);
            }

            // Records that this subtree has an OVER expression. VisitSelectStatement reads this
            // flag, and parent visitors merge it in.
            containsOverExpression |= functionCall.OverExpressions.Count > 0;

            // The recorded name is the native operator name, not the method's display name.
            methodNames.Add(functionName);

            // Navigation methods pass 0 as their native return type. The node is cached if the
            // parsed expression asks for it, if the visitor carries the annotation flag, or if the
            // method is marked always-cache.
            return NativeMethods.Instance.CreateFunctionCall(functionName, arguments,
                functionCall.ImplementationMethod.MethodCategory == DataMethodCategory.NavigationMethod
                ? 0
                : functionCall.ReturnType.DataType.CxxDataType, functionCall.MetaDataId, over, functionCall.Parsed.Cache || cacheCurrentExpression ||
                                                                                               functionCall.ImplementationMethod.AlwaysCache, functionCall.Parsed.Distinct,
                functionCall.Parsed.DisableOverOptimizations);
        }

        /// <summary>
        /// A scalar subquery is lowered by a separate root visitor built on metadata derived for
        /// scalar subqueries. It has its own method-name set, so names inside it do not reach the
        /// outer set.
        /// </summary>
        public IntPtr Visit(TypecheckedScalarSubQuery subQuery)
        {
            var childVisitor = Create(metadata.CreateMetadataForScalarSubQuery(), ignoreMetaData);
            var mine = subQuery.Query.Accept(childVisitor);
            // Only the over-expression flag flows back out of the subquery visitor.
            containsOverExpression |= childVisitor.containsOverExpression;
            return NativeMethods.Instance.CreateScalarSubQuery(mine);
        }

        /// <summary>
        /// Each right-hand value is lowered in order. The native node gets true for IN and false
        /// for NOT IN, with a null metadata id.
        /// </summary>
        public IntPtr Visit(TypecheckedInComparison inComp)
        {
            var rhs = new IntPtr[inComp.RightHandSide.Count];
            for (int i = 0; i < inComp.RightHandSide.Count; i++)
            {
                rhs[i] = VisitColumnExpression(inComp.RightHandSide[i]);
            }

            return NativeMethods.Instance.CreateInExpression(!inComp.Parsed.CheckForNotIn, VisitColumnExpression(inComp.LeftHandSide), rhs, null);
        }

        /// <summary>
        /// Lowers (a, b) IN ((1, 2), (3, 4)) into a left array of length 2 and a 2-by-2 right
        /// matrix.
        /// </summary>
        public IntPtr Visit(TypeCheckedTuplesComparison inComp)
        {
            var lhs = new IntPtr[inComp.Lhs.Count];
            for (int i = 0; i < lhs.Length; i++)
            {
                lhs[i] = VisitColumnExpression(inComp.Lhs[i]);
            }
            // The matrix width is taken from the left tuple, so each right-hand row must have at
            // least that many items. Any extra items are ignored.
            var rhs = new IntPtr[inComp.Rhs.Count, inComp.Lhs.Count];
            for (int i = 0; i < inComp.Rhs.Count; i++)
            {
                for (int j = 0; j < inComp.Lhs.Count; j++)
                {
                    rhs[i, j] = VisitColumnExpression(inComp.Rhs[i][j]);
                }
            }

            return NativeMethods.Instance.CreateTupleInExpression(!inComp.Parsed.IsNot, lhs, rhs, inComp.MetaDataId);
        }

        /// <summary>
        /// Same as the tuple list form, except the right side is a select lowered without
        /// materializing. That select keeps its own method names and over flag.
        /// </summary>
        public IntPtr Visit(TypeCheckedSelectTupleComparison inComp)
        {
            var lhs = new IntPtr[inComp.Lhs.Count];
            for (int i = 0; i < lhs.Length; i++)
            {
                lhs[i] = VisitColumnExpression(inComp.Lhs[i]);
            }

            var rhs = VisitSelectStatement(inComp.Rhs, false, out _);

            return NativeMethods.Instance.CreateTupleInExpression(!inComp.Parsed.IsNot, lhs, rhs, inComp.MetaDataId);
        }

        /// <summary>
        /// The expression already holds low-level text, and the native parser turns it straight
        /// into a node.
        /// </summary>
        public IntPtr Visit(TypecheckedLowLevelColumnExpression expr)
        {
            return NativeMethods.Instance.ParseColumnExpression(expr.Parsed.LowLevelExpression);
        }

        /// <summary>
        /// A top-level select is not materialized. Views go through the overload below with
        /// materialize set.
        /// </summary>
        public IntPtr Visit(TypecheckedSelectStatement selectStatement)
        {
            return VisitSelectStatement(selectStatement, false, out _);
        }

        /// <summary>
        /// Looks up the table by its main name in the query metadata. A missing entry throws,
        /// because the native node needs the table id.
        /// </summary>
        public IntPtr Visit(TypecheckedViewObject tableReference)
        {
            if (!metadata.TableMetadata.TryGetValue(tableReference.Parsed.MainTableName, out var tableData))
            {
                throw ExceptionHelper.InvalidOperation("Each table referred to needs to have a low level id set");
            }

            // The alias, when present, replaces the table name as the scope key. For FROM Sales AS
            // s the scope becomes {"s": Sales}, so columns must be qualified with s.
            string keyToUse = tableReference.Parsed.MainTableName;
            if (tableReference.Alias != null)
            {
                keyToUse = tableReference.Alias.Parsed.Name;
            }

            //For this visitor we are sure that it is the first ever time we are visiting
            metadataInScope = new Dictionary<string, Hub.TableMetadata> { { keyToUse, tableData } };

            return NativeMethods.Instance.CreateTableReference(tableData.TableId);
        }

        /// <summary>
        /// Maps the parsed join type one to one onto the native enum. A value with no case throws.
        /// </summary>
        public IntPtr Visit(TypeCheckedJoinDefinition joinDefinition)
        {
            CxxJoinType joinType;
            switch (joinDefinition.Parsed.JoinType)
            {
                case InternalJoinType.InnerJoin:
                    joinType = CxxJoinType.InnerJoin;
                    break;
                case InternalJoinType.LeftOuterJoin:
                    joinType = CxxJoinType.LeftOuterJoin;
                    break;
                case InternalJoinType.RightOuterJoin:
                    joinType = CxxJoinType.RightOuterJoin;
                    break;
                case InternalJoinType.FullOuterJoin:
                    joinType = CxxJoinType.FullOuterJoin;
                    break;
                case InternalJoinType.CrossJoin:
                    joinType = CxxJoinType.CrossJoin;
                    break;
                case InternalJoinType.LeftSingleMatchJoin:
                    joinType = CxxJoinType.LeftSingleMatchJoin;
                    break;
                case InternalJoinType.RightSingleMatchJoin:
                    joinType = CxxJoinType.RightSingleMatchJoin;
                    break;
                default:
                    throw new EnumNotImplementedException<InternalJoinType>(joinDefinition.Parsed.JoinType);
            }

            // Each side is lowered by its own fresh visitor, which yields a handle and the aliases
            // that side defines.
            var left = VisitTableDefinition(joinDefinition.Left, out var leftTables);
            var right = VisitTableDefinition(joinDefinition.Right, out var rightTables);
            // Merges both sides into one scope so the condition can refer to either side.
            // ToDictionary throws if both sides use the same alias.
            metadataInScope = leftTables.Concat(rightTables).ToDictionary(kvp => kvp.Key, kvp => kvp.Value);

            // The condition is visited after the merge. A join with no condition, such as a cross
            // join, passes IntPtr.Zero.
            var res = NativeMethods.Instance.CreateJoin(left, right, joinType, joinDefinition.Condition != null ? VisitColumnExpression(joinDefinition.Condition) : IntPtr.Zero);
            return res;
        }

        /// <summary>
        /// A union lowers both inputs and then pairs the match expressions by index. Each pair
        /// becomes one output column with a new column id.
        /// </summary>
        public IntPtr Visit(TypeCheckedUnionDefinition unionDefinition)
        {
            var left = VisitTableDefinition(unionDefinition.Left, out var leftTables);
            var right = VisitTableDefinition(unionDefinition.Right, out var rightTables);

            // The number of output columns comes from LeftMatches, so RightMatches and Aliases
            // need at least as many entries.
            var numberOfMatches = unionDefinition.LeftMatches.Count;
            var leftArguments = new IntPtr[numberOfMatches];
            var rightArguments = new IntPtr[numberOfMatches];
            var ids = new string[numberOfMatches];

            var names = new List<string>(numberOfMatches);
            var columns = new List<CxxColumnId>(numberOfMatches);
            var columnProperties = new List<ImmutableDataColumnProperties>(numberOfMatches);
            var name = unionDefinition.Alias.Parsed.Name;

            for (int i = 0; i < numberOfMatches; ++i)
            {
                // Left matches are resolved only against left-side aliases and right matches only
                // against right-side aliases.
                leftArguments[i] = VisitColumnExpression(unionDefinition.LeftMatches[i], leftTables);
                rightArguments[i] = VisitColumnExpression(unionDefinition.RightMatches[i], rightTables);

                var columnName = unionDefinition.Aliases[i].Parsed.Name;
                // A new column id is made for each output column, and its low-level string goes to
                // the native union so later references can find the column.
                var cxxId = new CxxColumnId();
                ids[i] = cxxId.LowLevelRepresentation;

                names.Add(columnName);
                columns.Add(cxxId);

                // Column properties come from the alias registered in the union's table scope
                // under union alias and column name. A missing registration throws
                // InvalidOperationException.
                if (!unionDefinition.TableScope.TryGetColumnAliasReference(new QualifiedName(columnName, name),
                    out var properties, out var _))
                {
                    throw new InvalidOperationException();
                }
                columnProperties.Add(properties);

            }

            // The union has no native table id, so its metadata uses CxxTableId.None with the new
            // names, properties and ids.
            var unionTable = new Hub.TableMetadata(metadata.PropertyRegistry, CxxTableId.None, names, columnProperties, columns);
            // After a union, only the union alias is in scope, so outer expressions see the
            // union's output columns and not its inputs.
            metadataInScope = new Dictionary<string, Hub.TableMetadata>
            {
                {
                    name, unionTable
                }
            };

            // True selects UNION ALL; any other union type passes false.
            return NativeMethods.Instance.CreateUnion(left, right,
                unionDefinition.Parsed.UnionType == InternalUnionType.UnionAll, leftArguments, rightArguments, ids);
        }

        /// <summary>
        /// Lowers a VALUES-style table into a rows-by-columns matrix of value handles plus one new
        /// column id per column.
        /// </summary>
        public IntPtr Visit(TypeCheckedInlineTableDefinition inlineTableDefinition)
        {
            // The row count is taken from the first column, so there must be at least one column,
            // and each other column needs that many values.
            var rows = inlineTableDefinition.Columns[0].Values.Count;
            var columns = inlineTableDefinition.Columns.Count;
            var values = new IntPtr[rows, columns];
            var ids = new string[columns];

            var properties = new List<IDataPropertiesAccessor>();
            var cxxColumnIds = new List<CxxColumnId>();

            for (int column = 0; column < columns; ++column)
            {
                var c = inlineTableDefinition.Columns[column];
                // A column's properties start from the default properties of its first value's
                // data type, and its alias is set as the Name property.
                var wrappedPropertyContainer = new WrappedPropertyContainer(c.Values[0].ReturnType.DataType.DefaultProperties);
                wrappedPropertyContainer.SetProperty("Name", c.Alias.Parsed.Name);
                properties.Add(wrappedPropertyContainer);

                var columId = new CxxColumnId();
                cxxColumnIds.Add(columId);
                ids[column] = columId.LowLevelRepresentation;

                for (int row = 0; row < rows; ++row)
                {
                    values[row, column] = VisitColumnExpression(c.Values[row]);
                }
            }

            // This metadata gets null for the name list, so the column names live only in the Name
            // property set above.
            var ourMetadata = new Hub.TableMetadata(metadata.PropertyRegistry, null, CxxTableId.None, properties, cxxColumnIds);
            // After the inline table, only its alias is in scope.
            metadataInScope = new Dictionary<string, Hub.TableMetadata> {{inlineTableDefinition.Alias.Parsed.Name, ourMetadata}};

            return NativeMethods.Instance.CreateInlineTable(values, ids);
        }

        /// <summary>
        /// The local metadata declared here shadows the field and holds the subquery's output
        /// columns.
        /// </summary>
        public IntPtr Visit(TypeCheckedSubQuery subQuery)
        {
            var res = VisitSelectStatement(subQuery.Query, false, out var metadata);
            // Outer expressions reach the subquery only through its alias. They can see only the
            // select columns that got an output id.
            metadataInScope = new Dictionary<string, Hub.TableMetadata> { { subQuery.Alias.Parsed.Name, metadata } };
            return NativeMethods.Instance.CreateSubQuery(res);
        }

        /// <summary>
        /// Unpivots are lowered inside VisitSelectStatement, as part of the FROM clause.
        /// </summary>
        public IntPtr Visit(TypecheckedUnpivotExpression unpivotExpression)
        {
            throw ExceptionHelper.InvalidOperation("The unpivot expression visit should never be called directly.");
        }

        /// <summary>
        /// Select, from, where, group by, order by and sort nodes are lowered inline by
        /// VisitSelectStatement, so reaching these overloads means the caller skipped that path.
        /// </summary>
        public IntPtr Visit(TypecheckedSelectClause selectClause)
        {
            throw ExceptionHelper.InvalidOperation("The SelectClause visit should never be called directly.");
        }

        public IntPtr Visit(TypecheckedFromClause fromClause)
        {
            throw ExceptionHelper.InvalidOperation("The FromClause visit should never be called directly.");
        }

        public IntPtr Visit(TypecheckedGroupByClause groupByClause)
        {
            throw ExceptionHelper.InvalidOperation("The GroupByClause visit should never be called directly.");
        }

        public IntPtr Visit(TypecheckedWhereClause whereClause)
        {
            throw ExceptionHelper.InvalidOperation("The WhereClause visit should never be called directly.");
        }

        public IntPtr Visit(TypeCheckedOrderByClause orderByClause)
        {
            throw ExceptionHelper.InvalidOperation("The OrderByClause visit should never be called directly.");
        }

        public IntPtr Visit(TypeCheckedSortSpecification sortSpecification)
        {
            throw ExceptionHelper.InvalidOperation("The Sortspecification visit should never be called directly.");
        }

        /// <summary>
        /// A view is the only select lowered with materialize set.
        /// </summary>
        public IntPtr Visit(TypeCheckedCreateViewExpression createViewExpression)
        {
            return VisitSelectStatement(createViewExpression.Query, true, out _);
        }

        /// <summary>
        /// Lowers a binary operator into a two-argument native call: left side first, then right
        /// side. It has no OVER expressions, no DISTINCT and no OVER-optimization flags.
        /// </summary>
        public IntPtr Visit(TypecheckedBinaryOperator binaryOperator)
        {
            var name = binaryOperator.ImplementationMethod.QueryOperatorName;

            // An operator with no native name becomes an invalid constant of its return type, and
            // its operands are not visited.
            if (string.IsNullOrEmpty(name))
            {
                return NativeMethods.Instance.CreateInvalidConstant(binaryOperator.ReturnType.DataType.CxxDataType);
            }

            var arguments = new IntPtr[2];
            arguments[0] = VisitColumnExpression(binaryOperator.LeftHandSide);
            arguments[1] = VisitColumnExpression(binaryOperator.RightHandSide);

            methodNames.Add(name);

            // Caching here depends only on the annotation flag. The 0 return type for navigation
            // methods follows the function-call rule.
            return NativeMethods.Instance.CreateFunctionCall(name, arguments,
                binaryOperator.ImplementationMethod.MethodCategory == DataMethodCategory.NavigationMethod
                ? 0
                : binaryOperator.ReturnType.DataType.CxxDataType, binaryOperator.MetaDataId, EmptyPtrArray,
                cacheCurrentExpression, false, false);
        }

        /// <summary>
        /// Casts, plot expressions, column names, subsets, post-aggregating expressions and
        /// selection objects are expected to be rewritten before lowering, so each of these
        /// overloads throws.
        /// </summary>
        public IntPtr Visit(TypecheckedCast cast)
        {
            throw ExceptionHelper.InvalidOperation("Casts should already have been transformed away.");
        }

        public IntPtr Visit(TypecheckedContinuousPlotExpression continuousPlotExpression)
        {
            throw ExceptionHelper.InvalidOperation("Continuous plot expressions should already have been transformed away.");
        }

        public IntPtr Visit(TypecheckedCategoricalPlotExpression categoricalPlotExpression)
        {
            throw ExceptionHelper.InvalidOperation("Categorical plot expressions should already have been transformed away.");
        }

        public IntPtr Visit(TypeCheckedColumnNames columnNames)
        {
            throw ExceptionHelper.InvalidOperation("Column names should already have been transformed away.");
        }

        public IntPtr Visit(TypeCheckedSubsets subsets)
        {
            throw ExceptionHelper.InvalidOperation("Subsets should already have been transformed away.");
        }

        public IntPtr Visit(TypecheckedPostAggregatingExpression postAggregatingExpression)
        {
            throw ExceptionHelper.InvalidOperation("Post aggregating expressions should already have been transformed away.");
        }

        public IntPtr Visit(TypecheckedSelectionObject selectionObject)
        {
            throw ExceptionHelper.InvalidOperation("Selection objects should already have been transformed away.");
        }

        /// <summary>
        /// Lowers IS NULL style tests into a one-argument native call. It follows the same
        /// empty-name rule as the binary operator.
        /// </summary>
        public IntPtr Visit(TypecheckedNullComparison nullComparison)
        {
            var name = nullComparison.ImplementationMethod.QueryOperatorName;

            if (string.IsNullOrEmpty(name))
            {
                return NativeMethods.Instance.CreateInvalidConstant(nullComparison.ReturnType.DataType.CxxDataType);
            }

            var arguments = new IntPtr[1];
            arguments[0] = VisitColumnExpression(nullComparison.Expression);

            methodNames.Add(name);

            return NativeMethods.Instance.CreateFunctionCall(name, arguments,
                nullComparison.ImplementationMethod.MethodCategory == DataMethodCategory.NavigationMethod
                ? 0
                : nullComparison.ReturnType.DataType.CxxDataType, nullComparison.MetaDataId, EmptyPtrArray,
                cacheCurrentExpression, false, false);
        }

        /// <summary>
        /// Lowers a search comparison into a two-argument call over First and Second, in that
        /// order.
        /// </summary>
        public IntPtr Visit(TypecheckedSearchComparisonOperator searchComparisonOperator)
        {
            var name = searchComparisonOperator.ImplementationMethod.QueryOperatorName;

            if (string.IsNullOrEmpty(name))
            {
                return NativeMethods.Instance.CreateInvalidConstant(searchComparisonOperator.ReturnType.DataType.CxxDataType);
            }

            var arguments = new IntPtr[2];
            arguments[0] = VisitColumnExpression(searchComparisonOperator.First);
            arguments[1] = VisitColumnExpression(searchComparisonOperator.Second);

            methodNames.Add(name);

            return NativeMethods.Instance.CreateFunctionCall(name, arguments,
                searchComparisonOperator.ImplementationMethod.MethodCategory == DataMethodCategory.NavigationMethod
                ? 0
                : searchComparisonOperator.ReturnType.DataType.CxxDataType, searchComparisonOperator.MetaDataId, EmptyPtrArray,
                cacheCurrentExpression, false, false);
        }

        /// <summary>
        /// Lowers a unary operator into a one-argument native call.
        /// </summary>
        public IntPtr Visit(TypecheckedUnaryOperator unaryOperator)
        {
            // Unary plus is dropped: the operand's handle is returned as is, and no name is
            // recorded.
            if (unaryOperator.ImplementationMethod.Name == "+")
            {
                return VisitColumnExpression(unaryOperator.Argument);
            }

            var name = unaryOperator.ImplementationMethod.QueryOperatorName;

            if (string.IsNullOrEmpty(name))
            {
                return NativeMethods.Instance.CreateInvalidConstant(unaryOperator.ReturnType.DataType.CxxDataType);
            }

            var arguments = new IntPtr[1];
            arguments[0] = VisitColumnExpression(unaryOperator.Argument);

            methodNames.Add(name);

            return NativeMethods.Instance.CreateFunctionCall(name, arguments,
                unaryOperator.ImplementationMethod.MethodCategory == DataMethodCategory.NavigationMethod
                ? 0
                : unaryOperator.ReturnType.DataType.CxxDataType, unaryOperator.MetaDataId, EmptyPtrArray,
                cacheCurrentExpression, false, false);
        }

        /// <summary>
        /// Hierarchy statements and aliases are not lowered by this visitor and throw
        /// NotSupportedException.
        /// </summary>
        public IntPtr Visit(TypecheckedHierarchyStatement hierarchyStatement)
        {
            throw new NotSupportedException();
        }

        public IntPtr Visit(TypecheckedAlias alias)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Lowers a child expression against the current table scope.
        /// </summary>
        private IntPtr VisitColumnExpression(TypecheckedColumnExpression expression)
        {
            return VisitColumnExpression(expression, metadataInScope);
        }

        /// <summary>
        /// Each child is lowered by a new visitor that shares the metadata and method-name set,
        /// uses the given scope, and has caching cleared.
        /// </summary>
        private IntPtr VisitColumnExpression(TypecheckedColumnExpression expression, IDictionary<string, Hub.TableMetadata> currentTableMetadata)
        {
            var visitor = new LowLevelAstCreator(metadata, currentTableMetadata, ignoreMetaData, methodNames, false);
            var res = expression.Accept(visitor);
            // Merges the child's OVER flag into this visitor's flag.
            containsOverExpression |= visitor.containsOverExpression;
            return res;
        }

        /// <summary>
        /// Lowers a full select in clause order: FROM (with any unpivots), select columns, WHERE,
        /// GROUP BY, ORDER BY, then the native select node. selectMetadata describes the output
        /// columns that have aliases, so enclosing subqueries and ORDER BY can refer to them.
        /// </summary>
        private IntPtr VisitSelectStatement(TypecheckedSelectStatement selectStatement, bool materialize, out Hub.TableMetadata selectMetadata)
        {
            // The outer flag and method-name set are saved here and restored at the end. Names and
            // the OVER flag from this select reach only its own native node, and the enclosing
            // select does not get them.
            var oldContainsOverExpression = containsOverExpression;
            containsOverExpression = false;
            var oldMethodNames = methodNames;
            methodNames = new HashSet<string>();
            // A select with no columns throws before any native node is made.
            if (selectStatement.Select.Columns.Count == 0)
            {
                throw ExceptionHelper.InvalidOperation("Select clause must contain at least one expression.");
            }
            // With no FROM clause the table handle stays IntPtr.Zero and the scope stays null.
            IDictionary<string, Hub.TableMetadata> originalMetadata = null;
            var tableReferenceHandle = IntPtr.Zero;
            if (selectStatement.From != null)
            {
                tableReferenceHandle = VisitTableDefinition(selectStatement.From.TableDefinition, out originalMetadata);
                // Each unpivot configuration changes the scope, so the next configuration and the
                // later clauses see the added value and pivot columns.
                var unpivotExpressions = selectStatement.From.UnpivotExpressions;
                    if (unpivotExpressions.Count > 0)
                {
                    var unpivotingConfigurations = new IntPtr[unpivotExpressions.Count];
                    for (int unpivotConfigurationIndex = 0; unpivotConfigurationIndex < unpivotExpressions.Count; ++unpivotConfigurationIndex)
                    {
                        var unpivotExpression = unpivotExpressions[unpivotConfigurationIndex];
                        var unpivotColumns = new IntPtr[unpivotExpression.Columns.Count];
                        var unpivotNames = new string[unpivotExpression.Columns.Count];
                        for (var columnIndex = 0; columnIndex < unpivotExpression.Columns.Count; columnIndex++)
                        {
                            // Source columns are resolved against the scope as it stands,
                            // including columns added by earlier configurations.
                            unpivotColumns[columnIndex] =
                                VisitColumnExpression(unpivotExpression.Columns[columnIndex], originalMetadata);
                            unpivotNames[columnIndex] = unpivotExpression.Columns[columnIndex].Alias.Parsed.Name;
                        }
                        // Only the first scope entry is cloned and kept, so after an unpivot the
                        // scope holds a single table under its original key.
                        var originalName = originalMetadata.First().Key;
                        var ourMetadata = originalMetadata.First().Value.Clone();
                        // The value and pivot columns get new column ids, and the native column
                        // references below use those ids.
                        var valueColumn = ourMetadata.AddExtraColumn(
                            unpivotExpression.ValueColumn.Parsed.QualifiedColumnName.Name,
                            unpivotExpression.ValueColumn.Properties, new CxxColumnId());
                        var pivotColumn = ourMetadata.AddExtraColumn(unpivotExpression.PivotColumn.Parsed.QualifiedColumnName.Name,
                            unpivotExpression.PivotColumn.Properties, new CxxColumnId());
                        originalMetadata = new Dictionary<string, Hub.TableMetadata> {{originalName, ourMetadata}};

                        var valueReference = NativeMethods.Instance.CreateColumnReference(valueColumn.ColumnId,
                            unpivotExpression.ValueColumn.ReturnType.DataType.CxxDataType,
                            ignoreMetaData ? null : unpivotExpression.ValueColumn.MetaDataId);
                        var pivotReference = NativeMethods.Instance.CreateColumnReference(pivotColumn.ColumnId,
                            unpivotExpression.PivotColumn.ReturnType.DataType.CxxDataType,
                            ignoreMetaData ? null : unpivotExpression.PivotColumn.MetaDataId);
                        unpivotingConfigurations[unpivotConfigurationIndex] = NativeMethods.Instance.CreateUnpivotConfiguration(valueReference,
                            pivotReference, unpivotColumns, unpivotNames);
                    }

                    // All configurations wrap the table handle at once, in the order they appear.
                    tableReferenceHandle = NativeMethods.Instance.CreateUnpivotTableDefinition(tableReferenceHandle,
                        unpivotingConfigurations);
                }
            }

            var names = new List<string>(selectStatement.Select.Columns.Count);
            var properties = new List<IDataPropertiesAccessor>(selectStatement.Select.Columns.Count);
            var columnIds = new List<CxxColumnId>(selectStatement.Select.Columns.Count);

            var selectColumns = new IntPtr[selectStatement.Select.Columns.Count];
            var selectColumnIds = new string[selectStatement.Select.Columns.Count];
            // Columns are lowered against the FROM scope and not against selectMetadata, so one
            // select column cannot refer to another select column's alias.
            for (int selectColumnIndex = 0; selectColumnIndex < selectStatement.Select.Columns.Count; ++selectColumnIndex)
            {
                var expr = selectStatement.Select.Columns[selectColumnIndex];
                selectColumns[selectColumnIndex] = VisitColumnExpression(expr, originalMetadata);

                // Only columns with a non-empty implicit alias get an output id and a metadata
                // entry. For any other column selectColumnIds keeps null at that index, and the
                // column can't be referenced by ORDER BY or an enclosing subquery.
                var implicitAlias = expr.Parsed.ImplicitAlias;
                if (!string.IsNullOrEmpty(implicitAlias))
                {
                    names.Add(implicitAlias);
                    properties.Add(expr.Properties);
                    var cxxColumnId = new CxxColumnId();
                    columnIds.Add(cxxColumnId);
                    selectColumnIds[selectColumnIndex] = cxxColumnId.LowLevelRepresentation;
                }
            }

            // Output metadata has no native table id. Its lists hold only the aliased columns, in
            // select order.
            selectMetadata = new Hub.TableMetadata(metadata.PropertyRegistry, CxxTableId.None, names, properties, columnIds);

            var whereHandle = IntPtr.Zero;
            if (selectStatement.Where != null)
            {
                // A WHERE that is the literal true is left out and whereHandle stays zero. A
                // literal false or any other expression is lowered.
                if (!(selectStatement.Where.Statement is TypecheckedConstant<bool> whereConstant) || !whereConstant.Parsed.Value)
                {
                    whereHandle = VisitColumnExpression(selectStatement.Where.Statement, originalMetadata);
                }
            }

            IntPtr[] groupByHandles;
            if (selectStatement.GroupBy != null)
            {
                // A GROUP BY node with no columns throws. An absent GROUP BY gives an empty handle
                // array.
                if (selectStatement.GroupBy.GroupByColumns.Count == 0)
                {
                    throw ExceptionHelper.InvalidOperation("Group by clause must contain at least one expression.");
                }

                groupByHandles = new IntPtr[selectStatement.GroupBy.GroupByColumns.Count];
                for (int groupBy = 0; groupBy < selectStatement.GroupBy.GroupByColumns.Count; groupBy++)
                {
                    groupByHandles[groupBy] = VisitColumnExpression(selectStatement.GroupBy.GroupByColumns[groupBy], originalMetadata);
                }
            }
            else
            {
                groupByHandles = Array.Empty<IntPtr>();
            }

            IntPtr[] orderByHandles;
            bool[] orderOrder;
            if (selectStatement.OrderBy != null)
            {
                if (selectStatement.OrderBy.SortSpecifications.Count == 0)
                {
                    throw ExceptionHelper.InvalidOperation("Order by clause must contain at least one expression.");
                }

                orderByHandles = new IntPtr[selectStatement.OrderBy.SortSpecifications.Count];
                orderOrder = new bool[selectStatement.OrderBy.SortSpecifications.Count];
                for (int orderBy = 0; orderBy < selectStatement.OrderBy.SortSpecifications.Count; orderBy++)
                {
                    var spec = selectStatement.OrderBy.SortSpecifications[orderBy];
                    // Sort keys are looked up by name among the aliased output columns, so ORDER
                    // BY can name only select aliases. Each becomes a column reference with a null
                    // metadata id.
                    var columnReference = selectMetadata.GetColumnMetadata(spec.Parsed.SortKey.Name);
                    orderByHandles[orderBy] = NativeMethods.Instance.CreateColumnReference(columnReference.ColumnId,
                        columnReference.DataType.CxxDataType, null);
                    // true means ascending; any other sort order is sent as descending.
                    orderOrder[orderBy] = spec.Parsed.SortOrder == SortOrder.Ascending;
                }
            }
            else
            {
                orderByHandles = Array.Empty<IntPtr>();
                orderOrder = Array.Empty<bool>();
            }

            var i = 0;
            // Copies the collected names into an array for the native call. A HashSet does not
            // define the enumeration order.
            var methodNamesArray = new string[methodNames.Count];
            foreach (var name in methodNames)
            {
                methodNamesArray[i] = name;
                ++i;
            }

            // Aggregation mode, DISTINCT, caching and TOP come from the parsed select clause.
            // materialize and the over flag describe this select only.
            var result = NativeMethods.Instance.CreateSelectStatement(selectColumns, selectColumnIds,
                selectStatement.Select.Parsed.NotAggregated ? CxxAggregationMode.NotAggregated : CxxAggregationMode.Aggregated,
                selectStatement.Select.Parsed.Distinct, selectStatement.Select.Parsed.Cached, selectStatement.Select.Parsed.TopClause, tableReferenceHandle, whereHandle, groupByHandles, orderByHandles, orderOrder, materialize, containsOverExpression, methodNamesArray);

            //Restore the method names as to behave like the other visitors that have a delegation setting
            methodNames = oldMethodNames;
            // Restores the flag saved on entry, so an enclosing select's flag is not changed by
            // this nested one.
            containsOverExpression = oldContainsOverExpression;

            return result;
        }

        /// <summary>
        /// Lowers a FROM item with a fresh visitor whose scope starts null. The table, join, union,
        /// inline table or subquery visit fills that scope in, and it is returned through
        /// newMetadata.
        /// </summary>
        private IntPtr VisitTableDefinition(TypeCheckedTableDefinition simplified, out IDictionary<string, Hub.TableMetadata> newMetadata)
        {
            // The new visitor shares the method-name set, so names used in join conditions or
            // union matches are recorded in the current select's set.
            var visitor = new LowLevelAstCreator(metadata, null, ignoreMetaData, methodNames, false);
            var res = simplified.Accept(visitor);
            containsOverExpression |= visitor.containsOverExpression;
            // The scope is taken from the child after it has run, because the child's Visit
            // overload replaces the dictionary rather than filling in a passed one.
            newMetadata = visitor.metadataInScope;
            return res;
        }

        /// <summary>
        /// Turns a typed constant into a native constant by dispatching on the constant's data
        /// type. Each method unboxes the value through object into the CLR type that data type
        /// uses. If T does not match, the cast throws InvalidCastException.
        /// </summary>
        private sealed class ConstantCreator<T> : IDataTypeVisitor<IntPtr>
        {
            private readonly TypecheckedConstant<T> constant;

            public ConstantCreator(TypecheckedConstant<T> constant)
            {
                this.constant = constant;
            }

            /// <summary>
            /// An undefined data type has no native constant form.
            /// </summary>
            public IntPtr VisitUndefined()
            {
                throw new NotSupportedException();
            }

            public IntPtr VisitString()
            {
                return NativeMethods.Instance.CreateValidStringConstant((string)(object)constant.Parsed.Value);
            }

            public IntPtr VisitInteger()
            {
                return NativeMethods.Instance.CreateValidIntConstant((int)(object)constant.Parsed.Value);
            }

            public IntPtr VisitReal()
            {
                return NativeMethods.Instance.CreateValidDoubleConstant((double)(object)constant.Parsed.Value);
            }

            public IntPtr VisitDate()
            {
                return NativeMethods.Instance.CreateValidDateConstant((DateTime)(object)constant.Parsed.Value);
            }

            public IntPtr VisitDateTime()
            {
                return NativeMethods.Instance.CreateValidDateTimeConstant((DateTime)(object)constant.Parsed.Value);
            }

            /// <summary>
            /// Time constants are stored as DateTime values, the same as date and date-time
            /// constants.
            /// </summary>
            public IntPtr VisitTime()
            {
                return NativeMethods.Instance.CreateValidTimeConstant((DateTime)(object)constant.Parsed.Value);
            }

            /// <summary>
            /// Currency values are passed as decimal.
            /// </summary>
            public IntPtr VisitCurrency()
            {
                return NativeMethods.Instance.CreateValidDecimalConstant((decimal)(object)constant.Parsed.Value);
            }

            public IntPtr VisitBinary()
            {
                // Binary constants pass the blob's bytes to the native side.
                var l = (BinaryLargeObject) (object) constant.Parsed.Value;
                return NativeMethods.Instance.CreateValidBinaryConstant(l.GetBytes());
            }

            public IntPtr VisitBoolean()
            {
                return NativeMethods.Instance.CreateValidBoolConstant((bool)(object)constant.Parsed.Value);
            }

            public IntPtr VisitLongInteger()
            {
                return NativeMethods.Instance.CreateValidLongConstant((long)(object)constant.Parsed.Value);
            }

            public IntPtr VisitTimeSpan()
            {
                return NativeMethods.Instance.CreateValidTimeSpanConstant((TimeSpan)(object)constant.Parsed.Value);
            }

            public IntPtr VisitSingleReal()
            {
                return NativeMethods.Instance.CreateValidFloatConstant((float)(object)constant.Parsed.Value);
            }
        }
    }
}
