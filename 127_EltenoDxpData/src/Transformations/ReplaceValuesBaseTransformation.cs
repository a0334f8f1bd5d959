/*
 * Replaces values in one column by rewriting that column as a single conditional expression. A
 * derived class supplies GetCondition; AddColumnReplacements wraps it as "CASE WHEN condition THEN
 * new value ELSE column END" and stores the result as the only column replacement of the wrapped
 * expression transformation. That replacement is rebuilt each time the transformation connects to
 * input, and ShouldPrompt stays true until one exists. TryCalculateNumberOfReplacedValues reuses
 * the same condition in a count query. The static helpers either append a new replace
 * transformation to an existing producer of the same kind and refresh it, or add it to the table
 * as a separate transformation.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Data.Hub;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.Transformations;

using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Transformations {
    /// <summary>
    /// Replaces value in a specified column.
    /// </summary>
    [Serializable]
    [ApiVersion("7.10.0")]
    [PersistenceVersion(31, 0)]
    [PersistenceCompatibilityTypeAdded(29, 0)]
    [PersistanceCompatibilityDocumentIndependent]
    [PersistenceCompatibilityFieldAdded(31, 0, "OriginalValue", typeof(object))]
    [PersistenceCompatibilityFieldRemoved(31, 0, "PreviousValue", typeof(object))]
    public abstract class ReplaceValuesBaseTransformation : ExpressionTransformationWrapper {
        /// <summary>
        /// Transformation property used to count replaced values.
        /// </summary>
        internal const string NumberOfReplacedValuesKey = "numberOfReplacedValues";

        /// <summary>
        /// Value written into matching cells; null denotes the empty value and is emitted as NULL
        /// in the generated expression.
        /// </summary>
        private object? newValue;

        /// <summary>
        /// Value the condition matches against. It is persisted under "OriginalValue" from version
        /// 31 on and under "PreviousValue" before that.
        /// </summary>
        private object? originalValue;

        /// <summary>
        /// Nullable because the parameterless constructor leaves it unset. Members that use Column!
        /// (formatting, ChangedColumnName, AddColumnReplacements) need Replace or the Column setter
        /// to have assigned it first.
        /// </summary>
        private DataColumnSignature? column;

        /// <summary>
        /// Returns the boolean expression text that selects the cells to replace. The same text
        /// feeds both the CASE expression and the count query, so it must be valid in both. When
        /// input is null, column names fall back to the signature names through GetColumnName.
        /// </summary>
        [Protected]
        internal abstract string GetCondition(ExpressionTransformationInput? input);

        /// <summary>
        /// Leaves all three fields null, so the caller must assign Column before any formatting or
        /// before column replacements are built.
        /// </summary>
        [Protected]
        internal ReplaceValuesBaseTransformation() {
        }

        /// <summary>
        /// Initializes a new instance of <see cref="ReplaceValuesBaseTransformation"/>.
        /// </summary>
        /// <param name="column">The column signature of the column in which the values are replaced. Required.</param>
        /// <param name="originalValue">The old value to replace; may be null to denote the empty value.</param>
        /// <param name="newValue">The new value of the cells; may be null to denote the empty value.</param>
        [Protected]
        internal ReplaceValuesBaseTransformation(DataColumnSignature column, object? originalValue, object? newValue) {
            // Each value must be null or pass the column data type's Validate; only the boolean
            // result is used, and the error text is discarded.
            Robustness.ValidateArgumentNotNull("column", column);
            DataType type = column.DataType;
            string error;
            Robustness.ValidateArgumentSatisfiesCondition(originalValue == null || type.Validate(originalValue, out error),
                "originalValue", "The argument {0} must have the same data type as the column, in this case {1}", "originalValue", type.Name);
            Robustness.ValidateArgumentSatisfiesCondition(newValue == null || type.Validate(newValue, out error),
                "newValue", "The argument {0} must have the same data type as the column, in this case {1}", "newValue", type.Name);
            this.column = column;
            this.newValue = newValue;
            this.originalValue = originalValue;
        }


        [Protected]
        internal ReplaceValuesBaseTransformation(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            // These keys must stay in step with the ones written in GetObjectData.
            this.newValue = info.GetValue("Value", typeof(object));
            this.column = (DataColumnSignature)info.GetValue("Column", typeof(DataColumnSignature));

            // Data persisted before version 31 stored the original value under the old key
            // "PreviousValue", so the read key depends on the persisted version.
            if (context.GetPersistedVersion(info, typeof(ReplaceValuesBaseTransformation)).IsGreaterThanOrEqual(31, 0)) {
                this.originalValue = info.GetValue("OriginalValue", typeof(object));
            } else {
                this.originalValue = info.GetValue("PreviousValue", typeof(object));
            }
        }

        [Protected]
        internal ReplaceValuesBaseTransformation(ReplaceValuesBaseTransformation other)
            : base(other) {
            // Copies references only, so the clone and the source refer to the same value objects
            // and the same column signature.
            this.newValue = other.newValue;
            this.originalValue = other.originalValue;
            this.column = other.column;
        }

        internal override bool ShouldPrompt {
            get {
                // True while no replacement expression has been built, for example on an instance
                // from the parameterless constructor that Replace or ConnectCore has not yet
                // processed.
                return ExpressionTransformation.ColumnReplacements.Count == 0;
            }
        }

        /// <summary>
        /// Gets the column determined by the transformation.
        /// </summary>
        public DataColumnSignature? Column {
            [ApiVersion("7.10.0")]
            get {
                return this.column;
            }

            internal set {
                this.column = value;
            }
        }

        /// <summary>
        /// Gets the new value of the cells.
        /// </summary>
        public object? NewValue {
            [ApiVersion("7.10.0")]
            get {
                return this.newValue;
            }

            internal set {
                this.newValue = value;
            }
        }

        /// <summary>
        /// Gets the old value.
        /// </summary>
        public object? OriginalValue {
            [ApiVersion("7.10.0")]
            get {
                return this.originalValue;
            }

            internal set {
                this.originalValue = value;
            }
        }

        internal string ChangedColumnName {
            get {
                // Prefers the producer-side column name and falls back to the signature name;
                // requires Column to be set.
                return Column!.ColumnProducerName ?? Column!.Name;
            }
        }

        #region Utility Functions
        /// <summary>
        /// Formats through the general formatter rather than the column's display formatter; a null
        /// value yields the empty-string resource text.
        /// </summary>
        internal string GetOriginalValueFormatted() {
            IDataFormatter formatter = GetGeneralFormatter(column!.DataType);
            return (this.originalValue == null) ? Properties.Resources.Formatter_EmptyString : formatter.Format(this.originalValue);
        }

        internal string GetNewValueFormatted() {
            IDataFormatter formatter = GetGeneralFormatter(column!.DataType);
            return (this.newValue == null) ? Properties.Resources.Formatter_EmptyString : formatter.Format(this.newValue);
        }

        /// <summary>
        /// Adds a value replacement for every row, with no key columns.
        /// </summary>
        internal static void AddReplaceValuesTransformation(DataTable dataTable, DataColumn dataColumn, object? originalValueAsObject, object valueAsObject) {
            AddReplaceValueTransformation(false, dataTable, dataColumn, null, null, originalValueAsObject, valueAsObject);
        }

        /// <summary>
        /// Adds a replacement limited to the row matched by the given key columns and key values,
        /// which are expected to be in corresponding order.
        /// </summary>
        internal static void AddReplaceSpecificValueTransformation(DataTable dataTable, DataColumn dataColumn, List<DataColumnSignature> dataColumnSignatures, List<object> keys,
          object originalValueAsObject, object valueAsObject) {
            AddReplaceValueTransformation(true, dataTable, dataColumn, dataColumnSignatures, keys, originalValueAsObject, valueAsObject);
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);

            info.AddValue("Value", this.newValue, typeof(object));
            info.AddValue("Column", this.column, typeof(DataColumnSignature));
            // Writes the old key when persisting for a version below 31, so readers of that
            // version find the value where they expect it.
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(31, 0)) {
                info.AddValue("OriginalValue", this.originalValue, typeof(object));
            } else {
                info.AddValue("PreviousValue", this.originalValue, typeof(object));
            }
        }

        /// <summary>
        /// Builds "SELECT CACHED Count() FROM table WHERE condition", qualifies names with the
        /// input table name, and substitutes the combination's query as a subquery when one exists.
        /// It then runs the statement and casts the single scalar to int. An
        /// ExpressionTypeException yields false with a count of 0; any other exception propagates.
        /// </summary>
        [Protected]
        internal bool TryCalculateNumberOfReplacedValues(ExpressionTransformationCombination combination, CxxSession session, IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry methodRegistry, out int numberOfReplacedValues) {
            bool success = true;
            int numberOfRows = 0;
            QualifiedTypeCheckContext context = new(methodRegistry, propertyRegistry, session);
            CxxCreateViewResult input = combination.FirstInput.View;

            ExpressionTransformationInput realInput = combination.CreateInput(propertyRegistry, methodRegistry);
            // The input view is registered with both the type-check context and the metadata
            // builder so the low-level query can resolve its column references.
            context.Add(input);
            MetadataBuilder metadataBuilder = new MetadataBuilder(propertyRegistry);
            _ = metadataBuilder.Add(session, methodRegistry, input, null);

            StringBuilder builder = new();
            _ = builder.Append("SELECT CACHED Count() FROM ");
            builder.AppendIdentifier(realInput.TableName);
            builder.Append(" WHERE ");
            builder.Append(GetCondition(realInput));

            QueryExpressionParsed expression = QueryExpressionParsed.Create(builder.ToString());

            expression = expression.QualifyNames(realInput.TableName);
            if (combination.Query != null) {
                expression = expression.ReplaceTableWithSubQuery(realInput.TableName, combination.Query);
            }

            // The execution context is disposed after the count, whether the query succeeds or
            // fails.
            using (var subContext = new CxxQueryExecutionContext(session)) {
                try {
                    CxxSelectStatement selectStatement = QueryExecutionUtilities.GetLowlevelQuery(expression, context, input.ViewName, subContext, metadataBuilder);
                    numberOfRows = (int)CxxQueryExecutorUtilities.CalculateSingleRowOneColumn(session, selectStatement, subContext);
                } catch (Exceptions.ExpressionTypeException) {
                    success = false;
                }
            }

            numberOfReplacedValues = numberOfRows;
            return success;
        }


        /// <summary>
        /// Throws InvalidOperationException when the table's producer does not expose the column.
        /// Both branches pass null metadata to Replace, so the replacement expression is built from
        /// signature names. The specific-value branch always sets the multiple-replacement warning
        /// to true.
        /// </summary>
        private static void AddReplaceValueTransformation(bool editSpecificValue, DataTable dataTable, DataColumn dataColumn, List<DataColumnSignature>? dataColumnSignatures, List<object>? keys,
            object? originalValueAsObject, object valueAsObject) {
            DataTransformation transformation;
            DataTransformationColumnProducer? producer = dataTable.Producer as DataTransformationColumnProducer;
            if (!dataTable.Producer.TryGetColumn(dataColumn.Source.ColumnProducerColumnName, out IDataColumn input)) {
                throw new InvalidOperationException(Localization.Format("The replace values transformation is not supported for column: {0}", dataColumn.Name));
            }

            CxxViewResult? previousMetaData = null;
            // The signature is built from the producer's input column, not from the table column,
            // so it identifies the column on the producer side.
            DataColumnSignature signature = new(input);

            if (editSpecificValue) {
                ReplaceSpecificValueTransformation replace = new();
                replace.Replace(valueAsObject, originalValueAsObject, keys!, signature, dataColumnSignatures!, true, previousMetaData);

                transformation = replace;

                transformation.TypeId = DataTransformationTypeIdentifiers.ReplaceSpecificValueDataTransformation;
            } else {
                ReplaceValuesTransformation replace = new();
                replace.Replace(valueAsObject, originalValueAsObject, signature, previousMetaData);

                transformation = replace;

                transformation.TypeId = DataTransformationTypeIdentifiers.ReplaceValuesDataTransformation;
            }

            // The new transformation is appended to the existing producer only if that producer is
            // a refreshable transformation producer and all of its transformations are of the same
            // kind. For example, a producer that holds two ReplaceValuesTransformation instances
            // does not take a new specific-value replacement; that one is added as a separate
            // transformation.
            if (producer == null || !dataTable.Producer.CanProducerBeRefreshed(producer)
                || (editSpecificValue && !producer.ImmutableTransformations.All(dt => dt is ReplaceSpecificValueTransformation))
                || (!editSpecificValue && !producer.ImmutableTransformations.All(dt => dt is ReplaceValuesTransformation))) {
                dataTable.Transactions.ExecuteTransaction(new Executor(delegate () {
                    dataTable.AddTransformation(transformation);
                }));
            } else {
                // Works on a cloned list, then swaps the whole list into the producer inside an
                // internal transaction before refreshing.
                List<DataTransformation> transformations = producer!.ClonedTransformations;
                transformations.Add(transformation);

                dataTable.Transactions.ExecuteTransaction(new Executor(delegate () {
                    dataTable.InternalTransaction(new Executor(delegate () {
                        producer.ReplaceTransformations(transformations, copyNotifications: false);
                    }), false);

                    // Each yielded prompt request is discarded; the loop only consumes the
                    // sequence.
                    foreach (PromptRequest request in dataTable.RefreshNonLeafProducer(producer)) {
                    }
                }));
            }
        }

        /// <summary>
        /// Works on clones so the data type's own formatter stays unchanged. Real numbers switch to
        /// the General category with the "R" round-trip format string, decimals to General, and
        /// time spans accept every known format string when parsing. Any other formatter is
        /// returned as the same instance.
        /// </summary>
        internal static IDataFormatter GetGeneralFormatter(DataType dataType) {
            IDataFormatter realFormatter = dataType.Formatter;

            if (realFormatter is RealNumberFormatter realNumberFormatterNotConst) {
                realNumberFormatterNotConst = (RealNumberFormatter)realNumberFormatterNotConst.Clone();
                realNumberFormatterNotConst.Category = NumberFormatCategory.General;
                realNumberFormatterNotConst.FormatString = "R";
                realFormatter = realNumberFormatterNotConst;
            }
            if (realFormatter is DecimalNumberFormatter decimalNumberFormatterNotConst) {
                decimalNumberFormatterNotConst = (DecimalNumberFormatter)decimalNumberFormatterNotConst.Clone();
                decimalNumberFormatterNotConst.Category = NumberFormatCategory.General;
                realFormatter = decimalNumberFormatterNotConst;
            }
            if (realFormatter is TimeSpanFormatter timeSpanFormatterNotConst) {
                timeSpanFormatterNotConst = (TimeSpanFormatter)timeSpanFormatterNotConst.Clone();
                timeSpanFormatterNotConst.TryParseAllPossibleFormatStrings = true;
                realFormatter = timeSpanFormatterNotConst;
            }

            return realFormatter;
        }

        /// <summary>
        /// Empty input is valid and reports the empty-value text. Otherwise the candidate is parsed
        /// with the general formatter and shown with the column formatter, so "1.50" could display
        /// in the column's own number format. A parse failure returns false with the invalid-value
        /// text.
        /// </summary>
        internal static bool ValidateAndFormatInput(string valueCandidate, IDataFormatter generalFormatter, IDataFormatter columnFormatter, out string formattedValue) {
            if (string.IsNullOrEmpty(valueCandidate)) {
                formattedValue = Properties.Resources.ReplaceValuesBaseTransformation_Empty_value;
                return true;
            }
            if (generalFormatter.TryParse(valueCandidate, out object candidateValue)) {
                formattedValue = columnFormatter.Format(candidateValue);
                return true;
            } else {
                formattedValue = Properties.Resources.ReplaceValuesBaseTransformation_Not_a_valid_value;
                return false;
            }
        }

        /// <summary>
        /// Requires a valid primary key whose key columns all have sources with no conversion
        /// expressions; each source is cast to SourceColumnImpl on that assumption.
        /// </summary>
        internal static bool HasValidPrimaryKey(DataTable dataTable) {
            return dataTable.HasValidPrimaryKey &&
                (dataTable.PrimaryKey.Select(dc => dc.Source as SourceColumnImpl).All(sc => sc!.ConversionExpressions.Count == 0));
        }

        [Protected]
        internal static string GetColumnName(ExpressionTransformationInput? input, DataColumnSignature signature) {
            // Uses the input's name for the column when the input can resolve the signature;
            // otherwise it falls back to the signature's own name.
            if (input == null || !input.ColumnSelectionInput.TryGetColumn(signature, out IExpressionTransformationInputColumn column)) {
                return signature.Name;
            }
            return column.Name;
        }
        #endregion

        #region ITypedDataTransformation Members

        /// <summary>
        /// Connects the column signatures to the input columns and produces an interface encapsulating the result.
        /// </summary>
        /// <param name="importContext">The import context interacted with by the transformation.</param>
        /// <param name="input">The input used by the transformation.</param>
        protected override DataTransformationConnection ConnectCore(ImportContext importContext, DataRowReader input) {
            // The replacement is rebuilt here against the actual input's column names, so it can
            // follow columns whose input names differ from their signature names.
            if (Column != null) {
                IDataPropertyRegistry dataPropertyRegistry = importContext.GetService<IDataPropertyRegistry>().CreateSnapshotSafe();
                this.AddColumnReplacements(ExpressionTransformationInput.Create(input, dataPropertyRegistry));
            }

            return base.ConnectCore(importContext, input);
        }

        [Protected]
        internal void AddColumnReplacements(ExpressionTransformationInput? input) {
            // Example: for a column named Price, new value 5 and condition C, this produces "CASE
            // WHEN C THEN 5 ELSE Price END", with the name escaped as an identifier. A null new
            // value becomes NULL.
            string colName = GetColumnName(input, Column!);
            string escapedColName = ExpressionUtilities.EscapeIdentifier(colName);
            string Value = NewValue == null ? "NULL" : Column!.DataType.Accept(new FormatConstantVisitor(NewValue));
            string Condition = GetCondition(input);
            string replaceExpression = Localization.FormatInvariant("CASE WHEN {0} THEN {1} ELSE {2} END", Condition, Value, escapedColName);
            // Clearing first keeps exactly one replacement, so calling this again (from Replace or
            // ConnectCore) overwrites the previous one instead of stacking another.
            this.ExpressionTransformation.ColumnReplacements.Clear();
            // Keyed by the column name escaped as a string literal, with a column selection that
            // holds only the replaced column.
            this.ExpressionTransformation.ColumnReplacements.Add(ExpressionUtilities.EscapeStringLiteral(colName), replaceExpression, new ColumnSelection(new[] { Column! }));
        }

        #endregion
    }
}
