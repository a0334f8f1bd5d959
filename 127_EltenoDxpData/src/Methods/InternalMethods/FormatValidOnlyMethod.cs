/*
 * Declares the row-based internal method "_InternalFormatValidOnly", which maps one column of a
 * given input type to String.
 */
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Data.Computations.Internals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Data.Methods.InternalMethods
{
	[DoNotUseOutsideAssembly]
	internal class FormatValidOnlyMethod : NcfeMethodBase
	{
		private readonly DataType inputType;

		public FormatValidOnlyMethod(DataType inputType)
			: base("_InternalFormatValidOnly", DataType.String, CalculationType.Columns(inputType))
		{
			this.inputType = inputType;
		}

		public override bool RowBased => true;

		/// <summary>
		/// The input type name suffix gives each input type its own query operator.
		/// </summary>
		internal override string QueryOperatorName => "FormatValidOnly$" + inputType.Name;
	}
}
