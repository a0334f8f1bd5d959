using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Framework.ApplicationModel;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// A document operation used to store a missing state model. The missing state model may originate from a future version of the application or from an extension which
	/// is not available/active in this context.
	/// </summary>
	[Serializable]
	[ExtensionStandIn]
	[DoNotUseOutsideAssembly]
	[PersistenceVersion(2, 0)]
	internal class DocumentOperationStandIn : DocumentOperation, IExplicitlyClonable
	{
		private readonly MissingExtension missingExtension;

		/// <summary>
		/// Always broken, since the operation it stands in for cannot run here.
		/// </summary>
		public override bool IsBroken
		{
			get { return true; }
		}

		/// <summary>
		/// Does nothing.
		/// </summary>
		/// <param name="executionContext">
		///	 Provides information about the context in which the execution is taking place.
		/// </param>
		internal override void Execute(ExecutionContext executionContext)
		{
		}

		/// <summary>
		/// Creates a new instance of the <see cref="DocumentOperationStandIn"/> class.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> that holds the serialized object data about the analysis element.</param>
		/// <param name="context">The <see cref="StreamingContext"/> that contains contextual information about the source or destination.</param>
		protected DocumentOperationStandIn(SerializationInfo info, StreamingContext context) : base(info, context)
		{
			// The missing extension's data is read back from the stream so it can be written out
			// again unchanged.
			this.missingExtension = StandInHelper.Deserialize(info, context, base.GetObjectData);
		}

		/// <summary>
		/// Populates a <see cref="SerializationInfo"/> with the data needed to serialize the target object.
		/// </summary>
		/// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
		/// <param name="context">The destination (see <see cref="StreamingContext"/>) for this serialization.</param>
		protected override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			base.GetObjectData(info, context);
			// Writes the kept data back, so saving does not drop state belonging to the
			// unavailable operation.
			StandInHelper.Serialize(info, context, missingExtension);
		}

		#region IExplicitlyClonable Members
		object IExplicitlyClonable.Clone(CloneDict dict, Persistence.PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext)
		{
			return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
		}

		void IExplicitlyClonable.UpdateReferences(CloneDict dict)
		{
			// References inside the kept data follow the clone mapping.
			this.missingExtension.UpdateReferences(dict);
		}
		#endregion
	}
}
