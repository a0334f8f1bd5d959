/*
 * Public, persisted, serializable enumeration of three regions; Left is 0, Bottom is 1 and Right
 * is 2.
 */
namespace Elteno.Dxp.Application.Layout
{
    using System;

    using Elteno.Dxp.Framework.Persistence;
    using Elteno.Dxp.Internal;

    [ApiVersion("2.0")]
    [PersistenceVersion(2, 0)]
    [Serializable]
    public enum PanelRegion
    {
        [ApiVersion("2.0")]
        Left,
        [ApiVersion("2.0")]
        Bottom,
        [ApiVersion("2.0")]
        Right,
    }
}
