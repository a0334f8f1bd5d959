/*
 * A value source that asks the user for the value when the action runs. It keeps a label, a
 * description and a boolean default as document properties, and passes them to the input state
 * bundle and to its signable form. The user's text is parsed according to the parameter type of
 * the owning ValueInput. Persistence is versioned: label and description are stored from 58.0 and
 * the boolean default from 60.0, and files older than that get empty strings and false on load.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Data.Formatters;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Actions {
	[Serializable]
	[PersistenceVersion(60, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	[PersistenceCompatibilityFieldAdded(58, 0, "Label", typeof(string))]
	[PersistenceCompatibilityFieldAdded(58, 0, "Description", typeof(string))]
	[PersistenceCompatibilityFieldAdded(60, 0, "BooleanDefaultValue", typeof(bool))]
	internal sealed class PromptUserValueSource : ValueSource, IPromptSource {

		#region Fields

		/// <summary>
		/// Document properties created in both constructors and written by GetObjectData when the
		/// target version supports them.
		/// </summary>
		private readonly UndoableProperty<string> label;
		private readonly UndoableProperty<string> description;
		private readonly UndoableProperty<bool> booleanDefaultValue;

		#endregion

		#region Construction

		/// <summary>
		/// The boolean default always starts as false; set BooleanDefaultValue afterwards to change
		/// it, as Clone does.
		/// </summary>
		public PromptUserValueSource(string label, string description) :
			base() {
			CreateProperty(PropertyNames.Label, out this.label, label);
			CreateProperty(PropertyNames.Description, out this.description, description);
			CreateProperty(PropertyNames.BooleanDefaultValue, out this.booleanDefaultValue, false);
		}

		private PromptUserValueSource(SerializationInfo info, StreamingContext context) :
			base(info, context) {
			// The version the data was saved with decides which properties exist in it, so
			// properties missing from older data are created with defaults instead of read.
			PersistenceVersionAttribute loadedVersion = GetPersistedVersion(info, context, typeof(PromptUserValueSource));
			
			if (loadedVersion.IsLessThan(58,0)) {
				CreateProperty(PropertyNames.Label, out this.label, string.Empty);
				CreateProperty(PropertyNames.Description, out this.description, string.Empty);
			} else {
				DeserializeProperty(info, context, PropertyNames.Label, out this.label);
				DeserializeProperty(info, context, PropertyNames.Description, out this.description);
			}

			if (loadedVersion.IsLessThan(60, 0)) {
				CreateProperty(PropertyNames.BooleanDefaultValue, out this.booleanDefaultValue, false);
			} else {
				DeserializeProperty(info, context, PropertyNames.BooleanDefaultValue, out this.booleanDefaultValue);
			}
		}

		#endregion

		#region Properties

		public string Label {
			get { return this.label.Value; }
			set { this.label.Value = value; }
		}

		public string Description {
			get { return this.description.Value; }
			set { this.description.Value = value; }
		}

		public bool BooleanDefaultValue
		{
			get { return booleanDefaultValue.Value; }
			set { booleanDefaultValue.Value = value;}
				}
		public override bool RequiresUserInput {
			get { return true; }
		}

		#endregion

		#region ValueSource Members

		public override SignableValueSource CreateSignable() {
			return new SignablePromptUserValueSource(this.label.Value, this.description.Value, booleanDefaultValue.Value);
		}

		public override void VerifySelections(List<string> removedSelections) { }

		/// <summary>
		/// Looks up the user's text by the name of the owning ValueInput and converts it by that
		/// input's parameter type. Undefined keeps the string, Number parses with the real-number
		/// formatter, Integer uses int.TryParse, Boolean uses the boolean formatter, and any other
		/// type fails. Each failure returns false with a message naming the input or the text,
		/// leaving value null.
		/// </summary>
		public override bool TryGetValue(ActionUserInputs actionUserInputs, out object value, out string userMessage) {
			userMessage = null;
			value = null;
			ValueInput valueInput = Context.GetAncestor<ValueInput>();
			string userValue;

			if (!actionUserInputs.TryGetValue(valueInput.Name, out userValue)) {
				userMessage = Resources.PromptUserValueSource_MissingUserValue.Printf(valueInput.Name);
				return false;
			}

			// An input that is present but null gets its own message, distinct from a missing
			// input.
			if (userValue == null) {
				userMessage = Resources.PromptUserValueSource_UserValueIsNull.Printf(valueInput.Name);
				return false;
			}

			if (valueInput.ParameterType == PrimitiveParameterType.Undefined) {
				value = userValue;
				return true;
			}

			// Only a FormatException from the parser becomes a user message here.
			if (valueInput.ParameterType == PrimitiveParameterType.Number) {
				var formatter = new RealNumberFormatter();
				try {
					value = formatter.Parse(userValue);
				}
				catch (FormatException) {
					userMessage = Resources.PromptUserValueSource_UserValueNotDouble.Printf(userValue);
					return false;
				}
			} else if (valueInput.ParameterType == PrimitiveParameterType.Integer) {
				// int.TryParse accepts only whole numbers in Int32 range, so "3.0" or "3000000000"
				// fail with the not-integer message.
				if (int.TryParse(userValue, out int intValue)) {
					value = intValue;
				} else {
					userMessage = Resources.PromptUserValueSource_UserValueNotInteger.Printf(userValue);
					return false;
				}
			} else if (valueInput.ParameterType == PrimitiveParameterType.Boolean) {
				var formatter = new BooleanFormatter();
				if (formatter.TryParse(userValue, out bool boolValue)) {
					value = boolValue;
				} else {
					userMessage = Resources.PromptUserValueSource_UserValueNotBoolean.Printf(userValue);
					return false;
				}
			} else {
				userMessage = Resources.PromptUserValueSource_UserValueNotParsable.Printf(userValue);
				return false;
			}
			return true;
		}

		/// <summary>
		/// The bundle receives the Prompt input type plus the label, description and boolean
		/// default.
		/// </summary>
		public override void PopulateInputState(DataFunctionInputStateBundle bundle) {
			bundle.SetInputType(DataFunctionInputType.Prompt);
			bundle.SetLabel(this.label.Value);
			bundle.SetDescription(this.description.Value);
			bundle.SetBooleanDefaultValue(booleanDefaultValue.Value);
		}

		public override void SetInputType(DataFunctionInputType inputType) { }

		public override bool SupportsInputType(DataFunctionInputType inputType) {
			return inputType == DataFunctionInputType.Prompt;
		}

		/// <summary>
		/// No value exists until the user answers, so the preview is a fixed resource text and the
		/// call always succeeds.
		/// </summary>
		public override bool TryGetFormattedPreview(TypeHandler typeHandler, out string formattedPreview,
			out string errorMessage) {
			errorMessage = null;
			formattedPreview = Resources.PromptUserValueSource_FormattedPreview;
			return true;
		}

		public override bool TryGetColumnOrigin(out ColumnOrigin columnOrigin,
			out InformationFlowVerificationError error) {
			error = null;
			columnOrigin = ColumnOrigin.Combine(new ColumnOrigin[0]);
			return true;
		}

		public override bool IsUndefined() {
			return false;
		}

		/// <summary>
		/// Copies all three settings; the boolean default is set after construction because the
		/// constructor starts it at false.
		/// </summary>
		public override ValueSource Clone() {
			return new PromptUserValueSource(this.Label, this.Description) {BooleanDefaultValue = this.BooleanDefaultValue};
		}
		#endregion

		#region DocumentNode Members

		/// <summary>
		/// Writes only what the target file version knows: label and description for 58.0 and
		/// newer, and the boolean default for 60.0 and newer, matching the version checks in the
		/// serialization constructor.
		/// </summary>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);

			PersistenceVersionAttribute persistingVersion = context.GetPersistingVersion();

			if (persistingVersion.IsGreaterThanOrEqual(58, 0)) {
				SerializeProperty(info, context, this.label);
				SerializeProperty(info, context, this.description);
			}

			if (persistingVersion.IsGreaterThanOrEqual(60, 0)) {
				SerializeProperty(info, context, this.booleanDefaultValue);
			}
		}

		/// <summary>
		/// Contains constants declaring the names of <see cref="DocumentNode.PropertyName">DocumentNode.PropertyName</see> 
		/// instances that are registered by this node type.
		/// </summary>
		/// <seealso cref="DocumentNode.PropertyName"/>
		/// <seealso cref="DocumentNode.PropertyNames"/>
		public abstract class PropertyNames : DocumentNode.PropertyNames {
			/// <summary>
			/// Constants declaring the names of all properties of the <see cref="PromptUserValueSource">PromptUserValueSource</see>.
			/// </summary>
			protected PropertyNames() { }

			/// <summary>
			/// A property containing the label for the property.
			/// </summary>
			public static readonly PropertyName Label = CreatePropertyName("Label");

			/// <summary>
			/// A property containing the description for the property.
			/// </summary>
			public static readonly PropertyName Description = CreatePropertyName("Description");

			/// <summary>
			/// A property containing the default value in case it is a boolean
			/// </summary>
			public static readonly PropertyName BooleanDefaultValue = CreatePropertyName("BooleanDefaultValue");
		}

		#endregion
	}
}
