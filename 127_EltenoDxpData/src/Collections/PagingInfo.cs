/*
 * Tracks the paging state of one stored block: five boolean flags packed into one byte, plus its
 * file position, next block position, size on disk and page file id. Each flag has a set mask,
 * used with OR to set it and AND to test it, and a clear mask that is its complement within a byte
 * and is used with AND to clear it.
 */
namespace Elteno.Dxp.Data.Collections
{
	using System.Diagnostics.CodeAnalysis;

	[SuppressMessage("Microsoft.StyleCop.CSharp.DocumentationRules", "SA1600:ElementsMustBeDocumented", Justification = "Reviewed. Suppression is OK here.")]
	[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
	internal class PagingInfo
	{
		/// <summary>
		/// Clearing works by complement: with flags at 0x03 (paged and dirty), setting Dirty to
		/// false gives 0x03 &amp; 0xFD = 0x01.
		/// </summary>
		private const int HasBeenPagedSetMask = 0x01;
		private const int HasBeenPagedClearMask = 0xFE;
		private const int DirtySetMask = 0x02;
		private const int DirtyClearMask = 0xFD;
		private const int LowPrioritySetMask = 0x04;
		private const int LowPriorityClearMask = 0xFB;
		private const int NonPageableSetMask = 0x08;
		private const int NonPageableClearMask = 0xF7;
		private const int LargeObjectStorageSetMask = 0x10;
		private const int LargeObjectStorageClearMask = 0xEF;

		/// <summary>
		/// Starts at zero, so every flag reads false on a new instance.
		/// </summary>
		private byte flags;
		private int byteSizeOnDisk;
		private long startPositionInFile;
		private long nextBlockStartPosition;
		/// <summary>
		/// Stored as sbyte. The constructor and setter cast the int, so in the default unchecked
		/// context 200 becomes -56.
		/// </summary>
		private sbyte pageFileId;

		/// <summary>
		/// Only the page file id is set; positions and size start at 0.
		/// </summary>
		internal PagingInfo(int pageFileId)
		{
			this.pageFileId = (sbyte)pageFileId;
		}

		internal bool HasBeenPaged
		{
			get
			{
				return (flags & HasBeenPagedSetMask) != 0;
			}

			set
			{
				if (value)
				{
					// OR sets this bit alone, and the other flags keep their values.
					flags = (byte)(flags | HasBeenPagedSetMask);
				}
				else
				{
					flags = (byte)(flags & HasBeenPagedClearMask);
				}
			}
		}

		internal bool Dirty
		{
			get
			{
				return (flags & DirtySetMask) != 0;
			}

			set
			{
				if (value)
				{
					flags = (byte)(flags | DirtySetMask);
				}
				else
				{
					flags = (byte)(flags & DirtyClearMask);
				}
			}
		}

		internal bool LowPriorityBlock
		{
			get
			{
				return (flags & LowPrioritySetMask) != 0;
			}

			set
			{
				if (value)
				{
					flags = (byte)(flags | LowPrioritySetMask);
				}
				else
				{
					flags = (byte)(flags & LowPriorityClearMask);
				}
			}
		}

		internal bool NonPageableBlock
		{
			get
			{
				return (flags & NonPageableSetMask) != 0;
			}

			set
			{
				if (value)
				{
					flags = (byte)(flags | NonPageableSetMask);
				}
				else
				{
					flags = (byte)(flags & NonPageableClearMask);
				}
			}
		}

		internal bool LargeObjectStorage
		{
			get
			{
				return (flags & LargeObjectStorageSetMask) != 0;
			}

			set
			{
				if (value)
				{
					flags = (byte)(flags | LargeObjectStorageSetMask);
				}
				else
				{
					flags = (byte)(flags & LargeObjectStorageClearMask);
				}
			}
		}

		internal long StartPositionInFile
		{
			get
			{
				return this.startPositionInFile;
			}

			set
			{
				this.startPositionInFile = value;
			}
		}

		internal long NextBlockStartPosition
		{
			get
			{
				return this.nextBlockStartPosition;
			}

			set
			{
				this.nextBlockStartPosition = value;
			}
		}

		internal int PageFileId
		{
			get
			{
				return this.pageFileId;
			}

			set
			{
				this.pageFileId = (sbyte)value;
			}
		}

		internal int ByteSizeOnDisk
		{
			get
			{
				return this.byteSizeOnDisk;
			}

			set
			{
				this.byteSizeOnDisk = value;
			}
		}
	}
}
