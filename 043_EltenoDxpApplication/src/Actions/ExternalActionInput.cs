using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using Elteno.Dxp.Application.Actions.Dto;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Json;

namespace Elteno.Dxp.Application.Actions
{
	/// <summary>
	/// Base class for inputs to external actions sent to external end points like DALDATRO, Python and R.
	/// </summary>
	[Serializable]
	[PersistenceVersion(58, 0)]
	[PersistenceCompatibilityTypeAdded(56, 0)]
	[PersistenceCompatibilityFieldAdded(58, 0, "Description", typeof(string))]
	[PersistenceCompatibilityFieldAdded(58, 0, "Required", typeof(bool))]
	internal abstract class ExternalActionInput : DocumentNode
	{
		/// <summary>
		/// A list of the different names that the PropertyNames class declares.
		/// </summary>
		public abstract class PropertyNames : DocumentNode.PropertyNames
		{
			protected PropertyNames()
			{
			}

			/// <summary>
			/// The property name for the <see cref="Name"/> property.
			/// </summary>
			public static readonly PropertyName Name = CreatePropertyName("Name");

			/// <summary>
			/// The property name for the <see cref="Description"/> property.
			/// </summary>
			public static readonly PropertyName Description = CreatePropertyName("Description");

			/// <summary>
			/// The property name for the <see cref="Required"/> property.
			/// </summary>
			public static readonly PropertyName Required = CreatePropertyName("Required");

			/// <summary>
			/// The property name for the <see cref="Enabled"/> property.
			/// </summary>
			public static readonly PropertyName Enabled = CreatePropertyName("Enabled");
		}

		/// <summary>
		/// Name, required flag and description are read-only document properties set once at
		/// construction.
		/// </summary>
		private readonly string name;
		private readonly string description;
		private readonly bool required;

		protected ExternalActionInput(string name, bool required, string description)
		{
			CreateReadOnlyProperty(PropertyNames.Name, name, out this.name);
			CreateReadOnlyProperty(PropertyNames.Required, required, out this.required);
			CreateReadOnlyProperty(PropertyNames.Description, description, out this.description);
		}


		/// <summary>
		/// The name is read in every version. Required and Description exist only from version 58,
		/// so older files get defaults instead of a read that would fail.
		/// </summary>
		protected ExternalActionInput(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			DeserializeReadOnlyProperty(info, context, PropertyNames.Name, out name);
			var persistedVersion = context.GetPersistedVersion(info, typeof(ExternalActionInput));
			if(persistedVersion.IsLessThan(58, 0))
			{
				// This property did not exist in older versions
				required = true;

				// Description is created as an empty string, not left null, so older documents
				// behave like new ones with no description.
				CreateReadOnlyProperty(PropertyNames.Description, string.Empty, out description);
			}
			else
			{
				DeserializeReadOnlyProperty(info, context, PropertyNames.Required, out required);
				DeserializeReadOnlyProperty(info, context, PropertyNames.Description, out description);
			}
		}

		/// <summary>
		/// Gets the name of the input.
		/// </summary>
		public string Name
		{
			get { return name; }
		}

		/// <summary>
		/// The base input never asks the user for a value; prompted inputs override this.
		/// </summary>
		public virtual bool RequiresUserInput { get { return false; } }

		/// <summary>
		/// Determines if this input is required or not
		/// </summary>
		protected bool Required
		{
			get { return required; }
		}

		/// <summary>
		/// Description of the input.
		/// </summary>
		protected string Description
		{
			get { return description; }
		}

		/// <summary>
		/// Gets the custom prompt description (an optional tooltip) for action inputs. In the UI,
		/// this prompt description will be shown as a tooltip next to the prompt label.
		/// </summary>
		/// <value>The prompt description.</value>
		public virtual string PromptDescription
		{
			get { return null; }
		}

		/// <summary>
		/// Gets a custom prompt label for action inputs. In the UI,
		/// this prompt label will be used instead of label describing the datatype.
		/// </summary>
		/// <value>The prompt label.</value>
		public virtual string PromptLabel
		{
			get { return null; }
		}

		/// <summary>
		/// Determines whether the action input's configuration is valid. An invalid input
		/// configuration means that the external action has been set up incorrectly.<br />
		/// The external action input's configuration must be re-done in this case.
		/// </summary>
		/// <returns>
		/// 	<c>true</c> if the input's configuration is valid, otherwise; <c>false</c>.
		/// </returns>
		public virtual bool HasValidConfiguration()
		{
			return true; 
		}

		/// <summary>
		/// Determines whether the action input should be omitted when constructing argument sets to the external action. 
		/// </summary>
		/// <value><c>true</c> if the input should be omitted from the argument set; otherwise <c>false</c>.</value>
		public virtual bool OmitInput()
		{
			// By default, no inputs should be omitted
			return false;
		}

		/// <summary>
		/// Used by ExternalActionEndPoint.CopyConfiguration to carry user settings from an old
		/// input with the same name.
		/// </summary>
		internal abstract void CopyConfiguration(ExternalActionInput externalActionInput);

		/// <summary>
		/// Gets a value indicating whether this input is enabled.
		/// </summary>
		/// <value><c>true</c> if enabled; otherwise, <c>false</c>.</value>
		public abstract bool Enabled { get; }

		public abstract IEnumerable<DataMarkingSelection> EmptyMarkings { get; }

		public abstract bool TryCreateSignable(out SignableExternalActionInput signableInput, out ConsistencyError error);

		public abstract PromptInputSettings GetPromptedInputBundle();

		public abstract DataType[] GetAllowedDataTypes();

		/// <summary>
		/// rowCountLimit -1 is what GetArguments passes, with forceComputation false.
		/// </summary>
		public abstract ActionArgument GetArgument(ActionUserInputs userInputs, bool forceComputation, int rowCountLimit);

		public abstract bool TryGetColumnOrigin(out ColumnOrigin columnOrigin, out InformationFlowVerificationError error);

		public abstract JsonBundle GetInputParameterBundle();

		public abstract DataFunctionInputStateBundle GetInputState();

		public abstract JsonBundle GetPreviewBundle();

		public abstract void SetExpression(JsonBundle args);

        public abstract void SetInputType(DataFunctionInputType inputType);

        /// <summary>
        /// Writes Required and Description only when persisting to version 58 or later, matching
        /// the read in the deserialization constructor, so files saved for older versions stay
        /// readable there.
        /// </summary>
        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			SerializeReadOnlyProperty(info, context, PropertyNames.Name, name);
			if (context.GetPersistingVersion().IsGreaterThanOrEqual(58, 0))
			{
				SerializeReadOnlyProperty(info, context, PropertyNames.Required, required);
				SerializeReadOnlyProperty(info, context, PropertyNames.Description, description);
			}
		}

		public abstract void VerifySelections(List<string> removedSelections);
	}
}
