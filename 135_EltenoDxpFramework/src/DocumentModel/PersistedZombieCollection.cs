using System;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{

    /// <summary>
    /// A persisted zombiefied collection.
    /// </summary>
    [Serializable]
    [DoNotUseOutsideAssembly]
    [PersistenceVersion(3, 0)]
    internal sealed class PersistedZombieCollection<TNode> : ISerializable
    {
        /// <summary>
        /// Persisted form of an UndoableKeyedZombieCollection: the live nodes plus the zombie
        /// holders, stored side by side so both can be rebuilt after loading.
        /// </summary>
        private readonly TNode[] nodes;
        private readonly IZombieHolder[] zombies;

        /// <summary>
        /// Constructs a <see cref="PersistedZombieCollection{TNode}"/>.
        /// </summary>
        /// <param name="nodes">The nodes remaining in the collection.</param>
        /// <param name="zombies">The zombies in the collection.</param>
        public PersistedZombieCollection(TNode[] nodes, IZombieHolder[] zombies)
        {
            // Both arrays are stored as given, without copying; either may be null, and the loader
            // checks each for null before use.
            this.nodes = nodes;
            this.zombies = zombies;
        }

        /// <summary>
        /// Gets the nodes remaining in the collection.
        /// </summary>
        public TNode[] Nodes
        {
            get
            {
                return this.nodes;
            }
        }

        /// <summary>
        /// Gets the zombies in the collection.
        /// </summary>
        public IZombieHolder[] Zombies
        {
            get
            {
                return this.zombies;
            }
        }

        private PersistedZombieCollection(SerializationInfo info, StreamingContext context)
        {
            // The "Nodes" and "Zombies" names must match those written in GetObjectData, or
            // deserialization fails to find the values.
            this.nodes = (TNode[])info.GetValue("Nodes", typeof(TNode[]));
            this.zombies = (IZombieHolder[])info.GetValue("Zombies", typeof(IZombieHolder[]));
        }

        /// <summary>
        /// Populates a <see cref="SerializationInfo"/> with the data needed to serialize
        /// the target object.
        /// </summary>
        /// <param name="info">The <see cref="SerializationInfo"/> to populate with data.</param>
        /// <param name="context">The destination for this serialization.</param>
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // Typed as arrays so the ISerializable constructor can read them back with the same
            // declared types.
            info.AddValue("Nodes", this.nodes, typeof(TNode[]));
            info.AddValue("Zombies", this.zombies, typeof(IZombieHolder[]));
        }
    }
}
