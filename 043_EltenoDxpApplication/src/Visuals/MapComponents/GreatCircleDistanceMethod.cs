/*
 * Registers a row method named "GreatCircleDistance" that takes four real columns, returns a real
 * and is listed under spatial functions. Its row calculation here always throws, so values are
 * produced elsewhere; the exception message points to the low level engine. QueryOperatorName
 * reuses the method name.
 */
using Elteno.Dxp.Application.Properties;
using Elteno.Dxp.Data;
using Elteno.Dxp.Data.Computations;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Application.Visuals.MapComponents
{
	internal class GreatCircleDistanceMethod : RowMethod<double>
	{
		public GreatCircleDistanceMethod()
			: base(
				"GreatCircleDistance",
				"Elteno",
				MethodProperties.None,
				CalculationType.Columns(DataType.Real, DataType.Real, DataType.Real, DataType.Real))
		{
		}

		public override string Description
		{
			get { return Resources.GreatCircleDistanceMethod_Description; }
		}

		public override string Section
		{
			get { return Sections.SpatialFunctions; }
		}

		public override string DisplayName
		{
			get { return Resources.GreatCircleDistanceMethod_DisplayName;  }
		}

		internal override string QueryOperatorName
		{
			get { return base.Name; }
		}

		protected override void CalculateRowValueCore(DataValue[] arguments, DataValue<double> result)
		{
			// Every attempt to evaluate rows through this class ends in this exception.
			throw ExceptionHelper.InvalidOperation("Only implemented in low level engine");
		}
	}
}
