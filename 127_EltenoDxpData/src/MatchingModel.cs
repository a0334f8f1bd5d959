namespace Elteno.Dxp.Data
{
    using System.Collections.Generic;
    using Columns;

    /// <summary>
    /// Represents the results of matching columns between an existing and new table.
    /// </summary>
    internal class MatchingModel
    {
        private readonly Dictionary<DataColumnSignature, DataColumnSignature> matchingColumns;
        private readonly HashSet<DataColumnSignature> nonMatchingExistingColumns;
        private readonly HashSet<DataColumnSignature> nonMatchingReplacementColumns;
        private readonly List<DataColumnSignature> existingInOrder;
        private readonly List<DataColumnSignature> replacementInOrder;
        private readonly string tableName;
        private readonly bool matchDataTypes;

        /// <summary>
        /// Initializes a new instance of the <see cref="MatchingModel"/> class.
        /// </summary>
        /// <param name="matchingColumns">The matching columns.</param>
        /// <param name="nonMatchingExistingColumns">The non matching existing columns.</param>
        /// <param name="nonMatchingReplacementColumns">The non matching replacement column names.</param>
        /// <param name="existingInOrder">The columns from the existing model.</param>
        /// <param name="replacementInOrder">The columns from the replacement model.</param>
        /// <param name="tableName">The table name.</param>
        /// <param name="matchDataTypes">Whether or not this model has matching data types for all matched columns.</param>
        public MatchingModel(Dictionary<DataColumnSignature, DataColumnSignature> matchingColumns, HashSet<DataColumnSignature> nonMatchingExistingColumns, HashSet<DataColumnSignature> nonMatchingReplacementColumns, List<DataColumnSignature> existingInOrder, List<DataColumnSignature> replacementInOrder, string tableName, bool matchDataTypes)
        {
            // The collections are kept by reference, so changes made by the caller after
            // construction show through the properties.
            this.matchingColumns = matchingColumns;
            this.nonMatchingExistingColumns = nonMatchingExistingColumns;
            this.nonMatchingReplacementColumns = nonMatchingReplacementColumns;
            this.existingInOrder = existingInOrder;
            this.replacementInOrder = replacementInOrder;
            this.tableName = tableName;
            this.matchDataTypes = matchDataTypes;
        }

        /// <summary>
        /// Gets a value indicating whether or not this model has matching data types for all matched columns.
        /// </summary>
        public bool MatchDataTypes
        {
            get { return this.matchDataTypes; }
        }

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        public string TableName
        {
            get { return this.tableName; }
        }

        /// <summary>
        /// Gets the matching columns. The key is an existing column and the value is the corresponding replacement column.
        /// </summary>
        public Dictionary<DataColumnSignature, DataColumnSignature> MatchingColumns
        {
            get { return this.matchingColumns; }
        }

        /// <summary>
        /// Gets the non-matching existing columns.
        /// </summary>
        public HashSet<DataColumnSignature> NonMatchingExistingColumns
        {
            get { return this.nonMatchingExistingColumns; }
        }

        /// <summary>
        /// Gets the the non-matching replacement column names.
        /// </summary>
        public HashSet<DataColumnSignature> NonMatchingReplacementColumns
        {
            get { return this.nonMatchingReplacementColumns; }
        }

        /// <summary>
        /// Gets the columns of the existing data table.
        /// </summary>
        public List<DataColumnSignature> ExistingInOrder
        {
            get
            {
                return this.existingInOrder;
            }
        }

        /// <summary>
        /// Gets the columns of the new data table.
        /// </summary>
        public List<DataColumnSignature> ReplacementInOrder
        {
            get
            {
                return this.replacementInOrder;
            }
        }
    }
}
