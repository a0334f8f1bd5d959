/*
 * Parses a whole PDF stream into numbered indirect objects, then reads the cross-reference section
 * and the trailer, and follows the trailer's Root entry to the Pages node to collect the page
 * objects in Kids order. The parser is given AddReference as a callback, so each object reference
 * met while reading an object is stored under the number of the object holding it; GetReferences
 * hands that list back. Only header versions 1.0 to 1.4 are accepted.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Elteno.Dxp.Web.Export.Tools {
	internal class PdfDocument {
		private readonly Dictionary<int, List<PdfObjectRef>> objectToOwnedReferences = new Dictionary<int, List<PdfObjectRef>>();
		private readonly Dictionary<int, PdfObjectInfo> objects = new Dictionary<int, PdfObjectInfo>();
		private readonly PdfDictionary trailer;

		private readonly PdfParser parser;
		private string version;
		internal PdfDocument(Stream stream) {
			// Parsing always starts from the beginning, whatever position the caller left the
			// stream at.
			stream.Position = 0;
			parser = new PdfParser(stream, AddReference);
			ReadHeader();
			PdfObjectInfo o;
			// Objects are read until the parser returns null; Dictionary.Add throws if two objects
			// share a number.
			while ((o = parser.ReadIndirectObject()) != null) {
				objects.Add(o.Id, o);
				parser.TryReadWhiteSpace();
			}
			ReadXSection();
			ReadTrailer(out trailer);
			trailer.TryGetValue("Root", out PdfObjectRef rootReference);
			var root = GetObject(rootReference.Id);
			root.As<PdfDictionary>().TryGetValue("Pages", out PdfObjectRef rootPageReferenceRef);
			var rootPageReferenceObject = GetObject(rootPageReferenceRef.Id);
			var rootPageReferenceDict = rootPageReferenceObject.As<PdfDictionary>();
			rootPageReferenceDict.TryGetValue("Kids", out List<object> pageRefs);
			// Make sure this hasn't changed.
			if (rootPageReferenceDict.Size != 3) {
				throw new ArgumentException("Unexpected properties on Pages node");
			}
			Pages = pageRefs.Select(r => GetObject(((PdfObjectRef) r).Id)).ToList();
		}

		public string Version => version;

		public int PageCount => Pages.Count;

		public PdfDictionary Trailer => trailer;

		public List<PdfObjectInfo> Pages { get; }

		public byte[] NewLines => parser.LineEnding;

		private void AddReference(int currentObj, PdfObjectRef reference) {
			// References reported with object number 0 are not recorded.
			if (currentObj == 0) {
				return;
			}
			if (!objectToOwnedReferences.TryGetValue(currentObj, out var refs)) {
				refs = new List<PdfObjectRef>();
				objectToOwnedReferences.Add(currentObj, refs);
			}
			refs.Add(reference);
		}

		internal void GetReferences(int obj, out List<PdfObjectRef> owned) {
			objectToOwnedReferences.TryGetValue(obj, out owned);
		}

		internal PdfObjectInfo GetObject(int referenceId) => objects.TryGetValue(referenceId, out var value) ? value : null;

		private void ReadXSection() {
			if (!parser.TryReadStr("xref")) {
				throw new ArgumentException($"Expected xref section at byte index {parser.Position}.");
			}
			parser.TryReadWhiteSpace();
			// The first xref number is discarded; only the entry count is used, and each entry is
			// skipped as one line.
			parser.TryReadInt(out var _, false);
			parser.TryReadWhiteSpace();
			parser.TryReadInt(out var count, false);
			parser.TryReadWhiteSpace();
			for (var i = 0; i < count; i++) {
				parser.ReadToEol();
			}
		}

		private void ReadTrailer(out PdfDictionary dict) {
			parser.TryReadWhiteSpace();
			if (!parser.TryReadStr("trailer")) {
				throw new ArgumentException($"Expected trailer section at byte index {parser.Position}.");
			}
			parser.TryReadWhiteSpace();
			parser.TryReadDictionary(out dict);
		}

		private void ReadHeader() {
			var hasMarker = parser.TryReadStr("%PDF-1.");
			// For "%PDF-1.4" the next byte '4' minus '0' gives 4 and the version becomes "1.4"; a
			// '7' gives 7 and fails the range check.
			var version = parser.ReadByte() - '0';
			if (!hasMarker || !(0 <= version && version <= 4)) {
				throw new Exception("Failed to parse PDF header. Expected version 1.0 - 1.4.");
			}
			this.version = "1." + version;
			parser.ReadToEol();
			parser.TryReadWhiteSpace();
			TryReadBinaryMarker();
			parser.TryReadWhiteSpace();
		}

		private void TryReadBinaryMarker() {
			// A comment line after the header, such as a binary marker line, is skipped to its
			// end.
			if (parser.Match((byte)'%')) {
				parser.ReadToEol();
			}
		}

		internal Stream GetStream() {
			return parser.GetStream();
		}
	}
}
