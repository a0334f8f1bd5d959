using Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Environment;

namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Corresponds to the ColumnFunction-grammar.
	/// </summary>
	internal abstract class ColumnFunction : Expression
	{
		#region [ Constructors ]

		/// <summary>
		/// Initializes a new instance of the ColumnFunction class.
		/// </summary>
		/// <param name="columnReference">A column reference.</param>
		protected ColumnFunction(DxpColumnIdentifier columnReference)
		{
			this.ColumnReference = columnReference;
		}

		#endregion

		#region [ Properties ]

		public DxpColumnIdentifier ColumnReference
		{
			get;
			private set;
		}

		#endregion
	}
}
