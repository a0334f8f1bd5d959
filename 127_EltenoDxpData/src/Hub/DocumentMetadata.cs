using Elteno.Dxp.Data.DataProperties;

namespace Elteno.Dxp.Data.Hub
{
    /// <summary>
    /// Contains a snapshot of all metadata relevant for a document almost as it was when a query execution was started.
    /// Note that the snapshot is not complete since members inside this class might add document properties after a 
    /// query execution has started. 
    /// </summary>
    internal sealed class DocumentMetadata
    {
        private readonly IDataPropertyRegistry registry;

        /// <summary>
        /// Creates a new instance  of DocumentMetadata..
        /// </summary>
        /// <param name="dataPropertyRegistry">An <see cref="IDataPropertyRegistry"/> with the document properties.</param>       
        public DocumentMetadata(IDataPropertyRegistry dataPropertyRegistry)
        {
            this.registry = dataPropertyRegistry;
        }

        /// <summary>
        /// Returns the value of the document property with the given name.
        /// </summary>
        /// <param name="name">The name of the document property.</param>
        /// <returns>The value.</returns>
        public object GetProperty(string name)
        {
            // Only Analysis-class properties are used; a missing name follows the registry's
            // behaviour, so check PropertyExists first.
            return this.registry.GetProperty(DataPropertyClass.Analysis, name).Value;
        }

        /// <summary>
        /// Returns a value indicating if a document property exists.
        /// </summary>
        /// <param name="name">The name of the document property.</param>
        public bool PropertyExists(string name)
        {
            IDataProperty property;
            return this.registry.TryGetProperty(DataPropertyClass.Analysis, name, out property);
        }
    }
}
