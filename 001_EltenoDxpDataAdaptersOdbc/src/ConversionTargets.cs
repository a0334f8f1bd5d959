using System.Collections.Generic;

using Elteno.Dxp.Data;

namespace Elteno.Dxp.Data.Adapters.Odbc
{
    /// <summary>
    /// Holds all our ConversionTarget. This is the resulting class after reading the configuration
    /// xml file.
    /// </summary>
	public class ConversionTargets
	{
		/// <summary>
		/// Gets the conversion maps.
		/// </summary>
		/// <value>The conversion maps.</value>
		public IList<TypeCodeMap> ConversionMaps { get; } = new List<TypeCodeMap>();
	}
}
