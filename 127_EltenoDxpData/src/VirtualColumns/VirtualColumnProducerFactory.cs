/*
 * Describes how to build one kind of virtual column producer together with its workers. The base
 * class holds the type identifier and the required license. The generic subclass creates the
 * producer through its parameterless constructor, stamps it with that identifier, and makes a
 * worker factory for the paired worker type. Callers can hold the non-generic base and still get
 * correctly typed producers and workers.
 */
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using License = Elteno.Dxp.Framework.License;

namespace Elteno.Dxp.Data.VirtualColumns
{
	using Threading = Elteno.Dxp.Framework.Threading;

	internal abstract class VirtualColumnProducerFactory
	{
		private readonly TypeIdentifier typeId;
		private readonly License.LicensedFunction requiredLicense;

        internal abstract VirtualColumnProducer Create();
        internal abstract Threading.WorkerFactory CreateWorkerFactory(Threading.ThreadingModel threadingModel, string groupId);

        internal VirtualColumnProducerFactory(TypeIdentifier typeId, License.LicensedFunction requiredLicense)
		{
			this.typeId = typeId;
			this.requiredLicense = requiredLicense;
		}

		internal TypeIdentifier TypeIdentifier { get { return typeId; } }
		internal License.LicensedFunction RequiredLicense { get { return requiredLicense; } }
    }

	internal class VirtualColumnProducerFactory<TColumnProducer, TVirtualWorker> : VirtualColumnProducerFactory where TColumnProducer : VirtualColumnProducer, new() where TVirtualWorker : VirtualValueWorker<TColumnProducer>, new()
	{
        internal VirtualColumnProducerFactory(TypeIdentifier typeId, License.LicensedFunction requiredLicense) : base(typeId, requiredLicense)
        {
        }

        internal override Threading.WorkerFactory CreateWorkerFactory(Threading.ThreadingModel threadingModel, string groupId)
		{
		    // The threading model and group id are passed through unchanged. The worker type is
		    // fixed by the generic argument, which is constrained to work on the same producer
		    // type.
		    return new VirtualValueWorkerFactory<TVirtualWorker, TColumnProducer>(threadingModel, groupId);
		}

		[DoNotUseOutsideAssembly]
		internal override VirtualColumnProducer Create()
		{
			var resultProducer = new TColumnProducer();
			// Every producer made here carries this factory's type identifier.
			resultProducer.TypeId = TypeIdentifier;
			return resultProducer;
		}
	}
}
