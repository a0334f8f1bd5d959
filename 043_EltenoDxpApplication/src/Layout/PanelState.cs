using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Layout
{
#pragma warning disable 612
    /// <summary>
    /// Describes the possible placement of a panel in a page.<para></para>
    /// The same panel must not be added or moved to a PanelPlacement more than once.<para></para>
    /// Instances of this class are readonly and also immutable if <see cref="IsDocked"/> is <see langword="true"/>
    /// </summary>
    /// <seealso cref="IPanelController"/>
	[PersistenceVersion(3, 0)]
    [ApiVersion("2.0")]
    [Serializable]
    [Obsolete("Use DockingPlacement(PanelRegion, int) and PanelState instead.")]
    [DebuggerDisplay("Region: {region} | Index: {index} | State: {state}")]
    public sealed class PanelPlacement : ISerializable
    {
        private readonly PanelRegion region;
        private readonly int index;
        private readonly PanelState state;

        /// <summary>
        /// Creates a new PanelPlacement describing a placement of a panel with <paramref name="index">index</paramref> in the specified <paramref name="region">region</paramref>.
        /// </summary>
        /// <param name="region">Document region to place the panel in.</param>
        /// <param name="index">Index (counted from 0) of the panel in the <paramref name="region">region</paramref>.</param>
        /// <param name="isDocked">Not used; the panel is always placed docked in the <paramref name="region">region</paramref>.</param>
        [ApiVersion("2.0")]
        [SuppressMessage("Microsoft.Design", "CA1062")]
        public PanelPlacement(PanelRegion region, int index, bool isDocked)
            : this(region, index, PanelState.Docked)
        {
        }

        internal PanelPlacement(PanelRegion region, int index, PanelState state)
        {
            // Only state is checked here. A null region is accepted.
            Robustness.ValidateArgumentNotNull("state", state);
            this.region = region;
            this.index = index;
            this.state = state;
        }

        private PanelPlacement(SerializationInfo info, StreamingContext context)
        {
            PersistenceVersionAttribute persistedVersion = context.GetPersistedVersion(info, typeof(PanelPlacement));
            // Version 3 and later store capitalized keys and a PanelState. Older data stores an
            // isDocked flag, which maps to Docked or to Floating.
            if (persistedVersion.GreaterThanOrEqual(3, 0))
            {
                region = (PanelRegion)info.GetValue("Region", typeof(PanelRegion));
                index = info.GetInt32("Index");
#pragma warning restore 612
                state = (PanelState) info.GetValue("State", typeof(PanelState));
            }
            else
            {
                region = (PanelRegion)info.GetValue("region", typeof(PanelRegion));
                index = info.GetInt32("index");
                bool isDocked = info.GetBoolean("isDocked");
                state = isDocked ? PanelState.Docked : PanelState.Floating;
            }
        }

        /// <summary>
        /// Gets the <see cref="PanelRegion">region</see> that this placement targets.
        /// </summary>
        [ApiVersion("2.0")]
        public PanelRegion Region
        {
            get { return region; }
        }

        /// <summary>
        /// Gets the index - counted from 0 - of the target <see cref="Panel">panel</see> when placed in the target <see cref="PanelRegion">region</see>.
        /// </summary>
        [ApiVersion("2.0")]
        public int Index
        {
            get { return index; }
        }

        /// <summary>
        /// Gets a value indicating if the target <see cref="Panel">panel</see> will be docked or not when placed in the target <see cref="PanelRegion">region</see>.
        /// </summary>
        /// <seealso cref="IDockingPanelController"/>
        [ApiVersion("2.0")]
        public bool IsDocked
        {
            // Both Popover and Floating report false here.
            get { return state == PanelState.Docked; }
        }

        internal PanelState State
        {
            get { return state; }
        }

        /// <summary>
		/// Gets the object data to serialize.
		/// </summary>
		/// <param name="info">The serialization information object to hold the serialized data.</param>
		/// <param name="context">The context information about the source or destination.</param>
		[ApiVersion("3.3.0")]
        public void GetObjectData(SerializationInfo info, StreamingContext context)
        {
			info.AddValue("Region", region, typeof(PanelRegion));
        	info.AddValue("Index", index);
        	info.AddValue("State", state, typeof(PanelState));
        }
    }

    /// <summary>
    /// Describes the possible states of a panel in a page.
    /// </summary>
    [PersistenceVersion(8, 0)]
    [Immutable]
    [Serializable]
    [ApiVersion("4.0.0")]
    public abstract class PanelState: IObjectReference
    {
        internal PanelState()
        {
        }

        /// <summary>
        /// Panel is docked and return true for the IsDocked property in the PanelPlacement for backwards compatibility.
        /// </summary>
        [ApiVersion("4.0.0")]
        public static readonly PanelState Docked = new DockedPanelState();

        /// <summary>
        /// Panel is a popover and return false for the IsDocked property in the PanelPlacement for backwards compatibility.
        /// </summary>
        [ApiVersion("4.0.0")]
        public static readonly PanelState Popover = new PoppedPanelState();

#pragma warning disable 612
		/// <summary>
        /// Panel is a floating panel and return false for the IsDocked property in the PanelPlacement for backwards compatibility.
		/// <para></para>
		/// As of 7.0, floating panels are no longer supported, this state will make the panel appear as a popover.
        /// </summary>
        [Obsolete("Floating panels are not supported as of 7.0.")]
        internal static readonly PanelState Floating = new FloatingPanelState();
#pragma warning restore 612

        [Serializable]
        [PersistenceVersion(8, 0)]
        [Immutable]
        [Obsolete("Floating panels are not supported as of 7.0.")]
        private sealed class FloatingPanelState : PanelState
        {
            public FloatingPanelState() { }
        }

        [Serializable]
        [PersistenceVersion(8, 0)]
        [Immutable]
        private sealed class DockedPanelState : PanelState
        {
            public DockedPanelState()
            {
            }
        }

        [Serializable]
        [PersistenceVersion(8, 0)]
        [Immutable]
        private sealed class PoppedPanelState : PanelState
        {
            public PoppedPanelState()
            {
            }
        }

        /// <summary>
        /// Deserialization swaps every copy for the shared static instance. This keeps reference
        /// comparisons such as state == PanelState.Docked working after a round trip.
        /// </summary>
        object IObjectReference.GetRealObject(StreamingContext context)
        {
            if (this is DockedPanelState)
            {
                return Docked;
            }
            if (this is PoppedPanelState)
            {
                return Popover;
            }
            if (this is FloatingPanelState)
            {
                return Floating;
            }
            // Null is returned for any other subclass. The constructor is internal, so no other
            // subclass can exist outside the assembly.
            return null;
        }

        [SuppressMessage("Microsoft.Design", "CA1062")]
        internal static PanelState CreateBackwardCompatibility3_3_0PanelState(PanelPlacement panelPlacement)
        {
            return panelPlacement.State;
        }
    }


}
