/*
 * Sorts an array of data blocks by first sorting each block on its own and then merging adjacent
 * sorted runs of blocks pairwise until a single run remains, optionally moving a parallel array of
 * value blocks in step with the keys. Both Sort overloads call SortBlocks and then call
 * SortClusters once per pass. Each pass turns a list of run start indices into a new block array
 * and a halved list of run starts. MergeSort merges two runs while holding only the current block
 * of each run locked, recycling consumed input blocks for output. Afterwards the
 * FirstIndex/LastIndex ranges are renumbered, and progress and cancellation are checked after
 * every block sort and every merge pass.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ApplicationModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Collections
{
	/// <summary>
	/// Stateless entry point: callers pass blocks by ref because merging builds new arrays and may
	/// drop empty blocks, so the array handed back can be shorter than the one given.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal static class BlockAwareSorter		
	{
		/// <summary>
		/// Sort a data block collection using a stable merge sorting algorithm. The sort is blockaware, 
		/// to be able to sort data without loading the whole data set into memory.
		/// </summary>
		internal static void Sort<T>(ref DataBlock<T>[] blocksToSort, IComparer<T> comparer)
		{

			// Chooses between the fixed-size merge, which keeps the input block shape, and the
			// variable-size merge, which cuts output blocks by byte size.
			bool isFixedSize = DataType.HasFixedSize(typeof(T));
			DataBlock<T>[] dataBlocks = blocksToSort;
			
			using (Timing.BeginBlock("BlockAwareSorter.Sort"))
			{
				using (Timing.BeginBlock("BlockAwareSorter.Sort.SortBlocks"))
				{
					// No value blocks here, so each block gets a plain Array.Sort; stability
					// inside a block is not requested in this overload.
					SortBlocks<T, int>(dataBlocks, null, comparer, false);
				}

				// Every block starts as its own sorted run, so the run start list is simply
				// 0..n-1.
				List<int> clusterIndex = new List<int>(dataBlocks.Length);
				for (int i = 0; i < dataBlocks.Length; i++)
				{
					clusterIndex.Add(i);
				}

				int numberOfBlocks = clusterIndex.Count;
				int numberOfMerges = 0;

				// Counts the halvings down to one run, used only as the progress total; for 8
				// blocks this gives 8→4→2→1, three passes.
				while (numberOfBlocks > 1)
				{
					numberOfBlocks /= 2;
					numberOfMerges++;
				}

				ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_BlockAwareMergeSort, numberOfMerges,
					new SimpleDeterminateProgressFormatter(Resources.Progress_BlockAwareMergeSort), delegate
						{
							// A one-element placeholder array so SortClusters can take its value
							// arguments by ref; with useValueList false it is never read.
							DataBlock<int>[] emptyValueBlock = new DataBlock<int>[1];
							while (clusterIndex.Count > 1)
							{
								using (Timing.BeginBlock("BlockAwareSorter.Sort.SortClusters"))
								{
									// Each pass returns the start indices of the merged runs in
									// the newly built dataBlocks array; the loop ends once a
									// single run is left.
									clusterIndex = SortClusters(clusterIndex, ref dataBlocks, ref emptyValueBlock, comparer, isFixedSize, false);
								}
								ProgressService.CurrentProgress.TryReportProgress();
								ProgressService.CurrentProgress.CheckCancel();
							}
						});
				
				// Re-establish block indexes
				int firstIndex = 0;
				// Blocks are laid out back to back in sort order, so each block covers the next
				// Count positions; counts 4 and 3 give ranges 0–3 and 4–6, and an empty block gets
				// LastIndex one below its FirstIndex.
				for (int i = 0; i < dataBlocks.Length; i++)
				{
					dataBlocks[i].FirstIndex = firstIndex;
					firstIndex += dataBlocks[i].Count - 1;
					dataBlocks[i].LastIndex = firstIndex;
					firstIndex++;
				}
			}

			// Hands back the rebuilt array, since SortClusters replaced the original reference on
			// every pass.
			blocksToSort = dataBlocks;
		}

		/// <summary>
		/// Sort a data block collection using a stable merge sorting algorithm. The sort is blockaware, 
		/// to be able to sort data without loading the whole data set into memory. The valueblocks are a parallel collection 
		/// that will be moved in position, following how the dataBlocks is rearranged.
		/// </summary>
		internal static void Sort<TKey, TValue>(ref DataBlock<TKey>[] dataBlocks, ref DataBlock<TValue>[] valueBlocks, IComparer<TKey> comparer)
		{

			// Same algorithm as the single-array overload, but value block i always travels with
			// key block i, and ties keep their input order.
			bool isFixedSize = DataType.HasFixedSize(typeof(TKey));
			DataBlock<TKey>[] blocksToSort = dataBlocks;
			DataBlock<TValue>[] valueBlocksToSort = valueBlocks;

			using (Timing.BeginBlock("BlockAwareSorter.Sort"))
			{
				using (Timing.BeginBlock("BlockAwareSorter.Sort.SortBlocks"))
				{
					// Stable in-block sort, so values with equal keys keep their original relative
					// order before merging.
					SortBlocks(blocksToSort, valueBlocksToSort, comparer, true);
				}
				List<int> clusterIndex = new List<int>(blocksToSort.Length);
				for (int i = 0; i < blocksToSort.Length; i++)
				{
					clusterIndex.Add(i);
				}

				int numberOfBlocks = clusterIndex.Count;
				int numberOfMerges = 0;

				while (numberOfBlocks > 1)
				{
					numberOfBlocks /= 2;
					numberOfMerges++;
				}

				ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_BlockAwareMergeSort, numberOfMerges,
					new SimpleDeterminateProgressFormatter(Resources.Progress_BlockAwareMergeSort), delegate
						{
							while (clusterIndex.Count > 1)
							{
								using (Timing.BeginBlock("BlockAwareSorter.Sort.SortClusters"))
								{
									// SortClusters rebuilds both arrays through ref in the same
									// order, keeping the key and value arrays index-aligned after
									// each pass.
									clusterIndex = SortClusters(clusterIndex, ref blocksToSort, ref valueBlocksToSort, comparer, isFixedSize, true);
								}
								ProgressService.CurrentProgress.TryReportProgress();
								ProgressService.CurrentProgress.CheckCancel();
							}
						});
                

				// Re-establish block indexes
				int firstIndex = 0;
				for (int i = 0; i < blocksToSort.Length; i++)
				{
					blocksToSort[i].FirstIndex = firstIndex;
					// Value blocks get the same ranges as their key blocks because their counts
					// match one to one.
					valueBlocksToSort[i].FirstIndex = firstIndex;
					firstIndex += blocksToSort[i].Count - 1;
					blocksToSort[i].LastIndex = firstIndex;
					valueBlocksToSort[i].LastIndex = firstIndex;
					firstIndex++;
				}
			}
			dataBlocks = blocksToSort;
			valueBlocks = valueBlocksToSort;
		}

		/// <summary>
		/// Sorts the contents of each block in place; when valueBlocks is given, the value array is
		/// reordered exactly as its key array is.
		/// </summary>
		private static void SortBlocks<TKey, TValue>(DataBlock<TKey>[] dataBlocks, DataBlock<TValue>[] valueBlocks, IComparer<TKey> comparer, bool useStableSort)
		{
			ProgressService.CurrentProgress.ExecuteSubtask(Resources.ProgressTitle_BlockAwareBlockSort, dataBlocks.Length,
				new SimpleDeterminateProgressFormatter(Resources.Progress_BlockAwareBlockSort), delegate
				{
					for (int i = 0; i < dataBlocks.Length; i++)
					{
						// Base values only needed if value blocks are present.
						TValue[] valueBase = null;

						dataBlocks[i].Lock();
						TKey[] blockBase = (TKey[])(object)dataBlocks[i].Block;


						if (valueBlocks != null)
						{
							// The keys and values must pair element for element; otherwise the
							// paired sort would misalign or fail, so a size mismatch is rejected.
							if (blockBase.Length != valueBlocks[i].Count)
							{
								throw new ArgumentException("BlockAwareSorter called with pair of blocks with different size.");
							}
							valueBlocks[i].Lock();
							valueBase = (TValue[])(object)valueBlocks[i].Block;

							if (useStableSort)
							{
								// Sorter with SorterPolicy.Stable is used when ties must keep
								// input order; Array.Sort is not stable.
								Sorter.Sort(blockBase, valueBase, 0, blockBase.Length, comparer, SorterPolicy.Stable);
							}
							else
							{
								// Array.Sort with an items array moves each value alongside its
								// key.
								Array.Sort(blockBase, valueBase, comparer);
							}
						}
						else
						{
							Array.Sort(blockBase, comparer);
						}

						// The block was rewritten in place, so any storage-linked paging record is
						// flagged dirty before the block is unlocked.
						if (dataBlocks[i].DataStorageLinkItem != null)
						{
							dataBlocks[i].DataStorageLinkItem.PagingInfo.Dirty = true;
						}
                        
						dataBlocks[i].Unlock();
						if (valueBlocks != null)
						{
							if (valueBlocks[i].DataStorageLinkItem != null)
							{
								valueBlocks[i].DataStorageLinkItem.PagingInfo.Dirty = true;
							}
							valueBlocks[i].Unlock();
						}

						ProgressService.CurrentProgress.TryReportProgress();
						ProgressService.CurrentProgress.CheckCancel();
					}
				});
		}

		/// <summary>
		/// Performs one merge pass: clusterIndex holds the first block index of each sorted run in
		/// dataBlocks, and the return value holds the run starts in the new array. Blocks with
		/// Count 0 inside paired runs are left out of the result.
		/// </summary>
		private static  List<int> SortClusters<TKey, TValue>(List<int> clusterIndex, ref DataBlock<TKey>[] dataBlocks, ref DataBlock<TValue>[] valueBlocks, IComparer<TKey> comparer, bool isFixedSize, bool useValueList)
		{
			List<DataBlock<TKey>> mergedCluster;
			List<LinkedList<DataBlock<TKey>>> clusterToMerge = new List<LinkedList<DataBlock<TKey>>>(2);
			MergeSort<TKey, TValue> mergeToPerform;

			List<DataBlock<TKey>> newDataVector = new List<DataBlock<TKey>>(dataBlocks.Length);

			List<LinkedList<DataBlock<TValue>>> valueClusterToMerge = new List<LinkedList<DataBlock<TValue>>>(2);

			List<DataBlock<TValue>> mergedValueCluster = null;

			List<DataBlock<TValue>> newValuesVector2 = new List<DataBlock<TValue>>(dataBlocks.Length);

			// Start position in the new array of the next output run; it advances by the size of
			// each merged run, not by input block counts, because empty blocks can be dropped.
			int startClusterIndex = clusterIndex[0];
			int clusterToMergeIndex = 0;
			int visitedBlocks = 0;
			int nextStep = 0;

			// The run start list for the next pass, built in the same order as newDataVector.
			List<int> rightListing = new List<int>(clusterIndex.Count);
			// A pair is only formed while at least two runs remain from the current position; an
			// odd last run is handled after the loop.
			while (clusterToMergeIndex < clusterIndex.Count - 1)
			{
				// Setup cluster map for merging
				rightListing.Add(startClusterIndex);
				// Just adding two blocks to merge , can only merge two and two.
				for (int newCluster = 0; newCluster < 2; newCluster++)
				{
					clusterToMerge.Add(new LinkedList<DataBlock<TKey>>());
					if (useValueList)
					{
						valueClusterToMerge.Add(new LinkedList<DataBlock<TValue>>());
					}

					int clusterLimiter;

					// A run ends just before the next run's start; the last run extends to the
					// final block.
					if ((clusterToMergeIndex < clusterIndex.Count - 1))
					{
						clusterLimiter = clusterIndex[clusterToMergeIndex + 1] - 1;
					}
					else
					{
						clusterLimiter = dataBlocks.Length -1;
					}

					for (int i = clusterIndex[clusterToMergeIndex]; i <= clusterLimiter; i++)
					{
						// Only non-empty blocks are queued, so MergeSort never opens an empty
						// block; visitedBlocks still counts every block so the tail copy after the
						// loop starts at the right index.
						if (dataBlocks[i].Count > 0)
						{
							clusterToMerge[newCluster].AddLast(dataBlocks[i]);
							if (useValueList)
							{
								valueClusterToMerge[newCluster].AddLast(valueBlocks[i]);
							}
						}
						visitedBlocks++;
					}
										
					//Increase the step to take when dividing the blocks into clusters
					clusterToMergeIndex++;

				}
				// Carry out the merging
				if (clusterToMerge[0].Count == 0 || clusterToMerge[1].Count == 0)
				{
					// If one side has no data the other side is already sorted, so the two runs
					// are simply concatenated with no merge.
					mergedCluster = new List<DataBlock<TKey>>(clusterToMerge[0]);
					mergedCluster.AddRange(clusterToMerge[1]);
					if (useValueList)
					{
						mergedValueCluster = new List<DataBlock<TValue>>(valueClusterToMerge[0]);
						mergedValueCluster.AddRange(valueClusterToMerge[1]);
					}
				}
				else
				{
					if (useValueList)
					{
						// Left run first: MergeSort favours list 0 on equal keys, which keeps the
						// merge stable across runs.
						mergeToPerform = new MergeSort<TKey, TValue>(clusterToMerge[ 0 ], clusterToMerge[ 1 ], valueClusterToMerge[ 0 ], valueClusterToMerge[ 1 ], comparer, isFixedSize );
					}
					else
					{
						mergeToPerform = new MergeSort<TKey, TValue>(clusterToMerge[ 0 ], clusterToMerge[ 1 ], null, null , comparer, isFixedSize);
					}

					mergedCluster = mergeToPerform.Sort();

					if (useValueList)
					{
						mergedValueCluster = mergeToPerform.ResultIndexesVector;
					}
				}

				// Example: merging runs of 2 and 3 output blocks moves the next run start from 0
				// to 5.
				startClusterIndex += mergedCluster.Count;

				for (int i = 0; i < mergedCluster.Count; i++)
				{
					newDataVector.Add(mergedCluster[i]);

					if (useValueList)
					{
						newValuesVector2.Add(mergedValueCluster[i]);
					}

					nextStep++;
				}
				// The pair lists are cleared so the next pair starts again at positions 0 and 1.
				clusterToMerge.Clear();

				if (useValueList)
				{
					valueClusterToMerge.Clear();
				}

			}

			//Add boundaries for any non-existent clusters that were cut off earlier.
			if ( visitedBlocks < dataBlocks.Length)
			{
				// With an odd number of runs, the last run is copied unchanged, empty blocks
				// included, and becomes its own run; runs [0,1,2] with three blocks give [0,2]
				// after one pass.
				rightListing.Add(startClusterIndex);
				for (; visitedBlocks < dataBlocks.Length; visitedBlocks++)
				{
					newDataVector.Add(dataBlocks[visitedBlocks]);
					if (useValueList)
					{
						newValuesVector2.Add(valueBlocks[visitedBlocks]);
					}
				}

			}
			dataBlocks = newDataVector.ToArray();

			if (useValueList)
			{
				valueBlocks = newValuesVector2.ToArray();
			}

			// One entry left means the whole array is a single sorted run.
			return rightListing;
		}

		/// <summary>
		/// Execute the sorting
		/// </summary>
		/// <typeparam name="TKey">The key data type.</typeparam>
		/// <typeparam name="TValue">The value data type.</typeparam>
		internal class MergeSort<TKey, TValue>
		{
			/// <summary>
			/// Index 0 is the earlier run and index 1 the later one; each list's first node is the
			/// block currently being read.
			/// </summary>
			private LinkedList<DataBlock<TKey>>[] sourceLists = new LinkedList<DataBlock<TKey>>[2];
			private LinkedList<DataBlock<TValue>>[] valueMappingLists;

			private int sizeOfLastBlock;
			private int blocksInLists;

			private IComparer<TKey> comparer;
			private bool isFixedSize;

			private LinkedList<DataBlock<TKey>> freePool;
			private LinkedList<DataBlock<TValue>> freeValuesPool;

			private List<DataBlock<TKey>> resultVector;
			private List<DataBlock<TValue>> resultValuesVector;

			private int sourceIndex0;
			private int sourceIndex1;

			private TKey[][] keyBlocks;
			private TValue[][] valueBlocks;

			private int valuesLeft;
			private int itemsPerBlock;
			private bool useValueBlocks;

			/// <summary>
			/// Sets up a merge of two sorted runs of blocks; the key lists must both hold at least
			/// one non-empty block, since their first and last nodes are read here and in Sort.
			/// </summary>
			public MergeSort(LinkedList<DataBlock<TKey>> sourceList1, LinkedList<DataBlock<TKey>> sourceList2, LinkedList<DataBlock<TValue>> sourceIndexesList1, LinkedList<DataBlock<TValue>> sourceIndexesList2,
							 IComparer<TKey> comparer, bool isFixedSize)
			{
				// TValue must be fixed-size even when no value lists are passed, because value
				// output blocks are always FixedSizedDataBlock.
				if (!DataType.HasFixedSize(typeof(TValue)))
				{
					throw new ArgumentException("MergeSort constructor only accepts fixed size data type for secondary list.");
				}

				sourceLists = new LinkedList<DataBlock<TKey>>[] { sourceList1, sourceList2  };
				valueMappingLists = new LinkedList<DataBlock<TValue>>[] { sourceIndexesList1, sourceIndexesList2 };

				freePool = new LinkedList<DataBlock<TKey>>();
				freeValuesPool = new LinkedList<DataBlock<TValue>>();
				resultVector = new List<DataBlock<TKey>>();
				resultValuesVector = new List<DataBlock<TValue>>();
				keyBlocks = new TKey[2][];
				valueBlocks = new TValue[2][];

				// The final fixed-size output block is given the same length as the last input
				// block, so output sizes match the input pattern.
				sizeOfLastBlock = sourceList2.Last.Value.Count;
				// In the fixed-size merge the number of output blocks is capped at this total
				// input block count.
				blocksInLists = sourceList1.Count + sourceList2.Count;

				this.isFixedSize = isFixedSize;
				this.comparer = comparer;

				// Value lists are carried only when both are supplied.
				if (sourceIndexesList1 == null || sourceIndexesList2 == null)
				{
					useValueBlocks = false;
				}
				else
				{
					useValueBlocks = true;
				}
			}

			/// <summary>
			/// Runs the sorting.
			/// </summary>
			/// <returns><see cref="List{DataBlock}"/> with sorted blocks.</returns>
			internal List<DataBlock<TKey>> Sort()
			{
				// Total item count across both runs; the merge loops stop when it reaches zero.
				for (int i = 0; i < 2; i++)
				{
					foreach (DataBlock<TKey> block in sourceLists[i])
					{
						valuesLeft += block.Count;
					}                    
				}

				// Only the head block of each list is locked and cached as an array; later blocks
				// are locked one at a time by GetNextBlocks.
				for (int i = 0; i < 2; i++)
				{

					sourceLists[i].First.Value.Lock();
					keyBlocks[i] = (TKey[])(object)sourceLists[i].First.Value.Block;

					if (useValueBlocks)
					{
						valueMappingLists[i].First.Value.Lock();
						valueBlocks[i] = (TValue[])(object)valueMappingLists[i].First.Value.Block;
					}
				}

				sourceIndex0 = 0;
				sourceIndex1 = 0;

				if (isFixedSize)
				{
					SortFixedSize();
				}
				else
				{
					SortVariableSize();
				}

				// Consumed input blocks that were pooled but not reused as output are disposed
				// unless DisposableContent is set.
				foreach (DataBlock<TKey> block in this.freePool)
				{
					if (!block.DisposableContent)
					{
						block.Dispose();
					}
				}

				foreach (DataBlock<TValue> block in this.freeValuesPool)
				{
					if (!block.DisposableContent)
					{
						block.Dispose();
					}
				}

				return resultVector;
			}

			/// <summary>
			/// List of block orderings corresponding to the sorted key blocks.
			/// </summary>
			internal List<DataBlock<TValue>> ResultIndexesVector
			{
				get
				{
					return resultValuesVector;
				}
			}

			/// <summary>
			/// Merges into output blocks sized like the inputs: each output block is filled to its
			/// array length before the next is opened.
			/// </summary>
			private void SortFixedSize()
			{
				// the key values that were sorted
				TKey[] res = null;
				TKey[] val0 = keyBlocks[0];
				TKey[] val1 = keyBlocks[1];

				int src0RemainingSize = val0.Length;
				int src1RemainingSize = val1.Length;

				// Values
				TValue[] resIdx = null;
				TValue[] valIdx0 = valueBlocks[0];
				TValue[] valIdx1 = valueBlocks[1];

				int storedResults = 0;
				// Output block length is taken from the first block of the left run.
				itemsPerBlock = sourceLists[0].First.Value.Count;

				// The first output block is created and locked up front so the loop can always
				// write into res.
				FixedSizedDataBlock<TKey> result = new FixedSizedDataBlock<TKey>(new TKey[itemsPerBlock], 0);
				result.Lock();
				res = (TKey[])(object)result.Block;
				resultVector.Add(result);

				if (useValueBlocks)
				{
					FixedSizedDataBlock<TValue> resultIndices = new FixedSizedDataBlock<TValue>(new TValue[itemsPerBlock], 0);
					resultIndices.Lock();
					resultValuesVector.Add(resultIndices);
					resIdx = (TValue[])(object)resultIndices.Block;
				}

				int ad = 0;
				while (valuesLeft > 0)
				{
					// An index of -1 marks an exhausted run; ties take from run 0, keeping earlier
					// items first.
					if (sourceIndex1 < 0 || (sourceIndex0 >= 0 && comparer.Compare(val0[sourceIndex0], val1[sourceIndex1]) <= 0))
					{
						res[ad] = val0[sourceIndex0];
						if (useValueBlocks)
						{
							resIdx[ad] = valIdx0[sourceIndex0];
						}

						sourceIndex0++;
						if (sourceIndex0 >= src0RemainingSize)
						{
							// GetNextBlocks returns 0 with a new array or -1 at the end of the
							// run; the remaining size is refreshed only when a new block was
							// loaded.
							sourceIndex0 = GetNextBlocks(ref val0, ref valIdx0, 0, sourceIndex0);
							if (sourceIndex0 == 0)
							{
								src0RemainingSize = val0.Length;
							}
						}
					}
					else
					{
						res[ad] = val1[sourceIndex1];
						if (useValueBlocks)
						{
							resIdx[ad] = valIdx1[sourceIndex1];
						}

						sourceIndex1++;
						if (sourceIndex1 >= src1RemainingSize)
						{
							sourceIndex1 = GetNextBlocks(ref val1, ref valIdx1, 1, sourceIndex1);
							if (sourceIndex1 == 0)
							{
								src1RemainingSize = val1.Length;
							}
						}

					}
					valuesLeft--;
					ad++;

					// Add remaining data to resultVector if all data has been sorted in result block
					if (ad >= res.Length)
					{
						// A full output block is unlocked at once so only the current output block
						// stays locked.
						resultVector[storedResults].Unlock();
						if (useValueBlocks)
						{
							resultValuesVector[storedResults].Unlock();
						}
						storedResults++;

						//  End result vector with the last result block if it is about to add empty results. (can be empty
						//  because blocksizes are not always properly balanced after deletion )
						if (blocksInLists > storedResults)
						{
							FixedSizedDataBlock<TKey> newResult = null;
							FixedSizedDataBlock<TValue> newResultIndices = null;

							// Picks the next output block: the last one gets sizeOfLastBlock
							// items; otherwise a fully consumed input block from the pool is
							// reused, or a new block of itemsPerBlock items is created. With input
							// counts 4, 4, 4, 3 this yields outputs of 4, 4, 4, 3.
							if (blocksInLists - storedResults == 1)
							{
								newResult = new FixedSizedDataBlock<TKey>(new TKey[sizeOfLastBlock], 0);

								if (useValueBlocks)
								{
									newResultIndices = new FixedSizedDataBlock<TValue>(new TValue[sizeOfLastBlock], 0);
								}
							}
							else if (freePool.Count > 0)
							{
								// Pooled blocks have itemsPerBlock elements and were read to the
								// end before pooling, so overwriting them loses no unread data.
								newResult = (FixedSizedDataBlock<TKey>)freePool.Last.Value;
								freePool.RemoveLast();

								if (useValueBlocks)
								{
									// The value pool is drained alongside the key pool, assuming
									// both pools hold the same number of blocks.
									newResultIndices = (FixedSizedDataBlock<TValue>)freeValuesPool.Last.Value;
									freeValuesPool.RemoveLast();
								}
							}
							else
							{
								newResult = new FixedSizedDataBlock<TKey>(new TKey[itemsPerBlock], 0);

								if (useValueBlocks)
								{
									newResultIndices = new FixedSizedDataBlock<TValue>(new TValue[itemsPerBlock], 0);
								}
							}


							newResult.Lock();

							if (useValueBlocks)
							{
								newResultIndices.Lock();
							}

							resultVector.Add(newResult);
							res = (TKey[])(object)newResult.Block;

							if (useValueBlocks)
							{
								resultValuesVector.Add(newResultIndices);
								resIdx = (TValue[])(object)newResultIndices.Block;
							}
						}
						// Writing restarts at position 0 of the new block.
						ad = 0;
					}
				}
			}

			/// <summary>
			/// Merges keys of varying size, cutting an output block whenever the next key would
			/// push its byte total past DataBlockStorage.BlockSizeInPageFile; the number of output
			/// blocks may differ from the input.
			/// </summary>
			private void SortVariableSize()
			{
				List<TKey> res = null;
				TKey[] val0 = keyBlocks[0];
				TKey[] val1 = keyBlocks[1];

				List<TValue> resIdx = null;
				TValue[] valIdx0 = valueBlocks[0];
				TValue[] valIdx1 = valueBlocks[1];

				int size = 0;
				// Initial capacity of twice a source block's count; the lists grow as needed.
				res = new List<TKey>(2 * sourceLists[0].First.Value.Count);

				if (useValueBlocks)
				{
					resIdx = new List<TValue>(2 * sourceLists[0].First.Value.Count);
				}

				while (valuesLeft > 0)
				{
					if (sourceIndex1 < 0 || (sourceIndex0 >= 0 && comparer.Compare(val0[sourceIndex0], val1[sourceIndex1]) <= 0))
					{
						int dataSize = DataType.SizeOf(val0[sourceIndex0]);

						// The size > 0 check makes a key larger than the limit go alone into its
						// own block instead of producing an empty one. Example: if the limit were
						// 100 and 90 bytes are held, a 20-byte key starts a new block.
						if (size > 0 && size + dataSize > DataBlockStorage.BlockSizeInPageFile)
						{
							resultVector.Add(new VariableSizedDataBlock<TKey>(res.ToArray(), 0, size));
							res.Clear();

							if (useValueBlocks)
							{
								resultValuesVector.Add(new FixedSizedDataBlock<TValue>(resIdx.ToArray(), 0));
								resIdx.Clear();
							}
							size = 0;
						}
						res.Add(val0[sourceIndex0]);
						if (useValueBlocks)
						{
							resIdx.Add(valIdx0[sourceIndex0]);
						}
						size += dataSize;

						sourceIndex0++;
						if (sourceIndex0 >= val0.Length)
						{
							sourceIndex0 = GetNextBlocks(ref val0, ref valIdx0, 0, sourceIndex0);
						}
					}
					else
					{
						int dataSize = DataType.SizeOf(val1[sourceIndex1]);

						if (size > 0 && size + dataSize > DataBlockStorage.BlockSizeInPageFile)
						{
							resultVector.Add(new VariableSizedDataBlock<TKey>(res.ToArray(), 0, size));
							res.Clear();
							if (useValueBlocks)
							{
								resultValuesVector.Add(new FixedSizedDataBlock<TValue>(resIdx.ToArray(), 0));
								resIdx.Clear();
							}
							size = 0;
						}
						res.Add(val1[sourceIndex1]);
						if (useValueBlocks)
						{
							resIdx.Add(valIdx1[sourceIndex1]);
						}
						size += dataSize;

						sourceIndex1++;
						if (sourceIndex1 >= val1.Length)
						{
							sourceIndex1 = GetNextBlocks(ref val1, ref valIdx1, 1, sourceIndex1);
						}

					}
					valuesLeft--;
				}
				// Flushes the last partly filled block, with its values flushed at the same point
				// so value block i matches key block i.
				resultVector.Add(new VariableSizedDataBlock<TKey>(res.ToArray(), 0, size));

				if (useValueBlocks)
				{
					resultValuesVector.Add(new FixedSizedDataBlock<TValue>(resIdx.ToArray(), 0));
				}
			}

			/// <summary>
			/// Return all known information about the next block in  the linked list. If that information cannot
			/// be found,then the source index is returned as -1.
			/// </summary>
			/// <param name="keyBlock">Next key block.</param>
			/// <param name="valueBlock">Index block.</param>
			/// <param name="listIndex">Which of the lists to use as a source.</param>
			/// <param name="sourceIndex">The current index in the first value of a list.</param>
			private int GetNextBlocks(ref TKey[] keyBlock, ref TValue[] valueBlock, int listIndex, int sourceIndex)
			{            
				// Advances one run to its next block, moving its value list in step. SortClusters
				// queues only non-empty blocks, so an empty or missing array marks the run as
				// finished.
				keyBlock = GetNextKeyBlock(sourceLists[listIndex]);
				if (useValueBlocks)
				{
					valueBlock = GetNextValueBlock(valueMappingLists[listIndex]);
				}

				// -1 tells the merge loops to stop taking items from this run.
				if (keyBlock == null || keyBlock.Length == 0)
				{
					sourceIndex = -1;
				}
				else
				{
					sourceIndex = 0;
				}
				return sourceIndex;
			}
            
			/// <summary>
			/// Releases the fully read head block and opens the next one, returning null when the
			/// run has no more blocks.
			/// </summary>
			private TKey[] GetNextKeyBlock(LinkedList<DataBlock<TKey>> keyList)
			{
				// The finished block is unlocked before it is pooled or disposed.
				keyList.First.Value.Unlock();
				// Only full-length fixed-size blocks are pooled, so any reused output block has
				// exactly itemsPerBlock slots.
				if (isFixedSize && keyList.First.Value.Block.Length == itemsPerBlock)
				{
					freePool.AddLast(keyList.First.Value);
				}
				else if (!keyList.First.Value.DisposableContent)
				{
					keyList.First.Value.Dispose();
				}

				// Removing the head makes the next block the current one for this run.
				keyList.RemoveFirst();
				
				if (keyList.Count > 0)
				{
					keyList.First.Value.Lock();
					return (TKey[])(object)keyList.First.Value.Block;
				}
				return null;
			}

			/// <summary>
			/// Does the same for the value list, so the value head block always lines up with the
			/// key head block.
			/// </summary>
			private TValue[] GetNextValueBlock(LinkedList<DataBlock<TValue>> valueList)
			{
				valueList.First.Value.Unlock();

				// Unlike the key path there is no isFixedSize check here, since TValue is required
				// to be fixed-size by the constructor.
				if (valueList.First.Value.Block.Length == itemsPerBlock)
				{
					freeValuesPool.AddLast(valueList.First.Value);
				}
				else if (!valueList.First.Value.DisposableContent)
				{
					valueList.First.Value.Dispose();
				}

				valueList.RemoveFirst();
				if (valueList.Count > 0)
				{
					valueList.First.Value.Lock();
					return (TValue[])(object)valueList.First.Value.Block;
				}
				return null;
			}
		}
	}
}
