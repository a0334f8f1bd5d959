using System;
using System.Collections.Generic;
using System.Globalization;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;

using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Data.AsyncImport;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Transformations {
    /// <summary>
    /// A transformation which replaces a specific value in a specified column.
    /// </summary>
    [Serializable]
    [PersistenceVersion(31, 0)]
    [PersistenceCompatibilityTypeAdded(29, 0)]
    [PersistanceCompatibilityDocumentIndependent]
    [PersistenceCompatibilityFieldAdded(31, 0, "WarnWhenReplacingMultipleValues", typeof(bool))]
    [ApiVersion("7.10.0")]
    public sealed class ReplaceSpecificValueTransformation : ReplaceValuesBaseTransformation {
        /// <summary>
        /// Key values for row selection, parallel by index to rowIdentifyingColumnSignatures; a
        /// null entry matches the empty value.
        /// </summary>
        private List<object> rowIdentifyingColumnValues;

        private List<DataColumnSignature> rowIdentifyingColumnSignatures;

        /// <summary>
        /// Documents persisted before version 31 carry no value for this flag; loading them leaves
        /// it true.
        /// </summary>
        private bool warnWhenReplacingMultipleValues;

        /// <summary>
        /// Initializes a new instance of the <see cref="ReplaceSpecificValueTransformation"/> class.
        /// </summary>
        /// <param name="column">The column signature of the column in which the values are replaced.</param>
        /// <param name="originalValue">The old value to replace; may be null to denote the empty value.</param>
        /// <param name="newValue">The new value of the cells; may be null to denote the empty value.</param>
        /// <param name="rowIdentifyingColumns">The key column.</param>
        /// <param name="rowIdentifyingColumnValues">The key value.</param>
        /// <param name="warnWhenReplacingMultipleValues">If true, the transformation will fail if more than one value will be replaced. If false, multiple values might be replaced.</param>
        [ApiVersion("7.10.0")]
        public ReplaceSpecificValueTransformation(DataColumnSignature column, object originalValue, object newValue,
            IEnumerable<DataColumnSignature> rowIdentifyingColumns, IEnumerable<object> rowIdentifyingColumnValues, bool warnWhenReplacingMultipleValues)
                : base(column, originalValue, newValue) {
            Robustness.ValidateArgumentNotNull("rowIdentifyingColumns", rowIdentifyingColumns);
            Robustness.ValidateArgumentNotNull("rowIdentifyingColumnValues", rowIdentifyingColumnValues);
            this.rowIdentifyingColumnSignatures = rowIdentifyingColumns.ToList();
            // The list is materialized before counting so a lazy sequence is enumerated only once.
            Robustness.ValidateArgumentSatisfiesCondition(this.rowIdentifyingColumnSignatures.Count > 0,
                "rowIdentifyingColumns", "The argument {0} must contain at least one column", "rowIdentifyingColumns");
            this.rowIdentifyingColumnValues = rowIdentifyingColumnValues.ToList();
            Robustness.ValidateArgumentSatisfiesCondition(this.rowIdentifyingColumnValues.Count > 0,
                "rowIdentifyingColumnValues", "The argument {0} must contain at least one value", "rowIdentifyingColumnValues");
            // Columns and values pair up by index, so GetCondition and the history entry need both
            // lists to be the same length.
            Robustness.ValidateArgumentSatisfiesCondition(rowIdentifyingColumnSignatures.Count == this.rowIdentifyingColumnValues.Count,
                "rowIdentifyingColumns", "The arguments {0} and {1} must have the same lengths", "rowIdentifyingColumns", "rowIdentifyingColumnValues");
            for (int i = 0; i < rowIdentifyingColumnSignatures.Count; i++) {
                DataType keyType = rowIdentifyingColumnSignatures[i].DataType;
                object val = this.rowIdentifyingColumnValues[i];
                string error;
                // Null is accepted for any key type and denotes the empty value; the error text
                // from Validate is discarded.
                Robustness.ValidateArgumentSatisfiesCondition(val == null || keyType.Validate(val, out error),
                  "rowIdentifyingColumns", "The items in argument {0} must match the datatype of the corresponding items in argument {1}", "rowIdentifyingColumnValues", "rowIdentifyingColumn");
            }

            this.warnWhenReplacingMultipleValues = warnWhenReplacingMultipleValues;
        }

        internal ReplaceSpecificValueTransformation(SerializationInfo info, StreamingContext context)
            : base(info, context) {
            this.rowIdentifyingColumnValues = (List<object>)info.GetValue("Keys", typeof(List<object>));
            this.rowIdentifyingColumnSignatures = (List<DataColumnSignature>)info.GetValue("RowIdentifyingColumnSignatures", typeof(List<DataColumnSignature>));
            // Version 31 added the flag; older documents are read as warning enabled, matching the
            // parameterless constructor.
            if (context.GetPersistedVersion(info, typeof(ReplaceSpecificValueTransformation)).IsGreaterThanOrEqual(31, 0)) {
                this.warnWhenReplacingMultipleValues = info.GetBoolean("WarnWhenReplacingMultipleValues");
            } else {
                this.warnWhenReplacingMultipleValues = true;
            }
        }

        /// <summary>
        /// Starts empty and is filled through Replace; the empty key lists skip the constructor's
        /// at-least-one-column check until then.
        /// </summary>
        internal ReplaceSpecificValueTransformation() {
            this.rowIdentifyingColumnSignatures = new();
            this.rowIdentifyingColumnValues = new();
            this.warnWhenReplacingMultipleValues = true;
        }

        private ReplaceSpecificValueTransformation(ReplaceSpecificValueTransformation other)
            : base(other) {
            // New lists are made so the clone and the source can be reassigned independently; the
            // key values themselves are shared.
            this.rowIdentifyingColumnValues = new List<object>(other.rowIdentifyingColumnValues);
            this.rowIdentifyingColumnSignatures = new List<DataColumnSignature>(other.rowIdentifyingColumnSignatures);
            this.warnWhenReplacingMultipleValues = other.warnWhenReplacingMultipleValues;
        }

        internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext, LoadingView input, CxxViewResult inputMeta,
            [NotNullWhen(true), MaybeNullWhen(false)] out TransformationPromptModel? promptRequest) {
            promptRequest = new TransformationPromptModel<ReplaceSpecificValueTransformation>(this, CreateLoadingView(input, importContext), importContext, inputMeta);
            return true;
        }

        internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, LoadingView input, CxxSession session,
            GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry) {
            // Only cell values change, never the set or order of rows, so each output row maps to
            // the same input row.
            return InputRowMapTo.SameRow;
        }

        internal override string DescriptiveName {
            get {
                string orgFormatted = GetOriginalValueFormatted();
                string newFormatted = GetNewValueFormatted();
                string colname = this.ChangedColumnName;
                return Localization.Format(Properties.Resources.ReplaceSpecificValueTransformation_DescriptiveName, Name, colname, orgFormatted, newFormatted);
            }
        }

        /// <summary>
        /// Gets the serialized identification of the columns identifying the rows that will be updated.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This property can be used to collect information about the column. It must not be used to create new instances
        /// of <see cref="ReplaceSpecificValueTransformation"/> through Reflection; to create a new instance, use the constructor.
        /// </para>
        /// <para>
        /// The order in which these columns are returned is guaranteed to be unchanged.
        /// </para>
        /// </remarks>
        public IList<DataColumnSignature> RowIdentifyingColumnSignatures {
            // Returns a copy, so callers cannot alter the stored key columns through the returned
            // list.
            [ApiVersion("7.10.0")]
            get { return new List<DataColumnSignature>(this.rowIdentifyingColumnSignatures); }
            // The internal setter also copies, so later changes to the caller's sequence do not
            // reach this instance.
            internal set { this.rowIdentifyingColumnSignatures = value.ToList(); }
        }

        /// <summary>
        /// Gets the values that identify the row which will be updated.
        /// </summary>
        /// <remarks>
        /// <para>
        /// This property can be used to collect information about the column. It must not be used to create new instances
        /// of <see cref="ReplaceSpecificValueTransformation"/> through Reflection; to create a new instance, use the constructor.
        /// </para>
        /// <para>
        /// The order in which the values are returned is guaranteed to be unchanged.
        /// </para>
        /// </remarks>
        public IList<object> RowIdentifyingColumnValues {
            [ApiVersion("7.10.0")]
            get { return new List<object>(this.rowIdentifyingColumnValues); }
            internal set { this.rowIdentifyingColumnValues = value.ToList(); }
        }

        /// <summary>
        /// Gets a value indicating whether the user should be warned multiple rows will replaced by the transformation.
        /// </summary>
        /// <remarks>
        /// This property can be used to collect information about the column. It must not be used to create new instances
        /// of <see cref="ReplaceSpecificValueTransformation"/> through Reflection; to create a new instance, use the constructor.
        /// </remarks>
        public bool WarnWhenReplacingMultipleValues {
            [ApiVersion("7.10.0")]
            get { return this.warnWhenReplacingMultipleValues; }
            internal set { this.warnWhenReplacingMultipleValues = value; }
        }

        internal override DataTransformation Clone() {
            return new ReplaceSpecificValueTransformation(this);
        }

        /// <summary>
        /// Assigns the lists without copying, so the caller must not change them afterwards, and
        /// rebuilds the column replacement expression from the new state.
        /// </summary>
        internal void Replace(object newValue, object originalValue, List<object> keys, DataColumnSignature column,
         List<DataColumnSignature> rowIdentifyingColumnSignatures, bool warnMultipleReplace, CxxViewResult? input) {
            this.NewValue = newValue;
            this.OriginalValue = originalValue;
            this.Column = column;
            this.rowIdentifyingColumnValues = keys;
            this.rowIdentifyingColumnSignatures = rowIdentifyingColumnSignatures;
            this.warnWhenReplacingMultipleValues = warnMultipleReplace;
            // A null input makes GetColumnName fall back to each signature's own name.
            AddColumnReplacements(input != null ? ExpressionTransformationInput.Create(input) : null);
        }

        protected override void GenerateDataHistoryCore(DataHistoryBuilder builder) {
            builder.AddDetail(Properties.Resources.DataTableHistory_ColumnName, ChangedColumnName);
            builder.AddDetail(Properties.Resources.DataTableHistory_ReplaceValue_PreviousValue, GetOriginalValueFormatted());
            builder.AddDetail(Properties.Resources.DataTableHistory_ReplaceValue_NewValue, GetNewValueFormatted());
            string keyColumnsName;
            string keyColumnValuesName;
            // Only the label changes between singular and plural; the value lists below are built
            // the same way.
            if (this.rowIdentifyingColumnSignatures.Count == 1) {
                keyColumnsName = Properties.Resources.DataTableHistory_ReplaceValue_KeyColumn;
                keyColumnValuesName = Properties.Resources.DataTableHistory_ReplaceValue_KeyColumnValue;
            } else {
                keyColumnsName = Properties.Resources.DataTableHistory_ReplaceValue_KeyColumns;
                keyColumnValuesName = Properties.Resources.DataTableHistory_ReplaceValue_KeyColumnValues;
            }
            builder.AddDetail(keyColumnsName, String.Join(", ", this.rowIdentifyingColumnSignatures.Select(k => k.ColumnProducerName ?? k.Name)));
            builder.AddDetail(keyColumnValuesName, String.Join(", ",
                this.rowIdentifyingColumnValues.Select((k, i) => k == null ? Properties.Resources.Formatter_EmptyString : GetGeneralFormatter(this.rowIdentifyingColumnSignatures[i].DataType).Format(k))));
            if (builder.DataExecutionInfo != null) {
                // The count is available only when the execution info holds the entry written by
                // SpecificValidityCalculation under the same key.
                if (builder.DataExecutionInfo.AdditionalInformationDictionary.TryGetValue(NumberOfReplacedValuesKey, out Framework.ImmutableCollections.ImmutableList<string> rowsCountStringList)) {
                    builder.AddDetail(Properties.Resources.DataTableHistory_ReplaceValue_NumberOfReplacedValues, rowsCountStringList.First());
                }
            }
        }

        protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
            base.GetObjectData(info, context);
            info.AddValue("Keys", this.rowIdentifyingColumnValues, typeof(List<object>));
            info.AddValue("RowIdentifyingColumnSignatures", this.rowIdentifyingColumnSignatures, typeof(List<DataColumnSignature>));
            if (context.GetPersistingVersion().IsGreaterThanOrEqual(31, 0)) {
                info.AddValue("WarnWhenReplacingMultipleValues", this.warnWhenReplacingMultipleValues);
            }
        }

        internal override bool HasSpecificValidityCalculation {
            get {
                return true;
            }
        }

        internal override void SpecificValidityCalculation(ExpressionTransformationCombination combination, PartialDataLoadReport? loadReport, CxxSession session,
            IDataPropertyRegistry propertyRegistry, GlobalMethodRegistry methodRegistry) {
            // Without a load report or a successful count there is nowhere to record a result, so
            // no error or notice is raised.
            if (loadReport == null || !TryCalculateNumberOfReplacedValues(combination, session, propertyRegistry, methodRegistry, out int numberOfReplacedValues)) {
                return;
            }

            // The count is stored as a culture-formatted string; the history entry shows it as is.
            loadReport.AddAdditionalInformation(NumberOfReplacedValuesKey, numberOfReplacedValues.ToString(CultureInfo.CurrentCulture));

            // More than one match is reported as an error only when warning is on; zero matches is
            // always just a notice.
            if (numberOfReplacedValues > 1 && this.WarnWhenReplacingMultipleValues) {
                loadReport.AddError(Properties.Resources.DataTableHistory_ReplaceValue_TransformationReplacedMoreThanOneValue);
            } else if (numberOfReplacedValues == 0) {
                loadReport.AddNotice(Properties.Resources.DataTableHistory_ReplaceValue_TransformationDidNotReplaceAnyValue);
            }
        }

        internal override string GetCondition(ExpressionTransformationInput? input) {
            // Builds a tuple IN test, e.g. key columns A, B and original value 5 give "{ A, B, Col
            // } IN ({ a, b, 5 })", so a row matches only when every key and the changed column's
            // value all agree.
            StringBuilder condition = new("{ ");
            foreach (DataColumnSignature col in this.rowIdentifyingColumnSignatures) {
                condition.AppendIdentifier(GetColumnName(input, col));
                condition.Append(", ");
            }

            condition.AppendIdentifier(GetColumnName(input, Column));
            condition.Append(" } IN ({ ");
            foreach (Tuple<object, DataColumnSignature> keyValueDescription in Enumerable.Zip(this.rowIdentifyingColumnValues, this.rowIdentifyingColumnSignatures, Tuple.Create)) {
                // Null becomes the literal NULL instead of a typed constant, because the formatter
                // visitor needs a value.
                condition.Append(keyValueDescription.Item1 == null ? "NULL" : keyValueDescription.Item2.DataType.Accept(new FormatConstantVisitor(keyValueDescription.Item1)));
                condition.Append(", ");
            }

            condition.Append(OriginalValue == null ? "NULL" : Column.DataType.Accept(new FormatConstantVisitor(OriginalValue)));
            condition.Append(" })");
            return condition.ToString();
        }
    }
}
