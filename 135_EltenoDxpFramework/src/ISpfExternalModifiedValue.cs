namespace Elteno.Dxp.Framework
{
    /// <summary>
    /// Interface for data cache values.
    /// </summary>
    internal interface IDataCacheValueType
    {
        /// <summary>
        /// Gets the storage footprint, i.e. number of bytes, occupied by the underlying value.
        /// </summary>
        int ByteSize { get; }

        /// <summary>
        /// Gets a value indicating whether the underlying value is immutable, i.e. it is supposed to remain unchanged throughout its entire life-time.
        /// </summary>
        bool Immutable { get; }

        /// <summary>
        /// Together with ByteSize, this gives a size that includes child values.
        /// </summary>
        int SizeWithChildren { get; }
    }

    /// <summary>
    /// Specialized version of <see cref="IDataCacheValueType"/> for values that must be disposed.
    /// </summary>
    internal interface IDisposableDataCacheValueType : IDataCacheValueType
    {
        /// <summary>
        /// Only values whose interface adds this method need disposal; the base interface has no
        /// Dispose.
        /// </summary>
        void Dispose();
    }
}
