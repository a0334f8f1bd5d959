namespace Elteno.Dxp.Data
{
	using System;

	using Elteno.Dxp.Data.Selections;

	/// <summary>
	/// Contract for the object returned by the <see cref="DataManager.RequestOpenData"/> method.
	/// </summary>
	internal interface IOpenDataHandle : IDisposable
	{
		/// <summary>
		/// Gets the saved DataManager object.
		/// </summary>
		DataManager DataManager { get; }

		/// <summary>
		/// Gets a value indicating whether the data manager is a new document.
		/// </summary>
		bool NewDocument { get; }

		/// <summary>
		/// Commits the saved work. i.e. make it accessible to other parts of the system
		/// </summary>
		void Commit();
	}
}
