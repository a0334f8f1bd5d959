/*
 * Immutable result telling the caller which streamer handle to dispose, which may be null, and
 * whether the close counts as user-triggered.
 */
using System;

namespace Elteno.Dxp.Framework.DocumentModel
{
    internal class CloseQueryAction
    {
        private readonly IDisposable streamerHandleToDispose;
        private readonly bool triggeredByUser;

        public CloseQueryAction(IDisposable streamerHandleToDispose, bool triggeredByUser)
        {
            this.streamerHandleToDispose = streamerHandleToDispose;
            this.triggeredByUser = triggeredByUser;
        }
        public IDisposable StreamerHandleToDispose => streamerHandleToDispose;
        public bool TriggeredByUser => triggeredByUser;
    }
}
