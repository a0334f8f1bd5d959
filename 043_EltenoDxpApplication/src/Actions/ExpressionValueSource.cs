using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Expressions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Implements the <see cref="ValueSource"/> for Expression selector.
	/// </summary>
	[PersistenceVersion(56)]
	[PersistenceCompatibilityTypeAdded(56)]
	[Serializable]
	internal sealed class ExpressionValueSource : ValueSource
	{
		#region Properties

		/// <summary>
		/// Contains the names of all properties in this class.
		/// </summary>
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			/// <summary>
			/// See <see cref="Impl"/>
			/// </summary>
			public static readonly PropertyName Impl = CreatePropertyName(nameof(Impl));

			/// <summary>
			/// See <see cref="InputType"/>.
			/// </summary>
			public static readonly PropertyName InputType = CreatePropertyName(nameof(InputType));
		}

		private readonly UndoableProperty<DataFunctionInputExpressionImpl> impl;
		private readonly UndoableProperty<DataFunctionInputType> inputType;

		#endregion

		#region Ctor

		private ExpressionValueSource(DataFunctionInputType inputType, DataFunctionInputExpressionImpl impl)
		{
			CreateProperty(PropertyNames.Impl, out this.impl, impl);
			CreateProperty(PropertyNames.InputType, out this.inputType, inputType);
		}

		private static DataFunctionInputExpressionImpl CreateImpl(string expression, Data.DataTable dataTable, Data.DataSelection[] selections = null)
		{
			// Every instance built here has active filtering off and a null selection argument
			// becomes an empty array, so Selections never returns null for these objects.
			return new DataFunctionInputExpressionImpl(expression, string.Empty, false, 0, false, selections ?? Array.Empty<Data.DataSelection>(), dataTable);
		}

		private ExpressionValueSource(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeProperty(info, context, PropertyNames.Impl, out impl);
			DeserializeProperty(info, context, PropertyNames.InputType, out inputType);
		}
		#endregion

		#region Fields

		private DataFunctionInputExpressionImpl Impl
		{
			get
			{
				return impl.Value;
			}
		}

		internal DataFunctionInputType InputType
		{
			get
			{
				return this.inputType.Value;
			}
		}

		/// <summary>
		/// Gets a value containing the expression.
		/// </summary>
		public string Expression
		{
			get
			{
				// Null is mapped to an empty string so IsUndefined and the empty checks treat a
				// missing expression like an empty one.
				return Impl.Expression ?? string.Empty;
			}
		}

		/// <summary>
		/// Gets a value containing the data table reference.
		/// </summary>
		public Data.DataTable DataTableReference
		{
			get
			{
				return Impl.TableReference;
			}
		}


		/// <summary>
		/// Gets a value containing the selection(s).
		/// </summary>
		public IList<Elteno.Dxp.Data.DataSelection> Selections
		{
			get
			{
				return Impl.Selections;
			}
		}

		/// <summary>
		/// Gets a value indicating whether to use active filtering.
		/// </summary>
		public bool IncludeActiveFiltering
		{
			get
			{
				return Impl.IncludeActiveFiltering;
			}
		}

		#endregion
		/// <summary>
		/// Fills in the <paramref name="info"/> with the data necessary to serialize the object.
		/// </summary>
		/// <param name="info">A <see cref="SerializationInfo"/> that holds the serialized data.</param>
		/// <param name="context">A <see cref="StreamingContext"/> that contains the context for the serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeProperty(info, context, this.impl);
			SerializeProperty(info, context, this.inputType);
		}

		/// <summary>
		/// Creates a signable version, without importable settings, of the current ValueSource.
		/// </summary>
		/// <returns></returns>
		public override SignableValueSource CreateSignable()
		{
			// The signable copy is built from the current Impl and input type and carries no
			// importable settings.
			return new SignableExpressionValueSource(impl.Value.CreateSignable(), InputType);
		}

		/// <summary>
		/// Verifies that the specified selections are valid.
		/// </summary>
		/// <param name="removedSelections">A list in which removed selections are to be recorded (may be null).</param>
		public override void VerifySelections(List<string> removedSelections)
		{
			// Let's not remove any selections based on the expression having an error or missing selections.
			Impl.VerifySelections(removedSelections);
		}

		/// <summary>
		/// Gets value of the value source.
		/// Returns false in case evaluation result is an error.
		/// </summary>
		/// <param name="actionUserInputs">The user inputs to the action.</param>
		/// <param name="value">contains the result of the expression evaluation when there is a valid result</param>
		/// <param name="userMessage">contains the cause of why evaluation was not possible if applicable, otherwise will be null</param>
		public override bool TryGetValue(ActionUserInputs actionUserInputs, out object value, out string userMessage)
		{
			DataValue dataValue;
			// The missing-selection flag is discarded here; callers of TryGetValue only see the
			// message.
			if (!this.TryGetDataValue(out dataValue, out userMessage, out _))
			{
				value = null;
				return false;
			}

			if (dataValue.HasValidValue)
			{
				value = dataValue.ValidValue;
				userMessage = null;
				return true;
			}
			value = null;
			// Reached when evaluation succeeded but produced an invalid value, which TryGetValue
			// treats as a failure even though TryGetDataValue did not.
			userMessage = Resources.ExpressionValueSource_ExpressionHasNoValue;
			return false;
		}

		/// <summary>
		/// Determines if the valueSource has a valid configuration, i.e. the expression is valid.
		/// </summary>
		/// <returns>whether the value source configuration is valid</returns>
		public override bool HasValidConfiguration()
		{
			return this.Validate().IsValid;
		}

		private static IEnumerable<Data.DataType> ToDataTypes(PrimitiveParameterType parameterType)
		{
			switch (parameterType)
			{
				case PrimitiveParameterType.String:
					yield return Data.DataType.String;
					break;
				case PrimitiveParameterType.Number:
					foreach (var dataType in Data.DataType.AvailableDataTypes.Where(dt => dt.IsNumeric))
					{
						yield return dataType;
					}
					break;
				case PrimitiveParameterType.Integer:
					foreach (var dataType in Data.DataType.AvailableDataTypes.Where(dt => dt.IsInteger))
					{
						yield return dataType;
					}
					break;
				case PrimitiveParameterType.Boolean:
					yield return Data.DataType.Boolean;
					break;
				default:
					// Any parameter type outside the four handled ones throws when the sequence is
					// enumerated, not when this method is called, because it is an iterator.
					throw new ArgumentOutOfRangeException($"Attempt to get value from input with unsupported parameter type: {parameterType}");
			}
		}

		private bool TryGetDataValue(out DataValue dataValue, out string errorMessage, out bool hasMissingSelection)
		{
			var valueInput = Context.GetAncestor<ValueInput>();
			// The accepted data types follow the parameter type of the enclosing ValueInput, so an
			// expression whose result type does not fit is reported as invalid rather than
			// converted here.
			var parameter = new InputParameter("expr", "Expression", Data.DataFunctions.ParameterType.Value, string.Empty, false, null, ToDataTypes(valueInput.ParameterType));

			// The reader is disposed by the using block even when the status is invalid, so every
			// exit path below releases it.
			var status = Impl.GetInput(parameter, false, DataFunctionInput.GetExecutionStatus, true, true, out var reader);
			using (reader)
			{
				if (!status.IsValid)
				{
					dataValue = null;
					errorMessage = status.UserMessage;
					hasMissingSelection = status.MissingSelectionsCount != 0;
					return false;
				}
				// Only the first column and the first row are read; the expression is expected to
				// yield a single value, and any further rows are ignored.
				var cursor = reader.Columns[0].Cursor;
				// No row at all is reported as an error with the "no value" message, not as an
				// invalid value, and it never counts as a missing selection.
				if (!reader.MoveNext())
				{
					dataValue = null;
					hasMissingSelection = false;
					errorMessage = Resources.ExpressionValueSource_ExpressionHasNoValue;
					return false;
				}

				// A row whose value is invalid still succeeds: it returns an empty value typed as
				// the first accepted data type, so callers must check HasValidValue themselves.
				if (!cursor.IsCurrentValueValid)
				{
					// For Number and Integer this is the first matching entry of
					// AvailableDataTypes, so the type chosen depends on that list's order.
					dataValue = DataValue.Create(ToDataTypes(valueInput.ParameterType).First());
					errorMessage = null;
					hasMissingSelection = false;
					return true;
				}

				dataValue = cursor.CurrentDataValue;
				errorMessage = null;
				hasMissingSelection = false;
				return true;
			}
		}

		private ExecutionStatus Validate()
		{
			var valueInput = Context.GetAncestor<ValueInput>();
			var parameter = new InputParameter("expr", "Expression", Data.DataFunctions.ParameterType.Value, string.Empty, false, null, ToDataTypes(valueInput.ParameterType));

			//  It is not necessary to materialize the data - only validate the expression, which is really fast.
			//	If the validation is anyway costly, there's no need to perform extensive validation because we will
			//	perform similar validation anyway if the function is executed.
			return Impl.Validate(parameter, false, DataFunctionInput.GetExecutionStatus, Context.GetService<Data.DataManager>(), true);
		}

		/// <summary>
		/// Populates a <see cref="DataFunctionInputStateBundle"/> with all the relevant input state data.
		/// </summary>
		/// <param name="bundle">The state bundle to populate.</param>
		public override void PopulateInputState(DataFunctionInputStateBundle bundle)
		{
			bundle.SetInputType(this.InputType);
			bundle.SetDataTable(Impl.TableReference);

			// Property mode only validates when the expression is a plain document property
			// reference; any other non-empty expression is flagged as a property that cannot be
			// found.
			if (this.InputType == DataFunctionInputType.DocumentProperty)
			{
				if (DataFunctionInput.TryGetSimpleDocumentPropertyName(Context.GetService<Data.DataManager>(), this.Expression, out var propertyName))
				{
					var dataPropertyContainer = Context.GetService<IDocumentPropertiesProvider>().DataPropertyContainer;
					string propertyNameValue = Resources.ExpressionValueSource_FormattedPreview_Property.Printf(propertyName);
					bundle.SetProperty(dataPropertyContainer, propertyName, propertyNameValue, Context);

					var status = this.Validate();
					if (!status.IsValid)
					{
						// Returning here leaves the property already set on the bundle together
						// with the error.
						bundle.SetError(status.UserMessage, status.MissingSelectionsCount != 0);
						return;
					}
				}
				else
				{
					// An empty expression in Property mode sets neither a property nor an error,
					// so an unconfigured input is not shown as broken.
					if (!string.IsNullOrEmpty(Expression))
					{
						bundle.SetPropertNotFound();
					}
				}
			}
			else
			{
				bundle.SetExpression(Expression);
				if (this.InputType == DataFunctionInputType.Expression)
				{
					// Expression mode validates without evaluating, and the status is handed to
					// SetLimiting even when invalid; the error is added only when there is a
					// non-empty expression.
					var status = this.Validate();
					bundle.SetLimiting(false, Impl.Selections, status);
					if (!status.IsValid && !string.IsNullOrEmpty(Expression))
					{
						bundle.SetError(status.UserMessage, status.MissingSelectionsCount != 0);
					}

					return;
				}

				if (this.TryGetDataValue(out var dataValue, out var errorMessage, out bool hasMissingSelection))
				{
					if (dataValue.HasValidValue)
					{
						bundle.SetValidValue(dataValue);
					}
					else
					{
						bundle.SetInvalidValue(dataValue.DataType);
					}
				}
				else
				{
					bundle.SetError(errorMessage, hasMissingSelection);
				}
			}
		}

		/// <summary>
		/// Sets which type of input this value source shall represent.
		/// </summary>
		/// <param name="inputType">The type of input.</param>
		public override void SetInputType(DataFunctionInputType inputType)
		{
			this.inputType.Value = inputType;
			// Switching to Value mode keeps the expression only if it already parses as a literal
			// value; otherwise it is cleared, and SetValue assigns the input type Value again.
			if (inputType == DataFunctionInputType.Value)
			{
				if (!DataFunctionInput.TryGetValue(Context.GetService<Data.DataManager>(), Expression, out DataValue _))
				{
					SetValue(string.Empty);
				}
				return;
			}

			// Switching to Property mode clears the expression and table unless it is a plain
			// document property reference. Selections are cleared too, since CreateImpl is called
			// without any.
			if (inputType == DataFunctionInputType.DocumentProperty && !DataFunctionInput.TryGetSimpleDocumentPropertyName(Context.GetService<Data.DataManager>(), this.Expression, out _))
			{
				impl.Value = CreateImpl(string.Empty, null);
			}
		}

		/// <summary>
		/// Query function to check if a particular <see cref="DataFunctionInputType"/> is supported.
		/// </summary>
		/// <param name="inputType">The <see cref="DataFunctionInputType"/> type to check.</param>
		/// <returns>True if the <see cref="DataFunctionInputType"/> is supported, otherwise false.</returns>
		public override bool SupportsInputType(DataFunctionInputType inputType)
		{
			switch (inputType)
			{
				case DataFunctionInputType.Expression:
				case DataFunctionInputType.Value:
				case DataFunctionInputType.DocumentProperty:
					return true;
			}

			return false;
		}

		/// <summary>
		/// Tries to get a short expression that can be shown to the user.
		/// </summary>
		/// <param name="typeHandler">The type handler.</param>
		/// <param name="formattedPreview">contains the short preview</param>
		/// <param name="errorMessage">contains an error message, or empty string if not applicable</param>
		/// <returns>wether or not a previes could be created, if true, formattedPreview will contain the short preview.</returns>
		public override bool TryGetFormattedPreview(TypeHandler typeHandler, out string formattedPreview, out string errorMessage)
		{
			formattedPreview = null;
			errorMessage = null;

			// An empty expression gives no preview and no error message.
			if (string.IsNullOrEmpty(Expression))
			{
				return false;
			}

			if (this.InputType == DataFunctionInputType.Expression)
			{
				formattedPreview = Localization.Format(Resources.ExpressionValueSource_FormattedPreview_Expression, Expression);
				// The preview is returned even when evaluation fails; errorMessage then holds the
				// reason alongside it.
				this.TryGetDataValue(out _, out errorMessage, out _);
				return true;
			}
			if (this.InputType == DataFunctionInputType.DocumentProperty
				&& DataFunctionInput.TryGetSimpleDocumentPropertyName(Context.GetService<Data.DataManager>(), this.Expression, out var propertyName))
			{
				formattedPreview = Localization.Format(Resources.ExpressionValueSource_FormattedPreview_Property, propertyName);
				this.TryGetDataValue(out _, out errorMessage, out _);
				return true;
			}

			// When evaluation or type validation fails, this still returns true with a null
			// preview and errorMessage set, so callers must check the preview rather than only the
			// result.
			if (this.TryGetDataValue(out var dataValue, out errorMessage, out _))
			{
				if (!dataValue.HasValidValue)
				{
					errorMessage = Resources.ExpressionValueSource_ExpressionHasNoValue;
				}
				else if (typeHandler.ValidateValue(dataValue.ValidValue, out errorMessage))
				{
					formattedPreview = Localization.Format(Resources.ExpressionValueSource_FormattedPreview_Value, dataValue.DataType.Formatter.Format(dataValue.ValidValue));
				}
			}

			return true;
		}

		/// <summary>
		/// Tries to get the <see cref="ColumnOrigin"/> used by this <see cref="ValueSource"/>. If the information
		/// flow verification fails an error is filled in
		/// </summary>
		/// <param name="columnOrigin">When implemented in a derived class this is the the column origin of this value source.</param>
		/// <param name="error">
		/// If the information flow verification fails, the reason is filled in.
		/// See <see cref="InformationFlowVerificationError"/>
		/// </param>
		/// <returns>True if locating the Column origin was successful, otherwise false.</returns>
		public override bool TryGetColumnOrigin(out ColumnOrigin columnOrigin, out InformationFlowVerificationError error)
		{
			return Impl.TryGetColumnOrigin(out columnOrigin, out error);
		}

		/// <summary>
		/// Returns true if this is an undefined expression value input.
		/// </summary>
		public override bool IsUndefined()
		{
			// This compares against the normalized Expression, so a null expression inside Impl
			// also counts as undefined.
			return Expression == string.Empty;
		}

		/// <summary>
		/// Returns a deep copy of this object.
		/// </summary>
		/// <returns>A copy of this instance.</returns>
		public override ValueSource Clone()
		{
			// The selections are copied into a new array so the clone does not share the list; the
			// filtering and other settings are reset to the CreateImpl defaults.
			var impl = CreateImpl(Impl.Expression ?? string.Empty, this.Impl.TableReference, this.Impl.Selections.ToArray());
			return new ExpressionValueSource(this.InputType, impl);
		}

		/// <summary>
		/// Gets a value indicating whether this ValueSource performs a computation.
		/// </summary>
		public override bool PerformsComputation
		{
			get
			{
				// Only Expression inputs count as computations; Value and DocumentProperty inputs resolve to
				// a single value or setting.
				return this.InputType == DataFunctionInputType.Expression;
			}
		}

		/// <summary>
		/// Sets the query and its other properties.
		/// </summary>
		/// <param name="expression">query or value depending on parameter type of the input.</param>
		/// <param name="dataTable"><see cref="Data.DataTable"/> containing the data</param>
		/// <param name="selections">the selections that should be used in the query.</param>
		public void SetExpression(string expression, Data.DataTable dataTable, Data.DataSelection[] selections = null)
		{
			this.impl.Value = CreateImpl(expression, dataTable, selections);
		}

		/// <summary>
		/// Sets the value, the mode will change to Value. Used when a query has been imported and the query has been "trusted" to be void.
		/// </summary>
		/// <param name="expression">query or value depending on parameter type of the input.</param>
		public void SetValue(string expression)
		{
			// Values and document properties never keep a data table or selections.
			impl.Value = CreateImpl(expression, null);
			inputType.Value = DataFunctionInputType.Value;
		}

		/// <summary>
		/// Sets the document property
		/// </summary>
		/// <param name="propertyName">The name of the document property.</param>
		public void SetDocumentProperty(string propertyName)
		{
			var qualifiedExpression = ExpressionUtilities.CreateQualifiedDocumentPropertyExpressionWithoutPreprocessor(propertyName);
			impl.Value = CreateImpl(qualifiedExpression, null);
			inputType.Value = DataFunctionInputType.DocumentProperty;
		}
		/// <summary>
		/// Create a new ExpressionValueSource with an empty expression
		/// </summary>
		/// <returns></returns>
		public static ExpressionValueSource Create(DataFunctionInputType inputType)
		{
			return new ExpressionValueSource(inputType, CreateImpl(string.Empty, null));
		}
	}
}
