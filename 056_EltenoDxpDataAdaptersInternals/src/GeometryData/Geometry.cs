/*
 * Converts an in-memory geometry tree into Well-Known Binary bytes or their hex text, and formats
 * geometries as readable strings. A Geometry wraps a root GeometryValue; AsWkb hands it to a
 * nested converter whose public Serialize walks the tree recursively, writing a byte-order marker
 * and type code and then counts and coordinates. The DIMS metadata on each value sets the Z/M flag
 * bits of its type code. HexBinaryConverter turns the resulting bytes into uppercase hex and
 * parses such text back.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Internals.GeometryData {

	internal sealed class Geometry<T> {

		public Geometry(GeometryType type, int? srid, IGeometryValue<T> value, string dimension) {
			Type = type;
			Srid = srid;
			Value = value;
			Dimension = dimension;
		}

		public GeometryType Type { get; }

		public int? Srid { get; }

		public IGeometryValue<T> Value { get; }

		public string Dimension { get; }


		/// <summary>
		/// With no SRID the value text is returned unchanged; otherwise it is prefixed with
		/// "Srid=", the number and a semicolon.
		/// </summary>
		public override string ToString() {
			if(!Srid.HasValue)
				return Value.ToString();
			return $"Srid={Srid};{Value}";
		}


		/// <summary>
		/// Always uses the default little-endian byte order of AsWkb.
		/// </summary>
		public string AsWkbHex() {
			return HexBinaryConverter.ToBinHexString(AsWkb());
		}


		public byte[] AsWkb(bool littleEndian = true) {
			var converter = new GeometryToBinaryConverter {
				littleEndian = littleEndian
			};
			// The iterator is lazy, so ToArray is where serialization actually runs and where any
			// unsupported-type exception is thrown.
			var bytes = converter.Serialize((IGeometryValue<object>) Value, true);
			return bytes.ToArray();
		}

		/// <summary>
		/// Holds only the requested byte order; every private overload reads littleEndian to decide
		/// whether to reverse bytes.
		/// </summary>
		private sealed class GeometryToBinaryConverter {

			public bool littleEndian;


			/// <summary>
			/// Chosen over the public overload for one-argument calls because it needs no optional
			/// parameter; it writes just the four-byte type code with Z/M flag bits OR'd in.
			/// </summary>
			private IEnumerable<byte> Serialize(IGeometryValue<object> value) {

				uint dims = 0;

				// Each nested value is checked separately, so flags come from that value's own
				// metadata, not from its parent.
				if(value.Metadata.TryGetValue("DIMS", out var dim)) {
					dims = (dim as string) switch {
						"Z" => GeometryConstants.WkbFlagZ,
						"M" => GeometryConstants.WkbFlagM,
						"ZM" => GeometryConstants.WkbFlagZ | GeometryConstants.WkbFlagM,
						_ => 0
					};
				}

				var bytes = BitConverter.GetBytes((uint) value.GeometryType | dims);
				// Bytes are reversed only when the machine order differs from the requested one,
				// e.g. a big-endian request on a little-endian machine.
				if(BitConverter.IsLittleEndian ^ littleEndian)
					Array.Reverse(bytes);

				return bytes.AsEnumerable();
			}


			private IEnumerable<byte> Serialize(double[] coords) {

				foreach(var coord in coords) {

					foreach(var b in Serialize(coord))
						yield return b;
				}
			}


			private IEnumerable<byte> Serialize(double value) {

				var bytes = BitConverter.GetBytes(value);

				if(BitConverter.IsLittleEndian ^ littleEndian)
					Array.Reverse(bytes);

				return bytes.AsEnumerable();
			}


			private IEnumerable<byte> Serialize(uint value) {

				var bytes = BitConverter.GetBytes(value);

				if(BitConverter.IsLittleEndian ^ littleEndian)
					Array.Reverse(bytes);

				return bytes.AsEnumerable();
			}


			/// <summary>
			/// With specifyType false the header is skipped and only the body is written, as for
			/// points nested in a line string.
			/// </summary>
			public IEnumerable<byte> Serialize(IGeometryValue<object> value, bool specifyType = true) {

				if(specifyType) {
					// The first byte records the order of everything that follows: 1 for
					// little-endian, 0 for big-endian.
					yield return (byte) (littleEndian ? 0x1 : 0x0);
					foreach(var b in Serialize(value))
						yield return b;
				}

				switch(value.GeometryType) {

					case GeometryType.Point:
						if(value.Value is double[] coords) {
							// An empty point is written as two NaN doubles, giving 16 bytes of
							// coordinates.
							if(coords.Length == 0)
								coords = new[] {Double.NaN, Double.NaN};
							foreach(var b in Serialize(coords))
								yield return b;
						}
						break;
					case GeometryType.LineString:
						if(value.Value is IEnumerable<IGeometryValue<object>> line1) {
							var line = line1.ToList();
							foreach(var b in Serialize((uint) line.Count))
								yield return b;
							foreach(var p in line) {
								// Line string vertices carry no header of their own; only their
								// coordinates follow the vertex count.
								foreach(var b in Serialize(p, false))
									yield return b;
							}
						}
						break;
					case GeometryType.Polygon:
						// A polygon is written as the ring count, then for each ring its point
						// count followed by the raw coordinates.
						var rings = ((IGeometryValue<IEnumerable<IEnumerable<IGeometryValue<object>>>>) value).Value.ToList();
						foreach(var b in Serialize((uint) rings.Count))
							yield return b;
						foreach(var list in rings.Select(x => x.ToList())) {
							foreach(var b in Serialize((uint) list.Count))
								yield return b;
							foreach(var p in list) {
								foreach(var b in Serialize((p as GeometryValue<double[]>).Value))
									yield return b;
							}
						}
						break;
					case GeometryType.MultiPoint:
						if(value.Value is IEnumerable<IGeometryValue<object>> points1) {
							var points = points1.ToList();
							foreach(var b in Serialize((uint) points.Count))
								yield return b;
							foreach(var point in points) {
								// Unlike line string vertices, each member of a multi-point is a
								// full geometry with its own byte-order and type header.
								foreach(var b in Serialize(point, true))
									yield return b;
							}
						}
						break;
					case GeometryType.MultiLineString:
					case GeometryType.MultiPolygon:
					case GeometryType.GeometryCollection:
						var mult = ((IEnumerable<IGeometryValue<object>>) value.Value).ToList();
						foreach(var b in Serialize((uint) mult.Count))
							yield return b;
						foreach(var p in mult) {
							foreach(var b in Serialize(p, true))
								yield return b;
						}
						break;
					case GeometryType.Geometry:
						throw new ArgumentException("Cannot serialize value of Generic Geometry object");
					default:
						throw new ArgumentException(string.Format("Unknown or unsupported GeometryType {0}", value.GeometryType));
				}
			}
		}
	}

	internal static class GeometryConstants {

		/// <summary>
		/// High-order bits OR'd into the type code so the low bits keep the plain geometry type.
		/// </summary>
		internal const uint WkbFlagSrid = 0x20000000;
		internal const uint WkbFlagM = 0x40000000;
		internal const uint WkbFlagZ = 0x80000000;

		internal static readonly IReadOnlyList<string> PointDimensionalityTypes =
			new[] { "Z", "M", "ZM" };
	}

	internal sealed class GeometryValue<T> : IGeometryValue<T> {

		public GeometryValue(GeometryType geometryType, T value, Dictionary<string, object> metadata = null) {
			GeometryType = geometryType;
			Value = value;
			// A null metadata argument becomes an empty dictionary, so readers such as the
			// converter never see null.
			Metadata = metadata ?? new Dictionary<string, object>();
		}

		public GeometryType GeometryType { get; }

		public IReadOnlyDictionary<string, object> Metadata { get; }

		public T Value { get; }


		public override string ToString() {

			// Recurses through nested enumerables, joining items with ", " and formatting numbers
			// in the invariant culture, so {1.5, 2} prints "1.5, 2" on any locale.
			string Stringify(object value) {
				switch(value) {
					case System.Collections.IEnumerable enumerable:
						var s = new List<string>();
						foreach(var v in enumerable)
							s.Add(Stringify(v));
						return String.Join(", ", s);
					case IFormattable formattable:
						return formattable.ToString(null, System.Globalization.CultureInfo.InvariantCulture);
					default:
						return value.ToString();
				}
			}

			if(GeometryType == GeometryType.Point) {
				// Mirrors the binary path, where an empty coordinate list stands for a point of
				// two NaNs.
				if(Value is System.Collections.IList {Count:0})
					return $"{GeometryType}(NaN, NaN)";
			}

			return $"{GeometryType}({Stringify(Value)})";
		}
	}

	internal static class HexBinaryConverter {

		public static string ToBinHexString(byte[] value) {
			var builder = new System.Text.StringBuilder();

			foreach(var b in value)
				builder.Append(b.ToString("X2", System.Globalization.CultureInfo.InvariantCulture));

			return builder.ToString();
		}


		public static byte[] FromBinHexString(string value) {
			char[] chars = value.ToCharArray();
			byte[] ret = new byte[chars.Length / 2 + chars.Length % 2];

			int charLength = chars.Length;

			if(charLength % 2 != 0) {
				throw ExceptionHelper.Argument("The supplied value is not a valid hexadecimal string: {0}",
					value);
			}

			int arrayIndex = 0;
			// Each pair forms one byte: the first digit is shifted into the high nibble and the
			// second added, so "A1" gives 0xA0 + 1 = 161.
			for(int i = 0; i < charLength - 1; i += 2) {
				ret[arrayIndex] = FromHex(chars[i]);
				ret[arrayIndex] <<= 4;
				ret[arrayIndex] += FromHex(chars[i + 1]);
				arrayIndex++;
			}

			return ret;
		}


		private static byte FromHex(char hexDigit) {

			try {
				// A character that is not a hex digit raises FormatException, which is rethrown as
				// an argument exception naming the digit.
				return byte.Parse(hexDigit.ToString(), System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture);
			} catch(FormatException) {
				throw ExceptionHelper.Argument(
					"The supplied value is not a valid hexadecimal digit: {0}", hexDigit);
			}
		}
	}
}
