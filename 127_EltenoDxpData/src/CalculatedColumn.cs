using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Producers;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using System;

namespace Elteno.Dxp.Data
{
    /// <summary>
    /// Represents a calculated column and allows the expression to be edited.
    /// </summary>
    [ApiVersion("2.0")]
    public sealed class CalculatedColumn
    {
        private readonly DataColumn dataColumn;

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculatedColumn"/> class.
        /// </summary>
        /// <param name="dataColumn">The data column which must be a calculated column.</param>
        [DoNotUseOutsideAssembly]
        internal CalculatedColumn(DataColumn dataColumn)
        {
            Robustness.ValidateArgumentNotNull("dataColumn", dataColumn);

            // The column must be backed by CalculatedColumnImpl when it is wrapped; each later
            // access checks this again.
            if (!(dataColumn.Source is CalculatedColumnImpl))
            {
                throw new ArgumentException("The column is not a calculated column.");
            }

            this.dataColumn = dataColumn;
        }
		/// <summary>
		/// Gets or sets the expression.
		/// </summary>
		/// <value>
		/// The expression.
		/// </value>
		[ApiVersion("2.0")]
		public string Expression
		{
			[ApiVersion("2.0")]
			get
			{
				return GetCalculatedColumn().Expression;
			}
			[ApiVersion("2.0")]
			set
			{
				// Null and empty expressions are rejected here, before the underlying column is
				// reached.
				Robustness.ValidateArgumentNotNullOrEmptyString("value", value);
				GetCalculatedColumn().Expression = value;
			}
		}

		/// <summary>
		/// Freezes the calculated column so that its data values remain the same regardless
		/// of the expression or later data changes.
		/// </summary>
		[ApiVersion("2.0")]
		public void Freeze()
		{
			// The source is checked again because it may have changed since construction; freezing
			// is delegated to the owning table.
			if (!(this.dataColumn.Source is CalculatedColumnImpl))
			{
				throw new InvalidOperationException("Not a calculated column.");
			}
			this.dataColumn.Context.GetAncestor<DataTable>().Freeze(this.dataColumn);
		}

		/// <summary>
		/// Throws InvalidOperationException if the column source is no longer a calculated column.
		/// </summary>
		private CalculatedColumnImpl GetCalculatedColumn()
		{
			var calculatedColumn = this.dataColumn.Source as CalculatedColumnImpl;
			if (calculatedColumn == null)
			{
				throw new InvalidOperationException("Not a calculated column.");
			}
			return calculatedColumn;
		}
	}
}
