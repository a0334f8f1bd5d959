/*
 * Every DataBlockBase registers itself with ObjectTracker<DataBlockBase> as it is constructed. The
 * static members pass that tracker's count and its list of live objects straight through, so the
 * existing blocks can be counted or listed.
 */
using System;
using System.Collections.Generic;
using Elteno.Dxp.Internal.Utilities;

namespace Elteno.Dxp.Data.Collections
{
    [Serializable]
    internal class DataBlockBase
    {
        internal DataBlockBase()
        {
            ObjectTracker<DataBlockBase>.Add(this);
        }

        internal static int ObjectTrackerCount
        {
            get { return ObjectTracker<DataBlockBase>.ObjectTrackerCount; }
        }

        internal static List<DataBlockBase> LiveObjects()
        {
            return ObjectTracker<DataBlockBase>.LiveObjects();
        }
    }
}
