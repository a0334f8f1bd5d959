namespace Elteno.Dxp.Framework.DocumentModel.RuntimeProperties
{
	/// <summary>
	/// A hole is a range of generations inside a transient transaction, starting at
	/// FirstGeneration.
	/// </summary>
	interface IRuntimePropertyTransientTransactionHole
	{
		/// <summary>
		/// First generation covered. Extend replaces it with newFirstGen.
		/// </summary>
		int FirstGeneration { get; }
		/// <summary>
		/// Closes the hole at currentGeneration, so no further values enter it.
		/// </summary>
		void Close(int currentGeneration);
		void RestoreTriggersAtTransientTransactionRollback();
		/// <summary>
		/// Start a new hole extending this hole in place.
		/// This hole is still closed.
		/// If a new hole can not be created, this hole will also be reopened and then false is returned and holeFirstGen will be set to -1.
		/// If a new hole is created, holeFirstGen will be set to the previous value of first gen for this hole.
		/// </summary>
		/// <param name="newFirstGen">The new value of first gen for this hole.</param>
		/// <param name="holeFirstGen">The old value of first gen for this hole.</param>
		/// <returns>true if and only if a new hole was created.</returns>
		bool Extend(int newFirstGen, out int holeFirstGen);
	}
}
