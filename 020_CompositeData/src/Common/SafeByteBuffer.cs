/*
 * Wraps a ByteBuffer so that only the socket it is currently checked out to can use it. Each
 * operation compares the caller's socket by reference with the bound one. On a mismatch or a null
 * socket, queries return 0, mutators do nothing, and getInternalBuffer hands out a shared, cleared
 * 256-byte stub instead. ByteBufferHolder binds a buffer with checkOut when taking it from its
 * pool and unbinds it with checkIn when returning it.
 */
namespace Composite.Data.Common
{
    internal class SafeByteBuffer
    {
        private static readonly ByteBuffer noopBuffer = ByteBuffer.allocate(256); // Stub that is returned if socket doesn't match
        private readonly ByteBuffer dbuf;
        private System.Net.Sockets.Socket socket;

        public SafeByteBuffer(System.Net.Sockets.Socket s, ByteBuffer dbuf)
        {
            this.dbuf = dbuf;
            this.socket = s;

            if (s == null)
                throw new IllegalArgumentException("null socket.");
        }

        // PUBLIC METHODS - Behave differently depending on external socket.
        public void checkOut(System.Net.Sockets.Socket s)
        {
            socket = s;
        }

        /// <summary>
        /// After this, capacity and remaining return 0 for every socket until checkOut, which is
        /// why freeDirect reads the capacity first.
        /// </summary>
        public void checkIn()
        {
            socket = null;

            // clear the inner buffer, do it here,
            // because if check it in and to pool,
            //it does not need clear any more.
            dbuf.clear();
        }

        private void checkAccess(System.Net.Sockets.Socket s)
        {
        }

        public ByteBuffer getInternalBuffer(System.Net.Sockets.Socket s)
        {
            checkAccess(s);
            if (s != null && s == socket)
            {
                return dbuf;
            }
            noopBuffer.clear();
            return noopBuffer;
        }

        public int capacity(System.Net.Sockets.Socket s)
        {
            checkAccess(s);
            if (s != null && s == socket)
            {
                return dbuf.capacity();
            }
            else
            {
                return 0;
            }
        }

        public SafeByteBuffer clear(System.Net.Sockets.Socket s)
        {
            checkAccess(s);
            if (s != null && s == socket)
            {
                dbuf.clear();
            }
            return this;
        }

        public SafeByteBuffer flip(System.Net.Sockets.Socket s)
        {
            checkAccess(s);
            if (s != null && s == socket)
            {
                dbuf.flip();
            }
            return this;
        }

        public int remaining(System.Net.Sockets.Socket s)
        {
            checkAccess(s);
            if (s != null && s == socket)
            {
                return dbuf.remaining();
            }
            else
            {
                return 0;
            }
        }

        public SafeByteBuffer put(System.Net.Sockets.Socket s, SafeByteBuffer src)
        {
            checkAccess(s);
            if (s != null && s == socket)
            {
                // The source is unwrapped with the same socket, so both buffers must be checked
                // out to s for real data to move.
                dbuf.put(src.getInternalBuffer(s));
            }
            return this;
        }
    }
}
