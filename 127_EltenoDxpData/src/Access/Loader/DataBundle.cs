/*
 * Pairs the STDF metadata of a table with the Cxx identifier of its data, both fixed at
 * construction.
 */
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formats.Sbdf;
using Elteno.Dxp.Data.Formats.Stdf;

namespace Elteno.Dxp.Data.Access.Loader
{
	internal sealed class DataBundle
	{
		internal DataBundle(StdfTableMetadata metadata, CxxTableId data)
		{
			Metadata = metadata;
			Data = data;
		}

		public StdfTableMetadata Metadata { get; }
		public CxxTableId Data { get; }
	}
}
