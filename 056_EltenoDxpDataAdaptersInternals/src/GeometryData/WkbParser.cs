/*
 * Parses well-known binary geometry, given as bytes or hex text, into a Geometry<object> tree of
 * GeometryValue nodes. ReadWkb reads the header (a byte-order byte, a 4-byte type word and an
 * optional 4-byte SRID) and derives the coordinate dimension and geometry code from the type word.
 * It then hands off to GetGeometryData, which recurses through GetListedGeometries and
 * GetNestedListedGeometries for composite types, down to ReadChunks and ReadBytes. No mutable
 * position is shared: each read takes an immutable WkbParserState holding the offset and byte
 * order and returns a new one, so every caller must pass the returned state into its next read, in
 * order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Elteno.Dxp.Data.Adapters.Internals.GeometryData
{
    internal sealed class WkbParser
    {
        /// <summary>
        /// Decodes the text with HexBinaryConverter.FromBinHexString and parses the resulting bytes
        /// with the byte-array overload.
        /// </summary>
        public static Geometry<object> ReadWkb(string wkxHexString)
        {
            return ReadWkb(HexBinaryConverter.FromBinHexString(wkxHexString));
        }

        public static Geometry<object> ReadWkb(byte[] wkxBuffer)
        {
            // Stays null unless the type word carries the flag bit tested below.
            int? srid = null;
            int pointSize;

            // Only the index of this starting state matters, because ReadByteOrder takes the
            // endianness from the buffer's first byte rather than from the state.
            var curState = new WkbParserState<bool>(0, default, true);
            var la = ReadByteOrder(wkxBuffer, curState);
            var ta = ReadBytes(wkxBuffer, la, 4);
            IWkbParserState matchResult = ta;

            // When this bit is set, a 4-byte SRID follows the type word, so the body starts after
            // it; matchResult is advanced past it, while ta still holds the type bytes.
            if ((BitConverter.ToUInt32(ta.Value, 0) & 536870912u) != 0)
            {
                var t = ReadBytes(wkxBuffer, ta, 4);

                matchResult = t;
                srid = BitConverter.ToInt32(t.Value, 0);
            }

            // For example, type word 1001 gives dimension 1000, which maps to "Z". A word with
            // only the SRID bit set, 536870913, masks to 0, which counts as basic and gives "".
            string dimension = GetDimensionType(GetDimensions(ta.Value));

            // One chunk for X and Y plus one per dimension letter, so "" gives 2, "Z" or "M" gives
            // 3 and "ZM" gives 4 doubles per point.
            pointSize = 2 + dimension.Length;

            var geomType = GetGeomType(BitConverter.ToUInt32(ta.Value, 0));
            var ga = GetGeometryData(wkxBuffer, matchResult, geomType, pointSize, dimension);

            return new Geometry<object>(
                geomType,
                srid,
                ga.Value,
                dimension);
        }

        /// <summary>
        /// Returns the dimension part of the type word. Basic codes below 32 are returned
        /// unchanged, so they count as plain 2D. When any of the top three bits is set, only the
        /// top two bits are kept, e.g. 2147483649 gives 2147483648. Otherwise the thousands part is
        /// kept, e.g. 3002 gives 3000.
        /// </summary>
        internal static uint GetDimensions(byte[] type)
        {
            uint t = BitConverter.ToUInt32(type, 0);

            if (IsBasicWkbType(t))
            {
                return t;
            }
            if ((t & 3758096384u) != 0)
            {
                return (t & 3221225472u);
            }

            return t - (t % 1000);
        }

        /// <summary>
        /// Both the thousands style and the top-bit style map to the same letters. Any other value,
        /// such as 4000, throws ArgumentException.
        /// </summary>
        private static string GetDimensionType(uint dims)
        {
            if (IsBasicWkbType(dims))
            {
                return string.Empty;
            }
            switch (dims)
            {
                case 1000:
                case 2147483648u:
                    return "Z";
                case 2000:
                case 1073741824:
                    return "M";
                case 3000:
                case 3221225472u:
                    return "ZM";
                default:
                    throw new ArgumentException($"Unsupported dimensions: {dims}.", nameof(dims));
            }
        }

        internal static bool IsBasicWkbType(uint typeUint)
        {
            return typeUint < 32;
        }

        /// <summary>
        /// Strips the dimension part to get the bare geometry code: words above 65535 keep their
        /// low byte, e.g. 2147483649 gives 1, and thousands-style words keep the remainder, e.g.
        /// 1003 gives 3.
        /// </summary>
        internal static GeometryType GetGeomType(uint geomType)
        {
            if (IsBasicWkbType(geomType))
            {
                return (GeometryType)geomType;
            }
            if (geomType > ushort.MaxValue)
            {
                return (GeometryType)(geomType & 255);
            }
            return (GeometryType)(geomType % 1000);
        }

        /// <summary>
        /// Parses one geometry body of the given type starting at curState and returns the state
        /// after it. Points end the recursion, and every other supported type parses as a counted
        /// list.
        /// </summary>
        private static WkbParserState<IGeometryValue<object>> GetGeometryData(byte[] wkxBuffer, IWkbParserState curState, GeometryType wkbt, int pointSize, string dimension)
        {
            WkbParserState<IEnumerable<IGeometryValue<object>>> distributedState;

            // Nested collections recurse here, so very deep input raises
            // InsufficientExecutionStackException instead of overflowing the stack.
            RuntimeHelpers.EnsureSufficientExecutionStack();

            switch (wkbt)
            {
                case GeometryType.Geometry:
                    // The 'Geometry' type is never used directly in WKB / WKT files.
                    throw new InvalidOperationException("Cannot parse value of Generic Geometry object");
                case GeometryType.Point:
                    // Reads pointSize doubles of 8 bytes each. The DIMS entry records the outer
                    // geometry's dimension string.
                    var t = ReadChunks(wkxBuffer, curState, 8, pointSize);

                    return new WkbParserState<IGeometryValue<object>>(
                        t.Index,
                        new GeometryValue<double[]>(wkbt, t.Value.Select(x => BitConverter.ToDouble(x, 0)).ToArray(), new Dictionary<string, object>() { { "DIMS", dimension } }),
                        t.IsLittleEndian);
                case GeometryType.LineString:
                    // LineString and CircularString points carry no per-point header, so no type
                    // check is made and the single listed type is parsed directly.
                    distributedState = GetListedGeometries(wkxBuffer, curState, new[] { GeometryType.Point }, false, pointSize, dimension);
                    break;
                case GeometryType.Polygon:
                    // A polygon is a count of rings, each a count of header-less points, giving a
                    // list of point lists.
                    var se = GetNestedListedGeometries(wkxBuffer, curState, s => GetListedGeometries(wkxBuffer, s, new[] { GeometryType.Point }, false, pointSize, dimension));

                    return new WkbParserState<IGeometryValue<object>>(se.Index, new GeometryValue<IEnumerable<IEnumerable<IGeometryValue<object>>>>(wkbt, se.Value, null), se.IsLittleEndian);
                case GeometryType.MultiPoint:
                    distributedState = GetListedGeometries(wkxBuffer, curState, new[] { GeometryType.Point }, true, pointSize, dimension);
                    break;
                case GeometryType.MultiLineString:
                    distributedState = GetListedGeometries(wkxBuffer, curState, new[] { GeometryType.LineString }, true, pointSize, dimension);
                    break;
                case GeometryType.MultiPolygon:
                    distributedState = GetListedGeometries(wkxBuffer, curState, new[] { GeometryType.Polygon }, true, pointSize, dimension);
                    break;
                case GeometryType.GeometryCollection:
                    // Listing Geometry lets the type check accept any element type; an element
                    // whose own code is Geometry still throws in GetGeometryData.
                    distributedState = GetListedGeometries(wkxBuffer, curState, new[] { GeometryType.Geometry }, true, pointSize, dimension);
                    break;
                case GeometryType.CircularString:
                    distributedState = GetListedGeometries(wkxBuffer, curState, new[] { GeometryType.Point }, false, pointSize, dimension);
                    break;
                case GeometryType.CompoundCurve:
                    distributedState = GetListedGeometries(wkxBuffer, curState, new[] { GeometryType.LineString, GeometryType.CircularString }, true, pointSize, dimension);
                    break;
                case GeometryType.CurvePolygon:
                    distributedState = GetListedGeometries(wkxBuffer, curState, new[] { GeometryType.LineString, GeometryType.CircularString, GeometryType.CompoundCurve }, true, pointSize, dimension);
                    break;
                case GeometryType.MultiCurve:
                    distributedState = GetListedGeometries(wkxBuffer, curState, new[] { GeometryType.LineString, GeometryType.CircularString, GeometryType.CompoundCurve }, true, pointSize, dimension);
                    break;
                case GeometryType.MultiSurface:
                    distributedState = GetListedGeometries(wkxBuffer, curState, new[] { GeometryType.Polygon, GeometryType.CurvePolygon }, true, pointSize, dimension);
                    break;
                case GeometryType.PolyhedralSurface:
                    distributedState = GetListedGeometries(wkxBuffer, curState, new[] { GeometryType.Polygon }, true, pointSize, dimension);
                    break;
                default:
                    throw new EnumNotImplementedException<GeometryType>(wkbt);
            }
            return new WkbParserState<IGeometryValue<object>>(distributedState.Index, new GeometryValue<IEnumerable<IGeometryValue<object>>>(wkbt, distributedState.Value, null), distributedState.IsLittleEndian);
        }

        /// <summary>
        /// Parses a counted list of elements. With verifyType, every element carries its own
        /// byte-order byte and type word, and an SRID when flagged, which is skipped. Elements are
        /// parsed with the outer pointSize and dimension, so their own dimension bits only feed the
        /// geometry code.
        /// </summary>
        internal static WkbParserState<IEnumerable<IGeometryValue<object>>> GetListedGeometries(byte[] wkxBuffer, IWkbParserState curState, GeometryType[] types, bool verifyType, int pointSize, string dimension)
        {
            return GetNestedListedGeometries(
                wkxBuffer,
                curState,
                s =>
                {
                    if (verifyType)
                    {
                        // Each element may switch byte order, and the new order carries into the
                        // element's body.
                        s = ReadByteOrder(wkxBuffer, s);
                        var typeBytes = ReadBytes(wkxBuffer, s, 4);
                        s = typeBytes;

                        var typeId = GetGeomType(BitConverter.ToUInt32(typeBytes.Value, 0));

                        if ((BitConverter.ToUInt32(typeBytes.Value, 0) & 536870912u) != 0)
                        {
                            s = ReadBytes(wkxBuffer, s, 4);
                        }
                        if (!types.Contains(typeId) && !types.Contains(GeometryType.Geometry))
                        {
                            throw new InvalidOperationException($"Unexpected value type: '{typeId}'.");
                        }
                        return GetGeometryData(wkxBuffer, s, typeId, pointSize, dimension);
                    }
                    // Without a header there is no way to choose among several types, so exactly
                    // one is required.
                    if (types.Length != 1)
                    {
                        throw new InvalidOperationException("ReadGivenNumber must either get VerifyTypes=true or a unique GeometryType as arguments");
                    }
                    return GetGeometryData(wkxBuffer, s, types[0], pointSize, dimension);
                }
            );
        }

        /// <summary>
        /// Reads a 4-byte element count, then calls func that many times, passing each call the
        /// state returned by the previous one. A count of 0 yields an empty list and the state just
        /// past the count.
        /// </summary>
        internal static WkbParserState<IEnumerable<T>> GetNestedListedGeometries<T>(byte[] wkxBuffer, IWkbParserState curState, Func<IWkbParserState, WkbParserState<T>> func)
        {
            var countState = ReadBytes(wkxBuffer, curState, 4);
            uint numberOfElements = BitConverter.ToUInt32(countState.Value, 0);
            IWkbParserState ta = countState;

            var tempElements = new List<T>();

            // The loop trusts the count; a count larger than the data runs past the buffer and
            // throws from ReadBytes.
            for (var i = 0; i < numberOfElements; i++)
            {
                var se = func(ta);
                tempElements.Add(se.Value);
                ta = se;
            }
            return new WkbParserState<IEnumerable<T>>(ta.Index, tempElements, ta.IsLittleEndian);
        }

        /// <summary>
        /// Reads numberOfChunks consecutive blocks, each byte-order corrected on its own, so each
        /// 8-byte double is reversed separately rather than the whole run.
        /// </summary>
        internal static WkbParserState<byte[][]> ReadChunks(byte[] wkxBuffer, IWkbParserState curState, int bytesPerChunk, int numberOfChunks)
        {
            var Results = new byte[numberOfChunks][];

            for (int i = 0; i < numberOfChunks; i++)
            {
                var t = ReadBytes(wkxBuffer, curState, bytesPerChunk);
                Results[i] = t.Value;
                curState = t;
            }
            return new WkbParserState<byte[][]>(curState.Index, Results, curState.IsLittleEndian);
        }

        /// <summary>
        /// Byte 1 means little-endian and byte 0 big-endian; anything else throws. The returned
        /// state sits one byte further on, with the flag as both its value and its byte order.
        /// </summary>
        internal static WkbParserState<bool> ReadByteOrder(byte[] wkxBuffer, IWkbParserState curState)
        {
            byte b = wkxBuffer[curState.Index];

            if (b != 1 && b != 0)
            {
                throw new InvalidOperationException(string.Format("Expected first value of argument to be '1' or '0', got '{0}'", b));
            }
            bool isLittleEndian = b == 1;

            return new WkbParserState<bool>(curState.Index + 1, isLittleEndian, isLittleEndian);
        }

        /// <summary>
        /// Copies nBytes from the current index. A range past the end of the buffer makes the
        /// ArraySegment constructor throw ArgumentException.
        /// </summary>
        internal static WkbParserState<byte[]> ReadBytes(byte[] wkxBuffer, IWkbParserState curState, int nBytes)
        {
            var t = new ArraySegment<byte>(wkxBuffer, curState.Index, nBytes).ToArray();

            // Reverses the copy only when the data's byte order differs from the machine's, so
            // BitConverter reads it correctly.
            if (BitConverter.IsLittleEndian ^ curState.IsLittleEndian)
            {
                Array.Reverse(t);
            }
            return new WkbParserState<byte[]>(curState.Index + nBytes, t, curState.IsLittleEndian);
        }
    }

    /// <summary>
    /// Immutable result of one read: the parsed value, the index just past it and the byte order to
    /// use for the next read.
    /// </summary>
    internal sealed class WkbParserState<T> : IWkbParserState
    {
        public WkbParserState(int index, T value, bool isLittleEndian)
        {
            Index = index;
            Value = value;
            IsLittleEndian = isLittleEndian;
        }
        public int Index { get; }

        public bool IsLittleEndian { get; }

        public T Value { get; }
    }
}
