using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System.Text;

namespace Elteno.Dxp.Data.Expressions
{
    /// <summary>
    /// A table selection for a specific table.
    /// </summary>
    internal class TableSelection
    {
        private readonly string selectionName;
        private readonly string tableName;

        /// <summary>
        /// Creates an instance of <see cref="TableSelection"/>
        /// </summary>
        /// <param name="selectionName">The name of the selection.</param>
        /// <param name="tableName">The name of the table.</param>
        public TableSelection(string selectionName, string tableName)
        {
            Robustness.ValidateArgumentNotNull("selectionName", selectionName);
            Robustness.ValidateArgumentNotNull("tableName", tableName);
            this.selectionName = selectionName;
            this.tableName = tableName;
        }

        /// <summary>
        /// Creates a new instance of <see cref="TableSelection"/>.
        /// </summary>
        /// <param name="other">the value to make a deep copy of.</param>
        public TableSelection(TableSelection other) 
        {
			Robustness.ValidateArgumentNotNull("other", other);
            this.selectionName = other.selectionName;
            this.tableName = other.tableName;
        }


        /// <summary>
        /// Gets the name of the selection.
        /// </summary>
        public string SelectionName
        {
            get { return this.selectionName; }
        }

        /// <summary>
        /// Gets the name of the table.
        /// </summary>
        public string TableName
        {
            get { return this.tableName; }
        }

        /// <summary>
        /// Gets the full name of the <see cref="TableSelection"/>.
        /// <para><i><b>NOTE:</b></i> The name is on the format <c>&lt;SelectionName&gt;_&lt;TableName&gt;</c></para>
        /// </summary>
        public string FullName
        {
            get
            {
                StringBuilder name = new StringBuilder();
                // Both parts are escaped before joining, so a name containing '_' or special
                // characters still yields a valid identifier, for example selection "A" and table
                // "B" give "A_B" with each part escaped as the expression syntax requires.
                name.Append(ExpressionUtilities.EscapeIdentifier(SelectionName));
                name.Append('_');
                name.Append(ExpressionUtilities.EscapeIdentifier(TableName));
                return name.ToString();
            }
        }

        /// <summary>
        /// Determines whether the specified instance is equal to this instance.
        /// </summary>
        /// <param name="obj">The object to compare with this instance.</param>
        /// <returns>True if the specified <paramref name="obj"/> matches this instance; otherwise false.</returns>
        public override bool Equals(object obj)
        {
            TableSelection other = obj as TableSelection;
            if (other == null)
            {
                return false;
            }
            // Comparison is ordinal on both names, which agrees with the ordinal hash codes in
            // GetHashCode.
            if (!object.Equals(selectionName, other.selectionName))
            {
                return false;
            }
            if (!object.Equals(tableName, other.tableName))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Returns a hash code for this instance.
        /// </summary>
        /// <returns>A hash code for this instance.</returns>
        public override int GetHashCode()
        {
            // The constructors reject null names, so both hash calls always have a value.
            return CombineHashCodes(selectionName.GetHashCodeOrdinal(), tableName.GetHashCodeOrdinal());
        }

        /// <summary>
        /// Returns a <see cref="System.String"/> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String"/> that represents this instance.</returns>
        public override string ToString()
        {
            return FullName;
        }


        private static int CombineHashCodes(int hash1, int hash2)
        {
            // Computes hash1 * 33 XOR hash2, so swapping the two names usually changes the hash;
            // for example, hash1 = 1 and hash2 = 2 give 33 ^ 2 = 35.
            return ((hash1 << 5) + hash1) ^ hash2;
        }
    }
}
