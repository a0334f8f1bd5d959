/*
 * Builds one PDF by copying chosen pages, with every object they reach, out of parsed source
 * documents and renumbering their ids into a single output stream. The first CopyPage writes the
 * header, an Info object (1) and the catalog (2), and reserves id 3 for the page tree. Each later
 * call appends one page's objects with fresh consecutive ids and records their offsets. Object
 * bytes are copied verbatim from the source stream, except that the object's own id and the id
 * digits of each reference are replaced through a mapping. WritePDf must come last: it writes the
 * page tree listing all copied pages, then the xref table and trailer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Elteno.Dxp.Web.Export.Tools
{
    /// <summary>
    ///     Instances of this class can "concatenate" multiple pdf documents into a single pdf document.
    ///     Copying of pages must always be done before write!
    /// </summary>
    internal class PdfMerger
    {
        /// <summary>
        /// Size of the reusable chunk buffer that CopyObject reads source bytes through.
        /// </summary>
        private const int BUFFER_SIZE = 81920;
        private const string PDF_PARENT = "Parent";

        private readonly Encoding enc = new UTF8Encoding();
        /// <summary>
        /// New ids of the copied page objects in copy order; WritePDf writes them as the page
        /// tree's Kids and uses their number as Count.
        /// </summary>
        private readonly List<PdfObjectRef> pageRefs = new List<PdfObjectRef>();
        /// <summary>
        /// Offset of each output object, indexed by id minus one; ids are handed out in the same
        /// order entries are added, so the xref table is these values in order.
        /// </summary>
        private readonly List<long> objOffsets = new List<long>();
        private readonly byte[] buffer = new byte[BUFFER_SIZE];
        /// <summary>
        /// Line ending of the first source document, used for every line written; unset until the
        /// first CopyPage.
        /// </summary>
        private byte[] newLine;
        /// <summary>
        /// Next free output id; by WritePDf it equals the xref entry count, free object 0 included.
        /// </summary>
        private int nextObjId;
        private int infoId;
        private int rootId;
        private int pagesId;

        public int PageCount => pageRefs.Count;

        /// <summary>
        /// Copies one page and everything it references. An index past the last page is ignored
        /// silently, and a page without a /Parent reference throws. Must run before WritePDf, and
        /// it writes at the stream's current position.
        /// </summary>
        internal void CopyPage(Stream stream, PdfDocument doc, int pageInd)
        {
            if (doc.Pages.Count <= pageInd)
            {
                return;
            }
            // Only the first copied page writes the header, so the line ending and the Info object
            // come from that page's document.
            if (PageCount == 0)
            {
                WriteHeaderAndRoot(stream, doc);
            }
            var pageInfo = doc.Pages[pageInd];
            var oldObjId = pageInfo.Id;
            var pageDict = pageInfo.As<PdfDictionary>() ?? throw new ArgumentException("Not a page!");

            if (!pageDict.TryGetValue<PdfObjectRef>(PDF_PARENT, out var parentRef))
            {
                throw new ArgumentException("All pages must contain a /Parent key!");
            }
            // Seeding the seen set with the parent stops the walk from following /Parent into the
            // source page tree and its other pages; the parent is instead mapped to the new page
            // tree id.
            var seenObjects = new HashSet<int>() { parentRef.Id };

            // Sorted on offset in current doc, to make reading from current doc more efficient.
            var pdfObjects = new List<System.Tuple<PdfObjectInfo, List<PdfObjectRef>?>>();

            // Depth-first walk over references. An id is marked before its references are visited,
            // so cycles end, and each object is added after the objects it refers to. The seen set
            // is local to one call, so objects shared by several copied pages are written once per
            // page.
            void GetReferencedObjects(int id)
            {
                if (seenObjects.Contains(id))
                {
                    return;
                }
                seenObjects.Add(id);
                doc.GetReferences(id, out var refs);
                if (refs != null)
                {
                    foreach (var pdfObjectRef in refs)
                    {
                        GetReferencedObjects(pdfObjectRef.Id);
                    }
                }
                // A missing object aborts the page before any of its objects are written, since
                // writing happens only after the walk.
                var objInfo = doc.GetObject(id) ?? throw new ArgumentException("Reference to missing object!");
                pdfObjects.Add(new System.Tuple<PdfObjectInfo, List<PdfObjectRef>?>(objInfo, refs));
            }

            var objrefMapping = new Dictionary<int, int>
            {
                { parentRef.Id, pagesId }
            };

            GetReferencedObjects(oldObjId);
            // Sorting by source offset lets the copy loop read the source stream forward.
            pdfObjects.Sort((o1, o2) => o1.Item1.Pos.CompareTo(o2.Item1.Pos));

            foreach (var objectWithReferences in pdfObjects)
            {
                // New ids follow the same sorted order the objects are written in below, keeping
                // objOffsets indexed by id. Example: with nextObjId 4 and three objects, they
                // become 4, 5 and 6, and nextObjId ends at 7.
                objrefMapping.Add(objectWithReferences.Item1.Id, nextObjId++);
            }

            pageRefs.Add(new PdfObjectRef(objrefMapping[oldObjId]));
            foreach (var objectWithReferences in pdfObjects)
            {
                // Recorded before writing so the xref entry points at the object's first byte.
                objOffsets.Add(stream.Position);
                CopyObject(stream, doc.GetStream(), buffer, enc, objrefMapping, objectWithReferences, objrefMapping[objectWithReferences.Item1.Id]);
            }
        }

        private void WriteLine(Stream writeStream, string line)
        {
            var bytes = enc.GetBytes(line);
            writeStream.Write(bytes, 0, bytes.Length);
            writeStream.Write(newLine, 0, newLine.Length);
        }

        /// <summary>
        /// Writes the header, copies the source Info object (or an empty one if absent) as object 1,
        /// and writes the catalog as object 2. Object 3 is reserved for the page tree, whose kids are
        /// known only at WritePDf.
        /// </summary>
        private void WriteHeaderAndRoot(Stream stream, PdfDocument doc)
        {
            // Ids start at 1 because 0 is the free xref entry.
            newLine = doc.NewLines;
            nextObjId = 1;
            WriteLine(stream, "%PDF-1.4");
            // A comment line of four bytes above 127 follows the version line, the usual marker
            // telling readers the file holds binary data.
            stream.WriteByte((byte)'%');
            stream.WriteByte(210);
            stream.WriteByte(244);
            stream.WriteByte(204);
            stream.WriteByte(225);
            stream.Write(newLine, 0, newLine.Length);

            // Offset of object 1, the Info object.
            objOffsets.Add(stream.Position);
            infoId = nextObjId++;
            // The source /Info is optional; without it an empty dictionary is written as object 1.
            if (doc.Trailer.TryGetValue<PdfObjectRef>("Info", out var infoRef) && infoRef != null)
            {
                var infoObjInfo = doc.GetObject(infoRef.Id);
                var objectWithReferences = new System.Tuple<PdfObjectInfo, List<PdfObjectRef>?>(infoObjInfo, null);
                // Only the Info id is in the mapping and no reference list is passed, so the
                // object is copied as is apart from its leading id.
                CopyObject(stream, doc.GetStream(), buffer, enc, new Dictionary<int, int> { { infoObjInfo.Id, infoId } }, objectWithReferences, infoId);
            }
            else
            {
                WriteLine(stream, string.Format(CultureInfo.InvariantCulture, "{0} 0 obj", infoId));
                WriteDictionary(stream, new Dictionary<string, object>());
                WriteLine(stream, "endobj");
            }

            // objOffsets gets the catalog's offset and a 0 entry for the page tree, which WritePDf
            // overwrites once that object is written.
            rootId = nextObjId++;
            pagesId = nextObjId++;
            objOffsets.Add(stream.Position);
            objOffsets.Add(0);

            WriteLine(stream, string.Format(CultureInfo.InvariantCulture, "{0} 0 obj", rootId));
            WriteDictionary(stream, new Dictionary<string, object>()
            {
                { "Type", "Catalog" },
                { "Pages", new PdfObjectRef(pagesId) }
            });
            WriteLine(stream, "endobj");
        }

        /// <summary>
        /// Needs a prior CopyPage, since newLine and the ids are set there. Writes the page tree
        /// after all copied objects, then a single xref subsection covering ids 0 to nextObjId - 1,
        /// then the trailer.
        /// </summary>
        internal void WritePDf(Stream stream)
        {
            // Fills the entry left at 0 in WriteHeaderAndRoot; ids start at 1, hence the minus
            // one.
            objOffsets[pagesId - 1] = stream.Position; // Offset for pages object.
            WriteLine(stream, string.Format(CultureInfo.InvariantCulture, "{0} 0 obj", pagesId));
            var pages = new Dictionary<string, object>()
            {
                { "Type", "Pages" },
                { "Kids", pageRefs },
                { "Count", pageRefs.Count }
            };
            WriteDictionary(stream, pages);
            WriteLine(stream, "endobj");

            // startxref must hold the byte offset of the xref keyword, so it is taken before that
            // keyword is written.
            var startXref = stream.Position;
            WriteLine(stream, "xref");
            // Example: Info, catalog, page tree and four copied objects leave nextObjId at 8,
            // giving the subsection header "0 8".
            WriteLine(stream, string.Format(CultureInfo.InvariantCulture, "{0} {1}", 0, nextObjId));
            // Entry 0 is the head of the free list, with generation 65535.
            WriteXref(stream, 0, 65535, 'f');
            foreach (var objOffset in objOffsets)
            {
                WriteXref(stream, objOffset, 0, 'n');
            }

            WriteLine(stream, "trailer");
            WriteDictionary(stream, new Dictionary<string, object>()
            {
                { "Root", new PdfObjectRef(rootId) },
                { "Info", new PdfObjectRef(infoId) },
                { "Size", nextObjId }
            });

            WriteLine(stream, "startxref");
            WriteLine(stream, string.Format(CultureInfo.InvariantCulture, "{0}", startXref));
            WriteLine(stream, "%%EOF");
        }

        /// <summary>
        /// Writes one object under the new id objId, copying objInfo.Size bytes from objInfo.Pos
        /// and swapping in mapped ids. The object must start with its id digits, and the references
        /// must be in ascending Position, since each gap is copied forward. Example: source "12 0
        /// obj &lt;&lt;/Parent 5 0 R&gt;&gt;" with 12 mapped to 7 and 5 to 3 yields "7 0 obj
        /// &lt;&lt;/Parent 3 0 R&gt;&gt;".
        /// </summary>
        private static void CopyObject(Stream outputStream, Stream inputStream, byte[] tmpBuffer, Encoding enc, IDictionary<int, int> objectRefMapping, System.Tuple<PdfObjectInfo, List<PdfObjectRef>?> objectWithReferences, int objId)
        {
            (var objInfo, var objectRefs) = objectWithReferences;
            long currentPosInInputStream = objInfo.Pos;

            // Copies the next bytesToWrite source bytes in buffer-sized chunks, seeking first to
            // the tracked input position.
            void CopyBytes(int bytesToWrite)
            {
                inputStream.Position = currentPosInInputStream;
                int numBytesRead;
                int totalBytesRead = 0;
                // Each read asks for at most what is left, so the loop stops when the count is
                // reached (a zero-length read returns 0) or the source ends.
                while ((numBytesRead = inputStream.Read(tmpBuffer, 0, Math.Min(tmpBuffer.Length, bytesToWrite - totalBytesRead))) != 0)
                {
                    outputStream.Write(tmpBuffer, 0, numBytesRead);
                    totalBytesRead += numBytesRead;
                }
                // Advances by the requested count even if the source ended early.
                currentPosInInputStream += bytesToWrite;
            }

            var bytes = enc.GetBytes(string.Format(CultureInfo.InvariantCulture, "{0}", objId));
            outputStream.Write(bytes, 0, bytes.Length);
            // Skips the old id's digits, whose replacement was just written.
            currentPosInInputStream += objInfo.Id.ToString(CultureInfo.InvariantCulture).Length;

            if (objectRefs != null)
            {
                foreach (var objRef in objectRefs)
                {
                    CopyBytes((int)(objRef.Position - currentPosInInputStream));
                    bytes = enc.GetBytes(objectRefMapping[objRef.Id].ToString(CultureInfo.InvariantCulture));
                    outputStream.Write(bytes, 0, bytes.Length);
                    // objRef.Size is the length of the old id digits only, so the following " 0 R"
                    // is still copied verbatim.
                    currentPosInInputStream += objRef.Size;
                }
            }
            // Copies the rest of the object's recorded extent, including endobj and the whitespace
            // after it.
            CopyBytes((int)(objInfo.Pos + objInfo.Size - currentPosInInputStream));
        }

        private void WriteXref(Stream stream, long offset, int i, char c)
        {
            // Example: an in-use object at offset 1234 gives "0000001234 00000 n", 18 bytes before
            // the line end.
            var bytes = enc.GetBytes(string.Format(CultureInfo.InvariantCulture, "{0:D10} {1:D5} {2}", offset, i, c));
            stream.Write(bytes, 0, bytes.Length);
            // Two ways to write a new line here, 
            if (newLine.Length == 1)
            {
                // Each section line in a crossref must be exactly 20 bytes.
                // Old pdfs use newline = \n, which means "<10 digits><space><5 digits><space><n or f><space><newline>"
                // To make both cases work I do as MuPDF does, write a space if the newline is only one character.
                stream.WriteByte((byte)' ');
            }
            stream.Write(newLine, 0, newLine.Length);
        }

        /// <summary>
        /// Writes each entry as /Key followed by its value on a line of its own; WriteObject
        /// supplies any separating space.
        /// </summary>
        private void WriteDictionary(Stream stream, Dictionary<string, object> dict)
        {
            WriteLine(stream, "<<");
            foreach (var keyValuePair in dict)
            {
                stream.WriteByte((byte)'/');
                var bytes = enc.GetBytes(keyValuePair.Key);
                stream.Write(bytes, 0, bytes.Length);
                WriteObject(stream, enc, keyValuePair.Value);
                stream.Write(newLine, 0, newLine.Length);
            }
            WriteLine(stream, ">>");
        }

        /// <summary>
        /// Serializes a list of references as an array, a string as a name, a reference as " id 0
        /// R", and anything else as its invariant-culture text after a space, so a Count of 2
        /// becomes " 2".
        /// </summary>
        private static void WriteObject(Stream stream, Encoding enc, object obj)
        {
            if (obj is List<PdfObjectRef> arr)
            {
                stream.WriteByte((byte)'[');
                // Direct objects in array not supported.
                foreach (var pdfObjectRef in arr)
                {
                    WriteObject(stream, enc, pdfObjectRef);
                }

                stream.WriteByte((byte)']');
                return;
            }
            // Strings become names, so the catalog entry reads "/Type/Catalog", with the slash
            // serving as separator.
            if (obj is string str)
            {
                stream.WriteByte((byte)'/');
                var strBytes = enc.GetBytes(str);
                stream.Write(strBytes, 0, strBytes.Length);
                return;
            }
            if (obj is PdfObjectRef objRef)
            {
                var bytes = enc.GetBytes(string.Format(CultureInfo.InvariantCulture, " {0} 0 R", objRef.Id));
                stream.Write(bytes, 0, bytes.Length);
                return;
            }
            var newBytes = enc.GetBytes(string.Format(CultureInfo.InvariantCulture, " {0}", obj));
            stream.Write(newBytes, 0, newBytes.Length);
        }
    }
}
