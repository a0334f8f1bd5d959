using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals.Components3D
{
	/// <summary>
	/// A line segment in 3D space from <see cref="Start"/> to <see cref="End"/>.
	/// </summary>
	[DoNotUseOutsideAssembly]
	internal struct Line3D
	{
		public Line3D(Point3D start, Point3D end)
		{
			this.Start = start;
			this.End = end;
		}

		/// <summary>The start point.</summary>
		public Point3D Start;

		/// <summary>The end point.</summary>
		public Point3D End;

		/// <summary>
		/// Gets the unit vector pointing from <see cref="Start"/> to <see cref="End"/>.
		/// </summary>
		public Vector3D Direction
		{
			get
			{
				Vector3D direction = this.End - this.Start;
				direction.Normalize();
				return direction;
			}
		}
	}
}
