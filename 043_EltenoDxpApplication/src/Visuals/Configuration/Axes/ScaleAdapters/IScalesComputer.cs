/*
 * Exposes a scale computation result as a streaming snapshot that pairs a ScaleAxis with a list of
 * T.
 */
using System.Collections.Generic;
using Elteno.Dxp.Application.Visuals.Configuration;
using Elteno.Dxp.Framework.DocumentModel;

namespace Elteno.Dxp.Application.Visuals.Configuration.Axes.ScaleAdapters
{
    interface IScalesComputer<T>
    {
        StreamingSnapshotResult<ScaleAxis, List<T>> Result { get; }
    }

}
