/*
 * Declares the String-valued row method "RXExtract" with String, String and Integer arguments. It
 * supplies only the name, descriptions and operator name, because the row calculation itself
 * always throws.
 */
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Methods.StringMethods
{
	[DoNotUseOutsideAssembly]
	internal class RXExtractMethod : RowMethod<string>
	{
		public RXExtractMethod()
			: base("RXExtract", "Elteno", DataType.String, MethodProperties.RemoveNullValues, CalculationType.Columns(DataType.String, DataType.String, DataType.Integer))
		{
		}

		public override string DisplayName
		{
			get
			{
				return Properties.Resources.RXExtractMethod_DisplayName;
			}
		}

		public override string Description
		{
			get
			{
				return Properties.Resources.RXExtractMethod_Description;
			}
		}

		public override string Section
		{
			get { return Sections.TextFunctions; }
		}

		internal override string QueryOperatorName
		{
			get { return Name; }
		}

		/// <summary>
		/// Any attempt to evaluate this method row by row ends in an InvalidOperation exception.
		/// </summary>
		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<string> result)
		{
			throw ExceptionHelper.InvalidOperation("Implemented in the low level engine");
		}
	}
}
