/*
 * Keeps per-node snapshot lists as plain Node arrays in the order they were added, with null
 * standing for "no snapshots", and wraps one such array in a locking object. Each change builds a
 * new array instead of writing into the old one, so a reader holding the previous reference keeps
 * seeing it unchanged. SnapshotMultiplexorCollection replaces its field under lock(this), while
 * GetNode reads the field without the lock. Lookups return either the newest snapshot at or below
 * a thread's generation, or the newest snapshot if it is a snapshot of live.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Elteno.Dxp.Framework.Commands;
using Elteno.Dxp.Framework.DocumentModel.Snapshots;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.DocumentModel
{
	[DoNotUseOutsideAssembly]
	internal static class SnapshotMultiplexorArray
	{
		internal static Node GetNode(Node[] snapshots, int currentThreadGeneration)
		{
			if (snapshots == null || snapshots.Length == 0)
			{
				return null;
			}
			else
			{
				// Scans from the newest end and stops at the first snapshot whose generation does
				// not exceed the thread's. For generations [3, 5, 8] and thread generation 6,
				// index 2 is skipped and the generation-5 node is returned. Callers need at least
				// one snapshot at or below the generation, because the loop has no lower bound.
				int i = snapshots.Length - 1;
				while(true)
				{
					if (snapshots[i].NodeInternals.Generation <= currentThreadGeneration)
					{
						break;
					}
					--i;
				}
				return snapshots[i];
			}
		}

		internal static Node[] AddNode(Node[] snapshots, Node node)
		{
			if (snapshots == null)
			{
				return new[] { node };
			}
			else
			{
				var n = snapshots.Length;
				var newArray = snapshots;
				// Array.Resize allocates a new array of length n + 1 and copies into it, leaving
				// the caller's original array untouched.
				Array.Resize(ref newArray, n + 1);
				newArray[n] = node;
				return newArray;
			}
		}

		internal static Node[] Remove(Node[] snapshotArray, Node node)
		{
			if(snapshotArray == null)
			{
				throw ExceptionHelper.InvalidOperation("Tried to remove a snapshot of a node that does not have any snapshots.");
			}
			var snapshotArrayArrayLength = snapshotArray.Length;
			// Removing the only snapshot returns null rather than an empty array, which is how
			// IsEmpty and GetNode recognize "no snapshots".
			if(snapshotArrayArrayLength == 1)
			{
				if(snapshotArray[0] != node)
				{
					throw ExceptionHelper.InvalidOperation("Tried to remove an incorrect node.");
				}
				return null;
			}
			// Copies every other element into an array one shorter than the input, so the
			// remaining snapshots keep their original order.
			var newSnapshotsArray = new Node[snapshotArrayArrayLength - 1];
			var newSnapshotArrayLength = 0;
			var nodeFound = false;
			for(var i = 0; i < snapshotArrayArrayLength; i++)
			{
				var n = snapshotArray[i];
				if(n != node)
				{
					newSnapshotsArray[newSnapshotArrayLength] = n;
					newSnapshotArrayLength++;
				}
				else
				{
					nodeFound = true;
				}
			}
			if(!nodeFound)
			{
				throw ExceptionHelper.InvalidOperation("Tried to remove an incorrect node.");
			}
			return newSnapshotsArray;
		}

		internal static bool IsEmpty(Node[] snapshots)
		{
			return snapshots == null;
		}

		internal static Node GetCurrentSnapshot(Node[] snapshots)
		{
			Node latestSnapshot = null;
			if(snapshots != null)
			{
				var snapshotCount = snapshots.Length - 1;
				if(snapshotCount >= 0)
				{
					latestSnapshot = snapshots[snapshotCount];
				}
			}
			// The newest snapshot is returned only while its snapshot info marks it as a snapshot
			// of live; otherwise, or when there are no snapshots, the result is null.
			if(latestSnapshot != null && latestSnapshot.NodeInternals.NodeState.SnapshotInfo.IsSnapshotOfLive())
			{
				return latestSnapshot;
			}
			return null;
		}

		internal static void AddNullValueToSnapshots(NullableUndoablePropertyNullValue nullValue, Node[] snapshots)
		{
			if(snapshots != null)
			{
				for(var i = 0; i < snapshots.Length; i++)
				{
					var snapshot = snapshots[i];
					snapshot.NodeInternals.NodeState.AddNullValueToChildren(nullValue);
				}
			}
		}

		internal static void UpdateValiditySpanInSnapshots(Node[] snapshots, int snapshotGeneration, DocumentViewKey documentViewKey, ValiditySpan validitySpan)
		{
			if(snapshots == null || snapshots.Length == 0)
			{
				return;
			}
			// Walks from the newest snapshot to the oldest and stops at the first one whose state
			// returns false, leaving all older snapshots unchanged.
			for(var i = snapshots.Length; i > 0;)
			{
				i = i - 1;
				if(!snapshots[i].NodeInternals.NodeState.UpdateValiditySpanInSnapshots(snapshotGeneration, documentViewKey, validitySpan))
				{
					return;
				}
			}
		}
	}

	[DoNotUseOutsideAssembly]
	internal class SnapshotMultiplexorCollection
	{
		private Node[] snapshots;

		public SnapshotMultiplexorCollection(Node[] snapshots)
		{
			this.snapshots = snapshots;
		}

		public static SnapshotMultiplexorCollection CreateOverride(SnapshotMultiplexor snapshotMultiplexor)
		{
			return snapshotMultiplexor.CreateOverride();;
		}

		internal void AddNode(Node node)
		{
			lock(this)
			{
				snapshots = SnapshotMultiplexorArray.AddNode(snapshots, node);
			}
		}

		internal void Remove(Node node)
		{
			lock(this)
			{
				snapshots = SnapshotMultiplexorArray.Remove(snapshots, node);
			}
		}

		/// <summary>
		/// Reads the field without the lock; the other methods only replace the array reference and
		/// never write into an array already stored there.
		/// </summary>
		internal Node GetNode(int currentThreadGeneration)
		{
			return SnapshotMultiplexorArray.GetNode(snapshots, currentThreadGeneration);
		}

		internal Node GetCurrentSnapshot()
		{
			lock(this)
			{
				return SnapshotMultiplexorArray.GetCurrentSnapshot(snapshots);
			}
		}

		internal bool IsEmpty()
		{
			lock(this)
			{
				return SnapshotMultiplexorArray.IsEmpty(snapshots);
			}
		}

		internal void AddNullValueToSnapshots(NullableUndoablePropertyNullValue nullValue)
		{
			lock(this)
			{
				SnapshotMultiplexorArray.AddNullValueToSnapshots(nullValue, snapshots);
			}
		}

		internal void UpdateValiditySpanInSnapshots(int snapshotGeneration, DocumentViewKey documentViewKey, ValiditySpan validitySpan)
		{
			lock(this)
			{
				SnapshotMultiplexorArray.UpdateValiditySpanInSnapshots(snapshots, snapshotGeneration, documentViewKey, validitySpan);
			}
		}
	}
}
