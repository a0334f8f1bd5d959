/*
 * Holds the settings for a transformation that normalizes a chosen set of columns: the method, an
 * optional baseline column, a percentage, and the expressions that name the result columns. The
 * settings are persisted through a keyed deserialization constructor and GetObjectData. Whether
 * columns are added or replaced is read from the wrapped ExpressionTransformation rather than
 * stored here. When that expression has neither additions nor replacements, ShouldPrompt is true
 * and TryCreateLoadingViewPromptModel wraps this instance in a prompt model.
 * GenerateDataHistoryCore describes the settings, listing the baseline and percentage only when
 * the chosen method uses them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Transformations {
    /// <summary>
    /// Normalizes selected columns using a normalization method
    /// </summary>
    [Serializable]
    [PersistenceVersion(44, 0)]
    [ApiVersion("7.10.0")]
    public sealed class NormalizationTransformation : ExpressionTransformationWrapper {
        /// <summary>
        /// The internal constructor starts this as an empty selection; older persisted data may
        /// instead set it to ColumnSelection.None.
        /// </summary>
        private ColumnSelection selectedColumns;
        private NormalizationMethods normalizationMethod = NormalizationMethods.ScaleBetween0And1;
        private string baseLineColumn = string.Empty;
        /// <summary>
        /// Default of 90; it appears in the data history only when the chosen method needs a
        /// percentage.
        /// </summary>
        private double percentage = 90;
        /// <summary>
        /// The default yields "Normalized " followed by the column-name symbol, so each added
        /// column's name is derived from its source column.
        /// </summary>
        private string addNameExpression = string.Format("Normalized {0}",
			Elteno.Dxp.Data.Transformations.ExpressionTransformation.ColumnNameSymbol);
        /// <summary>
        /// Unlike the add expression, this is a full expression that concatenates the prefix with
        /// the trimmed source column name.
        /// </summary>
        private string replaceNameExpression = string.Format("Concatenate(\"Normalized \", Trim({0}))",
			Elteno.Dxp.Data.Transformations.ExpressionTransformation.ColumnNameSymbol);

		internal NormalizationTransformation() {
            selectedColumns = new ColumnSelection(new List<DataColumnSignature>());
        }

		/// <summary>
		/// Values are read by key, so the read order need not match the write order in
		/// GetObjectData, but the key names must match.
		/// </summary>
		private NormalizationTransformation(SerializationInfo info, StreamingContext context)
			: base(info, context) {
			normalizationMethod = (NormalizationMethods)info.GetValue("normalizationMethod",
				typeof(NormalizationMethods));
			baseLineColumn = (string)info.GetValue("baseLineColumn",
				typeof(string));
			percentage = (double)info.GetValue("percentage",
				typeof(double));
			addNameExpression = (string)info.GetValue("addNameExpression",
				typeof(string));
			replaceNameExpression = (string)info.GetValue("replaceNameExpression",
				typeof(string));
			selectedColumns = (ColumnSelection)info.GetValue("selectedColumns",
				typeof(ColumnSelection));

			// Older versions may have persisted no selection; use "None" then
			if (context.GetPersistedVersion(info, typeof(NormalizationTransformation))
				.IsLessThan(44, 0) && selectedColumns == null) {
				selectedColumns = ColumnSelection.None;
			}
		}

		internal bool IsAddingColumns {
			get {
				// An expression with neither additions nor replacements also counts as adding.
				return ExpressionTransformation.ColumnReplacements.Count == 0;
			}
		}

		internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree,
			LoadingView input, CxxSession session, GlobalMethodRegistry globalMethodRegistry,
			IDataPropertyRegistry propertyRegistry) {
			// Always DifferentRow; none of the inputs are consulted.
			return InputRowMapTo.DifferentRow;
		}

		internal NormalizationMethods NormalizationMethod {
			get { return normalizationMethod; }
			set {
				// The check runs before the assignment, so the field is set only once validation
				// returns.
				Robustness.ValidateEnum("NormalizationMethod", typeof(NormalizationMethods), value);
				normalizationMethod = value;
			}
		}

		internal string BaseLineColumn {
			get { return baseLineColumn; }
			set { baseLineColumn = value; }
		}

		internal double Percentage {
			get { return percentage; }
			set { percentage = value; }
		}

		internal string AddColumnsNameExpression {
			get { return addNameExpression; }
			set { addNameExpression = value; }
		}

		internal string ReplaceColumnsNameExpression {
			get { return replaceNameExpression; }
			set { replaceNameExpression = value; }
		}

		internal override bool ShouldPrompt {
			get {
				// True only while the wrapped expression has nothing configured, which is the
				// state a newly created transformation is in.
				return ExpressionTransformation.ColumnAdditions.Count == 0 &&
					   ExpressionTransformation.ColumnReplacements.Count == 0;
			}
		}

		internal override bool TryCreateLoadingViewPromptModel(
			SnapshotSafeImportContext importContext, LoadingView input,
			CxxViewResult inputMeta, out TransformationPromptModel promptRequest) {
			// The prompt model is built around this instance and a loading view created from the
			// input; the method always reports success.
			promptRequest = new TransformationPromptModel<NormalizationTransformation>
				(this, CreateLoadingView(input, importContext), importContext, inputMeta);
			return true;
		}

		internal ColumnSelection ColumnSelection {
			get {
				return selectedColumns;
			}
			set {
				selectedColumns = value;
			}
		}

	    protected override void GenerateDataHistoryCore(DataHistoryBuilder builder) {
            builder.AddDetail(Data.Properties.Resources.DataTableHistory_ResultBehavior,
                IsAddingColumns ? Data.Properties.Resources.DataTableHistory_AddColumns :
                    Data.Properties.Resources.DataTableHistory_ReplaceColumns);

		    builder.AddNames(Data.Properties.Resources.DataTableHistory_Normalization_SelectedColumns,
		        selectedColumns.DataColumnSignatures);

		    builder.AddDetail(Data.Properties.Resources.DataTableHistory_Normalization_Settings_Method,
		        NormalizationMethodsInfo.NormalizationMethodName(NormalizationMethod));

		    if (NormalizationMethodsInfo.MethodNeedsBaseLine(NormalizationMethod)) {
		        builder.AddDetail(Data.Properties.Resources.DataTableHistory_Normalization_Settings_BaselineColumn,
		            BaseLineColumn);
		    }

		    if (NormalizationMethodsInfo.MethodNeedsPercentage(NormalizationMethod)) {
		        builder.AddDetail(Data.Properties.Resources.DataTableHistory_Normalization_Settings_Percentage,
		            Percentage.ToString(Localization.CurrentCulture));
		    }

	        string columnNames;
	        if (IsAddingColumns) {
                // Adding: an empty expression gives the UseExpression label and any other text
                // gives AddNormalized.
                columnNames = addNameExpression.Length == 0 ? Data.Properties.Resources.DataTableHistory_Normalization_ColumnNames_UseExpression :
	                                                          Data.Properties.Resources.DataTableHistory_Normalization_ColumnNames_AddNormalized;
	        } else {
                // Replacing: an exact match with the column-name symbol means names are kept, so
                // surrounding spaces do not match; with the default Concatenate expression the
                // result is AddNormalized.
                if (ReplaceColumnsNameExpression == Elteno.Dxp.Data.Transformations.ExpressionTransformation.ColumnNameSymbol) {
                    columnNames = Data.Properties.Resources.DataTableHistory_Normalization_ColumnNames_KeepName;
	            } else if (ReplaceColumnsNameExpression.Length == 0) {
                    columnNames = Data.Properties.Resources.DataTableHistory_Normalization_ColumnNames_UseExpression;
	            } else {
                    columnNames = Data.Properties.Resources.DataTableHistory_Normalization_ColumnNames_AddNormalized;
	            }
	        }

	        builder.AddDetail(Data.Properties.Resources.DataTableHistory_Normalization_ColumnNames,
	            columnNames);
	    }

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			// Writes the six fields under the same keys that the deserialization constructor
			// reads.
			base.GetObjectData(info, context);
			info.AddValue("normalizationMethod", normalizationMethod,
				typeof(NormalizationMethods));
			info.AddValue("baseLineColumn", baseLineColumn,
				typeof(ColumnSelection));
			info.AddValue("percentage", percentage,
				typeof(double));
			info.AddValue("selectedColumns", selectedColumns,
				typeof(ColumnSelection));
			info.AddValue("addNameExpression", addNameExpression,
				typeof(string));
			info.AddValue("replaceNameExpression", replaceNameExpression,
				typeof(string));
		}
	}
}
