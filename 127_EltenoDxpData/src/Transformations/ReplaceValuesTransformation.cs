using System;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Data.AsyncImport;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Persistence;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.Persistence;
using Session = Elteno.Dxp.Data.Cxx.CxxSession;

using SR = Elteno.Dxp.Data.Properties.Resources;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Data.Import;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Data.Computations;
using System.Globalization;

using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Internal.Utilities;


namespace Elteno.Dxp.Data.Transformations
{
	/// <summary>
	/// A data transformation for replacing a value with another value.
	/// </summary>
	[Serializable]
	[PersistenceVersion(29, 0)]
    [PersistenceCompatibilityTypeAdded(29, 0)]
    [PersistanceCompatibilityDocumentIndependent]
	[ApiVersion("7.10.0")]
	public sealed class ReplaceValuesTransformation : ReplaceValuesBaseTransformation
	{
		/// <summary>
		/// Parameterless constructor for internal creation; the column and values are set later,
		/// for example through Replace.
		/// </summary>
		internal ReplaceValuesTransformation()
		{ }

		/// <summary>
		/// Creates a new instance of ReplaceValuesTransformation.
		/// </summary>
		/// <param name="column">The column to change.</param>
		/// <param name="originalValue">The original value. For doubles NaN can be used to specify the special
		/// value "Not a Number". For a null value the quoted string expression "null" can be used if this does not conflict with the column data type or null can be passed directly.</param>
		/// <param name="newValue">The new value. For doubles NaN can be used to specify the special
		/// value "Not a Number". For a null value the quoted string expression "null" can be used if this does not conflict with the column data type or null can be passed directly.</param>
		[ApiVersion("7.10.0")]
		public ReplaceValuesTransformation(DataColumnSignature column, object originalValue, object newValue)
			: base(column, originalValue, newValue)
		{ }

		/// <summary>
		/// Deserialization constructor; all state is restored by the base class.
		/// </summary>
		private ReplaceValuesTransformation(SerializationInfo info, StreamingContext context): base(info, context) { }
		/// <summary>
		/// Copy constructor used by Clone, so a copy keeps the column and both values.
		/// </summary>
		private ReplaceValuesTransformation(ReplaceValuesTransformation other): base(other) { }

		internal override string DescriptiveName
		{
			get
			{
				string originalValueFormatted = GetOriginalValueFormatted();
				string newValueFormatted = GetNewValueFormatted();
				string columnName = ChangedColumnName;
				return Localization.Format(SR.ReplaceSpecificValueTransformation_DescriptiveName, Name, columnName, originalValueFormatted, newValueFormatted);
			}
		}

		internal override DataTransformation Clone() => new ReplaceValuesTransformation(this);

		/// <summary>
		/// Sets the new value before the original value and the column, then rebuilds the column
		/// replacements from the input. A null input is passed on as a null expression input.
		/// </summary>
		internal void Replace(object newValue, object originalValue, DataColumnSignature column, CxxViewResult input)
		{
			NewValue = newValue;
			OriginalValue = originalValue;
			Column = column;
			AddColumnReplacements(input != null ? ExpressionTransformationInput.Create(input) : null);
		}

		/// <summary>
		/// Replacing values never adds, drops or reorders rows, so each output row maps to the
		/// input row at the same position.
		/// </summary>
		internal override InputRowMapTo GetRowMapping(ProgressHandler currentSubTree, LoadingView input, Session session,
			    GlobalMethodRegistry globalMethodRegistry, IDataPropertyRegistry propertyRegistry)
		{
			return InputRowMapTo.SameRow;
		}

		/// <summary>
		/// The replaced-value count is added only when the execution info holds it under
		/// NumberOfReplacedValuesKey. A missing info or key leaves just the column and the two
		/// values in the history.
		/// </summary>
		protected override void GenerateDataHistoryCore(DataHistoryBuilder builder)
		{
			builder.AddDetail(Resources.DataTableHistory_ColumnName, ChangedColumnName);
			builder.AddDetail(Resources.DataTableHistory_ReplaceValue_PreviousValue, GetOriginalValueFormatted());
			builder.AddDetail(Resources.DataTableHistory_ReplaceValue_NewValue, GetNewValueFormatted());
			ImmutableList<string> values;
			// Comparing with true makes a null DataExecutionInfo count as not found.
			if (builder.DataExecutionInfo?.AdditionalInformationDictionary.TryGetValue(NumberOfReplacedValuesKey, out values) == true)
			{
				// SpecificValidityCalculation stores a single formatted count, so the first entry
				// is the whole number.
				builder.AddDetail(Resources.DataTableHistory_ReplaceValue_NumberOfReplacedValues, values.First());
			}
		}

		/// <summary>
		/// This transformation always supports a prompt model and so always returns true.
		/// </summary>
		internal override bool TryCreateLoadingViewPromptModel(SnapshotSafeImportContext importContext,
			LoadingView input, CxxViewResult inputMeta, out TransformationPromptModel promptRequest)
		{
			promptRequest = new TransformationPromptModel<ReplaceValuesTransformation>(this,
				CreateLoadingView(input, importContext), importContext, inputMeta);
			return true;
		}

		internal override bool HasSpecificValidityCalculation => true;

		internal override void SpecificValidityCalculation(ExpressionTransformationCombination combination,
			PartialDataLoadReport loadReport, Session session, IDataPropertyRegistry propertyRegistry,
			GlobalMethodRegistry methodRegistry)
		{
			// Without a load report there is nowhere to record the count, so the count is not
			// computed at all.
			if (loadReport == null) return;
			if (!TryCalculateNumberOfReplacedValues(combination, session, propertyRegistry, methodRegistry, out int noOfReplacedValues)) return;
			// The count is stored as text in the current culture, and the history shows that text
			// unchanged.
			loadReport.AddAdditionalInformation(NumberOfReplacedValuesKey, noOfReplacedValues.ToString(CultureInfo.CurrentCulture));
			// A count of zero is still recorded, and a notice is also added so the user sees that
			// nothing matched.
			if (noOfReplacedValues == 0) loadReport.AddNotice(Resources.DataTableHistory_ReplaceValue_TransformationDidNotReplaceAnyValue);
		}

		/// <summary>
		/// A null original value cannot be matched with "in", so it becomes "IS NULL". Any other
		/// value is formatted as a constant of the column's data type, for example [Col] in (5).
		/// </summary>
		internal override string GetCondition(ExpressionTransformationInput input)
		{
			string columnNameEscaped = ExpressionUtilities.EscapeIdentifier(GetColumnName(input, Column));
			return OriginalValue == null
				? Localization.FormatInvariant("{0} IS NULL", columnNameEscaped)
				: Localization.FormatInvariant("{0} in ({1})", columnNameEscaped, Column.DataType.Accept(new FormatConstantVisitor(OriginalValue)));
		}
	}
}
