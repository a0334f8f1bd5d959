/*
 * Maps control ids to web controls, guarded by one reader/writer lock. Registering a control still
 * marked "NotYetSet" first gives it an id from an atomic counter, then adds it unless that id is
 * taken. LockForReading and LockForWriting expose the same lock as disposable scopes.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Web.Forms;

namespace Elteno.Dxp.Web
{
    internal sealed class WebControlRegistry : IEnumerable<WebControlBase>
    {

        /// <summary>
        /// Each read bumps the counter atomically. The holder starts at -1, so the first id is 0
        /// and the first generated control id is "id0".
        /// </summary>
        public int NextNodeId
        {
            get
            {
                return Interlocked.Increment(ref nodeIdCounter.Id);
            }
        }

        /// <summary>
        /// Only the map is emptied. The counter keeps running, so ids issued after a clear do not
        /// repeat earlier ones.
        /// </summary>
        public void Clear()
        {
            webTreeLock.AcquireWriterLock(int.MaxValue);
            try
            {
                dict.Clear();
            }
            finally
            {
                webTreeLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Throws instead of returning null, also for a null or empty id, which
        /// TryGetWebControlById rejects.
        /// </summary>
        public WebControlBase GetWebControlById(string id)
        {
            WebControlBase control;
            if (!TryGetWebControlById(id, out control))
            {
                throw ExceptionHelper.InvalidOperation("Could not find a control with id: '{0}'.", id);
            }
            return control;
        }

        /// <summary>
        /// Shares the other registry's counter object rather than copying its value, so both draw
        /// from one sequence.
        /// </summary>
        public void InitFrom(WebControlRegistry other)
        {
            nodeIdCounter = other.nodeIdCounter;
        }

        public IDisposable LockForReading()
        {
            return new ReadLocker(webTreeLock);
        }

        public IDisposable LockForWriting()
        {
            return new WriteLocker(webTreeLock);
        }

        public void RegisterWebControl(WebControlBase control)
        {
            if (control.Id == "NotYetSet")
            {
                control.SetId("id" + NextNodeId);
            }

            webTreeLock.AcquireWriterLock(int.MaxValue);
            try
            {
                // A duplicate id is ignored, and the control already registered under it stays.
                if (dict.ContainsKey(control.Id))
                {
                    return;
                }
                dict.Add(control.Id, control);
            }
            finally
            {
                webTreeLock.ReleaseWriterLock();
            }
        }

        public bool TryGetWebControlById(string id, out WebControlBase control)
        {
            if (string.IsNullOrEmpty(id))
            {
                control = null;
                return false;
            }

            using (LockForReading())
            {
                return dict.TryGetValue(id, out control);
            }
        }

        public void UnregisterWebControl(WebControlBase control)
        {
            webTreeLock.AcquireWriterLock(int.MaxValue);
            try
            {
                dict.Remove(control.Id);
            }
            finally
            {
                webTreeLock.ReleaseWriterLock();
            }
        }

        /// <summary>
        /// Takes no lock itself; wrap enumeration in LockForReading so no writer changes the map
        /// meanwhile.
        /// </summary>
        public IEnumerator<WebControlBase> GetEnumerator()
        {
            return dict.Values.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// A class, so registries can share one counter by reference and Interlocked can increment
        /// its field.
        /// </summary>
        private class NodeIdHolder
        {
            public int Id = -1;
        }

        private class ReadLocker : IDisposable
        {

            private readonly ReaderWriterLock lck;

            public ReadLocker(ReaderWriterLock lck)
            {
                this.lck = lck;
                // -1 waits without a time limit. The lock is held until Dispose, so a using block
                // scopes it.
                this.lck.AcquireReaderLock(-1);
            }

            void IDisposable.Dispose()
            {
                this.lck.ReleaseReaderLock();
            }
        }

        private class WriteLocker : IDisposable
        {

            private readonly ReaderWriterLock lck;

            public WriteLocker(ReaderWriterLock lck)
            {
                this.lck = lck;
                this.lck.AcquireWriterLock(-1);
            }

            void IDisposable.Dispose()
            {
                this.lck.ReleaseWriterLock();
            }
        }

        private readonly Dictionary<string, WebControlBase> dict = new Dictionary<string, WebControlBase>();

        private readonly ReaderWriterLock webTreeLock = new ReaderWriterLock();
        private NodeIdHolder nodeIdCounter = new NodeIdHolder();
    }
}
