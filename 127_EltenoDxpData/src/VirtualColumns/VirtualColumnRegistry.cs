/*
 * Maps each TypeIdentifier to one VirtualColumnProducerFactory.
 * VirtualColumnProducerCollection.AddNew looks a factory up here with TryGetFactory before
 * creating a producer, and enumerating the registry yields the registered factories.
 */
namespace Elteno.Dxp.Data.VirtualColumns {
	using System;
	using System.Collections.Generic;
	using Elteno.Dxp.Framework.DocumentModel;
	using Elteno.Dxp.Internal;

	sealed class VirtualColumnRegistry : IEnumerable<VirtualColumnProducerFactory> {
		private readonly Dictionary<TypeIdentifier, VirtualColumnProducerFactory> factories;

		internal VirtualColumnRegistry() {
			this.factories = new Dictionary<TypeIdentifier, VirtualColumnProducerFactory>();
		}

		public void Register(VirtualColumnProducerFactory factory) {
			// Dictionary.Add throws ArgumentException for a TypeIdentifier that is already
			// present, so each identifier can be registered only once.
			this.factories.Add(factory.TypeIdentifier, factory);
		}

		public VirtualColumnProducerFactory FindFactory(TypeIdentifier id) {
			VirtualColumnProducerFactory factory;
			// The return value of TryGetValue is ignored, so an unknown id returns null rather
			// than throwing.
			this.factories.TryGetValue(id, out factory);
			return factory;
		}

		public bool TryGetFactory(TypeIdentifier id, out VirtualColumnProducerFactory factory) {
			return this.factories.TryGetValue(id, out factory);
		}

		internal Int32 Count {
			get { return this.factories.Count; }
		}

		public IEnumerator<VirtualColumnProducerFactory> GetEnumerator() {
			return this.factories.Values.GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() {
			return this.GetEnumerator();
		}
	}
}
