/*
 * Opens a stream for a data block by id, given content hashes keyed by string.
 */
using Elteno.Dxp.Internal;
using System.Collections.Generic;
using System.IO;

namespace Elteno.Dxp.Data.InformationModel
{
	[DoNotUseOutsideAssembly]
	internal interface IDataBlockLoader
	{
		Stream Load(string blockId, Dictionary<string, byte[]> contentHashes);
	}
}
