namespace Elteno.Dxp.Internal.Utilities
{
	/// <summary>
	/// Tells whether the code runs inside the unit test framework, which sets it up with
	/// <see cref="Initialize"/>; the product then keeps its data apart from manual runs.
	/// </summary>
	internal static class UnitTestContext
	{
		/// <summary>
		/// Whether a unit test run has initialized the context.
		/// </summary>
		internal static bool IsInitialized { get; private set; }

		/// <summary>
		/// Marks the process as a unit test run.
		/// </summary>
		internal static void Initialize()
		{
			IsInitialized = true;
		}
	}
}
