/*
 * Type-checked expressions wrap a validated syntax tree together with the preprocessor variables
 * used to build it, and run visitor objects over that tree to check licenses, find columns used
 * outside aggregations, or build a low-level select statement. Building a query first collects
 * metadata unless asked not to, then rewrites the tree through three visitors in a fixed order.
 * The rewritten tree feeds both the low-level tree builder and a query-text generator.
 * UsedPreprocessorVariables is an immutable, serializable record of the properties, column search
 * tables and expression parts an expression depends on. Combine merges several such records into
 * one.
 */
namespace Elteno.Dxp.Data.Expressions {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;
    using System.Text;
    using Elteno.Dxp.Data.Cxx;
    using Elteno.Dxp.Data.Exceptions;
    using Elteno.Dxp.Data.Expressions.Preprocessing;
    using Elteno.Dxp.Data.Expressions.Visitors.Parsed;
    using Elteno.Dxp.Data.Expressions.Visitors.Typechecked;
    using Elteno.Dxp.Data.Hub;
    using Elteno.Dxp.Data.Properties;
    using Elteno.Dxp.Framework.ImmutableCollections;
    using Elteno.Dxp.Framework.License;
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;
    using Elteno.Dxp.Internal.Utilities;
    using Elteno.Dxp.Internal.Utilities.Collections;
    using System.Globalization;

    /// <summary>
    /// Base class for all type checked expressions.
    /// </summary>
    [Serializable]
    [NotPersisted]
    internal abstract class TypeCheckedExpression : AbstractExpression2 {
        /// <summary>
        /// Creates a new <see cref="TypeCheckedExpression"/>.
        /// </summary>
        protected TypeCheckedExpression(Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables) : base(originalExpressionGenerator, usedPreprocessorVariables) {
        }

    }

    /// <summary>
    /// Generic base that owns one type-checked tree of type T; every visitor in the derived classes
    /// walks this same tree.
    /// </summary>
    [Serializable]
    [NotPersisted]
    internal abstract class TypecheckedExpression<T> : TypeCheckedExpression where T : SyntaxTree.Typechecked.TypecheckedSqlAst {
        private readonly T expression;

        /// <summary>
        /// A null tree is rejected here, so TypecheckedSyntaxTree is never null for a constructed
        /// instance.
        /// </summary>
        protected TypecheckedExpression(T expression, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables)
            : base(originalExpressionGenerator, usedPreprocessorVariables) {
            Robustness.ValidateArgumentNotNull("expression", expression);
            this.expression = expression;
        }

        internal T TypecheckedSyntaxTree {
            get { return expression; }
        }

        /// <summary>
        /// Walks the tree with a license checker and throws if any function call lacks a license;
        /// returns normally when every call is licensed.
        /// </summary>
        internal void ValidateLicenses(LicenseManager licenseManager) {
            CheckLicense visitor = new CheckLicense(licenseManager);
            this.TypecheckedSyntaxTree.Accept(visitor);
            var features = visitor.NonLicensedFunctionCalls;
            // No unlicensed calls means nothing to report.
            if (features.Count == 0) { return; }

            StringBuilder sb = new StringBuilder();
            sb.Append("Additional licenses needed: ");
            // The technical message gets one line per function, naming the function and the
            // license display string it needs.
            foreach (var key in features.Keys) { sb.AppendFormat(CultureInfo.InvariantCulture,  "\r\nFunction '{0}' needs license '{1}'", key, features[key].GetDisplayString(licenseManager)); }
            var exception = new ExpressionException(sb.ToString());

            // Builds a second, user-facing message that lists license names only, without the
            // function names.
            StringBuilder message = new StringBuilder();
            bool first = true;
            List<ILicensedFeature> addedFeatures = new List<ILicensedFeature>();
            foreach (var key in features.Keys) {
                // The first feature is written without a leading separator and recorded in
                // addedFeatures.
                if (first) {
                    message.Append(features[key].GetDisplayString(licenseManager));
                    addedFeatures.Add(features[key]);
                    first = false;
                } else if (!addedFeatures.Contains(features[key])) {
                    message.Append(Localization.Format(", {0}", features[key].GetDisplayString(licenseManager)));
                }
            }
            // The user message is attached to the exception, while the exception text keeps the
            // per-function detail built above.
            ExceptionHelper.SetUserMessage(exception, Localization.Format(Resources.Expression_AdditionalLicensesNeeded, message), true);
            throw exception;
        }

        /// <summary>
        /// Returns the columns of this expression that are not inside an aggregation method.
        /// </summary>
        /// <returns> An <see cref="T:ISet{string}"/> of columns.</returns>
        [DoNotUseOutsideAssemblyAttribute]
        internal Set<string> GetColumnsNotInsideAggregationMethods() {
            // The finder collects column names while walking the tree, and its Columns set is read
            // only after the walk completes.
            ColumnsNotInsideAggregationMethodFinder columnsNotInsideAggregationMethodFinder = new ColumnsNotInsideAggregationMethodFinder(true);
            this.TypecheckedSyntaxTree.Accept(columnsNotInsideAggregationMethodFinder);
            return columnsNotInsideAggregationMethodFinder.Columns;
        }

        /// <summary>
        /// Visits this syntax tree.
        /// </summary>
        /// <param name="parsedSqlAstVisitor">Parsed part is the only one that is per definition referenced here.</param>
        protected sealed override void Accept(SyntaxTree.Parsed.IParsedSqlAstVisitor parsedSqlAstVisitor) {
            // A parsed-tree visitor is forwarded to the type-checked tree, so callers holding the
            // abstract base can visit without knowing T.
            this.TypecheckedSyntaxTree.Accept(parsedSqlAstVisitor);
        }

    }

    /// <summary>
    /// Adds query generation: the type-checked tree is rewritten and turned into a low-level select
    /// statement or its text.
    /// </summary>
    [Serializable]
    [NotPersisted]
    internal abstract class TypeCheckedAndExecutableExpression<T> : TypecheckedExpression<T> where T : SyntaxTree.Typechecked.TypecheckedSqlAst {
        protected TypeCheckedAndExecutableExpression(T expression, Func<string> originalExpressionGenerator, UsedPreprocessorVariables usedPreprocessorVariables) : base(expression, originalExpressionGenerator, usedPreprocessorVariables) {
        }

        /// <summary>
        /// Convenience overload that always collects metadata before building the query.
        /// </summary>
        internal CxxSelectStatement CreateLowLevelQuery(CxxSession session, Metadata metadata, CxxQueryExecutionContext context) {
            return this.CreateLowLevelQuery(session, metadata, false, context);
        }

        /// <summary>
        /// Collects metadata unless ignoreMetaData is set, then rewrites the tree and lets the
        /// low-level creator walk it. The walk's return value becomes the statement's root index.
        /// </summary>
        internal CxxSelectStatement CreateLowLevelQuery(CxxSession session, Metadata metadata, bool ignoreMetaData, CxxQueryExecutionContext context) {
            // Metadata collection registers callbacks in the context, so it runs before the
            // rewrite and tree building.
            if (!ignoreMetaData) { this.CollectMetadata(session, context); }
            LowLevelAstCreator lowLevelAstCreator = LowLevelAstCreator.Create(metadata, ignoreMetaData);
            var rewrittenTypeChecked = this.RewriteForLowLevel(session, metadata);
            // The creator returns the index of the root node it built; this index identifies the
            // statement's root.
            nint rootIndex = rewrittenTypeChecked.Accept(lowLevelAstCreator);
            // The query text is built only when this generator is invoked, and it reuses the
            // already rewritten tree captured here.
            Func<string> stringGenerator = () => {
                LowLevelQueryCreator lowLevelQueryCreator = new LowLevelQueryCreator(metadata, context, ignoreMetaData);
                rewrittenTypeChecked.Accept(lowLevelQueryCreator);
                return lowLevelQueryCreator.Result;
            };

            return new CxxSelectStatement(rootIndex, stringGenerator);
        }

        /// <summary>
        /// Same preparation as CreateLowLevelQuery, but the query text is produced immediately and
        /// no low-level tree is built.
        /// </summary>
        internal string CreateLowLevelQueryAsString(CxxSession session, Metadata metadata, bool ignoreMetaData, CxxQueryExecutionContext context) {
            if (!ignoreMetaData) { this.CollectMetadata(session, context); }
            var rewrittenTypeChecked = this.RewriteForLowLevel(session, metadata);
            LowLevelQueryCreator lowLevelQueryCreator = new LowLevelQueryCreator(metadata, context, ignoreMetaData);
            rewrittenTypeChecked.Accept(lowLevelQueryCreator);
            return lowLevelQueryCreator.Result;
        }

        /// <summary>
        /// Two passes over the original, not rewritten, tree. The first gathers the references that
        /// need a properties callback, and the second registers callbacks in the context's builder
        /// using that result, so the order cannot be swapped.
        /// </summary>
        private void CollectMetadata(CxxSession session, CxxQueryExecutionContext context) {
            FindRequiredMetadataVisitor columnVisitor = new FindRequiredMetadataVisitor(session);
            this.TypecheckedSyntaxTree.Accept(columnVisitor);
            this.TypecheckedSyntaxTree.Accept(new MetaDataCallbacksConstructor(context.CallbacksBuilder, session, columnVisitor.ReferencesNeedingPropertiesCallback));
        }

        /// <summary>
        /// Applies three rewriting visitors in sequence, each reading the previous visitor's
        /// Result. Each Result is cast back to T, so every rewrite must return a tree of the same
        /// type it was given.
        /// </summary>
        private T RewriteForLowLevel(CxxSession session, Metadata metadata) {
            T rewritten = TypecheckedSyntaxTree;
            // Property replacement needs a table name for unqualified references; the first table
            // found in the tree is used.
            string defaultTableName = GetDefaultTableName(rewritten);

            PropertyReplacer replacer = new PropertyReplacer(metadata, defaultTableName, UsedPreprocessorVariables);
            rewritten.Accept(replacer);

            T secondRewrite = (T) replacer.Result;
            // The second rewrite works on the output of property replacement, not on the original
            // tree.
            EmptyOverIntersectionsRemover empty = new EmptyOverIntersectionsRemover(UsedPreprocessorVariables);
            secondRewrite.Accept(empty);

            T thirdRewrite = (T) empty.Result;

            // The cast replacement runs last and uses the session, so its output is what the
            // low-level visitors see.
            ReplaceCast tls = new ReplaceCast(session, UsedPreprocessorVariables);
            thirdRewrite.Accept(tls);
            return (T) tls.Result;
        }

        /// <summary>
        /// Returns the first table the finder yields from the parsed tree, or null if the tree
        /// references no table.
        /// </summary>
        private static string GetDefaultTableName(T ast) {
            AllTablesFinder allTableFinder = new AllTablesFinder();
            ast.Parsed.Accept(allTableFinder);
            string defaultTableName = null;
            foreach (var table in allTableFinder.Tables) {
                defaultTableName = table; break;
            }

            return defaultTableName;
        }
    }

    /// <summary>
    /// Represents the used preprocessor variables in an expression.
    /// </summary>
    [Serializable]
    [NotPersisted]
    internal sealed class UsedPreprocessorVariables : ISerializable {
        /// <summary>
        /// Shared empty instance returned by None: the flag is false and every collection is empty.
        /// </summary>
        private static readonly UsedPreprocessorVariables none = new UsedPreprocessorVariables();

        /// <summary>
        /// Set when the expression used preprocessor functions; Combine ORs it across inputs.
        /// </summary>
        private readonly bool preprocessorFunctionsFlag = false;
        private readonly ImmutableSet<string> documentProperties;
        private readonly ImmutableDictionary<string, ImmutableSet<string>> tableProperties;
        /// <summary>
        /// Maps a key to the qualified column names recorded under it.
        /// </summary>
        private readonly ImmutableDictionary<string, ImmutableSet<QualifiedName>> columnProperties;
        /// <summary>
        /// Maps a column search table name to a flag; Combine rejects inputs that disagree on the
        /// flag for the same name.
        /// </summary>
        private readonly ImmutableDictionary<string, bool> columnSearchTables;
        private readonly ImmutableList<PreprocessedPart> expressionParts;

        /// <summary>
        /// Takes the property collections and expression parts from the container and copies them
        /// into immutable form.
        /// </summary>
        [DoNotUseOutsideAssemblyAttribute]
        internal UsedPreprocessorVariables(PreprocessorVariablesContainer container, IDictionary<string, bool> columnSearchTables, bool preprocessorFunctions) :
            this(preprocessorFunctions, container.DocumentProperties, container.TableProperties, container.ColumnProperties, columnSearchTables, container.ExpressionParts) {
        }

        /// <summary>
        /// Builds the empty state used only for the None instance.
        /// </summary>
        private UsedPreprocessorVariables() : this(false, new Set<string>(), new Dictionary<string, Set<string>>(), new Dictionary<string, Set<QualifiedName>>(), new Dictionary<string, bool>(), new List<PreprocessedPart>()) { }

        /// <summary>
        /// Deserialization constructor; the keys must match those written in GetObjectData,
        /// including the capitalised "ExpressionParts".
        /// </summary>
        private UsedPreprocessorVariables(SerializationInfo info, StreamingContext context) {
            this.preprocessorFunctionsFlag = (bool) info.GetValue("preprocessorFunctionsFlag", typeof(bool));
            this.documentProperties = (ImmutableSet<string>) info.GetValue("documentProperties", typeof(ImmutableSet<string>));
            this.tableProperties = (ImmutableDictionary<string, ImmutableSet<string>>) info.GetValue("tableProperties", typeof(ImmutableDictionary<string, ImmutableSet<string>>));
            this.columnProperties = (ImmutableDictionary<string, ImmutableSet<QualifiedName>>) info.GetValue("columnProperties", typeof(ImmutableDictionary<string, ImmutableSet<QualifiedName>>));
            this.columnSearchTables = (ImmutableDictionary<string, bool>) info.GetValue("columnSearchTables", typeof(ImmutableDictionary<string, bool>));
            this.expressionParts = (ImmutableList<PreprocessedPart>)info.GetValue("ExpressionParts", typeof(ImmutableList<PreprocessedPart>));
        }

        /// <summary>
        /// Every collection is copied into an immutable one, so later changes to the caller's
        /// inputs do not affect this instance.
        /// </summary>
        private UsedPreprocessorVariables(bool preprocessorFunctions, IEnumerable<string> documentProperties, Dictionary<string, Set<string>> tableProperties, Dictionary<string, Set<QualifiedName>> columnProperties, IDictionary<string, bool> columnSearchTables, ICollection<PreprocessedPart> expressionParts) {
            this.preprocessorFunctionsFlag = preprocessorFunctions;
            this.documentProperties = new ImmutableSet<string>(documentProperties);
            this.tableProperties = CreateImmutable(tableProperties);
            this.columnProperties = CreateImmutable(columnProperties);
            this.columnSearchTables = new ImmutableDictionary<string, bool>(columnSearchTables);
            this.expressionParts = new ImmutableList<PreprocessedPart>(expressionParts);
        }

        public static UsedPreprocessorVariables None {
            get { return none; }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal ImmutableSet<string> DocumentProperties {
            get { return documentProperties; }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal ImmutableDictionary<string, ImmutableSet<string>> TableProperties {
            get { return tableProperties; }
        }

        /// <summary>
        /// Returns a new mutable dictionary on each call; editing it leaves this instance
        /// unchanged.
        /// </summary>
        internal Dictionary<string, HashSet<string>> TablePropertiesAsMutableCopy {
            get {
                return CreateMutable(TableProperties);
            }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal ImmutableDictionary<string, ImmutableSet<QualifiedName>> ColumnProperties {
            get { return columnProperties; }
        }

        internal Dictionary<string, HashSet<QualifiedName>> ColumnPropertiesAsMutableCopy {
            get {
                return CreateMutable(ColumnProperties);
            }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal ImmutableList<PreprocessedPart> ExpressionParts {
            get { return expressionParts; }
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal ImmutableDictionary<string, bool> ColumnSearchTables {
            get { return columnSearchTables; }
        }

        /// <summary>
        /// Counts document properties plus table keys plus column keys, not the properties inside
        /// each key. For example, 2 document properties, one table with 3 properties and one column
        /// key give 2 + 1 + 1 = 4.
        /// </summary>
        internal int PropertyCount {
            get {
                return documentProperties.Count + tableProperties.Count + columnProperties.Count;
            }
        }

        /// <summary>
        /// Params overload that forwards to the enumerable Combine.
        /// </summary>
        public static UsedPreprocessorVariables Combine(params UsedPreprocessorVariables[] inputs) {
            return Combine((IEnumerable<UsedPreprocessorVariables>)inputs);
        }

        /// <summary>
        /// Merges inputs into a new instance: the flag is ORed, document properties are unioned,
        /// and table and column property sets are unioned per key. Expression parts are
        /// concatenated in input order with duplicates kept. An empty input yields a new instance
        /// with the same empty state as None.
        /// </summary>
        public static UsedPreprocessorVariables Combine(IEnumerable<UsedPreprocessorVariables> inputs) {
            bool preprocessorFunctions = false;
            Set<string> documentProperties = new Set<string>();
            Dictionary<string, Set<string>> tableProperties = new Dictionary<string, Set<string>>();
            Dictionary<string, Set<QualifiedName>> columnProperties = new Dictionary<string, Set<QualifiedName>>();
            Dictionary<string, bool> columnSearchTables = new Dictionary<string, bool>();
            List<PreprocessedPart> expressionParts = new List<PreprocessedPart>();

            foreach (var input in inputs) {
                preprocessorFunctions |= input.preprocessorFunctionsFlag;
                documentProperties.AddRange(input.documentProperties);

                foreach (var pair in input.tableProperties) {
                    Set<string> set;
                    // A key seen for the first time gets a fresh set; later inputs add to that
                    // same set.
                    if (!tableProperties.TryGetValue(pair.Key, out set)) {
                        set = new Set<string>();
                        tableProperties[pair.Key] = set;
                    }
                    set.AddRange(pair.Value);
                }

                foreach (var pair in input.columnProperties) {
                    Set<QualifiedName> set;
                    if (!columnProperties.TryGetValue(pair.Key, out set)) {
                        set = new Set<QualifiedName>();
                        columnProperties[pair.Key] = set;
                    }
                    set.AddRange(pair.Value);
                }

                foreach (var pair in input.columnSearchTables) {
                    bool foundValue;
                    // A table already seen must carry the same flag again; for example, "T" marked
                    // true in one input and false in another throws.
                    if (columnSearchTables.TryGetValue(pair.Key, out foundValue)) {
                        if (foundValue != pair.Value) { throw ExceptionHelper.InvalidOperation("The column search table {0} cannot both exist and not in the same preprocessorcontext", pair.Key); }
                    } else {
                        columnSearchTables.Add(pair.Key, pair.Value);
                    }
                }
                expressionParts.AddRange(input.expressionParts);
            }

            return new UsedPreprocessorVariables(preprocessorFunctions, documentProperties, tableProperties,
                                                columnProperties, columnSearchTables, expressionParts);
        }

        /// <summary>
        /// Writes every field under the key names the deserialization constructor reads back.
        /// </summary>
        public void GetObjectData(SerializationInfo info, StreamingContext context) {
            info.AddValue("preprocessorFunctionsFlag", this.preprocessorFunctionsFlag, typeof(bool));
            info.AddValue("documentProperties", this.documentProperties, typeof(Set<string>));
            info.AddValue("tableProperties", this.tableProperties, typeof(Dictionary<string, Set<string>>));
            info.AddValue("columnProperties", this.columnProperties, typeof(Dictionary<string, Set<QualifiedName>>));
            info.AddValue("columnSearchTables", this.columnSearchTables, typeof(Dictionary<string, bool>));
            info.AddValue("ExpressionParts", this.expressionParts, typeof(ImmutableList<PreprocessedPart>));
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal bool HasVariables() {
            // Only the three property collections count; the functions flag, column search tables
            // and expression parts are ignored here.
            return this.documentProperties.Count != 0 || this.tableProperties.Count != 0 || this.columnProperties.Count != 0;
        }

        [DoNotUseOutsideAssemblyAttribute]
        internal bool HasFunctions() {
            return this.preprocessorFunctionsFlag;
        }

        /// <summary>
        /// Converts each mutable set into an immutable one under the same key.
        /// </summary>
        private static ImmutableDictionary<string, ImmutableSet<T>> CreateImmutable<T>(Dictionary<string, Set<T>> input) {
            var build = new ImmutableDictionaryBuilder<string, ImmutableSet<T>>();
            foreach (var pair in input) {
                build.Add(pair.Key, new ImmutableSet<T>(pair.Value));
            }

            return build.Build();
        }

        /// <summary>
        /// Copies each immutable set into a new HashSet, so the result can be edited without
        /// affecting the source.
        /// </summary>
        private static Dictionary<string, HashSet<T>> CreateMutable<T>(IEnumerable<KeyValuePair<string, ImmutableSet<T>>> immutable) {
            Dictionary<string, HashSet<T>> result = new Dictionary<string, HashSet<T>>();
            foreach (var pair in immutable) {
                result.Add(pair.Key, new HashSet<T>(pair.Value));
            }
            return result;
        }
    }
}
