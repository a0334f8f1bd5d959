namespace Elteno.Dxp.Data
{
	using System.Collections.Generic;

	/// <summary>
	/// The IDependentComponent contract.
	/// </summary>
	internal interface IDependentComponent
	{
		/// <summary>
		/// Gets a value indicating whether this component should be represented in cycle descriptions.
		/// </summary>
		bool ShouldBePresentInCycleDescriptions { get; }

		/// <summary>
		/// Gets the display name.
		/// </summary>
		string DisplayName { get; }

		/// <summary>
		/// Gets the hard dependencies.
		/// </summary>
		/// <returns>A collection of hard dependencies.</returns>
		ICollection<IDependentComponent> GetHardDependencies();

		/// <summary>
		/// Gets the soft dependencies.
		/// </summary>
		/// <returns>A collection of soft dependencies.</returns>
		ICollection<IDependentComponent> GetSoftDependencies();
	}
}
