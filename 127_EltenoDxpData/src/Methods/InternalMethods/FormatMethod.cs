/*
 * Declares the row-based internal method "_InternalFormat", which maps one column of a given input
 * type to String.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Methods.InternalMethods
{
	[DoNotUseOutsideAssembly]
	internal class FormatMethod : NcfeMethodBase
	{
		private readonly DataType inputType;

		public FormatMethod(DataType inputType)
			: base("_InternalFormat", DataType.String, CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public override bool RowBased => true;
		/// <summary>
		/// The suffix keeps the operator for each input type distinct.
		/// </summary>
		internal override string QueryOperatorName => "Format$" + inputType.Name;
	}
}
