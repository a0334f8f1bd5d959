using System;
using Elteno.Dxp.Internal;
#pragma warning disable CS0618 // Type or member is obsolete

namespace Elteno.Dxp.Data.Persistence
{
	/// <summary>
	/// The type of section a data set will be saved in
	/// </summary>
	internal enum DataPoolSectionKeyType
	{
		/// <summary>
		/// Should be saved to an embedded data pool.
		/// </summary>
		Embedded,

		/// <summary>
		/// Should be saved to a linked data pool.
		/// </summary>
		Linked
	}
}
