using System;
using System.Diagnostics;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Layout
{
    /// <summary>
    /// Where a docked panel is placed: the region of the window and the panel's index in it.
    /// Immutable.
    /// </summary>
    [PersistenceVersion(1, 0)]
    [ApiVersion("4.0.0")]
    [Serializable]
    [DebuggerDisplay("Region: {region} | Index: {index}")]
    public sealed class DockingPlacement : ISerializable
    {
        private readonly PanelRegion region;
        private readonly int index;

        /// <summary>
        /// Creates a placement at the index in the region.
        /// </summary>
        [ApiVersion("4.0.0")]
        public DockingPlacement(PanelRegion region, int index)
        {
            this.region = region;
            this.index = index;
        }

        private DockingPlacement(SerializationInfo info, StreamingContext context)
        {
            region = (PanelRegion)info.GetValue("Region", typeof(PanelRegion));
            index = info.GetInt32("Index");
        }

        /// <summary>
        /// Gets the region the panel is docked in.
        /// </summary>
        [ApiVersion("4.0.0")]
        public PanelRegion Region
        {
            get { return region; }
        }

        /// <summary>
        /// Gets the index of the panel in its region.
        /// </summary>
        [ApiVersion("4.0.0")]
        public int Index
        {
            get { return index; }
        }

        /// <summary>
        /// Gets the placement in the same region with the index moved by the delta.
        /// </summary>
        internal DockingPlacement CreateModified(int indexDelta)
        {
            return new DockingPlacement(region, index + indexDelta);
        }

#pragma warning disable 612, 618
        /// <summary>
        /// Gets the docking placement part of a placement in the form of version 3.3.0.
        /// </summary>
        internal static DockingPlacement CreateBackwardCompatibility3_3_0DockingPlacement(PanelPlacement panelPlacement)
        {
            return new DockingPlacement(panelPlacement.Region, panelPlacement.Index);
        }
#pragma warning restore 612, 618

        /// <inheritdoc />
        public override bool Equals(object obj)
        {
            var other = obj as DockingPlacement;
            return other != null && region == other.region && index == other.index;
        }

        /// <inheritdoc />
        public override int GetHashCode()
        {
            return ((int)region * 397) ^ index;
        }

        void ISerializable.GetObjectData(SerializationInfo info, StreamingContext context)
        {
            info.AddValue("Region", region, typeof(PanelRegion));
            info.AddValue("Index", index);
        }
    }
}
