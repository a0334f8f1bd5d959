namespace Elteno.Dxp.Data.Adapters.Mdolap.Mdx.Query
{
	/// <summary>
	/// Corresponds to the ConstantValue-grammar.
	/// </summary>
	internal abstract class ConstantValue : Expression
	{
		#region [ Methods ]

		public override string ToString()
		{
			return Image;
		}

		#endregion

		#region [ Properties ]

		/// <summary>
		/// Gets the image.
		/// </summary>
		/// <value>The image.</value>
		/// <remarks>
		/// The <see cref="Image"/> can be used to recreate the source from an expression tree.
		/// </remarks>
		public abstract string Image
		{
			get;
		}

		#endregion
	}
}
