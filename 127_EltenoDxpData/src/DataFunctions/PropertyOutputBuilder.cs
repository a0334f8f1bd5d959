#region Import References
using System;

using Elteno.Dxp.Data.DataProperties;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

#endregion

namespace Elteno.Dxp.Data.DataFunctions
{
    /// <summary>
    /// Provides means to build an instance of <see cref="PropertyOutput"/>.
    /// </summary>
    [ApiVersion("3.1.0")]
    public sealed class PropertyOutputBuilder : DataFunctionOutputBuilder
    {
        #region Fields

        /// <summary>
        /// Swapped whole by each Set method, so the name and container always come from the same
        /// call.
        /// </summary>
        private DocumentNodeHandle<DataPropertyContainer> dataPropertyContainer;
        private string propertyName;

        /// <summary>
        /// Not checked here; the public factories and Set methods validate before calling, and
        /// Build checks the container.
        /// </summary>
        internal PropertyOutputBuilder(string propertyName, DataPropertyContainer propertyContainer)
        {
            this.dataPropertyContainer = new DocumentNodeHandle<DataPropertyContainer>(propertyContainer);
            this.propertyName = propertyName;
        }
        #endregion

        #region Properties

        /// <summary>
        /// Gets the name of the property used to as input for the data function.
        /// </summary>
        public string PropertyName
        {
            [ApiVersion("3.1.0")]
            get
            {
                return propertyName;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Creates a data column property output builder.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="dataColumn">The data column to get the property from.</param>
        [ApiVersion("3.1.0")]
        public static PropertyOutputBuilder CreateDataColumnPropertyOutput(string propertyName, DataColumn dataColumn)
        {
            Robustness.ValidateArgumentNotNull("dataColumn", dataColumn);
            Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);

            return new PropertyOutputBuilder(propertyName, dataColumn.DataPropertyContainer);
        }

        /// <summary>
        /// Creates a data table property output builder.
        /// </summary>
        /// <param name="dataTable">The data table to get the property from.</param>
        /// <param name="propertyName">Name of the property.</param>
        [ApiVersion("3.1.0")]
        public static PropertyOutputBuilder CreateDataTablePropertyOutput(string propertyName, DataTable dataTable)
        {
            Robustness.ValidateArgumentNotNull("dataTable", dataTable);
            Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);

            return new PropertyOutputBuilder(propertyName, dataTable.DataPropertyContainer);
        }

        /// <summary>
        /// Creates a document property output builder.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="dataManager">The data manager to get the property container from.</param>
        [ApiVersion("3.1.0")]
        public static PropertyOutputBuilder CreateDocumentPropertyOutput(string propertyName, DataManager dataManager)
        {
            Robustness.ValidateArgumentNotNull("dataManager", dataManager);
            Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);

            // Document properties live in a container given by a document service, not on the data
            // manager itself.
            IDocumentPropertiesProvider provider = dataManager.Context.GetService<IDocumentPropertiesProvider>();
            return new PropertyOutputBuilder(propertyName, provider.DataPropertyContainer);
        }

        /// <summary>
        /// Sets the output as a data column property.
        /// </summary>
        /// <param name="propertyName">Name of the property, such as a data column property.</param>
        /// <param name="column">A data column to get the property from.</param>
        /// <exception cref="ArgumentException">If <paramref name="propertyName"/> is <see langword="empty"/>, consists only of white space or empty or <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="column"/> is <see langword="null"/>.</exception>
        [ApiVersion("3.1.0")]
        public void SetDataColumnProperty(string propertyName, DataColumn column)
        {
            // Both arguments are checked before any field changes, so a rejected call leaves the
            // builder as it was.
            Robustness.ValidateArgumentNotNull("column", column);
            Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);

            this.propertyName = propertyName;
            this.dataPropertyContainer = new DocumentNodeHandle<DataPropertyContainer>(column.DataPropertyContainer);
        }

        /// <summary>
        /// Sets the output as a data table property.
        /// </summary>
        /// <param name="propertyName">Name of the property, such as a data table property.</param>
        /// <param name="dataTable">A data table to get the property from.</param>
        /// <exception cref="ArgumentException">If <paramref name="propertyName"/> is <see langword="empty"/>, consists only of white space or empty or <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="dataTable"/> is <see langword="null"/>.</exception>
        [ApiVersion("3.1.0")]
        public void SetDataTableProperty(string propertyName, DataTable dataTable)
        {
            Robustness.ValidateArgumentNotNull("dataTable", dataTable);
            Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);

            this.propertyName = propertyName;
            this.dataPropertyContainer = new DocumentNodeHandle<DataPropertyContainer>(dataTable.DataPropertyContainer);
        }

        /// <summary>
        /// Sets the output as a document property.
        /// </summary>
        /// <param name="propertyName">Name of the property, such as a document property value.</param>
        /// <param name="dataManager">The data manager to get the property container from, which know the document properties.</param>
        /// <exception cref="ArgumentException">If <paramref name="propertyName"/> is <see langword="empty"/>, consists only of white space or empty or <see langword="null"/>.</exception>
        /// <exception cref="ArgumentNullException">If <paramref name="dataManager"/> is <see langword="null"/>.</exception>
        [ApiVersion("3.1.0")]
        public void SetDocumentProperty(string propertyName, DataManager dataManager)
        {
            Robustness.ValidateArgumentNotNull("dataManager", dataManager);
            Robustness.ValidateArgumentNotNullOrEmptyString("propertyName", propertyName);

            this.propertyName = propertyName;
            IDocumentPropertiesProvider provider = dataManager.Context.GetService<IDocumentPropertiesProvider>();
            this.dataPropertyContainer = new DocumentNodeHandle<DataPropertyContainer>(provider.DataPropertyContainer);
        }

        /// <summary>
        /// Creates a <see cref="PropertyOutput"/> representing output of the specified kind.
        /// </summary>
        /// <returns>An instance of <see cref="PropertyOutput"/></returns>
        [DoNotUseOutsideAssembly]
        internal PropertyOutputImpl Build()
        {
            // The container node can be gone when the handle no longer resolves, so this is
            // checked at build time.
            Robustness.Validate(dataPropertyContainer.Node != null, "The property container must exist for the builder to be valid.");

            return new PropertyOutputImpl(PropertyName, dataPropertyContainer.Node, Transformations, InputToAdaptSelectionsFrom);
        }
        #endregion
    }
}
