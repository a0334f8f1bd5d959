/*
 * Turns a type-checked SQL syntax tree into low-level query text by visiting each node and
 * appending to a StringBuilder, which callers read through Result. Table sources (views, joins,
 * unions, inline tables and subqueries) replace metadataInScope, which maps each visible alias to
 * its table metadata. Column references resolve against that map, so a FROM source has to be
 * visited before the columns that use it. VisitSelectStatement meets this by rendering FROM in a
 * separate creator and splicing its text in after the select list. Nested fragments are built by
 * child creators that share the metadata, execution context and ignoreMetaData flag, and their
 * Result is appended. Calls and operators all go through WriteFunctionCallCore.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Parsed;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Methods;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Expressions.Visitors.Typechecked
{
    /// <summary>
    /// Each instance carries mutable scope and cache state. Wherever a fragment must resolve
    /// columns against a different scope, a fresh child creator is used instead of this one, and
    /// its Result is appended afterwards.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal sealed class LowLevelQueryCreator : ITypecheckedSqlAstVisitor
    {
        /// <summary>
        /// Holds this creator's output. Child creators have separate builders, so a fragment can be
        /// built before the point where its text is placed.
        /// </summary>
        private readonly StringBuilder stringBuilder = new StringBuilder();
        /// <summary>
        /// Metadata for every table known to the query, keyed by table name. View lookups,
        /// hierarchy levels after the first, and AllIn$ column arguments resolve against this map
        /// instead of the alias scope.
        /// </summary>
        private readonly Metadata metadata;
        /// <summary>
        /// When true, WriteMetaDataId writes nothing, so the text has no metadata id brackets.
        /// Every child creator receives the same value.
        /// </summary>
        private readonly bool ignoreMetaData;
        /// <summary>
        /// Shared with every child creator; binary constants are registered here and referenced in
        /// the text by the returned id.
        /// </summary>
        private readonly CxxQueryExecutionContext context;
        /// <summary>
        /// Set while the argument of _InternalCacheAnnotationMethod is written.
        /// WriteFunctionCallCore saves and clears it, so only the call directly under the
        /// annotation picks it up.
        /// </summary>
        private bool cacheCurrentExpression;
        /// <summary>
        /// Maps the alias (or the table name when there is no alias) that column references use to
        /// that table's metadata. Visits replace the whole dictionary and never add to it, so a
        /// dictionary handed to a child creator is not altered by that child.
        /// </summary>
        private IDictionary<string, TableMetadata> metadataInScope;

        /// <summary>
        /// Public entry point; it starts with an empty scope, so a column reference visited before
        /// any table source finds no table and throws.
        /// </summary>
        public LowLevelQueryCreator(Metadata metadata, CxxQueryExecutionContext context, bool ignoreMetaData) : this(metadata, new Dictionary<string, TableMetadata>(), context, ignoreMetaData, false) { }

        /// <summary>
        /// Lets child creators start with a given scope. The dictionary is stored as passed, not
        /// copied.
        /// </summary>
        private LowLevelQueryCreator(Metadata metadata, IDictionary<string, TableMetadata> metadataInScope, CxxQueryExecutionContext context, bool ignoreMetaData, bool cacheCurrentExpression)
        {
            this.metadata = metadata;
            this.ignoreMetaData = ignoreMetaData;
            this.context = context;
            this.cacheCurrentExpression = cacheCurrentExpression;
            this.metadataInScope = metadataInScope;
        }

        /// <summary>
        /// Read from child creators once their visit has finished, and by callers for the complete
        /// query text.
        /// </summary>
        public string Result { get { return stringBuilder.ToString(); } }

        /// <summary>
        /// Binary constants are not written inline: their bytes are registered with the execution
        /// context and referenced as %{BlobRef}[id]. All other constants are formatted by a visitor
        /// dispatched on the declared data type.
        /// </summary>
        public void Visit<T>(TypecheckedConstant<T> constant)
        {
            if (constant.ReturnType.DataType == DataType.Binary)
            {
                // T is generic, so the cast goes through object. It assumes that a Binary return
                // type means the constant holds a BinaryLargeObject; any other T makes the cast
                // throw.
                TypecheckedConstant<BinaryLargeObject> binaryConstant = (TypecheckedConstant<BinaryLargeObject>)(object)constant;
                CxxColumnId castedBlobId = context.AddBlobReference(binaryConstant.Parsed.Value.GetBytes());

                stringBuilder.Append("%{BlobRef}[");
                stringBuilder.Append(castedBlobId.LowLevelRepresentation);
                stringBuilder.Append(']');
                return;
            }

            CxxFormatConstantVisitor cxxFormatConstantVisitor = new CxxFormatConstantVisitor(constant.Parsed.Value);
            stringBuilder.Append(constant.ReturnType.DataType.Accept(cxxFormatConstantVisitor));
        }

        /// <summary>
        /// Writes a typed null: a return type whose Name is X yields null{X}.
        /// </summary>
        public void Visit(TypeCheckedNullConstant nullConstant)
        {
            stringBuilder.Append("null{");
            stringBuilder.Append(nullConstant.ReturnType.DataType.Name);
            stringBuilder.Append('}');
        }

        /// <summary>
        /// Looks up the table part of the qualified name in the current scope, so it must match the
        /// alias the FROM source registered. The output is [columnId]{typeName}, followed by
        /// [metaDataId] unless that is suppressed.
        /// </summary>
        public void Visit(TypecheckedColumnObject column)
        {
            TableMetadata tableMetadata;
            if (!metadataInScope.TryGetValue(column.Parsed.QualifiedColumnName.TableName, out tableMetadata))
            {
                throw ExceptionHelper.Argument("A column object needs to refer to an existing column");
            }

            var columnMetadata = tableMetadata.GetColumnMetadata(column.Parsed.QualifiedColumnName.Name);
            WriteColumnReference(columnMetadata.ColumnId, columnMetadata.DataType, column.MetaDataId);
        }

        /// <summary>
        /// Writes the levels as comma-separated column references inside angle brackets, for
        /// example &lt;[a]{T}[m],[b]{T}[m]&gt; for two levels. The first level resolves in the
        /// current scope. The rest go through one child creator whose scope is the full table map
        /// keyed by table name. At least one column is required, because index 0 is read
        /// unconditionally.
        /// </summary>
        public void Visit(TypecheckedHierarchyObject hierarchyObject)
        {
            stringBuilder.Append('<');

            // Write first column of the hierarchy object on its own
            TypecheckedColumnObject column = hierarchyObject.LevelsAndIndexColumns[0];
            Visit(column);
            LowLevelQueryCreator containerCreator = CreateNewCreator(this.metadata.TableMetadata);

            // Write the rest of the levels.
            foreach (TypecheckedColumnObject col in hierarchyObject.LevelsAndIndexColumns.Skip(1))
            {
                // The comma goes before each later level, so none follows the last one.
                containerCreator.stringBuilder.Append(',');
                containerCreator.Visit(col);
            }
            // The child's combined text is appended once, after the first level.
            stringBuilder.Append(containerCreator.Result);
            stringBuilder.Append('>');
        }

        /// <summary>
        /// Special method names are handled first: the cache annotation, the current-time functions
        /// and constant long-to-time casts. Then script-based methods get four synthesized leading
        /// arguments, and other methods use their QueryOperatorName. Everything that is not folded
        /// or turned into a null ends in WriteFunctionCallCore.
        /// </summary>
        public void Visit(TypecheckedFunctionCall functionCall)
        {
            // Use of _InternalCacheAnnotationMethod, this exists in the pre-optimized query, and will be used for optimization purposes in a later request.
            // Example of the express: _InternalCacheAnnotationMethod(Sum([S.Value] CustomExpressionEntity))
            // Example of the low level expression: :_InternalCacheAnnotationMethod([Sum Cache]{Sum123abc}([Value]))
            if (functionCall.ImplementationMethod.Name.Equals("_InternalCacheAnnotationMethod", StringComparison.OrdinalIgnoreCase))
            {
                // The annotation itself writes no text; only its first argument is written, with
                // the flag set. The previous value is restored afterwards, so a nested annotation
                // does not leave the flag on for the rest of an enclosing call's arguments.
                bool previousCacheCurrentExpression = this.cacheCurrentExpression;
                this.cacheCurrentExpression = true;
                functionCall.Arguments[0].Accept(this);
                this.cacheCurrentExpression = previousCacheCurrentExpression;
                return;
            }

            if (functionCall.ImplementationMethod.Name == "DateTimeNow")
            {
                // The current local time is folded into a DateTime constant while the text is
                // built, so the query text carries one fixed value.
                var now = DateTime.Now;
                var constant = new TypecheckedConstant<DateTime>(
                    ParsedSelectItem.Constant(now, DataType.DateTime), null, functionCall.ReturnType,
                    functionCall.MetaDataId, functionCall.ColumnOrigin);
                this.Visit(constant);
                return;
            }

            if (functionCall.ImplementationMethod.Name == "Today")
            {
                // Same folding as DateTimeNow, but truncated to midnight and typed as Date.
                var now = DateTime.Now;
                var constant = new TypecheckedConstant<DateTime>(
                    ParsedSelectItem.Constant(now.Date, DataType.Date), null, functionCall.ReturnType,
                    functionCall.MetaDataId, functionCall.ColumnOrigin);
                this.Visit(constant);
                return;
            }

            // Matches calls whose operator name is Cast$ followed by the long integer type's name.
            // If such a call returns a time type and its single argument is a long constant, the
            // cast is folded into a constant.
            string castName = "Cast$" + DataType.LongInteger.Name;
            if (functionCall.ImplementationMethod.QueryOperatorName == castName)
            {
                // we have a conversion from a number to a date time or a time span => refactor
                if (functionCall.ReturnType.DataType.IsTime && functionCall.Arguments.Count == 1)
                {
                    var constantOperand = functionCall.Arguments[0] as TypecheckedConstant<long>;
                    if (constantOperand != null)
                    {
                        if (functionCall.ReturnType.DataType.IsTime)
                        {
                            // The DateTime(long) constructor reads the value as ticks of 100 ns.
                            // For example, 864000000000 gives one day after DateTime.MinValue.
                            var constant = new TypecheckedConstant<DateTime>(
                                ParsedSelectItem.Constant(new DateTime(constantOperand.Parsed.Value), DataType.DateTime),
                                null, functionCall.ReturnType, functionCall.MetaDataId, functionCall.ColumnOrigin);
                            this.Visit(constant);
                            return;
                        }
                        else if (functionCall.ReturnType.DataType == DataType.TimeSpan)
                        {
                            var constant = new TypecheckedConstant<TimeSpan>(
                                ParsedSelectItem.Constant(new TimeSpan(constantOperand.Parsed.Value),
                                DataType.TimeSpan), null, functionCall.ReturnType, functionCall.MetaDataId,
                                functionCall.ColumnOrigin);
                            this.Visit(constant);
                            return;
                        }
                    }
                }
            }

            string name;
            IList<TypecheckedColumnExpression> arguments;
            // Script-based methods are written under their own operator name. Four string
            // arguments come first: the script source, the approval stamp, the joined additional
            // stamps and the file name. The caller's remaining arguments follow.
            var scriptMethod = functionCall.ImplementationMethod.ScriptBasedMethod;
            if (scriptMethod != null)
            {
                name = scriptMethod.GetOperatorName();
                var trustApproval = scriptMethod.GetTrustApproval();
                string source, fileName;
                // The return value is ignored; whether source comes back null decides where the
                // first argument comes from.
                scriptMethod.TryGetScript(out source, out fileName);

                TypecheckedColumnExpression nameColumn;
                IEnumerable<TypecheckedColumnExpression> remainingColumns = functionCall.Arguments;
                // All synthesized constants share this origin, which is marked as an invalid
                // constant; each one gets its own new metadata id.
                var locationForSynthesized = ColumnOrigin.InvalidConstant(DataType.String);
                if (source != null)
                {
                    nameColumn = new TypecheckedConstant<string>(ParsedSelectItem.Constant(source, DataType.String),
                            null,
                            Elteno.Dxp.Data.Computations.CalculationType.CreateColumnTypeInternal(DataType.String),
                            new CxxMetaDataId(),
                            locationForSynthesized);
                }
                else
                {
                    // With no script source, the call's own first argument fills the source slot.
                    // It is dropped from the remaining arguments so it is not passed twice.
                    nameColumn = functionCall.Arguments[0];
                    remainingColumns = remainingColumns.Skip(1);
                }
                arguments = new List<TypecheckedColumnExpression>();
                arguments.Add(nameColumn);
                arguments.Add(new TypecheckedConstant<string>(ParsedSelectItem.Constant(trustApproval.ApprovalStamp, DataType.String), null,
                    Elteno.Dxp.Data.Computations.CalculationType.CreateColumnTypeInternal(DataType.String), new CxxMetaDataId(), locationForSynthesized));
                arguments.Add(new TypecheckedConstant<string>(ParsedSelectItem.Constant(trustApproval.AdditionalApprovalStampsJoined, DataType.String), null,
                    Elteno.Dxp.Data.Computations.CalculationType.CreateColumnTypeInternal(DataType.String), new CxxMetaDataId(), locationForSynthesized));
                // A null file name becomes String.Empty, so the slot is always present and later
                // arguments keep their positions.
                arguments.Add(new TypecheckedConstant<string>(ParsedSelectItem.Constant(fileName ?? String.Empty, DataType.String), null,
                    Elteno.Dxp.Data.Computations.CalculationType.CreateColumnTypeInternal(DataType.String), new CxxMetaDataId(), locationForSynthesized));
                foreach (var expr in remainingColumns)
                {
                    arguments.Add(expr);
                }
            }
            else
            {
                name = functionCall.ImplementationMethod.QueryOperatorName;
                // A method with no operator name is written as a null of the call's return type.
                // Its arguments are not written at all.
                if (string.IsNullOrEmpty(name))
                {
                    TypeCheckedNullConstant constant =
                        new TypeCheckedNullConstant(new ParsedNullConstant(null, null), null,
                        functionCall.ReturnType, functionCall.Properties, functionCall.MetaDataId, Elteno.Dxp.Data.ColumnOrigin.InvalidConstant(functionCall.ReturnType.DataType));
                    Visit(constant);
                    return;
                }
                arguments = functionCall.Arguments;
            }

            // The Cache marker is requested by the parsed Cache flag, by an enclosing cache
            // annotation, or by a method flagged AlwaysCache.
            WriteFunctionCallCore(name, arguments, functionCall.ImplementationMethod.MethodCategory == DataMethodCategory.NavigationMethod, functionCall.ReturnType.DataType, functionCall.Parsed.Cache || cacheCurrentExpression || functionCall.ImplementationMethod.AlwaysCache, functionCall.Parsed.DisableOverOptimizations, functionCall.Parsed.Distinct, functionCall.MetaDataId, functionCall.OverExpressions);
        }

        /// <summary>
        /// Writes one of two forms. The navigation form is operatorName(args), with no type, flags,
        /// metadata id or over clause. The general form is [op]{type}{flags}[metaId](args),
        /// optionally followed by an over clause.
        /// </summary>
        private void WriteFunctionCallCore(string operatorName, IList<TypecheckedColumnExpression> args, bool isNavigationMethod, DataType returnType, bool cache, bool disableOverOptimizations, bool distinct, CxxMetaDataId metaDataId, ImmutableList<TypecheckedColumnExpression> overExpressions)
        {
            // The annotation flag is cleared while the arguments are written, so nested calls do
            // not inherit it. It is restored before returning.
            bool parentCacheCurrentExpression = cacheCurrentExpression;
            cacheCurrentExpression = false;

            if (isNavigationMethod)
            {
                stringBuilder.Append(operatorName);
                stringBuilder.Append('(');
                Write(args);
                stringBuilder.Append(')');
            }
            else
            {
                stringBuilder.Append('[');
                stringBuilder.Append(operatorName);
                stringBuilder.Append(']');

                stringBuilder.Append('{');
                stringBuilder.Append(returnType.Name);
                stringBuilder.Append("}{");

                // first records that a flag is already written, so the next flag needs a comma.
                // With cache and distinct set and no over-optimization flag the braces hold
                // Cache,Distinct; with no flags they stay empty as {}.
                bool first = false;
                if (cache || cacheCurrentExpression)
                {
                    stringBuilder.Append("Cache");
                    first = true;
                }

                if (disableOverOptimizations)
                {
                    if (first)
                    {
                        stringBuilder.Append(',');
                    }
                    else
                    {
                        first = true;
                    }
                    stringBuilder.Append("DisableOverOptimizations");
                }

                if (distinct)
                {
                    if (first)
                    {
                        stringBuilder.Append(',');
                    }
                    stringBuilder.Append("Distinct");
                }

                stringBuilder.Append('}');

                WriteMetaDataId(metaDataId);

                stringBuilder.Append('(');
                // For AllIn$ with a column object as its second argument, that column is resolved
                // by a child creator whose scope is every table by name, not the current aliases.
                // The call needs at least two arguments.
                if (operatorName.StartsWith("AllIn$", StringComparison.Ordinal) && args[1] is TypecheckedColumnObject)
                {
                    args[0].Accept(this);
                    stringBuilder.Append(", ");
                    LowLevelQueryCreator creator = CreateNewCreator(metadata.TableMetadata);
                    args[1].Accept(creator);
                    stringBuilder.Append(creator.Result);
                }
                else
                {
                    // Arguments are separated by ", ", with nothing before the first one.
                    string separator = String.Empty;
                    foreach (TypecheckedColumnExpression column in args)
                    {
                        stringBuilder.Append(separator);
                        separator = ", ";
                        column.Accept(this);
                    }
                }
                stringBuilder.Append(')');

                // Over expressions follow the argument list comma-separated, for example " over
                // (a, b)".
                if (overExpressions.Count > 0)
                {
                    stringBuilder.Append(" over (");
                    Write(overExpressions);
                    stringBuilder.Append(')');
                }
            }
            cacheCurrentExpression = parentCacheCurrentExpression;
        }

        /// <summary>
        /// These node kinds are expected to be rewritten into other nodes before this visitor runs,
        /// so reaching any of them throws.
        /// </summary>
        public void Visit(TypecheckedCast cast)
        {
            throw ExceptionHelper.InvalidOperation("Casts should already have been transformed away.");
        }

        public void Visit(TypecheckedContinuousPlotExpression continuousPlotExpression)
        {
            throw ExceptionHelper.InvalidOperation("Continuous plot expressions should already have been transformed away.");
        }

        public void Visit(TypecheckedCategoricalPlotExpression categoricalPlotExpression)
        {
            throw ExceptionHelper.InvalidOperation("Categorical plot expressions should already have been transformed away.");
        }

        public void Visit(TypeCheckedColumnNames columnNames)
        {
            throw ExceptionHelper.InvalidOperation("Column names should already have been transformed away.");
        }

        public void Visit(TypeCheckedSubsets subsets)
        {
            throw ExceptionHelper.InvalidOperation("Subsets should already have been transformed away.");
        }

        public void Visit(TypecheckedPostAggregatingExpression postAggregatingExpression)
        {
            throw ExceptionHelper.InvalidOperation("Post aggregating expressions should already have been transformed away.");
        }

        public void Visit(TypecheckedSelectionObject selectionObject)
        {
            throw ExceptionHelper.InvalidOperation("Selection objects should already have been transformed away.");
        }

        /// <summary>
        /// Written as a two-argument operator with no cache, over-optimization or distinct flags
        /// and no over clause.
        /// </summary>
        public void Visit(TypecheckedSearchComparisonOperator searchComparisonOperator)
        {
            WriteFunctionCallCore(searchComparisonOperator.ImplementationMethod.QueryOperatorName, new TypecheckedColumnExpression[] { searchComparisonOperator.First, searchComparisonOperator.Second }, searchComparisonOperator.ImplementationMethod.MethodCategory == DataMethodCategory.NavigationMethod, searchComparisonOperator.ReturnType.DataType, false, false, false, searchComparisonOperator.MetaDataId, ImmutableList<TypecheckedColumnExpression>.Empty);
        }

        public void Visit(TypecheckedUnaryOperator unaryOperator)
        {
            // Unary plus is treated as identity: only the argument is written, with no operator
            // and no metadata id for the unary node itself.
            if (unaryOperator.ImplementationMethod.Name == "+")
            {
                unaryOperator.Argument.Accept(this);
            }
            else
            {
                WriteFunctionCallCore(unaryOperator.ImplementationMethod.QueryOperatorName, new TypecheckedColumnExpression[] { unaryOperator.Argument }, unaryOperator.ImplementationMethod.MethodCategory == DataMethodCategory.NavigationMethod, unaryOperator.ReturnType.DataType, false, false, false, unaryOperator.MetaDataId, ImmutableList<TypecheckedColumnExpression>.Empty);
            }
        }

        public void Visit(TypecheckedNullComparison nullComparison)
        {
            // A null check is written as a one-argument operator with no flags.
            WriteFunctionCallCore(nullComparison.ImplementationMethod.QueryOperatorName, new TypecheckedColumnExpression[] { nullComparison.Expression }, nullComparison.ImplementationMethod.MethodCategory == DataMethodCategory.NavigationMethod, nullComparison.ReturnType.DataType, false, false, false, nullComparison.MetaDataId, ImmutableList<TypecheckedColumnExpression>.Empty);
        }

        /// <summary>
        /// The subquery gets metadata derived for scalar subqueries and starts with an empty scope.
        /// Its output metadata is discarded, and its text is wrapped in parentheses.
        /// </summary>
        public void Visit(TypecheckedScalarSubQuery subQuery)
        {
            LowLevelQueryCreator castCreator = new LowLevelQueryCreator(metadata.CreateMetadataForScalarSubQuery(), context, this.ignoreMetaData);
            castCreator.Visit(subQuery.Query);
            stringBuilder.Append('(');
            stringBuilder.Append(castCreator.Result);
            stringBuilder.Append(')');
        }

        /// <summary>
        /// Writes (lhs IN (a, b)) or (lhs NOT IN (a, b)). The inner parentheses are skipped when
        /// the right side is a single scalar subquery, because that visit already wraps its own
        /// text. This gives (x IN (select ...)) rather than (x IN ((select ...))).
        /// </summary>
        public void Visit(TypecheckedInComparison inComp)
        {
            stringBuilder.Append('(');
            inComp.LeftHandSide.Accept(this);
            stringBuilder.Append(inComp.Parsed.CheckForNotIn ? " NOT IN " : " IN ");
            bool isSubQuery = inComp.RightHandSide.Count == 1 && inComp.RightHandSide[0] is TypecheckedScalarSubQuery;
            if (!isSubQuery)
            {
                stringBuilder.Append('(');
            }
            string seperator = String.Empty;
            foreach (TypecheckedColumnExpression column in inComp.RightHandSide)
            {
                stringBuilder.Append(seperator);
                seperator = ", ";
                column.Accept(this);
            }
            if (!isSubQuery)
            {
                stringBuilder.Append(')');
            }
            stringBuilder.Append(')');
        }

        /// <summary>
        /// Writes tuple membership such as {a, b} IN ({1, 2}, {3, 4}), with each right-hand row in
        /// braces.
        /// </summary>
        public void Visit(TypeCheckedTuplesComparison inComp)
        {
            stringBuilder.Append('{');
            string seperator = String.Empty;
            foreach (TypecheckedColumnExpression column in inComp.Lhs)
            {
                stringBuilder.Append(seperator);
                seperator = ", ";
                column.Accept(this);
            }
            stringBuilder.Append('}');

            stringBuilder.Append(inComp.Parsed.IsNot ? " NOT IN " : " IN ");

            stringBuilder.Append("(");
            seperator = String.Empty;
            foreach (ImmutableList<TypecheckedColumnExpression> argList in inComp.Rhs)
            {
                stringBuilder.Append(seperator);
                seperator = ", ";
                stringBuilder.Append('{');
                string seperator2 = String.Empty;
                foreach (TypecheckedColumnExpression column in argList)
                {
                    stringBuilder.Append(seperator2);
                    seperator2 = ", ";
                    column.Accept(this);
                }
                stringBuilder.Append('}');
            }
            stringBuilder.Append(')');
        }

        /// <summary>
        /// The right-hand select is rendered by a fresh creator, so its FROM sets aliases only in
        /// that creator. Its output metadata is discarded, and its text is wrapped in parentheses.
        /// </summary>
        public void Visit(TypeCheckedSelectTupleComparison inComp)
        {
            stringBuilder.Append('{');
            string seperator = String.Empty;
            foreach (TypecheckedColumnExpression column in inComp.Lhs)
            {
                stringBuilder.Append(seperator);
                seperator = ", ";
                column.Accept(this);
            }
            stringBuilder.Append('}');

            stringBuilder.Append(inComp.Parsed.IsNot ? " NOT IN " : " IN ");

            stringBuilder.Append("(");
            LowLevelQueryCreator rhsCreator = CreateNewCreator();
            inComp.Rhs.Accept(rhsCreator);
            stringBuilder.Append(rhsCreator.Result);
            stringBuilder.Append(')');
        }

        public void Visit(TypecheckedLowLevelColumnExpression expr)
        {
            // The stored low-level text is copied unchanged, with no escaping and no metadata id.
            stringBuilder.Append(expr.Parsed.LowLevelExpression);
        }

        /// <summary>
        /// Top-level select; the output metadata produced for it is not used here.
        /// </summary>
        public void Visit(TypecheckedSelectStatement selectStatement)
        {
            TableMetadata selectMetadata;
            VisitSelectStatement(selectStatement, out selectMetadata);
        }

        /// <summary>
        /// Finds the table by its main name among all tables and throws if none exists. It writes
        /// [tableId] and replaces the scope with a single entry. That entry is keyed by the alias
        /// when one is given, otherwise by the table name, so once an alias exists column
        /// references must use it.
        /// </summary>
        public void Visit(TypecheckedViewObject tableReference)
        {
            TableMetadata tableMetadata;
            if (!metadata.TableMetadata.TryGetValue(tableReference.Parsed.MainTableName, out tableMetadata))
            {
                throw ExceptionHelper.InvalidOperation("Each table referred to needs to have a low level id set");
            }
            string alias = tableReference.Parsed.MainTableName;
            if (tableReference.Alias != null)
            {
                alias = tableReference.Alias.Parsed.Name;
            }
            this.metadataInScope = new Dictionary<string, TableMetadata>() { { alias, tableMetadata } };
            stringBuilder.Append('[');
            stringBuilder.Append(tableMetadata.TableId.LowLevelRepresentation);
            stringBuilder.Append(']');
        }

        /// <summary>
        /// Each side is visited by its own child creator, so each builds its own scope. The two
        /// scopes are merged before the condition is written, so the condition can refer to either
        /// side. ToDictionary throws an ArgumentException if both sides register the same alias.
        /// </summary>
        public void Visit(TypeCheckedJoinDefinition joinDefinition)
        {
            LowLevelQueryCreator left = CreateNewCreator();
            joinDefinition.Left.Accept(left);
            LowLevelQueryCreator right = CreateNewCreator();
            joinDefinition.Right.Accept(right);
            stringBuilder.Append('(');
            stringBuilder.Append(left.Result);
            switch (joinDefinition.Parsed.JoinType)
            {
                case InternalJoinType.InnerJoin:
                    stringBuilder.Append(" inner join ");
                    break;
                case InternalJoinType.LeftOuterJoin:
                    stringBuilder.Append(" left outer join ");
                    break;
                case InternalJoinType.RightOuterJoin:
                    stringBuilder.Append(" right outer join ");
                    break;
                case InternalJoinType.FullOuterJoin:
                    stringBuilder.Append(" full outer join ");
                    break;
                case InternalJoinType.CrossJoin:
                    stringBuilder.Append(" cross join ");
                    break;
                case InternalJoinType.LeftSingleMatchJoin:
                    stringBuilder.Append(" left single match join ");
                    break;
                case InternalJoinType.RightSingleMatchJoin:
                    stringBuilder.Append(" right single match join ");
                    break;
                // A join type with no keyword here throws.
                default:
                    throw new EnumNotImplementedException<InternalJoinType>(joinDefinition.Parsed.JoinType);
            }
            stringBuilder.Append(right.Result);
            this.metadataInScope =
                left.metadataInScope.Concat(right.metadataInScope).ToDictionary(
                    (kvp) => kvp.Key,
                    (kvp) => kvp.Value);
            if (joinDefinition.Condition != null)
            {
                stringBuilder.Append(" on ");
                LowLevelQueryCreator creator = CreateNewCreator(metadataInScope);
                joinDefinition.Condition.Accept(creator);
                stringBuilder.Append(creator.Result);
            }
            stringBuilder.Append(')');
        }

        /// <summary>
        /// Produces (L union R on (l1,r1) as [id1], (l2,r2) as [id2]). Each output column pairs a
        /// left and a right expression and gets a new column id. Afterwards the scope is one table,
        /// named by the union alias, holding those columns.
        /// </summary>
        public void Visit(TypeCheckedUnionDefinition unionDefinition)
        {
            stringBuilder.Append('(');
            LowLevelQueryCreator left = CreateNewCreator();
            unionDefinition.Left.Accept(left);
            stringBuilder.Append(left.Result);
            switch (unionDefinition.Parsed.UnionType)
            {
                case InternalUnionType.UnionAll:
                    stringBuilder.Append(" unionall ");
                    break;
                case InternalUnionType.Union:
                    stringBuilder.Append(" union ");
                    break;
                default:
                    throw new EnumNotImplementedException<InternalUnionType>(unionDefinition.Parsed.UnionType);
            }
            LowLevelQueryCreator right = CreateNewCreator();
            unionDefinition.Right.Accept(right);
            stringBuilder.Append(right.Result);

            // use resulting column names to handle cast and renames of left and right columns
            stringBuilder.Append(" on ");

            //{ ([ILA 23d8442886ad45aeab53511a8b13bf77]{ZippedCell114db9a9b42c4de49f9cc7e7ee2ec8b6}) as [I 6106cd2f6e574810aea572ed0f4d6ce8], ([ILA e80a39e791f34de190faf6e33f37a61c]{ZippedCell114db9a9b42c4de49f9cc7e7ee2ec8b6}) as [I 13d4bf02b19c44058ec242505e5eaee5] }

            int count = unionDefinition.LeftMatches.Count;
            // LeftMatches, RightMatches and Aliases are read at the same index, so the right
            // matches and the aliases need at least as many entries as the left matches.
            List<string> newNames = new List<string>(count);
            List<CxxColumnId> columnIds = new List<CxxColumnId>(count);
            List<ImmutableDataColumnProperties> properties = new List<ImmutableDataColumnProperties>(count);

            string nameOfOutputTable = unionDefinition.Alias.Parsed.Name;     

            string seperator = string.Empty;
            for (int i = 0; i < count; i++)
            {
                stringBuilder.Append(seperator);
                seperator = ", ";

                stringBuilder.Append('(');

                // left hand side column
                LowLevelQueryCreator leftColumnCreator = CreateNewCreator(left.metadataInScope);
                // The left expression resolves only against the left side's scope, and the right
                // expression only against the right side's scope.
                unionDefinition.LeftMatches[i].Accept(leftColumnCreator);
                stringBuilder.Append(leftColumnCreator.Result);

                stringBuilder.Append(',');

                // right hand side column
                LowLevelQueryCreator rightColumnCreator = CreateNewCreator(right.metadataInScope);
                unionDefinition.RightMatches[i].Accept(rightColumnCreator);
                stringBuilder.Append(rightColumnCreator.Result);

                string newName = unionDefinition.Aliases[i].Parsed.Name;
                var columnId = new CxxColumnId();

                newNames.Add(newName);
                columnIds.Add(columnId);

                ColumnOrigin destinationProperty;
                ImmutableDataColumnProperties newProperties;

                // The output column's properties come from the union's table scope, looked up by
                // (column alias, union alias). A missing entry throws InvalidOperationException.
                if (!unionDefinition.TableScope.TryGetColumnAliasReference(new QualifiedName(newName, nameOfOutputTable), out newProperties, out destinationProperty)) throw new InvalidOperationException();
                properties.Add(newProperties);
                stringBuilder.Append(") as [");
                stringBuilder.Append(columnId.LowLevelRepresentation);
                stringBuilder.Append(']');
            }

            stringBuilder.Append(')');

            // The union table gets CxxTableId.None; its columns are reached through the new scope
            // entry.
            var unionTableMetadata = new TableMetadata(metadata.PropertyRegistry, CxxTableId.None, newNames, properties, columnIds);

            this.metadataInScope = new Dictionary<string, TableMetadata>() { { nameOfOutputTable, unionTableMetadata } };
        }

        /// <summary>
        /// Produces inlinetable({v1, v2} as [id1], {w1, w2} as [id2]), one braced value list per
        /// column. Each column's properties are the default properties of its first value's data
        /// type with Name set to the column alias, so every column needs at least one value.
        /// </summary>
        public void Visit(TypeCheckedInlineTableDefinition inlineTableDefinition)
        {
            stringBuilder.Append("inlinetable(");
            List<IDataPropertiesAccessor> propertiesAccessors = new List<IDataPropertiesAccessor>(inlineTableDefinition.Columns.Count);
            List<CxxColumnId> columnIds = new List<CxxColumnId>(inlineTableDefinition.Columns.Count);
            string seperator = string.Empty;
            foreach (var column in inlineTableDefinition.Columns)
            {
                stringBuilder.Append(seperator);
                seperator = ", ";
                stringBuilder.Append('{');
                string innerSeperator = string.Empty;
                foreach (TypecheckedColumnExpression rowValue in column.Values)
                {
                    stringBuilder.Append(innerSeperator);
                    // Values are written by this creator, so any column references inside them
                    // resolve against the current scope.
                    rowValue.Accept(this);
                    innerSeperator = ", ";
                }
                var columnId = new CxxColumnId();
                columnIds.Add(columnId);
                var propertiesAccessor = new WrappedPropertyContainer(column.Values[0].ReturnType.DataType.DefaultProperties);
                propertiesAccessor.SetProperty("Name", column.Alias.Parsed.Name);
                propertiesAccessors.Add(propertiesAccessor);
                stringBuilder.Append("} as [");
                stringBuilder.Append(columnId.LowLevelRepresentation);
                stringBuilder.Append(']');
            }
            stringBuilder.Append(')');

            // The resulting table has no table id and becomes the only scope entry, under the
            // inline table's alias.
            var inlineTableMetadata = new TableMetadata(metadata.PropertyRegistry, null, CxxTableId.None, propertiesAccessors, columnIds);
            this.metadataInScope = new Dictionary<string, TableMetadata>() { { inlineTableDefinition.Alias.Parsed.Name, inlineTableMetadata } };
        }

        /// <summary>
        /// The nested select is rendered by a fresh creator. Its output columns, which include only
        /// the aliased ones, become the scope under the subquery alias.
        /// </summary>
        public void Visit(TypeCheckedSubQuery subQuery)
        {
            LowLevelQueryCreator castCreator = CreateNewCreator();
            TableMetadata subQueryMetadata;
            castCreator.VisitSelectStatement(subQuery.Query, out subQueryMetadata);
            this.metadataInScope = new Dictionary<string, TableMetadata>() { { subQuery.Alias.Parsed.Name, subQueryMetadata } };
            stringBuilder.Append('(');
            stringBuilder.Append(castCreator.Result);
            stringBuilder.Append(')');
        }

        /// <summary>
        /// Unpivots and the clause and sort nodes below are handled inside VisitSelectStatement, so
        /// being dispatched here directly throws.
        /// </summary>
        public void Visit(TypecheckedUnpivotExpression unpivotExpression)
        {
            throw ExceptionHelper.InvalidOperation("The Unpivot visit should never be called directly.");
        }

        public void Visit(TypecheckedSelectClause selectClause)
        {
            throw ExceptionHelper.InvalidOperation("The SelectClause visit should never be called directly.");
        }

        public void Visit(TypecheckedFromClause fromClause)
        {
            throw ExceptionHelper.InvalidOperation("The FromClause visit should never be called directly.");
        }

        public void Visit(TypecheckedGroupByClause groupByClause)
        {
            throw ExceptionHelper.InvalidOperation("The GroupByClause visit should never be called directly.");
        }

        public void Visit(TypecheckedWhereClause whereClause)
        {
            throw ExceptionHelper.InvalidOperation("The WhereClause visit should never be called directly.");
        }

        public void Visit(TypeCheckedOrderByClause orderByClause)
        {
            throw ExceptionHelper.InvalidOperation("The OrderByClause visit should never be called directly.");
        }

        public void Visit(TypeCheckedSortSpecification sortSpecification)
        {
            throw ExceptionHelper.InvalidOperation("The SortSpecification visit should never be called directly.");
        }

        public void Visit(TypeCheckedCreateViewExpression createViewExpression)
        {
            // Writes "create view " followed by the select text; the view's output metadata is not
            // kept.
            stringBuilder.Append("create view ");

            TableMetadata selectMetadata;
            VisitSelectStatement(createViewExpression.Query, out selectMetadata);
        }


        public void Visit(TypecheckedHierarchyStatement hierarchyStatement)
        {
            // Hierarchy statements have no low-level form in this visitor.
            throw new NotSupportedException();
        }


        public void Visit(TypecheckedAlias alias)
        {
            // Aliases are read through their owner's Alias property and are never visited on their
            // own.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Written as a two-argument operator with no flags and no over clause.
        /// </summary>
        public void Visit(TypecheckedBinaryOperator binaryOperator)
        {
            List<TypecheckedColumnExpression> columns = new List<TypecheckedColumnExpression>();
            columns.Add(binaryOperator.LeftHandSide);
            columns.Add(binaryOperator.RightHandSide);
            WriteFunctionCallCore(binaryOperator.ImplementationMethod.QueryOperatorName, columns, binaryOperator.ImplementationMethod.MethodCategory == DataMethodCategory.NavigationMethod, binaryOperator.ReturnType.DataType, false, false, false, binaryOperator.MetaDataId, ImmutableList<TypecheckedColumnExpression>.Empty);
        }

        /// <summary>
        /// The child starts with an empty scope and a cleared cache flag.
        /// </summary>
        private LowLevelQueryCreator CreateNewCreator()
        {
            return new LowLevelQueryCreator(this.metadata, this.context, this.ignoreMetaData);
        }

        /// <summary>
        /// The child uses the given scope dictionary itself, not a copy, and starts with a cleared
        /// cache flag.
        /// </summary>
        private LowLevelQueryCreator CreateNewCreator(IDictionary<string, TableMetadata> currentTableMetadata)
        {
            return new LowLevelQueryCreator(this.metadata, currentTableMetadata, this.context, this.ignoreMetaData, false);
        }

        /// <summary>
        /// FROM is rendered first, in a separate creator, because visiting the table source sets
        /// the scope the select list needs. Its text is held in buffer and spliced in after the
        /// select list. The full order is: select, modifiers, columns, from, where, group by, order
        /// by. selectMetadata lists only the aliased output columns.
        /// </summary>
        private void VisitSelectStatement(TypecheckedSelectStatement selectStatement, out TableMetadata selectMetadata)
        {
            StringBuilder buffer = new StringBuilder();

            if (selectStatement.From != null)
            {
                LowLevelQueryCreator fromCreator = CreateNewCreator();
                fromCreator.stringBuilder.Append(" from ");
                IList<TypecheckedUnpivotExpression> unpivots = selectStatement.From.UnpivotExpressions;
                // One pair of parentheses wraps the table source together with all of its
                // unpivots.
                if (unpivots.Count > 0)
                {
                    fromCreator.stringBuilder.Append('(');
                }
                selectStatement.From.TableDefinition.Accept(fromCreator);
                if (unpivots.Count > 0)
                {
                    foreach (TypecheckedUnpivotExpression unpivot in unpivots)
                    {
                        // Each unpivot works on the first scope entry only; First() throws if the
                        // table source left the scope empty.
                        var firstMetadata = fromCreator.metadataInScope.First();
                        var tableName = firstMetadata.Key;

                        var firstTable = firstMetadata.Value;
                        // A clone is extended so the source table's metadata stays unchanged. The
                        // value and pivot columns each get a new column id.
                        var secondTable = firstTable.Clone();

                        var valueColumnMetadata = secondTable.AddExtraColumn(unpivot.ValueColumn.Parsed.QualifiedColumnName.Name, unpivot.ValueColumn.Properties, new CxxColumnId());
                        var pivotColumnMetadata = secondTable.AddExtraColumn(unpivot.PivotColumn.Parsed.QualifiedColumnName.Name, unpivot.PivotColumn.Properties, new CxxColumnId());

                        fromCreator.stringBuilder.Append(" unpivot ");
                        fromCreator.WriteColumnReference(valueColumnMetadata.ColumnId, unpivot.ValueColumn.ReturnType.DataType, unpivot.ValueColumn.MetaDataId);
                        fromCreator.stringBuilder.Append(" for ");
                        fromCreator.WriteColumnReference(pivotColumnMetadata.ColumnId, unpivot.PivotColumn.ReturnType.DataType, unpivot.PivotColumn.MetaDataId);
                        fromCreator.stringBuilder.Append(" in ");

                        string seperator = string.Empty;
                        foreach (TypecheckedColumnObject column in unpivot.Columns)
                        {
                            // The unpivoted columns resolve against the scope from before this
                            // unpivot, so they cannot refer to its own value or pivot column.
                            LowLevelQueryCreator columnNameCreator = CreateNewCreator(fromCreator.metadataInScope);
                            columnNameCreator.Visit(column);
                            fromCreator.stringBuilder.Append(seperator);
                            seperator = ", ";
                            fromCreator.stringBuilder.Append(columnNameCreator.Result);
                            fromCreator.stringBuilder.Append(" as ");
                            // The output alias is written as an escaped string literal, not as a
                            // column id.
                            fromCreator.stringBuilder.Append(ExpressionUtilities.EscapeStringLiteralWithoutPreprocessor(column.Alias.Parsed.Name));
                        }
                        // After each unpivot the scope becomes the extended clone under the same
                        // name. Later unpivots and the select list can then use the new columns.
                        fromCreator.metadataInScope =
                            new Dictionary<string, TableMetadata>() { { tableName, secondTable } };
                    }
                    fromCreator.stringBuilder.Append(')');
                }
                // The select list, where, and group by below resolve against the scope left by
                // FROM.
                this.metadataInScope = fromCreator.metadataInScope;
                buffer.Append(fromCreator.Result);
            }

            // Modifiers are written in a fixed order, for example "select distinct top(10) " when
            // only distinct and a top of 10 are set.
            stringBuilder.Append("select ");
            if (selectStatement.Select.Parsed.Cached)
            {
                stringBuilder.Append("cached ");
            }
            if (selectStatement.Select.Parsed.NotAggregated)
            {
                stringBuilder.Append("notaggregated ");
            }
            if (selectStatement.Select.Parsed.Distinct)
            {
                stringBuilder.Append("distinct ");
            }
            if (selectStatement.Select.Parsed.TopClause.HasValue)
            {
                stringBuilder.Append("top(");
                stringBuilder.Append(selectStatement.Select.Parsed.TopClause.Value);
                stringBuilder.Append(") ");
            }
            if (selectStatement.Select.Columns.Count == 0)
            {
                throw ExceptionHelper.InvalidOperation("Select clause must contain at least one expression.");
            }

            List<string> columnNames = new List<string>();
            List<IDataPropertiesAccessor> properties = new List<IDataPropertiesAccessor>();
            List<CxxColumnId> columnIds = new List<CxxColumnId>();
            string separator = string.Empty;
            foreach (TypecheckedColumnExpression column in selectStatement.Select.Columns)
            {
                stringBuilder.Append(separator);
                column.Accept(this);
                // Only columns with a non-empty implicit alias get "as [newId]" and enter the
                // output metadata. Unaliased columns are written, but ORDER BY and any enclosing
                // query cannot find them.
                string newColumnname = column.Parsed.ImplicitAlias;
                if (!string.IsNullOrEmpty(newColumnname))
                {
                    columnNames.Add(newColumnname);
                    properties.Add(column.Properties);
                    var newColumnId = new CxxColumnId();
                    columnIds.Add(newColumnId);
                    stringBuilder.Append(" as ");
                    stringBuilder.Append('[');
                    stringBuilder.Append(newColumnId.LowLevelRepresentation);
                    stringBuilder.Append(']');
                }
                separator = ", ";
            }

            // Built from the aliased columns only; returned through the out parameter and used
            // below to resolve ORDER BY keys.
            selectMetadata = new TableMetadata(metadata.PropertyRegistry, CxxTableId.None, columnNames, properties, columnIds);

            // The FROM text prepared earlier is placed after the select list.
            stringBuilder.Append(buffer);

            if (selectStatement.Where != null)
            {
                // A where clause that is the constant true is dropped. Any other expression,
                // including the constant false, is written.
                TypecheckedConstant<bool> result = selectStatement.Where.Statement as TypecheckedConstant<bool>;
                if (result == null || result.Parsed.Value == false)
                {
                    stringBuilder.Append(" where ");
                    selectStatement.Where.Statement.Accept(this);
                }
            }
            if (selectStatement.GroupBy != null)
            {
                if (selectStatement.GroupBy.GroupByColumns.Count == 0)
                {
                    throw ExceptionHelper.InvalidOperation("Group by clause must contain at least one expression.");
                }
                stringBuilder.Append(" group by ");
                Write(selectStatement.GroupBy.GroupByColumns);
            }
            if (selectStatement.OrderBy != null)
            {
                if (selectStatement.OrderBy.SortSpecifications.Count == 0)
                {
                    throw ExceptionHelper.InvalidOperation("Order by clause must contain at least one expression.");
                }
                separator = " order by ";
                foreach (TypeCheckedSortSpecification sortSpecification in selectStatement.OrderBy.SortSpecifications)
                {
                    stringBuilder.Append(separator);
                    separator = ", ";

                    // Sort keys resolve by alias against this select's output columns, not against
                    // the source scope. They are written without a metadata id.
                    ColumnMetadata columnMetadata = selectMetadata.GetColumnMetadata(sortSpecification.Parsed.SortKey.Name);
                    WriteColumnReference(columnMetadata.ColumnId, columnMetadata.DataType, null);
                    switch (sortSpecification.Parsed.SortOrder)
                    {
                        case SortOrder.Ascending:
                            stringBuilder.Append(" asc");
                            break;
                        case SortOrder.Descending:
                            stringBuilder.Append(" desc");
                            break;
                        default:
                            throw new EnumNotImplementedException<SortOrder>(sortSpecification.Parsed.SortOrder);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the expressions separated by ", "; an empty list writes nothing.
        /// </summary>
        private void Write<T>(IList<T> expressions) where T : TypecheckedSqlAst
        {
            if (expressions.Count == 0)
            {
                return;
            }

            expressions[0].Accept(this);
            for (int i = 1; i < expressions.Count; i++)
            {
                stringBuilder.Append(", ");
                expressions[i].Accept(this);
            }
        }

        /// <summary>
        /// Writes [columnId]{typeName}, then the metadata id when WriteMetaDataId writes one.
        /// </summary>
        private void WriteColumnReference(CxxColumnId columnId, DataType dataType, CxxMetaDataId metadataId)
        {
            stringBuilder.Append('[');
            stringBuilder.Append(columnId.LowLevelRepresentation);
            stringBuilder.Append("]{");
            stringBuilder.Append(dataType.Name);
            stringBuilder.Append('}');
            WriteMetaDataId(metadataId);
        }

        /// <summary>
        /// Writes nothing when the id is null or metadata ids are suppressed.
        /// </summary>
        private void WriteMetaDataId(CxxMetaDataId metaDataId)
        {
            if (metaDataId != null && !this.ignoreMetaData)
            {
                stringBuilder.Append('[');
                stringBuilder.Append(metaDataId.LowLevelRepresentation);
                stringBuilder.Append(']');
            }
        }
    }
}
