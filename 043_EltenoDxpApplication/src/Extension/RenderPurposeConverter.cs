using System;
using Elteno.Dxp.Application.Visuals.Components;
using Elteno.Dxp.Internal;

namespace Elteno.Dxp.Application.Extension
{
    /// <summary>
    /// Converts render purposes to render hints.
    /// </summary>
    [DoNotUseOutsideAssembly]
    static class RenderPurposeConverter
    {
        static public RenderHint ToRenderHint(RenderPurpose renderPurpose)
        {
            switch (renderPurpose)
            {
                // Preview and a legend on its own are rendered the same way as Display.
                case RenderPurpose.Display:
                case RenderPurpose.Preview:
                case RenderPurpose.Legend:
                    return RenderHint.Display;
                case RenderPurpose.Export:
                    return RenderHint.Export;
                default:
                    // Any RenderPurpose not listed, including one added later, throws instead of
                    // falling back to a default.
                    throw new ArgumentException("Unknown RenderPurpose");
            }
        }
    }
}
