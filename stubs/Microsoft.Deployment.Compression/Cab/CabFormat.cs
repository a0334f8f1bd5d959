// A stand-in for the cabinet reading and writing of WiX DTF's Microsoft.Deployment.Compression.Cab,
// written from its callers: a single-folder cabinet, stored or MSZIP-compressed in 32 KiB blocks.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Microsoft.Deployment.Compression.Cab
{
	/// <summary>
	/// The Microsoft cabinet file format (MS-CAB) for one folder of files.
	/// </summary>
	internal static class CabFormat
	{
		private const int BlockSize = 0x8000;
		private const ushort TypeNone = 0;
		private const ushort TypeMsZip = 1;
		private const ushort NameIsUtf = 0x80;

		internal sealed class Entry
		{
			public string Name;
			public byte[] Data;
			public DateTime Modified;
			public FileAttributes Attributes;
		}

		public static void Write(Stream output, IList<Entry> entries, bool compress)
		{
			// All the files' data form one stream that is cut into blocks.
			var all = new MemoryStream();
			foreach (Entry e in entries)
			{
				all.Write(e.Data, 0, e.Data.Length);
			}
			byte[] folderData = all.ToArray();

			var blocks = new List<(byte[] Data, int Uncompressed)>();
			for (int offset = 0; offset < folderData.Length || (offset == 0 && blocks.Count == 0); offset += BlockSize)
			{
				int length = Math.Min(BlockSize, folderData.Length - offset);
				blocks.Add((compress ? MsZip(folderData, offset, length) : Slice(folderData, offset, length), length));
				if (folderData.Length == 0)
				{
					break;
				}
			}

			var names = new List<byte[]>();
			foreach (Entry e in entries)
			{
				names.Add(Encoding.UTF8.GetBytes(e.Name.Replace('/', '\\') + "\0"));
			}

			const int headerSize = 36;
			const int folderSize = 8;
			int filesSize = 0;
			foreach (byte[] name in names)
			{
				filesSize += 16 + name.Length;
			}
			int dataStart = headerSize + folderSize + filesSize;
			int total = dataStart;
			foreach (var block in blocks)
			{
				total += 8 + block.Data.Length;
			}

			var w = new BinaryWriter(output, Encoding.ASCII, true);
			w.Write(Encoding.ASCII.GetBytes("MSCF"));
			w.Write(0u);
			w.Write((uint)total);
			w.Write(0u);
			w.Write((uint)(headerSize + folderSize));
			w.Write(0u);
			w.Write((byte)3);
			w.Write((byte)1);
			w.Write((ushort)1);
			w.Write((ushort)entries.Count);
			w.Write((ushort)0);
			w.Write((ushort)0);
			w.Write((ushort)0);

			w.Write((uint)dataStart);
			w.Write((ushort)blocks.Count);
			w.Write(compress ? TypeMsZip : TypeNone);

			uint folderOffset = 0;
			for (int i = 0; i < entries.Count; i++)
			{
				Entry e = entries[i];
				w.Write((uint)e.Data.Length);
				w.Write(folderOffset);
				w.Write((ushort)0);
				DateTime m = e.Modified.Year < 1980 ? new DateTime(1980, 1, 1) : e.Modified;
				w.Write((ushort)(((m.Year - 1980) << 9) | (m.Month << 5) | m.Day));
				w.Write((ushort)((m.Hour << 11) | (m.Minute << 5) | (m.Second / 2)));
				ushort attributes = (ushort)((int)e.Attributes & 0x27);
				if (Encoding.UTF8.GetByteCount(e.Name) != e.Name.Length)
				{
					attributes |= NameIsUtf;
				}
				w.Write(attributes);
				w.Write(names[i]);
				folderOffset += (uint)e.Data.Length;
			}

			foreach (var block in blocks)
			{
				w.Write(0u);
				w.Write((ushort)block.Data.Length);
				w.Write((ushort)block.Uncompressed);
				w.Write(block.Data);
			}
			w.Flush();
		}

		public static List<Entry> Read(Stream input)
		{
			var r = new BinaryReader(input, Encoding.ASCII, true);
			if (Encoding.ASCII.GetString(r.ReadBytes(4)) != "MSCF")
			{
				throw new InvalidDataException("The file is not a cabinet.");
			}
			r.ReadUInt32();
			r.ReadUInt32();
			r.ReadUInt32();
			uint filesOffset = r.ReadUInt32();
			r.ReadUInt32();
			r.ReadUInt16();
			int folderCount = r.ReadUInt16();
			int fileCount = r.ReadUInt16();
			ushort flags = r.ReadUInt16();
			r.ReadUInt16();
			r.ReadUInt16();
			// Cabinets that continue from or into another cabinet of a set throw here, while DTF
			// can unpack such chained cabinets.
			if ((flags & 0x3) != 0)
			{
				throw new NotSupportedException("Cabinets spanning several files are not supported.");
			}
			int folderReserve = 0, dataReserve = 0;
			if ((flags & 0x4) != 0)
			{
				int headerReserve = r.ReadUInt16();
				folderReserve = r.ReadByte();
				dataReserve = r.ReadByte();
				r.ReadBytes(headerReserve);
			}

			var folders = new List<byte[]>();
			var folderInfo = new List<(uint Start, int Blocks, int Type)>();
			for (int i = 0; i < folderCount; i++)
			{
				folderInfo.Add((r.ReadUInt32(), r.ReadUInt16(), r.ReadUInt16()));
				r.ReadBytes(folderReserve);
			}
			foreach (var f in folderInfo)
			{
				input.Position = f.Start;
				var data = new MemoryStream();
				for (int b = 0; b < f.Blocks; b++)
				{
					r.ReadUInt32();
					int packed = r.ReadUInt16();
					int unpacked = r.ReadUInt16();
					r.ReadBytes(dataReserve);
					byte[] block = r.ReadBytes(packed);
					switch (f.Type & 0xF)
					{
						case TypeNone:
							data.Write(block, 0, block.Length);
							break;
						case TypeMsZip:
							if (block.Length < 2 || block[0] != 'C' || block[1] != 'K')
							{
								throw new InvalidDataException("A MSZIP block lacks its signature.");
							}
							// Each block is inflated on its own, with no history carried over from
							// the block before. MSZIP blocks written by the Windows cabinet
							// library may refer back to the previous block's data within the
							// folder, so a folder of more than one such block may not read here,
							// while DTF reads it.
							using (var inflate = new DeflateStream(new MemoryStream(block, 2, block.Length - 2), CompressionMode.Decompress))
							{
								var buffer = new byte[unpacked];
								int read = 0, n;
								while (read < unpacked && (n = inflate.Read(buffer, read, unpacked - read)) > 0)
								{
									read += n;
								}
								data.Write(buffer, 0, read);
							}
							break;
						// Quantum and LZX folders throw here, while DTF unpacks them through the
						// Windows cabinet library.
						default:
							throw new NotSupportedException("Only stored and MSZIP cabinets are supported.");
					}
				}
				folders.Add(data.ToArray());
			}

			input.Position = filesOffset;
			var entries = new List<Entry>();
			for (int i = 0; i < fileCount; i++)
			{
				uint size = r.ReadUInt32();
				uint offset = r.ReadUInt32();
				int folder = r.ReadUInt16();
				int date = r.ReadUInt16();
				int time = r.ReadUInt16();
				int attributes = r.ReadUInt16();
				var name = new List<byte>();
				byte c;
				while ((c = r.ReadByte()) != 0)
				{
					name.Add(c);
				}
				byte[] data = folders[folder];
				DateTime modified;
				try
				{
					modified = new DateTime((date >> 9) + 1980, (date >> 5) & 0xF, date & 0x1F, time >> 11, (time >> 5) & 0x3F, (time & 0x1F) * 2);
				}
				catch (ArgumentOutOfRangeException)
				{
					modified = DateTime.Now;
				}
				entries.Add(new Entry
				{
					Name = ((attributes & NameIsUtf) != 0 ? Encoding.UTF8 : Encoding.GetEncoding(1252)).GetString(name.ToArray()),
					Data = Slice(data, (int)offset, (int)size),
					Modified = modified,
					Attributes = (FileAttributes)(attributes & 0x27)
				});
			}
			return entries;
		}

		private static byte[] Slice(byte[] data, int offset, int length)
		{
			var result = new byte[length];
			Buffer.BlockCopy(data, offset, result, 0, length);
			return result;
		}

		private static byte[] MsZip(byte[] data, int offset, int length)
		{
			var block = new MemoryStream();
			block.WriteByte((byte)'C');
			block.WriteByte((byte)'K');
			using (var deflate = new DeflateStream(block, System.IO.Compression.CompressionLevel.Optimal, true))
			{
				deflate.Write(data, offset, length);
			}
			return block.ToArray();
		}
	}
}
