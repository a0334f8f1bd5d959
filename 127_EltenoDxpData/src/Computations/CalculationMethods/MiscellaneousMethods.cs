/*
 * Defines the AS, CROSS and case keywords as insertable UI entries rather than computable methods.
 * Each is a ColumnMethod, reports IsUISupportOnly as true and throws InvalidOperation when asked
 * for a QueryOperatorName, so none of them can be turned into a query operator. What differs among
 * them is the section, the display strings and the text inserted into an expression.
 */
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Computations.CalculationMethods
{
	[DoNotUseOutsideAssembly]
	internal class AsMethod : DataMethod, IInsertExpression, IPublicMethod
	{
		/// <summary>
		/// Calling ToUpperInvariant on "as" gives the name "AS", so the inserted text is "AS " with
		/// a trailing space.
		/// </summary>
		public AsMethod()
			: base("as".ToUpperInvariant(), EltenoNamespace)
		{
		}

		public string Description
		{
			get { return Properties.Resources.AsMethod_Description; }
		}

		public string Section
		{
			get { return Sections.Keywords; }
		}

		public override DataMethodCategory MethodCategory
		{
			get { return DataMethodCategory.ColumnMethod; }
		}

		public string DisplayName
		{
			get { return Properties.Resources.AsMethod_DisplayName; }
		}

		internal override bool IsUISupportOnly { get { return true; } }

		internal override string QueryOperatorName
		{
			// Throws instead of returning a name, because this keyword has no operator of its own.
			get { throw ExceptionHelper.InvalidOperation("Not a real method."); }
		}

		#region Implementation of IInsertExpression

		public string ExpressionString
		{
			get { return Name + " "; }
		}

		public int InsertionPoint
		{
			get { return 0; }
		}

		#endregion
	}

	[DoNotUseOutsideAssembly]
	internal class CaseMethod : DataMethod, IInsertExpression, IPublicMethod
	{
		public CaseMethod()
			: base("case", EltenoNamespace)
		{
		}

		public string Description
		{
			get { return Properties.Resources.CaseMethod_Description; }
		}

		public string Section
		{
			get { return Sections.LogicalFunctions; }
		}

		public override DataMethodCategory MethodCategory
		{
			get { return DataMethodCategory.ColumnMethod; }
		}

		public string DisplayName
		{
			get { return Properties.Resources.CaseMethod_DisplayName; }
		}

		public string ExpressionString
		{
			// Inserts a whole case skeleton rather than the bare keyword, in lowercase to match
			// the name passed to the base.
			get { return "case when then else end"; }
		}

		public int InsertionPoint
		{
			// The string is 23 characters long; counting 19 back from its end reaches index 4,
			// just after the leading "case".
			get { return -19; }
		}

		internal override bool IsUISupportOnly { get { return true; } }

		internal override string QueryOperatorName
		{
			get { throw ExceptionHelper.InvalidOperation("Case method"); }
		}
	}

	[DoNotUseOutsideAssembly]
	internal class CrossMethod : DataMethod, IInsertExpression, IPublicMethod
	{
		/// <summary>
		/// Takes the name "CROSS" and, like AS, inserts it followed by a space.
		/// </summary>
		public CrossMethod()
			: base("CROSS".ToUpperInvariant(), EltenoNamespace)
		{
		}

		public string Description
		{
			get { return Properties.Resources.CrossMethod_Description; }
		}

		public string Section
		{
			get { return Sections.Keywords; }
		}

		public override DataMethodCategory MethodCategory
		{
			get { return DataMethodCategory.ColumnMethod; }
		}

		public string DisplayName
		{
			get { return Properties.Resources.CrossMethod_DisplayName; }
		}

		internal override bool IsUISupportOnly { get { return true; } }

		internal override string QueryOperatorName
		{
			get { throw ExceptionHelper.InvalidOperation("Not a real method."); }
		}

		#region Implementation of IInsertExpression

		public string ExpressionString
		{
			get { return Name + " "; }
		}

		public int InsertionPoint
		{
			get { return 0; }
		}

		#endregion
	}
}
