/*
 * Carries a MissingExtension value through persistence and cloning without producing anything
 * itself. Its only constructor is the deserialization one, which reads that value through
 * StandInHelper. Saving and cloning hand the value back to StandInHelper. The producer adds no
 * columns, never asks for prompting and uses a trigger that never fires.
 */
namespace Elteno.Dxp.Data.VirtualColumns {
	using System;
	using System.Runtime.Serialization;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Framework.Persistence;
	using Elteno.Dxp.Internal;

	[Serializable]
	[PersistenceVersion(4, 0)]
	[ExtensionStandIn]
	[DoNotUseOutsideAssembly]
	sealed class VirtualColumnProducerStandIn : VirtualColumnProducer, IExplicitlyClonable {
		private readonly MissingExtension missingExtension;

		private VirtualColumnProducerStandIn(SerializationInfo info, StreamingContext context) : base(info, context) {
			this.missingExtension = StandInHelper.Deserialize(info, context, base.GetObjectData);
		}

		protected override void GetObjectData(SerializationInfo info, StreamingContext context) {
			base.GetObjectData(info, context);
			StandInHelper.Serialize(info, context, this.missingExtension);
		}

		object IExplicitlyClonable.Clone(CloneDict dict, PersistenceContextState targetState, StreamingContext sContext, StreamingContext dContext) {
			return StandInHelper.Clone(this, dict, targetState, sContext, dContext);
		}

		void IExplicitlyClonable.UpdateReferences(CloneDict dict) {
			this.missingExtension.UpdateReferences(dict);
		}

		/// <summary>
		/// Adds no columns, so the configurator passed in is left exactly as received.
		/// </summary>
		protected override void ConfigureColumnsCore(VirtualColumnsConfigurator configurator) {
		}

		protected override bool GetNeedsPromptingCore() {
			return false;
		}

		protected override Trigger GetConfigureColumnsTriggerCore() {
			return Trigger.NeverTrigger;
		}
	}
}
