using Elteno.Dxp.Framework.DocumentModel;
using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;

namespace Elteno.Dxp.Application.Calculations
{
	/// <summary>
	/// A stand-in to represent a custom subclass of <see cref="CalculationResults"/> that are missing from calculation in the application.
	/// </summary>
	/// <remarks>
	/// @since 4.0
	/// </remarks>
    [Serializable]
    [ExtensionStandIn]
	[PersistenceVersion(2, 0)]
    sealed internal class CalculationResultsStandIn : CalculationResults, IExplicitlyClonable
	{
		/// <summary>
		/// Holds the data of the unknown subclass so it can be written back unchanged on save.
		/// </summary>
		private readonly MissingExtension missingExtension;

		/// <summary>
		/// Initializes a new instance of the <see cref="CalculationResultsStandIn"/> class.
		/// </summary>
		/// <remarks>
		/// @since 4.0
		/// </remarks>
		public CalculationResultsStandIn()
		{
		}

		private CalculationResultsStandIn(SerializationInfo info, StreamingContext context)
			: base(info, context)
		{
			// The base state is read first, and then the remaining data is kept as the missing
			// extension.
			missingExtension = StandInHelper.Deserialize(info, context, base.GetObjectData);
		}

        /// <summary>
		/// Populate a <see cref="SerializationInfo"/> instance with data needed to serialize
		/// the current instance.
		/// </summary>
		/// <remarks>
        /// @since 4.0
        /// </remarks>
		/// <param name="info">The target SerializationInfo.</param>
		/// <param name="context">The streaming context.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Written after the base state, which is the order the constructor reads it back in.
			StandInHelper.Serialize(info, context, missingExtension);
		}

		object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext)
		{
			// Cloned through the helper so that the missing-extension data is carried into the
			// copy.
			return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
		}

		void IExplicitlyClonable.UpdateReferences(CloneDict dict)
		{
			// Fixes up references held inside the unknown data so that they point at the cloned
			// nodes.
			missingExtension.UpdateReferences(dict);            
		}
	}
}
