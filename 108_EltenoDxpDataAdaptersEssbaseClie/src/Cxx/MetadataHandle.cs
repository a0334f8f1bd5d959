/*
 * Wraps a native outline-metadata structure and converts its nested native lists into managed
 * structures. Root marshals the top-level OutlineMetadata. The static helpers take that copy and
 * return its cube information, accounts, dimensions, substitution variables and account labels,
 * and a DimensionMetadata leads on to its generations and hierarchies. Each list is a count plus
 * an array of pointers, which the helpers walk in two passes. Dispose or the finalizer hands the
 * handle to NativeMethods.Instance.FreeEssbaseMetadata, with failures logged rather than thrown.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Elteno.Dxp.Data.Adapters.Essbase.Client.Log;

namespace Elteno.Dxp.Data.Adapters.Essbase.Client.Cxx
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
            get
            {
                return pointer;
            }
        }

        /// <summary>
        /// Marshals a new copy of the outline on each access, so read it once and pass that copy to
        /// the static helpers.
        /// </summary>
        internal OutlineMetadata Root
        {
            get
            {
                return (OutlineMetadata)Marshal.PtrToStructure(Pointer, typeof(OutlineMetadata));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// A null CubeInformation address returns a default-initialised structure instead of
        /// marshalling from address zero, so callers receive a value in both cases.
        /// </summary>
        internal static CubeInformation GetCubeInformation(OutlineMetadata outline)
        {
            if (IntPtr.Zero == outline.CubeInformation)
            {
                return new CubeInformation();
            }
            return (CubeInformation)Marshal.PtrToStructure(outline.CubeInformation, typeof(CubeInformation));
        }

        /// <summary>
        /// Returns an empty array when AccountsCount is 0. Otherwise it collects AccountsCount
        /// addresses from Accounts, slot i at i times the pointer size (slot 1 at byte 8 in a
        /// 64-bit process). It then marshals one AccountMetadata per address, in native order.
        /// </summary>
        internal static AccountMetadata[] GetAccounts(OutlineMetadata outline)
        {
            if (outline.AccountsCount == 0)
            {
                return new AccountMetadata[] { };
            }
            IntPtr[] pointers = new IntPtr[outline.AccountsCount];
            for (int i = 0; i < outline.AccountsCount; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(outline.Accounts, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            AccountMetadata[] accounts = new AccountMetadata[pointers.Length];
            for (int i = 0; i < pointers.Length; ++i)
            {
                AccountMetadata account = (AccountMetadata)Marshal.PtrToStructure(pointers[i], typeof(AccountMetadata));
                accounts[i] = account;
            }
            return accounts;
        }

        /// <summary>
        /// Runs the same two-pass walk over Dimensions; each returned DimensionMetadata is what
        /// GetGenerations and GetMultipleHierarchies take.
        /// </summary>
        internal static DimensionMetadata[] GetDimensions(OutlineMetadata outline)
        {
            if (outline.DimensionsCount == 0)
            {
                return new DimensionMetadata[] { };
            }
            IntPtr[] pointers = new IntPtr[outline.DimensionsCount];
            for (int i = 0; i < outline.DimensionsCount; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(outline.Dimensions, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            DimensionMetadata[] dimensions = new DimensionMetadata[pointers.Length];
            for (int i = 0; i < pointers.Length; ++i)
            {
                DimensionMetadata dimension = (DimensionMetadata)Marshal.PtrToStructure(pointers[i], typeof(DimensionMetadata));
                dimensions[i] = dimension;
            }
            return dimensions;
        }

        /// <summary>
        /// Walks SubstitutionVariables for SubstitutionVariablesCount entries; a zero count yields
        /// an empty array without reading the pointer.
        /// </summary>
        internal static SubstitutionVariable[] GetSubstitutionVariables(OutlineMetadata outline)
        {
            if (outline.SubstitutionVariablesCount == 0)
            {
                return new SubstitutionVariable[] { };
            }
            IntPtr[] pointers = new IntPtr[outline.SubstitutionVariablesCount];
            for (int i = 0; i < outline.SubstitutionVariablesCount; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(outline.SubstitutionVariables, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            SubstitutionVariable[] variables = new SubstitutionVariable[pointers.Length];
            for (int i = 0; i < pointers.Length; ++i)
            {
                SubstitutionVariable variable = (SubstitutionVariable)Marshal.PtrToStructure(pointers[i], typeof(SubstitutionVariable));
                variables[i] = variable;
            }
            return variables;
        }

        /// <summary>
        /// Keys each label by its native address as a long, so the result can serve as a lookup
        /// from address to label by ToInt64 value. A zero AccountLabelsCount gives an empty array.
        /// </summary>
        internal static KeyValuePair<long, AccountLabel>[] GetAccountLabels(OutlineMetadata outline)
        {
            if (outline.AccountLabelsCount == 0)
            {
                return new KeyValuePair<long, AccountLabel>[] { };
            }
            IntPtr[] pointers = new IntPtr[outline.AccountLabelsCount];
            for (int i = 0; i < outline.AccountLabelsCount; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(outline.AccountLabels, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            KeyValuePair<long, AccountLabel>[] labels = new KeyValuePair<long, AccountLabel>[pointers.Length];
            for (int i = 0; i < pointers.Length; ++i)
            {
                AccountLabel label = (AccountLabel)Marshal.PtrToStructure(pointers[i], typeof(AccountLabel));
                labels[i] = new KeyValuePair<long, AccountLabel>(pointers[i].ToInt64(), label);
            }
            return labels;
        }

        /// <summary>
        /// Walks the dimension's Generations array for GenerationsCount entries, returning an empty
        /// array for a zero count.
        /// </summary>
        internal static GenerationMetadata[] GetGenerations(DimensionMetadata dimension)
        {
            if (dimension.GenerationsCount == 0)
            {
                return new GenerationMetadata[] { };
            }
            IntPtr[] pointers = new IntPtr[dimension.GenerationsCount];
            for (int i = 0; i < dimension.GenerationsCount; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(dimension.Generations, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            GenerationMetadata[] generations = new GenerationMetadata[pointers.Length];
            for (int i = 0; i < pointers.Length; ++i)
            {
                GenerationMetadata generation = (GenerationMetadata)Marshal.PtrToStructure(pointers[i], typeof(GenerationMetadata));
                generations[i] = generation;
            }
            return generations;
        }

        /// <summary>
        /// Walks the dimension's Hierarchies array for HierarchiesCount entries; a zero count gives
        /// an empty array.
        /// </summary>
        internal static HierarchyMetadata[] GetMultipleHierarchies(DimensionMetadata dimension)
        {
            if (dimension.HierarchiesCount == 0)
            {
                return new HierarchyMetadata[] { };
            }
            IntPtr[] pointers = new IntPtr[dimension.HierarchiesCount];
            for (int i = 0; i < dimension.HierarchiesCount; ++i)
            {
                pointers[i] = Marshal.ReadIntPtr(dimension.Hierarchies, i * Marshal.SizeOf(typeof(IntPtr)));
            }
            HierarchyMetadata[] hierarchies = new HierarchyMetadata[pointers.Length];
            for (int i = 0; i < pointers.Length; ++i)
            {
                HierarchyMetadata hierarchy = (HierarchyMetadata)Marshal.PtrToStructure(pointers[i], typeof(HierarchyMetadata));
                hierarchies[i] = hierarchy;
            }
            return hierarchies;
        }

        /// <summary>
        /// The disposed flag is set even when the native free throws, so a failed release is logged
        /// once and not attempted again.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposed)
            {
                return;
            }
            try
            {
                NativeMethods.Instance.FreeEssbaseMetadata(this);
            }
            catch (Exception e)
            {
                Logger.Warn("An exception was thrown when disposing Essbase metadata", e);
            }
            disposed = true;
        }
    }
}
