using System;

using Elteno.Dxp.Framework.Persistence;
using Elteno.Dxp.Application.Visuals;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Visuals
{
	/// <summary>
	/// Specifies how the data point labels are displayed in the visualizations.
	/// </summary>
	[Serializable]
	[ApiVersion("2.0")]
	[PersistenceVersion(2, 0)]
	public enum LabelDisplayMode
	{
		/// <summary>
		/// The label consists of the name and value of a data mark.
		/// </summary>
		[ApiVersion("2.0")]
		NameAndValue,

		/// <summary>
		/// The label consists of the name of a data mark.
		/// </summary>
		[ApiVersion("2.0")]
		Name,

		/// <summary>
		/// The label consists of the value of a data mark.
		/// </summary>
		[ApiVersion("2.0")]
		Value
	}
}
