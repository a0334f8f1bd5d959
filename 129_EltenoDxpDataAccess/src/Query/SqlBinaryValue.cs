using Elteno.Dxp.Internal;
using System;

namespace Elteno.Dxp.Data.Access.Query
{
	/// <summary>
	/// A literal (constant value) represented as a DBMS binary sequence of up to a maximum length.
	/// </summary>
	[DataAccessApi]
	public sealed class SqlBinaryValue : SqlConstantValue
	{
		internal SqlBinaryValue(Byte[] value, DataValueType expectedType, ExternalTypeInfo expectedExternalType) : base(expectedType, expectedExternalType)
		{
			// A null array becomes empty, so Value is never null and has length 0.
			this.Value = value ?? new Byte[0];
		}

		/// <summary>
		/// The DBMS binary sequence of up to a maximum length.
		/// </summary>
		public Byte[] Value
		{
			get;
		}

		/// <summary>
		/// An image (SQL escaped literal) representation of the type value
		/// </summary>
		public override String Image
		{
			get
			{
				// The image is a SQL hex literal.
				return "X'" + BitConverter.ToString(Value).Replace("-", "") + "'";
			}
		}

		/// <summary>
		/// Generic internal wrapper, used when a constant value is assigned to a specific column.
		/// </summary>
		public override Object BoxedValue
		{
			get
			{
				// Returns the stored array itself, so changes made through it also change this
				// node.
				return this.Value;
			}
		}

		/// <summary>
		/// Copies this <c>SqlValue</c> with a new external type
		/// </summary>
		/// <param name="expectedExternalType">the new expected external type for the copied instance, or null</param>
		/// <returns>an instance of the physically corresponding <c>SqlValue</c> with an updated expected external type</returns>
		public override SqlConstantValue CopyWith(ExternalTypeInfo expectedExternalType)
		{
			return new SqlBinaryValue(this.Value, this.ExpectedType, expectedExternalType);
		}

		#region Accept() methods

		/// <summary>
		/// Super's Accept() method body cannot be used because of CS0411 (see http://msdn.microsoft.com/en-us/library/7c6w0t7f(v=vs.80).aspx)
		/// </summary>
		/// <param name="visitor">visitor target</param>
		protected override void AcceptCore(SqlQueryVisitor visitor)
		{
			visitor.Visit(this);
		}

		/// <summary>
		/// Super's Accept() method body cannot be used because of CS0411 (see http://msdn.microsoft.com/en-us/library/7c6w0t7f(v=vs.80).aspx)
		/// </summary>
		/// <param name="visitor">generic visitor target</param>
		protected override T AcceptCore<T>(SqlQueryVisitor<T> visitor)
		{
			return visitor.Visit(this);
		}

		#endregion

		#region Structural Comparison

		/// <summary>
		/// Compares with structural semantics.
		/// </summary>
		/// <param name="right">other node to compare</param>
		/// <returns>lexical comparison results</returns>
		protected override Int32 StructuralCompareToCore(SqlTreeNode right)
		{
			Int32 baseTypeCheck = LexicalCompareTypeWith(right);
			return baseTypeCheck != 0 ? baseTypeCheck : StructuralCompareToImpl((SqlBinaryValue)right);
		}

		// return structural comparison for SQL binary values
		private Int32 StructuralCompareToImpl(SqlBinaryValue right)
		{
			Int32 baseTypeCheck = BaseStructuralCompareConstantValues(right);
			if (baseTypeCheck != 0)
			{
				return baseTypeCheck;
			}

			if (this.Value.Length != right.Value.Length)
			{
				// Here the longer array sorts first, the opposite of the count order in other
				// nodes. Example: length 3 against length 2 gives -1.
				return this.Value.Length < right.Value.Length ? 1 : -1;
			}
			// Arrays of equal length are compared byte by byte as unsigned values; the first
			// difference decides.
			for (Int32 i = 0; i < this.Value.Length; i++)
			{
				if (this.Value[i] < right.Value[i])
				{
					return -1;
				}
				else if (this.Value[i] > right.Value[i])
				{
					return 1;
				}
			}

			return 0;
		}

		#endregion
	}
}
