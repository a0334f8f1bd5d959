/*
 * Final state of a disposed node, kept as one shared instance that has no owner. It serves as its
 * own snapshot info, where every snapshot operation throws InvalidOperationException and only
 * Generation returns a value.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel.State
{
	[DoNotUseOutsideAssembly]
	internal class DisposedNodeState : NodeState, ISnapshotInfo
	{
		private static readonly DisposedNodeState Singleton = new DisposedNodeState();

		/// <summary>
		/// Protected so each disposed subclass can create its own single instance.
		/// </summary>
		protected DisposedNodeState()
		{
		}

		public override DisposedNodeState AsDisposedNodeState => this;

		public override InternalNodeState InternalNodeState => InternalNodeState.Disposed;

		public static NodeState Create()
		{
			return Singleton;
		}

		public override IDocumentNodeOwner Owner => null;

		public override ISnapshotInfo SnapshotInfo => this;

		void ISnapshotInfo.ReleaseAsCurrentSnapshot(Node thisNode)
		{
			throw new InvalidOperationException();
		}

		void ISnapshotInfo.RemoveOwner(IDocumentNodeOwner owner, Node thisNode)
		{
			throw new InvalidOperationException();
		}

		void ISnapshotInfo.AddOwner(IDocumentNodeOwner owner)
		{
			throw new InvalidOperationException();
		}

		IDocumentNodeOwner ISnapshotInfo.GetOwner(int currentThreadGeneration)
		{
			throw new InvalidOperationException();
		}

		/// <summary>
		/// Reports the largest int as the generation instead of throwing.
		/// </summary>
		int ISnapshotInfo.Generation => int.MaxValue;

		bool ISnapshotInfo.IsSnapshotOfLive()
		{
			throw new InvalidOperationException();
		}
	}
}
