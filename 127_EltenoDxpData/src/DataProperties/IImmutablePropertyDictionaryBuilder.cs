/*
 * Lets an object add string-keyed property values into a supplied ImmutableDictionaryBuilder.
 */
using Elteno.Dxp.Framework.ImmutableCollections;

namespace Elteno.Dxp.Data.DataProperties
{
    internal interface IImmutablePropertyDictionaryBuilder
    {
        void Build(ImmutableDictionaryBuilder<string, object> builder);
    }
}
