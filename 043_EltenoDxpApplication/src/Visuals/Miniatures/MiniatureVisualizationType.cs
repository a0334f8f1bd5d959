using Elteno.Dxp.Framework.Persistence;


namespace Elteno.Dxp.Application.Visuals.Miniatures
{
	/// <summary>Type of the miniature visualization.</summary>
	[PersistenceVersion(10,10)]
	internal enum MiniatureVisualizationType
	{
		/// <summary>Visualization displays a sparkline.</summary>
		Sparkline,
        
		/// <summary>Visualization displays a label with a nicely formatted calculated value.</summary>
		CalculatedValue,

        /// <summary>Visualization displays an icon</summary>
        Icon,

		/// <summary>Visualization displays a bulletgraph.</summary>
		BulletGraph
	}
}
