using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Data.Formats.Sbdf;

namespace Elteno.Dxp.Data.Access.Loader
{
	/// <summary>
	/// Pairs table metadata with the id of its data.
	/// </summary>
	internal sealed class DataBundle
	{
		internal DataBundle(SbdfTableMetadata metadata, CxxTableId data)
		{
			Metadata = metadata;
			Data = data;
		}

		public SbdfTableMetadata Metadata { get; }
		public CxxTableId Data { get; }
	}
}
