/*
 * Wraps native data structures for a data layer. A reference-counted holder shares one DataCache
 * among its clones, ListComparer builds a native custom-order comparer from a list of values,
 * MinAndMax carries either a range or an error, and NaturalStringComparer builds a culture-aware
 * natural string comparer. Both comparers hand a CxxComparer to the DataComparer base when
 * constructed. On deserialization they keep the saved state in non-serialized fields until the
 * base calls CreateComparerOnDeserialization. ListComparer hashes and serializes by reading its
 * items back out of the native comparer, not from managed copies.
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using Elteno.Dxp.Data.Cxx;
using Elteno.Dxp.Framework.DocumentModel;
using Elteno.Dxp.Framework;
using Elteno.Dxp.Internal;
using Elteno.Dxp.Internal.Utilities;
using Elteno.Dxp.Framework.Persistence;
using System.Collections;
using Elteno.Dxp.Data.Hub;




namespace Elteno.Dxp.Data.Collections
{
    /// <summary>
    /// Shares one DataCache among all holders: Clone hands out the same instance with one more
    /// reference and Dispose releases one, so the cache is disposed only when the count returns to
    /// zero.
    /// </summary>
    [Immutable]
	internal sealed class ImmutableObjectCache<TKey, TValue>: IDisposableRuntimePropertyValue, IHoldsReferenceCountedObject
	{
        private DataCache<TKey, TValue> cache;
        /// <summary>
        /// Starts at 1 for the creator; each Clone adds one and each Dispose removes one, both
        /// under a lock on this instance.
        /// </summary>
        private int numberOfReferences;
        public ImmutableObjectCache(bool disposePayloadOnRemoval = false)
        {
            this.cache = new DataCache<TKey, TValue>(true, disposePayloadOnRemoval);
            numberOfReferences = 1;
        }
		
        /// <summary>
        /// Returns null once the last reference has been disposed, so callers must not read it
        /// after their own Dispose.
        /// </summary>
        public DataCache<TKey,TValue> ObjectCache {
            get {
                return cache;
            }
        }
		
		/// <summary>
		/// Copies nothing: it returns this same object, so every clone sees the same cache and each
		/// clone must be disposed once.
		/// </summary>
		public object Clone()
		{
            lock(this)
            {
                this.numberOfReferences++;
                return this;
            }
		}

        public void Dispose()
        {
            lock(this)
            {
                numberOfReferences--;
                // Only the call that brings the count to zero disposes the cache; with the creator
                // plus two clones, the third Dispose does it.
                if(numberOfReferences==0)
                {
                    cache.Dispose();
                    cache = null;
                }
            }
        }
	}
}

namespace Elteno.Dxp.Data.Collections
{
    /// <summary>
    /// Orders values of one data type by their position in a given list, using a native
    /// custom-order comparer; the list is read back from that comparer when hashing or serializing.
    /// </summary>
    [PersistenceVersion(11, 10)]
    [Serializable]
    internal class ListComparer<T> : DataComparer<T>
    {
        /// <summary>
        /// Passed to the native comparer with the values; true only through
        /// CreateOperatorDefinedComparer, which also supplies an empty list.
        /// </summary>
        private readonly bool isOperatorDefined;

        /// <summary>
        /// Hold the arrays read by the serialization constructor until
        /// CreateComparerOnDeserialization passes them to the native factory and clears them.
        /// </summary>
        [NonSerialized]
        private T[] deserializedValues;
        [NonSerialized]
        private int[] deserializedIndexes;

        public ListComparer(IList<T> orderedValues, DataType dataType)
            : this(orderedValues, dataType, false)
        {
        }

        private ListComparer(IList<T> orderedValues, DataType dataType, bool isOperatorDefined)
            : base(Create(dataType, orderedValues, isOperatorDefined), dataType)
        {
            this.isOperatorDefined = isOperatorDefined;
        }

        /// <summary>
        /// Drops repeated values, keeping the first occurrence, then gives each remaining value its
        /// position as index; the list [b, a, b, c] becomes values [b, a, c] with indices [0, 1,
        /// 2]. The data type's visitor picks the native factory for the element type.
        /// </summary>
        private static CxxComparer Create(DataType dataType, IList<T> orderedValues, bool isOperatorDefined)
        {
            List<T> originalValues = new List<T>(orderedValues.Count);
            HashSet<T> alreadyAddedItems = new HashSet<T>();
            // The HashSet uses T's default equality, so values equal by Equals count as
            // duplicates.
            foreach (T item in orderedValues)
            {
                if (!alreadyAddedItems.Contains(item))
                {
                    originalValues.Add(item);
                    alreadyAddedItems.Add(item);
                }
            }

            T[] values = new T[originalValues.Count];
            originalValues.CopyTo(values);
            int[] indices = new int[values.Length];
            for (int i = 0; i < indices.Length; i++)
            {
                indices[i] = i;
            }
            var comparerCreator = new ComparerCreator(values, indices, isOperatorDefined);
            return dataType.Accept(comparerCreator);
        }

        [DoNotUseOutsideAssembly]
        internal static ListComparer<T> CreateOperatorDefinedComparer(DataType dataType)
        {
            return new ListComparer<T>(new List<T>(), dataType, true);
        }

        /// <summary>
        /// Runs after the serialization constructor has filled both arrays; nulling them afterwards
        /// drops the references once the native comparer has been built.
        /// </summary>
        protected override CxxComparer CreateComparerOnDeserialization()
        {
            var comparerCreator = new ComparerCreator(deserializedValues, deserializedIndexes, isOperatorDefined);
            CxxComparer retVal = DataType.Accept(comparerCreator);
            deserializedValues = null;
            deserializedIndexes = null;
            return retVal;
        }

        /// <summary>
        /// Adds both the values and their indices, so the same values in a different order give
        /// different hash input.
        /// </summary>
        [DoNotUseOutsideAssembly]
        internal void AddToHashValue(HashValueBuilder hashValueBuilder)
        {
            int[] indices;
            var values = GetContents(out indices);
            hashValueBuilder.AddArray(values);
            hashValueBuilder.AddArray(indices);
        }

        /// <summary>
        /// Writes the values and indices read back from the native comparer, under the same keys
        /// the private serialization constructor reads.
        /// </summary>
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            int[] indexes;
            var values = GetContents(out indexes);
            info.AddValue("isOperatorDefined", isOperatorDefined);
            info.AddValue("values", values);
            info.AddValue("indexes", indexes);
        }

        public IList<T> GetSortedValues()
        {
            int[] indices;
            var values = GetContents(out indices);
            // Array.Sort sorts the indices and moves each value along with its index, so values
            // come back in comparer order; values [c, a] with indices [1, 0] give [a, c].
            Array.Sort(indices, values);
            return values;
        }

        private ListComparer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            isOperatorDefined = info.GetBoolean("isOperatorDefined");
            deserializedValues = (T[])info.GetValue("values", typeof(T[]));
            deserializedIndexes = (int[])info.GetValue("indexes", typeof(int[]));
        }

        /// <summary>
        /// Asks the native comparer for its item count, sizes both arrays to it, and lets the
        /// exporter callback fill them; the arrays are filled only during
        /// GetCustomOrderComparerItems.
        /// </summary>
        private T[] GetContents(out int[] indices)
        {
            ulong numberOfItems = CxxComparer.GetCustomOrderComparerItemsCount();
            var values = new T[numberOfItems];
            var indexes = new int[numberOfItems];

            // Picks the reader method for T's data type, used inside the callback to read the
            // value array.
            var arrayReaderGetter = CxxReaderUtilities.GetArrayReaderMethodGetter<T>(DataType);

            var exporter = new CustomOrderComparerExporter((reader, indexReader) =>
            {
                arrayReaderGetter(reader).Invoke(values);
                indexReader.ReadInt(indexes);
            });

            CxxComparer.GetCustomOrderComparerItems(exporter);

            indices = indexes;

            return values;
        }

        /// <summary>
        /// Dispatches on the data type to the native factory for that type; Date, DateTime and Time
        /// share DateTime as element type but use separate factories.
        /// </summary>
        private sealed class ComparerCreator : IDataTypeVisitor<CxxComparer>
        {
            private readonly T[] orderedValues;
            private readonly int[] indices;
            private readonly bool isOperatorDefinedComparer;

            public ComparerCreator(T[] orderedValues, int[] indices, bool isOperatorDefined)
            {
                this.isOperatorDefinedComparer = isOperatorDefined;
                this.orderedValues = orderedValues;
                this.indices = indices;
            }

            /// <summary>
            /// Binary values are added one at a time as byte arrays, in list order, through a
            /// separate factory; the indices and the operator flag are not passed here.
            /// </summary>
            public CxxComparer VisitBinary()
            {
                CxxComparer comparer = CxxSession.CreateBinaryCustomOrderComparer();

                foreach (var obj in orderedValues)
                {
                    BinaryLargeObject blob = (BinaryLargeObject)(object)obj;
                    CxxSession.AddBinaryToCustomOrderComparer(comparer, blob.GetBytes());
                }

                return comparer;
            }

            public CxxComparer VisitBoolean()
            {
                return Visit<bool>(CxxSession.CreateCustomOrderComparer);
            }

            public CxxComparer VisitCurrency()
            {
                return Visit<decimal>(CxxSession.CreateCustomOrderComparer);
            }

            public CxxComparer VisitDate()
            {
                return Visit<DateTime>(CxxSession.CreateCustomOrderComparerDate);
            }

            public CxxComparer VisitDateTime()
            {
                return Visit<DateTime>(CxxSession.CreateCustomOrderComparerDateTime);
            }

            public CxxComparer VisitInteger()
            {
                return Visit<int>(CxxSession.CreateCustomOrderComparer);
            }

            public CxxComparer VisitLongInteger()
            {
                return Visit<Int64>(CxxSession.CreateCustomOrderComparer);
            }

            public CxxComparer VisitReal()
            {
                return Visit<Double>(CxxSession.CreateCustomOrderComparer);
            }

            public CxxComparer VisitSingleReal()
            {
                return Visit<Single>(CxxSession.CreateCustomOrderComparer);
            }

            public CxxComparer VisitString()
            {
                return Visit<string>(CxxSession.CreateCustomOrderComparer);
            }

            public CxxComparer VisitTime()
            {
                return Visit<DateTime>(CxxSession.CreateCustomOrderComparerTime);
            }

            public CxxComparer VisitTimeSpan()
            {
                return Visit<TimeSpan>(CxxSession.CreateCustomOrderComparerTimeSpan);
            }

            public CxxComparer VisitUndefined()
            {
                throw ExceptionHelper.InvalidOperation("The low level engine does not handle undefined objects");
            }

            /// <summary>
            /// The double cast reinterprets the T[] as TA[]; it succeeds only when T matches the
            /// element type the visited data type expects, otherwise it throws
            /// InvalidCastException.
            /// </summary>
            private CxxComparer Visit<TA>(UpdateCustomOrderComparerMethod<TA> writeMethod)
            {
                return writeMethod((TA[])(object)orderedValues, indices, isOperatorDefinedComparer);
            }

            private delegate CxxComparer UpdateCustomOrderComparerMethod<TA>(TA[] keys, int[] values, bool isOperatorDefined);
        }
    }
}

namespace Elteno.Dxp.Data.Collections
{
    /// <summary>
    /// Holds either a min/max pair or an error; the error constructor leaves both bounds null.
    /// </summary>
    [ImmutableObject(true)]
    struct MinAndMax
    {
        private readonly object min;
        private readonly object max;
        private readonly ViewHandleError error;

        public MinAndMax(object min, object max)
        {
            this.min = min;
            this.max = max;
            this.error = null;
        }

        public MinAndMax(ViewHandleError error)
        {
            this.min = null;
            this.max = null;
            this.error = error;
        }

        public object Min
        {
            get
            {
                return this.min;
            }
        }

        public object Max
        {
            get
            {
                return this.max;
            }
        }

        public ViewHandleError Error
        {
            get
            {
                return this.error;
            }
        }

        /// <summary>
        /// True only when both bounds are set, so an error value, a default instance or a pair with
        /// one null bound is never valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                return this.min != null && this.max != null;
            }
        }
    }
}

namespace Elteno.Dxp.Data.Collections
{
    /// <summary>
    /// Compares strings naturally by culture, keeping only the culture name as state; the native
    /// comparer is rebuilt from that name after deserialization.
    /// </summary>
    [PersistenceVersion(14, 0)]
    [Serializable]
    sealed internal class NaturalStringComparer : DataComparer<String>
    {
        string cultureName;

        /// <summary>
        /// Set only when deserializing the older format that stored a whole BaseComparer instead of
        /// a culture name; cleared once a matching culture is found.
        /// </summary>
        [NonSerialized]
        IComparer<string> pre65BaseComparer;
        
        /// <summary>
        /// Keeps only cultureInfo.Name, so the comparer is rebuilt from the name and not from the
        /// CultureInfo instance.
        /// </summary>
        public NaturalStringComparer(CultureInfo cultureInfo)
            : this(cultureInfo.Name)
        {
        }

        private NaturalStringComparer(string cultureName)
            : base(Create(cultureName), DataType.String)
        {
            this.cultureName = cultureName;
        }

        private NaturalStringComparer(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
            bool old;
            // Older data is recognized by IsPre65NaturalStringComparer and read from
            // "BaseComparer"; newer data carries only "CultureName".
            if (IsPre65NaturalStringComparer(info, context, out old))
            {
                pre65BaseComparer = (IComparer<string>)info.GetValue("BaseComparer", typeof(IComparer<string>));
            }
            else
            {
                cultureName = info.GetString("CultureName");
            }
        }

        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            base.GetObjectData(info, context);
            info.AddValue("CultureName", cultureName);
        }

        /// <summary>
        /// For older data, tries to map the stored comparer back to a culture: first the current
        /// culture, then each known culture's case-sensitive comparer. A match switches the object
        /// to the culture-name form, so later serialization writes that name.
        /// </summary>
        protected override CxxComparer CreateComparerOnDeserialization()
        {
            if (pre65BaseComparer != null)
            {
                CultureInfo hit = null;
                if (pre65BaseComparer.Equals(StringComparer.CurrentCulture))
                {
                    hit = CultureInfo.CurrentCulture;
                }
                else
                {
                    foreach (var ci in CultureInfo.GetCultures(CultureTypes.AllCultures))
                    {
                        if (pre65BaseComparer.Equals(StringComparer.Create(ci, false)))
                        {
                            hit = ci;
                            break;
                        }
                    }
                }
                
                if (hit != null)
                {
                    pre65BaseComparer = null;
                    this.cultureName = hit.Name;
                    return Create(hit.Name);
                }
                else
                {
                    // With no matching culture, the stored comparer itself is wrapped as a
                    // callback comparer; the cast requires it to be a StringComparer.
                    return MetadataStorage.CreateCallbackComparer((StringComparer)pre65BaseComparer, DataType.String);
                }
                
            }
            
            return Create(cultureName);
        }

        /// <summary>
        /// Prefers the native natural string comparer for the culture; if the native session
        /// returns null, falls back to a case-sensitive StringComparer for that culture wrapped by
        /// MetadataStorage.CreateCallbackComparer.
        /// </summary>
        private static CxxComparer Create(string cultureName)
        {
            CxxComparer comparer = CxxSession.CreateNaturalStringComparer(cultureName);
            if (comparer != null)
                return comparer;
            return MetadataStorage.CreateCallbackComparer(StringComparer.Create(CultureFactory.CreateCulture(cultureName), false), DataType.String);
        }
    }
}
