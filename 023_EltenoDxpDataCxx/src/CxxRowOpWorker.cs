using System;

using Elteno.Dxp.Data.Cxx.Internal;

namespace Elteno.Dxp.Data.Cxx
{
	/// <summary>
	/// Managed  method to run as a worker for a row operator.
	/// </summary>
	/// <param name="reader">Array of native objects that are the readers for dependency columns.</param>
	/// <param name="writer">Native object that is the writer for output.</param>
	/// <returns>A CxxQueryOperatorStatus value.</returns>
	internal delegate CxxQueryOperatorStatus CxxRowOpWorker(CxxReader[] reader, CxxWriter writer);
}
