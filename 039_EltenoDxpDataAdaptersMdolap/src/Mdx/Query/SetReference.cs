namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Represents a reference to a named set.
	/// </summary>
	/// <seealso cref="Identifier" />
	internal class SetReference : Identifier
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="SetReference"/> class.
		/// </summary>
		/// <param name="uniqueName">Name of the unique.</param>
		public SetReference(string uniqueName)
			: base(uniqueName)
		{
		}

		/// <summary>
		/// Dispatches to the visitor overload for set references, not the one for a plain
		/// identifier.
		/// </summary>
		protected override void AcceptCore(QueryVisitor visitor) { visitor.Visit(this); }
	}
}
