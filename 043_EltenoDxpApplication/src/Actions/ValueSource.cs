using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.DataFunctions;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Actions
{
    /// <summary>
    /// Persisted as part of the document, so the persistence version attributes must move when the
    /// serialized shape changes.
    /// </summary>
    [Serializable]
    [PersistenceVersion(56, 0)]
    [PersistenceCompatibilityTypeAdded(56, 0)]
    internal abstract class ValueSource: DocumentNode
    {
        /// <summary>
        /// Create a signable version of this ValueSource instance. The signature for an action
        /// is based on all its parts, so custom ValueSources need to have a signable variant for any
        /// part that might influcence its output given the saem inputs.
        /// </summary>
        /// <returns>A SignableValueSource based on this instance.</returns>
        public abstract SignableValueSource CreateSignable();

        /// <summary>
        /// Called when the underlying state of the document changes - should check if any
        /// selections refrenced in the underlying ValueSource are now incorrect.
        /// </summary>
        /// <param name="removedSelections">The names of the selections that have been removed.</param>
        public abstract void VerifySelections(List<string> removedSelections);

        /// <summary>
        /// Get the resolved value for this value source or an empty string if it
        /// is not resolvable.
        /// </summary>
        /// <param name="value">The value</param>
        /// <returns>True if the value could be successfully retrieved.</returns>
        public abstract bool TryGetValue(ActionUserInputs actionUserInputs, out object value, out string userMessage);
        /// <summary>
        /// Defaults to false; subclasses that need the user to supply a value override this.
        /// </summary>
        public virtual bool RequiresUserInput => false;
        /// <summary>
        /// Used to populate the ActionUserInput pane with all available configuration options for a ValueSource.
        /// </summary>
        public abstract void PopulateInputState(DataFunctionInputStateBundle bundle);

        /// <summary>
        /// Sets the specific input type that the wrapped IValueSource should transform to during PreProcessing.
        /// </summary>
        public abstract void SetInputType(DataFunctionInputType inputType);

        /// <summary>
        /// Checks if the Valuesource supports a particular input type.
        /// </summary>
        public abstract bool SupportsInputType(DataFunctionInputType inputType);

        /// <summary>
        /// Defaults to true, so a subclass with no configuration to check is always treated as
        /// valid.
        /// </summary>
        public virtual bool HasValidConfiguration() => true;

        /// <summary>
        /// Get a string representation of the value in its current state.
        /// </summary>
        /// <param name="typeHandler">The type handler associated with the deployment model.</param>
        /// <param name="formattedPreview">The formatted string.</param>
        /// <returns>True if successful, otherwise false.</returns>
        public abstract bool TryGetFormattedPreview(TypeHandler typeHandler, out string formattedPreview, out string errorMessage);

        /// <summary>
        /// Gets the data origin for lineage validation during save process
        /// </summary>
        public abstract bool TryGetColumnOrigin(
                            out ColumnOrigin columnOrigin,
                            out InformationFlowVerificationError error
                            );

        /// <summary>
        /// If the value of the value source is undefined true is returned.
        /// </summary>
        public abstract bool IsUndefined();

        /// <summary>
        /// If the value source performs computation.
        /// </summary>
        public virtual bool PerformsComputation => false;

        /// <summary>
        /// Return a cloned version of this ValueSource.
        /// </summary>
        public abstract ValueSource Clone();
        /// <summary>
        /// Initializes a new instance of the <see cref="ValueSource"/> class.
        /// </summary>
        protected ValueSource() { }

        /// <summary>
        /// Deserializes this <see cref="ValueSource"/> instance.
        /// </summary>
        /// <param name="info">A <see cref="SerializationInfo"/> object containing the serialization information.</param>
        /// <param name="context">A <see cref="StreamingContext"/> object containing the serialization context.</param>
        protected ValueSource(SerializationInfo info, StreamingContext context) : base(info, context) { }
    }
}
