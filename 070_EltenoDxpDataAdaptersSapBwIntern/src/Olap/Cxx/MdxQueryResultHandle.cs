/*
 * Owns a native MDX query result and turns it into managed values. QueryResult marshals the top
 * record. The static GetColumns and GetValues take that copy and follow its Columns and Data
 * pointer tables, marshalling each column and cell into its own record. The native memory must
 * stay allocated while those helpers run. Dispose or the finalizer passes the handle to
 * FreeSapBwMdxQueryResult, logging a warning instead of throwing on failure.
 */
using System;
using System.Runtime.InteropServices;

using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    /// <summary>
    /// This class is a handle returned after retrieving an Essbase MDX query
    /// </summary>
    internal sealed class MdxQueryResultHandle : IDisposable
    {
        private readonly IntPtr pointer;
        private bool disposed;

        public MdxQueryResultHandle(IntPtr pointer)
        {
            this.pointer = pointer;
        }

        ~MdxQueryResultHandle()
        {
            Dispose(false);
        }

        internal IntPtr Pointer
        {
            get { return this.pointer; }
        }

        internal MdxQueryResult QueryResult
        {
            get { return (MdxQueryResult)Marshal.PtrToStructure(Pointer, typeof(MdxQueryResult)); }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal static MdxColumn[] GetColumns(MdxQueryResult queryResult)
        {
            // A zero count returns an empty array before Columns is read, so a null table is
            // harmless in that case.
            if (queryResult.ColumnCount == 0)
            {
                return new MdxColumn[0];
            }

            var columnsPointers = new IntPtr[queryResult.ColumnCount];
            for (var i = 0; i < queryResult.ColumnCount; ++i)
            {
                // Columns points to a table with one pointer per column, and entry i sits i
                // pointer-widths in: column 2 is at offset 16 in a 64-bit process.
                columnsPointers[i] = Marshal.ReadIntPtr(queryResult.Columns, i * Marshal.SizeOf(typeof(IntPtr)));
            }

            var columns = new MdxColumn[columnsPointers.Length];
            for (var i = 0; i < columnsPointers.Length; ++i)
            {
                var column = (MdxColumn)Marshal.PtrToStructure(columnsPointers[i], typeof(MdxColumn));
                columns[i] = column;
            }

            return columns;
        }

        internal static MdxCell[] GetValues(MdxQueryResult queryResult)
        {
            // Data is a flat table of RowCount times ColumnCount cell pointers. For example, 3
            // rows and 2 columns give 6 entries, read at offsets 0 to 40 in steps of 8 in a 64-bit
            // process.
            var length = queryResult.RowCount * queryResult.ColumnCount;
            // If either count is zero, Data is never read.
            if (length == 0)
            {
                return new MdxCell[0];
            }

            var valuesPointers = new IntPtr[length];
            for (var i = 0; i < length; ++i)
            {
                valuesPointers[i] = Marshal.ReadIntPtr(queryResult.Data, i * Marshal.SizeOf(typeof(IntPtr)));
            }

            var mdxCells = new MdxCell[valuesPointers.Length];
            for (var i = 0; i < mdxCells.Length; ++i)
            {
                var cell = (MdxCell)Marshal.PtrToStructure(valuesPointers[i], typeof(MdxCell));
                mdxCells[i] = cell;
            }

            return mdxCells;
        }

        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }

            try
            {
                NativeMethods.Instance.FreeSapBwMdxQueryResult(this);
            }
            catch (Exception exception)
            {
                Logger.Warn("An exception was thrown when disposing Essbase MDX query", exception);
            }

            this.disposed = true;
        }
    }
}
