/*
 * Holds a referenced object id and, for references read from a source, the byte position and digit
 * length of that id; both are -1 otherwise.
 */
namespace Elteno.Dxp.Web.Export.Tools
{
    internal class PdfObjectRef
    {
        public int Id { get; }

        public int Position { get; }

        public int Size { get; }

        internal PdfObjectRef(int id) : this(id, -1, -1)
        {
        }

        internal PdfObjectRef(int id, int position, int size)
        {
            Id = id;
            Position = position;
            Size = size;
        }
    }
}
