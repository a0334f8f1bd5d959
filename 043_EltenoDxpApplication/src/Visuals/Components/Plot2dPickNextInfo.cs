/*
 * Carries a pick direction fixed at construction and a PickResult that stays at its default until
 * assigned through Result.
 */
namespace Elteno.Dxp.Application.Visuals.Components
{
	internal class Plot2dPickNextInfo
	{
		readonly PickDirection direction;
		PickResult result;

		internal Plot2dPickNextInfo(PickDirection direction)
		{
			this.direction = direction;
		}

		public PickDirection Direction
		{
			get { return direction; }
		}

		public PickResult Result
		{
			get { return result; }
			set { result = value; }
		}
	}
}
