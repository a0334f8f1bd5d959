/*
 * Owns a native cube metadata tree and copies its parts into managed records and arrays. Root
 * marshals the top CubeMetadata record, and the static getters take that copy and follow its
 * pointers. CubeInfo leads to a single record. Six count-plus-pointer-table pairs lead to key
 * figures, dimensions, hierarchies, levels, variables and dimension properties. Each table holds
 * one pointer per item, and each pointer is dereferenced into its own managed record. All of this
 * reading needs the native tree to stay allocated. Dispose hands the handle to FreeSapBwMetadata
 * and logs a warning instead of throwing on failure.
 */
using System;
using System.Runtime.InteropServices;

using Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Log;

namespace Elteno.Dxp.Data.Adapters.SapBw.Internal.Olap.Cxx
{
    internal sealed class MetadataHandle : IDisposable
    {
        private readonly IntPtr pointer;
        private bool disposed;

        public MetadataHandle(IntPtr pointer)
        {
            this.pointer = pointer;
        }

        ~MetadataHandle()
        {
            Dispose(false);
        }

        internal IntPtr Pointer
        {
            get { return this.pointer; }
        }

        // should only be called on result from LoadMetadata()
        internal CubeMetadata Root
        {
            // Every access marshals the record again, so keeping the returned copy avoids repeated
            // reads when calling several getters.
            get { return (CubeMetadata)Marshal.PtrToStructure(Pointer, typeof(CubeMetadata)); }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        internal static CubeInfoMetadata GetCubeInformation(CubeMetadata metadata)
        {
            if (IntPtr.Zero == metadata.CubeInfo)
            {
                // A zero CubeInfo pointer returns a default record instead of failing, so this
                // result alone does not tell an absent cube info from an all-default one.
                return default;
            }

            return (CubeInfoMetadata)Marshal.PtrToStructure(
                metadata.CubeInfo, typeof(CubeInfoMetadata));
        }
        
        internal static KeyFigureMetadata[] GetKeyFigures(CubeMetadata metadata)
        {
            // Checked before KeyFigures is touched, so a zero count with a null table gives an
            // empty array.
            if (metadata.KeyFiguresCount == 0)
            {
                return new KeyFigureMetadata[0];
            }

            var keyFigureMetadataPointers = new IntPtr[metadata.KeyFiguresCount];
            for (var i = 0; i < metadata.KeyFiguresCount; ++i)
            {
                // Pointer i sits i pointer-widths into the table: with three key figures in a
                // 64-bit process, the reads happen at offsets 0, 8 and 16.
                keyFigureMetadataPointers[i] =
                    Marshal.ReadIntPtr(metadata.KeyFigures, i * Marshal.SizeOf(typeof(IntPtr)));
            }

            var metadatas = new KeyFigureMetadata[keyFigureMetadataPointers.Length];
            for (var i = 0; i < keyFigureMetadataPointers.Length; ++i)
            {
                // Each pointer is dereferenced on its own, so the table must hold KeyFiguresCount
                // valid record pointers.
                var metadataStruct =
                    (KeyFigureMetadata)Marshal.PtrToStructure(keyFigureMetadataPointers[i], typeof(KeyFigureMetadata));
                metadatas[i] = metadataStruct;
            }

            return metadatas;
        }

        internal static DimensionMetadata[] GetDimensions(CubeMetadata metadata)
        {
            // Dimensions use the same scheme: DimensionsCount pointers are read from Dimensions,
            // and a zero count returns early.
            if (metadata.DimensionsCount == 0)
            {
                return new DimensionMetadata[0];
            }

            var dimensionMetadataPointers = new IntPtr[metadata.DimensionsCount];
            for (var i = 0; i < metadata.DimensionsCount; ++i)
            {
                dimensionMetadataPointers[i] =
                    Marshal.ReadIntPtr(metadata.Dimensions, i * Marshal.SizeOf(typeof(IntPtr)));
            }

            // The result keeps the native table's order, so index i here matches entry i there.
            var metadatas = new DimensionMetadata[dimensionMetadataPointers.Length];
            for (var i = 0; i < dimensionMetadataPointers.Length; ++i)
            {
                var metadataStruct =
                    (DimensionMetadata)Marshal.PtrToStructure(dimensionMetadataPointers[i], typeof(DimensionMetadata));
                metadatas[i] = metadataStruct;
            }

            return metadatas;
        }

        internal static HierarchyMetadata[] GetHierarchies(CubeMetadata metadata)
        {
            // HierarchiesCount and Hierarchies drive this copy. Two hierarchies mean reads at
            // offsets 0 and 8 in a 64-bit process, and then each pointer is marshalled.
            if (metadata.HierarchiesCount == 0)
            {
                return new HierarchyMetadata[0];
            }

            var hierarchyMetadataPointers = new IntPtr[metadata.HierarchiesCount];
            for (var i = 0; i < metadata.HierarchiesCount; ++i)
            {
                hierarchyMetadataPointers[i] =
                    Marshal.ReadIntPtr(metadata.Hierarchies, i * Marshal.SizeOf(typeof(IntPtr)));
            }

            var metadatas = new HierarchyMetadata[hierarchyMetadataPointers.Length];
            for (var i = 0; i < hierarchyMetadataPointers.Length; ++i)
            {
                var metadataStruct =
                    (HierarchyMetadata)Marshal.PtrToStructure(hierarchyMetadataPointers[i], typeof(HierarchyMetadata));
                metadatas[i] = metadataStruct;
            }

            return metadatas;
        }

        internal static LevelMetadata[] GetLevels(CubeMetadata metadata)
        {
            // A LevelsCount of zero returns early; otherwise Levels must hold that many record
            // pointers.
            if (metadata.LevelsCount == 0)
            {
                return new LevelMetadata[0];
            }

            var levelMetadataPointers = new IntPtr[metadata.LevelsCount];
            for (var i = 0; i < metadata.LevelsCount; ++i)
            {
                levelMetadataPointers[i] =
                    Marshal.ReadIntPtr(metadata.Levels, i * Marshal.SizeOf(typeof(IntPtr)));
            }

            var metadatas = new LevelMetadata[levelMetadataPointers.Length];
            for (var i = 0; i < levelMetadataPointers.Length; ++i)
            {
                var metadataStruct =
                    (LevelMetadata)Marshal.PtrToStructure(levelMetadataPointers[i], typeof(LevelMetadata));
                metadatas[i] = metadataStruct;
            }

            return metadatas;
        }

        internal static VariableMetadata[] GetVariables(CubeMetadata metadata)
        {
            // Variables follow the same count-then-pointer-table scheme, and the early return
            // skips reading Variables when VariablesCount is zero.
            if (metadata.VariablesCount == 0)
            {
                return new VariableMetadata[0];
            }

            var variableMetadataPointers = new IntPtr[metadata.VariablesCount];
            for (var i = 0; i < metadata.VariablesCount; ++i)
            {
                variableMetadataPointers[i] =
                    Marshal.ReadIntPtr(metadata.Variables, i * Marshal.SizeOf(typeof(IntPtr)));
            }

            var variableMetadatas = new VariableMetadata[variableMetadataPointers.Length];
            for (var i = 0; i < variableMetadataPointers.Length; ++i)
            {
                var metadataStruct =
                    (VariableMetadata)Marshal.PtrToStructure(
                        variableMetadataPointers[i], typeof(VariableMetadata));
                variableMetadatas[i] = metadataStruct;
            }

            return variableMetadatas;
        }

        internal static DimensionPropertyMetadata[] GetDimensionProperties(CubeMetadata metadata)
        {
            if (metadata.DimensionPropertiesCount == 0)
            {
                return new DimensionPropertyMetadata[0];
            }

            // The pointer array is sized from DimensionPropertiesCount and filled from
            // DimensionProperties in a first pass; each entry is then marshalled in a second pass.
            var dimensionPropertyMetadataPointers = new IntPtr[metadata.DimensionPropertiesCount];
            for (var i = 0; i < metadata.DimensionPropertiesCount; ++i)
            {
                dimensionPropertyMetadataPointers[i] =
                    Marshal.ReadIntPtr(metadata.DimensionProperties, i * Marshal.SizeOf(typeof(IntPtr)));
            }

            var metadatas = new DimensionPropertyMetadata[dimensionPropertyMetadataPointers.Length];
            for (var i = 0; i < dimensionPropertyMetadataPointers.Length; ++i)
            {
                var metadataStruct =
                    (DimensionPropertyMetadata)Marshal.PtrToStructure(
                        dimensionPropertyMetadataPointers[i], typeof(DimensionPropertyMetadata));
                metadatas[i] = metadataStruct;
            }

            return metadatas;
        }


        private void Dispose(bool disposing)
        {
            if (this.disposed)
            {
                return;
            }
            try
            {
                // The free call receives the handle itself, not the raw pointer.
                NativeMethods.Instance.FreeSapBwMetadata(this);
            }
            catch (Exception exception)
            {
                Logger.Warn("An exception was thrown when disposing SAP BW metadata", exception);
            }

            // Marked disposed whether or not the free succeeded, so a failing release is logged
            // once and not retried.
            this.disposed = true;
        }
    }
}
