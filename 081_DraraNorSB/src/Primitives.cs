using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Globalization;
using System.Runtime.Serialization;
using System.Text;

using Newtonsoft.Json;

using DraraNor.SB.Lite;
using DraraNor.SB.Util;

namespace DraraNor.SB
{
    /// <summary>
    /// This class encapsulates a read-only byte[] to avoid copying. 
    /// </summary>
    public sealed class ByteArrayView : ICloneable
    {
        private readonly byte[] data;

        /// <summary>
        /// Create a new ByteArrayView that exposes the region of byte array
        /// starting at <code>offset</code> with <code>length</code> bytes.  If
        /// <code>bytes</code> is null, return null.
        /// </summary>
        /// <param name="bytes">the reserved memory</param>
        /// <param name="offset">offset</param>
        /// <param name="len">length</param>
        /// <returns>new ByteArrayView(bytes, offset, len) if bytes non-null, or null</returns>
        public static ByteArrayView MakeView(byte[] bytes, int offset, int len)
        {
            // A null array gives a null view instead of an exception, so callers must allow for a
            // null result.
            if (bytes != null)
            {
                return new ByteArrayView(bytes, offset, len);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Create a new ByteArrayView on the entire <param name="bytes"></param> byte array
        /// </summary>
        /// <param name="bytes">the reserved memory</param>
        /// <returns>new ByteArrayView(bytes), or null</returns>
        public static ByteArrayView MakeView(byte[] bytes)
        {
            if (bytes != null)
            {
                // The view covers the whole array, from offset 0 to its full length.
                int length = bytes.Length;
                return new ByteArrayView(bytes, 0, length);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Create a new ByteArrayView on a copy of the region that starts at
        /// <paramref name="off"/> offset from this view's offset and which
        /// continues for <paramref name="len"/> bytes. If the intended region is
        /// outside of this ByteArrayView's offset and length, throw an
        /// IndexOutOfRange exception.
        /// </summary>
        /// <param name="off">begin offset</param>
        /// <param name="len">length</param>
        /// <returns> a ByteArrayView beginning at <paramref name="off"/> and with
        /// length <paramref name="len"/></returns>
        public ByteArrayView Copy(int off, int len)
        {
            // The new view owns a fresh array starting at offset 0, so later changes to the source
            // array do not reach it.
            return new ByteArrayView(CopyBytes(off, len));
        }

        /// <summary>
        /// Return an identical ByteArrayView where This.Offset = 0 and This.Length =
        /// Length of this ByteArrayView. This ByteArrayView's underlying byte[] is
        /// copied. Equivalent to ByteArrayView.Copy(0, this.Length);
        /// </summary>
        public ByteArrayView Copy()
        {
            return new ByteArrayView(CopyBytes(0, Length));
        }

        /// <summary>
        /// Copy the underlying byte[] from off to off + len 
        /// </summary>
        /// <param name="off"></param>
        /// <param name="len"></param>
        /// <returns>new byte[] of size <paramref name="len"/></returns>
        public byte[] CopyBytes(int off, int len)
        {
            CheckBounds(off, len);

            byte[] bytes = new byte[len];

            // The source position is the view's offset plus off, so the copy stays within this
            // view's region.
            System.Array.Copy(data, Offset + off, bytes, 0, len);
            return bytes;
        }

        /// <summary>
        /// Copy the underlying byte[] from offset to offset + length
        /// </summary>
        /// <returns>new byte[] of size length</returns>
        public byte[] CopyBytes()
        {
            return CopyBytes(0, Length);
        }

        /// <summary>
        /// Return byte at index. Throws an ArgumentOutOfRangeException exception
        /// if index is past the length of this ByteArrayView.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public byte this[int index] {
            get {
                // Indexes are relative to the view: index 0 is data[Offset].
                if (index < 0 || index >= Length)
                {
                    throw new ArgumentOutOfRangeException("Index has value " + index + ", which is out of this view's allowable range of 0-" + (Length - 1) + ".");
                }
                return data[Offset + index];
            }
        }

        /// <summary>
        /// The offset located in the View.
        /// </summary>
        public int Offset { get; }

        /// <summary>
        /// The length of the View.
        /// </summary>
        public int Length { get; }

        /// <summary>
        /// The underlying array of this view.
        /// </summary>
        public byte[] Array
        {
            // This returns the shared backing array, not a copy. Writes to it change every view
            // over that array.
            get { return data; }
        }

        /// <summary>
        /// the difference, if any, between the two objects being compared:<br/>
        /// <code>0 == this.CompareTo(Object), if equal</code><br/>
        /// <code>less than 0 if this smaller</code><br/>
        /// <code>greater than 0 if this bigger</code><br/>
        /// Comparison is by length if they have a corresponding set of equal numbers
        /// throughout the length of the array.<br/>
        /// example:<br/>
        /// <table><tr><td>abc &lt; abcde</td></tr>
        /// <tr><td>hello &gt; goodbye</td></tr>
        /// <tr><td>abc &lt; abd</td></tr></table>
        /// </summary>
        /// <param name="bav"></param>
        /// <returns></returns>
        public int CompareTo(ByteArrayView bav)
        {
            int i = Offset;
            int j = bav.Offset;

            // Compares only up to the shorter length. Bytes are unsigned, so 0x80 sorts after
            // 0x7F.
            int stop = Offset + Math.Min(Length, bav.Length);
            while (i < stop)
            {
                if (data[i] != bav.data[j])
                {
                    if (data[i] < bav.data[j])
                        return -1;
                    else
                        return 1;
                }

                i++;
                j++;
            }

            // When one view is a prefix of the other, the shorter one sorts first: "abc" <
            // "abcde".
            int r = Length - bav.Length;
            if (r < 0)
                return -1;
            else if (r > 0)
                return 1;
            else
                return 0;
        }

        public override bool Equals(Object obj)
        {
            if (obj == this)
                return true;

            if (obj == null)
                return false;

            if (obj.GetType() != this.GetType())
                return false;

            ByteArrayView bav = (ByteArrayView)obj;
            // Views of different length are never equal, even when one is a prefix of the other.
            if (Length != bav.Length)
                return false;

            // Shortcut for two views of the same region of the same array. Otherwise the bytes are
            // compared one by one.
            if (data == bav.data && Offset == bav.Offset)
                return true;

            int i = Offset;
            int j = bav.Offset;
            int stop = Offset + Length;
            while (i < stop)
            {
                if (data[i++] != bav.data[j++])
                    return false;
            }

            return true;
        }


        /// <summary>
        /// Return a hashcode for this byte array view. 
        /// </summary>
        /// <returns>the hashCode</returns>
        public override int GetHashCode()
        {
            if (data == null)
            {
                return 0;
            }
            else
            {
                int result = 1;
                for (int i = Offset;  i < Offset + Length; i++)
                {
                    // The hash depends only on the bytes inside the view, so equal views hash
                    // alike whatever their offsets or backing arrays.
                    result = 31 * result + data[i];
                }
                return result;
            }
        }


        /// <summary>
        /// Return a copy of ByteArrayView, including a copy of the underlying byte[].
        /// </summary>
        /// <returns>copy</returns>
        public object Clone()
        {
            // Copies the entire backing array and keeps the same offset and length, so the clone
            // covers the same bytes in a private array.
            return new ByteArrayView((byte[])data.Clone(), Offset, Length);
        }

        /// <summary>
        /// Print no more than maxChars of the array in a string
        /// representation.
        /// </summary>
        /// <param name="maxChars"> the maximum number of chars to print</param>
        /// <returns> a String corresponding to this byte array</returns>
        public string ToString(int maxChars)
        {
            // A negative limit, or one at least as large as the view's length, prints the whole
            // view.
            if (maxChars < 0 || maxChars >= Length)
                return ToString();

            // With three or fewer characters allowed, only the ellipsis is printed.
            if (maxChars <= 3)
                return "...";

            StringBuilder result = new StringBuilder(maxChars);
            int offset = Offset;
            // Prints the first maxChars-3 bytes and then "...". For example, a 10-byte view with
            // maxChars 8 prints 5 bytes plus "...". The limit counts bytes, so with a multi-byte
            // encoding the text may be shorter.
            result.Append(new ByteArrayView(data, offset, maxChars - 3).ToString());
            result.Append("...");
            return result.ToString();
        } // ToString(int)


        /// <summary>
        /// Return a String representation of this byte array.
        /// </summary>
        /// <returns> a String corresponding to this byte array</returns>
        public override string ToString()
        {
            // Decodes only the bytes inside the view, using the library's shared encoding.
            return SBUtil.Encoding.GetString(data, Offset, Length);
        } // ToString()

        private void CheckBounds(int off, int len)
        {
            if (off < 0)
            {
                throw new IllegalArgumentException("Illegal offset: " + off);
            }
            if (len < 0)
            {
                throw new IllegalArgumentException("Illegal length: " + len);
            }
            // Bounds are checked against this view's length, not the backing array. Offsets are
            // relative to the start of the view.
            if (off + len > Length)
            {
                throw new IndexOutOfRangeException(String.Format("Offset ({0}) and length ({1}) exceed current backing array length ({2})",
                                                   off, len, data.Length));
            }
        }// CheckBounds(long, long)

        /// <summary>
        /// No bounds check is made here. Callers pass regions that have already been checked or
        /// that come from the decoders.
        /// </summary>
        private ByteArrayView(byte[] bytes, int off, int len)
        {
            data = bytes;
            Offset = off;
            Length = len;
        }

	    private ByteArrayView(byte[] bytes)
	    {
	        data = bytes;
	        Offset = 0;
	        Length = bytes.Length;
	    }
    } //class ByteArrayView



    /// <summary>
    /// Function objects are returned as results from statements that evaluate a
    /// DraraNor function such as "filter lambda( x : integer ) : boolean { return x > 5; }"
    /// DraraNor functions are serializable and can be sent between the client and the DraraNor Event Flow Engine.
    /// </summary>
    public class Function : ICloneable
    {
        /// <summary>
        /// Constructs a function object out of its property components and field transformers, used when coercing a function.
        /// </summary>
        /// <param name="innerFunc">The inner function object, before transformation.</param>
        /// <param name="inFT">The transformer from input schema to lamba quasi-schema.</param>
        /// <param name="outFT">The transformer from lambda quasi-schema to output schema.</param>
        /// <param name="cdt">The new complete data type of the coerced object.</param>
        internal Function(Function innerFunc, string inFT, string outFT, CompleteDataType cdt)
        {
            // A coerced function wraps the inner function. It keeps the inner function's text and
            // environment, takes the new type, and keeps the old type in InnerCDT.
            CDT = cdt;
            IsCoerced = true;

            InputFieldTransformer = inFT;
            OutputFieldTransformer = outFT;

            if (innerFunc != null)
            {
                Name = innerFunc.Name;
                Body = innerFunc.Body;
                FunctionDefinition = innerFunc.FunctionDefinition;
                InnerCDT = innerFunc.CDT;
                Tuple env = innerFunc.Environment;
                if (env != null)
                {
                    // The environment is cloned, so changes to the source function's tuple do not
                    // reach this function.
                    Environment = (Tuple)env.Clone();
                }
            }
            else
            {
                // With no inner function, the name and body are empty and FunctionDefinition stays
                // null.
                Name = "";
                Body = "";
            }
            // Environment is never null after construction. An empty tuple stands in when none is
            // supplied.
            if (Environment == null)
            {
                Environment = new TupleRep();
            }
        }

        internal Function(string name, string functionDefinition, string body, Tuple env, CompleteDataType type)
        {
            Name = name;
            Body = body;
            FunctionDefinition = functionDefinition;
            if (env != null)
            {
                Environment = (Tuple)env.Clone();
            }
            else
            {
                Environment = new TupleRep();
            }
            CDT = type;
            IsCoerced = false;
            InputFieldTransformer = "";
            OutputFieldTransformer = "";
        }

        /// <summary>
        /// The function transformer for input fields, from the input schema to the lambda argument schema.<br/>
        /// The empty string if the function is not coerced.
        /// </summary>
        public string InputFieldTransformer { get; } = "";

        /// <summary>
        /// The function transformer for output fields, from the lambda result schema to the desired result schema.<br/>
        /// The empty string if the function is not coerced.
        /// </summary>
        public string OutputFieldTransformer { get; } = "";

        /// <summary>
        /// Copy constructor for functions.<br/>
        /// The environment is cloned; the other properties are copied by value or reference.
        /// </summary>
        /// <param name="func">The function to copy from.</param>
        public Function(Function func)
        {
            // The copy constructor does not copy IsCoerced, InnerCDT or the field transformers, so
            // a copy is always uncoerced.
            if (func != null)
            {
                Name = func.Name;
                Body = func.Body;
                FunctionDefinition = func.FunctionDefinition;
                CDT = func.CDT;
                Tuple env = func.Environment;
                if (env != null)
                {
                    Environment = (Tuple)env.Clone();
                }
            }
            else {
                Name = "";
                Body = "";
                FunctionDefinition = "";
            }
            if (Environment == null)
            {
                Environment = new TupleRep();
            }
        }

        /// <summary>
        /// Constructor for the client-side <code>Function</code> class.<br/>
        /// 
        /// In general, only the client library should call this constructor;
        /// the client is sent these objects from the server, usually as the result
        /// of submitting a statement that declares an inline function, such as<br/>
        ///  <code>filter lambda (a : integer) : boolean {return a > 1;}</code>
        /// </summary>
        /// <param name="name">The name of the function; may be null.</param>
        /// <param name="functionDefinition">The full definition of the function.</param>
        /// <param name="cdt">The CompleteDataType of this function.</param>
        public Function(string name, string functionDefinition, CompleteDataType cdt)
        {
            Name = name;
            // Functions built this way carry only the full definition. Body stays null, and Equals
            // then compares definitions alone.
            Body = null;
            FunctionDefinition = functionDefinition;
            CDT = cdt;
            IsCoerced = false;
            InputFieldTransformer = "";
            OutputFieldTransformer = "";
            Environment = new TupleRep();
        }

        /// <summary>
        /// The function's name; may be null
        /// </summary>
        public string Name { get; }

        /// <summary>
        /// The function's body (the part after "return")
        /// </summary>
        public string Body { get;  }

        /// <summary>
        /// The full function definition
        /// </summary>
        public string FunctionDefinition { get; }

        /// <summary>
        /// Return type, if any, of this function; may be null
        /// </summary>
        public CompleteDataType ReturnType => CDT.ReturnType;

        /// <summary>
        /// Schema of arguments to this function
        /// </summary>
        public Schema ArgumentSchema => CDT.ArgumentSchema;

        /// <summary>
        /// The closure of this function
        /// </summary>
        public Tuple Environment { get; }

        /// <summary>
        /// The full type and argument information of this function.
        /// </summary>
        public CompleteDataType CDT { get; }

        /// <summary>
        /// The type and argument information of this function before transformation. Will be null if function is not coerced.
        /// </summary>
        public CompleteDataType InnerCDT { get; }

        /// <summary>
        /// Whether this function object has undergone coercion.
        /// </summary>
        public bool IsCoerced { get; }

        /// <summary>
        /// Function equality, based on the property of the function objects.<br/>
        /// A coerced function is not considered equal to a non-coerced one; coerced functions must also have equal field transformers.
        /// </summary>
        /// <param name="obj">The object to compare with.</param>
        /// <returns>true if objects are equal</returns>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            Function other = (Function)obj;
            bool bodysEqual = Body == null ? other.Body == null : Body.Equals(other.Body);
            bool funcDefsEqual = FunctionDefinition == null ? other.FunctionDefinition == null : FunctionDefinition.Equals(other.FunctionDefinition);
            // When either body is null, only the definitions are compared. When both bodies are
            // present, they must match, and so must the definitions unless one of them is null.
            return Name == other.Name &&
                CDT.ArgumentSchema.Equals(other.CDT.ArgumentSchema) &&
               ((Body == null || other.Body == null) ?
                funcDefsEqual : ((bodysEqual && ((FunctionDefinition == null || other.FunctionDefinition == null) || funcDefsEqual)))) &&
                IsCoerced == other.IsCoerced &&
                        (!IsCoerced || (string.Equals(InputFieldTransformer, other.InputFieldTransformer) && string.Equals(OutputFieldTransformer, other.OutputFieldTransformer))) &&
                       (Environment == other.Environment || (Environment != null && Environment.Equals(other.Environment)));
        }

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            int result = 1;
            result = 31 * result + ((Name != null) ? Name.GetHashCode() : 0);
            result = 31 * result + ((Body != null) ? Body.GetHashCode() : 0);
            result = 31 * result + ((FunctionDefinition != null) ? FunctionDefinition.GetHashCode() : 0);
            result = 31 * result + ((Environment != null) ? Environment.GetHashCode() : 0);
            result = 31 * result + IsCoerced.GetHashCode();
            if (IsCoerced)
            {
                result = 31 * result + ((InputFieldTransformer != null) ? InputFieldTransformer.GetHashCode() : 0);
                result = 31 * result + ((OutputFieldTransformer != null) ? OutputFieldTransformer.GetHashCode() : 0);
            }
            return result;
        }

        /// <inheritdoc/>
        public override string ToString()
        {
            return string.Format("FUNCTION name: {0}, body: {1}, type: {2}, env {3}, coerced: {4}, innerType: {5}, inFT: {6}, outFT: {7}",
                Name, Body, CDT.ToString(), (Environment != null ? Environment.ToString() : "<null>"), IsCoerced ? true : false, (InnerCDT != null ? InnerCDT.ToString() : "<null>"), InputFieldTransformer, OutputFieldTransformer);
        }

        /// <summary>
        /// Returns a copy made with the copy constructor.
        /// </summary>
        /// <returns>The copied object.</returns>
        public virtual object Clone()
        {
            // Clone goes through the copy constructor, so the clone never carries coercion.
            return new Function(this);
        }

    } //class Function
    
    [ManualPort]
    internal static class ReadOnlyListUtil
    {
        /// <summary>
        /// Create a read-only list backed by the tuple's byte array data.
        /// </summary>
        /// <param name="cdt">type of the read-only list</param>
        /// <param name="data">the full byte array for the whole tuple</param>
        /// <param name="offset">the offset at which this list begins</param>
        /// <param name="order">the byte order</param>
        /// <returns>read-only list object</returns>
        public static IList<object> CreateReadOnlyList(CompleteDataType cdt, byte[] data, int offset, ByteOrder order)
        {
            // List layout: the word at offset is the list's size prefix, which the list-of-lists
            // decoder uses to skip this list. The element count is at offset+4, and one null-mask
            // bit per element starts at offset+8.
            int length = ByteOrder.GetInt(data, offset + 4);
            int nullMaskOffset = offset + 8;
            // Elements start after the null mask, rounded up to a word boundary. For example, a
            // list with 10 elements needs 10 mask bits, so its first element lies one rounded mask
            // length past offset+8.
            int firstElement = BitOps.RoundToWord(BitOps.BytesRequiredForBits(length)) + nullMaskOffset;

            // Dispatches on the element type. A list of lists recurses back here with the inner
            // element type.
            switch (cdt.DataType.EnumValue)
            {
                case DataType.EnumVal.INT:
                    return new ReadOnlyIntList(cdt, data, nullMaskOffset, firstElement, length, order);
                case DataType.EnumVal.DOUBLE:
                    return new ReadOnlyDoubleList(cdt, data, nullMaskOffset, firstElement, length, order);
                case DataType.EnumVal.STRING:
                    return new ReadOnlyStringList(cdt, data, nullMaskOffset, firstElement, length, order);
                case DataType.EnumVal.TIMESTAMP:
                    return new ReadOnlyTimestampList(cdt, data, nullMaskOffset, firstElement, length, order);
                case DataType.EnumVal.BOOL:
                    return new ReadOnlyBoolList(cdt, data, nullMaskOffset, firstElement, length, order);
                case DataType.EnumVal.LONG:
                    return new ReadOnlyLongList(cdt, data, nullMaskOffset, firstElement, length, order);
                case DataType.EnumVal.BLOB:
                    return new ReadOnlyBlobList(cdt, data, nullMaskOffset, firstElement, length, order);
                case DataType.EnumVal.TUPLE:
                    return new ReadOnlyTupleList(cdt, data, nullMaskOffset, firstElement, length, order);
                case DataType.EnumVal.LIST:
                    return new ReadOnlyListList(cdt, data, nullMaskOffset, firstElement, length, order);
                case DataType.EnumVal.FUNCTION:
                    return new ReadOnlyFunctionList(cdt, data, nullMaskOffset, firstElement, length, order);
                default:
                    // Any element type not listed above cannot be decoded and ends the whole
                    // decode.
                    throw new IllegalArgumentException("DataType " + cdt.DataType + " is not supported");
            }
        }
    }


    abstract internal class ReadOnlyList<T> : IList<Object>, ICloneable
    {
        protected byte[] data;
        protected int numElements;
        protected int nullMaskOffset;
        protected int firstElementOffset;
        protected CompleteDataType cdt;
        protected T[] elements;

        public abstract Object Clone();

        public Object this[int index] {
            get {
                // A set mask bit means the element is present. A clear bit reads as null, whatever
                // default value sits in the elements array.
                return (BitOps.TestBit(data, nullMaskOffset, index)) ? elements[index] : null;
            }
            set {
                // Writes through the indexer are rejected, like every other mutator here.
                throw new NotSupportedException("Lists of read-only tuples are also read-only");
            }
        }

        public virtual int IndexOf(Object item)
        {
            for (int i = 0; i < numElements; i++)
            {
                // Uses object.Equals, so a null item matches the first null slot.
                if (Equals(this[i], item))
                {
                    return i;
                }
            }
            return -1;
        }

        public void Insert(int index, Object item)
        {
            throw new NotSupportedException("Lists of read-only tuples are also read-only");
        }

        public void RemoveAt(int index)
        {
            throw new NotSupportedException("Lists of read-only tuples are also read-only");
        }

        public int Count => numElements;

        public bool IsReadOnly => true;


        public void Add(Object item)
        {
            throw new NotSupportedException("Lists of read-only tuples are also read-only");
        }

        public void Clear()
        {
            throw new NotSupportedException("Lists of read-only tuples are also read-only");
        }

        public bool Remove(Object item)
        {
            throw new NotSupportedException("Lists of read-only tuples are also read-only");
        }

        public virtual void CopyTo(Object[] array, int arrayIndex)
        {
            // Checks the remaining room from arrayIndex before writing anything, so a failed call
            // leaves the target array unchanged.
            if ((array.Length - arrayIndex) < numElements)
            {
                throw new ArgumentException(String.Format("Target array is too small ({0} elements) " + "to contain current array ({1} element).",
                                            array.Length - arrayIndex, numElements));
            }
            for (int i = 0; i < numElements; i++)
            {
                array[arrayIndex + i] = this[i];
            }
        }

        public bool Contains(Object item)
        {
            return IndexOf(item) != -1;
        }

        public virtual IEnumerator<Object> GetEnumerator()
        {
            return new ReadOnlyListEnumerator(this);
        }
        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Deep copy: the type, the whole backing byte array, and the decoded elements via
        /// eltClone. Subclasses override eltClone when their elements are reference objects.
        /// </summary>
        protected ReadOnlyList(ReadOnlyList<T> rhs)
        {
            cdt = (CompleteDataType)rhs.cdt.Clone();
            data = (byte[])rhs.data.Clone();
            nullMaskOffset = rhs.nullMaskOffset;
            firstElementOffset = rhs.firstElementOffset;
            numElements = rhs.numElements;
            elements = rhs.eltClone();
        }

        protected virtual T[] eltClone()
        {
            // A shallow array copy. It is enough only for value-type elements such as int, long,
            // double and bool.
            return (T[])elements.Clone();
        }

        private void InitializeElements(ByteOrder order)
        {
            int offset = firstElementOffset;
            for (int i = 0; i < numElements; i++)
            {
                // Only present elements occupy space in the data, so the read offset advances only
                // for set bits. Null slots keep the default value of T.
                if (BitOps.TestBit(data, nullMaskOffset, i))
                {
                    // Each decoder reads one element at offset and moves offset past it. The next
                    // element is read from wherever this one ended.
                    elements[i] = InitializeElement(ref offset, order);
                }
            }
        }

        protected abstract T InitializeElement(ref int offset, ByteOrder order);

        /// <summary>
        /// All elements are decoded eagerly here. Any decode error surfaces at construction, not on
        /// first access.
        /// </summary>
        protected ReadOnlyList(CompleteDataType dt, byte[] bytes, int nullMaskOff,
                                    int firstElem, int numElems, ByteOrder order)
        {
            data = bytes;
            nullMaskOffset = nullMaskOff;
            firstElementOffset = firstElem;
            numElements = numElems;
            cdt = dt;
            elements = new T[numElems];
            InitializeElements(order);
        }

        protected class ReadOnlyListEnumerator : IEnumerator<Object>
        {
            private int position;
            private int count;
            private ReadOnlyList<T> list;
            /// <summary>
            /// Reads through the list indexer, so null slots come back as null.
            /// </summary>
            public virtual Object Current => list[position];

            public Object CurrentBase => Current;

            public virtual bool MoveNext()
            {
                // count is taken when the enumerator is created; position starts at -1, so the
                // first MoveNext lands on index 0.
                return (++position < count);
            }
            public virtual void Reset()
            {
                position = -1;
            }

            public void Dispose()
            {}

            internal ReadOnlyListEnumerator(ReadOnlyList<T> lst)
            {
                list = lst;
                position = -1;
                count = lst.Count;
            }
        }
    }

    /// <summary>
    /// This class creates a read-only list of blob (byte array wrapper) type data.
    /// </summary>
    [ManualPort]
    internal class ReadOnlyBlobList : ReadOnlyList<ByteArrayView>
    {
        public ReadOnlyBlobList(CompleteDataType cdt, byte[] data, int nullMaskOff, 
                                int firstElem, int numElems, ByteOrder order)
            : base( cdt, data, nullMaskOff, firstElem,  numElems, order) { }

        private ReadOnlyBlobList(ReadOnlyBlobList list)
            : base(list)
        {}

        public override object Clone()
        {
            return new ReadOnlyBlobList(this);
        }

        protected override ByteArrayView[] eltClone()
        {
            ByteArrayView[] result = new ByteArrayView[elements.Length];
            for (int i = 0; i < elements.Length; i++)
            {
                // Clone copies the entire backing array for every blob, not only that blob's
                // region.
                result[i] = elements[i] == null ? null : (ByteArrayView)elements[i].Clone();
            }
            return result;
        }

        protected override ByteArrayView InitializeElement(ref int offset, ByteOrder order)
        {
            // Each blob is a 4-byte length followed by its bytes, with the whole entry padded to a
            // word boundary.
            int length = ByteOrder.GetInt(data, offset);
            // The view shares the tuple's byte array and does not copy it. Anything that changes
            // that array changes the blob too.
            ByteArrayView arrayView = ByteArrayView.MakeView(data, offset + 4, length);
            offset = offset + BitOps.RoundToWord(length + 4);
            return arrayView;
        }
    }

    /// <summary>
    /// This class creates a read-only bool list from the given data blob.
    /// </summary>
    [ManualPort]
    internal class ReadOnlyBoolList : ReadOnlyList<bool>
    {
        public ReadOnlyBoolList(CompleteDataType cdt, byte[] data, int nullMaskOff,
                                int firstElem, int numElems, ByteOrder order)
            :base(cdt, data, nullMaskOff, firstElem,  numElems, order) {}

        protected ReadOnlyBoolList(ReadOnlyBoolList rhs) : base(rhs)
        { }

        public override object Clone()
        {
            return new ReadOnlyBoolList(this);
        }

        protected override bool InitializeElement(ref int offset, ByteOrder order)
        {
            // Booleans are stored as an int; any nonzero value reads as true.
            bool result = ByteOrder.GetInt(data, offset) != 0;
            // The step is the fixed size of the element type, so these elements need no length
            // prefix.
            offset = offset + cdt.DataType.GetSize();
            return result;
        }
    }

    /// <summary>
    /// This class creates a read-only int list from the given data blob.
    /// </summary>
    [ManualPort]
    internal class ReadOnlyIntList : ReadOnlyList<int>
    {
        public ReadOnlyIntList(CompleteDataType cdt, byte[] data, int nullMaskOff,
                                int firstElem, int numElems, ByteOrder order)
            :base(cdt, data, nullMaskOff, firstElem,  numElems, order) {}

        protected ReadOnlyIntList(ReadOnlyIntList rhs) : base(rhs)
        {}

        public override object Clone()
        {
            return new ReadOnlyIntList(this);
        }


        protected override int InitializeElement(ref int offset, ByteOrder order)
        {
            int result = ByteOrder.GetInt(data, offset);
            offset = offset + cdt.DataType.GetSize();
            return result;
        }

    }

    /// <summary>
    /// This class creates a read-only long list from the given data blob.
    /// </summary>
    [ManualPort]
    internal class ReadOnlyLongList : ReadOnlyList<long>
    {
        public ReadOnlyLongList(CompleteDataType cdt, byte[] data, int nullMaskOff,
                                int firstElem, int numElems, ByteOrder order)
            : base(cdt, data, nullMaskOff, firstElem, numElems, order) { }

        protected ReadOnlyLongList(ReadOnlyLongList rhs) : base(rhs)
        {}

        public override object Clone()
        {
            return new ReadOnlyLongList(this);
        }

        protected override long InitializeElement(ref int offset, ByteOrder order)
        {
            long result = ByteOrder.GetLong(data, offset);
            offset = offset + cdt.DataType.GetSize();
            return result;
        }

    }

    /// <summary>
    /// This class creates a read-only double list from the given data blob.
    /// </summary>
    [ManualPort]
    internal class ReadOnlyDoubleList : ReadOnlyList<double>
    {
        public ReadOnlyDoubleList(CompleteDataType cdt, byte[] data, int nullMaskOff,
                                    int firstElem, int numElems, ByteOrder order)
            :base(cdt, data, nullMaskOff, firstElem,  numElems, order) {}

        protected ReadOnlyDoubleList(ReadOnlyDoubleList rhs) : base(rhs)
        {}
        public override object Clone()
        {
            return new ReadOnlyDoubleList(this);
        }

        protected override double InitializeElement(ref int offset, ByteOrder order)
        {
            double result = ByteOrder.GetDouble(data, offset);
            offset = offset + cdt.DataType.GetSize();
            return result;
        }

    }


    /// <summary>
    /// Creates a read-only timestamp list from the given data blob.
    /// </summary>
    [ManualPort]
    internal class ReadOnlyTimestampList : ReadOnlyList<Timestamp>
    {
        public ReadOnlyTimestampList(CompleteDataType cdt, byte[] data, int nullMaskOff,
                                    int firstElem, int numElems, ByteOrder order)
            : base(cdt, data, nullMaskOff, firstElem, numElems, order) { }

        private ReadOnlyTimestampList(ReadOnlyTimestampList list)
            : base(list)
        { }

        public override object Clone()
        {
            return new ReadOnlyTimestampList(this);
        }

        protected override Timestamp[] eltClone()
        {
            var result = new Timestamp[elements.Length];
            for (var i = 0; i < elements.Length; i++)
            {
                result[i] = elements[i] == null ? null : (Timestamp)elements[i].Clone();
            }
            return result;
        }

        protected override Timestamp InitializeElement(ref int offset, ByteOrder order)
        {
            // Each timestamp element is one packed long of a fixed size.
            long longvalue = ByteOrder.GetLong(data, offset);
            offset = offset + cdt.DataType.GetSize();

            // The server packs a timestamp into one long. The low bit is the kind (INTERVAL is 1,
            // TIMESTAMP is 0) and the remaining bits are milliseconds. For example, a packed value
            // of 2001 gives an interval of 1000 ms, and 2000 gives a point 1000 ms after the
            // epoch. The right shift is arithmetic on a long, so negative millisecond values keep
            // their sign.
            return Timestamp.Msecs(longvalue & Timestamp.INTERVAL, longvalue >> 1);
        }

    }

    /// <summary>
    /// This class creates a read-only string list from the given data blob.
    /// </summary>
    [ManualPort]
    internal class ReadOnlyStringList : ReadOnlyList<String>
    {
        public ReadOnlyStringList(CompleteDataType cdt, byte[] data, int nullMaskOff,
                                int firstElem, int numElems, ByteOrder order)
            : base(cdt, data, nullMaskOff, firstElem, numElems, order)
        { }

        private ReadOnlyStringList(ReadOnlyStringList list)
            : base(list)
        { }

        public override object Clone()
        {
            return new ReadOnlyStringList(this);
        }


        protected override string InitializeElement(ref int offset, ByteOrder order)
        {
            // A string is a 4-byte byte count, the encoded bytes, and padding to a word boundary.
            // The count is in bytes, not characters.
            int length = ByteOrder.GetInt(data, offset);
            string result = SBUtil.Encoding.GetString(data, offset + 4, length);
            offset = offset + BitOps.RoundToWord(length + 4);
            return result;
        }

    }

    /// <summary>
    /// This class creates a read-only list of tuples from the given data blob.
    /// </summary>
    [ManualPort]
    internal class ReadOnlyTupleList : ReadOnlyList<Tuple>
    {
        public ReadOnlyTupleList(CompleteDataType cdt, byte[] data, int nullMaskOff,
                                    int firstElem, int numElems, ByteOrder order)
            :base(cdt, data, nullMaskOff, firstElem,  numElems, order) {}

        private ReadOnlyTupleList(ReadOnlyTupleList list)
            :base( list)
        {}

        public override object Clone()
        {
            return new ReadOnlyTupleList(this);
        }

        protected override Tuple[] eltClone()
        {
            Tuple[] result = new Tuple[elements.Length];
            for (int i = 0; i < elements.Length; i++)
			{
                result[i] = elements[i] == null ? null : (Tuple)elements[i].Clone();
			}
            return result;
        }

        protected override Tuple InitializeElement(ref int offset, ByteOrder order)
        {
            // A nested tuple is a 4-byte length followed by the tuple data. The step is length+4
            // with no word rounding, unlike strings and blobs.
            int length = ByteOrder.GetInt(data, offset);
            // The tuple is built over the same byte array, starting after the length prefix.
            Tuple result = (ReadOnlyTupleRep)(cdt.Schema.CreateReadOnlyTuple(data, offset + 4, order));
            offset = offset + (length + 4);
            return result;
        }
    }

    /// <summary>
    /// This class creates a read-only list of lists from the given data blob.
    /// </summary>
    [ManualPort]
    internal class ReadOnlyListList : ReadOnlyList<IList<Object>>
    {
        public ReadOnlyListList(CompleteDataType cdt, byte[] data, int nullMaskOff,
                                    int firstElem, int numElems, ByteOrder order)
            : base(cdt, data, nullMaskOff, firstElem, numElems, order)
        { }

        private ReadOnlyListList(ReadOnlyListList list)
            : base(list)
        { }

        public override object Clone()
        {
            return new ReadOnlyListList(this);
        }

        protected override IList<Object>[] eltClone()
        {
            var result = new IList<Object>[elements.Length];
            for (var i = 0; i < elements.Length; i++)
            {
                // Each nested list is cloned through ICloneable, which every list built by
                // CreateReadOnlyList implements.
                result[i] = elements[i] == null ? null : (IList<Object>) ((ICloneable) elements[i]).Clone();
            }

            return result;
        }

        protected override IList<Object> InitializeElement(ref int offset, ByteOrder order)
        {
            int length = ByteOrder.GetInt(data, offset);
            // The nested list is given the offset of its own length prefix. CreateReadOnlyList
            // reads the element count at offset+4, so that prefix must stay in place.
            IList<Object> result = ReadOnlyListUtil.CreateReadOnlyList(cdt.ElementType, data, offset, order);
            // Skips the prefix and the nested list body together, without word rounding.
            offset = offset + (length + 4);
            return result;
        }
    }

    /// <summary>
    /// This class creates a read-only list of functions from the given data blob.
    /// </summary>
    [ManualPort]
    internal class ReadOnlyFunctionList : ReadOnlyList<Function>
    {
        public ReadOnlyFunctionList(CompleteDataType cdt, byte[] data, int nullMaskOff,
                                    int firstElem, int numElems, ByteOrder order)
            :base(cdt, data, nullMaskOff, firstElem,  numElems, order) {}

        private ReadOnlyFunctionList(ReadOnlyFunctionList list)
            :base( list)
        {}

        public override object Clone()
        {
            return new ReadOnlyFunctionList(this);
        }

        protected override Function InitializeElement(ref int offset, ByteOrder order)
        {
            int length = ByteOrder.GetInt(data, offset);
            // A function is stored as a length-prefixed JSON string and padded to a word boundary,
            // like a plain string.
            string funcString = SBUtil.Encoding.GetString(data, offset + 4, length);
            Function result = JSONUtil.JSONStringToFunction(cdt, funcString);
            offset = offset + BitOps.RoundToWord(length + 4);
            return result;
        }

    }


    /// <summary>
    /// This class represents a timestamp. A timestamp is either a point in time, held as milliseconds
    /// since 1970-01-01 00:00:00 UTC, or an interval, held as a duration in milliseconds.
    /// </summary>
    [ManualPort]
    [Serializable()]
    public class Timestamp : ICloneable, System.Runtime.Serialization.ISerializable, IDisposable, IComparable
    {
        /// <summary>Value indicating that this timestamp object represents an interval.</summary>
        public static long INTERVAL = 1;

        /// <summary>Value indicating that this timestamp object represents a date or time.</summary>
        public static long TIMESTAMP = 0;

        /// <summary>
        /// Milliseconds from 0001-01-01 to 1970-01-01. It must stay equal to the tick constant
        /// below divided by 10000, or the conversions in the two directions will not agree.
        /// </summary>
        private const long MSECS_FROM_YEAR_0_TO_1970 = 62135596800000;
        private const long TICKS_FROM_YEAR_0_TO_1970 = 621355968000000000;

        private struct sbTimestampImpl 
        {
            public int type;
            public ulong value;
            public sbTimestampImpl(ulong combined)
            {
                // Splits the packed form the same way the list decoder does: bit 0 is the kind and
                // the rest is milliseconds. The shift here is on a ulong, so it fills the top bit
                // with zero.
                type = (int) (combined & 0x01);
                value = combined >> 1;
            }

	        public sbTimestampImpl(long type, long ms)
            {
                this.type = (int)type;
                value = (ulong) ms;
            }

            public ulong ToLong()
            {
                // Inverse of the packing constructor: milliseconds shifted left by one with the
                // kind in bit 0. For example, an interval of 1000 ms packs to 2001. The highest
                // bit of the value is lost by the shift.
                return (((ulong)type) & 0x01) + (value << 1);
            }
        }

        sbTimestampImpl impl;

        //***************************************************************************
        //
        //                   SERIALIZE TO SERVER & SERIALIZE FROM SERVER
        //
        //***************************************************************************

        /// <summary>
        /// Deserializes a Timestamp object
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected Timestamp(SerializationInfo info, ValueType context)
        {
            impl = new sbTimestampImpl();
            // Maps the stored boolean back to the kind code: true becomes 1 (INTERVAL) and false
            // becomes 0 (TIMESTAMP).
            impl.type = info.GetBoolean("interval")? (int)Timestamp.INTERVAL : (int)Timestamp.TIMESTAMP;
            impl.value = info.GetUInt64("ts");
        }

        /// <summary>
        /// Deserializes a Timestamp object
        /// </summary>
        /// <param name="info"></param>
        /// <param name="context"></param>
        protected Timestamp(SerializationInfo info, StreamingContext context)
            : this(info, (ValueType)context)
        {
        }

        //***************************************************************************
        //
        //                   CONSTRUCTORS
        //
        //***************************************************************************
        
        /// <summary>
        /// Constructs a timestamp as an interval from the supplied <c>TimeSpan</c>.
        /// </summary>
        /// <param name="timespan">Interval value.</param>
        public Timestamp(TimeSpan timespan)
        {
            // A TimeSpan tick is 100 ns, so dividing by 10000 gives milliseconds, truncated toward
            // zero. For example, 1.9999 ms becomes 1.
            impl = new sbTimestampImpl(1L, timespan.Ticks / 10000);
        }

        /// <summary>
        /// Constructs a timestamp as a date and time from the supplied <c>DateTime</c>.
        /// </summary>
        /// <param name="datetime">Date and time value.</param>
        public Timestamp(DateTime datetime)
        {
            // DateTime ticks are 100 ns units counted from 0001-01-01, so dividing by 10000 gives
            // milliseconds on that scale. Subtracting the constant moves the origin to 1970-01-01
            // UTC. For example, 1970-01-01 00:00:00 UTC has 621355968000000000 ticks, giving
            // 62135596800000 ms and then 0. The integer division drops any sub-millisecond part.
            impl = new sbTimestampImpl(0L, datetime.ToUniversalTime().Ticks / 10000 - MSECS_FROM_YEAR_0_TO_1970);
        }

        /// <summary>
        /// Constructs a default timestamp as a date and time (not an interval).
        /// </summary>
        public Timestamp()
        {
           // The default struct has kind 0 and value 0, so this is the point 1970-01-01 00:00:00
           // UTC.
           impl = new sbTimestampImpl();
        }

        private Timestamp(sbTimestampImpl sbTimestampImpl)
        {
            impl = sbTimestampImpl;
        }
        
        /// <summary>
        /// Get a timestamp showing the current time.
        /// </summary>
        /// <returns>The current timestamp value.</returns>
        public static Timestamp Now()
        {
            // Takes local time. The DateTime constructor converts it to UTC before storing.
            return new Timestamp(DateTime.Now);
        }


        //***************************************************************************
        //
        //                   ACCESSORS
        //
        //***************************************************************************

        /// <summary>
        /// Indicates whether this timestamp is being used as an interval.
        /// </summary>
        /// <returns><c>true</c> if this timestamp is being used as an interval; <c>false</c>, otherwise.</returns>
        public bool IsInterval()
        {
            // INTERVAL is a public mutable static. This check and the packing constructors assume
            // it keeps the value 1.
            return impl.type == INTERVAL;
        }

        /// <summary>
        /// The type of timestamp: whether it is a date/time (value 0) or an interval (value 1) type.
        /// </summary>
        public long TimestampType => impl.type;


        public long GetTimestampType()
        {
            return TimestampType;
        }

        /// <summary>
        /// Calculates a timestamp value.
        /// </summary>
        /// <param name="type">Type of timestamp to calculate (either <c>Timestamp.TIMESTAMP</c> or <c>Timestamp.INTERVAL</c>).</param>
        /// <param name="ms">Milliseconds value of the timestamp.</param>
        /// <returns>The calculated timestamp.</returns>
        public static Timestamp Msecs(long type,double ms)
        {
            // Rounds half away from zero before truncating: 1.5 becomes 2, -1.5 becomes -2 and 0.4
            // becomes 0. Values outside the long range do not convert to a meaningful millisecond
            // count.
            return Msecs(type, (long)((ms > 0 ? ms + 0.5 : ms - 0.5)));
        }
        
        /// <summary>
        /// Calculates a timestamp value.
        /// </summary>
        /// <param name="type">Type of timestamp to calculate (either <c>Timestamp.TIMESTAMP</c> or <c>Timestamp.INTERVAL</c>).</param>
        /// <param name="ms">Milliseconds value of the timestamp.</param>
        /// <returns>The calculated timestamp.</returns>
        public static Timestamp Msecs(long type, long ms)
        {
            return new Timestamp(new sbTimestampImpl(type, ms));
        }

        /// <summary>
        /// Calculates a timestamp value.
        /// </summary>
        /// <param name="type">Type of timestamp to calculate (either <c>Timestamp.TIMESTAMP</c> or <c>Timestamp.INTERVAL</c>).</param>
        /// <param name="secs">Seconds value of the timestamp.</param>
        /// <returns>The calculated timestamp.</returns>
        public static Timestamp Secs(long type, double secs)
        {
            return Msecs(type, secs * 1000.0);
        }

        /// <summary>
        /// Calculates a timestamp value.
        /// </summary>
        /// <param name="type">Type of timestamp to calculate (either <c>Timestamp.TIMESTAMP</c> or <c>Timestamp.INTERVAL</c>).</param>
        /// <param name="secs">Seconds value of the timestamp.</param>
        /// <returns>The calculated timestamp.</returns>
        public static Timestamp Secs(long type, long secs)
        {
            // The multiplication is unchecked, so a value beyond about 9.2e15 seconds wraps
            // silently.
            return Msecs(type, secs * 1000L);
        }

        /// <summary>
        /// Returns the milliseconds value of this timestamp.
        /// </summary>
        /// <returns>Millseconds.</returns>
        public long ToMsecs()
        {
            return (long)impl.value;
        }
        

        /// <summary>
        /// Returns the seconds value of this timestamp.
        /// </summary>
        /// <returns>Seconds.</returns>
        public long ToSecs()
        {
            // Integer division drops the remainder: 1999 ms gives 1 second.
            return ToMsecs() / 1000;
        }
        
        /// <summary>
        /// Convert a timestamp object into a <c>DateTimeOffset</c> object in UTC.
        /// </summary>
        /// <returns>Timestamp as <c>DateTimeOffset</c>.</returns>
        public DateTimeOffset ToUTCDateTimeOffset()
        {
            // Reverses the conversion in the DateTime constructor: 0 ms becomes 621355968000000000
            // ticks, which is 1970-01-01 UTC. This is applied whatever the kind, so an interval is
            // read as an offset from the epoch.
            return new DateTimeOffset((long)(ToMsecs() * 10000 + TICKS_FROM_YEAR_0_TO_1970), TimeSpan.Zero);
        }


        /// <summary>
        /// Convert a timestamp object into a <c>DateTime</c> object in local time.
        /// Return the converted <c>DateTime</c> object.
        /// </summary>
        /// <returns></returns>
        public DateTime ToLocalDateTime()
        {
            return ToUTCDateTimeOffset().LocalDateTime;
        }

        /// <summary>
        /// Convert a timestamp to a <c>TimeSpan</c> object.
        /// Return the converted <c>TimeSpan</c> object.
        /// </summary>
        /// <returns>Timestamp as <c>TimeSpan</c>.</returns>
        public TimeSpan ToTimeSpan()
        {
            // The stored milliseconds are used directly as the span, with no epoch offset,
            // whatever the kind.
            return new TimeSpan(ToMsecs() * 10000);
        }

        /// <summary>
        /// Return a <c>SqlDateTime</c> associated with this timestamp.
        /// </summary>
        /// <returns>Timestamp as <c>SqlDateTime</c>.</returns>
        public ValueType ToSqlDateTime()
        {
            // SqlDateTime has a narrower range than DateTimeOffset, so values outside that range
            // throw when converted.
            return new SqlDateTime(ToUTCDateTimeOffset().UtcDateTime);
        }

        /// <summary>
        /// Returns a <c>Timestamp</c> from a formatted <c>string</c>.
        /// </summary>
        /// <param name="sDateString">A string representing a timestamp.</param>
        /// <returns>A <c>Timestamp</c> object.</returns>
        public static Timestamp FromString(string sDateString)
        {
            try
            {
                //Try to convert from string taken to be in seconds
                double ds = double.Parse(sDateString);
                // Any string that parses as a number is taken as seconds and always gives an
                // interval, never a point in time. For example, "2.5" becomes an interval of 2500
                // ms. double.Parse uses the current culture, so the decimal separator depends on
                // the machine.
                return Msecs(INTERVAL, ds * 1000);

            }
            catch (Exception)
            {
                
            }

            try
            {
                DateTime dt = parseDate(sDateString);
                return new Timestamp(dt);
            }
            catch (FormatException)
            {
                throw new TimestampException("Unexpected date / time string was encountered("+ sDateString + ")." +
                    "Expected format is YYYY-MM-DD HH:MM:SS,");
            }
        }

        /// <summary>
        /// ParseExact accepts the first format that matches. "F" digits are optional, so fractional
        /// seconds may be left out or shortened. Seconds are required in all forms except "H:mm"
        /// and the date-only form.
        /// </summary>
        private static readonly string[] variants = new string[] {
            "yyyy-M-d H:mm:ss.FFFFFFK",
            "yyyy-M-d H:mm:ss.FFFFFFzz",
            "yyyy-M-d H:mm:ss.FFFFFFz",
            "yyyy-M-d H:mm:ss.FFFFFF",
            "yyyy-M-d H:mm:ssK",
            "yyyy-M-d H:mm:sszz",
            "yyyy-M-d H:mm:ss",
            "yyyy-M-d H:mm",
            "yyyy-M-d"};

        private static DateTime parseDate(string str)
        {
            // Strings without an offset are read as local time. Strings with an offset are
            // converted to local time, and the DateTime constructor then takes the result to UTC.
            DateTimeStyles dateStyle = DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeLocal;
            DateTime dt = DateTime.ParseExact(str, variants, CultureInfo.InvariantCulture, dateStyle);
            return dt;
        }


        /// <summary>Expresses a timestamp in a string format. ToString() is equivalent to ToString(true).</summary>
        /// <param name="bDisplayTimezone"> indicates whether to include timezone information in a string timestamp</param>
        /// <returns>string format of the timestamp value</returns>
        public virtual string ToString(bool bDisplayTimezone)
        {
            if (IsInterval())
            {
                // Intervals print as seconds with three decimals: 2500 ms gives "2.500". The
                // decimal separator comes from the current culture.
                return (ToMsecs() / 1000.0).ToString("F3");
            }
            else
            {
                if (bDisplayTimezone)
                {
                    var s = ToLocalDateTime().ToString("yyyy-MM-dd HH:mm:ss.fffzzz");
                    // Removes the colon from the offset that "zzz" produces. For example,
                    // "2024-01-02 03:04:05.678+05:30" becomes "...+0530". This relies on the
                    // offset being the last six characters.
                    return s.Substring(0, s.Length - 3) + s.Substring(s.Length - 2);
                }
                else
                {
                    return ToLocalDateTime().ToString("yyyy-MM-dd HH:mm:ss.fff");
                }
            }
        }
        /// <summary>Expresses a timestamp in a string format.</summary>
        /// <returns>string format of the timestamp value</returns>
        public override string ToString()
        {
            return ToString(true);
        }

        /// <summary>Compare this object with another object of the same type (Timestamp).
        /// throws ArgumentException if obj is not a Timestamp.</summary>
        /// <param name="obj"></param>
        /// <returns>
        /// Returns:<br/>
        /// zero                if this.Timestamp == obj.Timestamp<br/>
        /// a positive number   if this.Timestamp > obj.Timestamp<br/>
        /// a negative number   if this.Timestamp &lt; obj.Timestamp<br/>
        /// </returns>
        public virtual int CompareTo(object obj)
        {
            // The match is on the exact type, so a subclass instance is rejected with
            // ArgumentException. A null argument throws NullReferenceException here.
            if (obj.GetType() == typeof(Timestamp))
            {
                Timestamp tsobj = obj as Timestamp;
                // Only milliseconds are compared. An interval and a point in time with the same
                // value compare as equal.
                long l1 = this.ToMsecs();
                long l2 = tsobj.ToMsecs();
                if (l1 != l2)
                {
                    if (l1 >= l2)
                        return 1;
                    else
                        return -1;
                }
                return 0;
            }
			
            throw new System.ArgumentException("Object is not a Timestamp");
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            if (!obj.GetType().Equals(GetType()))
            {
                return false;
            }
            // The kind is ignored, in line with CompareTo and GetHashCode. An interval of 0 ms
            // equals the epoch timestamp.
            return ToMsecs() == ((Timestamp)obj).ToMsecs();
        }

        public override int GetHashCode()
        {
            // Hashes only the milliseconds, so it agrees with Equals, which also ignores the kind.
            return ToMsecs().GetHashCode();
        }


        public virtual object Clone()
        {
            // Copies both the kind and the value. The impl struct is a value type, so the clone
            // shares no state with this instance.
            return new Timestamp(new sbTimestampImpl()
            {
                type = this.impl.type,
                value = this.impl.value
            });
        }


        /// <summary>
        /// Serializes this Timestamp into the two fields "ts" and "interval".
        /// </summary>
        /// <param name="info"></param>
        /// <param name="ctx"></param>
        public virtual void GetObjectData(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext ctx)
        {
            // Writes the same "ts" and "interval" names that the deserializing constructor reads.
            // Renaming either one breaks round trips.
            info.AddValue("ts", (ulong)ToMsecs());
            info.AddValue("interval", IsInterval());
        }


        //***************************************************************************
        //
        //                   DISPOSER
        //
        //***************************************************************************

        public virtual void Dispose()
        {}


    } //class Timestamp

}
