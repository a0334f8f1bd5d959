namespace Elteno.Dxp.Application.PlotHeuristics;
using Elteno.Dxp.Internal;

/// <summary>
/// Property Object for the axes
/// </summary>
[DoNotUseOutsideAssembly]
internal class AxesProperties
{
	/// <summary>
	/// Indexes into the axis positions; the array is stored as given, not copied, so a caller
	/// changing it changes this object.
	/// </summary>
	private readonly int[] axisHierarchyOrder;
	private readonly PrimaryAxes primaryAxes;

	/// <summary>
	/// These properties are calculated when evaluating the structure. Please see the structure.
	/// They control how the columns are placed in the corresponding dimensions in the visualization
	/// </summary>
	/// <param name="axisHierarchyOrder">The ordering of the axis</param>
	/// <param name="primaryAxes">The primary axes that will be set when evaluating a hierarchy</param>
	public AxesProperties(int[] axisHierarchyOrder, PrimaryAxes primaryAxes)
	{
		// Neither argument is checked for null.
		this.axisHierarchyOrder = axisHierarchyOrder;
		this.primaryAxes = primaryAxes;
	}

	public int[] AxisHierarchyOrder
	{
		get { return this.axisHierarchyOrder; }
	}

	public PrimaryAxes PrimaryAxes
	{
		get { return this.primaryAxes; }
	}
}
