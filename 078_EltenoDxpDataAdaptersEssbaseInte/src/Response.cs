using System.IO;

namespace Elteno.Dxp.Data.Adapters.Essbase.Internal.Transfer
{
    /// <summary>
    /// Common base class whose subclasses serialize themselves through Write.
    /// </summary>
    internal abstract class Response
    {
        public abstract void Write(BinaryWriter writer);
    }
}
