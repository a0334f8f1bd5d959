namespace Elteno.Dxp.Data
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Used as the model for the message box user interface when opening a new or updated source which fails to open.
    /// </summary>
    internal class FailedToOpenDataTableModel
    {
        /// <summary>
        /// Creates an instance of this class.
        /// </summary>
        /// <param name="tableName">Name of the table being loaded when the error ocurred.</param>
        /// <param name="errorDetails">The error message.</param>
        public FailedToOpenDataTableModel(string tableName, string errorDetails)
        {
            this.TableName = tableName;
            this.ErrorDetails = errorDetails;
            // Empty data is not opened unless the caller sets it; DoSameForAll keeps its default
            // of false.
            this.OpenEmptyData = false;
        }

        /// <summary>
        /// Gets the name of the table being loaded when the error ocurred.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1720:IdentifiersShouldNotContainTypeNames", MessageId = "string")]
        public string TableName { get; private set; }

        /// <summary>
        /// Gets the error message.
        /// </summary>
        public string ErrorDetails { get; private set; }

        /// <summary>
        /// Gets or sets a value indicating whether to open empty data for the table.
        /// </summary>
        public bool OpenEmptyData { get; set; }

        /// <summary>
        /// Gets or sets a value indicating whether to do the same for all tables.
        /// </summary>
        public bool DoSameForAll { get; set; }
    }
}
