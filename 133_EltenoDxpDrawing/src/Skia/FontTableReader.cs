/*
 * Reads raw OpenType tables from a SkiaSharp typeface to derive line metrics and a display family
 * name. TryReadFontMetrics takes ascender and descender from 'OS/2'; it uses the line gap from
 * there when typo metrics are flagged, and otherwise derives the gap from 'hhea'. TryReadFontName
 * decodes the 'name' table. When a 'STAT' table exists, it picks name IDs for the requested weight
 * and width through one AxisValueConflictResolver per axis, and appends those strings to the
 * typeface family name. All parsing goes through big-endian helpers over a MemoryStream, and parse
 * exceptions are logged at debug level and swallowed, so callers get false or a fallback name
 * instead of an exception.
 */
using log4net;
using SkiaSharp;
using Elteno.Dxp.Internal;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Elteno.Dxp.Drawing.Skia {
	/// <summary>
	/// Stateless apart from the logger, so its methods can be called from any thread; each call
	/// parses its own copy of the table bytes.
	/// </summary>
	[DoNotUseOutsideAssembly]
	static internal class FontTableReader {
		/// <summary>
		/// Debug is used for tables that fail to parse; Warn is used for width values outside the
		/// known 1 to 9 range.
		/// </summary>
		static private readonly ILog log = LogManager.GetLogger(typeof(FontTableReader));

		/// <summary>
		/// A single-value STAT entry; it matches only when Value equals the resolver's target
		/// exactly.
		/// </summary>
		internal readonly struct AxisValueTable1 {
			public AxisValueTable1(FontTableReader.AxisRecord axisRecord, ushort valueNameId, decimal value) {
				AxisRecord = axisRecord;
				ValueNameId = valueNameId;
				Value = value;
			}

			public AxisRecord AxisRecord { get; }
			public ushort ValueNameId { get; }
			public decimal Value { get; }
		}

		/// <summary>
		/// A range STAT entry; it matches when the target equals NominalValue or lies within
		/// RangeMinValue to RangeMaxValue inclusive.
		/// </summary>
		internal readonly struct AxisValueTable2 {
			public AxisValueTable2(FontTableReader.AxisRecord axisRecord, ushort valueNameId, decimal nominalValue, decimal rangeMinValue, decimal rangeMaxValue) {
				AxisRecord = axisRecord;
				ValueNameId = valueNameId;
				NominalValue = nominalValue;
				RangeMinValue = rangeMinValue;
				RangeMaxValue = rangeMaxValue;
			}

			public AxisRecord AxisRecord { get; }
			public ushort ValueNameId { get; }
			public decimal NominalValue { get; }
			public decimal RangeMinValue { get; }
			public decimal RangeMaxValue { get; }
		}

		/// <summary>
		/// A single-value STAT entry that also carries a linked value; the resolver turns it into
		/// an AxisValueTable1 and ignores the linked value.
		/// </summary>
		internal readonly struct AxisValueTable3 {
			public AxisValueTable3(FontTableReader.AxisRecord axisRecord, ushort valueNameId, decimal value, decimal linkedValue) {
				AxisRecord = axisRecord;
				ValueNameId = valueNameId;
				Value = value;
				LikedValue = linkedValue;
			}

			public AxisRecord AxisRecord { get; }
			public ushort ValueNameId { get; }
			public decimal Value { get; }
			public decimal LikedValue { get; }
		}

		/// <summary>
		/// Picks the axis value table that best matches a target value.
		/// </summary>
		internal class AxisValueConflictResolver {
			/// <summary>
			/// Weight, or the width in OpenType percent, that candidates are compared against.
			/// </summary>
			private readonly decimal targetValue;
			/// <summary>
			/// At most one of bestTable1 and bestTable2 holds a value at any time, because every
			/// path either sets one alone or calls a ResolveConflict overload that clears the
			/// other.
			/// </summary>
			private AxisValueTable1? bestTable1;
			private AxisValueTable2? bestTable2;

			/// <param name="targetValue">The target value.</param>
			public AxisValueConflictResolver(decimal targetValue) {
				this.targetValue = targetValue;
			}

			/// <summary>
			/// A later exact match replaces an earlier one when no range table is held; otherwise
			/// the new table competes against the held range table.
			/// </summary>
			public void AddTable(AxisValueTable1 table) {
				if (table.Value != targetValue) {
					return;
				}

				if (!bestTable2.HasValue) {
					bestTable1 = table;
				} else {
					ResolveConflict(table, bestTable2!.Value);
				}
			}

			public void AddTable(AxisValueTable2 table) {
				// Example with target 450: a range 400 to 500 with nominal 400 is kept because 450
				// lies inside it; a range 500 to 600 with nominal 550 is dropped.
				if (table.NominalValue != targetValue && (targetValue < table.RangeMinValue || targetValue > table.RangeMaxValue)) {
					return;
				}

				// A held single-value table is compared before any held range table; because of
				// the invariant, only one branch can apply.
				if (bestTable1.HasValue) {
					ResolveConflict(bestTable1!.Value, table);
				} else if (bestTable2.HasValue) {
					ResolveConflict(bestTable2!.Value, table);
				} else {
					bestTable2 = table;
				}
			}

			/// <summary>
			/// Format 3 competes exactly like format 1, so its linked value has no influence on the
			/// choice.
			/// </summary>
			public void AddTable(AxisValueTable3 table) {
				AddTable(new AxisValueTable1(table.AxisRecord, table.ValueNameId, table.Value));
			}

			/// <summary>
			/// Returns the axis record with the chosen value name ID, or null when no table matched
			/// the target, for example when none were added.
			/// </summary>
			public (AxisRecord, ushort)? GetBest() {
				if (bestTable1.HasValue) {
					return (bestTable1!.Value.AxisRecord, bestTable1!.Value.ValueNameId);
				} else if (bestTable2.HasValue) {
					return (bestTable2!.Value.AxisRecord, bestTable2!.Value.ValueNameId);
				} else {
					return null;
				}
			}

			/// <summary>
			/// True once any added table has matched the target.
			/// </summary>
			private bool HasConflicResolution() => bestTable1.HasValue || bestTable2.HasValue;

			/// <remarks>
			/// If the single value is the lower bound of the range and the range table's nominal value is the target, prefer the range table.
			/// If this is not the case, prefer the one-value table over the range table.
			/// </remarks>
			private void ResolveConflict(AxisValueTable1 table1, AxisValueTable2 table2) {
				// Example with target 400: a single value of 400 and a range 400 to 500 with
				// nominal 400 gives the range; if that range started at 300, the single value
				// would win.
				if (table1.Value == table2.RangeMinValue && table2.NominalValue == targetValue) {
					bestTable1 = null;
					bestTable2 = table2;
				} else {
					bestTable1 = table1;
					bestTable2 = null;
				}
			}

			/// <remarks>
			/// If the target value is on the shared boundary, prefer the table whose nominal value is on it.
			/// If one range contains the other, prefer the containing one; otherwise prefer the table with the higher range.
			/// </remarks>
			private void ResolveConflict(AxisValueTable2 left, AxisValueTable2 right) {
				// "Wider" here means the table whose range starts lower (left when the starts are
				// equal), not the one that spans more.
				AxisValueTable2 narrowerTable;
				AxisValueTable2 widerTable;
				if (left.RangeMinValue > right.RangeMinValue) {
					(widerTable, narrowerTable) = (right, left);
				} else {
					(widerTable, narrowerTable) = (left, right);
				}

				var widerMin = widerTable.RangeMinValue;
				var widerMax = widerTable.RangeMaxValue;
				var narrowerMin = narrowerTable.RangeMinValue;
				var narrowerMax = narrowerTable.RangeMaxValue;

				// With identical ranges the left table, which was held first, is kept.
				if (widerMin == narrowerMin && widerMax == narrowerMax) {
					bestTable2 = widerTable;
				} else if (widerMax == narrowerMin) {
					// Prefer the wider table if its nominal value is on the shared boundary.
					bestTable2 = (widerTable.NominalValue == widerMax && narrowerTable.NominalValue > widerMax) ? widerTable : narrowerTable;
				} else if ((widerMin == narrowerMin) && widerMax < narrowerMax) {
					// When both ranges share a start, this picks the one that reaches higher,
					// which is also the longer range.
					bestTable2 = narrowerTable;
				} else if (narrowerMin >= widerMin && narrowerMax <= widerMax) {
					// The range starting lower fully contains the other, so the containing one is
					// chosen.
					bestTable2 = widerTable;
				} else {
					// The ranges overlap only partly, so the one with the higher start wins; for
					// example 300 to 500 against 400 to 600 picks 400 to 600.
					bestTable2 = narrowerTable;
				}
			}
		}

		/// <summary>
		/// One design axis from the STAT table; AxisOrdering decides where this axis's name appears
		/// in the composed family name.
		/// </summary>
		internal readonly struct AxisRecord {
			public AxisRecord(AxisTag axisTag, ushort axisNameId, ushort axisOrdering) {
				AxisTag = axisTag;
				AxisNameID = axisNameId;
				AxisOrdering = axisOrdering;
			}

			public AxisTag AxisTag { get; }
			public ushort AxisNameID { get; }
			public ushort AxisOrdering { get; }
		}

		/// <summary>
		/// https://learn.microsoft.com/en-us/typography/opentype/spec/stat
		/// </summary>
		internal enum AxisTag {
			/// <summary>
			/// Only the 'wght' and 'wdth' tags are mapped; every other axis becomes Unknown and its
			/// values are ignored.
			/// </summary>
			Weight = 0,
			Width = 1,
			Unknown = 2

		}

		[Flags]
		private enum AxisValueFlags : UInt16 {
			/// <summary>
			/// Only ELIDABLE_AXIS_VALUE_NAME is checked; entries carrying it are skipped so their
			/// names never reach the family name.
			/// </summary>
			OLDER_SIBLING_FONT_ATTRIBUTE = 0x0001,
			ELIDABLE_AXIS_VALUE_NAME = 0x0002,
			Reserve = 0xFFFC
		}

		[Flags]
		private enum FsSelection : UInt16 {
			Italic = 0x0001,
			Underscore = 0x0002,
			Negative = 0x0004,
			Outlined = 0x0008,
			Strikeout = 0x0010,//< Crossed out
			Bold = 0x0020,
			Regular = 0x0040, //< Regular
			UseTypoMetrics = 0x0080, //< Use linespacing from sTypoAscender and sTypoDescender instead of usWinAscent and usWinDescent
		};

		/// <summary>
		/// Platform IDs from name-table records; each selects a different decoding branch in
		/// ReadNameTable.
		/// </summary>
		private enum PlatformId {
			Unicode = 0,
			Macintosh = 1,
			Windows = 3,
		};

		private enum UnicodeId {
			Unicode1_0 = 0,
			Unicode1_1 = 1,
			ISO = 2,
			Unicode2_0_BMP = 3,
			Unicode2_0_Full = 4,
		}

		private enum WindowsId {
			Symbol = 0,
			Unicode_BMP = 1,
			ShiftJIS = 2,
			PRC = 3,
			Big5 = 4,
			Wansung = 5,
			Johab = 6,
			Reserved1 = 7,
			Reserved2 = 8,
			Reserved3 = 9,
			Unicode_Full = 10,
		}

		private enum MacintoshId {
			Roman = 0,
		}

		/// <summary>
		/// Name IDs of the 'name' table; ReadNameTable decodes only FamilyName,
		/// PreferredSubFamilyName and the font-specific range 256 to 32767.
		/// </summary>
		private enum NameId {
			Copyright = 0,
			FamilyName = 1, //< Typeface family name
			SubFamilyName = 2, //< One of: Plain,Italic, Bold, Bold Italic
			SubFamilyId = 3, //< Identifier
			FullName = 4, //< Full name
			NameTableVersion = 5,
			PostScriptName = 6, //< Font name
			TrademarkNotice = 7,
			Manufacturer = 8,
			Designer = 9,
			Description = 10,
			VendorUrl = 11,
			DesignerUrl = 12,
			License = 13,
			LicenseUrl = 14,
			Reserved1 = 15,
			PreferredFamilyName = 16,
			PreferredSubFamilyName = 17,
			CompatibleFullMacOs = 18,
			SampleText = 19,
			OpenType1 = 20,
			OpenType2 = 21,
			OpenType3 = 22,
			OpenType4 = 23,
			OpenType5 = 24,
			PostScriptNamePrefix = 25,
		}

		private enum MacintoshLang {
			English = 0,
		}

		/// <summary>
		/// Windows language IDs whose names are decoded as the main name; other languages only add
		/// family names to the localized set.
		/// </summary>
		private enum WindowsLang
		{
			EnUS = 0x0409,
			EnGB = 0x0809,
		};

		/// <summary>
		/// Tries to read the font metrics from the OS2/hhea tables.
		/// </summary>
		/// <param name="fontMetrics">asc, desc, linegap</param>
		/// <returns>True if the font metrics could be retrieved.</returns>
		static public bool TryReadFontMetrics(SKTypeface typeface, out (int ascender, int descender, int lineGap) fontMetrics) {
			// Preset so that every early exit and every caught exception leaves zeros, which makes
			// the method return false.
			fontMetrics = (0, 0, 0);
			var defaultFontMetrics = (asc: 0, desc: 0, linegap: (int?)null);

			// A tag is passed as its four ASCII bytes packed big-endian, for example "name"
			// becomes 0x6E616D65.
			if (typeface.TryGetTableData(GetIntTag("OS/2"), out byte[] os2Table)) {
				try {
					// Assigned only after ReadOS2Table returns, so a failed read leaves ascender
					// and descender at zero and no line gap.
					defaultFontMetrics = ReadOS2Table(os2Table);
					// A line gap is present only for typo metrics; Win metrics return null, which
					// sends control to the 'hhea' branch.
					if (defaultFontMetrics.linegap.HasValue) {
						fontMetrics = (defaultFontMetrics.asc, defaultFontMetrics.desc, defaultFontMetrics.linegap.Value);
					}
				} catch (Exception e) {
					log.Debug($"Failed to read 'OS/2' table for font '{typeface.FamilyName}'. Exception: {e}");
				}
			}

			// Read 'hhea' table if 'OS/2' was missing useTypoMetrics metrics.
			if (!defaultFontMetrics.linegap.HasValue && typeface.TryGetTableData(GetIntTag("hhea"), out var hheaTable)) {
				try {
					var hhea = ReadHheaTable(hheaTable);
					// The hhea line height minus the OS/2 line height becomes the gap, clamped at
					// zero. Example: hhea 1000, -300, 200 against Win 900 and 300 gives
					// 1000+300+200-1200 = 300. With hhea 800, -200, 100 the result is -100, which
					// becomes 0.
					int computedLinegap = Math.Max(0, hhea.ascent - hhea.descent + hhea.linegap - (defaultFontMetrics.asc + defaultFontMetrics.desc));
					fontMetrics = (defaultFontMetrics.asc, defaultFontMetrics.desc, computedLinegap);
				} catch (Exception e) {
					log.Debug($"Failed to read 'hhea' table for font '{typeface.FamilyName}'. Exception: {e}");
				}
			}

			// Both values must be positive, so missing or failed 'OS/2' data yields false even if
			// 'hhea' produced a line gap.
			return fontMetrics.ascender > 0 && fontMetrics.descender > 0;
		}


		/// <summary>
		/// Returns the English family name from 'name', or, when STAT yields matching value names
		/// or the font has 'fvar', the typeface family name followed by those names. Non-English
		/// Windows family names come back in localizedNames.
		/// </summary>
		static public bool TryReadFontName(SKTypeface typeface, int weight, int width, out string? familyName, out HashSet<string> localizedNames) {
			familyName = null;
			localizedNames = new HashSet<string>();

			if (typeface.TryGetTableData(GetIntTag("name"), out byte[] nameTable)) {
				try {
					var x = ReadNameTable(nameTable);
					var mainName = x.mainName;
					var variations = x.nameIdStringLookup;
					familyName = mainName;
					// Set before the STAT step so that a STAT failure still leaves the plain
					// name-table results in place.
					localizedNames = x.localizedNames;

					if (typeface.TryGetTableData(GetIntTag("STAT"), out var statTable)) {
						try {
							// weight is compared directly against STAT weight values, while width
							// is first turned from a SkiaSharp width class into an OpenType
							// percent.
							var variationNameIds = ReadStatTable(statTable, weight, width, typeface.FamilyName);
							if (variationNameIds.Any() || IsVariableFont(typeface)) {
								string fontFamily = typeface.FamilyName;
								// A name ID not decoded from the table makes the dictionary lookup
								// throw; the catch below then keeps mainName. Example: "Sans" with
								// width name "Condensed" at ordering 0 and weight name "Light" at
								// ordering 1 gives "Sans Condensed Light".
								familyName = string.Join(" ", variationNameIds.Select(id => variations[id]).Prepend(fontFamily));
							}
						} catch (Exception e) {
							log.Debug($"Failed to read 'STAT' table for font '{typeface.FamilyName}'. Exception: {e}");
						}
					}
				} catch (Exception e) {
					log.Debug($"Failed to read 'name' table for font '{typeface.FamilyName}'. Exception: {e}");
				}
			}

			// An empty name-table family name counts as failure, the same as a missing table.
			return !string.IsNullOrEmpty(familyName);
		}

		/// <summary>
		/// Needs at least four characters; each is cast to its code unit and shifted into one byte
		/// position.
		/// </summary>
		static private uint GetIntTag(string v) => (uint)v[0] << 24 | (uint)v[1] << 16 | (uint)v[2] << 8 | (uint)v[3];

		/// <summary>
		/// Presence of the 'fvar' table is the only test; its contents are not read.
		/// </summary>
		static private bool IsVariableFont(SKTypeface typeface) {
			byte[]? data;
			return typeface.TryGetTableData(GetIntTag("fvar"), out data);
		}

		/// <summary>
		/// Maps SkiaSharp width classes 1 to 9 to OpenType width percentages, for example 3 gives
		/// 75. Any other value logs a warning and falls back to 100, the normal width.
		/// </summary>
		static private decimal SKWidthToOpenTypeWidth(int width, string fontFamilyNameForLogging) {
			switch (width) {
				case 1: return 50;
				case 2: return 62.5m;
				case 3: return 75;
				case 4: return 87.5m;
				case 5: return 100;
				case 6: return 112.5m;
				case 7: return 125;
				case 8: return 150;
				case 9: return 200;
			}

			log.WarnFormat("Font '{0}' has unrecognized width value '{1}'", fontFamilyNameForLogging, width);
			return 100;
		}

		/// <summary>
		/// Reads four bytes as single-byte characters, for example the axis tag "wght"; it throws
		/// at the end of the stream.
		/// </summary>
		private static string ReadTag(BinaryReader br) {
			byte b1 = br.ReadByte();
			byte b2 = br.ReadByte();
			byte b3 = br.ReadByte();
			byte b4 = br.ReadByte();
			return new string(new char[] { (char)b1, (char)b2, (char)b3, (char)b4 });
		}

		/// <summary>
		/// OpenType data is big-endian, so the bytes are reversed on little-endian hosts; for
		/// example 0x01 0x2C gives 300. A truncated table returns fewer bytes and BitConverter
		/// throws, which the public methods catch.
		/// </summary>
		private static short ReadBigEndian16(BinaryReader br) {
			var d = br.ReadBytes(2);
			if (BitConverter.IsLittleEndian) { Array.Reverse(d); }
			return BitConverter.ToInt16(d, 0);
		}

		private static ushort ReadBigEndianU16(BinaryReader br) {
			var d = br.ReadBytes(2);
			if (BitConverter.IsLittleEndian) { Array.Reverse(d); }
			return BitConverter.ToUInt16(d, 0);
		}

		private static uint ReadBigEndianU32(BinaryReader br) {
			var d = br.ReadBytes(4);
			if (BitConverter.IsLittleEndian) { Array.Reverse(d); }
			return BitConverter.ToUInt32(d, 0);
		}

		/// <summary>
		/// Decodes a 16.16 fixed-point value; for example the bytes 00 64 80 00 are 6586368, and
		/// 6586368 / 65536 = 100.5.
		/// </summary>
		private static decimal ReadFixed(BinaryReader br) {
			var d = br.ReadBytes(4);
			if (BitConverter.IsLittleEndian) { Array.Reverse(d); }
			return BitConverter.ToInt32(d, 0) / (65536.0m);
		}

		private static short ReadFWORD(BinaryReader br) {
			byte[] data = br.ReadBytes(2);
			if (BitConverter.IsLittleEndian) { Array.Reverse(data); }
			return BitConverter.ToInt16(data, 0);
		}

		/// <summary>
		/// Reads only the three fields that follow the version words; a negative descent is
		/// returned unchanged and its sign is handled by the caller's arithmetic.
		/// </summary>
		private static (short ascent, short descent, short linegap) ReadHheaTable(byte[] tableData) {
			using var ms = new MemoryStream(tableData);
			using var br = new BinaryReader(ms);

			ReadBigEndianU16(br); // majorVersion
			ReadBigEndianU16(br); // minorVersion

			short hheaAscent = ReadFWORD(br);
			short hheaDescent = ReadFWORD(br);
			short hheaLineGap = ReadFWORD(br);

			return (hheaAscent, hheaDescent, hheaLineGap);
		}

		/// <summary>
		/// Returns the last decoded English family name, a lookup of the other decoded name IDs,
		/// and the non-English Windows family names. A later record with the same ID overwrites an
		/// earlier one.
		/// </summary>
		private static (string mainName, Dictionary<UInt16, string> nameIdStringLookup, HashSet<string> localizedNames) ReadNameTable(byte[] nameTable) {
			var nameIdStringLookup = new Dictionary<UInt16, string>();
			var mainName = string.Empty;
			var localizedNames = new HashSet<string>();
			var tableData = nameTable.AsSpan();

			using var ms = new MemoryStream(nameTable);
			using var tableReader = new BinaryReader(ms);
			UInt16 readU16() => ReadBigEndianU16(tableReader);

			readU16(); // version
			var nameCount = readU16();
			// Offset from the start of the table to the string storage; each record's own offset
			// is relative to it.
			var stringStart = (int)readU16();

			// Every record is six 16-bit fields and is read in full, even when it is skipped, so
			// the reader stays aligned on the next record.
			for (int i = 0; i < nameCount; ++i) {
				var platformId = (PlatformId)readU16();
				var encodingId = readU16();
				var languageId = readU16();
				var nameId = readU16();
				var stringLength = readU16();
				var stringOffset = readU16();

				var shouldDecode =
					nameId switch {
						(int)NameId.FamilyName => true,
						(int)NameId.PreferredSubFamilyName => true,
						_ => nameId >= 256 && nameId <= 32767 // Font-specific names, e.g. referenced by the 'STAT' table.
					};

				if (!shouldDecode) {
					continue;
				}

				// An offset or length past the end of the table makes Slice throw, which aborts
				// the whole name table in the caller.
				var nameData = tableData.Slice(stringStart + stringOffset, stringLength);

				string decodedString = String.Empty;
				// Macintosh records are decoded only for Roman encoding and English, and are read
				// with UTF-8.
				if ((platformId == PlatformId.Macintosh) && (encodingId == (int)MacintoshId.Roman) && (languageId == (int)MacintoshLang.English)) {
					decodedString = Encoding.UTF8.GetString(nameData.ToArray());
				} else if (platformId == PlatformId.Unicode) {
					// Unicode-platform strings are UTF-16 big-endian and are taken regardless of
					// language.
					decodedString = Encoding.BigEndianUnicode.GetString(nameData.ToArray());
				} else if (platformId == PlatformId.Windows) {
					// Only the Windows Unicode encodings are read; symbol and CJK legacy encodings
					// fall through and stay empty.
					if (encodingId == (int)WindowsId.Unicode_BMP || encodingId == (int)WindowsId.Unicode_Full) {
						if (languageId == (int)WindowsLang.EnUS || languageId == (int)WindowsLang.EnGB) {
							decodedString = Encoding.BigEndianUnicode.GetString(nameData.ToArray());
						} else if (nameId == (int)NameId.FamilyName) {
							localizedNames.Add(Encoding.BigEndianUnicode.GetString(nameData.ToArray()));
						}
					}
				}

				// Empty strings, including every unhandled platform or language, are never stored.
				if (!string.IsNullOrEmpty(decodedString)) {
					if (nameId == (int)NameId.FamilyName) {
						mainName = decodedString;
					} else {
						nameIdStringLookup[nameId] = decodedString;
					}
				}
			}

			return (mainName, nameIdStringLookup, localizedNames);
		}

		/// <summary>
		/// Returns typo metrics with their line gap when fsSelection has UseTypoMetrics; otherwise
		/// it returns usWinAscent and usWinDescent with no line gap. Fields are reached by seeking
		/// fixed byte offsets into the table.
		/// </summary>
		private static (int ascent, int descent, int? linegap) ReadOS2Table(byte[] os2Table) {
			using var ms = new MemoryStream(os2Table);
			using var br = new BinaryReader(ms);

			const long FsSelectionOffset = 62;
			ms.Seek(FsSelectionOffset, SeekOrigin.Begin);
			var fsSelection = (FsSelection)ReadBigEndianU16(br);
			if (fsSelection.HasFlag(FsSelection.UseTypoMetrics)) {
				// Use Typo metrics.
				const long STypoAscenderOffset = 68;
				ms.Seek(STypoAscenderOffset, SeekOrigin.Begin);
				var sTypoAscender = ReadBigEndian16(br);    // Typographical ascent
				// Negated so that callers always see the descent as a positive distance, matching
				// the Win metrics branch.
				var sTypoDescender = -ReadBigEndian16(br);  // Typographical descent. The value is specified as negative, reverse the polarity.
				var sTypoLineGap = ReadBigEndian16(br);     // Typographical line gap
				return (sTypoAscender, sTypoDescender, sTypoLineGap);
			} else {
				// Use Win metrics.
				ms.Seek(74, SeekOrigin.Begin);
				// These fields are unsigned and already hold the descent as a positive value, so
				// no sign change is needed.
				var usWinAscent = ReadBigEndianU16(br);
				var usWinDescent = ReadBigEndianU16(br);
				return (usWinAscent, usWinDescent, null);
			}
		}

		/// <summary>
		/// Returns at most two name IDs, one per axis, ordered by each axis's AxisOrdering; OrderBy
		/// is stable, so on a tie the weight name comes first.
		/// </summary>
		private static ushort[] ReadStatTable(byte[] tableData, int weight, int skWidth, string fontFamilyNameForLogging) {
			var weightState = new AxisValueConflictResolver(weight);
			var widthState = new AxisValueConflictResolver(SKWidthToOpenTypeWidth(skWidth, fontFamilyNameForLogging));

			using var ms = new MemoryStream(tableData);
			using BinaryReader tableReader = new BinaryReader(ms);
			void seek(int offset) => ms.Seek(offset, SeekOrigin.Begin);
			decimal ReadFix() => ReadFixed(tableReader);
			UInt16 ReadBEU16() => ReadBigEndianU16(tableReader);
			UInt32 ReadBEU32() => ReadBigEndianU32(tableReader);

			ReadBEU16(); // majorVersion
			ReadBEU16(); // minorVersion
			// Size of each axis record in bytes; stepping by it rather than a fixed size skips any
			// extra fields a record may have.
			ushort designAxisSize = ReadBEU16();
			ushort designAxisCount = ReadBEU16();
			UInt32 designAxesOffset = ReadBEU32();
			ushort axisValueCount = ReadBEU16();
			// Start of an array of 16-bit offsets, and each offset in it is counted from the start
			// of that same array.
			UInt32 offsetToAxisValueOffsets = ReadBEU32();
			ReadBEU16(); // elidedFallbackNameID

			AxisRecord[] axisRecords = new AxisRecord[(int)designAxisCount];
			for (int i = 0; i < designAxisCount; i++) {
				seek((int)(designAxesOffset + designAxisSize * i));

				var axisTag = ReadTag(tableReader) switch {
					"wght" => AxisTag.Weight,
					"wdth" => AxisTag.Width,
					_ => AxisTag.Unknown
				};
				ushort axisNameId = ReadBEU16();
				ushort axisOrdering = ReadBEU16();

				axisRecords[i] = new AxisRecord(axisTag, axisNameId, axisOrdering);
			}

			// https://learn.microsoft.com/en-us/typography/opentype/spec/stat#axis-value-tables
			for (int i = 0; i < axisValueCount; ++i) {
				// Reads the i-th two-byte entry of the offsets array, then jumps to the table it
				// points to.
				seek((int)(offsetToAxisValueOffsets + i * 2));
				ushort offsetToAxisValueTable = ReadBEU16();

				seek((int)(offsetToAxisValueOffsets + offsetToAxisValueTable));
				ushort axisValueFormat = ReadBEU16();

				switch (axisValueFormat) {
					case 1:
					{
						// https://learn.microsoft.com/en-us/typography/opentype/spec/stat#axis-value-table-format-1
						var axisIndex = ReadBEU16();
						var flags = (AxisValueFlags)ReadBEU16();
						// The continue moves straight to the next axis value, so the remaining
						// fields of this entry are never read.
						if (flags.HasFlag(AxisValueFlags.ELIDABLE_AXIS_VALUE_NAME)) {
							continue;
						}
						var valueNameId = ReadBEU16();
						var value = ReadFix();
						// An axis index past designAxisCount throws, which ends STAT parsing in
						// the caller.
						var record = axisRecords[axisIndex];

						// With a requested weight of 700 no weight candidates are added, so that
						// axis contributes no name; width entries are still collected.
						if (record.AxisTag == AxisTag.Weight && weight != 700) {
							weightState.AddTable(new AxisValueTable1(record, valueNameId, value));
						} else if (record.AxisTag == AxisTag.Width) {
							widthState.AddTable(new AxisValueTable1(record, valueNameId, value));
						}
						break;
					}
					case 2: {
						// https://learn.microsoft.com/en-us/typography/opentype/spec/stat#axis-value-table-format-2
						var axisIndex = ReadBEU16();
						var flags = (AxisValueFlags)ReadBEU16();
						if (flags.HasFlag(AxisValueFlags.ELIDABLE_AXIS_VALUE_NAME)) {
							continue;
						}
						var valueNameId = ReadBEU16();
						decimal nominalValue = ReadFix();
						decimal rangeMinValue = ReadFix();
						decimal rangeMaxValue = ReadFix();
						var record = axisRecords[axisIndex];

						if (record.AxisTag == AxisTag.Weight && weight != 700) {
							weightState.AddTable(new AxisValueTable2(record, valueNameId, nominalValue, rangeMinValue, rangeMaxValue));
						} else if (record.AxisTag == AxisTag.Width) {
							widthState.AddTable(new AxisValueTable2(record, valueNameId, nominalValue, rangeMinValue, rangeMaxValue));
						}
						break;
					}
					case 3: {
						// https://learn.microsoft.com/en-us/typography/opentype/spec/stat#axis-value-table-format-3
						var axisIndex = ReadBEU16();
						var flags = (AxisValueFlags)ReadBEU16();
						if (flags.HasFlag(AxisValueFlags.ELIDABLE_AXIS_VALUE_NAME)) {
							continue;
						}
						var valueNameId = ReadBEU16();
						decimal value = ReadFix();
						decimal linkedValue = ReadFix();
						var record = axisRecords[axisIndex];

						if (record.AxisTag == AxisTag.Weight && weight != 700) {
							weightState.AddTable(new AxisValueTable3(record, valueNameId, value, linkedValue));
						} else if (record.AxisTag == AxisTag.Width) {
							widthState.AddTable(new AxisValueTable3(record, valueNameId, value, linkedValue));
						}
					}
					// Formats other than 1, 2 and 3 are ignored.
					break;
					default:
						break;
				}
			}

			var weightAxisValue = weightState.GetBest();
			var widthAxisValue = widthState.GetBest();
			return
				new [] { weightAxisValue, widthAxisValue }.WhereNotNull().OrderBy(recAndId => recAndId.Value.Item1.AxisOrdering)
					.Select(recAndId => recAndId.Value.Item2)
					.ToArray();
		}
	}
}
