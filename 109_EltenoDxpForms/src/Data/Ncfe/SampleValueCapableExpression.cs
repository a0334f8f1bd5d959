using System;
using System.Collections.Generic;
using System.Windows.Forms;

using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions.Executors;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Data.Expressions.Preprocessing;
using Elteno.Dxp.Data.Expressions.SyntaxTree;
using static Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck;
using Elteno.Dxp.Data.Exceptions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Framework.License;
using Elteno.Dxp.Forms.Properties;
using Elteno.Dxp.Internal.Utilities;
using TypecheckContext = Elteno.Dxp.Data.Expressions.QualifiedTypeCheckContext;
using Elteno.Dxp.Data.Cursors;
using Elteno.Dxp.Data.Expressions.SyntaxTree.Typechecked;
using Elteno.Dxp.Data.Transformations;
using Elteno.Dxp.Internal;
using Settings = Elteno.Dxp.Data.Expressions.Visitors.Parsed.TypeCheck.Settings;

namespace Elteno.Dxp.Forms.Data.Ncfe
{
	/// <summary>
	/// All calculate columns that provide their expressions with sample value calculation via the <see cref="ShowDialog"/> method must
	/// derive from SampleValueCapableExpression.
	/// </summary>
	/// <remarks>
	/// <para>
	/// The underlying model is the <see cref="Elteno.Dxp.Data.Expressions.ColumnExpressionParsed"/> stored in the Expression property.
	/// </para> 
	/// Concrete classes must also implement <see cref="ExpressionBase.GetTypedResultValue"/> and <see cref="ExpressionBase.CreateTransformation"/>.
	/// </remarks>
	[DoNotUseOutsideAssembly]
	abstract class SampleValueCapableExpression : ExpressionBase
	{
		private readonly LicenseManager licenseManager;
		private readonly bool doNotUseMainTableNameInTypecheckUserMessages;
		
		private ExpressionControl columnFromExpressionControl;

		/// <summary>
		/// Specifies if column names that are missing as exact match should be replaced with a differently capitalized matching column name
		/// </summary>
		/// <remarks>
		/// <para>
		/// Use true for all <see cref="SampleValueCapableExpression"/>s when invoking the calculation from the GUI, since in all those
		/// situations the user is promted if we are going to recapitalize their column name(s).
		/// Use false when invoking the calculation from API based methods (e.g. <see cref="NcfeColumnNotifier"/>, 
		/// <see cref="FormulaForNcfeColumnNotifier"/> or similar) where there is no dialog in place, and the expression will
		/// fail to invoke if the capitalization is changed automatically without user interaction. In those cases it is the responsibility
		/// of the API consumer to ensure the capitalization is correct.
		/// </para>
		/// </remarks>
		public abstract bool AttemptToAdaptCaseSensitivity { get; }

		/// <summary>
		/// Constructs a new <see cref="SampleValueCapableExpression"/>.
		/// </summary>
		protected SampleValueCapableExpression(IDataTable sourceTable, bool allowChangeDataTable, string resultNameLabel, LicenseManager licenseManager, bool doNotUseMainTableNameInTypecheckUserMessages) : base(sourceTable, allowChangeDataTable, resultNameLabel)
		{
			this.licenseManager = licenseManager;
			this.doNotUseMainTableNameInTypecheckUserMessages = doNotUseMainTableNameInTypecheckUserMessages;
		}

		/// <summary>
		/// Calculate the sample data value for a specified calculated column with an expression.
		/// </summary>
		/// <param name="sourceTable">The <see cref="IDataTable"/> that the new column will be added to.</param>
		/// <param name="expression">The expression for the column.</param>
		/// <param name="allowsPreProcessorSyntax">If the expression is a column from expression that allows preprocessor entity syntax.</param>
		/// <param name="formatter">The formatter to use for the new calculated column.</param>
		internal static DataValue CalculateSampleValue(IDataTable sourceTable, string expression, bool allowsPreProcessorSyntax, bool doNotUseMainTableNameInTypecheckUserMessages, out IDataFormatter formatter)
		{
			// Parsing fails with an exception rather than returning an invalid expression, so a
			// malformed formula never reaches the sample calculation.
			ColumnExpressionParsed parsedExpression = ExpressionParser.ParseColumnExpressionWithException(expression, sourceTable);

			// No license manager is passed here, so licenses are not validated when the sample is
			// calculated through this entry point.
			return CalculateSampleValue(sourceTable, parsedExpression, allowsPreProcessorSyntax, null, doNotUseMainTableNameInTypecheckUserMessages, out formatter);
		}

		static DataValue CalculateSampleValue(IDataTable sourceTable, ColumnExpressionParsed exp, bool allowsPreProcessorSyntax, LicenseManager licenseManager, bool doNotUseMainTableNameInTypecheckUserMessages, out IDataFormatter formatter)
		{
			// Preprocessor entities are rejected before typechecking so the user sees the
			// unsupported-syntax message instead of a less specific typecheck error.
			if (!allowsPreProcessorSyntax && exp.IsPreprocessorEntitiesUsed)
			{
				throw ExceptionHelper.SetUserMessage(new ExpressionParseException("Preprocessor syntax is not allowed"),
					Elteno.Dxp.Data.Properties.Resources.PreprocessorSyntaxIsNotSupported, true);
			}
			exp.ValidateNoPlotExpressionParts();

			DataTable dt = sourceTable as DataTable;
			Settings typecheckSettings = new Settings(true, false, false, doNotUseMainTableNameInTypecheckUserMessages);
			// External tables are only typechecked, never evaluated, so the sample is an empty
			// value of the result type and no preview rows are read.
			if (dt != null && dt.IsExternal)
			{
				TypecheckContext context = new TypecheckContext(dt, null);
				// Names are qualified with the source table name before typechecking, and the same
				// name is passed to the typechecker, so unqualified column references resolve
				// against this table.
				exp = exp.QualifyNames(sourceTable.Name);
				var result = exp.CreateTypecheckedExpression(context, sourceTable.Name, typecheckSettings);
				if (licenseManager != null)
				{
					result.ValidateLicenses(licenseManager);
				}
				DataType dataType = result.ReturnType.DataType;
				formatter = dataType.Formatter;
				return DataValue.Create(dataType);
			}

			// The preview table is limited to 100 rows and is disposed when the method returns, so
			// any cursor built from its context must be used up inside this block.
			using (PreviewTable pt = sourceTable.CreatePreviewTable(100))
			{
				DataRowCursorBuilder builder = new DataRowCursorBuilder(pt.Context);
				exp = exp.QualifyNames(sourceTable.Name);
				var result = exp.CreateTypecheckedExpression(pt.Context.TypeCheckContext, sourceTable.Name, typecheckSettings);
				if (licenseManager != null)
				{
					result.ValidateLicenses(licenseManager);
				}
				DataType dataType = result.ReturnType.DataType;
				formatter = dataType.Formatter;
				// A real value is computed only when the expression refers to no other tables or
				// axis hierarchies and has no OVER method; otherwise only the result type is
				// reported, with an empty value.
				if (exp.DataTableAndAxisHierarchyNames.Count == 0 && !exp.HasOverMethod)
				{
					// Caps the scan at the first 100 rows, matching the preview table size.
					builder.WhereFirstN(100);
					// ReSharper disable once AccessToDisposedClosure
					return dataType.Accept(new SampleCalculator(builder, exp, dataType, result.TypecheckedSyntaxTree.ColumnOrigin));
				}
				return DataValue.Create(dataType);
			}
		}

		internal override string GetSuggestedNewColumnName()
		{
			// The suggested name is the pretty-printed formula, but only for a valid formula that
			// uses no preprocessor entities; otherwise the base suggestion is used.
			ColumnExpressionParsed expression = ColumnExpressionParsed.Create(Expression, CreatePreprocessorContext());
			if (expression.IsValid && !expression.IsPreprocessorEntitiesUsed)
			{
				return expression.PrettyPrint(PrettyPrintContext.Invariant).Trim();
			}
			return base.GetSuggestedNewColumnName();
		}

		/// <summary>
		/// Visits the result data type so the cursor can be created with the matching CLR type T,
		/// then returns the first valid value found in the scanned rows.
		/// </summary>
		private sealed class SampleCalculator : DataTypeVisitorAdapter<DataValue>
		{
			private readonly DataRowCursorBuilder builder;
			private readonly ColumnExpressionParsed exp;
			private readonly DataType dataType;
			private readonly ColumnOrigin origin;

			public SampleCalculator(DataRowCursorBuilder builder, ColumnExpressionParsed exp, DataType dataType, ColumnOrigin origin)
			{
				this.builder = builder;
				this.exp = exp;
				this.dataType = dataType;
				this.origin = origin;
			}

			protected override DataValue Visit<T>(DataType dataType)
			{
				ExpressionCursor<T> cursor = builder.Create<T>(exp, origin);

				// Rows whose value is invalid are skipped, so a leading run of invalid rows does
				// not hide a later valid sample. If no row is valid, an empty value of the result
				// type is returned.
				foreach (var _ in builder.Build())
				{
					if (cursor.IsCurrentValueValid)
					{
						return DataValue.Create(dataType, cursor.CurrentValue);
					}
				}
				return DataValue.Create(this.dataType);
			}
		}

		protected override void OnExpressionChanged()
		{
			base.OnExpressionChanged();
			UpdateExpressionControlWithSampleValue();
		}

		private void UpdateExpressionControlWithSampleValue()
		{
			// Sample values are pushed only while a control is attached and its window handle
			// exists, because the result is delivered through Control.Invoke.
			if (columnFromExpressionControl != null && columnFromExpressionControl.IsHandleCreated)
			{
				UpdatingSample(SourceTable);
			}
		}

		protected void UpdatingSample(IDataTable sourceTable)
		{
			try
			{
				// In case an expression control isn't shown this code may create notifications so 
				// let's make sure it does not add notifications from this thread.
				NotificationService.EnabledThreadLocalNotifications();

				string expression = Expression;
				bool allowsPreProcessorSyntax = AllowsPreProcessorSyntax;
                DataTable dt = sourceTable as DataTable;

				ExpressionSample sample;
				try
				{
					// When preprocessor syntax is not allowed, an empty context is used so that
					// entities are detected and reported instead of being expanded.
					PreprocessorContext context = allowsPreProcessorSyntax ?
						CreatePreprocessorContext() :
						PreprocessorContext.Empty;
					ColumnExpressionParsed parsedExpression = ColumnExpressionParsed.Create(expression, context);

					if (!allowsPreProcessorSyntax && parsedExpression.IsPreprocessorEntitiesUsed)
					{
						sample = new ExpressionSample(Resources.ColumnExpressionSampleValueInvalid, DataType.Undefined,
							Elteno.Dxp.Data.Properties.Resources.PreprocessorSyntaxIsNotSupported, null);
					}
					else if (!parsedExpression.IsValid)
					{
						sample = new ExpressionSample(parsedExpression.ParseException);
					}
					else if (dt != null && !dt.Capabilites.SupportsAggregationsInCalculatedColumns && parsedExpression
						.QualifyNames(dt.Name)
						.ContainsAggregationMethod(new TypecheckContext(dt, null), dt.Name))
					{
						sample = new ExpressionSample(Resources.ColumnExpressionSampleValueInvalid, DataType.Undefined,
							Resources.CalculatedColumn_NoAggregationMethods, null);
					}
					else
					{
						LicenseManager licenseManager = null;
						// Case fixing and license validation are tied together: licenses are
						// validated only on the GUI path, where column names may be recapitalized.
						if (AttemptToAdaptCaseSensitivity)
						{
							parsedExpression = parsedExpression.FixCaseSensitivity(sourceTable);
							licenseManager = this.licenseManager;
						}

						try
						{
							DataValue sampleDataValue = CalculateSampleValue(sourceTable, parsedExpression, AllowsPreProcessorSyntax, licenseManager, doNotUseMainTableNameInTypecheckUserMessages, out IDataFormatter formatter);

							sample = new ExpressionSample(sampleDataValue.HasValidValue ? sampleDataValue.ValidValue : null, sampleDataValue.DataType, formatter);
						}
						catch (ImportException ie)
						{
							// The inner exception is rethrown so the outer ImportException handler
							// reports the underlying cause, which is also an ImportException,
							// ExpressionException, ArgumentException or InvalidOperationException.
							if (ie.InnerException != null)
							{
								throw ie.InnerException;
							}
							throw;
						}
						catch (System.Reflection.TargetInvocationException exception)
						{
							// Reflection wrappers are stripped so the handlers below can catch the
							// actual exception type.
							throw ExceptionHelper.Unwrap(exception);
						}
					}
				}
				catch (ImportException ie)
				{
					sample = new ExpressionSample(ie);
				}
				catch (ExpressionException ee)
				{
					sample = new ExpressionSample(ee);
				}
				catch (ArgumentException ae)
				{
					sample = new ExpressionSample(ae);
				}
				catch (InvalidOperationException ioe)
				{
					sample = new ExpressionSample(ioe);
				}
				
				IList<Notification> notifications = NotificationService.GetThreadLocalNotifications();
				// A notification raised during evaluation replaces whatever sample was computed,
				// and only the first one is shown.
				if (notifications.Count > 0)
				{
					Notification notification = notifications[0];
					string errorMessageToDisplay = notification.HasSummary ? notification.Summary : notification.Title;
					// Details are appended only for data function execution errors, separated from
					// the summary by a blank line.
					if (notification.Message is DataFunctionExecutionError && notification.HasDetails)
					{
						errorMessageToDisplay = errorMessageToDisplay + Environment.NewLine + Environment.NewLine + notification.Details;
					}
					sample = new ExpressionSample(Resources.ColumnExpressionSampleValueInvalid, DataType.Undefined, errorMessageToDisplay, null);
				}

				// Invoke marshals to the control's UI thread and blocks until the control has
				// received the sample.
				columnFromExpressionControl.Invoke(new NotifySampleValueChanged(columnFromExpressionControl.SampleValueChanged), sample, IsPreprocessorEntitiesUsed());
			}
			finally
			{
				NotificationService.DisableThreadLocalNotifications();
			}
		}

		/// <summary>
		/// Shows the expression dialog.
		/// </summary>
		/// <param name="dataManager">The <see cref="DataManager"/>.</param>
		/// <param name="parent">The owner <see cref="Control"/>.</param>
		public bool ShowDialog(DataManager dataManager, Control parent)
		{
			using (ExpressionDialog expressionDialog = new ExpressionDialog(
				EditMode ? Resources.NcfeEditCaption : Resources.NcfeCreateCaption, this as ExpressionBase, dataManager))
			{
				// Init must run before the dialog is shown and Finish after it closes, so the
				// control reference is set only while the dialog is open.
				Init(expressionDialog.ExpressionControl);
				DialogResult dialogResult = expressionDialog.ShowDialog(parent);
				Finish(dialogResult);

				return dialogResult == DialogResult.OK;
			}
		}

		/// <summary>
		/// Initializes the expression dialog. Must be called prior to ShowDialog.
		/// </summary>
		/// <param name="expressionControl">The <see cref="ExpressionControl"/>.</param>
		public void Init(ExpressionControl expressionControl)
		{
			PreShowDialog();
			columnFromExpressionControl = expressionControl;

			if (EditMode)
			{
				// Only in edit mode does an existing expression get its sample computed on open; a
				// new expression waits for its first change.
				UpdateExpressionControlWithSampleValue();
			}
		}

		/// <summary>
		/// Finishes the expression dialog. Must be called after ShowDialog.
		/// </summary>
		/// <param name="dialogResult">The <see cref="DialogResult"/> for the ShowDialog.</param>
		public void Finish(DialogResult dialogResult)
		{
			// The control is cleared before PostShowDialog, so Formatter returns null from then
			// on.
			columnFromExpressionControl = null;
			PostShowDialog(dialogResult);
		}

		/// <summary>
		/// Called before the dialog (with <see cref="ExpressionControl"/>) is shown.
		/// </summary>
		protected virtual void PreShowDialog()
		{
		}

		/// <summary>
		/// Called after the dialog (with <see cref="ExpressionControl"/>) has been shown.
		/// </summary>
		/// <param name="dialogResult">The <see cref="DialogResult"/> for the ShowDialog.</param>
		protected virtual void PostShowDialog(DialogResult dialogResult)
		{
		}

		/// <summary>
		/// Gets the user specified formatter.
		/// </summary>
		/// <returns>The user specified formatter, or null, if the formatter should not me set explicitly.</returns>
		protected IDataFormatter Formatter
		{
			get
			{
				// A null result means no formatter was chosen explicitly, either because no dialog
				// is attached or because the user left the formatter unset.
				if (columnFromExpressionControl == null || !columnFromExpressionControl.HasExplicitlySetFormatter)
				{
					return null;
				}
				return columnFromExpressionControl.Formatter;
			}
		}
	}
}
