/*
 * Declares the RowId and BaseRowId functions. Each takes no arguments, returns an integer, reports
 * RowBased as false and uses its name as the query operator. When inserted from the UI, each
 * yields its name followed by empty parentheses, with insertion point 0.
 */
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Data.Properties;
using Elteno.Dxp.Framework.ImmutableCollections;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	/// <summary>
	/// Exposes "BaseRowId" under the property functions section. Its display name is a literal
	/// string rather than a resource.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class BaseRowIdentifierMethod : NcfeMethodBase, IInsertExpression, IPublicMethod
	{
		public BaseRowIdentifierMethod()
			: base("BaseRowId", DataType.Integer, ImmutableList<CalculationType>.Empty)
		{
		}

		public override bool RowBased
		{
			get { return false; }
		}

		public string Description
		{
			get { return Resources.BaseRowId_Description; }
		}

		public string Section
		{
			get { return Sections.PropertyFunctions; }
		}

		public string DisplayName
		{
			get { return "BaseRowId"; }
		}

		public string ExpressionString
		{
			get { return Name + "()"; }
		}

		/// <summary>
		/// Both row-identifier methods use 0, the same value as the AS and CROSS keywords whose
		/// text ends in a space.
		/// </summary>
		public int InsertionPoint
		{
			get { return 0; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}
	}

	/// <summary>
	/// Same shape as BaseRowIdentifierMethod, but with the name "RowId" and its own description
	/// resource.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal class RowIdentifierMethod : NcfeMethodBase, IInsertExpression, IPublicMethod
	{
		public RowIdentifierMethod()
			: base("RowId", DataType.Integer, ImmutableList<CalculationType>.Empty)
		{
		}

		public override bool RowBased
		{
			get { return false; }
		}

		public string Description
		{
			get { return Resources.RowId_Description; }
		}

		public string Section
		{
			get { return Sections.PropertyFunctions; }
		}

		public string DisplayName
		{
			get { return "RowId"; }
		}

		public string ExpressionString
		{
			get { return Name + "()"; }
		}

		public int InsertionPoint
		{
			get { return 0; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}
	}
}
