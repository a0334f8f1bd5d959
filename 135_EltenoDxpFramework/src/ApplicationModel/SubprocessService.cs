using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Framework.ApplicationModel
{
	/// <summary>
	/// The sub processes of one session: whether they can be run, through the application-wide
	/// <see cref="SubprocessServiceGlobal"/>.
	/// </summary>
	internal class SubprocessService
	{
		private readonly SubprocessServiceGlobal subprocessServiceGlobal;

		/// <summary>
		/// Creates the service of a session on top of the application-wide one.
		/// </summary>
		public SubprocessService(SubprocessServiceGlobal subprocessServiceGlobal)
		{
			Robustness.ValidateArgumentNotNull("subprocessServiceGlobal", subprocessServiceGlobal);
			this.subprocessServiceGlobal = subprocessServiceGlobal;
		}

		/// <summary>
		/// True when sub processes can be run; the first read sets them up (and may take a while).
		/// </summary>
		public bool Available
		{
			get { return this.subprocessServiceGlobal.Available; }
		}
	}
}
