using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Actions.Dto;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Represents an <see cref="ExternalActionInput">input</see> of
	/// <see cref="PrimitiveParameterType">PrimitiveParameterType.Boolean</see>,
	/// <see cref="PrimitiveParameterType">PrimitiveParameterType.Number</see>, or
	/// <see cref="PrimitiveParameterType">PrimitiveParameterType.String</see> type.
	/// </summary>
	[Serializable]
	[PersistenceVersion(60, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	// Property 'ParameterType' was removed in version 60 when TypeHandler was introduced. (This was not a breaking removal).
	[PersistenceCompatibilityFieldRemoved(60, 0, "ParameterType", typeof(PrimitiveParameterType))]
	[PersistenceCompatibilityFieldAdded(60, 0, "TypeHandler", typeof(TypeHandler))]
	internal sealed class ValueInput : ExternalActionInput
	{
		/// <summary>
		/// The TypeHandler for this value input.
		/// Accessible throughout the derived classes by <see cref="PropertyNames.TypeHandler"/>. 
		/// </summary>
		private readonly TypeHandler typeHandler;

		/// <summary>
		/// The source object for the input.
		/// A value from a <see cref="CollectionValueSource"/>, a specific input of a <see cref="ValueInput"/> or directly from an expression.
		/// Accessible throughout the derived classes by <see cref="PropertyNames.Source"/>. 
		/// </summary>
		private readonly UndoableProperty<ValueSource> source;

		/// <summary>
		/// Form internal use.
		/// </summary>
		/// <param name="name">Name of the input.</param>
		/// <param name="required">Whether the input is required.</param>
		/// <param name="description">The description of the parameter/input.</param>
		/// <param name="typeHandler">The TypeHandler to use for the input. The TypeHandler will handle what values are accepted and the allowed UI options.</param>
		/// <returns>A basic ValueInput with all available options accessible.</returns>
		private ValueInput(string name, bool required, string description, TypeHandler typeHandler)
			: base(name, required, description)
		{
			// The handler is read-only, so an input's type and constraints never change after it
			// is created.
			this.CreateReadOnlyProperty(PropertyNames.TypeHandler, typeHandler, out this.typeHandler);
			// A new input starts out with a String expression source.
			var source = ExpressionValueSource.Create(DataFunctionInputType.Value);
			this.CreateProperty(PropertyNames.Source, out this.source, source);
		}

		private string[] GetAllowedInputTypes()
		{
			var types = new List<DataFunctionInputType>
			{
				DataFunctionInputType.Value,
				DataFunctionInputType.Expression,
				DataFunctionInputType.Column,
				DataFunctionInputType.Prompt
			};

			// Only an optional input may choose None, which lets the input be left out.
			if (!this.Required)
			{
				types.Add(DataFunctionInputType.None);
			}

			return types.Select(i => i.ToString()).ToArray();
		}

		#region Persistence methods.

		/// <command type="persistence">
		///   Type serialized to be able to add new value handlers.
		/// </command>
		/// <summary>
		/// Persistence constructor.
		/// </summary>
		/// <param name="info">A serialization info.</param>
		/// <param name="context">A streaming context.</param>
		private ValueInput(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The source is read the same way in every version; only the handler's storage
			// differs.
			this.DeserializeProperty(info, context, PropertyNames.Source, out this.source);


			// If the persisted version is less than 60, we need to create the TypeHandler, otherwise deserialize.
			// Before version 60 we only supported Number, Boolean, Integer and String ParameterType. 
			if (this.GetPersistedVersion(info, context, typeof(ValueInput)).IsLessThan(60, 0))
			{
				var type = info.GetValue<PrimitiveParameterType>("ParameterType");
				// The handler is rebuilt from the stored type and carries no limits or enum,
				// because older versions stored neither.
				this.CreateReadOnlyProperty(PropertyNames.ParameterType, TypeHandler.Create(type), out this.typeHandler);
			}
			else
			{
				this.DeserializeReadOnlyProperty(info, context, PropertyNames.TypeHandler, out this.typeHandler);
			}
		}

		#endregion

		/// <summary>
		/// Gets the <see cref="PrimitiveParameterType">type</see> of the value input.
		/// </summary>
		public PrimitiveParameterType ParameterType => this.typeHandler.ParameterType;

		/// <summary>
		/// Gets the default (or fixed) value of the value input.
		/// </summary>
		public ValueSource Source
		{
			get
			{
				return this.source.Value;
			}
			set
			{
				// The source can never be null, which lets the other members call into it without
				// a check.
				this.source.Value = Robustness.ValidateNotNull(value);
			}
		}
		
		/// <inheritdoc />
		public override bool RequiresUserInput => this.Source is IPromptSource;

		/// <inheritdoc />
		public override void VerifySelections(List<string> removedSelections)
		{
			this.Source.VerifySelections(removedSelections);
		}

		/// <inheritdoc />
		public override bool TryCreateSignable(out SignableExternalActionInput signableInput, out ConsistencyError error)
		{
			error = null;
			signableInput = new SignableValueInput(this.Name, this.Description, this.Source?.CreateSignable(), this.Required, this.typeHandler);
			return true;
		}
		
		/// <inheritdoc />
		public override bool HasValidConfiguration()
		{
			return this.Source.HasValidConfiguration();
		}

		/// <inheritdoc />
		public override bool OmitInput()
		{
			return !this.Required && this.Source.IsUndefined();
		}

		/// <summary>
		/// Validates a value based on the <see cref="TypeHandler"/> and its constraints set.
		/// </summary>
		/// <param name="value">The value to consider.</param>
		/// <param name="userErrorMessage">The error message in case value does not align with the constraints set.</param>
		/// <returns>True if value is a valid value, based on the constraints. Else false.</returns>
		public bool ValidateValue(object value, out string userErrorMessage)
		{
			return this.typeHandler.ValidateValue(value, out userErrorMessage);
		}

		/// <inheritdoc />
		public override ActionArgument GetArgument(ActionUserInputs userInputs, bool forceComputation, int rowCountLimit)
		{
			var src = this.Source;
			// Sources that compute are skipped unless forced; the argument is then returned marked
			// as not holding a value, rather than as an error.
			if (src.PerformsComputation && !forceComputation)
			{
				return new ActionValueArgument(this.Name, null, false);
			}

			// When either step fails, userError holds the message from whichever step failed.
			if (src.TryGetValue(userInputs, out object value, out string userError) &&
			    this.ValidateValue(value, out userError))
			{
				return new ActionValueArgument(this.Name, value, true);
			}

			return new ActionErrorArgument(this.Name, userError);
		}

		/// <inheritdoc />
		public override bool TryGetColumnOrigin(out ColumnOrigin columnOrigin, out InformationFlowVerificationError error)
		{
			return this.Source.TryGetColumnOrigin(out columnOrigin, out error);
		}

		#region External Action Dto methods.

		/// <inheritdoc />
		public override DataFunctionInputStateBundle GetInputState()
		{
			var inputState = new DataFunctionInputStateBundle(true);
			inputState.SetId(this.DocumentNodeId);
			this.Source.PopulateInputState(inputState);

			// The enum list is sent only when the handler has one, so screens show a drop-down
			// only for enum inputs.
			if (this.typeHandler.HasEnums)
			{
				inputState.SetEnum(
					this.typeHandler.EnumEntriesForDropDown.Select(
						entry => JsonBundle.Deserialize(entry.ToJson())).ToArray());
			}

			return inputState;
		}

		/// <inheritdoc />
		public override bool Enabled => true;

		/// <inheritdoc />
		public override IEnumerable<DataMarkingSelection> EmptyMarkings => new List<DataMarkingSelection>();

		/// <inheritdoc />
		internal override void CopyConfiguration(ExternalActionInput externalActionInput)
		{
			if (externalActionInput is ValueInput valueInput)
			{
				// The source is cloned so that both inputs do not share one mutable object.
				this.Source = valueInput.Source.Clone();
			}
		}

		/// <inheritdoc />
		public override void SetInputType(DataFunctionInputType inputType)
		{
			// Make sure we can switch.
			if (this.Source.SupportsInputType(inputType) &&
			    this.Source.TryGetValue(null, out object value, out string userError) &&
			    this.ValidateValue(value, out userError))
			{
				this.Source.SetInputType(inputType);
				return;
			}

			switch (inputType)
			{
				case DataFunctionInputType.Value:
				case DataFunctionInputType.Column:
				case DataFunctionInputType.Expression:
					this.Source = ExpressionValueSource.Create(inputType);
					break;
				case DataFunctionInputType.Prompt:
					this.Source = new PromptUserValueSource(this.Name, this.Description);
					break;
				case DataFunctionInputType.None:
					// Asking for None on a required input has no effect, and the source stays as
					// it was.
					if (!this.Required)
					{
						// Create a new.
						this.Source = new NoneValueSource();
					}

					break;
			}
		}

		/// <inheritdoc />
		public override JsonBundle GetInputParameterBundle()
		{
			var bundle = new JsonBundle
			{
				["name"] = this.Name,
				["allowedInputTypes"] = this.GetAllowedInputTypes(),
				["allowedDataType"] = this.GetDataType().Name,
				["required"] = this.Required
			};

			// Only handlers that implement IIntegerLimits send limits.
			if (this.typeHandler is IIntegerLimits constraint)
			{
				bundle.Add("integerLimits", constraint.GetIntegerLimits());
			}

			return bundle;
		}

		/// <inheritdoc />
		public override JsonBundle GetPreviewBundle()
		{
			if (!this.Source.TryGetFormattedPreview(this.typeHandler, out string preview, out string errorMessage))
			{
				return null;
			}

			return new JsonBundle
			       {
				       ["preview"] = preview ?? string.Empty,
				       ["errorMessage"] = errorMessage
			       };
		}

		/// <inheritdoc />
		public override PromptInputSettings GetPromptedInputBundle()
		{
			if (!(this.Source is IPromptSource promptSource))
			{
				throw ExceptionHelper.InvalidOperation("Source is not a promptSource {0}.", this.Source);
			}

			string label = string.IsNullOrEmpty(promptSource.Label) ? this.Name : promptSource.Label;
			// A failed parse is ignored, leaving paramType at its default value.
			Enum.TryParse(this.typeHandler.ParameterType.ToString(), out ParameterInputType paramType);
			var promptBundle = new PromptInputSettings(this.Name,
				paramType,
				label,
				promptSource.Description)
			{
				IntegerLimits = (this.typeHandler as IIntegerLimits)?.GetIntegerLimits(),
				EnumEntries = this.typeHandler.HasEnums
					            ? this.typeHandler.EnumEntriesForDropDown
					            : null
			};

			// A plain boolean prompt starts from the stored default, while a boolean enum or any
			// other type starts empty.
			promptBundle.Value = this.ParameterType == PrimitiveParameterType.Boolean &&
			                     !this.typeHandler.HasEnums
				                     ? promptSource.BooleanDefaultValue.ToString()
				                     : string.Empty;

			return promptBundle;
		}

		/// <inheritdoc />
		public override DataType[] GetAllowedDataTypes()
		{
			switch (this.ParameterType)
			{
				case PrimitiveParameterType.String:
					return new[] { DataType.String };
				case PrimitiveParameterType.Boolean:
					return new[] { DataType.Boolean };
				case PrimitiveParameterType.Number:
					// Number accepts every data type that converts to Real without losing
					// precision.
					return DataType.Real.ConvertsToWithoutPrecisionLoss.ToArray();
				case PrimitiveParameterType.Integer:
					return DataType.Integer.ConvertsToWithoutPrecisionLoss.ToArray();
			}

			return Array.Empty<DataType>();
		}

		public DataType GetDataType()
		{
			switch (this.ParameterType)
			{
				case PrimitiveParameterType.String:
					return DataType.String;
				case PrimitiveParameterType.Boolean:
					return DataType.Boolean;
				case PrimitiveParameterType.Number:
					return DataType.Real;
				case PrimitiveParameterType.Integer:
					return DataType.Integer;
			}

			return null;
		}

		/// <inheritdoc />
		public override void SetExpression(JsonBundle args)
		{
			var expression = args.GetString("expression", null);
			var limiting = args.GetBundle("limiting");
			var setInputTypeToExpression = args.GetBool("setExpressionType", false);

			this.SetExpression(expression, limiting, setInputTypeToExpression);
		}

		/// <inheritdoc />
		public void SetExpression(string expression, JsonBundle limiting, bool setInputTypeToExpression)
		{
			// Does nothing unless the source is an expression.
			if (!(this.Source is ExpressionValueSource expressionValueSource))
			{
				return;
			}

			var dataManager = this.Context.GetService<DataManager>();
			var dataSelections = new List<DataSelection>();

			if (limiting != null)
			{
				// Names are matched by exact ordinal comparison; names with no match are dropped
				// without an error.
				var markings = limiting.GetStringArray("markings", true);
				markings
					?.Select(mName =>
						dataManager.Markings.FirstOrDefault(m => m.Name.EqualsOrdinal(mName)))
					.Where(m => m != null)
					.ForEach(dataSelections.Add);
			}

			if (limiting != null)
			{
				var filterings = limiting.GetStringArray("filterings", true);
				filterings
					?.Select(fName => dataManager.Filterings.FirstOrDefault(f => f.Name.EqualsOrdinal(fName)))
					.Where(f => f != null)
					.ForEach(dataSelections.Add);
			}

			// The input type is switched before the expression is set.
			if (setInputTypeToExpression)
			{
				expressionValueSource.SetInputType(DataFunctionInputType.Expression);
			}

			expressionValueSource.SetExpression(expression, null, dataSelections.ToArray());
		}

		/// <inheritdoc />
		public void SetPromptLabel(string label)
		{
			if (this.Source is PromptUserValueSource promptSource)
			{
				promptSource.Label = label;
			}
		}

		/// <inheritdoc />
		public void SetPromptDescription(string description)
		{
			if (this.Source is PromptUserValueSource promptSource)
			{
				promptSource.Description = description;
			}
		}

		/// <inheritdoc />
		public void SetPromptBooleanDefaultValue(bool defaultValue)
		{
			if (this.Source is PromptUserValueSource promptSource)
			{
				promptSource.BooleanDefaultValue = defaultValue;
			}
		}

		#endregion

		#region Persistence methods.

		/// <command type="persistence">
		///   Type serialized to be able to add new value handlers.
		/// </command>
		/// <inheritdoc />
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			this.SerializeProperty(info, context, this.source);

			// Before version 60 we only supported Number, Boolean, Integer and String ParameterType. 
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(60, 0))
			{
				this.SerializeReadOnlyProperty(info, context, PropertyNames.TypeHandler, this.typeHandler);
			}
			else
			{
				this.SerializeReadOnlyProperty(info, context, PropertyNames.ParameterType, this.typeHandler.ParameterType);
			}
		}

		#endregion

		/// <summary>
		/// Creates a ValueInput from a Control Services' parameter.
		/// </summary>
		/// <param name="parameter">The parameter to base the value input from.</param>
		/// <returns>A new value input.</returns>
		public static ValueInput Create(ValueParameter parameter)
		{
			// Each TypeHandler can handle an enum.
			// Add all enums from the parameter to the handler.

			TypeHandler typeHandler;
			switch (parameter.ParameterType)
			{
				case PrimitiveParameterType.Number:
					typeHandler = new NumberTypeHandler(
						parameter.Maximum,
						parameter.ExclusiveMaximum,
						parameter.Minimum,
						parameter.ExclusiveMinimum,
						parameter.NumberEnumEntries);
					break;
				case PrimitiveParameterType.Boolean:
					typeHandler = new BoolTypeHandler(parameter.BooleanEnumEntries);
					break;
				case PrimitiveParameterType.Integer:
					// Rounds the maximum down to the largest allowed integer. For example, 5
					// exclusive gives 4, 5.7 gives 5, and -2.3 gives -3.
					var usableMaximum = parameter.Maximum - (parameter.Maximum % 1 == 0
						                ? parameter.ExclusiveMaximum ? 1 : 0
						                : parameter.Maximum >= 0 ? parameter.Maximum % 1 : 1 + parameter.Maximum % 1);
					// The result is clamped before conversion so that Convert.ToInt32 cannot
					// overflow. A NaN maximum is not clamped here.
					usableMaximum = Math.Min(usableMaximum, int.MaxValue);
					var intMaximum = Convert.ToInt32(usableMaximum);

					// Rounds the minimum up to the smallest allowed integer. For example, 2
					// exclusive gives 3, 2.3 gives 3, and -2.7 gives -2.
					var usableMinimum = parameter.Minimum + (parameter.Minimum % 1 == 0
						                ? parameter.ExclusiveMinimum ? 1 : 0
						                : parameter.Minimum < 0 ? -(parameter.Minimum % 1) : 1 - parameter.Minimum % 1);
					usableMinimum = Math.Max(usableMinimum, int.MinValue);
					var intMinimum = Convert.ToInt32(usableMinimum);
					typeHandler = new IntegerTypeHandler(intMaximum, intMinimum, parameter.IntegerEnumEntries);
					break;
				case PrimitiveParameterType.String:
					typeHandler = new StringTypeHandler(parameter.MaxLength, parameter.MinLength, parameter.StringEnumEntries);
					break;
				default:
					// Any type other than these four throws here, unlike TypeHandler.Create, which
					// returns null.
					throw ExceptionHelper.Argument("Invalid parameter type {0}.", parameter.ParameterType);
			}

			return new ValueInput(parameter.Name, parameter.Required, parameter.Description, typeHandler);
		}

		public new abstract class PropertyNames : ExternalActionInput.PropertyNames
		{
			/// <summary>
			/// Deprecated
			/// Gets the name of the property <see cref="ParameterType">ParameterType</see>.
			/// </summary>
			public static readonly PropertyName ParameterType =
				CreatePropertyName("ParameterType");

			/// <summary>
			/// Gets the name of the property <see cref="Source">Source</see>.
			/// </summary>
			public static readonly PropertyName Source = CreatePropertyName("Source");

			/// <summary>
			/// Gets the name of the property TypeHandler.
			/// </summary>
			public static readonly PropertyName TypeHandler = CreatePropertyName("TypeHandler");
		}
	}
}
