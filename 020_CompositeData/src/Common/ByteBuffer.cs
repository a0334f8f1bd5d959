using ADONetMessageKeysFields = Composite.Data.Common.ADONetMessageKeysFields;
using System;
namespace Composite.Data.Common
{
    /// <summary> A byte buffer.
    /// 
    /// <p> This class defines several categories of operations upon
    /// byte buffers:
    /// 
    /// <ul>
    /// 
    /// <li><p> Absolute and relative <tt>get</tt> and
    /// <tt>put</tt> methods that read and write single bytes;  </p></li>
    /// 
    /// <li><p> Absolute and relative <tt>get</tt>
    /// <tt>put</tt> methods that read and write values of other
    /// primitive types, translating them into and out of byte sequences; </p></li>
    /// 
    /// </ul>
    /// 
    /// <h4> Transferring data </h4>        
    /// Bulk get and put methods read and write data from/to arrays
    /// of bytes into/out of this buffer.
    /// 
    /// </summary>
    internal sealed class ByteBuffer

    {
        /// <summary>
        /// Shared by every buffer to format exception messages; the bundle name must match the one
        /// ResourceBundle.getBundle accepts or type initialization throws.
        /// </summary>
        internal static readonly ADONetMessages rb = Composite.Data.Common.ResourceBundle.getBundle("cs.ADONet.driver.resources.ADONetMessages");

        /// <summary>
        /// Static and mutable, so it sets the byte order for every buffer in the process at once;
        /// changing it between a put and a matching get on another buffer makes the values
        /// disagree.
        /// </summary>
        internal static bool bigEndian = true;
        /// <summary> Creates a buffer with the given capacity and limit.</summary>
        private ByteBuffer(int cap, int lim)
        {
            // The backing array is sized to the capacity; the limit may be smaller and marks how
            // much of it is usable.
            byte[] tempBuf = new byte[cap];
            // Mark -1 leaves no mark, position starts at 0 and the array offset is 0, so logical
            // indices equal array indices.
            initBuffer(-1, 0, lim, cap, tempBuf, 0);
        }

        /// <summary>
        /// Destructor
        /// </summary>
        ~ByteBuffer()
        {
            // Drops the array reference and zeroes the counters when the object is finalized; no
            // other resource is held.
            hb = null;
            offset = 0;
            this._capacity = 0;
            this._limit = 0;
            this._mark = 0;
            this._position = 0;

        }

        private static void checkBounds(int off, int len)
        {
            // OR of two ints is negative if either sign bit is set, so one test catches a negative
            // offset or length; the upper bound against the array is left to Array.Copy.
            if ((off | len) < 0)
            {
                throw new IndexOutOfBoundsException("The checkBounds method found off " + off + " and length " + len + " out of range.");
            }
        }

        /// <summary>
        /// Maps a logical index to the backing array; with offset 0, as every constructor here sets
        /// it, the index is unchanged.
        /// </summary>
        private int ix(int i)
        {
            return i + offset;
        }

        /// <summary> Checks that <c>nb</c> bytes starting at the given index lie
        /// within the limit.
        /// </summary>
        /// <returns> The index that was checked
        /// </returns>
        private int checkIndex(int i, int nb)
        {
            // Rejects multi-byte access that would run past the limit; for limit 10 an int (nb 4)
            // fits only at indices 0 to 6.
            if ((i < 0) || (i + nb > _limit))
                throw new IndexOutOfBoundsException(rb.msg(ADONetMessageKeysFields.ByteBufferIndexOutofRange, i.ToString()));
            return i;
        }

        /// <summary> Checks the given index against the limit.</summary>
        /// <returns> The index that was checked
        /// </returns>
        private int checkIndex(int i)
        {
            // A single byte must lie at an index from 0 to limit-1.
            if ((i < 0) || (i >= _limit))
                throw new IndexOutOfBoundsException(rb.msg(ADONetMessageKeysFields.ByteBufferIndexOutofRange, i.ToString()));
            return i;
        }

        /// <summary> Checks that <c>nb</c> bytes can be written at the current position,
        /// throwing a <c>BufferOverflowException</c> if not, and then advances the position.
        /// </summary>
        /// <returns> The current position value, before it is advanced
        /// </returns>
        private int nextPutIndex(int nb)
        {
            // The position moves only when the whole value fits, so a failed write leaves the
            // buffer unchanged; for position 14, nb 4, limit 16, end is 18 and it throws.
            int end = _position + nb;
            if (end > _limit)
                throw new BufferOverflowException(rb.msg(ADONetMessageKeysFields.ByteBufferNextPutOutofRange, end.ToString(), _limit.ToString()));
            int p = _position;
            _position = end;
            return p;
        }

        /// <summary> Checks the current position against the limit, throwing a
        /// <c>BufferOverflowException</c> if it is not smaller than the
        /// limit, and then increments the position.
        /// </summary>
        /// <returns> The current position value, before it is incremented
        /// </returns>
        private int nextPutIndex()
        {
            // Single-byte version of the check above; position equal to the limit means the buffer
            // is full.
            if (_position >= _limit)
                throw new BufferOverflowException(rb.msg(ADONetMessageKeysFields.ByteBufferNextPutOutofRange, _position.ToString(), _limit.ToString()));
            return _position++;
        }

        /// <summary> Checks that <c>nb</c> bytes can be read at the current position,
        /// throwing a <c>BufferUnderflowException</c> if not, and then advances the position.
        /// </summary>
        /// <returns> The current position value, before it is advanced
        /// </returns>
        private int nextGetIndex(int nb)
        {
            // Same all-or-nothing rule for reads: a short read throws before the position moves.
            int end = _position + nb;
            if (end > _limit)
                throw new BufferUnderflowException(rb.msg(ADONetMessageKeysFields.ByteBufferNextGetOutofRange, end.ToString(), _limit.ToString()));
            int p = _position;
            _position = end;
            return p;
        }

        /// <summary> Checks the current position against the limit, throwing a
        /// <c>BufferUnderflowException</c> if it is not smaller than the
        /// limit, and then increments the position.
        /// </summary>
        /// <returns> The current position value, before it is incremented
        /// </returns>
        private int nextGetIndex()
        {
            // Position equal to the limit means nothing is left to read.
            if (_position >= _limit)
                throw new BufferUnderflowException(rb.msg(ADONetMessageKeysFields.ByteBufferNextGetOutofRange, _position.ToString(), _limit.ToString()));
            return _position++;
        }


        /// <summary>
        /// Initialises the state and the backing array of the buffer.
        /// </summary>
        private void initBuffer(int mark, int pos, int lim, int cap, byte[] hb, int offset)
        {
            // The capacity is checked here while the limit and position are taken as given;
            // callers must keep 0 <= pos <= lim <= cap.
            if (cap < 0)
                throw new IllegalArgumentException(rb.msg(ADONetMessageKeysFields.CapacityRange));

            _capacity = cap;
            _limit = lim;
            _position = pos;
            // Only a positive mark is kept and checked against the position; -1 and 0 both store
            // 0, so the buffer starts with a mark at 0 rather than none.
            if (mark > 0)
            {
                if (mark > pos)
                    throw new InvalidMarkException(rb.msg(ADONetMessageKeysFields.InvalidMarkValue, ((System.Int32)mark).ToString()));
                _mark = mark;
            }
            else
            {
                _mark = 0;
            }
            this.hb = hb;
            this.offset = offset;

        }

        /// <summary>
        /// Raw access with no limit check and no offset; callers pass an index that has already
        /// gone through ix and a bounds check.
        /// </summary>
        internal byte _get(int i)
        {                              // package-private
            return hb[i];
        }

        internal void _put(int i, byte b)
        {                      // package-private
            hb[i] = b;
        }



        private int markValue()
        {
            return _mark;
        }

        private int _mark;
        private int _position;
        private int _limit;
        private int _capacity;
        private byte[] hb;
        private int offset;

        /// <summary> Returns the capacity of this buffer.</summary>
        public int capacity()
        {
            return _capacity;
        }

        public int position()
        {
            return _position;
        }

        /// <summary>
        /// The position may equal the limit, which leaves nothing remaining; a mark beyond the new
        /// position is dropped as -1 so reset cannot jump forward.
        /// </summary>
        public ByteBuffer position(int newPosition)
        {
            if ((newPosition > _limit) || (newPosition < 0))
                throw new System.IndexOutOfRangeException(rb.msg(ADONetMessageKeysFields.ByteBufferIndexOutofRange, newPosition.ToString()));
            _position = newPosition;
            if (_mark > _position) _mark = -1;
            return this;
        }

        /// <summary> Returns the limit of this buffer.</summary>
        public int limit()
        {
            return _limit;
        }

        /// <summary> Sets the limit of this buffer.
        /// 
        /// </summary>
        /// <param name="newLimit">The new limit value; must be non-negative
        /// and no larger than this buffer's capacity
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="System.IndexOutOfRangeException">
        ///  If the new limit is negative or larger
        /// than this buffer's capacity
        /// 
        /// </exception>

        public ByteBuffer limit(int newLimit)
        {
            // Lowering the limit pulls the position back to it and drops a mark past it, so
            // position <= limit always holds afterwards.
            if ((newLimit > _capacity) || (newLimit < 0))
                throw new System.IndexOutOfRangeException(rb.msg(ADONetMessageKeysFields.ByteBufferIndexOutofRange, newLimit.ToString()));
            _limit = newLimit;
            if (_position > _limit) _position = _limit;
            if (_mark > _limit) _mark = -1;
            return this;
        }

        /// <summary> Sets this buffer's mark at its position.</summary>
        public ByteBuffer mark()
        {
            // Records the position for a later reset; flip, clear, rewind and a shrinking limit or
            // position discard it again.
            _mark = _position;
            return this;
        }

        /// <summary> Resets this buffer's position to the previously-marked position.
        /// 
        /// <p> Invoking this method neither changes nor discards the mark's
        /// value.  </p>
        /// 
        /// </summary>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="InvalidMarkException">
        /// If the mark has not been set
        /// 
        /// </exception>

        public ByteBuffer reset()
        {
            // Only -1 counts as unset; a mark of 0 passes and resets the position to 0.
            int m = _mark;
            if (m < 0)
                throw new InvalidMarkException(rb.msg(ADONetMessageKeysFields.InvalidMarkValue, m.ToString()));
            _position = m;
            return this;
        }

        /// <summary> Clears this buffer.  The position is set to zero, the limit is set to
        /// the capacity, and the mark is discarded.
        /// 
        /// <p> Invoke this method before using a sequence of channel-read or
        /// <i>put</i> operations to fill this buffer.  For example:
        /// 
        /// <blockquote><pre>
        /// buf.clear();     // Prepare buffer for reading
        /// in.read(buf);    // Read data</pre></blockquote>
        /// 
        /// <p> This method does not actually erase the data in the buffer, but it
        /// is named as if it did because it will most often be used in situations
        /// in which that might as well be the case. </p>
        /// 
        /// </summary>
        /// <returns>  This buffer
        /// 
        /// </returns>
        public ByteBuffer clear()
        {
            // Only the counters change; old bytes stay in the array and are overwritten by later
            // puts.
            _position = 0;
            _limit = _capacity;
            _mark = -1;
            return this;
        }

        /// <summary> Flips this buffer.  The limit is set to the current position and then
        /// the position is set to zero.  If the mark is defined then it is
        /// discarded.
        /// 
        /// <p> After a sequence of channel-read or <i>put</i> operations, invoke
        /// this method to prepare for a sequence of channel-write or relative
        /// <i>get</i> operations.  For example:
        /// 
        /// <blockquote><pre>
        /// buf.put(magic);    // Prepend header
        /// in.read(buf);      // Read data into rest of buffer
        /// buf.flip();        // Flip buffer
        /// out.write(buf);    // Write header + data to channel</pre></blockquote>
        /// 
        /// <p> This method is often used in conjunction with the
        /// compact method when transferring data from one place to another.
        /// </p>
        /// 
        /// </summary>
        /// <returns>  This buffer
        /// 
        /// </returns>

        public ByteBuffer flip()
        {
            // Turns a filled buffer into a readable one: after writing 12 bytes the limit becomes
            // 12 and reads start at 0.
            _limit = _position;
            _position = 0;
            _mark = -1;
            return this;
        }

        /// <summary> Rewinds this buffer.  The position is set to zero and the mark is
        /// discarded.
        /// 
        /// <p> Invoke this method before a sequence of channel-write or <i>get</i>
        /// operations, assuming that the limit has already been set
        /// appropriately.  For example:
        /// 
        /// <blockquote><pre>
        /// out.write(buf);    // Write remaining data
        /// buf.rewind();      // Rewind buffer
        /// buf.get(array);    // Copy data into array</pre></blockquote>
        /// 
        /// </summary>
        /// <returns>  This buffer
        /// 
        /// </returns>
        public ByteBuffer rewind()
        {
            _position = 0;
            this._mark = -1;
            return this;
        }

        /// <summary> Returns the number of elements between the current position and the
        /// limit.
        /// 
        /// </summary>
        /// <returns>  The number of elements remaining in this buffer
        /// 
        /// </returns>
        public int remaining()
        {
            return _limit - _position;
        }

        /// <summary> Tells whether there are any elements between the current position and
        /// the limit.
        /// 
        /// </summary>
        /// <returns>  <tt>true</tt> if, and only if, there is at least one element
        /// remaining in this buffer
        /// 
        /// </returns>
        public bool hasRemaining()
        {
            return _position < _limit;
        }

        /// <summary>
        /// Capacity and limit start equal, so the whole array can be written at once; a capacity of
        /// 0 gives a buffer that fails on any access.
        /// </summary>
        public static ByteBuffer allocate(int capacity)
        {
            if (capacity < 0)
                throw new IllegalArgumentException(rb.msg(ADONetMessageKeysFields.CapacityRange));
            return new ByteBuffer(capacity, capacity);
        }

        /// <summary>
        /// Returns an ordinary array-backed buffer like allocate; no separate direct memory is
        /// used.
        /// </summary>
        public static ByteBuffer allocateDirect(int capacity)
        {
            return ByteBuffer.allocate(capacity);
        }

        /// <summary> Relative <i>get</i> method.  Reads the byte at this buffer's
        /// current position, and then increments the position.
        /// 
        /// </summary>
        /// <returns>  The byte at the buffer's current position
        /// 
        /// </returns>
        /// <exception cref="BufferUnderflowException">
        ///  If the buffer's current position is not smaller than its limit
        /// 
        /// </exception>

        public byte get()
        {
            // Reads at the current position and advances by one; it throws when the position has
            // reached the limit.
            return (hb[ix(nextGetIndex())]);
        }

        /// <summary> Absolute <i>get</i> method.  Reads the byte at the given
        /// index.
        /// 
        /// </summary>
        /// <param name="i">  The index from which the byte will be read
        /// 
        /// </param>
        /// <returns>  The byte at the given index
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is not smaller than the buffer's limit,
        /// or is negative
        /// 
        /// </exception>

        public byte get(int i)
        {
            return (hb[ix(checkIndex(i))]);
        }

        /// <summary> Relative <i>put</i> method.
        /// 
        /// <p> Writes the given byte into this buffer at the current
        /// position, and then increments the position. </p>
        /// 
        /// </summary>
        /// <param name="x">  The byte to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="BufferOverflowException">
        ///  If this buffer's current position is not smaller than its limit
        /// 
        /// </exception>

        public ByteBuffer put(byte x)
        {
            hb[ix(nextPutIndex())] = x;
            return this;
        }

        /// <summary> Absolute <i>put</i> method.
        /// 
        /// <p> Writes the given byte into this buffer at the given
        /// index. </p>
        /// 
        /// </summary>
        /// <param name="i">  The index at which the byte will be written
        /// 
        /// </param>
        /// <param name="x">  The byte value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is not smaller than the buffer's
        /// limit, or is negative
        /// 
        /// </exception>

        public ByteBuffer put(int i, byte x)
        {
            hb[ix(checkIndex(i))] = x;
            return this;
        }

        /// <summary> Relative <i>get</i> method for reading a sbyte value.
        /// 
        /// <p> Reads the byte at this buffer's current position as a sbyte value,
        /// and then increments the position by one.  </p>
        /// 
        /// </summary>
        /// <returns>  The sbyte value at the buffer's current position
        /// 
        /// </returns>
        /// <exception cref="BufferUnderflowException">
        ///  If there are no bytes remaining in this buffer
        /// 
        /// </exception>

        public sbyte getSByte()
        {
            return ((sbyte)get());
        }

        /// <summary> Absolute <i>get</i> method for reading a sbyte value.
        /// 
        /// <p> Reads the byte at the given index as a sbyte value.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The position from which the sbyte value will be read
        /// 
        /// </param>
        /// <returns>  The sbyte value at the given buffer index
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is not smaller than the buffer's limit, or is negative
        /// 
        /// </exception>

        public sbyte getSByte(int i)
        {
            return ((sbyte)get(i));
        }

        /// <summary> Relative <i>put</i> method for writing a sbyte value.
        /// 
        /// <p> Writes the given sbyte value into this buffer at the current position,
        /// and then increments the position by one.  </p>
        /// 
        /// </summary>
        /// <param name="x">  The sbyte value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="BufferOverflowException">
        /// If there is no space remaining in this buffer
        /// 
        /// </exception>

        public ByteBuffer putSByte(sbyte x)
        {
            put((byte)x);
            return this;
        }

        /// <summary> Absolute <i>put</i> method for writing a sbyte value.
        /// 
        /// <p> Writes the given sbyte value into this buffer at the given index.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The index at which the byte will be written
        /// 
        /// </param>
        /// <param name="x">  The sbyte value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is not smaller than the buffer's limit, or is negative
        /// 
        /// </exception>

        public ByteBuffer putSByte(int i, sbyte x)
        {
            put(i, (byte)x);
            return this;
        }

        /// <summary> Relative <i>get</i> method for reading a char value.
        /// 
        /// <p> Reads the next two bytes at this buffer's current position,
        /// composing them into a char value according to the current byte order,
        /// and then increments the position by two.  </p>
        /// 
        /// </summary>
        /// <returns>  The char value at the buffer's current position
        /// 
        /// </returns>
        /// <exception cref="BufferUnderflowException">
        ///  If there are fewer than two bytes
        /// remaining in this buffer
        /// 
        /// </exception>

        public char getChar()
        {
            // The Bits helpers work on array indices, so the logical index goes through ix first
            // and the byte order comes from the shared flag.
            return Bits.getChar(this, ix(nextGetIndex(2)), bigEndian);
        }

        /// <summary> Absolute <i>get</i> method for reading a char value.
        /// 
        /// <p> Reads two bytes at the given index,
        /// composing them into a char value according to the current byte order.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The position from which the char value will be read
        /// 
        /// </param>
        /// <returns>  The char value at the given buffer index
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is negative or not smaller than the buffer's limit
        /// minus one
        /// 
        /// </exception>

        public char getChar(int i)
        {
            // Absolute reads leave the position unchanged; two bytes must lie before the limit.
            return Bits.getChar(this, ix(checkIndex(i, 2)), bigEndian);
        }

        /// <summary> Relative <i>put</i> method for writing a char value.
        /// 
        /// <p> Writes two bytes containing the given char value, in the
        /// current byte order, into this buffer at the current position, and then
        /// increments the position by two.  </p>
        /// 
        /// </summary>
        /// <param name="x">  The char value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="BufferOverflowException">
        /// If there are fewer than two bytes remaining in this buffer
        /// 
        /// </exception>

        public ByteBuffer putChar(char x)
        {
            Bits.putChar(this, ix(nextPutIndex(2)), x, bigEndian);
            return this;
        }

        /// <summary> Absolute <i>put</i> method for writing a char value.
        /// 
        /// <p> Writes two bytes containing the given char value, in the
        /// current byte order, into this buffer at the given index.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The index at which the bytes will be written
        /// 
        /// </param>
        /// <param name="x">  The char value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is negative or not smaller than the buffer's limit
        /// minus one
        /// 
        /// </exception>

        public ByteBuffer putChar(int i, char x)
        {
            Bits.putChar(this, ix(checkIndex(i, 2)), x, bigEndian);
            return this;
        }

        /// <summary> Relative <i>get</i> method for reading a short value.
        /// 
        /// <p> Reads the next two bytes at this buffer's current position,
        /// composing them into a short value according to the current byte order,
        /// and then increments the position by two.  </p>
        /// 
        /// </summary>
        /// <returns>  The short value at the buffer's current position
        /// 
        /// </returns>
        /// <exception cref="BufferUnderflowException">
        ///  If there are fewer than two bytes
        /// remaining in this buffer
        /// 
        /// </exception>

        public short getShort()
        {
            return Bits.getShort(this, ix(nextGetIndex(2)), bigEndian);
        }

        /// <summary> Absolute <i>get</i> method for reading a short value.
        /// 
        /// <p> Reads two bytes at the given index,
        /// composing them into a short value according to the current byte order.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The position from which the short value will be read
        /// 
        /// </param>
        /// <returns>  The short value at the given buffer index
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is negative or not smaller than the buffer's limit
        /// minus one
        /// 
        /// </exception>

        public short getShort(int i)
        {
            return Bits.getShort(this, ix(checkIndex(i, 2)), bigEndian);
        }

        /// <summary> Relative <i>put</i> method for writing a short value.
        /// 
        /// <p> Writes two bytes containing the given short value, in the
        /// current byte order, into this buffer at the current position, and then
        /// increments the position by two.  </p>
        /// 
        /// </summary>
        /// <param name="x">  The short value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="BufferOverflowException">
        /// If there are fewer than two bytes remaining in this buffer
        /// 
        /// </exception>

        public ByteBuffer putShort(short x)
        {
            Bits.putShort(this, ix(nextPutIndex(2)), x, bigEndian);
            return this;
        }

        /// <summary> Absolute <i>put</i> method for writing a short value.
        /// 
        /// <p> Writes two bytes containing the given short value, in the
        /// current byte order, into this buffer at the given index.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The index at which the bytes will be written
        /// 
        /// </param>
        /// <param name="x">  The short value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is negative or not smaller than the buffer's limit
        /// minus one
        /// 
        /// </exception>

        public ByteBuffer putShort(int i, short x)
        {
            Bits.putShort(this, ix(checkIndex(i, 2)), x, bigEndian);
            return this;
        }

        /// <summary> Returns the byte array that backs this
        /// buffer.
        /// 
        /// </summary>
        /// <returns>  The array that backs this buffer
        /// 
        /// </returns>
        public byte[] array()
        {
            return hb;
        }

        /// <summary> Relative <i>get</i> method for reading an int value.
        /// 
        /// <p> Reads the next four bytes at this buffer's current position,
        /// composing them into an int value according to the current byte order,
        /// and then increments the position by four.  </p>
        /// 
        /// </summary>
        /// <returns>  The int value at the buffer's current position
        /// 
        /// </returns>
        /// <exception cref="BufferUnderflowException">
        ///  If there are fewer than four bytes
        /// remaining in this buffer
        /// 
        /// </exception>

        public int getInt()
        {
            return Bits.getInt(this, ix(nextGetIndex(4)), bigEndian);
        }

        /// <summary> Absolute <i>get</i> method for reading an int value.
        /// 
        /// <p> Reads four bytes at the given index,
        /// composing them into an int value according to the current byte order.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The position from which the int value will be read
        /// 
        /// </param>
        /// <returns>  The int value at the given buffer index
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is negative or not smaller than the buffer's limit
        /// minus three
        /// 
        /// </exception>

        public int getInt(int i)
        {
            return Bits.getInt(this, ix(checkIndex(i, 4)), bigEndian);
        }

        /// <summary> Relative <i>put</i> method for writing an int value.
        /// 
        /// <p> Writes four bytes containing the given int value, in the
        /// current byte order, into this buffer at the current position, and then
        /// increments the position by four.  </p>
        /// 
        /// </summary>
        /// <param name="x">  The int value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="BufferOverflowException">
        /// If there are fewer than four bytes remaining in this buffer
        /// 
        /// </exception>

        public ByteBuffer putInt(int x)
        {
            Bits.putInt(this, ix(nextPutIndex(4)), x, bigEndian);
            return this;
        }

        /// <summary> Absolute <i>put</i> method for writing an int value.
        /// 
        /// <p> Writes four bytes containing the given int value, in the
        /// current byte order, into this buffer at the given index.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The index at which the bytes will be written
        /// 
        /// </param>
        /// <param name="x">  The int value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is negative or not smaller than the buffer's limit
        /// minus three
        /// 
        /// </exception>

        public ByteBuffer putInt(int i, int x)
        {
            Bits.putInt(this, ix(checkIndex(i, 4)), x, bigEndian);
            return this;
        }

        /// <summary> Relative <i>get</i> method for reading a long value.
        /// 
        /// <p> Reads the next eight bytes at this buffer's current position,
        /// composing them into a long value according to the current byte order,
        /// and then increments the position by eight.  </p>
        /// 
        /// </summary>
        /// <returns>  The long value at the buffer's current position
        /// 
        /// </returns>
        /// <exception cref="BufferUnderflowException">
        ///  If there are fewer than eight bytes
        /// remaining in this buffer
        /// 
        /// </exception>

        public long getLong()
        {
            return Bits.getLong(this, ix(nextGetIndex(8)), bigEndian);
        }

        /// <summary> Absolute <i>get</i> method for reading a long value.
        /// 
        /// <p> Reads eight bytes at the given index,
        /// composing them into a long value according to the current byte order.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The position from which the long value will be read
        /// 
        /// </param>
        /// <returns>  The long value at the given buffer index
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is negative or not smaller than the buffer's limit
        /// minus seven
        /// 
        /// </exception>

        public long getLong(int i)
        {
            return Bits.getLong(this, ix(checkIndex(i, 8)), bigEndian);
        }

        /// <summary> Relative <i>put</i> method for writing a long value.
        /// 
        /// <p> Writes eight bytes containing the given long value, in the
        /// current byte order, into this buffer at the current position, and then
        /// increments the position by eight.  </p>
        /// 
        /// </summary>
        /// <param name="x">  The long value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="BufferOverflowException">
        /// If there are fewer than eight bytes remaining in this buffer
        /// 
        /// </exception>

        public ByteBuffer putLong(long x)
        {
            Bits.putLong(this, ix(nextPutIndex(8)), x, bigEndian);
            return this;
        }

        /// <summary> Absolute <i>put</i> method for writing a long value.
        /// 
        /// <p> Writes eight bytes containing the given long value, in the
        /// current byte order, into this buffer at the given index.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The index at which the bytes will be written
        /// 
        /// </param>
        /// <param name="x">  The long value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is negative or not smaller than the buffer's limit
        /// minus seven
        /// 
        /// </exception>

        public ByteBuffer putLong(int i, long x)
        {
            Bits.putLong(this, ix(checkIndex(i, 8)), x, bigEndian);
            return this;
        }

        /// <summary> Relative <i>get</i> method for reading a float value.
        /// 
        /// <p> Reads the next four bytes at this buffer's current position,
        /// composing them into a float value according to the current byte order,
        /// and then increments the position by four.  </p>
        /// 
        /// </summary>
        /// <returns>  The float value at the buffer's current position
        /// 
        /// </returns>
        /// <exception cref="BufferUnderflowException">
        ///  If there are fewer than four bytes
        /// remaining in this buffer
        /// 
        /// </exception>

        public float getFloat()
        {
            return Bits.getFloat(this, ix(nextGetIndex(4)), bigEndian);
        }

        /// <summary> Absolute <i>get</i> method for reading a float value.
        /// 
        /// <p> Reads four bytes at the given index,
        /// composing them into a float value according to the current byte order.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The position from which the float value will be read
        /// 
        /// </param>
        /// <returns>  The float value at the given buffer index
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is negative or not smaller than the buffer's limit
        /// minus three
        /// 
        /// </exception>

        public float getFloat(int i)
        {
            return Bits.getFloat(this, ix(checkIndex(i, 4)), bigEndian);
        }

        /// <summary> Relative <i>put</i> method for writing a float value.
        /// 
        /// <p> Writes four bytes containing the given float value, in the
        /// current byte order, into this buffer at the current position, and then
        /// increments the position by four.  </p>
        /// 
        /// </summary>
        /// <param name="x">  The float value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="BufferOverflowException">
        /// If there are fewer than four bytes remaining in this buffer
        /// 
        /// </exception>

        public ByteBuffer putFloat(float x)
        {
            Bits.putFloat(this, ix(nextPutIndex(4)), x, bigEndian);
            return this;
        }

        /// <summary> Absolute <i>put</i> method for writing a float value.
        /// 
        /// <p> Writes four bytes containing the given float value, in the
        /// current byte order, into this buffer at the given index.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The index at which the bytes will be written
        /// 
        /// </param>
        /// <param name="x">  The float value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is negative or not smaller than the buffer's limit
        /// minus three
        /// 
        /// </exception>

        public ByteBuffer putFloat(int i, float x)
        {
            Bits.putFloat(this, ix(checkIndex(i, 4)), x, bigEndian);
            return this;
        }

        /// <summary> Relative <i>get</i> method for reading a double value.
        /// 
        /// <p> Reads the next eight bytes at this buffer's current position,
        /// composing them into a double value according to the current byte order,
        /// and then increments the position by eight.  </p>
        /// 
        /// </summary>
        /// <returns>  The double value at the buffer's current position
        /// 
        /// </returns>
        /// <exception cref="BufferUnderflowException">
        ///  If there are fewer than eight bytes
        /// remaining in this buffer
        /// 
        /// </exception>

        public double getDouble()
        {
            return Bits.getDouble(this, ix(nextGetIndex(8)), bigEndian);
        }

        /// <summary> Absolute <i>get</i> method for reading a double value.
        /// 
        /// <p> Reads eight bytes at the given index,
        /// composing them into a double value according to the current byte order.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The position from which the double value will be read
        /// 
        /// </param>
        /// <returns>  The double value at the given buffer index
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is negative or not smaller than the buffer's limit
        /// minus seven
        /// 
        /// </exception>

        public double getDouble(int i)
        {
            return Bits.getDouble(this, ix(checkIndex(i, 8)), bigEndian);
        }

        /// <summary> Relative <i>put</i> method for writing a double value.
        /// 
        /// <p> Writes eight bytes containing the given double value, in the
        /// current byte order, into this buffer at the current position, and then
        /// increments the position by eight.  </p>
        /// 
        /// </summary>
        /// <param name="x">  The double value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="BufferOverflowException">
        /// If there are fewer than eight bytes remaining in this buffer
        /// 
        /// </exception>

        public ByteBuffer putDouble(double x)
        {
            Bits.putDouble(this, ix(nextPutIndex(8)), x, bigEndian);
            return this;
        }

        /// <summary> Absolute <i>put</i> method for writing a double value.
        /// 
        /// <p> Writes eight bytes containing the given double value, in the
        /// current byte order, into this buffer at the given index.  </p>
        /// 
        /// </summary>
        /// <param name="i">  The index at which the bytes will be written
        /// 
        /// </param>
        /// <param name="x">  The double value to be written
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="IndexOutOfBoundsException">
        /// If <tt>index</tt> is negative or not smaller than the buffer's limit
        /// minus seven
        /// 
        /// </exception>

        public ByteBuffer putDouble(int i, double x)
        {
            Bits.putDouble(this, ix(checkIndex(i, 8)), x, bigEndian);
            return this;
        }

        /// <summary> Relative bulk <i>get</i> method.
        /// 
        /// <p> This method transfers bytes from this buffer into the given
        /// destination array.  An invocation of this method of the form
        /// <tt>src.get(a, off, len)</tt> has exactly the same effect as
        /// the loop
        /// 
        /// <pre>
        /// for (int i = off; i &lt; off + len; i++)
        /// a[i] = src.get():
        /// </pre>
        /// 
        /// except that it first checks that there are sufficient bytes in
        /// this buffer and it is potentially much more efficient.
        /// 
        /// </summary>
        /// <param name="dst">  The array into which bytes are to be written
        /// 
        /// </param>
        /// <param name="offset">  The offset within the array of the first byte to be
        /// written; must be non-negative and no larger than
        /// <tt>dst.length</tt>
        /// 
        /// </param>
        /// <param name="length">  The maximum number of bytes to be written to the given
        /// array; must be non-negative and no larger than
        /// <tt>dst.length - offset</tt>
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="BufferUnderflowException">
        ///  If there are fewer than <tt>length</tt> bytes
        /// remaining in this buffer
        /// 
        /// </exception>

        public ByteBuffer get(byte[] dst, int offset, int length)
        {
            // Negative arguments are rejected first; a destination too short for offset plus
            // length fails in Array.Copy instead.
            checkBounds(offset, length);
            // An all-or-nothing read: with 5 bytes remaining a request for 8 throws and moves
            // nothing.
            if (length > remaining())
                throw new BufferUnderflowException(rb.msg(ADONetMessageKeysFields.NoEnoughDataToRead, ((System.Int32)remaining()).ToString(), ((System.Int32)length).ToString()));
            System.Array.Copy(hb, ix(position()), dst, offset, length);
            // Goes through position(int), so a mark beyond the new position is dropped as -1.
            position(position() + length);
            return this;
        }

        /// <summary> Relative bulk <i>put</i> method.
        /// 
        /// <p> This method transfers the bytes remaining in the given source
        /// array into this buffer.  An invocation of this method of the
        /// form <tt>dst.put(a, off, len)</tt> has exactly the same effect as
        /// the loop
        /// 
        /// <pre>
        /// for (int i = off; i &lt; off + len; i++)
        /// dst.put(a[i]);
        /// </pre>
        /// 
        /// except that it first checks that there is sufficient space in this
        /// buffer and it is potentially much more efficient.
        /// 
        /// </summary>
        /// <param name="src">  The array from which bytes are to be read
        /// 
        /// </param>
        /// <param name="offset">  The offset within the array of the first byte to be read;
        /// must be non-negative and no larger than <tt>array.length</tt>
        /// 
        /// </param>
        /// <param name="length">  The number of bytes to be read from the given array;
        /// must be non-negative and no larger than
        /// <tt>array.length - offset</tt>
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="BufferOverflowException">
        ///  If there is insufficient space in this buffer
        /// 
        /// </exception>

        public ByteBuffer put(byte[] src, int offset, int length)
        {
            checkBounds(offset, length);
            // The whole source range must fit; a partial write never happens.
            if (length > remaining())
                throw new BufferOverflowException(rb.msg(ADONetMessageKeysFields.NoEnoughSpaceToPut, ((System.Int32)remaining()).ToString(), ((System.Int32)length).ToString()));
            System.Array.Copy(src, offset, hb, ix(position()), length);
            position(position() + length);
            return this;
        }


        /// <summary> Relative bulk <i>put</i> method.
        /// 
        /// <p> This method transfers the remaining content of the given source
        /// byte buffer into this buffer.  An invocation of this method of the
        /// form <tt>dst.put(src)</tt> behaves in exactly the same way as the loop
        /// 
        /// <pre>
        /// while (src.hasRemaining())
        /// dst.put(src.get());</pre>
        /// 
        /// except that it first checks that there is sufficient space in this
        /// buffer and it is potentially much more efficient.
        /// 
        /// </summary>
        /// <param name="sb">  The source buffer from which bytes are to be read;
        /// must not be this buffer
        /// 
        /// </param>
        /// <returns>  This buffer
        /// 
        /// </returns>
        /// <exception cref="BufferOverflowException">
        ///  If there is insufficient space in this buffer
        /// 
        /// </exception>
        /// <exception cref="IllegalArgumentException">
        /// If the source buffer is this buffer
        /// 
        /// </exception>

        public ByteBuffer put(ByteBuffer sb)
        {
            // Copying a buffer into itself would read and write the same range while both
            // positions move, so it is refused.
            if (sb == this)
            {
                throw new IllegalArgumentException("Operation is prohibit.");
            }
            else
            {
                // The source must already be flipped; all of its remaining bytes are copied, and
                // with 0 remaining nothing changes except the checks.
                int dest = sb.remaining();
                if (dest > remaining())
                    throw new BufferOverflowException(rb.msg(ADONetMessageKeysFields.NoEnoughSpaceToPut, ((System.Int32)remaining()).ToString(), ((System.Int32)sb.remaining()).ToString()));
                // Both buffers advance by the copied count only after the copy succeeds.
                System.Array.Copy(sb.hb, sb.ix(sb.position()), hb, ix(position()), dest);
                sb.position(sb.position() + dest);
                position(position() + dest);
            }
            return this;
        }


        /// <summary> Compacts this buffer.
        /// 
        /// <p> The bytes between the buffer's current position and its limit,
        /// if any, are copied to the beginning of the buffer.  That is, the
        /// byte at index <i>p</i> = <tt>position()</tt> is copied
        /// to index zero, the byte at index <i>p</i> + 1 is copied
        /// to index one, and so forth until the byte at index
        /// <tt>limit()</tt> - 1 is copied to index
        /// <i>n</i> = <tt>limit()</tt> - <tt>1</tt> - <i>p</i>.
        /// The buffer's position is then set to <i>n+1</i> and its limit is set to
        /// its capacity.
        /// 
        /// <p> The buffer's position is set to the number of bytes copied,
        /// rather than to zero, so that an invocation of this method can be
        /// followed immediately by an invocation of another relative
        /// <i>put</i> method. </p>
        /// 
        /// 
        /// <p> Invoke this method after writing data from a buffer in case the
        /// write was incomplete.  The following loop, for example, copies bytes
        /// from one channel to another via the buffer <tt>buf</tt>:
        /// 
        /// <blockquote><pre>
        /// buf.clear();          // Prepare buffer for use
        /// while (in.read(buf) >= 0 || buf.position != 0) {
        /// buf.flip();
        /// out.write(buf);
        /// buf.compact();    // In case of partial write
        /// }</pre></blockquote>
        /// 
        /// 
        /// </summary>
        /// <returns>  This buffer
        /// 
        /// </returns>

        public ByteBuffer compact()
        {

            // Array.Copy handles the overlapping ranges correctly: with position 6 and limit 10,
            // bytes 6 to 9 move to 0 to 3.
            System.Array.Copy(hb, ix(position()), hb, ix(0), remaining());
            // The position then becomes the number of bytes kept (4 in that example), so the next
            // put appends after them.
            position(remaining());
            limit(capacity());
            return this;
        }

    }
}
