using Elteno.Dxp.Framework.Library;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Export.Pdf.EltenoWrappers
{
    /// <summary>
    /// Wrapper class for LibraryItem.
    /// </summary>
    [DoNotUseOutsideAssembly]
    internal class EltenoLibraryItemWrapper : IEltenoLibraryItem
    {
        /// <summary>
        /// Gets or sets LibraryItem object which will be used for EltenoLibraryItemWrapper.
        /// </summary>
        private readonly LibraryItem libraryItem;

        /// <summary>
        /// Initializes a new instance of the <see cref="EltenoLibraryItemWrapper"/> class.
        /// </summary>
        /// <param name="libraryItem">Library item.</param>
        public EltenoLibraryItemWrapper(LibraryItem libraryItem)
        {
            // Only the title is exposed from the library item.
            this.libraryItem = libraryItem;
        }

        /// <summary>
        /// Gets Library item title.
        /// </summary>
        public string Title
        {
            get { return this.libraryItem.Title; }
        }
    }
}
