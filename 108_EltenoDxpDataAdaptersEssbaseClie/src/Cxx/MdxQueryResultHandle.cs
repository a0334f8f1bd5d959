/*
 * Wraps a native MDX query result and turns its nested native data into managed structures.
 * QueryResult marshals the top-level structure. Each static helper takes that structure, or a
 * struct another helper returned, and follows one count-and-pointer pair: result to cells, members
 * and axes; axis to tuples and dimensions; tuple to raw member addresses; member to properties.
 * Each list is an array of pointers, one per element. Dispose or the finalizer hands the handle to
 * NativeMethods.Instance.FreeEssbaseMdxQueryResult.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx
{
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
            get
            {
                return pointer;
            }
        }

        /// <summary>
        /// Marshals a fresh copy of the result on every access, so read it once and pass that copy
        /// to the static helpers.
        /// </summary>
        internal MdxQueryResult QueryResult
        {
            get
            {
                return (MdxQueryResult)Marshal.PtrToStructure(Pointer, typeof(MdxQueryResult));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A zero CellsCount returns an empty array. Otherwise it reads CellsCount pointer slots
        /// from CellSet, slot i at i times the pointer size, and marshals one MdxCell per slot in
        /// native order.
        /// </summary>
        internal static MdxCell[] GetCellSet(MdxQueryResult queryResult)
        {
            if (queryResult.CellsCount == 0)
            {
                return new MdxCell[] { };
            }
            IntPtr[] pointers = new IntPtr[queryResult.CellsCount];
            for (int i = 0; i < queryResult.CellsCount; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(queryResult.CellSet, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            MdxCell[] cells = new MdxCell[pointers.Length];
            for (int i = 0; i < pointers.Length; ++i)
            {
                MdxCell cell = (MdxCell)Marshal.PtrToStructure(pointers[i], typeof(MdxCell));
                cells[i] = cell;
            }
            return cells;
        }

        /// <summary>
        /// Pairs each member with its native address as a long key. Callers can then match members
        /// against raw member pointers, such as those the tuple overload of GetMembers returns, by
        /// comparing ToInt64 values. A zero MembersCount gives an empty array.
        /// </summary>
        internal static KeyValuePair<long, MdxMember>[] GetMembers(MdxQueryResult queryResult)
        {
            if (queryResult.MembersCount == 0)
            {
                return new KeyValuePair<long, MdxMember>[] { };
            }
            IntPtr[] pointers = new IntPtr[queryResult.MembersCount];
            for (int i = 0; i < queryResult.MembersCount; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(queryResult.Members, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            KeyValuePair<long, MdxMember>[] members = new KeyValuePair<long, MdxMember>[pointers.Length];
            for (int i = 0; i < pointers.Length; ++i)
            {
                MdxMember member = (MdxMember)Marshal.PtrToStructure(pointers[i], typeof(MdxMember));
                members[i] = new KeyValuePair<long, MdxMember>(pointers[i].ToInt64(), member);
            }
            return members;
        }

        /// <summary>
        /// Runs the same pointer-array walk over Axes for AxesCount entries; the returned axes are
        /// the input for GetTuples and GetDimensions.
        /// </summary>
        internal static MdxAxis[] GetAxes(MdxQueryResult queryResult)
        {
            if (queryResult.AxesCount == 0)
            {
                return new MdxAxis[] { };
            }
            IntPtr[] pointers = new IntPtr[queryResult.AxesCount];
            for (int i = 0; i < queryResult.AxesCount; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(queryResult.Axes, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            MdxAxis[] axes = new MdxAxis[pointers.Length];
            for (int i = 0; i < pointers.Length; ++i)
            {
                MdxAxis axis = (MdxAxis)Marshal.PtrToStructure(pointers[i], typeof(MdxAxis));
                axes[i] = axis;
            }
            return axes;
        }

        /// <summary>
        /// Reads TuplesCount pointers from the axis's Tuples array and marshals each tuple; a
        /// tuple's member addresses are then read with GetMembers(MdxTuple, long).
        /// </summary>
        internal static MdxTuple[] GetTuples(MdxAxis axis)
        {
            if (axis.TuplesCount == 0)
            {
                return new MdxTuple[] { };
            }
            IntPtr[] pointers = new IntPtr[axis.TuplesCount];
            for (int i = 0; i < axis.TuplesCount; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(axis.Tuples, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            MdxTuple[] tuples = new MdxTuple[pointers.Length];
            for (int i = 0; i < pointers.Length; ++i)
            {
                MdxTuple tuple = (MdxTuple)Marshal.PtrToStructure(pointers[i], typeof(MdxTuple));
                tuples[i] = tuple;
            }
            return tuples;
        }

        /// <summary>
        /// Reads DimensionsCount pointers from the axis's Dimensions array and marshals each
        /// MdxDimension; a count of 0 gives an empty array.
        /// </summary>
        internal static MdxDimension[] GetDimensions(MdxAxis axis)
        {
            if (axis.DimensionsCount == 0)
            {
                return new MdxDimension[] { };
            }
            IntPtr[] pointers = new IntPtr[axis.DimensionsCount];
            for (int i = 0; i < axis.DimensionsCount; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(axis.Dimensions, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            MdxDimension[] dimensions = new MdxDimension[axis.DimensionsCount];
            for (int i = 0; i < pointers.Length; ++i)
            {
                MdxDimension dimension = (MdxDimension)Marshal.PtrToStructure(pointers[i], typeof(MdxDimension));
                dimensions[i] = dimension;
            }
            return dimensions;
        }

        /// <summary>
        /// Returns raw addresses without marshalling any structure, and takes the count from the
        /// caller rather than from the tuple. With dimensionality 3, slots 0, 1 and 2 of Members
        /// are read; with 0 the loop never runs and the array is empty. A negative value makes the
        /// array creation throw OverflowException.
        /// </summary>
        internal static IntPtr[] GetMembers(MdxTuple tuple, long dimensionality)
        {
            IntPtr[] members = new IntPtr[dimensionality];
            for (int i = 0; i < dimensionality; ++i)
            {
                members[i] = Marshal.ReadIntPtr(tuple.Members, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            return members;
        }

        /// <summary>
        /// Reads PropertiesCount pointers from the member's Properties array and marshals each
        /// property; a zero count gives an empty array.
        /// </summary>
        internal static MdxMemberProperty[] GetProperties(MdxMember member)
        {
            if (member.PropertiesCount == 0)
            {
                return new MdxMemberProperty[] { };
            }
            IntPtr[] pointers = new IntPtr[member.PropertiesCount];
            for (int i = 0; i < member.PropertiesCount; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(member.Properties, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            MdxMemberProperty[] properties = new MdxMemberProperty[pointers.Length];
            for (int i = 0; i < pointers.Length; ++i)
            {
                MdxMemberProperty property = (MdxMemberProperty)Marshal.PtrToStructure(pointers[i], typeof(MdxMemberProperty));
                properties[i] = property;
            }
            return properties;
        }

        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            try
            {
                NativeMethods.Instance.FreeEssbaseMdxQueryResult(this);
            }
            catch (Exception e)
            {
                Logger.Warn("An exception was thrown when disposing Essbase MDX query", e);
            }
            disposed = true;
        }
    }
}
