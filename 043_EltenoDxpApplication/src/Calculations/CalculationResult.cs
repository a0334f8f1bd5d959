using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// Representing a result of a calculation.
	/// </summary>
	/// <remarks>
	/// @since 4.0
	/// </remarks>
	[PersistenceVersion(2, 0)]
    [Serializable]
    [DoNotUseOutsideAssembly]
	internal abstract class CalculationResult : DocumentNode
	{
		/// <summary>
		/// Set once, in the constructor or on deserialization, and never changed afterwards, so the
		/// result keeps the same key in the holder's dictionary.
		/// </summary>
		private readonly CalculationResultsIdentifier identifier;
        /// <summary>
        /// Returns the trigger that fires when the state behind ResultExists may have changed; the
        /// relay in InitRuntimeProperties uses it, so it must cover every property that
        /// ResultExistsCompute reads.
        /// </summary>
        protected abstract Trigger ResultExistsTrigger(DocumentNode node);

        protected abstract bool ResultExistsCompute();

        /// <summary>
        /// Attribute telling if result exists, not the overall attribut for the whole calculation, only for this result
        /// </summary>
        /// <remarks>@since 4.0</remarks>
        public bool ResultExists => ResultExistsCompute();

        /// <summary>
        /// An option to identify the calculation result so it could belong to multiple result holders.
        /// This should be allowed since different instances of functions could be of different types
        /// but still work as group.
        /// </summary>
        /// <remarks>@since 8.0</remarks>
    	public CalculationResultsIdentifier CalculationResultsIdentifier => identifier;

	    /// <summary>
	    /// Calls the virtual ResultExistsTrigger through InitRuntimeProperties before a subclass
	    /// constructor body runs, so overrides must not depend on fields the subclass constructor
	    /// sets.
	    /// </summary>
	    protected CalculationResult(CalculationResultsIdentifier id)
	    {
		    identifier = id;
            InitRuntimeProperties();
		}

		private void InitRuntimeProperties()
		{
			// Listeners on ResultExists are notified through this relay; the property itself is
			// computed on each read and is not stored.
			CreateEventRelay(PropertyNames.ResultExists, new StatelessDependencyDeclarer(ResultExistsTrigger), EventRelayMode.PropagateEventsInAffectedViews);
		}

        protected CalculationResult(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// Read back as a read-only property, which matches the readonly field, and then the
			// relay is rebuilt because relays are not persisted.
			DeserializeReadOnlyProperty(info, context, PrivatePropertyNames.Identifier, out identifier);
			InitRuntimeProperties();
		}

        protected override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            // Must write under the same property name that the deserializing constructor reads, or
            // the identifier is lost when a saved document is loaded.
            SerializeReadOnlyProperty(info, context, PrivatePropertyNames.Identifier, identifier);
        }

		/// <summary>
		/// Provides access to the names of the properties of the <see cref="CalculationResult"/> class.
		/// </summary>
		/// <remarks>
		/// @since 4.0
		/// </remarks>
		[DoNotUseOutsideAssembly]
		public new abstract class PropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName ResultExists = CreatePropertyName("ResultExists");
            
			/// <summary>
			/// Initializes a new instance of the <see cref="PropertyNames"/> class.
			/// </summary>
			protected PropertyNames()
			{
			}
		}

		private new abstract class PrivatePropertyNames : DocumentNode.PropertyNames
		{
			public static readonly PropertyName Identifier = CreatePropertyName("Identifier");

			/// <summary>
			/// Initializes a new instance of the <see cref="PrivatePropertyNames"/> class.
			/// </summary>
			protected PrivatePropertyNames()
			{
			}
		}
	}
}
