using System.IO;
using System.Threading.Tasks;

namespace Elteno.Dxp.Web.Webdav.Client
{
    /// <summary>
    ///     Represents a Webdav item (non-folder resource).
    /// </summary>
    /// <remarks>
    ///     This is a non-public API where interfaces and methods are subject to change.
    /// </remarks>
    public interface IDavItem : IDavResource
    {
        /// <summary>
        ///     Gets a value indicating whether the item exists.
        /// </summary>
        bool IsNonExisting { get; }

        /// <summary>
        ///     Gets the size, in bytes, of the item.
        /// </summary>
        long Size { get; }

        /// <summary>
        ///     Deletes the item.
        /// </summary>
        Task DeleteAsync();

        /// <summary>
        ///     Gets a value indicating whether the item exists.
        /// </summary>
        Task<bool> ExistsAsync();

        /// <summary>
        ///     Opens the item for reading.
        /// </summary>
        Task<Stream> OpenReadAsync();
    }
}
