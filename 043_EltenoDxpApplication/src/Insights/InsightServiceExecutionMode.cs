namespace Elteno.Dxp.Application.Insights
{
    using System;

    using Elteno.Dxp.Framework.Persistence;

    /// <summary>
    /// Saved with the document. New modes should go at the end so the stored values stay the same.
    /// </summary>
    [PersistenceVersion(36, 0)]
    [Serializable]
    internal enum InsightServiceExecutionMode
    {
        /// <summary>
        /// Runs the insights service only when it is asked for, in the case of wide data.
        /// </summary>
        OnDemandForWideData,

        /// <summary>
        ///     The insights service is always enabled.
        /// </summary>
        AlwaysOn,

        /// <summary>
        ///     The insights service is turned off and will not start under any circumstance
        /// </summary>
        Off
    }
}
