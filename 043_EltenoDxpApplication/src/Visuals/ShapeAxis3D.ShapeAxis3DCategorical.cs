/*
 * Nests a sealed categorical axis inside ShapeAxis3D that adds no members of its own, passing
 * either an axis configuration or serialized data straight to the CategoricalAxis base.
 */
namespace Elteno.Dxp.Application.Visuals {
	public partial class ShapeAxis3D {
		/// <summary>
		/// The categorical axis used by the ShapeAxis3D class.
		/// </summary>
		[System.Serializable]
		[Elteno.Dxp.Framework.Persistence.PersistenceVersion(4, 0)]
		[Elteno.Dxp.Internal.DoNotUseOutsideAssembly]
		internal sealed class ShapeAxis3DCategorical : Axis.CategoricalAxis {
			internal ShapeAxis3DCategorical(AxisConfiguration configuration)
				: base(configuration) {
			}

			private ShapeAxis3DCategorical(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
				: base(info, context) {
			}
		}
	}
}
