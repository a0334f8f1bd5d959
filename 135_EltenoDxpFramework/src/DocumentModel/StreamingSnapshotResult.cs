/*
 * Pairs a computed value with a counted reference to a shared StreamingSnapshotResultHolder,
 * through which callers reach the snapshot and the live node. Dispose gives up this instance's
 * reference once, while Clone and Map each take a new reference for the instance they return.
 */
using System;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.JetBrainsAnnotations;

namespace Elteno.Dxp.Framework.DocumentModel
{
	internal sealed class StreamingSnapshotResult<TNode, TValue> : IDisposable
		where TNode : DocumentNode
	{
		private StreamingSnapshotResultHolder<TNode> streamingSnapshotResultHolder;
		private readonly TValue value;

		public StreamingSnapshotResult(StreamingSnapshotResultHolder<TNode> streamingSnapshotResultHolder,
			TValue value)
		{
			this.streamingSnapshotResultHolder = streamingSnapshotResultHolder;
			this.value = value;
		}

		public Snapshot<TNode> CurrentSnapshot
		{
			get
			{
				// After Dispose the holder field is null, so CurrentSnapshot, LiveNode and Read
				// throw ObjectDisposedException; Value stays readable.
				if (streamingSnapshotResultHolder == null)
					throw new ObjectDisposedException("StreamingSnapshotResult");
				return streamingSnapshotResultHolder?.CurrentSnapshot;
			}
		}

		public TNode LiveNode
		{
			get
			{
				if (streamingSnapshotResultHolder == null)
					throw new ObjectDisposedException("StreamingSnapshotResult");
				return streamingSnapshotResultHolder.LiveNode;
			}
		}

		public TValue Value
		{
			get { return value; }
		}

		public void Read([InstantHandle] Action<TNode> action)
		{
			if (streamingSnapshotResultHolder == null)
				throw new ObjectDisposedException("StreamingSnapshotResult");
			streamingSnapshotResultHolder.Read(action);
		}

		public void Dispose()
		{
			// Nulling the field makes repeated Dispose calls harmless, and the reference is
			// released only once.
			if (streamingSnapshotResultHolder != null)
			{
				streamingSnapshotResultHolder.DecRefCount();
				streamingSnapshotResultHolder = null;
			}
		}

		public StreamingSnapshotResult<TNode, TValue> Clone()
		{
			streamingSnapshotResultHolder.IncRefCount();
			return new StreamingSnapshotResult<TNode, TValue>(streamingSnapshotResultHolder, value);
		}

		public StreamingSnapshotResult<TNode, TResult> Map<TResult>(Func<TValue, TResult> func)
		{
			// func runs before the reference is taken, so if it throws, the count is left
			// unchanged.
			TResult newValue = func(value);
			streamingSnapshotResultHolder.IncRefCount();
			return new StreamingSnapshotResult<TNode, TResult>(streamingSnapshotResultHolder, newValue);
		}
	}
}
