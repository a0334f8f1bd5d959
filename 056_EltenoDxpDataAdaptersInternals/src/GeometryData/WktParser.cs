/*
 * Parses well-known text (WKT) geometry strings into Geometry<object> values using small parser
 * combinators. Every parser is a ParserFunc that starts at an index, reports whether it matched,
 * and gives the index just past what it consumed plus any whitespace after it. Combinators such as
 * Chain, WithParens, GetRepeatedParser and FirstMatchingParser build larger parsers from these.
 * Per-type value parsers nest: coordinates go into line strings, line strings into polygons, and
 * so on. GeometryParser adds the upper-case type keyword and wraps the result, and TryReadWkt runs
 * TryParseGeometry from index 0 and turns the root value into a Geometry<object>.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;

namespace Elteno.Dxp.Data.Adapters.Internals.GeometryData
{
	internal static class WktParser
	{
		/// <summary>
		/// This parser passes its own constructor so that the dimensionality word from
		/// TryParsePointValue is kept in metadata under DIMS, which TryReadWkt reads later. For
		/// POINT EMPTY the coordinate array is empty and DIMS is null.
		/// </summary>
		private static ParserFunc<IGeometryValue<object>> TryParsePointGeometry =>
			GeometryParser<(string dims, double[] x)>(GeometryType.Point, TryParsePointValue,
				geometryConstructor: (type, tuple) => new GeometryValue<double[]>(type, tuple.x, new Dictionary<string, object> { { "DIMS", tuple.dims } }));
		/// <summary>
		/// Expression-bodied properties build a new parser on every read, so they only need the
		/// fields they use to be set by the time they are first read.
		/// </summary>
		private static ParserFunc<IGeometryValue<object>> TryParseLineStringGeometry =>
			GeometryParser<IEnumerable<IGeometryValue<double[]>>>(GeometryType.LineString, TryParseLineStringValue);
		private static ParserFunc<IGeometryValue<object>> TryParsePolygonGeometry =>
			GeometryParser<IEnumerable<IEnumerable<IGeometryValue<double[]>>>>(GeometryType.Polygon, TryParsePolygonValue);
		private static ParserFunc<IGeometryValue<object>> TryParseCompoundCurveGeometry =>
			GeometryParser<IEnumerable<IGeometryValue<object>>>(GeometryType.CompoundCurve, TryParseCompoundCurveValue);
		private static ParserFunc<IGeometryValue<object>> TryParseCurvePolygonGeometry =>
			GeometryParser<IEnumerable<IGeometryValue<object>>>(GeometryType.CurvePolygon, TryParseCurvePolygonValue);
		private static ParserFunc<IGeometryValue<object>> TryParseCircularStringGeometry =>
			GeometryParser<IEnumerable<IGeometryValue<object>>>(GeometryType.CircularString, TryParseCircularStringValue);
		/// <summary>
		/// Alternatives are tried in order from the same index. TryParseWord consumes the whole run
		/// of letters before comparing, so MULTIPOINT never matches the POINT keyword and the order
		/// does not decide which type wins.
		/// </summary>
		private static ParserFunc<IGeometryValue<object>> TryParseGeometry =>
			FirstMatchingParser(TryParsePointGeometry, TryParseLineStringGeometry, TryParsePolygonGeometry, TryParseCompoundCurveGeometry,
				TryParseCurvePolygonGeometry, TryParseMultiSurfaceGeometry, TryParseMultiCurveGeometry, TryParseCircularStringGeometry,
				TryParseGeometryCollectionGeometry, TryParseMultiPointGeometry, TryParseMultiLineStringGeometry, TryParseMultiPolygonGeometry);

		public static Geometry<object> ReadWkt(string wkt)
		{
			if (TryReadWkt(wkt, out var value))
				return value;
			throw new ArgumentException("Could not parse the wkt \"" + wkt + "\" to a geometry");
		}

		public static bool TryReadWkt(string wkt, out Geometry<object> geometry)
		{
			geometry = null;
			// A null input returns false before any parsing is attempted.
			if (!(wkt is not null && TryParseGeometry(wkt, 0, out _, out var geometryValue)))
				return false;
			var geometryType = geometryValue.GeometryType;
			// Only the point parser writes a DIMS entry, so dims is null for every other root
			// type.
			string dims = geometryValue.Metadata.TryGetValue("DIMS", out var dimsValue) ? dimsValue as string : null;
			geometry = new Geometry<object>(geometryType, null, geometryValue, dims ?? null);
			return true;
		}

		/// <summary>
		/// A mapping that may reject its input, for example text that looks numeric but does not
		/// parse as a number.
		/// </summary>
		private delegate bool ConditionalMap<in Tin, Tout>(Tin input, out Tout output);

		/// <summary>
		/// On success nextIndex is the position after the matched text and any whitespace that
		/// follows it. On failure the out values carry no meaning, and callers restart from their
		/// own index.
		/// </summary>
		private delegate bool ParserFunc<T>(string str, int startIndex, out int nextIndex, out T value);

		/// <summary>
		/// Runs pf2 from where pf1 stopped, and calls outputFunc only when both succeed. Example:
		/// MatchWord("POINT") on "POINT (1 2)" stops at 6, where pf2 reads "(1 2)".
		/// </summary>
		private static ParserFunc<T> Chain<T1, T2, T>(ParserFunc<T1> pf1, ParserFunc<T2> pf2, Func<T1, T2, T> outputFunc)
		{
			return (string str, int startIndex, out int nextIndex, out T value) =>
			{
				nextIndex = -1;
				value = default;
				if (pf1(str, startIndex, out int i, out var output1)
						&& pf2(str, i, out nextIndex, out var output2))
				{
					value = outputFunc(output1, output2);
					return true;
				}
				return false;
			};
		}

		/// <summary>
		/// A word is any non-empty run of letters, so digits, parentheses and spaces end it.
		/// </summary>
		private static readonly ParserFunc<string> TryParseWord = TryParseWhile(char.IsLetter);

		private static ParserFunc<string> MatchWord(string word)
		{
			// The comparison is exact and case-sensitive, so "point" does not match POINT.
			return WithCondition(TryParseWord, str => str == word);
		}

		private static ParserFunc<T> WithCondition<T>(ParserFunc<T> parserFunc, Func<T, bool> condition)
		{
			return (string str, int startIndex, out int nextIndex, out T value) => parserFunc(str, startIndex, out nextIndex, out value) && condition(value);
		}

		/// <summary>
		/// Matches without consuming anything. It fills a required step that should read nothing,
		/// such as the separator between coordinate numbers or a keyword that is left out.
		/// </summary>
		private static ParserFunc<T> Succeed<T>()
		{
			return (string str, int startIndex, out int nextIndex, out T value) =>
			{
				nextIndex = startIndex;
				value = default;
				return true;
			};
		}

		/// <summary>
		/// Consumes the longest run of matching characters and fails on an empty run. Example: at
		/// index 0 of "POINT (1 2)" it takes indices 0 to 4, skips the space, and reports nextIndex
		/// 6.
		/// </summary>
		private static ParserFunc<string> TryParseWhile(Func<char, bool> criterion)
		{
			return (string str, int startIndex, out int nextIndex, out string word) =>
			{
				nextIndex = startIndex;
				word = null;
				while (nextIndex < str.Length && criterion(str[nextIndex]))
					nextIndex++;
				if (nextIndex > startIndex)
				{
					word = str.Substring(startIndex, nextIndex - startIndex);
					nextIndex = NextNonSpaceIndex(str, nextIndex);
					return true;
				}
				return false;
			};
		}

		/// <summary>
		/// Consumes exactly one character whenever one is left, then skips whitespace. The index
		/// moves even when criterion rejects the character, and callers discard it on a false
		/// result.
		/// </summary>
		private static ParserFunc<char> TryParseChar(Func<char, bool> criterion)
		{
			return (string str, int startIndex, out int nextIndex, out char character) =>
			{
				nextIndex = startIndex;
				character = '\0';
				if (nextIndex < str.Length)
				{
					nextIndex++;
					character = str[startIndex];
					nextIndex = NextNonSpaceIndex(str, nextIndex);
					return criterion(character);
				}
				return false;
			};
		}

		private static int NextNonSpaceIndex(string str, int index)
		{
			for (; index < str.Length && char.IsWhiteSpace(str[index]); index++)
			{ }
			return index;
		}

		private static bool TryParseEmptySetValue<T>(string str, int startIndex, out int nextIndex, out IEnumerable<T> value)
		{
			// Empty geometries come out as new zero-length lists rather than null.
			return MapParserOutput(MatchWord("EMPTY"), _ => new List<T>() as IEnumerable<T>)(str, startIndex, out nextIndex, out value);
		}

		private static ParserFunc<T> WithParens<T>(ParserFunc<T> parserFunc)
		{
			return (string str, int startIndex, out int nextIndex, out T value) =>
			{
				nextIndex = -1;
				value = default;
				// The local i carries the position from '(' into the inner parser and then on to
				// ')'.
				return LeftParenthesisParser(str, startIndex, out int i, out _)
						&& parserFunc(str, i, out i, out value)
						&& RightParenthesisParser(str, i, out nextIndex, out _);
			};
		}

		/// <summary>
		/// Never fails. On a miss it rewinds to startIndex, which undoes characters the inner
		/// parser read before rejecting them, such as a word that fails its condition.
		/// </summary>
		private static ParserFunc<T> Optional<T>(ParserFunc<T> parserFunc)
		{
			return (string str, int startIndex, out int nextIndex, out T value) =>
			{
				if (parserFunc(str, startIndex, out nextIndex, out value))
				{
					return true;
				}

				nextIndex = startIndex;
				value = default;
				return true;
			};
		}

		/// <summary>
		/// Looks the parser up each time it runs, not when it is built. This lets a field use a
		/// parser whose field is initialized later, or TryParseGeometry itself, without capturing
		/// null during static initialization.
		/// </summary>
		private static ParserFunc<T> Deferred<T>(Func<ParserFunc<T>> parserGetter)
		{
			return (string str, int startIndex, out int nextIndex, out T value) => parserGetter()(str, startIndex, out nextIndex, out value);
		}

		private static readonly ParserFunc<char> CommaParser = TryParseChar(c => c == ',');

		/// <summary>
		/// At least one value is required, so "()" fails; empty sets come only from EMPTY.
		/// </summary>
		private static ParserFunc<IEnumerable<TValue>> GetRepeatedParser<TValue, TSeparator>(ParserFunc<TValue> valueParser, ParserFunc<TSeparator> separatorParser)
		{
			bool RepeatedParser(string str, int startIndex, out int nextIndex, out IEnumerable<TValue> values)
			{
				nextIndex = -1;
				var innerValues = new List<TValue>();
				IEnumerable<TValue> GetValues()
				{
					return innerValues;
				}
				// values is the same list that is filled below, so the caller sees every value
				// added.
				values = GetValues();

				// parse first value
				if (!valueParser(str, startIndex, out int i, out var value))
				{
					return false;
				}

				nextIndex = i;
				innerValues.Add(value);

				// parse additional values separated by char like a coma
				while (separatorParser(str, i, out var j, out _) && valueParser(str, j, out i, out value))
				{
					innerValues.Add(value);
					nextIndex = i;
				}
				return true;
			}

			return RepeatedParser;
		}

		private static ParserFunc<IGeometryValue<T>> WrapGeometry<T>(ParserFunc<T> parserFunc, GeometryType geometryType)
		{
			return MapParserOutput(parserFunc, x => (IGeometryValue<T>)new GeometryValue<T>(geometryType, x, null));
		}

		/// <summary>
		/// Each alternative starts at startIndex. The first success is final, and later
		/// alternatives are not retried even if the enclosing parser then fails.
		/// </summary>
		private static ParserFunc<T> FirstMatchingParser<T>(params ParserFunc<T>[] parsers)
		{
			return (string str, int startIndex, out int nextIndex, out T value) =>
			{
				nextIndex = -1;
				value = default;
				foreach (var parser in parsers)
				{
					if (parser(str, startIndex, out nextIndex, out value))
					{
						return true;
					}
				}
				return false;
			};
		}

		private static ParserFunc<Ty> MapParserOutput<Tx, Ty>(ParserFunc<Tx> parserFunc, Func<Tx, Ty> mapFunc)
		{
			return (string str, int startIndex, out int nextIndex, out Ty value) =>
			{
				value = default;
				if (parserFunc(str, startIndex, out nextIndex, out var parserOutput))
				{
					value = mapFunc(parserOutput);
					return true;
				}
				return false;
			};
		}

		/// <summary>
		/// The mapping runs only after parserFunc succeeds, and its own result decides success.
		/// </summary>
		private static ParserFunc<Ty> ConditionalMapParserOutput<Tx, Ty>(ParserFunc<Tx> parserFunc, ConditionalMap<Tx, Ty> conditionalMapFunc)
		{
			return (string str, int startIndex, out int nextIndex, out Ty value) =>
			{
				value = default;
				return parserFunc(str, startIndex, out nextIndex, out var parserOutput) && conditionalMapFunc(parserOutput, out value);
			};
		}

		/// <summary>
		/// Reads the whitespace-separated numbers of one position. The separator is Succeed because
		/// TryParseWhile has already skipped the spaces. Tokens are runs of digits, '-' and '.',
		/// parsed with the invariant culture, and a token that double.TryParse rejects ends the
		/// list. Example: "10 -20.5)" yields [10, -20.5].
		/// </summary>
		private static ParserFunc<double[]> TryParseCoordValue = MapParserOutput(
			GetRepeatedParser(
				ConditionalMapParserOutput(
					TryParseWhile(c => char.IsDigit(c) || c is '-' or '.'),
					(string str, out double number) => double.TryParse(str, NumberStyles.Any, NumberFormatInfo.InvariantInfo, out number)),
				Succeed<bool>()),
			numbers => numbers.ToArray());

		/// <summary>
		/// Coordinates inside line strings become Point-typed values with no metadata, unlike POINT
		/// geometries.
		/// </summary>
		private static readonly ParserFunc<IGeometryValue<double[]>> TryParseCoord = WrapGeometry(TryParseCoordValue, GeometryType.Point);

		/// <summary>
		/// Accepts either an optional dimensionality word from
		/// GeometryConstants.PointDimensionalityTypes followed by parenthesized coordinates, or
		/// EMPTY. A word outside that set makes Optional rewind, and the parenthesis check then
		/// fails on it. Example: "(1 2)" gives (null, [1, 2]).
		/// </summary>
		private static readonly ParserFunc<(string dims, double[] x)> TryParsePointValue = FirstMatchingParser<(string dims, double[] x)>(
			Chain(Optional(WithCondition(TryParseWord, word => GeometryConstants.PointDimensionalityTypes.Contains(word))),
				WithParens(TryParseCoordValue), (dims, x) => (dims, x)),
			MapParserOutput<IEnumerable<double>, (string dims, double[] x)>(TryParseEmptySetValue<double>, x => ((string)null, x.ToArray())));

		/// <summary>
		/// ParserFunc returns its value through an out parameter, so the delegate cannot be
		/// covariant; this adapter upcasts the output from Tx to Ty instead.
		/// </summary>
		private static ParserFunc<Ty> Cast<Tx, Ty>(ParserFunc<Tx> parserFunc) where Tx : Ty
		{
			return (string str, int startIndex, out int nextIndex, out Ty value) =>
			{
				value = default;
				if (!parserFunc(str, startIndex, out nextIndex, out var parserOutput))
				{
					return false;
				}

				value = parserOutput;
				return true;
			};
		}

		private static ParserFunc<IEnumerable<T>> WithParensOrEmpty<T>(ParserFunc<IEnumerable<T>> parserFunc) => WithParensOrEmpty<IEnumerable<T>, T>(parserFunc);

		/// <summary>
		/// The parenthesized form is tried first, then the keyword EMPTY.
		/// </summary>
		private static ParserFunc<IEnumerable<TValue>> WithParensOrEmpty<TEnumerable, TValue>(ParserFunc<TEnumerable> parserFunc)
			where TEnumerable : IEnumerable<TValue>
		{
			return FirstMatchingParser(WithParens(Cast<TEnumerable, IEnumerable<TValue>>(parserFunc)), TryParseEmptySetValue<TValue>);
		}

		private static ParserFunc<IEnumerable<T>> GetRepeatedParser<T>(ParserFunc<T> valueParser) => GetRepeatedParser(valueParser, CommaParser);

		/// <summary>
		/// Example: "(0 0, 1 1)" yields two Point-typed coordinate values, and EMPTY yields none.
		/// </summary>
		private static readonly ParserFunc<IEnumerable<IGeometryValue<double[]>>> TryParseLineStringValue = WithParensOrEmpty(GetRepeatedParser(TryParseCoord));
		/// <summary>
		/// Each ring is a line-string value and may itself be EMPTY.
		/// </summary>
		private static readonly ParserFunc<IEnumerable<IEnumerable<IGeometryValue<double[]>>>> TryParsePolygonValue = WithParensOrEmpty(GetRepeatedParser(TryParseLineStringValue));
		/// <summary>
		/// Members have no POINT keyword and may be bare, as in "1 2", or parenthesized, as in "(1
		/// 2)". The bare form is tried first.
		/// </summary>
		private static readonly ParserFunc<IEnumerable<IGeometryValue<object>>> TryParseMultiPointValue = WithParensOrEmpty(
			GetRepeatedParser(FirstMatchingParser(
				GeometryParser<double[]>(GeometryType.Point, TryParseCoordValue, includePrefix: false),
				WithParens(GeometryParser<double[]>(GeometryType.Point, TryParseCoordValue, includePrefix: false)))));
		private static ParserFunc<IGeometryValue<object>> TryParseMultiSurfaceGeometry => GeometryParser<IEnumerable<IGeometryValue<object>>>(GeometryType.MultiSurface, TryParseMultiSurfaceValue);
		private static ParserFunc<IGeometryValue<object>> TryParseMultiCurveGeometry => GeometryParser<IEnumerable<IGeometryValue<object>>>(GeometryType.MultiCurve, TryParseMultiCurveValue);
		private static ParserFunc<IGeometryValue<object>> TryParseGeometryCollectionGeometry => GeometryParser<IEnumerable<IGeometryValue<object>>>(GeometryType.GeometryCollection, TryParseGeometryCollectionValue);
		private static ParserFunc<IGeometryValue<object>> TryParseMultiPointGeometry => GeometryParser<IEnumerable<IGeometryValue<object>>>(GeometryType.MultiPoint, TryParseMultiPointValue);
		private static ParserFunc<IGeometryValue<object>> TryParseMultiLineStringGeometry => GeometryParser<IEnumerable<IGeometryValue<object>>>(GeometryType.MultiLineString, TryParseMultiLineStringValue);
		private static ParserFunc<IGeometryValue<object>> TryParseMultiPolygonGeometry => GeometryParser<IEnumerable<IGeometryValue<object>>>(GeometryType.MultiPolygon, TryParseMultiPolygonValue);
		/// <summary>
		/// Members must carry their LINESTRING or CIRCULARSTRING keyword. Deferred is needed
		/// because the circular-string value field is initialized further down.
		/// </summary>
		private static ParserFunc<IEnumerable<IGeometryValue<object>>> TryParseCompoundCurveValue = WithParensOrEmpty(
			GetRepeatedParser(FirstMatchingParser(TryParseLineStringGeometry, Deferred(() => TryParseCircularStringGeometry))));

		/// <summary>
		/// Each ring may be a line string, a circular string or a compound curve, each with its
		/// keyword.
		/// </summary>
		private static ParserFunc<IEnumerable<IGeometryValue<object>>> TryParseCurvePolygonValue = WithParensOrEmpty(
			GetRepeatedParser(FirstMatchingParser(TryParseLineStringGeometry, Deferred(() => TryParseCircularStringGeometry), TryParseCompoundCurveGeometry)));

		/// <summary>
		/// Members are bare line-string values without a keyword, as in "((0 0, 1 1), (2 2, 3 3))".
		/// </summary>
		private static ParserFunc<IEnumerable<IGeometryValue<object>>> TryParseMultiLineStringValue = WithParensOrEmpty(
			GetRepeatedParser(GeometryParser<IEnumerable<IGeometryValue<double[]>>>(GeometryType.LineString, TryParseLineStringValue, includePrefix: false)));

		/// <summary>
		/// Members need a POLYGON or CURVEPOLYGON keyword.
		/// </summary>
		private static ParserFunc<IEnumerable<IGeometryValue<object>>> TryParseMultiSurfaceValue = WithParensOrEmpty(
			GetRepeatedParser(FirstMatchingParser(TryParsePolygonGeometry, TryParseCurvePolygonGeometry)));

		private static ParserFunc<IEnumerable<IGeometryValue<object>>> TryParseMultiCurveValue = WithParensOrEmpty(
			GetRepeatedParser(FirstMatchingParser(TryParseLineStringGeometry, Deferred(() => TryParseCircularStringGeometry), TryParseCompoundCurveGeometry)));

		/// <summary>
		/// Members are bare polygon values without a keyword.
		/// </summary>
		private static ParserFunc<IEnumerable<IGeometryValue<object>>> TryParseMultiPolygonValue = WithParensOrEmpty(
		GetRepeatedParser(GeometryParser<IEnumerable<IEnumerable<IGeometryValue<double[]>>>>(GeometryType.Polygon, TryParsePolygonValue, includePrefix: false)));

		/// <summary>
		/// Members are full geometries parsed through TryParseGeometry, so collections can nest.
		/// </summary>
		private static ParserFunc<IEnumerable<IGeometryValue<object>>> TryParseGeometryCollectionValue = WithParensOrEmpty(
			GetRepeatedParser(Deferred(() => TryParseGeometry)));

		/// <summary>
		/// Uses WithParens rather than WithParensOrEmpty, so EMPTY is not accepted here. Each
		/// member is a bare coordinate or a full POINT geometry.
		/// </summary>
		private static ParserFunc<IEnumerable<IGeometryValue<object>>> TryParseCircularStringValue = WithParens(
			GetRepeatedParser(FirstMatchingParser(
				GeometryParser<double[]>(GeometryType.Point, TryParseCoordValue, includePrefix: false),
				TryParsePointGeometry)));

		/// <summary>
		/// The keyword is the enum name in upper case. With includePrefix false, Succeed consumes
		/// nothing, which suits members of multi-geometries. The keyword output is dropped.
		/// </summary>
		private static ParserFunc<IGeometryValue<object>> GeometryParser<T>(GeometryType geometryType, ParserFunc<T> valueParserFunc, bool includePrefix = true,
			Func<GeometryType, T, IGeometryValue<object>> geometryConstructor = null)
		{
			return Chain(includePrefix ? MatchWord(geometryType.ToString().ToUpperInvariant()) : Succeed<string>(), valueParserFunc, (_, p) =>
			{
				// The captured parameter takes the default on first use and keeps it for later
				// runs of this parser.
				geometryConstructor ??= GeometryConstructor;
				return geometryConstructor(geometryType, p);
			});
		}

		private static IGeometryValue<object> GeometryConstructor<T>(GeometryType geometryType, T x)
		{
			// The cast through object is checked at run time rather than by the compiler.
			return (IGeometryValue<object>)(object)new GeometryValue<T>(geometryType, x, null);
		}

		/// <summary>
		/// These fields are initialized last, but they are read only inside WithParens lambdas at
		/// parse time.
		/// </summary>
		private static readonly ParserFunc<char> LeftParenthesisParser = TryParseChar(c => c == '(');
		private static readonly ParserFunc<char> RightParenthesisParser = TryParseChar(c => c == ')');
	}
}
