/*
 * Public, persisted three-member enumeration; All is 0, Empty is 1 and None is 2, fixed by
 * declaration order.
 */
namespace Elteno.Dxp.Application.Filters
{
    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    public enum ItemFiltering
    {
        [ApiVersion("2.0")]
        All,

        [ApiVersion("2.0")]
        Empty,

        [ApiVersion("2.0")]
        None
    }
}
