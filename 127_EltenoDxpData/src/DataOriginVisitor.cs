/*
 * Declares the operations a visitor over data origins must provide: one abstract Visit overload
 * per concrete origin type, each returning a result of type T. Because every overload is abstract,
 * a concrete subclass has to handle all twenty kinds. The compiler picks the overload from the
 * argument's static type.
 */
using Elteno.Dxp.Data.Import;

namespace Elteno.Dxp.Data {
    /// <summary>
    /// Base visitor class that simplifies visitor implementation.
    /// </summary>
    abstract class DataOriginVisitor<T> {
        /// <summary>
        /// Adding an overload here breaks every existing subclass until it implements it, which
        /// keeps the handling exhaustive.
        /// </summary>
        public abstract T Visit(DataOrigin.ConnectorTableOrigin origin);
        public abstract T Visit(DataOrigin.ConnectorCustomQueryOrigin origin);
        public abstract T Visit(DataOrigin.DataFunctionOrigin origin);
        public abstract T Visit(DataOrigin.CustomDataFunctionOrigin origin);
        public abstract T Visit(DataOrigin.DatabaseDataSourceOrigin origin);
        public abstract T Visit(DataOrigin.InformationLinkOrigin origin);
        public abstract T Visit(DataOrigin.SbdfInLibraryOrigin origin);
        public abstract T Visit(DataOrigin.UnknownIDataReaderOrigin origin);
        public abstract T Visit(DataOrigin.UnknownDataReaderOrigin origin);
        public abstract T Visit(DataOrigin.ApiDataRowReaderColumnOrigin origin);
        public abstract T Visit(DataOrigin.PersistenceOrigin origin);
        public abstract T Visit(DataOrigin.CustomCalculationOrigin origin);
        public abstract T Visit(DataOrigin.CustomDataSourceOrigin origin);
        public abstract T Visit(DataOrigin.CustomDataTransformationOrigin origin);
        public abstract T Visit(DataOrigin.VirtualColumnProducerOrigin origin);
        /// <summary>
        /// These four overloads take origins nested in FileDataOrigin rather than DataOrigin, so
        /// file-based sources get their own handlers.
        /// </summary>
        public abstract T Visit(FileDataOrigin.PathOrigin origin);
        public abstract T Visit(FileDataOrigin.ClipboardOrigin origin);
        public abstract T Visit(FileDataOrigin.StreamOrigin origin);
        public abstract T Visit(FileDataOrigin.UploadedOrigin origin);
        public abstract T Visit(DataOrigin.EmptyTopOrigin origin);
    }
}
