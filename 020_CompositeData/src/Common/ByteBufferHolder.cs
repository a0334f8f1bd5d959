/*
 * Keeps one pooled SafeByteBuffer bound to a socket and grows it on demand, recycling buffers
 * through a static pool keyed by capacity. allocateDirect first pops a pooled buffer of exactly
 * the requested size and checks it out to the socket; otherwise it allocates a fresh ByteBuffer.
 * freeDirect checks a buffer in and pushes it back under its capacity. ensureCapacity replaces a
 * buffer that is too small and then clears it, while ensureRemaining grows the buffer and keeps
 * the bytes already written. Once delete has run the buffer field is null, and clear,
 * ensureCapacity and ensureRemaining leave the buffer alone.
 */
using System;
using ADONetMessageKeysFields = Composite.Data.Common.ADONetMessageKeysFields;

using System.Collections;
namespace Composite.Data.Common
{

    internal sealed class ByteBufferHolder
    {
        public SafeByteBuffer dbuf;

        /// <summary>
        /// Shared by every holder and locked on each access; it maps a capacity to a Stack of
        /// returned SafeByteBuffers.
        /// </summary>
        private static readonly System.Collections.Hashtable pool = new System.Collections.Hashtable();
        /// <summary>
        /// Set after an allocation runs out of memory and reset after the next successful fresh
        /// allocation.
        /// </summary>
        private static bool getFailure = false;

        public const int DBUF_SIZE = 16000;

        private readonly System.Net.Sockets.Socket socket;
        private readonly Logger logger;

        private bool commandTerminated;

        /// <summary>
        /// The buffer is cleared with the socket parameter, which matches the socket the buffer was
        /// created with or checked out to, so it starts with position 0 and limit equal to
        /// capacity.
        /// </summary>
        public ByteBufferHolder(System.Net.Sockets.Socket socket, int bufSize, Logger logger)
        {
            dbuf = ByteBufferHolder.allocateDirect(socket, bufSize, logger);
            dbuf.clear(socket);
            this.socket = socket;
            this.logger = logger;
        }

        public Logger getLogger()
        {
            return logger;
        }

        public bool isCommandTerminated()
        {
            return commandTerminated;
        }

        public void setCommandTerminated(bool v)
        {
            commandTerminated = v;
        }

        public void clear()
        {
            commandTerminated = false;
            if (dbuf != null)
                dbuf.clear(socket);
        }

        /// <summary>
        /// The buffer is swapped only when it is smaller than bufSize, but clear runs either way,
        /// so existing contents are dropped and the command-terminated flag is reset.
        /// </summary>
        public void ensureCapacity(int bufSize)
        {
            if (dbuf == null)
                return ;

            if (dbuf.capacity(socket) < bufSize)
            {
                SafeByteBuffer newDbuf = ByteBufferHolder.allocateDirect(socket, bufSize, logger);
                // The old buffer goes back to the pool only after the new one has been obtained.
                ByteBufferHolder.freeDirect(socket, dbuf);
                dbuf = newDbuf;
            }
            clear();
        }

        /// <summary>
        /// Unlike ensureCapacity, this keeps the bytes written so far and leaves the position just
        /// after them, so writing can continue.
        /// </summary>
        public void ensureRemaining(int minRemaining)
        {
            if (dbuf == null)
                return ;

            if (dbuf.remaining(socket) < minRemaining)
            {
                int oldSize = dbuf.capacity(socket);

                // The new size adds half the old size as headroom. For example, old 16000 and
                // minRemaining 100 give 16000 + 100 + 8000 = 24100.
                SafeByteBuffer newDbuf = ByteBufferHolder.allocateDirect(socket, oldSize +
                minRemaining + (int)(oldSize / 2), logger);
                newDbuf.clear(socket);
                // Flipping makes the written range [0, position) the readable range, so put copies
                // exactly those bytes and leaves the new buffer's position at their count.
                dbuf.flip(socket);
                newDbuf.put(socket, dbuf);
                ByteBufferHolder.freeDirect(socket, dbuf);
                dbuf = newDbuf;
            }
        }

        /// <summary>
        /// The field is taken and nulled under a lock on this holder, so two concurrent deletes
        /// free the buffer only once; the free itself runs outside that lock.
        /// </summary>
        public void delete()
        {
            SafeByteBuffer safeDbuf;
            lock (this)
            {
                safeDbuf = dbuf;
                dbuf = null;
            }
            if (safeDbuf != null)
                ByteBufferHolder.freeDirect(socket, safeDbuf);
        }

        /// <summary>
        /// A pooled buffer is reused only on an exact capacity match, so a pooled 16000-byte buffer
        /// does not serve a request for 16001.
        /// </summary>
        public static SafeByteBuffer allocateDirect(System.Net.Sockets.Socket socket,
            int bufSize, Logger logger)
        {
            int bufSizeKey = System.Int32.Parse(bufSize.ToString());
            ByteBuffer byteBi;

            //lock the pool before searching.. since other threads may want to use it at the same time
            lock (ByteBufferHolder.pool)
            {
                Stack results = (Stack)ByteBufferHolder.pool[bufSizeKey];
                if (results != null)
                {
                    if (results.Count > 0)
                    {

                        SafeByteBuffer dbuf = (SafeByteBuffer)results.Pop();

                        // Rebinds the pooled buffer to the caller's socket so its guarded
                        // operations reach the real data.
                        dbuf.checkOut(socket);

                        return dbuf;
                    }
                }
            } //end lock

            byteBi = null;
            // On OutOfMemoryException the whole pool is emptied to drop references to idle
            // buffers, and the allocation is tried once more; a second failure propagates to the
            // caller.
            try
            {
                byteBi = ByteBuffer.allocate(bufSize);
                ByteBufferHolder.getFailure = false;
            }
            catch (System.OutOfMemoryException)
            {

                if (!ByteBufferHolder.getFailure)
                {
                    ByteBufferHolder.getFailure = true;
                }

                lock (ByteBufferHolder.pool)
                {
                    ByteBufferHolder.pool.Clear();
                } //end lock

                byteBi = ByteBuffer.allocate(bufSize);
            }

            return new SafeByteBuffer(socket, byteBi);
        }

        public static void freeDirect(System.Net.Sockets.Socket socket, SafeByteBuffer dbuf)
        {
            // The capacity must be read before checkIn, because after checkIn the buffer is
            // unbound and capacity would return 0 for any socket.
            int bufSizeKey = System.Int32.Parse(dbuf.capacity(socket).ToString());

            dbuf.checkIn();

            //lock the pool before searching.. since other threads may want to use it at the same time
            lock (ByteBufferHolder.pool)
            {
                Stack results = (Stack)ByteBufferHolder.pool[bufSizeKey];
                // The first buffer of a given size creates the stack for that size.
                if (results == null)
                {
                    results = new Stack();
                    results.Push(dbuf);
                    ByteBufferHolder.pool.Add(bufSizeKey, results);
                    return ;
                }
                results.Push(dbuf);
            } //end lock
        }
    }
}
