using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Framework.DocumentModel
{
    /// <summary>
    /// Not Public (snapshot inconsistent property using this)
    /// </summary>
    /// <param name="isStreamingUpdate"> Streamed query update</param>
    internal delegate void ExternalStreamingEventHandler(bool isStreamingUpdate);

}
