/*
 * Records where an indirect object sits in the source stream: its id, byte offset, byte length and
 * parsed value, read back by type through As.
 */
namespace Elteno.Dxp.Web.Export.Tools
{
    internal class PdfObjectInfo
    {
        private readonly object obj;

        public int Id { get; }

        public long Pos { get; }

        public long Size { get; }

        internal PdfObjectInfo(int id, long pos, long size, object obj)
        {
            Id = id;
            Pos = pos;
            Size = size;
            this.obj = obj;
        }

        internal T? As<T>() where T : class => obj as T;
    }
}
