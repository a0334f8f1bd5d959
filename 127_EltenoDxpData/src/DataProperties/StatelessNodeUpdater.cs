/*
 * Delegate that applies a value of type T to a DocumentNode.
 */
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Data.DataProperties
{
    internal delegate void StatelessNodeUpdater<T>(T value, DocumentNode node);
}
