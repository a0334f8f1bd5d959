/*
 * Reads PDF syntax byte by byte from a seekable stream by recursive descent. Most Try methods
 * consume their token and return true, or restore the position and return false, so
 * ReadDirectObjectOrRef can try forms one after another; malformed strings, arrays, stream bodies
 * or object bodies throw instead. ReadIndirectObject parses one "id gen obj ... endobj" block and
 * reports its offset and length. Each reference read is passed to the optional callback with the
 * enclosing object's id and the reference's byte position, which is what lets ids be rewritten in
 * place later. Literal and hex strings are scanned past without keeping their contents, and the
 * first line breaks consumed set LineEnding.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Elteno.Dxp.Web.Export.Tools
{
    internal class PdfParser
    {
        private const int EOF = -1;
        private const byte Null = 0;
        private const byte Horizontal = 9;
        private const byte LineBreak = 10;
        private const byte FormFeed = 12;
        private const byte CarriageReturn = 13;
        private const byte Space = 32;
        private const byte Percent = 37;
        private const byte LParen = 40;
        private const byte RParen = 41;
        private const byte Plus = 43;
        private const byte Minus = 45;
        private const byte Point = 46;
        private const byte ForwardSlash = 47;
        private const byte Zero = 48;
        private const byte Nine = 57;
        private const byte Less = 60;
        private const byte Greater = 62;
        private const byte LSquareBracket = 91;
        private const byte ReverseSolidus = 92;
        private const byte RSquareBracket = 93;
        private const byte LCurly = 123;
        private const byte RCurly = 125;
        private const string DICT_START = "<<";
        private const string DICT_END = ">>";

        /// <summary>
        /// Bytes that end a name in TryReadName.
        /// </summary>
        private static readonly byte[] delimiters = { ForwardSlash, LParen, RParen, LSquareBracket, RSquareBracket, ForwardSlash, Percent, LCurly, RCurly, Less, Greater };

        /// <summary>
        /// PDF whitespace, NUL included; used for skipping, for ending names and inside hex
        /// strings.
        /// </summary>
        private static readonly byte[] whiteSpace = { Space, Horizontal, Null, LineBreak, FormFeed, CarriageReturn };

        private readonly Stream stream;

        /// <summary>
        /// Called with the enclosing object's id and each reference as it is read; the id is 0
        /// outside ReadIndirectObject.
        /// </summary>
        private readonly Action<int, PdfObjectRef>? addedRef;

        private int currentObject;

        /// <summary>
        /// Set once, from the first run of line breaks that TryReadEol consumes.
        /// </summary>
        private byte[]? lineEndings;

        public PdfParser(Stream s, Action<int, PdfObjectRef>? addedRef = null)
        {
            stream = s;
            this.addedRef = addedRef;
        }

        public byte[]? LineEnding => lineEndings;

        internal long Position
        {
            get { return stream.Position; }
            set { stream.Position = value; }
        }

        /// <summary>
        /// Returns null with the position restored when no "id gen obj" header is present; after a
        /// header, a bad body or a missing endobj throws. Size covers the trailing whitespace too.
        /// Example: "5 0 obj 42 endobj\n" at offset 100 gives Id 5, Pos 100, Size 18.
        /// </summary>
        internal PdfObjectInfo? ReadIndirectObject()
        {
            long startPos = Position;
            var foundObjectHeader = TryReadInt(out var objectId);
            // Set before the body so references inside it are reported against this object.
            currentObject = objectId;
            TryReadWhiteSpace();
            foundObjectHeader &= TryReadInt(out _);
            TryReadWhiteSpace();
            foundObjectHeader &= TryReadStr("obj");
            TryReadWhiteSpace();
            if (!foundObjectHeader)
            {
                Position = startPos;
                return null;
            }
            foundObjectHeader &= ReadDirectObjectOrRef(out var obj);
            TryReadWhiteSpace();
            if (!foundObjectHeader)
            {
                throw new ArgumentException(string.Format("Unable to parse object {0}", currentObject));
            }
            foundObjectHeader &= TryReadStr("endobj");
            TryReadWhiteSpace();
            if (!foundObjectHeader)
            {
                throw new ArgumentException(string.Format("Missing endobj for object {0}", currentObject));
            }
            // Reset so references read outside an object are reported with id 0.
            currentObject = 0;
            return new PdfObjectInfo(objectId, startPos, Position - startPos, obj);
        }

        /// <summary>
        /// Tries the forms in a fixed order. A reference comes before numbers because "5 0 R"
        /// starts with an integer, and a float comes before an int because TryReadFloat gives up
        /// without a point while TryReadInt would stop at one. A PDF null yields true with a null
        /// value.
        /// </summary>
        internal bool ReadDirectObjectOrRef(out object? val)
        {
            val = null;

            if (TryReadObjectRef(out var objectRef))
            {
                val = objectRef;
                return true;
            }

            if (TryReadFloat(out var d))
            {
                val = d;
                return true;
            }

            if (TryReadInt(out var i))
            {
                val = i;
                return true;
            }

            if (TryReadDictionary(out var dict))
            {
                val = dict;
                var prevPos = Position;
                TryReadWhiteSpace();
                // streamPos points at the stream keyword, after the whitespace that follows the
                // dictionary.
                var streamPos = Position;
                if (TryReadStr("stream"))
                {
                    // The carriage return and the line feed after the keyword are each optional
                    // here.
                    Match(CarriageReturn);
                    Match(LineBreak);
                    dict.TryGetValue<int>("Length", out var extraData);
                    // Jumps over /Length bytes of data; PdfStream keeps only offsets, not the
                    // data.
                    Position += extraData;
                    TryReadWhiteSpace();
                    if (!TryReadStr("endstream"))
                    {
                        throw new ArgumentException("Failed to parse stream!");
                    }
                    TryReadWhiteSpace();
                    var endPos = Position;
                    val = new PdfStream(dict, streamPos, endPos);
                }
                else
                {
                    // No stream follows, so the whitespace read is undone and the caller sees it.
                    Position = prevPos;
                }

                return true;
            }

            // Hex string: only hex digits and whitespace may appear before ">"; anything else, end
            // of stream included, throws.
            if (TryReadStr("<"))
            {
                while (true)
                {
                    int c = ReadByte();
                    if (c == Greater)
                    {
                        val = "a HEX string";
                        return true;
                    }

                    if ((c >= 'a' && c <= 'f') || (c >= 'A' && c <= 'F') || (c >= '0' && c <= '9') || IsWhiteSpace(c))
                    {
                        // Still in hexstring, just continue the loop.
                        continue;
                    }
                    throw new ArgumentException("Not valid HexString.");
                }
            }

            // Literal string: unescaped parentheses nest, and only the unmatched closing one ends
            // it. A backslash toggles masking, so "\\" escapes nothing, and any other byte clears
            // it. Example: in "(a\)(b))" the escaped ")" is skipped, "(b)" nests, and the last ")"
            // ends the string.
            if (TryReadStr("("))
            {
                var nestedParentheses = 0;
                var masked = false;
                while (true)
                {
                    var ch = ReadByte();
                    switch (ch)
                    {
                        case RParen:
                            if (!masked)
                            {
                                if (nestedParentheses == 0)
                                {
                                    val = "A string";
                                    return true;
                                }

                                --nestedParentheses;
                            }
                            break;
                        case LParen:
                            {
                                if (!masked)
                                {
                                    ++nestedParentheses;
                                }

                                break;
                            }

                        case EOF:
                            throw new ArgumentException("String not terminated!");
                        case ReverseSolidus:
                            {
                                masked = !masked;
                                continue;
                            }
                    }

                    masked = false;
                }
            }

            if (TryReadArray(out var array))
            {
                val = array;
                return true;
            }

            if (TryReadName(out var name))
            {
                val = name;
                return true;
            }

            if (TryReadStr("false"))
            {
                val = false;
                return true;
            }

            if (TryReadStr("true"))
            {
                val = true;
                return true;
            }

            if (TryReadStr("null"))
            {
                val = null;
                return true;
            }

            return false;
        }

        internal int ReadByte()
        {
            return stream.ReadByte();
        }

        /// <summary>
        /// Reads elements until one fails to parse, then requires "]" and throws otherwise;
        /// whitespace between elements is optional.
        /// </summary>
        internal bool TryReadArray(out List<object>? val)
        {
            val = null;
            var obj = new List<object>();
            if (!Match(LSquareBracket))
            {
                return false;
            }
            TryReadWhiteSpace();
            while (ReadDirectObjectOrRef(out var arrayObj))
            {
                obj.Add(arrayObj);
                TryReadWhiteSpace();
            }
            if (!Match(RSquareBracket))
            {
                throw new ArgumentException("Failed to read array.");
            }
            val = obj;
            return true;
        }

        /// <summary>
        /// Reads up to the next whitespace, delimiter or end of stream, steps back off the stopping
        /// byte, then rereads the span as UTF-8. Example: "/Type/Pages" yields "Type" and leaves
        /// the position at the second slash.
        /// </summary>
        internal bool TryReadName(out string? res)
        {
            res = null;
            if (!Match(ForwardSlash))
            {
                return false;
            }
            long start = Position;
            int c;
            do
            {
                c = ReadByte();
            }
            while (c != EOF && !IsWhiteSpace(c) && !IsDelimiter(c));
            if (c != EOF)
            {
                Position -= 1;
            }

            var enc = new UTF8Encoding();
            var bufLen = (int)(Position - start);
            var buf = new byte[bufLen];
            Position = start;
            stream.Read(buf, 0, bufLen);
            res = enc.GetString(buf, 0, bufLen);
            return true;
        }

        private static bool IsDelimiter(int i)
        {
            return Array.IndexOf(delimiters, (byte)i) != -1;
        }

        /// <summary>
        /// End of stream (-1) casts to 255, which is in neither table, so it never counts as
        /// whitespace or delimiter.
        /// </summary>
        private static bool IsWhiteSpace(int i)
        {
            return Array.IndexOf(whiteSpace, (byte)i) != -1;
        }

        /// <summary>
        /// Compares raw bytes; Any stops at the first mismatch, after which the position is
        /// restored.
        /// </summary>
        internal bool TryReadStr(string s)
        {
            var enc = new UTF8Encoding(false);
            var stringBytes = enc.GetBytes(s);
            long start = Position;
            if (stringBytes.Any(b => ReadByte() != b))
            {
                Position = start;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Accumulates decimal digits after one optional sign, and passing foundSign true forbids
        /// the sign. The first non-digit is pushed back, but a sign read before a missing number
        /// stays consumed, so callers that need a clean rollback save and restore the position.
        /// Example: "-42 " gives -42.
        /// </summary>
        internal bool TryReadInt(out int res, bool foundSign = false)
        {
            res = 0;
            var foundDigit = false;
            var isNeg = false;
            while (true)
            {
                var c = ReadByte();
                if (c == Minus && !foundSign)
                {
                    isNeg = true;
                    foundSign = true;
                    continue;
                }
                if (c == Plus && !foundSign)
                {
                    foundSign = true;
                    continue;
                }
                if (c < Zero || Nine < c)
                {
                    if (c != -1)
                    {
                        --Position;
                    }
                    if (!foundDigit)
                    {
                        return false;
                    }
                    if (isNeg)
                    {
                        res = -res;
                    }
                    return true;
                }
                foundDigit = true;
                res *= 10;
                res += c - Zero;
            }
        }

        /// <summary>
        /// Requires a decimal point with digits on at least one side, so "3" is left to TryReadInt.
        /// The fraction's digit count comes from the distance moved, which keeps leading zeros:
        /// "-3.05" reads major 3 and minor 5 over two digits, giving 3 + 5/100, negated to -3.05.
        /// </summary>
        internal bool TryReadFloat(out double res)
        {
            res = 0;
            long start = Position;
            // A leading plus rules out a minus; a minus is tried only when no plus is found.
            var isNeg = !Match(Plus);
            if (isNeg)
            {
                isNeg = Match(Minus);
            }

            var foundInt = TryReadInt(out var major, true);
            long startF = Position;
            if (!Match(Point))
            {
                Position = start;
                return false;
            }
            var foundMinor = TryReadInt(out var minor, true);
            if (!foundInt && !foundMinor)
            {
                Position = start;
                return false;
            }

            if (foundInt)
            {
                res = major;
            }

            if (foundMinor && minor > 0)
            {
                long decimalCount = Position - startF - 1;
                res += minor / Math.Pow(10, decimalCount);
            }

            if (isNeg)
            {
                res = -res;
            }
            return true;
        }

        /// <summary>
        /// Consumes one byte only when it equals c; otherwise the position is unchanged.
        /// </summary>
        internal bool Match(byte c)
        {
            var ch = ReadByte();
            if (ch == c)
            {
                return true;
            }
            if (ch != -1)
            {
                Position -= 1;
            }
            return false;
        }

        /// <summary>
        /// Moves to just past the next line break, or to end of stream.
        /// </summary>
        internal void ReadToEol()
        {
            do
            {
                if (TryReadEol())
                {
                    return;
                }
            }
            while (ReadByte() != -1);
        }

        /// <summary>
        /// Consumes one line break and, through recursion, any that follow; found records the kind:
        /// 0 for LF, 1 for CR, 2 for CR LF. Because recursive calls finish first, the last break of
        /// the first run decides lineEndings.
        /// </summary>
        private bool TryReadEol()
        {
            var c = ReadByte();
            var found = 0;
            switch (c)
            {
                case LineBreak:
                    do {}
                    while (TryReadEol());
                    break;
                case CarriageReturn:
                    found = 1;
                    switch (ReadByte())
                    {
                        case LineBreak:
                            found = 2;
                            {
                                do {} while (TryReadEol());

                                break;
                            }
                        case CarriageReturn:
                            {
                                do {} while (TryReadEol());

                                break;
                            }
                        default:
                            {
                                Position -= 1;
                                break;
                            }
                    }
                    break;
                default:
                    if (c != EOF)
                    {
                        Position -= 1;
                    }
                    return false;
            }

            if (lineEndings == null)
            {
                lineEndings = found switch
                {
                    0 => new[] { LineBreak },
                    1 => new[] { CarriageReturn },
                    2 => new[] { CarriageReturn, LineBreak },
                    _ => lineEndings
                };
            }

            return true;
        }

        /// <summary>
        /// Matches "id gen R" with whitespace required between the parts; signs are not accepted,
        /// and the id must be non-negative. Position is where the id starts and Size is its digit
        /// count, so "12 0 R" at offset 500 gives Position 500 and Size 2, letting the merger
        /// replace just the id.
        /// </summary>
        public bool TryReadObjectRef(out PdfObjectRef? r)
        {
            var start = Position;
            r = null;
            if (!TryReadInt(out var major, true))
            {
                Position = start;
                return false;
            }

            if (major < 0)
            {
                Position = start;
                return false;
            }
            long length = Position - start;
            if (!TryReadWhiteSpace())
            {
                Position = start;
                return false;
            }
            if (!TryReadInt(out _, true))
            {
                Position = start;
                return false;
            }
            if (!TryReadWhiteSpace())
            {
                Position = start;
                return false;
            }
            if (!TryReadStr("R"))
            {
                Position = start;
                return false;
            }
            r = new PdfObjectRef(major, (int)start, (int)length);
            // Reported only after the whole reference has matched.
            addedRef?.Invoke(currentObject, r);
            return true;
        }

        internal bool TryReadWhiteSpace()
        {
            return TryReadWhile(IsWhiteSpace);
        }

        /// <summary>
        /// Consumes every byte the predicate accepts and returns true; if none is accepted, the
        /// position is restored and it returns false.
        /// </summary>
        private bool TryReadWhile(Func<int, bool> predicate)
        {
            long start = Position;
            int c;
            var foundAtLeastOneMatch = false;
            do
            {
                c = ReadByte();
                if (predicate.Invoke(c))
                {
                    foundAtLeastOneMatch = true;
                    continue;
                }
                if (!foundAtLeastOneMatch)
                {
                    Position = start;
                }
                else if (c != EOF)
                {
                    Position -= 1;
                }
                return foundAtLeastOneMatch;
            }
            while (c != -1);
            return true;
        }

        /// <summary>
        /// An empty "&lt;&lt; &gt;&gt;" is accepted as a dictionary with no entries.
        /// </summary>
        public bool TryReadDictionary(out PdfDictionary pdfDictionary)
        {
            var start = Position;
            pdfDictionary = null;

            var count = 0;
            // Reads name/value pairs until either part fails, then requires ">>". On failure the
            // position returns to the start without an exception, and a repeated key makes
            // Dictionary.Add throw.
            if (TryReadStr(DICT_START))
            {
                var dict = new Dictionary<string, object>();
                while (true)
                {
                    TryReadWhiteSpace();
                    if (!TryReadName(out var key))
                    {
                        break;
                    }
                    TryReadWhiteSpace();
                    if (!ReadDirectObjectOrRef(out var val))
                    {
                        break;
                    }
                    dict.Add(key, val);
                    ++count;
                }

                if (count >= 0 && TryReadStr(DICT_END))
                {
                    pdfDictionary = new PdfDictionary(dict);
                    return true;
                }
            }

            Position = start;
            return false;
        }

        /// <summary>
        /// Returns the underlying stream itself, so reads through it move this parser's position.
        /// </summary>
        public Stream GetStream()
        {
            return stream;
        }
    }
}
