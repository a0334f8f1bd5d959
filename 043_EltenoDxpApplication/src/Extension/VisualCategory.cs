/*
 * Public enumeration of two categories, each tagged with the API version it belongs to.
 */
namespace Elteno.Dxp.Application.Extension
{
    using Elteno.Dxp.Internal;

    [ApiVersion("2.0")]
    public enum VisualCategory
    {
        [ApiVersion("2.0")]
        General,

        [ApiVersion("2.0")]
        Visualization,
    }
}
