/*
 * Carries the list of bookmark and pending-change pairs for a comments-changed event; GetChanges
 * returns the same list instance passed to the constructor, not a copy.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities.Collections;

namespace Elteno.Dxp.Application.AnalyticItems
{
    internal class CommentsChangedArgs : EventArgs
    {
        readonly System.Collections.Generic.List<Pair<Bookmark,BookmarkCache.PendingChange>> internalChanges;
        internal CommentsChangedArgs(System.Collections.Generic.List<Pair<Bookmark,BookmarkCache.PendingChange>> changes)
        {
            this.internalChanges = changes;
        }

        internal System.Collections.Generic.List<Pair<Bookmark,BookmarkCache.PendingChange>> GetChanges()
        {
            return internalChanges;
        }
    }
}
